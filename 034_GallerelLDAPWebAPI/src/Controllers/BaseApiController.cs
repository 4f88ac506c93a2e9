/*
 * Gives the API controllers shared access to the LDAP connection settings in settings.json under
 * the content root, and to the ProductKey options. GetLdapConnections loads the settings through
 * the injected cache. Inside it, LoadLdapSettings reads the file, rewrites it once if any password
 * is not yet protected, and then reads it again. GetLdapConnection must call GetLdapConnections
 * first, because it reads the _ldapSettings field that call fills, and then turns the matching
 * entry into a connection object. Reads and writes both use Newtonsoft.Json with a
 * ProtectedStringConverter, which is set to protect only when writing.
 */
using VALRITO.Models.Generic.Converters;
using LazyCache;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Gallerel.LDAP.Libraries;
using Gallerel.LDAP.Libraries.Common;
using Gallerel.LDAP.WebAPI.Models.AppSettings;
using Gallerel.LDAP.WebAPI.Models.Settings;
using System;
using System.IO;
using System.Linq;

namespace Gallerel.LDAP.WebAPI.Controllers
{
    public class BaseApiController : ControllerBase
    {
        /// <summary>
        /// Only GetLdapConnections fills this field, and it stays null on a controller instance
        /// until that method has run.
        /// </summary>
        private LdapSettings _ldapSettings;
        private readonly IAppCache _cache;
        internal ProductKey _productKey;
        private IWebHostEnvironment _webHostEnvironment;
        private string _path;

        public BaseApiController(IAppCache appCache, IWebHostEnvironment webHostEnvironment, IOptions<ProductKey> productKey)
        {
            _cache = appCache;
            _webHostEnvironment = webHostEnvironment;

            _productKey = productKey.Value;
            // Every read and every write of the settings goes to this one file.
            _path = Path.Combine(webHostEnvironment.ContentRootPath, "settings.json");
        }

        [NonAction]
        internal LdapSettings GetLdapConnections()
        {

            // The settings are cached under one key for an hour from the load. Calls within that
            // hour get the same object without touching the file, and later calls reload it.
            _ldapSettings = _cache.GetOrAdd("LdapSettings", LoadLdapSettings, DateTimeOffset.Now.AddHours(1));

            return _ldapSettings;
        }

        [NonAction]
        private LdapSettings LoadLdapSettings()
        {
            // Check if passwords needs protection
            var settingsModel = ReadFromSettingsFileJson<LdapSettings>();

            var needsSaving = false;

            if (settingsModel?.Connections != null)
            {
                foreach (var connection in settingsModel.Connections)
                {
                    // One password that was never protected is enough to rewrite the whole file,
                    // so the loop stops at the first one it finds.
                    if (!connection.Password.WasProtected)
                    {
                        needsSaving = true;
                        break;
                    }
                }
            }
            else
            {
                // An empty list lets callers such as the health check count connections without
                // checking for null.
                settingsModel.Connections = new System.Collections.Generic.List<LdapConnection>();
            }

            // Passwords are protected with Windows DPAPI, which other platforms lack; there they stay as written.
            if (needsSaving && OperatingSystem.IsWindows())
            {
                WriteToSettingsFileJson<LdapSettings>(settingsModel);

                // Reading the file again returns the model as it now stands in the rewritten file,
                // not the object that was just written.
                settingsModel = ReadFromSettingsFileJson<LdapSettings>();
            }

            return settingsModel;
        }

        [NonAction]
        private void WriteToSettingsFileJson<T>(T settingsModel)
        {
            // CreateText replaces the whole file. The inner JSON writer is disposed before the
            // stream under it.
            using (System.IO.StreamWriter file = System.IO.File.CreateText(_path))
            {
                var writer = new JsonTextWriter(file);
                writer.Formatting = Formatting.Indented;

                using (writer)
                {
                    var serializer = new JsonSerializer();
                    serializer.Converters.Add(new ProtectedStringConverter(ProtectedStringConverterSettings.ProtectOn));

                    serializer.Serialize(writer, settingsModel);
                }
            }
        }

        [NonAction]
        private T ReadFromSettingsFileJson<T>()
        {
            using (StreamReader file = new StreamReader(_path))
            {
                using (JsonTextReader reader = new JsonTextReader(file))
                {
                    var serializer = new JsonSerializer();
                    serializer.Converters.Add(new ProtectedStringConverter());

                    return serializer.Deserialize<T>(reader);
                }
            }
        }

        [NonAction]
        internal Gallerel.LDAP.Libraries.LDAP GetLdapConnection(Guid connectionId)
        {

            GetLdapConnections();


            if (_ldapSettings.Connections == null)
            {
                throw new Exception($"No LDAP settings found in settings.json");
            }

            // Ids are matched exactly, so if two entries share an id the first one in the file
            // wins.
            var connectionSettings = _ldapSettings.Connections.FirstOrDefault(s => s.Id == connectionId);

            if (connectionSettings == null)
            {
                throw new Exception($"No LDAP settings found for connectionId:{connectionId} in settings.json");
            }

            return new Gallerel.LDAP.Libraries.LDAP
            {
                ConnectionInfo = new ConnectionInfo
                {
                    AuthenticationType = connectionSettings.AuthenticationType,
                    DSAServer = connectionSettings.DSAServer,
                    DSAServerPort = connectionSettings.DSAServerPort,
                    UserName = connectionSettings.UserName,
                    Password = (string)connectionSettings.Password
                }
            };
        }
    }
}
