namespace VALRITO.Models.Generic.AutoFields.Schemas.Interfaces
{
  /// <summary>
  /// type holds a FieldType or ContainerType name as text, e.g. "checkbox" or "tab".
  /// </summary>
  public interface ISchema
  {
    /// <summary>
    /// The parameter name, will be used for naming the label and parameter in Json
    /// </summary>
    string property { get; set; }

    /// <summary>
    /// Type "FieldType" or "ContainerType" to define the type of form field to use
    /// </summary>
    string type { get; set; }

    /// <summary>
    /// The description of the parameter to be displayed in the form, overrides ToString()
    /// </summary>
    string description { get; set; }
  }
}
