namespace VALRITO.Libraries.Models.Update.Artifacts
{
  /// <summary>
  /// Class RequestStatus.
  /// </summary>
  public class RequestStatus
  {
    /// <summary>
    /// Gets or sets a value indicating whether [status ok].
    /// </summary>
    /// <value><c>true</c> if [status ok]; otherwise, <c>false</c>.</value>
    public bool StatusOk { get; set; }
    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    /// <value>The message.</value>
    public string Message { get; set; }
  }
}
