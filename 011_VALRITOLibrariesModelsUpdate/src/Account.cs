namespace VALRITO.Libraries.Models.Update
{
  using System;

  [Serializable]
  public class Account
  {
    /// <summary>
    /// Set AccountName
    /// </summary>
    public VALRITO.Models.Generic.Base.Windows.DomainUser Name { get; set; }
    public Base.Password Password { get; set; }

    /// <summary>
    /// Simple check if all properties are set.
    /// </summary>
    /// <returns>true if ok, otherwise false.</returns>
    public bool IsValid()
    {
      // The message is discarded; callers that need to know which property failed should use the
      // overload with the out parameter.
      string error;

      return IsValid(out error);
    }

    /// <summary>
    /// Simple check if all properties are set.
    /// </summary>
    /// <param name="error">Error details if any value is empty.</param>
    /// <returns>true if ok, otherwise false.</returns>
    public bool IsValid(out string error)
    {
      error = string.Empty;

      // Name and Password convert implicitly to string here; the Password conversion yields null
      // when the object itself is null.
      if (string.IsNullOrEmpty(Name))
      {
        error = "Name is null or empty";
      }

      // Checked after Name, so when both are empty only the password message is returned.
      if (string.IsNullOrEmpty(Password))
      {
        error = "Password is null or empty";
      }

      return string.IsNullOrEmpty(error);
    }
  }
}
