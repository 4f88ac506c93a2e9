/*
 * Enabled starts true through its initializer, not false.
 */
namespace VALRITO.Libraries.Model.Config.SystemParameters
{
    public class DatabaseMaintenance
    {
        public bool Enabled { get; set; } = true;
    }
}
