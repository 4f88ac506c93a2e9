namespace VALRITO.Models.Generic.AutoFields.Types
{
  /// <summary>
  /// text is 0, so an unset field type is text, which matches its summary as the default. The
  /// lowercase names serialize as written.
  /// </summary>
  public enum FieldType
  {
    /// <summary>
    /// Default.
    /// </summary>
    text,
    /// <summary>
    /// Only accept number values.
    /// </summary>
    number,
    /// <summary>
    /// Boolean value check box.
    /// </summary>
    checkbox,
    repeat,
    /// <summary>
    /// Show a text area.
    /// </summary>
    textarea,
    /// <summary>
    /// Show a code text area.
    /// </summary>
    codemirror,
    /// <summary>
    /// Show a dropdown select with values.
    /// </summary>
    select,
    /// <summary>
    /// Hide value with "dots"
    /// </summary>
    password
  }
}
