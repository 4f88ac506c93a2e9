/*
 * Wraps an artifact name string and converts implicitly to and from string, with null mapping to
 * null in both directions.
 */
using System;
using VALRITO.Libraries.Models.Generic.Base.Abstract;

namespace VALRITO.Libraries.Models.Generic.Artifacts
{
	[Serializable]
	public sealed class ArtifactName : BaseString, IComparable<ArtifactName>
	{
		public ArtifactName()
		{
			_value = null;
		}

		public ArtifactName(string artifactName)
		{
			_value = artifactName;
		}

		public static implicit operator ArtifactName(string artifactName)
		{
			return artifactName == null ? null : new ArtifactName(artifactName);
		}

		public static implicit operator string(ArtifactName artifactName)
		{
			return artifactName?._value;
		}

		public override string ToString()
		{
			return _value;
		}

		public int CompareTo(ArtifactName other)
		{
			// The other name converts to its string first, so a null other is compared as a null
			// string.
			return string.Compare(_value, other);
		}
	}
}
