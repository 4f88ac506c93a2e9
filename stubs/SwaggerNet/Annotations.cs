// Stand-in for Swagger-Net's annotations (package not served): the response attribute the Log API
// controllers carry. It only describes a response for documentation; nothing reads it at run time.
using System;
using System.Net;

namespace Swagger.Net.Annotations
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public class SwaggerResponseAttribute : Attribute
    {
        public SwaggerResponseAttribute(HttpStatusCode statusCode)
        {
            StatusCode = (int)statusCode;
        }

        public int StatusCode { get; }
        public string Description { get; set; }
        public Type Type { get; set; }
    }
}
