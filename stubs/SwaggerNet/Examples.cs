// Stand-in for Swagger-Net's examples (package not served): the example-provider interface and the
// attributes that tie a provider to a request type or a response status, for documentation only.
using System;
using System.Net;

namespace Swagger.Net.Examples
{
    public interface IExamplesProvider
    {
        object GetExamples();
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerRequestExampleAttribute : Attribute
    {
        public SwaggerRequestExampleAttribute(Type requestType, Type examplesProviderType)
        {
            RequestType = requestType;
            ExamplesProviderType = examplesProviderType;
        }

        public Type RequestType { get; }
        public Type ExamplesProviderType { get; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerResponseExampleAttribute : Attribute
    {
        public SwaggerResponseExampleAttribute(HttpStatusCode statusCode, Type examplesProviderType)
        {
            StatusCode = (int)statusCode;
            ExamplesProviderType = examplesProviderType;
        }

        public int StatusCode { get; }
        public Type ExamplesProviderType { get; }
    }
}
