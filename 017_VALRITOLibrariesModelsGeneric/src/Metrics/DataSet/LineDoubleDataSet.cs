/*
 * Line dataset whose values are doubles; its label and styling come from GraphDataSetLine.
 */
using VALRITO.Libraries.Models.Generic.Metrics.Interfaces;
using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.Metrics.DataSet
{
    public class LineDoubleDataSet : GraphDataSetLine
    {
        public List<double> data { get; set; }
    }
}
