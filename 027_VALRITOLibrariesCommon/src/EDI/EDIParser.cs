using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VALRITO.Libraries.Common.EDI
{
    /// <summary>
    /// Reads EDIFACT text. The delimiters are a UNA service string advice such as "UNA:+.? '":
    /// component separator at index 3, data element separator at 4, release character at 6 and
    /// segment terminator at 8. Without one (fewer than 9 characters) the EDIFACT defaults are used.
    /// </summary>
    public class EDIParser
    {
        private static readonly string[] UNHIdentifierNames =
        {
            "MessageType", "MessageVersionNumber", "MessageReleaseNumber", "ControllingAgencyCoded",
            "AssociationAssignedCode", "CodeListDirectoryVersionNumber", "MessageTypeSubFunctionIdentification"
        };

        private readonly char _componentSeparator;
        private readonly char _elementSeparator;
        private readonly char _releaseCharacter;
        private readonly char _segmentTerminator;

        public EDIParser(string delimiters)
        {
            var una = delimiters != null && delimiters.Length >= 9 ? delimiters : "UNA:+.? '";
            _componentSeparator = una[3];
            _elementSeparator = una[4];
            _releaseCharacter = una[6];
            _segmentTerminator = una[8];
        }

        /// <summary>
        /// The fields of the first UNH segment by name: MessageReferenceNumber and the parts of the
        /// message identifier (MessageType, MessageVersionNumber, ...; "" when absent). Null when the
        /// text has no UNH segment.
        /// </summary>
        public Dictionary<string, string> ParseEdifactUNHHeader(string edifact)
        {
            var segment = Split(edifact ?? "", _segmentTerminator)
                .Select(s => s.TrimStart('\r', '\n', ' '))
                .FirstOrDefault(s => s.StartsWith("UNH" + _elementSeparator));
            if (segment == null)
            {
                return null;
            }

            var elements = Split(segment, _elementSeparator);
            var identifier = elements.Count > 2 ? Split(elements[2], _componentSeparator) : new List<string>();

            var header = new Dictionary<string, string> { ["MessageReferenceNumber"] = elements.Count > 1 ? Unescape(elements[1]) : "" };
            for (var i = 0; i < UNHIdentifierNames.Length; i++)
            {
                header[UNHIdentifierNames[i]] = i < identifier.Count ? Unescape(identifier[i]) : "";
            }

            return header;
        }

        /// <summary>
        /// Splits on the separator, skipping a separator that follows the release character. The
        /// pieces keep their release characters.
        /// </summary>
        private List<string> Split(string text, char separator)
        {
            var pieces = new List<string>();
            var current = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == _releaseCharacter && i + 1 < text.Length)
                {
                    current.Append(text[i]).Append(text[++i]);
                }
                else if (text[i] == separator)
                {
                    pieces.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(text[i]);
                }
            }

            pieces.Add(current.ToString());
            return pieces;
        }

        private string Unescape(string value)
        {
            var result = new StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] == _releaseCharacter && i + 1 < value.Length)
                {
                    i++;
                }

                result.Append(value[i]);
            }

            return result.ToString();
        }
    }
}
