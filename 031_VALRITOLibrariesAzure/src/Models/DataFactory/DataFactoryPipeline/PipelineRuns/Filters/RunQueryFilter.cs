/*
 * One filter of a pipeline runs query: an operand, an operator and the values to compare against.
 * The operand and operator strings have constants in RunQueryFilterOperandType and
 * RunQueryFilterOperatorType.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.Filters;

public class RunQueryFilter
{
    [JsonProperty("operand")]
    public string Operand { get; set; }

    [JsonProperty("Operator")]
    public string Operator { get; set; }

    [JsonProperty("values")]
    public List<string> Values { get; set; }
}
