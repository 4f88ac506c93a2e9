/*
 * Scale options that also carry a responsive flag and a tooltips object of any shape.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Options
{
    public class ScalesResponsiveTooltipsOptions : ScalesOptions
    {
        public bool responsive { get; set; }
        public object tooltips { get; set; }
    }
}
