/*
 * Operand name constants for run filters. Because this class derives from RunQueryOrderByField,
 * that class's static names can also be reached through this type, as in
 * RunQueryFilterOperandType.STATUS.
 */
using VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.OrderBy;

namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.Filters;

public class RunQueryFilterOperandType : RunQueryOrderByField
{
    public static string ACTIVITYTYPE => "ActivityType";
    public static string LATESTONLY => "LatestOnly";
    public static string RUNGROUPID => "RunGroupId";
}
