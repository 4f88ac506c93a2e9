/*
 * Compares workflow runtime log entries by content, for collections and LINQ operators that accept
 * an IEqualityComparer.
 */
namespace VALRITO.Libraries.Azure.Models.LogicApps.ResourceLogs
{
    using System.Collections.Generic;

    public class WorkflowRuntimeComparer : IEqualityComparer<WorkflowRuntimeLog>
    {
        public bool Equals(WorkflowRuntimeLog x, WorkflowRuntimeLog y)
        {
            // The same reference, including both arguments being null, counts as equal; exactly
            // one null does not.
            if (ReferenceEquals(x, y)) return true;

            if (x is null || y is null) return false;

            // Two entries are equal when time, level, workflow id, operation name and resource id
            // all match; any other fields are ignored.
            return x.Time == y.Time &&
                   x.Level == y.Level &&
                   x.WorkflowId == y.WorkflowId &&
                   x.OperationName == y.OperationName &&
                   x.ResourceId == y.ResourceId;
        }

        /// <summary>
        /// Delegates to the entry's own GetHashCode. A null argument throws NullReferenceException.
        /// </summary>
        public int GetHashCode(WorkflowRuntimeLog obj) => obj.GetHashCode();
    }
}
