/*
 * Records a parameter name and a value on a method, and AllowMultiple permits several on one
 * method. ParameterName is fixed at construction, while Value stays settable.
 */
using System;

namespace VALRITO.LDAPAdapter.WebAPI
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    class SwaggerDefaultValueAttribute : Attribute
    {
        public SwaggerDefaultValueAttribute(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; private set; }
        public object Value { get; set; }
    }
}
