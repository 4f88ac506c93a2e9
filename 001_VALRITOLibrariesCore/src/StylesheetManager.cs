/*
 * Gives access to stylesheets by forwarding each call to a Stylesheets data object, with no
 * caching. Reads pass true in GetAll and CountAll and false in their Active forms. Save picks
 * insert or update by whether StylesheetId is set. Restore is built from GetById and Save, and
 * Save and Delete are virtual, so a subclass override of Save also applies when restoring.
 */
using VALRITO.Libraries.DAL;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Core.Interfaces;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
    public class StylesheetManager : BaseManager
    {
        private readonly Stylesheets stylesheetContext;

        public StylesheetManager(string connectionString, string domainUser) : base(connectionString, domainUser)
        {
            this.stylesheetContext = new Stylesheets(connectionString, domainUser);
        }

        public IList<Stylesheet> GetAll()
        {
            return stylesheetContext.SelectAll(true);
        }

        public IList<Stylesheet> GetAllActive()
        {
            return stylesheetContext.SelectAll(false);
        }

        /// <summary>
        /// s and orderBy go to the data layer unchanged after the leading true, together with
        /// numberOfItems and page.
        /// </summary>
        public IList<Stylesheet> GetAll(int numberOfItems, int page, string s = "", string orderBy = "")
        {
            return stylesheetContext.SelectAll(true, numberOfItems, page, s, orderBy);
        }

        public IList<Stylesheet> GetAllActive(int numberOfItems, int page, string s = "", string orderBy = "")
        {
            return stylesheetContext.SelectAll(false, numberOfItems, page, s, orderBy);
        }

        public int CountAll(string s = "")
        {
            return stylesheetContext.CountAll(true, s);
        }

        public int CountAllActive(string s = "")
        {
            return stylesheetContext.CountAll(false, s);
        }

        public IList<Stylesheet> GetAllForMessageTypeByKey(int messageTypeId)
        {
            return stylesheetContext.SelectAllForMessageTypeByKey(messageTypeId);
        }

        /// <summary>
        /// Same message-type lookup as GetAllForMessageTypeByKey, but through the data layer's
        /// NoXslt query; the result is returned as it is.
        /// </summary>
        public IList<Stylesheet> GetAllForMessageTypeByKeyNoXslt(int messageTypeId)
        {
            var xsltsToReturn = stylesheetContext.SelectAllForMessageTypeByKeyNoXslt(messageTypeId);
            return xsltsToReturn;
        }

        public IList<Stylesheet> GetLightByMessageType(int messageTypeId)
        {
            return stylesheetContext.SelectLightByMessageType(messageTypeId);
        }

        /// <summary>
        /// Forwards to GetById; the Obsolete attribute gives callers a compiler warning naming the
        /// replacement.
        /// </summary>
        [Obsolete("Use GetById")]
        public Stylesheet GetByKey(int stylesheetId)
        {
            return GetById(stylesheetId);
        }

        public Stylesheet GetById(int stylesheetId)
        {
            return stylesheetContext.SelectById(stylesheetId);
        }

        public Stylesheet GetByName(string name)
        {
            return stylesheetContext.SelectByName(name);
        }

        public virtual void Delete(Stylesheet stylesheet, Guid correlationId)
        {
            stylesheetContext.Delete(stylesheet, GetGuid(correlationId));
        }

        /// <summary>
        /// The insert or update result is returned directly, with no reread.
        /// </summary>
        public virtual Stylesheet Save(Stylesheet stylesheet, Guid correlationId)
        {
            Stylesheet stylesheetToReturn;
            if (stylesheet.StylesheetId != null)
            {
                stylesheetToReturn = stylesheetContext.Update(stylesheet, GetGuid(correlationId));
            }
            else
            {
                stylesheetToReturn = stylesheetContext.Insert(stylesheet, GetGuid(correlationId));
            }

            return stylesheetToReturn;
        }

        /// <summary>
        /// Reads the stylesheet, clears IsDeleted and saves it. If GetById returns null for the
        /// key, setting IsDeleted throws NullReferenceException.
        /// </summary>
        public Stylesheet Restore(int key, Guid correlationId)
        {
            var stylesheet = GetById(key);
            stylesheet.IsDeleted = false;
            return Save(stylesheet, GetGuid(correlationId));
        }

        /// <summary>
        /// True only when SelectByName returns null.
        /// </summary>
        public bool IsNameAvailable(string stylesheetName)
        {
            var existingStylesheet = stylesheetContext.SelectByName(stylesheetName);
            if (existingStylesheet == null)
            {
                return true;
            }

            return false;
        }
    }
}
