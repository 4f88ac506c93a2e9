/*
 * Field name constants for ordering run queries; RunQueryFilterOperandType inherits them, so these
 * names also serve as filter operands.
 */
namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.OrderBy;

/// <summary>
/// This class is not static, unlike RunQueryOrder, and that is what allows
/// RunQueryFilterOperandType to derive from it.
/// </summary>
public class RunQueryOrderByField
{
    public static string ACTIVITYNAME => "ActivityName";
    public static string ACTIVITYRUNEND => "ActivityRunEnd";
    public static string ACTIVITYRUNSTART => "ActivityRunStart";
    public static string PIPELINENAME => "PipelineName";
    public static string RUNEND => "RunEnd";
    public static string RUNSTART => "RunStart";
    public static string STATUS => "Status";
    public static string TRIGGERNAME => "TriggerName";
    public static string TRIGGERRUNTIMESTAMP => "TriggerRunTimestamp";
}
