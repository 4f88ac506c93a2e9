/*
 * Hands the whole request body to actions as one unparsed string, for XML and JSON content types
 * alike.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Net.Http.Headers;

namespace Gallerel.LDAP.WebAPI.Formatters
{
	/// <summary>
	///		Entire body to text
	/// </summary>
	/// <seealso cref="Microsoft.AspNetCore.Mvc.Formatters.InputFormatter" />
	public class RawXmlRequestBodyInputFormatter : InputFormatter
	{
		public RawXmlRequestBodyInputFormatter()
		{
			// The JSON requests of api/Execute reach their action as text too.
			SupportedMediaTypes.Add("application/xml");
			SupportedMediaTypes.Add("text/xml");
			SupportedMediaTypes.Add("application/json");
		}

		/// <summary>
		/// Always reports success, so any text, even malformed XML, is accepted here and left for
		/// the action to check.
		/// </summary>
		public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context)
		{
			using var streamReader = new StreamReader(context.HttpContext.Request.Body);
			var content = await streamReader.ReadToEndAsync();
			return await InputFormatterResult.SuccessAsync(content);
		}

		/// <summary>
		/// Only string parameters are claimed, and base.CanRead then requires one of the three
		/// media types, so other models fall through to later formatters.
		/// </summary>
		public override bool CanRead(InputFormatterContext context) => context.ModelType == typeof(string) && base.CanRead(context);
	}
}
