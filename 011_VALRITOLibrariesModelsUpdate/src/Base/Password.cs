/*
 * Wraps a password string in its own type. Implicit conversions go both ways and map null to null
 * in each direction, and ToString returns the raw stored text.
 */
namespace VALRITO.Libraries.Models.Update.Base
{
  using System;
  using System.Runtime.Serialization;

  [Serializable]
  public sealed class Password : AbstractStringBase
  {
    public Password() : base() { _value = null; }
    public Password(string password) { _value = password; }
    private Password(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public static implicit operator Password(string password)
    {
      return ( ((password == null) ? null : new Password(password)) );
    }

    public static implicit operator string(Password password)
    {
      return ( ((password == null) ? null : password._value) );
    }

    public override string ToString()
    {
      return ( _value );
    }
  }
}
