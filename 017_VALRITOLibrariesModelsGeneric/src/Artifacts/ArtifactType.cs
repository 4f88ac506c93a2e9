/*
 * Kinds of artifact that an Information record's Type can name, numbered 0 to 2.
 */
using System;

namespace VALRITO.Libraries.Models.Generic.Artifacts
{
	/// <summary>
	/// Enum ArtifactType
	/// </summary>
	[Serializable]
	public enum ArtifactType
    {
        WindowsService,
        WebApplication,
        Database
    }
}
