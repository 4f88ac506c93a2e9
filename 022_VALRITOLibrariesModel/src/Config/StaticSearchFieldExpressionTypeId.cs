/*
 * Only member is ContextKey with id 1; 0 is unnamed.
 */
namespace VALRITO.Libraries.Model.Config
{
    public enum StaticSearchFieldExpressionTypeId
    {
        ContextKey = 1,
    }
}
