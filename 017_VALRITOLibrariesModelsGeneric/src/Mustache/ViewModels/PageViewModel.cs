/*
 * One page link in a template: its number, its display text, and a CSS class for marking it
 * active.
 */
namespace VALRITO.Libraries.Models.Generic.Mustache.ViewModels
{
    public class PageViewModel
    {
        public int PageNumber { get; set; }
        public string DisplayName { get; set; }
        public string ActiveClass { get; set; }
    }
}
