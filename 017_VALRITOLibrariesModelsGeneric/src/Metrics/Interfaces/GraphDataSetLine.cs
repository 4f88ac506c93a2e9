/*
 * Base for line datasets: it holds the label plus the line and point styling fields, and each
 * concrete line dataset adds its own typed data list. There is no constructor, so until SetColor
 * runs, the flags are false, the numbers are 0, and the strings and borderDash are null. SetColor
 * takes either a GallerelColor or a ColorPallet and sets every styling field in one pass. It
 * returns the same object so the call can be chained.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using VALRITO.Models.Generic.Metrics.Colors;

namespace VALRITO.Libraries.Models.Generic.Metrics.Interfaces
{
    public abstract class GraphDataSetLine : IGraphDataSetLine
    {
        public string label { get; set; }

        public bool fill { get; set; }
        public float lineTension { get; set; }
        public int borderWidth { get; set; }

        public string backgroundColor { get; set; }
        public string borderColor { get; set; }
        public string borderCapStyle { get; set; }
        public List<string> borderDash { get; set; }
        public float borderDashOffset { get; set; }
        public string borderJoinStyle { get; set; }
        public string pointBorderColor { get; set; }
        public string pointBackgroundColor { get; set; }
        public int pointBorderWidth { get; set; }
        public int pointHoverRadius { get; set; }
        public string pointHoverBackgroundColor { get; set; }
        public string pointHoverBorderColor { get; set; }
        public int pointHoverBorderWidth { get; set; }
        public int pointRadius { get; set; }
        public int pointHitRadius { get; set; }

        /// <summary>
        /// Builds a ColorPallet from the GallerelColor and delegates, so both overloads end in the
        /// same assignments.
        /// </summary>
        public GraphDataSetLine SetColor(GallerelColor color)
        {
            ColorPallet colorPallet = new ColorPallet(color);
            return SetColor(colorPallet);
        }

        public GraphDataSetLine SetColor(ColorPallet colorPallet)
        {
            // Three alpha levels are used. For a dark color they are 0.5 for backgroundColor, 0.8
            // for the border and point border, and 1 for the point hover colors. A light color
            // lowers them to 0.3, 0.5 and 0.8.
            float borderColorAlpha = 0.5f;
            float colorAlpha = 0.8f;
            float hoverColorAlpha = 1f;

            if (colorPallet.IsLightColor())
            {
                borderColorAlpha = 0.3f;
                colorAlpha = 0.5f;
                hoverColorAlpha = 0.8f;
            }

            // Besides the colors, this overwrites fill, tension, widths, radii, cap and join
            // styles with fixed values. Any value set before the call is lost, so custom styling
            // must be applied afterwards.
            this.fill = false;
            this.lineTension = 0.0f;
            this.borderWidth = 2;
            this.backgroundColor = colorPallet.GetRGBA(borderColorAlpha);
            this.borderColor = colorPallet.GetRGBA(colorAlpha);
            this.borderCapStyle = "butt";
            // A new empty list is made on every call, so two datasets never share one borderDash
            // list.
            this.borderDash = new List<string>();
            this.borderDashOffset = 0.0f;
            this.borderJoinStyle = "miter";
            this.pointBorderColor = colorPallet.GetRGBA(colorAlpha);
            // The point fill is a fixed white and does not follow the palette.
            this.pointBackgroundColor = "#fff";
            this.pointBorderWidth = 1;
            this.pointHoverRadius = 2;
            this.pointHoverBackgroundColor = colorPallet.GetRGBA(hoverColorAlpha);
            this.pointHoverBorderColor = colorPallet.GetRGBA(hoverColorAlpha);
            this.pointHoverBorderWidth = 2;
            this.pointRadius = 1;
            this.pointHitRadius = 2;

            return this;
        }
    }
}
