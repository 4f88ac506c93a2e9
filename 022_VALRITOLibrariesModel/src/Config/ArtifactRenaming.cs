/*
 * Holds a replacement display value of up to 256 characters, tied to a search field, event detail
 * and repository, and how it is shown.
 */
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Config
{
    public class ArtifactRenaming
    {
        public SearchField SearchField { get; set; }
        public EventDetail EventDetail { get; set; }
        public Repository Repository { get; set; }

        [StringLength(256)]
        public string Value { get; set; }
        public DisplayFieldType DisplayFieldType { get; set; }
    }
}
