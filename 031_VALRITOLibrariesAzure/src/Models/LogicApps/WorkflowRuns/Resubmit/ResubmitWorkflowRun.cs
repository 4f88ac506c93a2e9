namespace VALRITO.Libraries.Azure.Models.LogicApps.WorkflowRuns.Resubmit
{
	/// <summary>
	///     Resubmit Workflow Run
	/// </summary>
	public class ResubmitWorkflowRun
	{
		/// <summary>
		///     Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		public string Id { get; set; }

		/// <summary>
		/// Neither property has a JsonProperty attribute, so each is serialized under its CLR name.
		/// </summary>
		public string Trigger { get; set; }

		/// <summary>
		///     Initializes a new instance of the
		///     <see cref="Models.LogicApps.WorkflowRuns.Resubmit.ResubmitWorkflowRun" /> class.
		/// </summary>
		public ResubmitWorkflowRun() { }

		/// <summary>
		///     Initializes a new instance of the
		///     <see cref="Models.LogicApps.WorkflowRuns.Resubmit.ResubmitWorkflowRun" /> class.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="trigger">Trigger.</param>
		public ResubmitWorkflowRun(string id, string trigger)
		{
			// Stores both values unchecked; null is accepted for either.
			Id = id;
			Trigger = trigger;
		}
	}
}
