/*
 * X-axis scale whose type is always "time", with its settings held in a TimeScale.
 */
namespace VALRITO.Models.Generic.Metrics.Options.Scales.xAxesScale
{
    public class xAxesTimeScale : IxAxesScale
    {
        public string type
        {
            get { return "time"; }
        }

        public TimeScale time { get; set; }
    }
}
