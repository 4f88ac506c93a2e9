/*
 * Contract for x-axis scale entries, each exposing a read-only type string.
 */
namespace VALRITO.Models.Generic.Metrics.Options.Scales.xAxesScale
{
    public interface IxAxesScale
    {
        string type { get; }
        
    }
}
