using System;

using VALRITO.Models.Generic.Base.Abstract;

namespace VALRITO.Models.Generic.Base.Windows
{
  [Serializable]
  public sealed class DomainUser : BaseString
  {
    #region Fields & Properties

    private const string DOMAIN_SPLIT = @"\";

    #endregion
    #region Constructors

    public DomainUser()
    {
      this._value = null;
    }

    public DomainUser(string domainUser)
    {
      this._value = domainUser;
    }

    #endregion
    #region Overridden Operators

    /// <summary>
    /// A null string converts to a null reference rather than a wrapper holding null.
    /// </summary>
    public static implicit operator DomainUser(string domainUser)
    {
      if (domainUser == null)
      {
        return null;
      }

      return new DomainUser(domainUser);
    }

    public static implicit operator string(DomainUser domainUser)
    {
      if (domainUser == null)
      {
        return null;
      }

      return domainUser._value;
    }

    #endregion

    #region Overridden Methods

    public override string ToString()
    {
      return this._value;
    }

    #endregion
    #region Methods

    public string GetDomain()
    {
      string returnValue = string.Empty;

      if (this._value.IndexOf(DOMAIN_SPLIT) != -1)
      {
        // For CORP\alice this gives CORP; a value without a backslash gives an empty domain.
        returnValue = this._value.Split(DOMAIN_SPLIT[0])[0];
      }

      return returnValue;
    }

    public string GetUser()
    {
      string returnValue = string.Empty;

      if (this._value.IndexOf(DOMAIN_SPLIT) != -1)
      {
        // Only the segment after the first backslash is returned, so A\b\c gives b; without a
        // backslash the whole value is the user.
        returnValue = this._value.Split(DOMAIN_SPLIT[0])[1];
      }
      else
      {
        returnValue = this._value;
      }

      return returnValue;
    }

    #endregion
  }
}
