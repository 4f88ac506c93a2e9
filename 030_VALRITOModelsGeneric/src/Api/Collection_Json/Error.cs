/*
 * Carries the code, title and message of an error and renders them as labelled text.
 */
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace VALRITO.Models.Generic.Api.Collection_Json
{
  public class Error
  {
    [Required]
    public string Title { get; set; }

    [Required]
    public string Code { get; set; }

    [Required]
    public string Message { get; set; }

    public override string ToString()
    {
      var separator = "\r\n";

      return ToString(separator);
    }

    /// <summary>
    /// Adds only the non-blank parts, in the order Code, Title, Message, with the separator between
    /// parts. For example, Code "42" and Message "x" give "Code: 42", then the separator, then
    /// "Message: x".
    /// </summary>
    public string ToString(string separator)
    {
      var builder = new StringBuilder();

      if (false == string.IsNullOrWhiteSpace(Code))
      {
        builder.Append($"Code: {Code}");
      }

      if (false == string.IsNullOrWhiteSpace(Title))
      {
        if (builder.Length > 0)
        {
          builder.Append(separator);
        }

        builder.Append($"Title: {Title}");
      }

      if (false == string.IsNullOrWhiteSpace(Message))
      {
        if (builder.Length > 0)
        {
          builder.Append(separator);
        }

        builder.Append($"Message: {Message}");
      }

      if (builder.Length > 0)
      {
        return builder.ToString();
      }

      // When all three are blank, the labels come back with empty values rather than an empty
      // string.
      return $"Code: {separator}Title: {separator}Message: ";
    }
  }
}
