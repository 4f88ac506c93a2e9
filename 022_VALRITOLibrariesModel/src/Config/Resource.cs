/*
 * Describes a monitored resource with its agent, category and application, current and previous
 * status and error code, optional remapping of each status to an expected one, auto-healing
 * entries, articles and custom metadata. Several read-only properties derive their values from
 * these fields and have empty private setters. ResourceDataComparer decides equality by the
 * resource's data fields rather than its id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using System.Linq;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("ResourceId")]
    public class Resource : MonitorItem, IResource, ICustomMetaDataItem
    {
        /// <summary>
        /// Overrides Name only to attach Required and the 1024-character limit; the value lives in
        /// the base property.
        /// </summary>
        [Required]
        [StringLength(1024)]
        public override string Name 
        { 
            get { return base.Name; } 
            set { base.Name = value; } 
        }

		public int? ResourceId { get; set; }

		public MonitorAgent MonitorAgent { get; set; }
		public Category Category { get; set; }
		public Application Application { get; set; }

		public MonitorStatusCode StatusCode { get; set; }
		public MonitorStatusCode PreviousStatusCode { get; set; }

		public int ErrorCode { get; set; }

		public int Status
		{
		    get { return (int)this.StatusCode; }
		    // Enum.Parse of the number's text accepts any integer, including ones with no named
		    // member, so Status = 2 sets StatusCode to the member with value 2 if there is one, or
		    // to the bare value 2.
		    set { this.StatusCode = (MonitorStatusCode)Enum.Parse(typeof(MonitorStatusCode), value.ToString()); }
		}

        public bool UsingExpectedState { 
            get 
            {
                if (this.ExpectedOkStatusCode != null || this.ExpectedWarningStatusCode != null || this.ExpectedErrorStatusCode != null || this.ExpectedUnavailableStatusCode != null)
                    return true;
                return false;
            } 
            // Assigning through the empty private setter changes nothing; reads always recompute
            // from the four expected codes.
            private set { } 
        }
        public MonitorStatusCode ExpectedStatusCode { 
            get 
            {
                // Maps the current status through its matching override; e.g. StatusCode ERROR
                // with ExpectedErrorStatusCode OK yields OK, while ERROR with no error override
                // yields ERROR.
                if (this.StatusCode == MonitorStatusCode.OK && this.ExpectedOkStatusCode != null)
                    return (MonitorStatusCode)this.ExpectedOkStatusCode;
                if (this.StatusCode == MonitorStatusCode.WARNING && this.ExpectedWarningStatusCode != null)
                    return (MonitorStatusCode)this.ExpectedWarningStatusCode;
                if (this.StatusCode == MonitorStatusCode.ERROR && this.ExpectedErrorStatusCode != null)
                    return (MonitorStatusCode)this.ExpectedErrorStatusCode;
                if (this.StatusCode == MonitorStatusCode.UNAVAILABLE && this.ExpectedUnavailableStatusCode != null)
                    return (MonitorStatusCode)this.ExpectedUnavailableStatusCode;
                return this.StatusCode; 
            } 
            private set { } 
        }

        public string LogText { get; set; }
		public MonitorStatusCode? ExpectedOkStatusCode { get; set; }
		public MonitorStatusCode? ExpectedWarningStatusCode { get; set; }
		public MonitorStatusCode? ExpectedErrorStatusCode { get; set; }
		public MonitorStatusCode? ExpectedUnavailableStatusCode { get; set; }

        public bool UsingAutoHealing
        {
            get
            {
                if (AutoHealings != null)
                    return AutoHealings.Any(ah => ah.IsActive && !ah.IsDeleted);
                return false;
            }
            private set { }
        }

        #region Memory Only

        public List<AutoHealing> AutoHealings { get; set; }
        public List<Article> Articles { get; set; }
        public int ArticleCount { get; set; }
        public int? MonitorViewsCount { get; set; }
        public List<CustomMetaData> CustomMetaDatas { get; set; }

		#endregion

		public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Resource;
        }

        public CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType() { return CustomMetaDataRepositoryTypes.Resources; }
    }



    public class ResourceDataComparer : IEqualityComparer<Resource>
    {
        public bool Equals(Resource x, Resource y)
        {
            if (object.ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            // Compares are case-sensitive and culture-aware; null Description and LogText count as
            // empty strings, and ids and PreviousStatusCode are not compared.
            if (String.Compare(x.Name, y.Name, false) != 0) return false;
            if (String.Compare(x.Description ?? "", y.Description ?? "", false) != 0) return false;
            if (String.Compare(x.LogText ?? "", y.LogText ?? "", false) != 0) return false;
            if (x.StatusCode != y.StatusCode) return false;
            if (x.ErrorCode != y.ErrorCode) return false;
            return true;
        }

        public int GetHashCode(Resource obj)
        {
            // Concatenates the compared fields without separators, nulls as empty; e.g. Name A,
            // Description null, LogText x, status OK and error 0 hash the text AxOK0.
            return String.Join("", obj.Name, obj.Description ?? "", obj.LogText ?? "", obj.StatusCode.ToString(), obj.ErrorCode.ToString()).GetHashCode();
        }
    }
}
