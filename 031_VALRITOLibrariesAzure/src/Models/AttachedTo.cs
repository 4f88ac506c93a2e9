namespace VALRITO.Libraries.Azure.Models
{
	/// <summary>
	/// Describes the hosted service, deployment and role a classic disk is attached to; every field
	/// is a plain string and may be null when absent.
	/// </summary>
	public class AttachedTo
	{
		public string HostedServiceName { get; set; }
		public string DeploymentName { get; set; } 

		/// <summary>
		/// The name of the role if this disk is attached to the specified role instance
		/// </summary>
		public string RoleName { get; set; } 
	}
}
