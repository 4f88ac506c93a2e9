/*
 * Converts Active Directory objects, read either as a bound DirectoryEntry or as a
 * DirectorySearcher SearchResult, into response records for an adapter operation, and parses
 * request XML into query and property settings. A derived class creates an Operation record for
 * each request element with CreateOperationRecord, then a DirectoryEntry response for each found
 * object with one of the CreateDirectoryEntryResponse overloads. Both overloads pass the object's
 * property collection to AddPropertiesForObjectToRecord. That method filters by the
 * comma-separated returnProperties list and hands each value to AddProperty, which formats it into
 * a string by attribute name and value type. CreateWithObject, GetProperties and SelectMembers
 * read the request XML through the XElementHelper extensions.
 */
using VALRITO.Common.Interfaces;
using VALRITO.LDAPAdapter.Common.ActiveDirectory;
using IS.BizTalk.Adapters.LDAP;
using IS.BizTalk.Adapters.LDAP.Response;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Xml;
using System.Xml.Linq;
using DirectoryEntry = System.DirectoryServices.DirectoryEntry;

namespace IS.BizTalk.Adapters.LDAP
{
  /// <summary>
  /// Base for operation handlers; apart from ConnectionInfo it holds no state, so each helper works
  /// only on its arguments and on the response objects passed in.
  /// </summary>
  public abstract class LDAPHelper
  {
    /// <summary>
    /// Connection settings set by the caller; no helper in this class reads them.
    /// </summary>
    public ConnectionInfo ConnectionInfo { get; set; }

    /// <summary>
    /// The new Operation is added to entity.Operations before it is filled in, so the entity holds
    /// the record even if a later step throws. The record starts with zero found records and
    /// Success status, and the response builders below may lower that status to Warning.
    /// </summary>
    protected IS.BizTalk.Adapters.LDAP.Response.Operation CreateOperationRecord(Entity entity, int index, XElement operationXElement)
    {
      //Create operation record
      IS.BizTalk.Adapters.LDAP.Response.Operation operationResponse = new IS.BizTalk.Adapters.LDAP.Response.Operation();
      operationResponse.RecordsFoundCount = 0;
      entity.Operations.Add(operationResponse);

      //Set index and name
      operationResponse.Name = string.Format("{0}", operationXElement.Name.ToString());
      operationResponse.index = index;
      //Set default return status to success
      //Possible to override this in descendants
      operationResponse.ReturnStatus = ReturnStatusEnum.Success;

      return operationResponse;
    }

    /// <summary>
    /// Builds the response for a bound DirectoryEntry. Name is the entry's relative name, for
    /// example "CN=x", while the SearchResult overload stores the full path instead.
    /// </summary>
    protected IS.BizTalk.Adapters.LDAP.Response.DirectoryEntry CreateDirectoryEntryResponse(IS.BizTalk.Adapters.LDAP.Response.Operation operationResponse, int i, DirectoryEntry de, string returnProperties)
    {
      IS.BizTalk.Adapters.LDAP.Response.DirectoryEntry directoryEntryResponse = new IS.BizTalk.Adapters.LDAP.Response.DirectoryEntry();
      directoryEntryResponse.Name = de.Name;
      directoryEntryResponse.index = i;
      directoryEntryResponse.SchemaClassName = de.SchemaClassName;

      //Get properties
      AddPropertiesForObjectToRecord(de.Properties, returnProperties, directoryEntryResponse, de.Name, de.Path);

      //If user provided proposed properties to be returned from AD by specifying optional ReturnProperties attribute -> check number of returned properties matched requested number of properties
      //Append warning to Response Operation Record if number does not match
      if (!string.IsNullOrEmpty(returnProperties))
      {
        // A request of "cn, mail,DN" becomes ["cn","mail","DN"], length 3; an empty item from a
        // trailing comma also counts toward the length.
        string[] checkForExistenceInXMLResponseArray = returnProperties.Replace(" ", "").Trim().Split(',');
        var uniqueProperties = directoryEntryResponse.Properties.Select(p => p.name).Distinct().ToList();
        int numberOfUniqueProperties = directoryEntryResponse.Properties.Select(p => p.name).Distinct().ToList().Count;
        // The count check runs only for the entry with index 0, so a mismatch warns once per
        // operation, not once per entry. For example, asking for 3 names when the first entry
        // yields only cn and DN adds a warning with the values 3 and 2.
        if (checkForExistenceInXMLResponseArray.Length != numberOfUniqueProperties && directoryEntryResponse.index == 0)
        {
          operationResponse.Warnings += string.Format("Number of properties to be returned from provided parameter attribute 'returnProperties' was '{0}'. Number of unique matching properties: {1}.\r\n", checkForExistenceInXMLResponseArray.Length, numberOfUniqueProperties);
          operationResponse.ReturnStatus = ReturnStatusEnum.Warning;
        }
      }

      return directoryEntryResponse;
    }

    /// <summary>
    /// Returns the first value of "name", or "[Missing]" when the result is null, has no properties
    /// or lacks that key.
    /// </summary>
    public string GetName(SearchResult sr)
    {
      if (sr != null && sr.Properties.Count > 0 && sr.Properties.Contains("name"))
        return string.Format("{0}", sr.Properties["name"][0]);
      else
        return "[Missing]";
    }

    /// <summary>
    /// Same pattern as GetName, for the first objectCategory value.
    /// </summary>
    public string GetObjectCategory(SearchResult sr)
    {
      if (sr != null && sr.Properties.Count > 0 && sr.Properties.Contains("objectCategory"))
        return string.Format("{0}", sr.Properties["objectCategory"][0]);
      else
        return "[Missing]";
    }

    /// <summary>
    /// SearchResult overload. The response Name is sr.Path, while objectName and path come from the
    /// caller and are used only in error text and the DN property. The warning logic matches the
    /// other overload.
    /// </summary>
    protected IS.BizTalk.Adapters.LDAP.Response.DirectoryEntry CreateDirectoryEntryResponse(IS.BizTalk.Adapters.LDAP.Response.Operation operationResponse, int i, SearchResult sr, string returnProperties, string objectName, string path, string schemaClassName)
    {
      IS.BizTalk.Adapters.LDAP.Response.DirectoryEntry directoryEntryResponse = new IS.BizTalk.Adapters.LDAP.Response.DirectoryEntry();
      directoryEntryResponse.Name = sr.Path;
      directoryEntryResponse.index = i;
      directoryEntryResponse.SchemaClassName = schemaClassName;

      //Add properties
      AddPropertiesForObjectToRecord(sr.Properties, returnProperties, directoryEntryResponse, objectName, path);

      //If user provided proposed properties to be returned from AD by specifying optional ReturnProperties attribute -> check number of returned properties matched requested number of properties
      //Append warning to Response Operation Record if number does not match
      if (!string.IsNullOrEmpty(returnProperties))
      {
        string[] checkForExistenceInXMLResponseArray = returnProperties.Replace(" ", "").Trim().Split(',');
        var uniqueProperties = directoryEntryResponse.Properties.Select(p => p.name).Distinct().ToList();
        int numberOfUniqueProperties = directoryEntryResponse.Properties.Select(p => p.name).Distinct().ToList().Count;
        if (checkForExistenceInXMLResponseArray.Length != numberOfUniqueProperties && directoryEntryResponse.index == 0)
        {
          operationResponse.Warnings += string.Format("Number of properties to be returned from provided parameter attribute 'returnProperties' was '{0}'. Number of unique matching properties: {1}.\r\n", checkForExistenceInXMLResponseArray.Length, numberOfUniqueProperties);
          operationResponse.ReturnStatus = ReturnStatusEnum.Warning;
        }
      }

      return directoryEntryResponse;
    }

    /// <summary>
    /// Walks every attribute of a bound entry and calls AddProperty for each value index. With no
    /// filter the call is unconditional; with a filter it runs once per matching requested name, so
    /// a name listed twice in returnProperties is added twice.
    /// </summary>
    protected void AddPropertiesForObjectToRecord(System.DirectoryServices.PropertyCollection rpc, string returnProperties, IS.BizTalk.Adapters.LDAP.Response.DirectoryEntry directoryEntryResponse, string objectName, string path)
    {
      foreach (string propertyName in rpc.PropertyNames)
      {
        try
        {
          // Attributes with no values are skipped, and the type of the first value decides the
          // formatting for all values of that attribute.
          var count = rpc[propertyName].Count;
          if (count > 0)
          {
            var type = rpc[propertyName][0].GetType();
            for (int i = 0; i < count; i++)
            {
              //Create Response
              if (!string.IsNullOrEmpty(returnProperties))
              {
                // Requested names are compared with the PropertyCollection key exactly, including
                // case.
                string[] checkForExistenceArray = returnProperties.Replace(" ", "").Trim().Split(',');
                foreach (string returnPropertyName in checkForExistenceArray)
                {
                  if (returnPropertyName == propertyName)
                  {
                    // A fresh enumerator is passed so that GetDNBinaryValue can walk from the
                    // start to value i.
                    AddProperty(propertyName, i, rpc[propertyName].GetEnumerator(), rpc[propertyName][i], type, directoryEntryResponse, objectName);
                  }
                }
              }
              else
              {
                AddProperty(propertyName, i, rpc[propertyName].GetEnumerator(), rpc[propertyName][i], type, directoryEntryResponse, objectName);
              }
            }
          }
        }
        catch (Exception ex)
        {
          // A failure on one attribute stops the whole object. It is rethrown with the attribute
          // name and keeps the original as the inner exception.
          throw new Exception(string.Format("Failed to retrieve value for property '{0}'.", propertyName), ex);
        }
      }

      //Add extra property for distinguished name only if explicitly listed in returnProperties
      if (!string.IsNullOrEmpty(returnProperties) && returnProperties.Contains("DN"))
        directoryEntryResponse.Properties.Add(new IS.BizTalk.Adapters.LDAP.Response.Property { name = "DN", value = string.Format("{0}", path) });
    }

    /// <summary>
    /// Method handles conversion between result propertycollection and response propertycollection
    /// and is used together with DirectorySearcher queries
    /// </summary>
    protected void AddPropertiesForObjectToRecord(ResultPropertyCollection rpc, string returnProperties, IS.BizTalk.Adapters.LDAP.Response.DirectoryEntry directoryEntryResponse, string objectName, string path)
    {
      // Same flow as the PropertyCollection overload, but each requested name is lower-cased
      // before it is compared with the search result's property key.
      foreach (string propertyName in rpc.PropertyNames)
      {
        try
        {
          if (rpc[propertyName].Count > 0)
          {
            var type = rpc[propertyName][0].GetType();
            for (int i = 0; i < rpc[propertyName].Count; i++)
            {
              //Create Response
              if (!string.IsNullOrEmpty(returnProperties))
              {
                string[] checkForExistenceArray = returnProperties.Replace(" ", "").Trim().Split(',');
                foreach (string returnPropertyName in checkForExistenceArray)
                {
                  if (returnPropertyName.ToLower() == propertyName)
                  {
                    AddProperty(propertyName, i, rpc[propertyName].GetEnumerator(), rpc[propertyName][i], type, directoryEntryResponse, objectName);
                  }
                }
              }
              else
              {
                AddProperty(propertyName, i, rpc[propertyName].GetEnumerator(), rpc[propertyName][i], type, directoryEntryResponse, objectName);
              }
            }
          }
        }
        catch (Exception ex)
        {
          throw new Exception(string.Format("Failed to retrieve value for property '{0}'.", propertyName), ex);
        }
      }

      //Add extra property for distinguished name only if explicitly listed in returnProperties
      if (!string.IsNullOrEmpty(returnProperties) && returnProperties.Contains("DN"))
        directoryEntryResponse.Properties.Add(new IS.BizTalk.Adapters.LDAP.Response.Property { name = "DN", value = string.Format("{0}", path) });
    }

    /// <summary>
    /// Special rule for how otherWellKnownObjects and wellKnownObjects properties
    /// are returned.
    /// </summary>
    /// <param name="rpc"></param>
    /// <param name="propertyName"></param>
    /// <param name="propertyIndex"></param>
    /// <returns></returns>
    private string GetDNBinaryValue(IEnumerator rpc, string propertyName, int propertyIndex)
    {
      string value = string.Empty;
      //Special for otherWellKnownObjects and wellKnownObjects
      int index = 0;
      while (rpc.MoveNext())
      {
        if (index == propertyIndex)
        {
          object o = rpc.Current;
          Type t = o.GetType();
          object dnString = t.InvokeMember("DNString", BindingFlags.GetProperty, null, o, null);
          // BitConverter gives "0A-1B" for the bytes 0x0A,0x1B, and removing the dashes leaves
          // "0A1B".
          string hexBindaryData32characters = BitConverter.ToString((byte[])t.InvokeMember("BinaryValue", BindingFlags.GetProperty, null, o, null)).Replace("-", "");

          // The result has the shape "B32:<hex>:<dn>".
          value += string.Format("B32:{0}:{1}", hexBindaryData32characters, dnString);
        }

        index++;
      }

      return value;
    }


    /// <summary>
    /// Helper method to add properties to DirectoryEntryResponse object.
    /// This method is used by methods:
    ///   - AddPropertiesForObjectToRecord(PropertyCollection, string, ...)
    ///   - AddPropertiesForObjectToRecord(ResultPropertyCollection, string, ...)
    /// </summary>
    private void AddProperty(string propertyName, int propertyIndex, IEnumerator rpcMulti, object rpcValue, Type type, IS.BizTalk.Adapters.LDAP.Response.DirectoryEntry directoryEntryResponse, string objectName)
    {
      try
      {
        string n = propertyName.ToLower();
        string v = string.Empty;
        // Values that arrive as raw COM objects expose their members only through reflection.
        if (type.FullName == "System.__ComObject")
        {
          try
          {
            if (propertyName == "otherWellKnownObjects" || propertyName == "wellKnownObjects")
            {
              v = GetDNBinaryValue(rpcMulti, propertyName, propertyIndex);
            }
            else
            {
              // In the COM branch, every attribute other than the two well-known-object attributes
              // is read as a 64-bit large integer.
              long num = LongFromLargeInteger(rpcValue, propertyName);
              // Zero and the two extremes are treated as "no value" and reported as the text of
              // DateTime.MaxValue instead of being converted.
              if (num == 0L || num == long.MaxValue || num == long.MinValue)
              {
                v = DateTime.MaxValue.ToString();
              }
              else
              {
                try
                {
                  if (propertyName == "lockoutDuration" || propertyName == "lockOutObservationWindow")
                  {
                    // These are stored as negative ticks, so they are negated and given as total
                    // whole minutes. A 90 minute duration yields "90".
                    v = ((long)TimeSpan.FromTicks(num * -1L).TotalMinutes).ToString();
                  }
                  else if (propertyName == "rIDAvailablePool")
                  {
                    v = num.ToString();
                  }
                  else if (propertyName == "maxPwdAge" || propertyName == "minPwdAge")
                  {
                    // The ticks are negated to get a positive span, and only whole days are kept:
                    // -36288000000000 ticks gives "42".
                    v = TimeSpan.FromTicks(num * -1L).Days.ToString();
                  }
                  else
                  {
                    // Other large integers are taken as Windows file times and formatted in local
                    // time. An out-of-range value throws here and falls back to the raw number in
                    // the catch below.
                    v = DateTime.FromFileTime(num).ToString();
                  }
                }
                catch
                {
                  v = string.Format("{0}", num);
                }
              }
            }

            directoryEntryResponse.Properties.Add(new IS.BizTalk.Adapters.LDAP.Response.Property { name = n, value = string.Format("{0}", v) });
          }
          catch (Exception e)
          {
            // A failure in the COM branch is stored as the value, with a fixed prefix, instead of
            // being thrown, so the rest of the object still converts.
            v = "LDAP_ADAPTER_FAILED_TO_READ_VALUE: " + e.Message;
            directoryEntryResponse.Properties.Add(new IS.BizTalk.Adapters.LDAP.Response.Property { name = n, value = string.Format("{0}", v) });
          }
        }
        else
        {
          //Special for otherWellKnownObjects and wellKnownObjects
          if (propertyName == "otherWellKnownObjects" || propertyName == "wellKnownObjects")
          {
            // The value here is already a managed object, so the DNString and BinaryValue reads
            // run on rpcValue directly.
            object dnString = type.InvokeMember("DNString", BindingFlags.GetProperty, null, rpcValue, null);
            string hexBindaryData32characters = BitConverter.ToString((byte[])type.InvokeMember("BinaryValue", BindingFlags.GetProperty, null, rpcValue, null)).Replace("-", "");
            v = string.Format("B32:{0}:{1}", hexBindaryData32characters, dnString);

            directoryEntryResponse.Properties.Add(new IS.BizTalk.Adapters.LDAP.Response.Property { name = n, value = string.Format("{0}", v) });
          }
          else if (n == "objectguid" && type == typeof(byte[]))
          {
            // The Guid constructor needs exactly 16 bytes and reads them in its own byte order.
            directoryEntryResponse.Properties.Add(new IS.BizTalk.Adapters.LDAP.Response.Property { name = n, value = string.Format("{0}", new Guid((byte[])rpcValue)) });
          }
          else if (n == "objectsid" && type == typeof(byte[]))
          {
            byte[] objectSid = (byte[])rpcValue;
            try
            {
              // Converts the binary SID to its "S-1-..." text form. A byte layout it cannot parse
              // throws, and the catch stores the XML-checked text instead.
              SecurityIdentifier securityIdentifier = new SecurityIdentifier(objectSid, 0);

              directoryEntryResponse.Properties.Add(new IS.BizTalk.Adapters.LDAP.Response.Property { name = n, value = string.Format("{0}", securityIdentifier.ToString()) });
            }
            catch
            {
              bool isValid;
              v = EncodeIllegalCharacters(rpcValue, out isValid);

              if (isValid)
                directoryEntryResponse.Properties.Add(new IS.BizTalk.Adapters.LDAP.Response.Property { name = n, value = v });
              else
                directoryEntryResponse.Properties.Add(new IS.BizTalk.Adapters.LDAP.Response.Property { name = n, value = v, encoded = true }); //Value was encoded
            }
          }
          else if (n == "dnsrecord" || n == "dsasignature" || n == "auditingpolicy" || n == "ipsecdata")
          {
            byte[] rawBytes;
            if (type == typeof(byte[]))
            {
              rawBytes = (byte[])rpcValue;
              // These attributes hold binary blobs, so they are sent as Base64 rather than as
              // text.
              v = Convert.ToBase64String(rawBytes);
            }
            else
            {
              rawBytes = (byte[])rpcValue;
              v = Convert.ToBase64String(rawBytes);

            }

            directoryEntryResponse.Properties.Add(new IS.BizTalk.Adapters.LDAP.Response.Property { name = n, value = string.Format("{0}", v) });
          }
          else
          {
            bool isValid;
            // Any other value is formatted with string.Format. If the text holds characters XML
            // cannot carry, it is escaped and flagged as encoded so a reader knows to decode it.
            v = EncodeIllegalCharacters(rpcValue, out isValid);

            if (isValid)
              directoryEntryResponse.Properties.Add(new IS.BizTalk.Adapters.LDAP.Response.Property { name = n, value = v });
            else
              directoryEntryResponse.Properties.Add(new IS.BizTalk.Adapters.LDAP.Response.Property { name = n, value = v, encoded = true }); //Value was encoded
          }
        }
      }
      catch(Exception e)
      {
        // Wraps the error with the original exception as inner, so each failure reports both the
        // attribute and the object.
        throw new Exception(string.Format("Failed to set property '{0}' for  object with name '{1}'.", propertyName, objectName), e);
      }
    }

    /// <summary>
    /// VerifyXmlChars throws on characters outside the XML character range, such as a NUL. Only
    /// then is the text passed to XmlConvert.EncodeName, which writes every character not allowed
    /// in an XML name as an _xHHHH_ escape, so spaces are escaped as well.
    /// </summary>
    static private string EncodeIllegalCharacters(object rpcValue, out bool isValid)
    {
      string v = string.Format("{0}", rpcValue);

      try
      {
        XmlConvert.VerifyXmlChars(v);
        //no exception, valid
        isValid = true;
      }
      catch
      {
        //xml special character - Must replace
        isValid = false;
      }

      if (!isValid) //Return encoded value
        return XmlConvert.EncodeName(v);

      return v; //Return original value
    }

    /// <summary>
    /// Reads HighPart and LowPart by reflection and joins them into one 64-bit value.
    /// </summary>
    private long LongFromLargeInteger(object largeInteger, string propertyName)
    {
      try
      {
        Type type = largeInteger.GetType();
        int highPart = (int)type.InvokeMember("HighPart", BindingFlags.GetProperty, null, largeInteger, null);
        int lowPart = (int)type.InvokeMember("LowPart", BindingFlags.GetProperty, null, largeInteger, null);
        // The uint cast keeps the low part from sign-extending over the high half: HighPart 1 and
        // LowPart -1 give 0x1FFFFFFFF, which is 8589934591.
        return ((long)highPart << 32) | (uint)lowPart;
      }
      catch (Exception e)
      {
        throw new Exception(string.Format("Failed to convert property '{0}'.", propertyName), e);
      }
    }

    /// <summary>
    /// Builds the With settings from a request element. Only DC is read with the plain
    /// XElement.Attribute call, so that attribute must be present; the others fall back to "", Base
    /// scope or a size limit of 0.
    /// </summary>
    protected With CreateWithObject(XElement with)
    {
      return new With
      {
        CN = with.AttributeValueNull("CN"),
        OU = with.AttributeValueNull("OU"),
        DC = with.Attribute("DC").Value,
        expectedMatchCount = with.AttributeValueNull("expectedMatchCount"),
        searchScope = with.AttributeValueNull("searchScope", SearchScope.Base),
        sizeLimit = with.AttributeValueNull("sizeLimit", 0),
        searchFilter = with.AttributeValueNull("searchFilter"),
        returnProperties = string.Format("{0}", with.AttributeValueNull("returnProperties")).Replace(" ", "")
      };
    }

    /// <summary>
    /// Collects every Property element nested under any Properties descendant. The name attribute
    /// is required, value defaults to "" and contentType defaults to String.
    /// </summary>
    protected List<ActiveDirectoryProperty> GetProperties(XElement properties)
    {
      return (from property in properties.Descendants("Properties").Descendants("Property")
              select new ActiveDirectoryProperty
              {
                Name = property.Attribute("name").Value,
                Value = property.AttributeValueNull("value"),
                ContentType = property.AttributeValueNull("contentType", ActiveDirectoryPropertyTypeEnum.String)
              }).ToList();
    }

    /// <summary>
    /// Creates one DirectoryEntry for each child element named collectionMemberName. Its
    /// distinguished name is built from the CN, OU and DC attributes, each required and each
    /// checked for its prefix.
    /// </summary>
    protected List<DirectoryEntry> SelectMembers(XElement memberCollection, string collectionMemberName, ActiveDirectoryHelper adHelper)
    {
      List<DirectoryEntry> deMembers = new List<DirectoryEntry>();

      deMembers = (from user in memberCollection.Elements(collectionMemberName)
                   select new DirectoryEntry(
                     adHelper.GetDistinguishedName(
                       user.Attribute("CN", VALRITO.LDAPAdapter.Common.ActiveDirectory.PathPartEnum.CN, true),
                       user.Attribute("OU", VALRITO.LDAPAdapter.Common.ActiveDirectory.PathPartEnum.OU, true),
                       user.Attribute("DC", VALRITO.LDAPAdapter.Common.ActiveDirectory.PathPartEnum.DC, true)
                       ))).ToList();

      string z = string.Empty;
      // Reading Name forces each entry to bind to the directory, so a member that does not exist
      // or cannot be read fails here, before the caller uses the list. The MissingMemberException
      // names the member's path.
      foreach (DirectoryEntry de in deMembers)
      {
        try
        {
          z = de.Name;
        }
        catch (DirectoryServicesCOMException ds)
        {
          // The COM exception's ExtendedErrorMessage adds the directory server's detail text to
          // the message.
          throw new MissingMemberException(string.Format("A problem occured while querying for Member with proposed path='{0}'. Make sure this member exists and/or is accessible with current credentials. {1}", de.Path, ds.ExtendedErrorMessage), ds);
        }
        catch (Exception ex)
        {
          throw new MissingMemberException(string.Format("A problem occured while querying for Member with proposed path='{0}'. Make sure this member exists and/or is accessible with current credentials.", de.Path), ex);
        }
      }

      return deMembers;
    }
  }
}
