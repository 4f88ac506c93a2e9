/*
 * Describes a SQL Server database and derives connection details from it. GetConnectionString
 * builds a SQL-login string when UseAzureSqlManagedInstance is set and an integrated-security
 * string otherwise. It then appends Encrypt and TrustServerCertificate from the two settings
 * objects the constructor creates. CleanReturn produces a trimmed copy, and GetSqlServerHost
 * reduces the server value to a bare host name.
 */
namespace VALRITO.Libraries.Models.Update.Types
{
  using VALRITO.Libraries.Models.Update.Base;
  using System;
  using System.Text;
  using Abstract;

  /// <summary>
  /// Class Database. (Microsoft SQL Server objects).
  /// Implements the <see cref="VALRITO.Libraries.Models.Update.Types.Abstract.BaseType" />
  /// </summary>
  /// <seealso cref="VALRITO.Libraries.Models.Update.Types.Abstract.BaseType" />
  /// <seealso cref="VALRITO.Libraries.Models.Update.Base.ServerInstance" />
  [Serializable]
  public class Database : BaseType
  {
    /// <summary>
    /// Encryption starts with both flags true and TrustServerCertificate with both false, so a new
    /// instance's connection strings carry Encrypt=true and no TrustServerCertificate until these
    /// are changed.
    /// </summary>
    public Database()
    {
      Encryption = new Encryption();
      TrustServerCertificate = new TrustServerCertificate();
      SqlAuthentication = new SqlAuthentication();
    }

    public string Host { get; set; }

    public ServerInstance Server { get; set; }

    public string Name { get; set; }

    public bool Update { get; set; }

    public string BackupPath { get; set; }

    public string DefaultPath { get; set; }

    public string DefaultPathLog { get; set; }

    public Encryption Encryption { get; set; }

    public TrustServerCertificate TrustServerCertificate { get; set; }

    public bool UseAzureSqlManagedInstance { get; set; }

    public SqlAuthentication SqlAuthentication { get; set; }

    public bool MultipleActiveResultSets { get; set; }
    public bool PersistSecurityInfo { get; set; }

    /// <summary>
    /// Always emits integrated security, ignoring UseAzureSqlManagedInstance and SqlAuthentication;
    /// the flag handling matches the newer overload.
    /// </summary>
    [Obsolete("Please use the overload with useMasterDb parameter as it sets all the extra parameters for secure connection.")]
    public string GetConnectionString()
    {
      var connectionString = new StringBuilder(string.Format("Data Source={0};Initial Catalog={1};Integrated Security=SSPI",
          this.Server, this.Name));

      if (this.Encryption != null)
      {
        if (this.Encryption.TargetEncryptConnection || this.Encryption.SourceEncryptConnection)
        {
          connectionString.Append(";Encrypt=true");
        }
      }

      if (this.TrustServerCertificate != null)
      {
        if (this.TrustServerCertificate.TargetTrustServerCertificate || this.TrustServerCertificate.SourceTrustServerCertificate)
        {
          connectionString.Append(";TrustServerCertificate=true");
        }
      }

      return connectionString.ToString();
    }

    /// <summary>
    /// Example without the Azure flag: Server db01\SQL, Name Shop and default flags give Data
    /// Source=db01\SQL; Initial Catalog=Shop; Integrated Security=SSPI;Encrypt=true. useMasterDb
    /// puts master in the catalog. The Azure branch writes the bool settings as True or False and
    /// reads SqlAuthentication, so that object must be set.
    /// </summary>
    public string GetConnectionString(bool useMasterDb = false)
    {
      // Create the connection to Master or OMS database. Data Source=.\SQLEXPRESS;Initial Catalog=DatabaseName; Integrated Security=SSPI;
      var connectionString = new StringBuilder(this.UseAzureSqlManagedInstance ?
        string.Format("Server={0};", this.Server) +
        "Initial Catalog=" + (useMasterDb ? "master" : this.Name) + "; " +
        string.Format("PersistSecurityInfo={0}; ", this.PersistSecurityInfo) +
        "User ID=" + this.SqlAuthentication.UserId + ";" +
        "Password=" + this.SqlAuthentication.Password + "; " +
        string.Format("MultipleActiveResultSets={0};", this.MultipleActiveResultSets) +
        "Connection Timeout=30"
      :
        string.Format("Data Source={0}; ", this.Server) +
        "Initial Catalog=" + (useMasterDb ? "master" : this.Name) + "; " +
        "Integrated Security=SSPI");

      // Either the source or the target flag is enough; a null settings object adds nothing, and
      // the certificate check below works the same way.
      if (Encryption != null)
      {
        if (Encryption.TargetEncryptConnection || Encryption.SourceEncryptConnection)
        {
          connectionString.Append(";Encrypt=true");
        }
      }

      if (TrustServerCertificate != null)
      {
        if (TrustServerCertificate.TargetTrustServerCertificate || TrustServerCertificate.SourceTrustServerCertificate)
        {
          connectionString.Append(";TrustServerCertificate=true");
        }
      }

      return connectionString.ToString();
    }

    /// <summary>
    /// Copies only name, server, the three paths, the SQL login and the Azure flag. Host, Version,
    /// Account and the other settings come back as constructor defaults, and Server and
    /// SqlAuthentication are shared references, not copies.
    /// </summary>
    public Database CleanReturn()
    { 
      return new Database() { Name = this.Name, Server = this.Server, 
        DefaultPath = this.DefaultPath, DefaultPathLog = this.DefaultPathLog, 
        BackupPath = this.BackupPath, SqlAuthentication = this.SqlAuthentication, 
        UseAzureSqlManagedInstance = this.UseAzureSqlManagedInstance };
    }

    public string GetSqlServerHost()
    {
      if (this.UseAzureSqlManagedInstance == false)
      {
        // Without the Azure flag the whole server value is returned, so any instance name or port
        // stays in.
        return this.Server;
      }

      // Azure SQL Managed Instance sets the Host as the first part of the Server name.
      if (!string.IsNullOrEmpty(this.Host))
      {
        return this.Host;
      }

      // Server name is e.g. tcp:host,port
      var serverName = this.Server.ToString();

      // Get the part between ":" and "," - Get host from Server name
      var start = serverName.IndexOf(':');
      var end = serverName.IndexOf(',');
      if (end < 0)
      {
        end = serverName.Length;
      }
      // Example: tcp:sql1.public.example,3342 has the colon at 3 and the comma at 23, giving
      // Substring(4, 19) = sql1.public.example, then sql1.example once .public is dropped. With no
      // colon the start is -1, so the host begins at 0.
      var host = serverName.Substring(start + 1, end - start - 1);

      if (host.Contains(".public"))
      {
        host = host.Replace(".public", "");
      }

      return host;
    }
  }
}
