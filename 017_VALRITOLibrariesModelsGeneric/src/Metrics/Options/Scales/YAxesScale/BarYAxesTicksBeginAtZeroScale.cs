/*
 * Bar y axis whose ticks always report beginAtZero as true. Each read builds a new anonymous
 * object, and there is no setter.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale
{
    public class BarYAxesTicksBeginAtZeroScale : IYAxesScale
    {
        public object ticks
        {
            get
            {
                return new
                {
                    beginAtZero = true
                };
            }
        }

    }
}
