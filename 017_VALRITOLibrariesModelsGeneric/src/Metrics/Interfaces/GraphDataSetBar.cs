/*
 * Base for bar datasets: it holds the label and styling fields, and each concrete bar dataset adds
 * its own typed data list. The constructor sets the default widths. SetColor fills all four color
 * strings from a ColorPallet, first building one from a GallerelColor if needed. It returns the
 * same object, so a call can be chained onto construction.
 */
using System.ComponentModel.DataAnnotations;
using VALRITO.Models.Generic.Metrics.Colors;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Metrics.Interfaces
{
    public abstract class GraphDataSetBar : IGraphDataSetBar
    {
        public string label { get; set; }
        public string backgroundColor { get; set; }
        public string borderColor { get; set; }
        public int borderWidth { get; set; }
        public bool borderSkipped { get; set; }
        public string hoverBackgroundColor { get; set; }
        public string hoverBorderColor { get; set; }
        public int hoverBorderWidth { get; set; }

        /// <summary>
        /// The color strings stay null until SetColor runs, so a dataset built only through this
        /// constructor has widths of 1 and no colors.
        /// </summary>
        public GraphDataSetBar() : base()
        {
            this.borderWidth = 1;
            this.hoverBorderWidth = 1;
            this.borderSkipped = false;
        }

        /// <summary>
        /// Wraps the GallerelColor in a new ColorPallet and hands it to the ColorPallet overload,
        /// so both overloads give the same result.
        /// </summary>
        public GraphDataSetBar SetColor(GallerelColor color)
        {
            ColorPallet colorPallet = new ColorPallet(color);
            return SetColor(colorPallet);
        }

        public GraphDataSetBar SetColor(ColorPallet colorPallet)
        {
            // For a dark color, backgroundColor gets 0.5, borderColor 0.8, and both hover colors
            // 1. A light color lowers these to 0.3, 0.5 and 0.8.
            float borderColorAlpha = 0.5f;
            float hoverBorderColorAlpha = 0.8f;
            float hoverBackgroundColorAlpha = 1f;

            if (colorPallet.IsLightColor())
            {
                borderColorAlpha = 0.3f;
                hoverBorderColorAlpha = 0.5f;
                hoverBackgroundColorAlpha = 0.8f;
            }

            // Raises both widths from the constructor's 1 to 2, so a colored dataset always draws
            // thicker borders.
            this.borderWidth = 2;
            this.backgroundColor = colorPallet.GetRGBA(borderColorAlpha);
            this.borderColor = colorPallet.GetRGBA(hoverBorderColorAlpha);
            this.hoverBackgroundColor = colorPallet.GetRGBA(hoverBackgroundColorAlpha);
            this.hoverBorderColor = colorPallet.GetRGBA(hoverBackgroundColorAlpha);
            this.hoverBorderWidth = 2;

            return this;
        }
    }
}
