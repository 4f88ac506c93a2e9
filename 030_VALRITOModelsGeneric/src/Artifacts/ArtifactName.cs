/*
 * Wraps a string in the inherited _value field as a sortable name, with implicit conversions to
 * and from string that map null to null. CompareTo orders instances by a culture-sensitive
 * comparison of the wrapped strings.
 */
using System;
using Newtonsoft.Json;
using VALRITO.Models.Generic.Base.Abstract;

namespace VALRITO.Models.Generic.Artifacts
{
    [Serializable]
    public sealed class ArtifactName : BaseString, IComparable<ArtifactName>
    {
        #region Constructors

        public ArtifactName()
        {
            this._value = null;
        }
        public ArtifactName(string artifactName)
        {
            this._value = artifactName;
        }
        public static implicit operator ArtifactName(string artifactName)
        {
            if (artifactName == null)
            {
                return null;
            }
            else
            {
                return new ArtifactName(artifactName);
            }
        }
        public static implicit operator string(ArtifactName artifactName)
        {
            if (ReferenceEquals(artifactName, null))
            {
                return null;
            }
            return artifactName._value;
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return this._value;
        }
        public int CompareTo(ArtifactName other)
        {
            // A null other converts to a null string, and String.Compare puts null before any
            // string, so a named instance compares greater and two null values compare equal.
            return String.Compare(this._value, (string)other);
        }

        #endregion
    }
}
