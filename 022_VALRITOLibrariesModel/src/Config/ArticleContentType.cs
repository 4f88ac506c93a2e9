/*
 * Byte-sized article content format: HTML is 0, Markdown is 1.
 */
namespace VALRITO.Libraries.Model.Config
{
    public enum ArticleContentType : byte
    {
        HTML,
        Markdown
    }
}
