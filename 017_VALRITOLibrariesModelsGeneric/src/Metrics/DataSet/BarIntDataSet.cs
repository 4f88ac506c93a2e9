/*
 * Bar dataset whose values are ints; its label and styling come from GraphDataSetBar.
 */
using System.Collections.Generic;
using VALRITO.Libraries.Models.Generic.Metrics.Interfaces;

namespace VALRITO.Libraries.Models.Generic.Metrics.DataSet
{
    public class BarIntDataSet : GraphDataSetBar
    {
        public List<int> data { get; set; }
    }
}
