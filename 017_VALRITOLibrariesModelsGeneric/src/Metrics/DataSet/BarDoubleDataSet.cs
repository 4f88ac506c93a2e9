/*
 * Bar dataset whose values are doubles; its label and styling come from GraphDataSetBar.
 */
using System.Collections.Generic;
using VALRITO.Libraries.Models.Generic.Metrics.Interfaces;

namespace VALRITO.Libraries.Models.Generic.Metrics.DataSet
{
    public class BarDoubleDataSet : GraphDataSetBar
    {
        public List<double> data { get; set; }
    }
}
