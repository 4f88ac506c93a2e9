/*
 * Carries a time zone identifier string, given at construction or set later; nothing checks its
 * value.
 */
namespace VALRITO.Models.Generic.Base.Time
{
  public class DateTimeZone
  {
    #region Constructors

    public DateTimeZone()
    {
      
    }

    public DateTimeZone(string id)
    {
      this.Id = id;
    }

    #endregion

    #region Fields & Properties

    public string Id { get; set; }

    #endregion
  }
}
