/*
 * Two independent flags, Create and Update, both false by default.
 */
namespace VALRITO.Libraries.Model.Config.RepositoryParameters
{
    public class AutomappingOperation
    {
        public bool Create { get; set; }
        public bool Update { get; set; }
    }
}
