/*
 * One sort key of a runs query: a direction and a field name.
 */
namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.OrderBy;

public class RunQueryOrderBy
{
    public string Order { get; set; }
    public string OrderBy { get; set; }
}
