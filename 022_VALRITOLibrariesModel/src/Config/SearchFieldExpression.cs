/*
 * Holds one expression tied to a search field by SearchFieldId, with its expression type, the
 * message types it applies to, global and warning-suppression flags, and audit fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    public class SearchFieldExpression
    {
        public int? SearchFieldExpressionId { get; set; }

        public int SearchFieldId { get; set; }

        [Required]
        public string Expression { get; set; }

        public string Description { get; set; }

        public SearchFieldExpressionType SearchFieldExpressionType { get; set; }

        /// <summary>
        /// Not created here, so it stays null until set.
        /// </summary>
        public List<MessageType> MessageTypes { get; set; }

        public bool IsGlobal { get; set; }

        public bool SuppressWarnings { get; set; }

        public string CreatedBy { get; set; }

        public DateTime Created { get; set; }

        public string ChangedBy { get; set; }

        public DateTime Changed { get; set; }
    }
}
