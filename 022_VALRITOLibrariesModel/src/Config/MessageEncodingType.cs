/*
 * Encoding choices 1 to 6 after None; MaxPredefinedConstant stands apart at 99.
 */
namespace VALRITO.Libraries.Model.Config
{
    public enum MessageEncodingType
    {
        None = 0,
        UTF8 = 1,
        UTF16 = 2,
        ASCII = 3,
        Windows1252 = 4,
        ISO8859_1 = 5,
        EBCDIC = 6,
        MaxPredefinedConstant = 99
    }
}
