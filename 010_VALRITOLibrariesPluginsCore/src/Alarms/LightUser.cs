/*
 * Holds the user model, plus a comparer that treats two users as the same when their UserId values
 * match, ignoring name, description and mail address.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VALRITO.Libraries.Plugins.Core.Alarms.Models;

namespace VALRITO.Libraries.Plugins.Core.Alarms
{
    /// <summary>
    /// Modell des Benutzerobjektes. 
    /// </summary>
    [XmlRoot(ElementName = "User")]
    public class LightUser : AlarmPlugin.AlarmBaseClass
    {
        #region Konstruktoren

        /// <summary>
        /// Standardkonstruktor.
        /// </summary>
        public LightUser() { }
        #endregion

        #region Properties

        /// <summary>
        /// UserId
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Beschreibung
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Mail-Adresse
        /// </summary>
        public string MailAddress { get; set; }

        #endregion
    }

    /// <summary>
    /// Klasse zum vergleichen von Benutzerobjekten
    /// </summary>
    public class LightUserComparer : IEqualityComparer<LightUser>
    {
        public bool Equals(LightUser sourceUser, LightUser destUser)
        {
            // Returns true for the same instance, including when both arguments are null.
            if (ReferenceEquals(sourceUser, destUser)) return true;

            // A single null argument never equals a non-null user.
            if (sourceUser is null || destUser is null)
                return false;

            return sourceUser.UserId == destUser.UserId;
        }

        /// <summary>
        /// The hash is built from UserId alone, which keeps it consistent with Equals: two users
        /// with UserId 7 and different names get the same hash and compare equal.
        /// </summary>
        public int GetHashCode(LightUser user)
        {
            return user.UserId.GetHashCode();
        }
    }
}
