/*
 * Holds an API error's code, title and message and renders them as one labeled text, joining only
 * the non-blank parts with a chosen separator.
 */
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace VALRITO.Libraries.Models.Generic.Api.Collection_Json
{
	public class Error
    {
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        [Required]
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        [Required]
        public string Code { get; set; }
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        [Required]
        public string Message { get; set; }

        public override string ToString()
        {
            // The default form puts each part on its own line.
            return ToString("\r\n");
        }

        /// <summary>
        /// Each part is added only when it is non-blank, and the separator goes in only after some
        /// text already exists; Code "404", a blank Title and Message "Not found" with "; " give
        /// "Code: 404; Message: Not found".
        /// </summary>
        public string ToString(string separator)
        {
            // https://stackoverflow.com/questions/5709598/does-c-sharp-have-a-nicer-way-of-building-concatenating-strings-separated-by-se

            StringBuilder builder = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(Code))
                builder.Append("Code: " + Code);

            if (!string.IsNullOrWhiteSpace(Title))
            {
                if (builder.Length > 0)
                    builder.Append(separator);

                builder.Append("Title: " + Title);
            }
            
            if (!string.IsNullOrWhiteSpace(Message))
            {
                if (builder.Length > 0)
                    builder.Append(separator);

                builder.Append("Message: " + Message);
            }

            if (builder.Length > 0)
                return builder.ToString();

            // When all three are blank, the labels are still returned with empty values, so the
            // result is never an empty string.
            return "Code: " + separator + "Title: " + separator + "Message: ";
        }
    }
}
