using System.Text;
using System.Web;

namespace VALRITO.Libraries.Utils
{
    /// <summary>
    /// Works out the MIME content type of a stored file from its name and its first bytes.
    /// </summary>
    public static class MimeTypes
    {
        private const string Unknown = "application/octet-stream";

        /// <summary>
        /// Returns the content type for a file: from its name's extension and from its content's signature,
        /// the content first when <paramref name="contentFirst"/> is set; "application/octet-stream" when neither tells.
        /// </summary>
        public static string GetContentType(string fileName, byte[] content, bool contentFirst)
        {
            string fromName = string.IsNullOrEmpty(fileName) ? null : MimeMapping.GetMimeMapping(fileName);
            if (fromName == Unknown) fromName = null;
            string fromContent = FromSignature(content);
            return (contentFirst ? fromContent ?? fromName : fromName ?? fromContent) ?? Unknown;
        }

        private static string FromSignature(byte[] content)
        {
            if (content == null || content.Length < 4) return null;
            if (content[0] == 0x89 && content[1] == 0x50 && content[2] == 0x4E && content[3] == 0x47) return "image/png";
            if (content[0] == 0xFF && content[1] == 0xD8 && content[2] == 0xFF) return "image/jpeg";
            string start = Encoding.ASCII.GetString(content, 0, 4);
            if (start == "GIF8") return "image/gif";
            if (start == "%PDF") return "application/pdf";
            if (start.StartsWith("BM")) return "image/bmp";
            return null;
        }
    }
}
