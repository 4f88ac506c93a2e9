/*
 * Base for API controllers. It receives the bound LdapSettings and ProductKey options through
 * injection and turns a connection Guid into a BL.LDAP instance that carries that entry's
 * connection details. Subclasses inherit the api/[controller] route, so ExecuteXmlController
 * answers at api/ExecuteXml.
 */
using VALRITO.LDAPAdapter.Common.ActiveDirectory;
using VALRITO.LDAPAdapter.WebAPI.Models.Settings;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using BL = IS.BizTalk.Adapters.LDAP;

namespace VALRITO.LDAPAdapter.WebAPI.Controllers.Base
{
    [Route("api/[controller]")]
    public class BaseApiController : Controller
    {
        private LdapSettings _ldapSettings;

        internal ProductKey _productKey;

        public BaseApiController(IOptions<LdapSettings> settings, IOptions<ProductKey> productKey)
        {
            _ldapSettings = settings.Value;
            _productKey = productKey.Value;
        }

        internal BL.LDAP GetLdapConnection(Guid connectionId)
        {
            if (_ldapSettings.Settings == null)
                throw new Exception($"No LDAP settings found in appsettings.json");

            // Ids are matched exactly. If two entries share an Id, FirstOrDefault returns the
            // first; an empty list yields null and the exception below.
            var setting = _ldapSettings.Settings.FirstOrDefault(s => s.Id == connectionId);

            if (setting == null)
                throw new Exception($"No LDAP settings found for connectionId:{connectionId} in appsettings.json");

            // Each call builds a new instance, and nothing is cached between requests.
            var blLdap = new BL.LDAP()
            {
                ConnectionInfo = new ConnectionInfo()
                {
                    AuthenticationType = setting.AuthenticationType,
                    DSAServer = setting.DSAServer,
                    DSAServerPort = setting.DSAServerPort,
                    UserName = setting.UserName,
                    Password = setting.Password
                }
            };

            return blLdap;
        }
    }
}
