/*
 * Contract for a named graph result whose graph type is read-only.
 */
using System.Dynamic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Metrics.Interfaces
{
	public interface IGraphResponse
	{
		string Name { get; set; }
		GraphType GraphType { get; }
	}
}
