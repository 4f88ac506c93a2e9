/*
 * One message property, stored as a key and a string value, with a Type recorded alongside them.
 */
using System;

namespace VALRITO.Libraries.IBM.MQ.Models
{
    public class MessageProperty
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public Type Type { get; set; }
    }
}
