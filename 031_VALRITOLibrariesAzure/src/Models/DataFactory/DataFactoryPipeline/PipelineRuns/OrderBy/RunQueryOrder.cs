/*
 * Sort direction constants ASC and DESC for RunQueryOrderBy.Order.
 */
namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.OrderBy;

public static class RunQueryOrder
{
    public static string ASC => "ASC";
    public static string DESC => "DESC";
}
