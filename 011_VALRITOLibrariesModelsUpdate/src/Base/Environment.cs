/*
 * Wraps an environment name in its own type. Implicit conversion from string keeps null as null
 * and otherwise builds a new instance. Conversion back to string and ToString both return the
 * stored text.
 */
namespace VALRITO.Libraries.Models.Update.Base
{
  using System;
  using System.Runtime.Serialization;

  [Serializable]
  public sealed class Environment : AbstractStringBase
  {
    public Environment() : base() { _value = null; }
    public Environment(string environment) { _value = environment; }
    private Environment(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public static implicit operator Environment(string environment)
    {
      return ( ((environment == null) ? null : new Environment(environment)) );
    }

    public static implicit operator string(Environment environment)
    {
      return ( environment._value );
    }

    public override string ToString()
    {
      return ( _value );
    }
  }
}
