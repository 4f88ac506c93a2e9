/*
 * Line dataset whose values are ints; its label and styling come from GraphDataSetLine.
 */
using VALRITO.Libraries.Models.Generic.Metrics.Interfaces;
using System.Collections.Generic;

namespace VALRITO.Libraries.Models.Generic.Metrics.DataSet
{
    public class LineIntDataSet : GraphDataSetLine
    {
        public List<int> data { get; set; }
    }
}
