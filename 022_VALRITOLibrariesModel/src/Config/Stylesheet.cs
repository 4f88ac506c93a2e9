using System;
using System.Collections.Generic;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable()]
    [DataServiceKey("StylesheetId")]
    public class Stylesheet : ConfigActiveDeletedItem
    {
        #region [ Constructors ]
        public Stylesheet()
        {
            IsActive = true;
        }
        #endregion

        #region [ Properties (getter and setter) ]
        /// <summary>
        /// The id of the Stylesheet
        /// </summary>
        public int? StylesheetId { get; set; }

        /// <summary>
        /// The name of the Style
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description of the Stylesheet
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The Stylesheet used for message presentation in Monitor Client. Data in stylesheet conform
        /// to XSLT (W3C).
        /// </summary>
        public string Template { get; set; }
        /// <summary>
        /// Type of updating model to Message Presenter when template is Saved
        /// </summary>
        public StylesheetTemplateType TemplateType { get; set; }

        /// <summary>
        /// Tells the client to show the transformed output as HTML instead of as text.
        /// </summary>
        public bool   RenderAsHTML { get; set; }
        /// <summary>
        /// MessageTypes that uses this Stylesheet
        /// </summary>
        public List<MessageType> MessageTypes { get; set; }

        #endregion

        #region [ Public Methods ]
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Stylesheet;
        }

        public override int? GetItemId()
        {
            return StylesheetId;
        }

        #endregion        
    }

    /// <summary>
    /// These obsolete aliases stop the build on use; the comparers they derive from do the work.
    /// </summary>
    [Obsolete("Use Stylesheet_Id_Comparer instead", true)]
    public class StylesheetComparer : Stylesheet_Id_Comparer { }

    [Obsolete("Use Stylesheet_Data_Comparer instead", true)]
    public class StylesheetDataComparer : Stylesheet_Data_Comparer { }
}
