/*
 * Adds an active flag to the deleted flag and audit fields.
 */
namespace VALRITO.Libraries.Model.Config.Interfaces
{
    public interface IConfigActiveDeletedItem : IConfigDeletedItem
    {
        bool IsActive { get; set; }
    }
}
