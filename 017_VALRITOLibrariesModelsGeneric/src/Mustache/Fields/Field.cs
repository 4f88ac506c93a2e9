/*
 * Template field whose type is stored once as a string in Type and also exposed as the FieldType
 * enum, which is left out of JSON. Reading FieldType parses that string ignoring case. Setting
 * FieldType writes the enum name in lower case, so FieldType.DateTime becomes "datetime". Both
 * properties read and write the same backing string.
 */
using VALRITO.Libraries.Models.Generic.Mustache.Fields.Interfaces;
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.Models.Generic.Mustache.Fields
{
    [Serializable]
    public class Field : IField
    {
        private string _fieldType = null;

        public string Name { get; set; }
        public string Description { get; set; }

        public string Type
        {
            get
            {
                return this._fieldType;
            }
            set
            {
                this._fieldType = value;
            }
        }

        [JsonIgnore]
        public FieldType FieldType
        {
            get
            {
                FieldType fieldtype = FieldType.Object;
                // When parsing fails, for example on null or an unknown word, TryParse sets
                // fieldtype to the enum's zero value, which is Object because it is listed first.
                // Numeric text also parses, so "3" gives Int.
                Enum.TryParse<FieldType>(this._fieldType, true, out fieldtype);

                return fieldtype;
            }
            set
            {
                this._fieldType = Enum.GetName(typeof(FieldType), value).ToLower();
            }
        }
    }
}
