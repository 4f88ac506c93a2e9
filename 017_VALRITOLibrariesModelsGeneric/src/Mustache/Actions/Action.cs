/*
 * Template action: a Guid id, internal and display names, a description, a method string, and the
 * fields it works with.
 */
using VALRITO.Libraries.Models.Generic.Mustache.Fields;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.Mustache.Actions
{
    [Serializable]
    public class Action
    {
        public Guid ActionId { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string Method { get; set; }

        public List<Field> Fields { get; set; }
    }
}
