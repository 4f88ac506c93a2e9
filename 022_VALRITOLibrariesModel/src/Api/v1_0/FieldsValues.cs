/*
 * Holds Fields and Values as object, so any value fits.
 */
using System;

namespace VALRITO.Libraries.Model.Api.v1_0
{
    [Serializable]
    public class FieldsValues
    {
        public object Fields { get; set; }
        public object Values { get; set; }
    }
}
