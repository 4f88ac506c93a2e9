/*
 * A serializable From and To pair that LogView holds as its group count range.
 */
using System;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    public class GroupCountFilter
    {
        public int From { get; set; }

        public int To { get; set; }
    }
}
