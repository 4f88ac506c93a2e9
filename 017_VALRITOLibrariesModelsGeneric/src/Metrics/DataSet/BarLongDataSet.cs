/*
 * Bar dataset whose values are longs; its label and styling come from GraphDataSetBar.
 */
using System.Collections.Generic;
using VALRITO.Libraries.Models.Generic.Metrics.Interfaces;

namespace VALRITO.Libraries.Models.Generic.Metrics.DataSet
{
    public class BarLongDataSet : GraphDataSetBar
    {
        public List<long> data { get; set; }
    }
}
