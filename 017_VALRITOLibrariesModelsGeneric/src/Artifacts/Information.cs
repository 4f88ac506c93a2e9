using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Models.Generic.Artifacts
{
	/// <summary>
	/// Class Information.
	/// </summary>
	[Serializable]
	public class Information
	{
		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		public ArtifactType Type { get; set; }

		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		/// <value>The version.</value>
		public string Version { get; set; }

		/// <summary>
		/// Gets or sets the properties.
		/// </summary>
		/// <value>The properties.</value>
		public Dictionary<string, string> Properties { get; set; }

		/// <summary>
		/// Gets or sets the error(s).
		/// </summary>
		/// <value>The errors.</value>
		public Dictionary<string, string> Errors { get; set; }
	}
}
