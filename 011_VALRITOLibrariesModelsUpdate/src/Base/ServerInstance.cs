/*
 * Wraps a SQL Server name of the form host or host\instance, optionally followed by ,port, and
 * splits it into parts. Implicit conversions map null to null in both directions. The part methods
 * read _value directly, so they expect it to be set.
 */
namespace VALRITO.Libraries.Models.Update.Base
{
  using System;
  using System.Runtime.Serialization;

  [Serializable]
  public sealed class ServerInstance : AbstractStringBase
  {
    private const String INSTANCE_SPLIT = @"\";

    public ServerInstance() : base() { _value = null; }
    public ServerInstance(string serverInstance) { _value = serverInstance; }
    private ServerInstance(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public static implicit operator ServerInstance(string serverInstance)
    {
      return ( ((serverInstance == null) ? null : new ServerInstance(serverInstance)) );
    }

    public static implicit operator string(ServerInstance serverInstance)
    {
      return ( ((serverInstance == null) ? null : serverInstance._value) );
    }

    public override string ToString()
    {
      return ( _value );
    }

    public string GetHost()
    {
      string host = string.Empty;

      // Example: db01\SQLEXPRESS gives db01; with no backslash the whole value comes back,
      // including any ,port suffix.
      if ( _value.IndexOf(INSTANCE_SPLIT) != -1 )
      {
        host = _value.Split(INSTANCE_SPLIT.ToCharArray())[0];
      }
      else
      {
        host = _value;
      }

      return host;
    }

    /// <summary>
    /// True for a server\instance value.
    /// </summary>
    public bool HasInstance()
    {
      return ( _value.IndexOf(INSTANCE_SPLIT) != -1 );
    }

    /// <summary>
    /// The value without a ",port" part, e.g. host\instance for host\instance,1433.
    /// </summary>
    public string ToStringWithoutPortConfig()
    {
      return ( _value.Split(',')[0] );
    }

    public string GetInstance()
    {
      // Stays empty when the value contains no backslash.
      string instanceName = string.Empty;

      if ( _value.IndexOf(INSTANCE_SPLIT) != -1 )
      {
        // Takes the segment right after the first backslash and keeps any port, so db01\SQL,1433
        // yields SQL,1433.
        instanceName = _value.Split(INSTANCE_SPLIT.ToCharArray())[1];
      }

      return instanceName;
    }
  }
}
