/*
 * SQL login credentials and a flag saying whether the password is protected.
 */
namespace VALRITO.Libraries.Models.Update.Types
{
  public class SqlAuthentication
  {
    public string UserId { get; set; }

    public string Password { get; set; }

    public bool IsPasswordProtected { get; set; }
  }
}
