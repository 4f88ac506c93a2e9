/*
 * Xpath is set to 1, so RegExp implicitly becomes 2.
 */
namespace VALRITO.Libraries.Model.Config
{
    public enum UserDefinedFieldType
    {
        Xpath = 1,
        RegExp,
    }
}
