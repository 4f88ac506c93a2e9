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
		public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context)
		{
			using var streamReader = new StreamReader(context.HttpContext.Request.Body);
			var content = await streamReader.ReadToEndAsync();
			return await InputFormatterResult.SuccessAsync(content);
		}

		public override bool CanRead(InputFormatterContext context) => context.HttpContext.Request.ContentType == "application/xml";
	}
}
