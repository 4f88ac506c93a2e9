using VALRITO.Libraries.Api;

namespace VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRuns.Resubmit
{
	/// <summary>
	///     Resubmit Workflow Run Result
	/// </summary>
	public class ResubmitWorkflowRunResult
	{
		/// <summary>
		///     Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		public string Id { get; set; }

		/// <summary>
		///     Gets or sets a value indicating whether this
		///     <see cref="Models.LogicApps.WorkflowRuns.Resubmit.ResubmitWorkflowRunResult" /> is resubmitted.
		/// </summary>
		/// <value><c>true</c> if resubmitted; otherwise, <c>false</c>.</value>
		public bool Resubmitted { get; set; }

		/// <summary>
		///     Gets or sets the API response.
		/// </summary>
		/// <value>The response.</value>
		public ApiResponse ApiResponse { get; set; }

		/// <summary>
		///     Initializes a new instance of the
		///     <see cref="Models.LogicApps.WorkflowRuns.Resubmit.ResubmitWorkflowRunResult" /> class.
		/// </summary>
		public ResubmitWorkflowRunResult() { }

		/// <summary>
		///     Initializes a new instance of the
		///     <see cref="Models.LogicApps.WorkflowRuns.Resubmit.ResubmitWorkflowRunResult" /> class.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="resubmitted">If set to <c>true</c> resubmitted.</param>
		/// <param name="apiResponse">Response.</param>
		public ResubmitWorkflowRunResult(string id, bool resubmitted, ApiResponse apiResponse) :
			this()
		{
			// Resubmitted and ApiResponse are set independently, so a caller can record a response
			// even when Resubmitted is false.
			Id = id;
			Resubmitted = resubmitted;
			ApiResponse = apiResponse;
		}
	}
}
