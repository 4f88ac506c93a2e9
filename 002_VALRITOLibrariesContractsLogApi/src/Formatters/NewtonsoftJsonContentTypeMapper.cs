using System.ServiceModel.Channels;

namespace VALRITO.Libraries.Contracts.Formatters
{
    /// <summary>
    /// Hands every request body to the formatters as raw bytes, so NewtonsoftJsonBehavior reads
    /// JSON with Newtonsoft instead of the DataContractJsonSerializer.
    /// </summary>
    public class NewtonsoftJsonContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            return WebContentFormat.Raw;
        }
    }
}
