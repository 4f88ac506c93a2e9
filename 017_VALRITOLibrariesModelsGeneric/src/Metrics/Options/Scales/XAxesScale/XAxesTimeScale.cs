/*
 * X axis whose type always reads "time" and cannot be set; its time settings live in the TimeScale
 * held by time.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale
{
    public class XAxesTimeScale : IXAxesScale
    {
        public string type
        {
            get
            {
                return "time";
            }
        }

        public TimeScale time { get; set; }
    }
}
