/*
 * A serializable key definition exposed as a data service entity, with validation on its value and
 * name, audit fields, and links to message types and key values. New keys start active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Log;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("KeyId")]
    public class Key
    {
        public Key()
        {
            IsActive = true;
        }

        public int? KeyId { get; set; }

        /// <summary>
        /// The pattern must match the whole value, so it needs at least one character on each side
        /// of a '#': "ns#size" passes, while "#size" and "ns#" fail.
        /// </summary>
        [Required]
        [RegularExpression(@".+\#.+",
            ErrorMessage = "A context value needs be in the format of '<context-namespace>#<node-name>. Example: 'http://acme.com/shoes/shoe#shoeSize''")]
        public string KeyValue { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// The audit fields have internal setters, so only code in this assembly can fill them.
        /// </summary>
        public string CreatedBy { get; internal set; }

        public DateTime Created { get; internal set; }

        public string ChangedBy { get; internal set; }

        public DateTime Changed { get; internal set; }

        public IList<MessageType> MessageTypes { get; set; }

        public IList<KeyValue> KeyValues { get; set; }
    }
}
