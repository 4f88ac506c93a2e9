/*
 * Operator name constants for a RunQueryFilter; each property returns a fixed string.
 */
namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.Filters;

public static class RunQueryFilterOperatorType
{
    public static string EQUALS => "Equals";
    public static string IN => "In";
    public static string NOTEQUALS => "NotEquals";
    public static string NOTIN => "NotIn";
}
