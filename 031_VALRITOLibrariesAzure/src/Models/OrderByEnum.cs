/*
 * Sort direction: ASC is zero and so the default; DESC is one.
 */
namespace VALRITO.Libraries.Azure.Models
{
    public enum OrderByEnum
    {
        ASC,
        DESC,
        
    }
}
