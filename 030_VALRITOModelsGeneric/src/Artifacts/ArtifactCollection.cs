/*
 * Keeps a list of artifacts with lookup by name, replace-or-add, and whole-list JSON import and
 * export through Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
namespace VALRITO.Models.Generic.Artifacts
{
  [Serializable]
  public class ArtifactCollection
  {
    #region Fields

    private List<Artifact> _values;

    #endregion

    #region Constructors

    public ArtifactCollection()
    {
      _values = new List<Artifact>();
    }

    public ArtifactCollection(string jsonString)
    {
      _values = new List<Artifact>();
    }

    #endregion

    #region Methods

    public List<Artifact> GetAll()
    {
      // Returns the internal list itself, so changes made by callers affect it until SetArtifact
      // or ImportArtifacts replaces it.
      return _values;
    }

    public Artifact GetArtifact(string artifactName)
    {
      // Matches the exact name, case-sensitively, after casting Name to string; returns null when
      // nothing matches.
      return _values.Where(a => (string)a.Name == artifactName).FirstOrDefault();
    }

    public void SetArtifact(Artifact artifact)
    {
      // Drops every entry with the same name, compared case-sensitively, then appends the new one,
      // so a replaced artifact moves to the end.
      var artifacts = _values.Where(a => string.Compare((string)a.Name, (string)artifact.Name, false) != 0).ToList();
      artifacts.Add(artifact);

      _values = artifacts;
    }

    public void ImportArtifacts(string jsonString)
    {
      _values = JsonConvert.DeserializeObject<List<Artifact>>(jsonString);
    }

    public string ExportArtifacts()
    {
      return JsonConvert.SerializeObject(_values);
    }

    #endregion
  }
}
