/*
 * Supplies LDAP connection settings and builds connection objects from them, caching the settings
 * for ten seconds. GetLdapConnections goes through the cache, which calls LoadLdapSettings on a
 * miss, and GetLdapConnection picks one entry from that result by Id. When RunningInAzure is true
 * the injected options are used as they are. Otherwise settings.json under the content root is
 * read, and if any password there is not marked as protected, the whole file is written back
 * through the converter and read again. The file helpers depend on _path, which is only set
 * outside the Azure case.
 */
using LazyCache;

using Microsoft.Extensions.Options;

using Newtonsoft.Json;

using Gallerel.LDAP.Libraries;
using Gallerel.LDAP.Libraries.Common;
using Gallerel.LDAP.WebAPI.Models;
using Gallerel.LDAP.WebAPI.Models.Settings;

namespace Gallerel.LDAP.WebAPI.DependencyInjection;

public class LdapService : Abstraction.ILdapService
{
    private readonly IAppCache _cache;
    private readonly LdapSettings _ldapSettings;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Stays null when RunningInAzure is true, which is the only case where the file helpers are
    /// never reached.
    /// </summary>
    private readonly string _path;

    public LdapService(IAppCache cache, IWebHostEnvironment webHostEnvironment, IOptionsSnapshot<LdapSettings> optionsSnapshot)
    {
        _cache = cache;
        _ldapSettings = optionsSnapshot.Value;

        // The file path is set unless RunningInAzure is true, since the file is read later in
        // those cases.
        if (_ldapSettings.RunningInAzure != true)
        {
            // Settings file joined to the content root.
            _path = Path.Combine(webHostEnvironment.ContentRootPath, "settings.json");
        }
    }

    public Libraries.LDAP GetLdapConnection(Guid connectionId)
    {
        // Duplicate Ids resolve to the first matching entry in list order.
        var selectedConnection = GetLdapConnections().Connections.FirstOrDefault(s => s.Id == connectionId);

        if (selectedConnection is null)
        {
            // A missing Id fails with a plain Exception rather than returning null.
            throw new Exception($"No LDAP settings found for connectionId:{connectionId} in settings.json");
        }

        var ldap = new Libraries.LDAP
        {
            ConnectionInfo = new ConnectionInfo
            {
                AuthenticationType = selectedConnection.AuthenticationType,
                DSAServer = selectedConnection.DSAServer,
                DSAServerPort = selectedConnection.DSAServerPort,
                UserName = selectedConnection.UserName,
                Password = _ldapSettings.RunningInAzure == true ? selectedConnection.KeyVaultPassword : (string?)selectedConnection.Password!
            }
        };

        return ldap;
    }

    public LdapSettings GetLdapConnections()
    {
        // The loader only runs when the key is absent or expired. For example, a load at t=0 is
        // reused by every call until t=10s, so edits to settings.json show up within about ten
        // seconds.
        var ldapSettings = _cache.GetOrAdd("LdapSettings", LoadLdapSettings, DateTimeOffset.Now.AddSeconds(10)); // Caching 10 seconds.

        return ldapSettings;
    }

    private LdapSettings LoadLdapSettings()
    {
        LdapSettings? ldapSettings = _ldapSettings;

        ArgumentNullException.ThrowIfNull(ldapSettings, nameof(ldapSettings));

        // There are three cases: true returns the injected options, false reads the file, and null
        // (the else branch) repeats the same file steps.
        if (ldapSettings.RunningInAzure.HasValue)
        {
            if (ldapSettings.RunningInAzure.Value == true)
            {
                // Running in Azure Resource called by WebAPI. 
                return ldapSettings;
            }
            else
            {
                // ldapSettings is initialized by default injection.
                // Running locally, read from settings.json
                ldapSettings = ReadFromSettingsFileJson<LdapSettings>();

                bool haveProtectedPasswords = false;

                // A file without a Connections array gets an empty list, so callers such as the
                // health check can count it without a null check.
                if (ldapSettings?.Connections != null)
                {
                    foreach (var connection in ldapSettings.Connections)
                    {
                        // Every stored connection must carry a password object, otherwise the
                        // whole load throws.
                        ArgumentNullException.ThrowIfNull(connection.Password, nameof(connection.Password));

                        // The flag becomes true as soon as one password reports WasProtected as
                        // false, and the loop stops there because one such password is enough to
                        // rewrite the file.
                        if (connection.Password.WasProtected == false)
                        {
                            haveProtectedPasswords = true;
                            break;
                        }
                    }
                }
                else
                {
                    // Initialize Connections - no old passwords to protect

                    ldapSettings!.Connections = new List<Models.Settings.LdapConnection>();
                }

                if (!haveProtectedPasswords)
                {
                    // If every password was already protected, the file is left untouched.
                    return ldapSettings;
                }

                // Save back re-writing all passwords using protection since all passwords aren't protected
                WriteToSettingsFileJson<LdapSettings>(ldapSettings!);

                // And read from Settings file once again
                ldapSettings = ReadFromSettingsFileJson<LdapSettings?>();

                // The re-read makes the returned settings match what the file now holds after the
                // rewrite.
                ArgumentNullException.ThrowIfNull(ldapSettings, nameof(ldapSettings));
            }
        }
        else
        {
            ldapSettings = ReadFromSettingsFileJson<LdapSettings>();

            bool haveProtectedPasswords = false;

            if (ldapSettings?.Connections != null)
            {
                foreach (var connection in ldapSettings.Connections)
                {
                    ArgumentNullException.ThrowIfNull(connection.Password, nameof(connection.Password));

                    if (connection.Password.WasProtected == false)
                    {
                        haveProtectedPasswords = true;
                        break;
                    }
                }
            }
            else
            {
                // Initialize Connections - no old passwords to protect

                ldapSettings!.Connections = new List<Models.Settings.LdapConnection>();
            }

            if (!haveProtectedPasswords)
            {
                return ldapSettings;
            }

            // Save back re-writing all passwords using protection since all passwords aren't protected
            WriteToSettingsFileJson<LdapSettings>(ldapSettings!);

            // And read from Settings file once again
            ldapSettings = ReadFromSettingsFileJson<LdapSettings?>();

            ArgumentNullException.ThrowIfNull(ldapSettings, nameof(ldapSettings));
        }

        return ldapSettings;
    }

    /// <summary>
    /// Write To Settings File Json
    /// </summary>
    private void WriteToSettingsFileJson<T>(T settingsModel)
    {
        try
        {
            // CreateText replaces the existing settings.json completely, so every connection is
            // serialized again, not only the unprotected ones.
            using (StreamWriter file = File.CreateText(_path))
            using (JsonTextWriter writer = new JsonTextWriter(file))
            {
                writer.Formatting = Newtonsoft.Json.Formatting.Indented;
                // Writing uses the converter built with the All setting, while reading uses its
                // default constructor.
                JsonSerializer? ser = new JsonSerializer() { Converters = { new VALRITO.Libraries.Models.Generic.Converters.ProtectedStringConverter(VALRITO.Libraries.Models.Generic.Converters.ProtectedStringConverterSettings.All) } };
                ser.Serialize(writer, settingsModel);
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Read Settings from Settings file JSON
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    private T ReadFromSettingsFileJson<T>()
    {
        // A missing settings.json throws here, which surfaces from whichever public method
        // triggered the cache load.
        using (StreamReader file = new StreamReader(_path))
        using (JsonTextReader reader = new JsonTextReader(file))
        {
            JsonSerializer? ser = new JsonSerializer() { Converters = { new VALRITO.Libraries.Models.Generic.Converters.ProtectedStringConverter() } };
            ArgumentNullException.ThrowIfNull(ser, nameof(ser));

            // The null-forgiving operator does not stop Newtonsoft from returning null for empty
            // input; it only silences the compiler.
            return ser!.Deserialize<T>(reader)!;
        }
    }
}
