/*
 * Lets MVC bind a whole request body to a string parameter, which is how ExecuteXmlController
 * receives its XML unparsed. Startup inserts it first among the input formatters, so it is asked
 * before the built-in ones.
 */
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Net.Http.Headers;
using System;
using System.IO;
using System.Threading.Tasks;

namespace VALRITO.LDAPAdapter.WebAPI.Formatters
{
    //https://docs.microsoft.com/en-us/aspnet/core/web-api/advanced/formatting

    // https://docs.microsoft.com/en-us/aspnet/core/web-api/advanced/custom-formatters
    //Note:  If a model is not found, none of the Input formatters will be hooked in and handed control.
    public class RawRequestBodyInputFormatter : InputFormatter
    {

        public RawRequestBodyInputFormatter()
        {
            SupportedMediaTypes.Add(MediaTypeHeaderValue.Parse("text/xml"));
            SupportedMediaTypes.Add(MediaTypeHeaderValue.Parse("application/xml"));
        }

        public async override Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context)
        {
            var httpContext = context.HttpContext;

            using (var streamReader = new StreamReader(httpContext.Request.Body))
            {
                // The entire body is read into memory as one string; an empty body gives an empty
                // string, still reported as success.
                var content = await streamReader.ReadToEndAsync();
                var requestBodyObject = content;

                return await InputFormatterResult.SuccessAsync(requestBodyObject);
            }

        }

        public override bool CanRead(InputFormatterContext context)
        {
            // base.CanRead is not called, so only the model type decides.
            return context.ModelType == typeof(string);
        }
    }
}
