/*
 * Serializable log agent configuration built on StandardItem, linking a category, its status codes
 * and a BizTalkLogAgent record. It reports LogAgentId as its item id and LogAgent as its config
 * item type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("LogAgentId")]
    public class LogAgent : StandardItem
    {
        public int? LogAgentId { get; set; }
        /// <summary>
        /// Gives a display label and a 256-character limit for data annotation validation.
        /// </summary>
        [Display(Name = "Artifact Renaming")]
        [StringLength(256)]
        public string ArtifactRenaming { get; set; }
        public long LogAgentValueId { get; set; }
        public LogAgentCategory LogAgentCategory { get; set; }
        public List<LogStatusCode> LogStatusCodes { get; set; }
        public BizTalkLogAgent BizTalkLogAgent { get; set; }

        public override int? GetItemId()
        {
            return LogAgentId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogAgent;
        }
    }
}
