/*
 * Processing outcome codes, with their numeric values fixed explicitly from 0 to 3.
 */
namespace VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    public enum ProcessingState
    {
        Unprocessed = 0,
        Processed = 1,
        CompletedWithWarnings = 2,
        Failed = 3
    }
}
