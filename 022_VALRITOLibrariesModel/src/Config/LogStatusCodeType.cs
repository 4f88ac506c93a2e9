/*
 * Log status codes 0 to 4, ordered from None to Error.
 */
namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// LogStatusCode
    /// </summary>
    public enum LogStatusCodeType
    {
        None = 0,
        Information = 1,
        Success = 2,
        Warning = 3,
        Error = 4
    }
}
