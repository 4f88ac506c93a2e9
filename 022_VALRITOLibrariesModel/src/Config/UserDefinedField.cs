/*
 * Defines a user-defined field with a required name, an Xpath and a RegEx, the message types it
 * applies to and its logged values. New fields start active, and the audit fields can only be set
 * from within this assembly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable()]
    [DataServiceKey("UserDefinedFieldId")]
    public class UserDefinedField 
    {
        public UserDefinedField()
        {
            IsActive = true;
        }

        public int? UserDefinedFieldId { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public string Xpath { get; set; }

        public string RegEx { get; set; }

        public bool IsActive { get; set; }

        public bool IsDeleted { get; set; }
        
        public string CreatedBy { get; internal set; }

        public DateTime Created { get; internal set; }
        
        public string ChangedBy { get; internal set; }

        public DateTime Changed { get; internal set; }

        public IList<MessageType> MessageTypes { get; set; }

        public UserDefinedFieldType UserDefinedFieldType { get; set; }
        
        /// <summary>
        /// Write-only. The integer is turned into its decimal string and parsed into
        /// UserDefinedFieldType; an integer with no named member is still accepted as an unnamed
        /// enum value.
        /// </summary>
        public int UserDefinedFieldTypeValue 
        { 
            set
            {
                this.UserDefinedFieldType = (Model.Config.UserDefinedFieldType)Enum.Parse(typeof(Model.Config.UserDefinedFieldType), value.ToString());
            } 
        }
        public IList<Log.UserDefinedFieldValue> UserDefinedFieldValues { get; set; }
    }
}
