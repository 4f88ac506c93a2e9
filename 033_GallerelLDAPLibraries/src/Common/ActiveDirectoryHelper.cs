/*
 * Manages objects on an LDAP directory, either Active Directory or AD LDS, through
 * System.DirectoryServices, and through System.DirectoryServices.Protocols for binding and for
 * restoring deleted objects. Most calls act on DistinguishedName, which is rebuilt on every read
 * from ConnectionInfo's server and port plus cnPart, ouPart and dcPart. Rename, Update,
 * Exists(name, dn), Delete(dn, name) and RecoverDeleted rewrite cnPart, some only for the duration
 * of the call and some permanently, so that field is state shared between calls. Reading DsaServer
 * probes rootDSE and the schema version and sets the IsActiveDirectory and IsADLDS flags, which
 * IsActive, FindGroups and FindOUs consult. Attribute writes from Create, CreateInternal and the
 * Update methods all go through SetProperties, which replaces each named attribute and commits
 * value by value, while Find builds the LDAP filter, pages the search and enforces an expected
 * match count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Net;
using System.DirectoryServices.Protocols;
using SearchScope = System.DirectoryServices.SearchScope;

namespace Gallerel.LDAP.Libraries.Common
{
    /// <summary>
    /// 
    /// </summary>
    public class ActiveDirectoryHelper
    {
        #region Private fields

        /// <summary>
        /// True if this server is a Windows Active Directory, not ADAM
        /// </summary>
        bool _isActiveDirectory;

        
        /// <summary>
        /// True if this server is ADLD Server or ADAM Server
        /// </summary>
        bool _isADLDS;
        
        #endregion

        #region Public properties

        /// <summary>
        /// 
        /// </summary>
        public ConnectionInfo ConnectionInfo { get; set; }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="connectionInfo"></param>
        public ActiveDirectoryHelper(ConnectionInfo connectionInfo)
        {
            // ConnectionInfo is assigned first, because the DsaServer getter dereferences it.
            ConnectionInfo = connectionInfo;
            // The constructor reads DsaServer only when the server name is missing, so only then
            // does the rootDSE probe run and set IsActiveDirectory and IsADLDS. When a server name
            // is given, those flags stay false until DsaServer is read somewhere else.
            if (string.IsNullOrEmpty(connectionInfo.DSAServer))
            {
                // The replacement object carries only the server name returned by DsaServer, port
                // 389 and AuthenticationTypes.None. The user name, password and any other setting
                // of the passed object are not taken over.
                ConnectionInfo = new ConnectionInfo
                {
                    DSAServer = DsaServer,
                    DSAServerPort = 389,
                    AuthenticationType = AuthenticationTypes.None
                };
            }
            else
            {
                ConnectionInfo = connectionInfo;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor used to initate instance with a DN only
        /// Used for Publisher/Receiver server
        /// </summary>
        /// <param name="dn"></param>
        public ActiveDirectoryHelper(ConnectionInfo ConnectionInfo, string dcPart)
            : this(ConnectionInfo)
        {
            // The constructors chain from four arguments down to one, so dcPart is set first, then
            // ouPart, then cnPart, and each is set after ConnectionInfo is settled.
            this.dcPart = dcPart;
        }

        /// <summary>
        /// 
        /// </summary>
        public string dcPart;

        /// <summary>
        /// Constructor used to initate instance with a DN and OU
        /// Calls the ActiveDirectoryHelper(string dn) constructor
        /// Used for Publisher/Receiver server
        /// </summary>
        /// <param name="AuthenticationType">
        /// 
        /// </param>
        /// <param name="ouPart"></param>
        /// <param name="dcPart"></param>
        public ActiveDirectoryHelper(ConnectionInfo ConnectionInfo, string ouPart, string dcPart)
            : this(ConnectionInfo, dcPart)
        {
            // This assignment goes through the ouPart property, so the value passes through
            // EscapeADStrings on the way in.
            this.ouPart = ouPart;
        }

        /// <summary>
        /// 
        /// </summary>
        private string _ouPart;

        /// <summary>
        /// Constructor used to initate instance with a DN, OU and CN
        /// Calls the ActiveDirectoryHelper(string, string) DN an OU constructor
        /// Used for Publisher/Receiver server
        /// </summary>
        /// <param name="ConnectionInfo">
        /// 
        /// </param>
        /// <param name="cnPart"></param>
        /// <param name="ouPart"></param>
        /// <param name="dcPart"></param>
        public ActiveDirectoryHelper(ConnectionInfo ConnectionInfo, string cnPart, string ouPart, string dcPart)
            : this(ConnectionInfo, ouPart, dcPart)
        {
            // cnPart becomes the leading relative name of DistinguishedName, for example CN=Ann
            // placed in front of the OU and DC parts.
            this.cnPart = cnPart;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            // Counts every object that a subtree search under DistinguishedName returns, which
            // includes the base object itself. The search uses the configured credentials and the
            // searcher's default filter, does not follow referrals and does not cache results.
            // Zero is returned only if FindAll yields null.
            try
            {
                var root = new DirectoryEntry(DistinguishedName, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType);

                var searcher = new DirectorySearcher()
                {
                    ReferralChasing = ReferralChasingOption.None,
                    CacheResults = false,
                    SearchRoot = root,
                    SearchScope = SearchScope.Subtree
                };

                // The using block disposes the collection once Count has been read, so no search
                // results outlive the call.
                using (var searchResult = searcher.FindAll())
                {
                    if (searchResult != null)
                    {
                        return searchResult.Count;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a bad path or bad credentials, surfaces as a plain
                // Exception whose text carries the original message. The original exception is not
                // attached as the inner exception.
                throw new Exception(string.Concat("Failed to count objects. ", ex.Message));
            }

            return 0;
        }

        /// <summary>
        ///
        /// </summary>
        /// <returns></returns>
        public bool Bind()
        {
            // Opens a Protocols connection to DSAServer:DSAServerPort using LDAPv3, SSL and
            // Negotiate authentication, then binds with ConnectionInfo's user name and password.
            // It returns true on success and never returns false. Every failure, such as a host
            // that can't be contacted or rejected credentials, is rethrown as an Exception with
            // the cause inside.
            try
            {
                // For example, DSAServer dc1 with port 636 gives the identifier "dc1:636".
                var ldapConnection = new LdapConnection(string.Format("{0}:{1}", ConnectionInfo.DSAServer, ConnectionInfo.DSAServerPort));

                LdapSessionOptions options = ldapConnection.SessionOptions;
                options.ProtocolVersion = 3; // Set version to LDAPv3 or ssl won't work

                options.SecureSocketLayer = true;    // Enable SSL

                ldapConnection.AuthType = AuthType.Negotiate; //AuthType is enum on type AuthType - http://msdn.microsoft.com/en-Au/library/system.directoryservices.protocols.authtype.aspx

                NetworkCredential credential = new NetworkCredential(ConnectionInfo.UserName, ConnectionInfo.Password);
                ldapConnection.Bind(credential);

                // SecureSocketLayer was set to true a few lines above, so this branch is taken
                // whenever the bind succeeds. It only writes a line to the console.
                if (options.SecureSocketLayer)
                {
                    Console.WriteLine("SSL for encryption is enabled - SSL information:");
                }

                return true;
            }
            catch (Exception exe)
            {
                throw new Exception("Failed to bind", exe);
            }
        }


        /// <summary>
        /// Determines if this is a Active Dirctory server (not ADLD)
        /// Requires a DSA Server name
        /// 
        /// 44  */* Windows Server , Win2003, 2008 R1,2008 r2*/
        /// 47  */* Windows Server , Win2000 */
        /// 56  */* Windows Server , Win2003 R2 */ 
        /// 69  */* Windows Server 2012 */
        /// 87  */* Windows Server 2016 */ 
        /// 88  */* Windows Server 2019 */
        /// 31  */* ADAM server 2003 */
        /// 30  */* ADAM server 2008 */
        /// </summary>
        public bool IsActiveDirectory
        {
            // This value is set only as a side effect of reading DsaServer. Until then it is
            // false, and IsActive treats false as a directory where every user is enabled.
            get { return _isActiveDirectory; }
        }

        /// <summary>
        /// 
        /// </summary>
        public bool IsADLDS
        {
            // This becomes true only when DsaServer reads schema version 30 or 31, and nothing
            // resets it to false afterwards.
            get { return _isADLDS; }
        }

        /// <summary>
        /// Determine if this object really exists.
        /// </summary>
        /// <returns></returns>
        public bool Exists()
        {
            // Uses the static DirectoryEntry.Exists, which binds with the current process identity
            // rather than with ConnectionInfo's user name and password.
            return DirectoryEntry.Exists(DistinguishedName);
        }

        /// <summary>
        /// Determine if this object really exists
        /// </summary>
        /// <returns></returns>
        public bool Exists(DirectoryEntry directoryEntry)
        {
            try
            {
                // A null entry counts as not existing instead of throwing.
                if (directoryEntry == null)
                {
                    return false;
                }

                return DirectoryEntry.Exists(directoryEntry.Path);
            }
            catch (Exception ex)
            {
                // Any error during the check, such as a server that does not answer, is traced and
                // reported as false. Callers therefore can't tell a missing object from a failed
                // lookup.
                Trace.WriteLine("Failed to evaluate if DirectoryEntry exists. " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public string ouPart
        {
            get { return _ouPart; }
            // Every assignment passes through EscapeADStrings, including the one made by the
            // three- and four-argument constructors, and that method returns its argument as it
            // is.
            set { _ouPart = EscapeADStrings(value); }
        }

        /// <summary>
        /// Returns a DSA server name, this can be the local server or on any server in a domain
        /// </summary>
        /// <returns></returns>
        public string DsaServer
        {
            // Reading this property contacts the server. It binds to rootDSE, and if
            // schemaNamingContext is present it opens the schema container, parses objectVersion
            // and sets _isActiveDirectory and _isADLDS from that value. It returns
            // ConnectionInfo.DSAServer whether or not the probe succeeds, and failures are only
            // traced.
            get
            {
                // Without a server name the path is the serverless rootDSE binding, which lets
                // ADSI pick a domain controller of the current domain.
                string ldapPath = "LDAP://rootDSE";
                if (!string.IsNullOrEmpty(ConnectionInfo.DSAServer))
                {
                    if (ConnectionInfo.DSAServerPort != 0)
                    {
                        ldapPath = string.Format("LDAP://{0}:{1}/RootDSE", ConnectionInfo.DSAServer, ConnectionInfo.DSAServerPort);
                    }
                    else
                    {
                        ldapPath = string.Format("LDAP://{0}:{1}/RootDSE", ConnectionInfo.DSAServer, 389);
                    }
                }

                var ret = string.Empty;
                try
                {
                    using (var serverDe = new DirectoryEntry(ldapPath, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType))
                    {
                        serverDe.UsePropertyCache = true;
                        // This is set to true before any check and before the entry actually
                        // binds. It therefore stays true for a schema version missing from the
                        // switch below, for a server without schemaNamingContext, and even when
                        // the probe then fails.
                        _isActiveDirectory = true;
                        ret = ConnectionInfo.DSAServer;
                        const string schemaPropertyName = "schemaNamingContext";

                        // Reading Properties is what actually binds the entry, so a wrong server
                        // name or wrong credentials throws here and lands in the catch block.
                        if (serverDe.Properties.Count > 0 && serverDe.Properties.Contains(schemaPropertyName))
                        {
                            Trace.WriteLine("Evaluating Schema Version...");
                            string schemaPath = string.Empty;
                            if (ConnectionInfo.DSAServerPort != 0)
                            {
                                schemaPath = string.Format("LDAP://{0}:{1}/{2}", ConnectionInfo.DSAServer, ConnectionInfo.DSAServerPort, serverDe.Properties[schemaPropertyName].Value);
                            }
                            else
                            {
                                schemaPath = string.Format("LDAP://{0}:{1}/{2}", ConnectionInfo.DSAServer, 389, serverDe.Properties[schemaPropertyName].Value);
                            }
                            

                            using (DirectoryEntry de = new DirectoryEntry(schemaPath))
                            {
                                int schemaVersion = 0;

                                // objectVersion is formatted as text first, so any value that
                                // prints as an integer will parse. A missing or non-numeric value
                                // skips the switch and leaves both flags as they are.
                                if (de.Properties["objectVersion"] != null && int.TryParse(string.Format("{0}", de.Properties["objectVersion"].Value), out schemaVersion))
                                {
                                    Trace.WriteLine(string.Format("Schema version is: '{0}'", schemaVersion));

                                    // Only the listed versions change anything: 30 and 31 switch
                                    // to ADLDS, and the others confirm Active Directory. Any other
                                    // number falls through with _isActiveDirectory still true.
                                    switch (schemaVersion)
                                    {
                                        case 44: /* Windows Server , Win2003 R2, Win2008 */
                                        case 47: /* Windows Server , Win2000 , mixed mode? */
                                        case 56: /* Windows Server , Win2003 R2 */
                                        case 69: /* Windows Server 2012 */
                                        case 87: /* Windows Server 2016 */
                                        case 88: /* Windows Server 2019 */
                                            _isActiveDirectory = true;
                                            break;
                                        case 30: /* ADAM server 2008 */
                                        case 31: /* ADAM server 2003*/
                                            _isActiveDirectory = false;
                                            _isADLDS = true;
                                            break;
                                    }
                                }

                                Trace.WriteLine(string.Format("ActiveDirectory: '{0}'", _isActiveDirectory));
                            }
                        }
                        else
                        {
                            Trace.WriteLine(string.Format("serverDe.Properties.Count={0}", serverDe.Properties.Count));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The message names the rootDSE path that failed. For a
                    // DirectoryServicesCOMException it also adds the server's extended error text.
                    string msg = string.Format("Failed to contact dsaServer for query '{0}'. Make sure the server is operational and valid credentials are being used.", ldapPath);

                    var csex = ex as DirectoryServicesCOMException;

                    if (csex != null)
                    {
                        msg += "\r\n" + csex.ExtendedErrorMessage;
                    }

                    // With any authentication type other than None, the traced message also names
                    // the configured port.
                    if (ConnectionInfo.AuthenticationType != AuthenticationTypes.None)
                    {
                        msg += string.Format("\r\nSome none default authentication type is being used, make sure configured Port '{0}' is valid for current configuration", ConnectionInfo.DSAServerPort);
                    }

                    // The configured server name is returned even on failure, so the return value
                    // does not show whether the probe worked.
                    ret = ConnectionInfo.DSAServer;
                    Trace.WriteLine(msg + ". Exception Message: " + ex.Message);
                }

                return ret;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="user"></param>
        /// <param name="group"></param>
        /// <returns></returns>
        public bool UserIsMemberOfGroup(DirectoryEntry user, DirectoryEntry group)
        {
            // Loads the group's direct members through GetUsersInGroup and compares each member's
            // Name, a relative name such as CN=Ann, with the user's Name. The first match returns
            // true. Members of nested groups are not expanded.
            var members = GetUsersInGroup(group);
            foreach (DirectoryEntry de in members)
            {
                if (user.Name == de.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="groupDirectoryEntry"></param>
        /// <returns></returns>
        public List<DirectoryEntry> GetUsersInGroup(DirectoryEntry groupDirectoryEntry)
        {
            // A null group yields null rather than an empty list.
            if (groupDirectoryEntry == null)
            {
                return null;
            }

            var items = new List<DirectoryEntry>();
            
            // Calls the ADSI Members method on the group. Each item it enumerates is a native ADSI
            // object, which is wrapped in a new DirectoryEntry.
            IEnumerable members = (IEnumerable)groupDirectoryEntry.Invoke("Members", null);

            foreach (object memberObject in members)
            {
                DirectoryEntry de = new DirectoryEntry(memberObject);
                items.Add(de);
            }

            // The caller owns the returned entries, and none of them is disposed here.
            return items;
        }

        /// <summary>
        /// Undelete objects
        /// </summary>
        /// <param name="de"></param>
        public void RecoverDeleted(System.DirectoryServices.DirectoryEntry de)
        {
            // The search runs with tombstone enabled, and the match at the path of de is restored.
            // The filter passed in is ignored in tombstone mode, so every deleted object under the
            // current DN is listed. If none is at that path, First throws.
            using (SearchResultCollection results = Find("&(objectCategory=person)", SearchScope.Subtree, true, 0, null, null))
            {
                // The matching result is opened as an entry so that lastKnownParent and
                // distinguishedName can be read from it below.
                DirectoryEntry deTmp = results.Cast<SearchResult>().First(r => r.Path == de.Path).GetDirectoryEntry();

                // The host name comes from rootDSE's dnsHostName, read with ConnectionInfo's
                // credentials. The LDAP connection itself, however, binds with the process's
                // default network credentials using Negotiate.
                LdapConnection connection = new LdapConnection(new LdapDirectoryIdentifier((string)new DirectoryEntry("LDAP://rootDSE", ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType).Properties["dnsHostName"].Value), CredentialCache.DefaultNetworkCredentials, AuthType.Negotiate);
                using (connection)
                {
                    connection.Bind();
                    //establish the protocol we will be communicating with
                    connection.SessionOptions.ProtocolVersion = 3;

                    //establish the changes we are making to the object
                    DirectoryAttributeModification restoreCommand = new DirectoryAttributeModification();
                    //create a DirectoryAttributeModification item to hold the command we are issuing to the LDAP server
                    restoreCommand.Name = "isDeleted"; //set the attribute name to tell the server we are trying to restore a deleted object
                    restoreCommand.Operation = DirectoryAttributeOperation.Delete; //establish the action we are requesting the server to perform

                    // lastKnownParent holds the container the object sat in before deletion. When
                    // it is absent, the restore target falls back to DistinguishedName.
                    string container = (string)deTmp.Properties["lastKnownParent"].Value;
                    if (container == null)
                    {
                        //set default location
                        this.cnPart = string.Format("CN={0}", de.Name);
                        // The line above sets cnPart to CN= plus de.Name, and it stays that way
                        // after the method returns, so later calls on this helper use that cnPart.
                        container = this.DistinguishedName;
                    }

                    //establish where we want the object restored
                    DirectoryAttributeModification restoreTarget = new DirectoryAttributeModification();
                    //create a DirectoryAttributeModification that will hold the new location for the object
                    restoreTarget.Name = "distinguishedName"; //set the attribute name of the object to be restored (the last known parent we found above)
                    restoreTarget.Operation = DirectoryAttributeOperation.Replace; //set the action we are requesting the server to perform
                    restoreTarget.Add(container); //set the new location for the object to be restored to

                    // The request targets the deleted object's current distinguishedName. It
                    // carries both changes in one ModifyRequest: removing isDeleted and replacing
                    // distinguishedName with the container value chosen above.
                    ModifyRequest modRequest = new ModifyRequest(deTmp.Properties["distinguishedName"][0].ToString(), new DirectoryAttributeModification[] { restoreCommand, restoreTarget });
                    // ShowDeletedControl lets the server address the deleted object, which a plain
                    // modify request would not find.
                    modRequest.Controls.Add(new ShowDeletedControl());
                    ModifyResponse modResponse = (ModifyResponse)connection.SendRequest(modRequest);
                    // A non-success result is traced and then thrown as InvalidOperationException,
                    // with the server's error message as the inner exception.
                    if (modResponse.ResultCode != ResultCode.Success)
                    {
                        Trace.WriteLine(modResponse.ErrorMessage);
                        throw new InvalidOperationException(string.Format("Failed to recover deleted user '{0}'.", de.Name), new Exception(modResponse.ErrorMessage));
                    }
                }

                // The entry opened from the search result is committed and closed only after a
                // successful restore, because a failure throws before reaching this point.
                deTmp.CommitChanges();
                deTmp.Close();
            }
        }

        /// <summary>
        /// Returns true if user object is enabled
        /// </summary>
        /// <param name="de"></param>
        /// <returns></returns>
        public bool IsActive(DirectoryEntry user)
        {
            bool enabled = false;

            // Any directory not detected as Active Directory returns true without a lookup, and
            // that includes a helper whose DsaServer was never read.
            if (!_isActiveDirectory)
            {
                //ADLDS always has the user enabled
                return true;
            }

            // A fresh entry is opened on the user's path with ConnectionInfo's credentials, so the
            // check does not depend on how the passed entry was bound.
            DirectoryEntry de = new DirectoryEntry(user.Path, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType);
            try
            {
                // Bit 0x0002 of userAccountControl marks a disabled account. 514 (0x202) & 2 gives
                // 2, so enabled is false; 512 & 2 gives 0, so enabled is true. If the attribute is
                // missing, the int cast throws.
                if (de != null)
                {
                    //http://msdn.microsoft.com/en-us/library/aa772300.aspx
                    enabled = !Convert.ToBoolean((int)de.Properties["userAccountControl"].Value & 0x0002);

                    de.Close();
                }
            }
            finally
            {
                if (de != null)
                {
                    de.Dispose();
                }
            }

            return enabled;
        }

        /// <summary>
        /// Can be used to both Enable and Disable a user object
        /// </summary>
        /// <param name="de"></param>
        /// <param name="enable"></param>
        public void EnableOrDisableUser(DirectoryEntry user, bool enable)
        {
            // Reopens the user's path with ConnectionInfo's credentials, flips bit 0x0002 of
            // userAccountControl and writes the change at once with CommitChanges. Unlike
            // IsActive, it does not check whether the server is Active Directory.
            DirectoryEntry de = new DirectoryEntry(user.Path, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType);
            try
            {
                if (de != null)
                {
                    // The attribute must exist and hold an int, or the cast throws before anything
                    // is written.
                    int userAccountControl = (int)de.Properties["userAccountControl"].Value;

                    // http://msdn.microsoft.com/en-us/library/windows/desktop/aa772300(v=vs.85).aspx
                    if (enable)
                    {
                        // Clearing the bit enables the account: 514 & ~2 gives 512. All other bits
                        // are kept.
                        de.Properties["userAccountControl"].Value = userAccountControl & ~0x0002;
                    }
                    else
                    {
                        // Setting the bit disables the account: 512 | 2 gives 514. A value that
                        // already has the bit stays the same.
                        de.Properties["userAccountControl"].Value = userAccountControl | 0x0002;
                    }

                    de.CommitChanges();
                    de.Close();
                }
            }
            finally
            {
                if (de != null)
                {
                    de.Dispose();
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public bool Authenticate(DirectoryEntry user, string userName, string password)
        {
            // Checks credentials by binding to the user's path with the given user name and
            // password and the configured authentication type. Reading NativeObject is what forces
            // that bind.
            bool authenticated = false;
            try
            {
                object obj = new DirectoryEntry(user.Path, userName, password, ConnectionInfo.AuthenticationType).NativeObject;
                // This line is reached only if the bind did not throw.
                authenticated = true;
            }
            catch (DirectoryServicesCOMException)
            {
            }
            // Only a DirectoryServicesCOMException is turned into false. Exceptions of any other
            // type from the bind reach the caller.
            return authenticated;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="password"></param>
        /// <param name="childEntry"></param>
        public void SetPassword(string password, DirectoryEntry childEntry)
        {
            // A null or empty password leaves the entry untouched, so this method can't be used to
            // clear a password.
            if (!string.IsNullOrEmpty(password))
            {
                try
                {
                    // Calls the ADSI SetPassword method and commits. Any failure is rethrown, with
                    // the cause as the inner exception, in a message that reports whether the
                    // Secure flag is set and which server name is configured.
                    childEntry.Invoke("SetPassword", new object[] { password });
                    childEntry.CommitChanges();
                }
                catch (Exception exe)
                {
                    throw new Exception(string.Format("Failed to set password. For Windows Active Directory you must use a connection with the 'Secure' flag provided, set by AuthenticationType and use DNS to resolve DSAServerName. Current connection has the 'Secure' flag set = '{0}' and DSAServerName='{1}'.", ConnectionInfo.AuthenticationType.HasFlag(AuthenticationTypes.Secure), ConnectionInfo.DSAServer), exe);
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="removeflags"></param>
        /// <param name="childEntry"></param>
        /// <param name="properties"></param>
        public void SetUserAccountControl(string flags, string removeflags, DirectoryEntry childEntry, List<ActiveDirectoryProperty> properties)
        {
            // Does nothing when the entry is null or has no userAccountControl value. Otherwise it
            // ORs in the flags named in flags, clears the flags named in removeflags, and writes
            // only if the result differs from the original.
            if (childEntry == null || childEntry.Properties == null || !childEntry.Properties.Contains("userAccountControl")) { return; }

            // The stored integer is reinterpreted as ADS_USER_FLAG_ENUM, so the bit operations
            // below work on the raw value.
            ADS_USER_FLAG_ENUM flagsEnum = (ADS_USER_FLAG_ENUM)childEntry.Properties["userAccountControl"].Value;

            ADS_USER_FLAG_ENUM original = flagsEnum;

            if (!string.IsNullOrEmpty(flags))
            {
                // GetUserFlags throws ArgumentException for any unknown name, so one bad entry in
                // flags stops the whole call before anything is written.
                flagsEnum = flagsEnum | GetUserFlags(flags);
            }

            if (!string.IsNullOrEmpty(removeflags))
            {
                // Spaces are removed and '|' is treated like ',', so "ADS_UF_DONT_EXPIRE_PASSWD |
                // X" splits into two names. Each name is then parsed on its own.
                foreach (string flag in removeflags.Replace(" ", string.Empty).Replace("|", ",").Split(','))
                {
                    ADS_USER_FLAG_ENUM code;
                    // The TryParse result is not checked. A name that doesn't parse leaves code at
                    // 0, and clearing 0 changes nothing, so unknown or empty names are skipped
                    // without notice.
                    Enum.TryParse(flag, out code);

                    flagsEnum = flagsEnum & ~code;
                }
            }

            if (properties != null && properties.Count > 0)
            {
                // When the same request sets pwdLastSet to "0", ADS_UF_DONT_EXPIRE_PASSWD is
                // cleared even if flags asked for it, because this step runs after the additions.
                if (properties.Exists(p => p.Name == "pwdLastSet" && p.Value == "0"))
                {
                    flagsEnum = flagsEnum & ~ADS_USER_FLAG_ENUM.ADS_UF_DONT_EXPIRE_PASSWD;
                }
            }

            try
            {
                // Comparing with the starting value avoids a write to the server when the
                // requested flags already match.
                if (original != flagsEnum)
                {
                    // InvokeSet stores the value through ADSI and CommitChanges sends it. A
                    // failure is rethrown naming both flag strings.
                    childEntry.InvokeSet("userAccountControl", new object[] { flagsEnum });
                    childEntry.CommitChanges();
                }
            }
            catch (Exception exe)
            {
                throw new Exception(string.Format("Failed to set property 'userAccountControl' with flags='{0}', removeflags='{1}'.", flags, removeflags), exe);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        private ADS_USER_FLAG_ENUM GetUserFlags(string flags)
        {
            // Normalizes the list the same way as removeflags, then lets Enum.TryParse combine the
            // comma-separated names into one flags value. For example, "A | B" becomes "A,B" and
            // parses to A OR B.
            try
            {
                ADS_USER_FLAG_ENUM code;
                if (!Enum.TryParse(flags.Replace(" ", string.Empty).Replace("|", ","), out code))
                {
                    throw new ArgumentException(string.Format("Provided flags can't be parsed, invalid values exists.", flags));
                }

                return code;
            }
            catch
            {
                // Every failure is replaced by an ArgumentException for the parameter flags. That
                // includes the ArgumentException thrown just above and the error from a null flags
                // string.
                throw new ArgumentException(string.Format("Failed to parse provided flags. Make sure to separate items with a comma (,). Whitespaces should be removed.\r\nflags=", flags), "flags");
            }
        }

        /// <summary>
        /// Add a user to a group
        /// </summary>
        /// <param name="de"></param>
        /// <param name="groupDe"></param>
        public void AddOrRemoveUserFromGroup(DirectoryEntry user, DirectoryEntry group, bool add)
        {
            // Both entries are checked with the static DirectoryEntry.Exists before any change, so
            // a missing group or user fails with a descriptive exception rather than an ADSI
            // error.
            if (add)
            {
                if (!DirectoryEntry.Exists(group.Path))
                {
                    throw new Exception(string.Format("Add user to group failed. Cannot add user '{0}' to group '{1}' since the group does not exist or is not accessible for this thread due to security limitations. Ensure the group and user exists and set appropriate user access rights.", user.Name, group.Name));
                }

                if (!DirectoryEntry.Exists(user.Path))
                {
                    throw new Exception(string.Format("Add user to group failed. Cannot add user '{0}' to group '{1}' since the user '{0}' does not exist or is not accessible for this thread due to security limitations. Ensure the group and user exists and set appropriate user access rights.", user.Name, group.Name));
                }

                // Adding a user who is already a member returns without a write, so repeated adds
                // do nothing.
                if (UserIsMemberOfGroup(user, group))
                {
                    return;
                }
            }
            else
            {
                if (!DirectoryEntry.Exists(group.Path))
                {
                    throw new Exception(string.Format("Remove user from group failed. Cannot remove user from group '{0}' since the group does not exist or is not accessible for this thread due to security limitations. Ensure the group and user exists and set appropriate user access rights.", group.Name));
                }

                if (!DirectoryEntry.Exists(user.Path))
                {
                    throw new Exception(string.Format("Remove user from group failed. Cannot remove user from group '{0}' since the user '{1}' does not exist or is not accessible for this thread due to security limitations. Ensure the group and user exists and set appropriate user access rights.", group.Name, user.Name));
                }

                // In the same way, removing a user who is not a member returns without writing.
                if (!UserIsMemberOfGroup(user, group))
                {
                    return;
                }
            }

            // Turning off the property cache makes ADSI send changes to the server directly
            // instead of holding them locally.
            group.UsePropertyCache = false;

            // If not active directory, .Method cannot be used and Invoke(Method, parameter) must be used instead
            if (add)
            {
                group.Invoke("add", new object[] { user.Path });
            }
            else
            {
                group.Invoke("remove", new object[] { user.Path });
            }

            group.CommitChanges();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="destination"></param>
        public void Move(ActiveDirectoryHelper destination)
        {
            // Opens this helper's DistinguishedName and the destination helper's
            // DistinguishedName, both with this helper's credentials. It then hands them to
            // Move(DirectoryEntry, DirectoryEntry), which reopens both by path before moving.
            DirectoryEntry de = new DirectoryEntry(DistinguishedName, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType);
            try
            {
                using (DirectoryEntry de2 = new DirectoryEntry(destination.DistinguishedName, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType))
                {
                    Move(de, de2);
                    de2.Close();
                }
                de.Close();
            }
            finally
            {
                if (de != null)
                {
                    de.Dispose();
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dn"></param>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        public void Rename(string dn, string oldName, string newName)
        {
            // cnPart is saved and then temporarily set to the old relative name, so that
            // DistinguishedName points at the object to rename. For example, dn "CN", oldName
            // "Ann" and newName "Anna" rename CN=Ann under the current OU and DC to CN=Anna.
            string cn = this.cnPart;
            cnPart = string.Format("{0}={1}", dn, oldName);

            DirectoryEntry de = new DirectoryEntry(DistinguishedName, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType);         

            try
            {
                de.UsePropertyCache = false;
                // With the property cache off, Rename is sent to the server at once, and
                // CommitChanges follows it.
                de.Rename(string.Format("{0}={1}", dn, newName));
                de.CommitChanges();
                de.Close();
            }
            finally
            {
                if (de != null)
                {
                    de.Dispose();
                }
            }
            // The saved cnPart is restored only after a successful rename. If Rename throws, the
            // exception leaves cnPart set to the old name.
            this.cnPart = cn;
        }

        /// <summary>
        /// Update a object using existing values and provided values
        /// </summary>
        /// <param name="dn"></param>
        /// <param name="name"></param>
        /// <param name="properties"></param>
        public void Update(string dn, string name, List<ActiveDirectoryProperty> properties)
        {
            // Unlike in Rename and Exists(name, dn), this assignment is not undone, so cnPart
            // keeps pointing at the updated object after the call.
            cnPart = string.Format("{0}={1}", dn, name);
            DirectoryEntry de = new DirectoryEntry(DistinguishedName, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType);
            try
            {

                if (de != null)
                {
                    // SetProperties commits each value as it goes, so properties already written
                    // stay written if a later one fails.
                    SetProperties(properties, de);
                    de.Close();
                }
            }
            finally
            {
                if (de != null)
                {
                    de.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Update a object using existing values and provided values
        /// </summary>
        /// <param name="dn"></param>
        /// <param name="name"></param>
        /// <param name="properties"></param>
        public DirectoryEntry Update2(string dn, string name, List<ActiveDirectoryProperty> properties, string parentPath)
        {
            var distinguishedPath = GetDistinguishedName(string.Format("{0}={1}", dn, name), null, parentPath);

            DirectoryEntry de = new DirectoryEntry(distinguishedPath, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType);

            if (de != null)
            {
                SetProperties(properties, de);

                // The entry is returned open, and the caller owns and disposes it.
                return de;
            }

            throw new Exception(string.Format("Update failed, object not found. Path={0}", distinguishedPath));
        }

        /// <summary>
        /// Update a object using existing values and provided values
        /// </summary>
        /// <param name="dn"></param>
        /// <param name="name"></param>
        /// <param name="properties"></param>
        public void Update(DirectoryEntry directoryEntry, List<ActiveDirectoryProperty> properties)
        {
            if (directoryEntry != null)
            {
                // Writes into the caller's entry as it is bound, without reopening it with
                // ConnectionInfo's credentials.
                SetProperties(properties, directoryEntry);
            }
            else
            {
                throw new Exception(string.Format("Update failed, object not found. Path={0}", directoryEntry.Path));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dn"></param>
        /// <returns></returns>
        public bool Exists(string name, string dn)
        {
            // cnPart is swapped in only for the DistinguishedName read and restored right after,
            // so the helper's target is unchanged when the call returns. For example, name "Ann"
            // with dn "CN" checks CN=Ann under the current OU and DC.
            string original = this.cnPart;

            cnPart = string.Format("{0}={1}", dn, name);
            bool ret = DirectoryEntry.Exists(DistinguishedName);
            
            cnPart = original;

            return ret;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="childEntry"></param>
        protected void SetProperties(List<ActiveDirectoryProperty> properties, DirectoryEntry childEntry)
        {
            // A null or empty list returns without touching the entry. Otherwise each attribute
            // name is handled as one group: the attribute is cleared, then its values are applied
            // one by one, each followed by CommitChanges, so the new values replace whatever was
            // stored.
            if (properties == null || properties.Count == 0) { return; }

            var groupedProperties = from g in properties.GroupBy(oneGroup => oneGroup.Name) select g;

            foreach (var group in groupedProperties)
            {
                // groupKey equals the group's own key, read from its first member.
                var groupKey = (from t in @group select t).FirstOrDefault().Name;

                // Clears the property as long as we add 1 or more values to it
                try
                {
                    // sAMAccountName and objectClass are not cleared. The first is replaced by
                    // InvokeSet below, and the second keeps its current values and gains any new
                    // ones not already present.
                    switch (groupKey)
                    {
                        case "sAMAccountName" :
                        case "objectClass" :
                            break;
                        default :
                            childEntry.Properties[groupKey].Clear();
                            break;
                    }
                }
                catch (Exception)
                {
                    // A failing Clear is rethrown as an InvalidOperationException that names the
                    // attribute.
                    throw new InvalidOperationException(string.Format("Cannot clear attribute '{0}'. Please report the name of this attribute to support@vendor.example. You will need a fix and an update - don't worry we will fix this one for you promptly.", groupKey));
                }

                // i counts the values of this group committed so far, so in an error message it is
                // the zero-based position of the failing value. For example, a failure on the
                // third mail value reports 2.
                int i = 0;
                foreach (ActiveDirectoryProperty p in group.OrderBy(p => !(p.Name == "sAMAccountName")))
                {
                    try
                    {
                        switch (p.Name)
                        {
                            case "sAMAccountName" :
                                // InvokeSet replaces the whole value and is committed at once, so
                                // with several sAMAccountName entries the last one is what
                                // remains.
                                childEntry.InvokeSet("sAMAccountName", new object[] { p.Value });
                                childEntry.CommitChanges();
                                break;
                            // Popular special properties where content needs to be evaluated/loaded from files.
                            // Follow the pattern below if you need to add additional properties
                            case "jpegPhoto" :
                            case "thumbnailPhoto" :
                                // With LoadFromFilePath the value is a file path, and the file's
                                // bytes are added. A path that doesn't exist throws, and the
                                // general catch below wraps that exception.
                                if (p.ContentType == ActiveDirectoryPropertyTypeEnum.LoadFromFilePath)
                                {
                                    if (System.IO.File.Exists(p.Value))
                                    {
                                        if (!string.IsNullOrEmpty(p.Value))
                                        {
                                            childEntry.Properties[p.Name].Add(System.IO.File.ReadAllBytes(p.Value));
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception(string.Format("Provided path '{0}' to image does not exist or is not accessible.", p.Value));
                                    }
                                }
                                else
                                {
                                    // Otherwise the string is added with every space removed. An
                                    // empty value adds nothing, which leaves the attribute
                                    // cleared.
                                    if (!string.IsNullOrEmpty(p.Value))
                                    {
                                        childEntry.Properties[p.Name].Add(p.Value.Replace(" ", ""));
                                    }
                                }
                                break;
                            default:
                                // name can't be set here. This ArgumentException, like the
                                // ArgumentOutOfRangeException below, is caught by the outer catch
                                // and rethrown as a plain Exception.
                                if (p.Name == "name")
                                {
                                    throw new ArgumentException("Set property failed for property 'name'. This attribute can only be changed in a 'Rename' operation.", p.Name);
                                }
                                else
                                {
                                    /* From IBUS 2.9 and up, we allow multi values of distinct values */
                                    /* We only invoke set for setting first occurance of property of value is NOT an empty string */
                                    /* We support clear property before applying any value, that is, new values overrides old values */
                                    try
                                    {
                                        // An empty value writes nothing, but the CommitChanges
                                        // after the switch still runs, so a group holding only
                                        // empty values ends with the attribute cleared. For
                                        // example, mail="" removes every mail value.
                                        if (!string.IsNullOrEmpty(p.Value))
                                        {
                                            // After the clear above the count is 0, so a group's
                                            // first value is set with InvokeSet and later ones are
                                            // appended. A value already present is skipped and
                                            // traced, so the values a, b, a end up storing a and
                                            // b.
                                            if (childEntry.Properties[p.Name].Count == 0)
                                            {
                                                childEntry.InvokeSet(p.Name, new object[] { p.Value });
                                                Trace.WriteLine(string.Format("Set Property '{0}'='{1}'", p.Name, p.Value));
                                            }
                                            else
                                            {
                                                if (!childEntry.Properties[p.Name].Contains(p.Value))
                                                {
                                                    childEntry.Properties[p.Name].Add(p.Value);
                                                    Trace.WriteLine(string.Format("Set Property '{0}'='{1}'", p.Name, p.Value));
                                                }
                                                else
                                                {
                                                    Trace.WriteLine(string.Format("NOT Set Property '{0}'='{1}'", p.Name, p.Value));
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception exe)
                                    {
                                        throw new ArgumentOutOfRangeException(string.Format("Set property value failed for property: '{0}'. This ususally dependends on constraints on the schema. Make sure provided values are acceptable.", p.Name), exe);
                                    }
                                }

                                break;
                        }

                        // Each value is committed on its own, and the first commit in a group also
                        // sends the clear.
                        childEntry.CommitChanges();
                        i++;
                    }
                    catch (DirectoryServicesCOMException com)
                    {
                        // COM errors from ADSI are rethrown with the attribute name, the value,
                        // the helper's DistinguishedName and the index i. The server's extended
                        // message is added when it is available.
                        throw new Exception(string.Format("Operation failed to set property '{0}' with value ='{1}' for object with path (distinguishedName) = '{2}'. Index of grouped property by name (can be 0..n) GroupedPropertyIndexByName={3}. ExtendedErrorMessage={4}", p.Name, p.Value, DistinguishedName, i, com.ExtendedErrorMessage), com);
                    }
                    catch (System.Runtime.InteropServices.COMException com)
                    {
                        if (com.InnerException == null)
                        {
                            throw new Exception(string.Format("Operation failed to set property '{0}' with value ='{1}' for object with path (distinguishedName) = '{2}'. Index of grouped property by name (can be 0..n) GroupedPropertyIndexByName={3}.", p.Name, p.Value, DistinguishedName, i), com);
                        }
                        else
                        {
                            throw new Exception(string.Format("Operation failed to set property '{0}' with value ='{1}' for object with path (distinguishedName) = '{2}'. Index of grouped property by name (can be 0..n) GroupedPropertyIndexByName={3}. COMException={4}", p.Name, p.Value, DistinguishedName, i, com.InnerException.Message), com);
                        }
                    }
                    catch (Exception exe)
                    {
                        throw new Exception(string.Format("Operation failed to set property '{0}' with value ='{1}' for object with path (distinguishedName) = '{2}'. Index of grouped property by name (can be 0..n) GroupedPropertyIndexByName={3}.", p.Name, p.Value, DistinguishedName, i), exe);
                    }
                } //foreach na
            

            
            } //foreach groupedProperties
          
        }          
        
        /// <summary>
        /// Determine if a child object exists
        /// </summary>
        /// <param name="name">
        /// 
        /// </param>
        /// <param name="parent">
        /// 
        /// </param>
        /// <returns>
        /// A <see cref="DirectoryEntry"/>
        /// </returns>
        public DirectoryEntry ChildExists(string dn, string name, DirectoryEntry parent)
        {
            // Returns null for a parent without a path. Otherwise it enumerates the direct
            // children and returns the first whose Name equals "dn=name", for example "OU=Staff".
            // The comparison is exact and case-sensitive.
            string path = parent.Path;

            if (path == null || path.Length == 0)
            {
                return null;
            }

            string searchName = string.Format("{0}={1}", dn, name);
            foreach (DirectoryEntry child in parent.Children)
            {
                if (child.Name == searchName)
                {
                    // The matching child is returned open, and the caller owns it.
                    return child;
                }
            }

            return null;
        }        
        
        /// <summary>
        /// Gets a AD Distinguished name from cn, ou and dc
        /// </summary>
        public string DistinguishedName
        {
            get
            {
                return EscapeADStrings(GetDistinguishedName(cnPart, ouPart, dcPart));
            }
        }

        /// <summary>
        /// Responsible for creating an Distinguished name from provided parts,
        /// where no component is mandatory, but must be valid and in correct order
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="ou"></param>
        /// <param name="dc"></param>
        /// <returns></returns>
        public string GetDistinguishedName(string cn, string ou, string dc)
        {
            string LDAPString = "LDAP://";
            
            string dcTmp = null;

            if(dc == null)
            {
                dc = "WinNT://" + System.Environment.MachineName;
				return dc;
            }
            else
            if (!string.IsNullOrEmpty(dc) && dc.ToUpper().IndexOf(LDAPString.ToUpper()) == 0)
            {
                dcTmp = dc.Replace(LDAPString, "");
            }
            else
            {
                dcTmp = dc;
            }

            //verify 
            if (dcTmp.IndexOf(":") > -1 || dcTmp.IndexOf("/") > -1)
            {
                // Any ':' or '/' left after the prefix is removed is rejected, so the server and
                // port can come only from ConnectionInfo and never from the dc argument.
                throw new Exception(string.Format("Provided DC is not supported. Connection related information must be set using Adapter properties. Invalid DC Part = '{0}'", dc));
            }

            if (!string.IsNullOrEmpty(cn) && cn.EndsWith(","))
            {
                // A trailing comma on cn or ou is trimmed so that the join below doesn't produce a
                // doubled comma. For example, "OU=Staff," becomes "OU=Staff".
                cn = cn.TrimEnd(',');
            }

            if (!string.IsNullOrEmpty(ou) && ou.EndsWith(","))
            {
                ou = ou.TrimEnd(',');
            }
            if (cn == string.Empty)
            {
                // An empty cn or ou is treated like null and left out of the path.
                cn = null;
            }
            if (ou == string.Empty)
            {
                ou = null;
            }

            string ldapPath = LDAPString + ConnectionInfo.DSAServer + ":" + ConnectionInfo.DSAServerPort + "/" + ((cn == null) ? "" : cn + ",") + ((ou == null) ? "" : ou + ",") + dcTmp;
            Trace.WriteLine(ldapPath);
            return ldapPath;
        }

        /// <summary>
        /// Creates a string of all the properties found in a directory entry
        /// </summary>
        /// <param name="directoryEntry">
        /// 
        /// </param>
        /// <returns>
        /// A <see cref="System.String"/>
        /// </returns>
        public string ToString(DirectoryEntry directoryEntry)
        {
            // A null entry, a missing property collection or an entry with no properties gives an
            // empty string. Otherwise each loaded property becomes one name=value line, with lines
            // joined by CRLF and nothing after the last one.
            if (directoryEntry == null || directoryEntry.Properties == null || directoryEntry.Properties.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            foreach (string propertyName in directoryEntry.Properties.PropertyNames)
            {
                if (sb.Length > 0)
                {
                    sb.Append("\r\n");
                }

                sb.Append(propertyName).Append("=").Append(string.Format("{0}", directoryEntry.Properties[propertyName].Value));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets/sets the part beneath the Organizational Unit part used when creating new items
        /// </summary>
        public string cnPart;
      
        /// <summary>
        /// 
        /// </summary>
        /// <param name="dn"></param>
        /// <param name="name"></param>
        /// <param name="objectFilter"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        internal virtual void CreateInternal(string dn, string name, string schemaClassName, List<ActiveDirectoryProperty> properties)
        {
            // Opens DistinguishedName as the parent with ConnectionInfo's credentials and adds a
            // child named dn=name of the given schema class. The child is committed before any
            // property is set, so the server must accept it without the supplied attributes.
            // SetProperties then writes each value in its own commit.
            DirectoryEntry parent = new DirectoryEntry(DistinguishedName, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType);
            try
            {
                parent.UsePropertyCache = false;

                DirectoryEntry child = parent.Children.Add(string.Format("{0}={1}", dn, name), schemaClassName);
                child.CommitChanges();
                SetProperties(properties, child);
                parent.Close();
            }
            finally
            {
                if (parent != null)
                {
                    parent.Dispose();
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dn"></param>
        /// <param name="name"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        public virtual DirectoryEntry Create(string dn, string name, string schemaClassName, List<ActiveDirectoryProperty> properties, DirectoryEntry parentDirectoryEntry)
        {
            string childDn = string.Empty;

            // A second entry is opened on the parent's path with ConnectionInfo's credentials.
            // RefreshCache forces it to bind, so a parent that is missing or can't be contacted
            // throws before the child is added.
            DirectoryEntry parent = new DirectoryEntry(parentDirectoryEntry.Path, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType);
            try
            {
                parent.RefreshCache();
                string parentDN = parent.Name;
                
                // The child is added through the caller's parentDirectoryEntry, not through the
                // reopened entry, so it is bound with whatever credentials that entry carries.
                using (DirectoryEntry child = parentDirectoryEntry.Children.Add(string.Format("{0}={1}", dn, name), schemaClassName))
                {
                    // The path is read before the child is disposed, so a fresh entry can be built
                    // for the return value.
                    childDn = child.Path;
                    if(properties != null && properties.Count > 0)
                    {
                        // SetProperties commits after each value, so the new object is first
                        // written to the server inside that call, carrying its first attribute.
                        // The CommitChanges calls that follow send whatever remains.
                        SetProperties(properties, child);
                    }
                    
                    child.CommitChanges();
                    parent.CommitChanges();
                }
             
            }
            finally
            {
                if (parent != null)
                {
                    parent.Dispose();
                }
            }

            // The caller's parent entry is refreshed so that its cached children and properties
            // reflect the new child, and its property cache is turned on.
            parentDirectoryEntry.RefreshCache();
            parentDirectoryEntry.UsePropertyCache = true;

            // The returned entry is new, bound with ConnectionInfo's credentials, and owned by the
            // caller.
            return new DirectoryEntry(childDn, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ldapFilterObject"></param>
        /// <param name="sizeLimit"></param>
        /// <returns></returns>
        public SearchResultCollection Find(string objectFilter, SearchScope searchScope, bool tombstoneSearch, int sizeLimit, string expectedMatchCount, string extendedSearchFilter)
        {
            SearchResultCollection result;

            // Searches below DistinguishedName with ConnectionInfo's credentials. The caller owns
            // the returned collection and must dispose it.
            DirectoryEntry directoryEntry = new DirectoryEntry(DistinguishedName, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType);

            try
            {

                string errorMessage = "Find objects in directory failed. Common causes are due to invalid CN, OU, DC, filter settings. Check provided With params.";

                DirectorySearcher searcher = new DirectorySearcher(directoryEntry);
                searcher.ReferralChasing = ReferralChasingOption.None;
                searcher.CacheResults = false;
                searcher.SearchScope = searchScope;

                string tmpFilter = string.Empty;

                //return deleted items also
                if (tombstoneSearch)
                {
                    // In tombstone mode searcher.Filter holds only the deleted-object clause, and
                    // both objectFilter and extendedSearchFilter are ignored.
                    tmpFilter += "(isDeleted=TRUE)";
                    searcher.Filter = tmpFilter;
                    // Setting Tombstone is what lets deleted objects appear in the results; the
                    // isDeleted filter alone would not return them.
                    searcher.Tombstone = tombstoneSearch;
                }
                else
                {
                    if (!string.IsNullOrEmpty(extendedSearchFilter))
                    {
                        tmpFilter += extendedSearchFilter;
                    }

                    // The object filter is wrapped in an AND, so "(cn=Ann)" with the extension
                    // "(objectClass=user)" becomes "(&(cn=Ann)(objectClass=user))". A filter that
                    // already starts with & is used as it is. objectFilter must not be null here.
                    searcher.Filter = string.Format("({0}{1})", objectFilter.StartsWith("&") ? objectFilter : "&" + objectFilter, tmpFilter);

                    // An empty object filter with no extension produces "(&)". That is replaced by
                    // an empty filter, so the searcher uses its default and matches every object.
                    if (searcher.Filter == "(&)")
                    {
                        // aka empty search
                        searcher.Filter = string.Empty;
                    }
                }
                // A zero or negative sizeLimit leaves SizeLimit at its default.
                if (sizeLimit > 0)
                {
                    searcher.SizeLimit = sizeLimit;
                }

                try
                {
                    // A non-zero PageSize turns on paged retrieval, so results beyond the server's
                    // per-request maximum are fetched in pages of up to 10000.
                    searcher.PageSize = 10000; 
                    result = searcher.FindAll();
                }
                catch (DirectoryServicesCOMException com)
                {
                    // Server errors are rethrown with the generic hint. For a
                    // DirectoryServicesCOMException the extended message is added as well.
                    throw new Exception(errorMessage + "\r\n" + com.ExtendedErrorMessage, com);
                }
                catch (Exception exe)
                {
                    throw new Exception(errorMessage, exe);
                }

                try
                {
                    // An expectedMatchCount that is null, empty or "*" skips the count check. Any
                    // other value must parse as an int, or the search is rejected.
                    if (expectedMatchCount != null && expectedMatchCount != "*" && expectedMatchCount != string.Empty)
                    {
                        int.Parse(expectedMatchCount);
                    }
                }
                catch (Exception)
                {
                    throw new Exception(string.Format("Batch Operation aborted. The batch parameter 'expectedMatchCount' = '{0}' is not a valid number.", expectedMatchCount, result.Count));
                }

                if (expectedMatchCount != null && expectedMatchCount != "*" && expectedMatchCount != string.Empty)
                {
                    // "0" requires no hits, so any result aborts the call. Any other number must
                    // equal result.Count exactly; for example, "3" with 2 hits throws.
                    if (int.Parse(expectedMatchCount) == 0)
                    {
                        if (result != null && result.Count > 0)
                        {
                            throw new Exception(string.Format("Batch Operation aborted. The batch parameter 'expectedMatchCount' = '{0}' and the number of records returned from query was = '{1}'.", expectedMatchCount, result.Count));
                        }
                    }
                    else
                    {
                        if (result == null)
                        {
                            throw new Exception(string.Format("Batch Operation aborted. The batch parameter 'expectedMatchCount' = '{0}' and the number of records returned from query was = '0'.", expectedMatchCount));
                        }
                        else
                        {
                            if (result.Count != int.Parse(expectedMatchCount))
                            {
                                throw new Exception(string.Format("Batch Operation aborted. The batch parameter 'expectedMatchCount' = '{0}' and the number of records returned from query was = '{1}'.", expectedMatchCount, result.Count));
                            }
                        }
                    }
                }

                directoryEntry.Close();

            }
            finally
            {
                if (directoryEntry != null)
                {
                    directoryEntry.Dispose();
                }

            }

            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="searchUnitFilter"></param>
        /// <param name="searchScope"></param>
        /// <param name="tombstoneSearch"></param>
        /// <param name="sizeLimit"></param>
        /// <param name="expectedMatchCount"></param>
        /// <returns></returns>
        public SearchResultCollection FindGroups(string searchFilter, SearchScope searchScope, bool tombstoneSearch, int sizeLimit, string expectedMatchCount, string extendedSearchFilter)
        {
            // If dirstance is active directory we need to ensure matches to groups only
            if (_isActiveDirectory)
            {
                // Group clauses are appended only on a detected Active Directory, and a null
                // extendedSearchFilter concatenates to just these clauses. For example,
                // searchFilter "(cn=Admins)" yields
                // "(&(cn=Admins)(objectCategory=Group)(objectClass=group))".
                extendedSearchFilter += "(objectCategory=Group)(objectClass=group)";
            }

            return Find(searchFilter, searchScope, false, sizeLimit, expectedMatchCount, extendedSearchFilter);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="searchUnitFilter"></param>
        /// <param name="searchScope"></param>
        /// <param name="tombstoneSearch"></param>
        /// <param name="sizeLimit"></param>
        /// <param name="expectedMatchCount"></param>
        /// <returns></returns>
        public SearchResultCollection FindOUs(string searchFilter, SearchScope searchScope, bool tombstoneSearch, int sizeLimit, string expectedMatchCount, string extendedSearchFilter)
        {
            // If dirstance is active directory we need to ensure matches to OU's only
            if (_isActiveDirectory)
            {
                // On Active Directory, the OU clauses are added only when the caller's filter
                // names neither objectCategory nor objectClass, checked case-insensitively. A
                // caller's own class condition is therefore never combined with the OU one.
                if (searchFilter.ToLower().IndexOf("objectcategory") == -1 && searchFilter.ToLower().IndexOf("objectclass") == -1)
                {
                    extendedSearchFilter += "(objectCategory=organizationalUnit)(objectClass=OrganizationalUnit)";
                }
            }
            else
            {
                // On other directories, the OU class clause is added only for a blank filter. For
                // example, "" becomes "(&(objectClass=OrganizationalUnit))".
                if (string.IsNullOrWhiteSpace(searchFilter))
                {
                    extendedSearchFilter += "(objectClass=OrganizationalUnit)";
                }
            }

            return Find(searchFilter, searchScope, false, sizeLimit, expectedMatchCount, extendedSearchFilter);
        }

        /// <summary>
        /// Generates an ldap string date which Active Directory understands.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public string ToADDateString(DateTime date)
        {
            // Builds the LDAP generalized-time form yyyyMMddHHmmss.0Z, which is fourteen digits
            // followed by .0Z. The digits are written as the DateTime holds them, with no
            // time-zone conversion, so callers pass a UTC value to match the Z suffix.
            string year = string.Format("{0:yyyy}", date);
            string month = string.Format("{0:MM}", date);
            string day = string.Format("{0:dd}", date);
            string hour = string.Format("{0:HH}", date);
            string minute = string.Format("{0:mm}", date);
            string second = string.Format("{0:ss}", date);

            return year + month + day + hour + minute + second + ".0Z";
        }

        /// <summary>
        /// Delete an object from ldap
        /// </summary>
        public void Delete(string dn, string name)
        {   
            // cnPart is set to the target's relative name and is not restored, so later calls keep
            // pointing at the deleted object's path.
            cnPart = string.Format("{0}={1}", dn, name);
            DirectoryEntry de = new DirectoryEntry(DistinguishedName, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType);         
            try
            {
                if (de != null)
                {
                    // The object is removed through its parent's Children collection, and the
                    // parent is then committed and refreshed.
                    using (DirectoryEntry de2 = de.Parent)
                    {
                        de2.Children.Remove(de);
                        de2.CommitChanges();
                        de2.RefreshCache();
                        de2.Close();
                    }

                    de.Close();
                }
            }
            finally
            {
                if (de != null)
                {
                    de.Dispose();
                }
            }

        }

        /// <summary>
        /// Delete an object from ldap
        /// </summary>
        public bool Delete(DirectoryEntry directoryEntry)
        {
            bool deleted = false;

            // A null entry, or one that Exists reports as absent, returns false without any
            // change. Exists also returns false when the check itself fails.
            if (directoryEntry != null && Exists(directoryEntry))
            {

                using (var parentEntry = directoryEntry.Parent)
                {
                    if (directoryEntry.Children != null)
                    {

                        // Children are deleted first, depth first through recursion, so a
                        // container is already empty when it is removed from its parent.
                        foreach (DirectoryEntry child in directoryEntry.Children)
                        {
                            Delete(child);

                            deleted = true;
                        }
                    }

                    parentEntry.Children.Remove(directoryEntry);
                    deleted = true;

                    parentEntry.CommitChanges();
                    parentEntry.RefreshCache();
                    parentEntry.Close();
                }

                directoryEntry.Close();
            }

            return deleted;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public void Move(DirectoryEntry source, DirectoryEntry destination)
        {
            // Both paths are reopened with ConnectionInfo's credentials, so the move runs under
            // those credentials no matter how the passed entries were bound. MoveTo places the
            // source under the destination, and both entries are committed.
            DirectoryEntry de = new DirectoryEntry(source.Path, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType);
            try
            {
                if (de != null)
                {
                    using (DirectoryEntry de2 = new DirectoryEntry(destination.Path, ConnectionInfo.UserName, ConnectionInfo.Password, ConnectionInfo.AuthenticationType))
                    {
                        de.MoveTo(de2);
                        de.CommitChanges();
                        de2.CommitChanges();
                    }
                }
                de.Close();
            }
            finally
            {
                if (de != null)
                {
                    de.Dispose();
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public ActiveDirectorySchema GetActiveDirectorySchema()
        {
            // Reads the schema through a DirectoryServer context for DSAServer:DSAServerPort, with
            // or without credentials as GetDirectoryContext decides.
            return ActiveDirectorySchema.GetSchema(GetDirectoryContext());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private DirectoryContext GetDirectoryContext()
        {
            DirectoryContext context = null;

            // An empty user name makes the context use the current process identity. Otherwise
            // both the user name and the password go into the context.
            if (string.IsNullOrEmpty(ConnectionInfo.UserName))
            {
                context = new DirectoryContext(DirectoryContextType.DirectoryServer, string.Format("{0}:{1}", ConnectionInfo.DSAServer, ConnectionInfo.DSAServerPort));
            }
            else
            {
                context = new DirectoryContext(DirectoryContextType.DirectoryServer, string.Format("{0}:{1}", ConnectionInfo.DSAServer, ConnectionInfo.DSAServerPort), ConnectionInfo.UserName, ConnectionInfo.Password);
            }

            return context;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public ActiveDirectorySchemaPropertyCollection GetActiveDirectorySchemaProperties(ActiveDirectorySchema schema, SCHEMA_PROPERTIES_ENUM propertiesToReturn, string className)
        {
            ActiveDirectorySchemaPropertyCollection result = null;

            try
            {
                // A missing class is reported and, like any other error here, wrapped in an
                // Exception that names the class.
                ActiveDirectorySchemaClass schemaClass = schema.FindClass(className);

                if (schemaClass == null)
                {
                    throw new ArgumentException(string.Format("Provided class name '{0}' does not exist in current schema.", className));
                }

                // Mandatory and Optional are the only cases handled; any other enum value returns
                // null.
                switch (propertiesToReturn)
                {
                    case SCHEMA_PROPERTIES_ENUM.Mandatory:
                        result = schemaClass.MandatoryProperties;
                        break;
                    case SCHEMA_PROPERTIES_ENUM.Optional:
                        result = schemaClass.OptionalProperties;
                        break;
                }
            }
            catch (Exception exe)
            {
                throw new Exception(string.Format("Failed to get properties for schema '{0}'.", className), exe);
            }

            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public DomainCollection DomainsInForest()
        {
            try
            {
                Forest forest;

                // Only a null server name uses the forest of the machine's own domain. An empty
                // string still goes through GetDirectoryContext.
                if (ConnectionInfo.DSAServer == null)
                {
                    forest = Forest.GetCurrentForest();
                }
                else
                {
                    forest = Forest.GetForest(GetDirectoryContext());
                }

                if (forest != null)
                {
                    return forest.Domains;
                }
                else
                {
                    throw new Exception("No forest found.");
                }
            }
            catch (Exception exe)
            {
                // Any failure, including the no-forest case, is wrapped again with a hint about
                // network or security causes.
                throw new Exception("Failed to query LDAP catalog for domains in the forest. Network or security related isssues are common causes for this failure.", exe);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public ReadOnlyActiveDirectorySchemaClassCollection GetAllSchemaClasses()
        {
            // Each call fetches the schema from the server again.
            var schema = GetActiveDirectorySchema();
            var items = schema.FindAllClasses();

            return items;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public string EscapeADStrings(string s)
        {
            return s;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Get a large integer attribute from ldap - Service Principal List returns a large integer which can't be trested as anything but an Int64
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="attr"></param>
        /// <returns></returns>
        private Int64 GetInt64(DirectoryEntry entry, string attr)
        {
            // Runs a base-scope search on the entry itself that asks only for attr; for example,
            // attr pwdLastSet gives the filter (pwdLastSet=*). -1 is returned when the entry has
            // no such value.
            DirectorySearcher query = new DirectorySearcher(entry, string.Format("({0}=*)", attr), new string[] { attr }, SearchScope.Base);
            SearchResult result = query.FindOne();
            if (result != null && result.Properties.Contains(attr))
            {
                return (Int64)result.Properties[attr][0];
            }

            return -1;
        }

        #endregion
    }
}
