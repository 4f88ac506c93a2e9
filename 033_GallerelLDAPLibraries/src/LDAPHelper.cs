namespace Gallerel.LDAP.Libraries
{
    using System;
    using System.Collections;
    using System.DirectoryServices;
    using System.Linq;
    using System.Xml.Linq;

    using Common;

    using Response;

    using DirectoryEntry = System.DirectoryServices.DirectoryEntry;
    using SearchResult = System.DirectoryServices.SearchResult;

    /// <summary>
    /// Base class for LDAP Helpers.  
    /// </summary>
    public abstract class LDAPHelper
    {
        #region Properties

        /// <summary>
        /// Gets or sets the connection information.
        /// </summary>
        /// <value>
        /// The connection information.
        /// </value>
        public ConnectionInfo ConnectionInfo { get; set; }

        #endregion

        /// <summary>
        /// Creates the a new LDAP Operation.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="index">The index.</param>
        /// <param name="operationXElement">The operation element.</param>
        /// <returns>Returns a created record.</returns>
        protected Operation CreateOperationRecord(Entity entity, int index, XElement operationXElement)
        {
            // RecordsFoundCount starts at 0 and ReturnStatus at Success; later warnings can lower
            // the status to Warning.
            var record = new Operation();
            record.RecordsFoundCount = 0;
            // The record is attached to the entity before it is filled in, so the caller gets it
            // back already registered.
            entity.Operations.Add(record);

            record.Name = $"{operationXElement.Name}";
            record.index = index;
            record.ReturnStatus = ReturnStatusEnum.Success;

            return record;
        }

        /// <summary>
        /// Adds all directory entry record property information.
        /// </summary>
        /// <param name="operationResponse">The operation response.</param>
        /// <param name="i">The record index.</param>
        /// <param name="de">The <see cref="DirectoryEntry" />.</param>
        /// <param name="returnProperties">The return properties. Attribute.</param>
        /// <returns>Returns a configured <see cref="Response.DirectoryEntry" />.</returns>
        /// <exception cref="System.Exception">Failed to retrieve value for property '{propertyName}'.</exception>
        protected Response.DirectoryEntry CreateDirectoryEntryResponse(Operation operationResponse, int i, DirectoryEntry de, string returnProperties)
        {
            // Name and SchemaClassName come straight from the bound entry, and index is the
            // caller's record position.
            var directoryEntryResponse = new Response.DirectoryEntry();
            directoryEntryResponse.Name = de.Name;
            directoryEntryResponse.index = i;
            directoryEntryResponse.SchemaClassName = de.SchemaClassName;

            AddPropertiesForObjectToRecord(de.Properties, returnProperties, directoryEntryResponse, de.Name, de.Path);

            // Warning if not all or no properties could be retrieved from AD
            #region Warnings

            if (!string.IsNullOrEmpty(returnProperties))
            {
                // Spaces are removed before splitting, so "cn, mail" becomes ["cn","mail"]. A
                // trailing comma adds an empty entry that still counts towards Length.
                var returnPropertiesArray = returnProperties.Replace(" ", "").Trim().Split(',');
                // Multi-valued attributes add one Property per value, so names are made distinct
                // before counting. An added "DN" property is counted as well.
                var distinctNumber = directoryEntryResponse.Properties.Select(p => p.name).Distinct().ToList();
                var distinctArray = distinctNumber.Count;

                // Hacky way to not report too many warnings if multiple records is returned from AD.
                if (returnPropertiesArray.Length != distinctArray && directoryEntryResponse.index == 0)
                {
                    // Warnings accumulate across calls on the same operation, one line each,
                    // separated by CRLF.
                    operationResponse.Warnings += $"Number of properties to be returned from provided parameter attribute 'returnProperties' was '{returnPropertiesArray.Length}'. Number of unique matching properties: {distinctArray}.\r\n";
                    operationResponse.ReturnStatus = ReturnStatusEnum.Warning;
                }
            }

            #endregion

            return directoryEntryResponse;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <param name="sr">The Result object.</param>
        /// <returns>Returns a name for a object found.</returns>
        public string GetName(SearchResult sr)
        {
            // Returns the first value only. A null result, an empty property set or no "name"
            // attribute all give the placeholder text.
            if ((sr != null) && (sr.Properties.Count > 0) && (sr.Properties.Contains("name")))
            {
                return $"{sr.Properties["name"][0]}";
            }

            return "[Missing]";
        }

        /// <summary>
        /// Gets the object category.
        /// </summary>
        /// <param name="sr">The sr.</param>
        /// <returns>Returns category for the object.</returns>
        public string GetObjectCategory(SearchResult sr)
        {
            // Same rule as GetName: first value of objectCategory, or the placeholder when absent.
            if ((sr != null) && (sr.Properties.Count > 0) && (sr.Properties.Contains("objectCategory")))
            {
                return $"{sr.Properties["objectCategory"][0]}";
            }

            return "[Missing]";
        }
        /// <summary>
        /// Adds all Search Result record property information.
        /// </summary>
        /// <param name="operationResponse">The operation response.</param>
        /// <param name="i">The record index.</param>
        /// <param name="sr">The <see cref="SearchResult" />.</param>
        /// <param name="returnProperties">The return properties. Attribute.</param>
        /// <param name="objectName">Name of the object which properties are being read. Used only for Logging errors.</param>
        /// <param name="path">The path.</param>
        /// <param name="schemaClassName"></param>
        /// <returns>Returns a configured <see cref="Response.DirectoryEntry" />.</returns>
        /// <exception cref="System.Exception">Failed to retrieve value for property '{propertyName}'.</exception>
        protected Response.DirectoryEntry CreateDirectoryEntryResponse(Operation operationResponse, int i, SearchResult sr, string returnProperties, string objectName, string path, string schemaClassName)
        {
            var directoryEntryResponse = new Response.DirectoryEntry();
            // For search results the record name is the full ADsPath rather than the relative name
            // used by the DirectoryEntry overload.
            directoryEntryResponse.Name = sr.Path;
            directoryEntryResponse.index = i;
            directoryEntryResponse.SchemaClassName = schemaClassName;

            AddPropertiesForObjectToRecord(sr.Properties, returnProperties, directoryEntryResponse, objectName, path);

            // Warning if not all or no properties could be retrieved from AD
            #region Warnings

            if (!string.IsNullOrEmpty(returnProperties))
            {
                // Same counting rule as the DirectoryEntry overload: split on commas with spaces
                // removed, and warn only for record index 0.
                var returnPropertiesArray = returnProperties.Replace(" ", "").Trim().Split(',');
                var distinctNumber = directoryEntryResponse.Properties.Select(p => p.name).Distinct().ToList();
                var distinctArray = distinctNumber.Count;

                // Hacky way to not report too many warnings if multiple records is returned from AD.
                if (returnPropertiesArray.Length != distinctArray && directoryEntryResponse.index == 0)
                {
                    operationResponse.Warnings += $"Number of properties to be returned from provided parameter attribute 'returnProperties' was '{returnPropertiesArray.Length}'. Number of unique matching properties: {distinctArray}.\r\n";
                    operationResponse.ReturnStatus = ReturnStatusEnum.Warning;
                }
            }

            #endregion

            return directoryEntryResponse;
        }

        /// <summary>
        /// Adds the properties for '<see cref="PropertyCollection" />' to record with name/value pairs in record.
        /// </summary>
        /// <param name="rpc">The PropertyCollection containing property information.</param>
        /// <param name="returnProperties">The return properties. Set this attribute to <see cref="String.Empty" /> (string.empty) to return all available properties</param>
        /// <param name="directoryEntryResponse">The <see cref="Response.DirectoryEntry" /> output response where the properties should be added.</param>
        /// <param name="objectName">Name of the object which properties are being read. Used only for Exception Logging errors.</param>
        /// <param name="path">The path.</param>
        /// <exception cref="System.Exception"></exception>
        protected void AddPropertiesForObjectToRecord(PropertyCollection rpc, string returnProperties, Response.DirectoryEntry directoryEntryResponse, string objectName, string path)
        {
            // Loop through all properties from Object
            foreach (var property in rpc.PropertyNames)
            {
                try
                {
                    // Attributes with no values are skipped entirely and never produce a Property.
                    var propertyValueCount = rpc[property.ToString()].Count;

                    if (propertyValueCount > 0)
                    {
                        // The type of the first value decides the conversion for every value of
                        // this attribute.
                        var type = rpc[property.ToString()][0].GetType();
                        for (int index = 0; index < propertyValueCount; index++)
                        {
                            if (!string.IsNullOrEmpty(returnProperties))
                            {
                                // Names are matched exactly and case-sensitively against the
                                // collection's property names.
                                var returnPropertiesArray = returnProperties.Replace(" ", "").Trim().Split(',');

                                foreach (var returnProperty in returnPropertiesArray)
                                {
                                    if (returnProperty == property.ToString())
                                    {
                                        // A name listed twice in returnProperties adds the same
                                        // value twice.
                                        AddProperty(property.ToString(), index, rpc[property.ToString()].GetEnumerator(), rpc[property.ToString()][index], type, directoryEntryResponse, objectName);
                                    }
                                }
                            }
                            else
                            {
                                AddProperty(property.ToString(), index, rpc[property.ToString()].GetEnumerator(), rpc[property.ToString()][index], type, directoryEntryResponse, objectName);
                            }
                        }
                    }
                }
                catch (Exception ex1)
                {
                    // Any failure aborts the whole record. The property name is kept in the
                    // message and the cause is kept as the inner exception.
                    throw new Exception($"Failed to retrieve value for property '{property}'.", ex1);
                }
            }

            // Return the full DN of this record when requested.
            if ((!string.IsNullOrEmpty(returnProperties)) && (returnProperties.Contains("DN")))
            {
                directoryEntryResponse.Properties.Add(new Response.Property()
                {
                    name = "DN",
                    value = string.Format("{0}", path)
                });
            }
        }
        /// <summary>
        /// Adds the properties for 'ResultPropertyCollection' to record with name/value pairs in record.
        /// </summary>
        /// <param name="rpc">The PropertyCollection containing property information.</param>
        /// <param name="returnProperties">The return properties. Set this attribute to <see cref="String.Empty" /> (string.empty) to return all available properties</param>
        /// <param name="directoryEntryResponse">The <see cref="Response.DirectoryEntry" /> output response where the properties should be added.</param>
        /// <param name="path"></param>
        /// <param name="objectName">Name of the object which properties are being read. Used only for Exception Logging errors.</param>
        /// <exception cref="System.Exception"></exception>
        protected void AddPropertiesForObjectToRecord(ResultPropertyCollection rpc, string returnProperties, Response.DirectoryEntry directoryEntryResponse, string objectName, string path)
        {
            // Loop through all properties from Object
            foreach (var property in rpc.PropertyNames)
            {
                try
                {
                    if (rpc[property.ToString()].Count > 0)
                    {
                        // The type of the first value decides the conversion for every value of
                        // this attribute.
                        var type = rpc[property.ToString()][0].GetType();
                        for (int index = 0; index < rpc[property.ToString()].Count; index++)
                        {
                            if (!string.IsNullOrEmpty(returnProperties))
                            {
                                // Requested names are lower-cased before comparing, but the
                                // property name is not, so only property names that are already
                                // lower case as returned can match.
                                var returnPropertiesArray = returnProperties.Replace(" ", "").Trim().Split(',');

                                foreach (var returnProperty in returnPropertiesArray)
                                {
                                    if (returnProperty.ToLower() == property.ToString())
                                    {
                                        AddProperty(property.ToString(), index, rpc[property.ToString()].GetEnumerator(), rpc[property.ToString()][index], type, directoryEntryResponse, objectName);
                                    }
                                }
                            }
                            else
                            {
                                // Only return properties that are set
                                AddProperty(property.ToString(), index, rpc[property.ToString()].GetEnumerator(), rpc[property.ToString()][index], type, directoryEntryResponse, objectName);
                            }
                        }
                    }
                }
                catch (Exception ex1)
                {
                    // Any failure aborts the whole record. The property name is kept in the
                    // message and the cause is kept as the inner exception.
                    throw new Exception($"Failed to retrieve value for property '{property}'.", ex1);
                }
            }

            // Return the full DN of this record when requested.
            if ((!string.IsNullOrEmpty(returnProperties)) && (returnProperties.Contains("DN")))
            {
                directoryEntryResponse.Properties.Add(new Response.Property()
                {
                    name = "DN",
                    value = string.Format("{0}", path)
                });
            }
        }

        /// <summary>
        /// For unknown binary properties, we MUST get DN from DNString and then combine the original searchPath + DN. Not very pretty code, solely written by Microsoft's way.
        /// </summary>
        /// <param name="rpc">The RPC.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyIndex">Index of the property.</param>
        /// <returns>A string value containing the DN of the object.</returns>
        private string GetDNBinaryValue(IEnumerator rpc, string propertyName, int propertyIndex)
        {
            string value = string.Empty;
            int index = 0;

            // The enumerator is walked from its current position, and only the element at
            // propertyIndex is converted. If propertyIndex is past the end, an empty string is
            // returned.
            while (rpc.MoveNext())
            {
                if (index == propertyIndex)
                {
                    var currentObject = rpc.Current;
                    var type = currentObject.GetType();

                    object dnStringData = type.InvokeMember("DNString", System.Reflection.BindingFlags.GetProperty, null, currentObject, null);
                    // The binary part is written as uppercase hex without dashes, so bytes {0xAB,
                    // 0x01} become "AB01".
                    string binaryData = BitConverter.ToString((byte[])type.InvokeMember("BinaryValue", System.Reflection.BindingFlags.GetProperty, null, currentObject, null)).Replace("-", "");

                    // The output format is "B32:<hex>:<DN>".
                    value += $"B32:{binaryData}:{dnStringData}";
                }

                index += 1;
            }

            return value;
        }

        /// <summary>
        /// Adds the AD property.
        /// </summary>
        /// <param name="propertyName">Name of the AD property.</param>
        /// <param name="propertyIndex">AD property index.</param>
        /// <param name="rpcMulti">The <see cref="IEnumerator" />.</param>
        /// <param name="rpcValue">The RPC value.</param>
        /// <param name="type">The <see cref="Type" />.</param>
        /// <param name="directoryEntryResponse">The <see cref="Response.DirectoryEntry" />.</param>
        /// <param name="objectName">Name of the object which properties are being read. Used only for Logging errors.</param>
        /// <exception cref="System.Exception">Failed to set property '{propertyName}' for object with name '{objectName}'.</exception>
        private void AddProperty(string propertyName, int propertyIndex, IEnumerator rpcMulti, object rpcValue, Type type, Response.DirectoryEntry directoryEntryResponse, string objectName)
        {
            try
            {
                // Output names are always lower case, whatever the case of the source attribute.
                var name = propertyName.ToLower();
                var value = string.Empty;

                // COM-wrapped values are treated as large integers, except for the two
                // well-known-object attributes, which hold DN-with-binary values.
                if (type.FullName == "System.__ComObject") //properties like: minPwdAge would need this
                {
                    try
                    {
                        if ((propertyName == "otherWellKnownObjects") || (propertyName == "wellKnownObjects"))
                        {
                            // The enumerator is passed in because the COM value has to be found by
                            // position inside the multi-valued collection.
                            value = GetDNBinaryValue(rpcMulti, propertyName, propertyIndex);
                        }
                        else
                        {
                            var valueLong = LongFromLargeInteger(rpcValue, propertyName);

                            // 0, long.MaxValue and long.MinValue are all reported as
                            // DateTime.MaxValue text instead of being converted.
                            if (valueLong == 0 || valueLong == long.MaxValue || valueLong == long.MinValue) // 0x0 or 0x7FFFFFFFFFFFFFFF value means “account never expires” or "An interval of -( 2^63)" means "never expires"
                            {
                                var maxTime = DateTime.MaxValue;

                                value = maxTime.ToString();
                            }
                            else
                            {
                                try
                                {
                                    if ((propertyName == "lockoutDuration") || (propertyName == "lockOutObservationWindow"))
                                    {
                                        // These values are stored as negative intervals, so they
                                        // are negated before taking the whole total minutes. For
                                        // example, 90 minutes gives "90".
                                        value = ((long)TimeSpan.FromTicks(valueLong * -1).TotalMinutes).ToString(); // Get minutes instead of Calendar max and min dates.
                                    }
                                    else if (propertyName == "rIDAvailablePool")//this can't be a date time.
                                    {
                                        // The value is a number, not a time, so it is reported as
                                        // is.
                                        value = valueLong.ToString(); // Just return numeric value.
                                    }
                                    else if ((propertyName == "maxPwdAge") || (propertyName == "minPwdAge"))
                                    {
                                        // These values are stored as negative intervals, so they
                                        // are negated before taking the Days component. For
                                        // example, -36,288,000,000,000 ticks gives "42".
                                        value = TimeSpan.FromTicks(valueLong * -1).Days.ToString(); // Just return numeric value.
                                    }
                                    else
                                    {
                                        // The file time is converted to local time. Values outside
                                        // the DateTime range throw, and the catch below reports
                                        // the raw number instead.
                                        value = DateTime.FromFileTime(valueLong).ToString();
                                    }
                                }
                                catch
                                {
                                    // Conversion failures fall back to the plain integer, so a
                                    // value is always produced.
                                    value = $"{valueLong}";
                                }
                            }
                        }

                        directoryEntryResponse.Properties.Add(new Response.Property() { name = name, value = $"{value}" });

                        // COM values never reach the byte-array and string handling below.
                        return;
                    }
                    catch (Exception ex)
                    {
                        // A read failure on one COM value is recorded as text in the output
                        // instead of failing the whole record.
                        value = "LDAP_ADAPTER_FAILED_TO_READ_VALUE: " + ex.Message;
                        
                        directoryEntryResponse.Properties.Add(new Response.Property() { name = name, value = $"{value}" });

                        return;
                    }
                }
           
                // Special data types
                if ((propertyName == "otherWellKnownObjects") || (propertyName == "wellKnownObjects"))
                {
                    //https://msdn.microsoft.com/en-us/library/ms677627(v=vs.85).aspx
                    object dnStringData = type.InvokeMember("DNString", System.Reflection.BindingFlags.GetProperty, null, rpcValue, null);
                    // This is the same "B32:<hex>:<DN>" format as GetDNBinaryValue, read from the
                    // value itself.
                    string binaryData = BitConverter.ToString((byte[])type.InvokeMember("BinaryValue", System.Reflection.BindingFlags.GetProperty, null, rpcValue, null)).Replace("-", "");

                    value = $"B32:{binaryData}:{dnStringData}";

                    directoryEntryResponse.Properties.Add(new Response.Property() { name = name, value = $"{value}" });
                    return;
                }
                else if (name == "objectguid" && type == typeof(byte[]))
                {
                    // The GUID is built from the raw 16 bytes. Any other length throws and is
                    // wrapped by the outer catch.
                    var guid = new Guid((byte[])rpcValue);
                    directoryEntryResponse.Properties.Add(new Response.Property() { name = name, value = $"{guid}" });

                    return;
                }
                else if (name == "objectsid" && type == typeof(byte[]))
                {
                    var sidRaw = (byte[])rpcValue;

                    try
                    {
                        // The SID is parsed from offset 0. Bytes that do not form a SID fall
                        // through to the text path below.
                        var sid = new System.Security.Principal.SecurityIdentifier(sidRaw, 0);
                        directoryEntryResponse.Properties.Add(new Response.Property() { name = name, value = $"{sid}" });
                    }
                    catch (Exception)
                    {
                        // Encode illegal characters
                        var encodedValue = EncodeIllegalCharacters(rpcValue, out var isValid);
                        // encoded=true tells the consumer that the value went through
                        // XmlConvert.EncodeName and is not the literal text.
                        if (isValid)
                        {
                            directoryEntryResponse.Properties.Add(new Response.Property() { name = name, value = encodedValue });
                        }
                        else
                        {
                            directoryEntryResponse.Properties.Add(new Response.Property() { name = name, value = encodedValue, encoded = true });
                        }
                    }
                    return;
                }

                // To be decoded in consumer application
                else if (name == "dnsrecord" || name == "dsasignature" || name == "auditingpolicy" || name == "ipsecdata")
                {
                    // Both branches produce Base64, and a value that is not a byte array throws on
                    // the cast.
                    if (type == typeof(byte[]))
                    {
                        value = Convert.ToBase64String((byte[])rpcValue);
                    }
                    else
                    {
                        value = Convert.ToBase64String((byte[])rpcValue);
                    }

                    directoryEntryResponse.Properties.Add(new Response.Property() { name = name, value = $"{value}" });
                    return;
                }
                else
                {
                    // All remaining values are written as their string form, escaped only when XML
                    // would reject them.
                    var encodedValue = EncodeIllegalCharacters(rpcValue, out var isValid);

                    if (isValid)
                    {
                        directoryEntryResponse.Properties.Add(new Response.Property() { name = name, value = encodedValue });
                    }
                    else
                    {
                        directoryEntryResponse.Properties.Add(new Response.Property() { name = name, value = encodedValue, encoded = true });
                    }
                }
            }
            catch (Exception ex1)
            {
                // The attribute and object names are kept in the message, and the cause is kept as
                // the inner exception.
                throw new Exception($"Failed to set property '{propertyName}' for  object with name '{objectName}'.", ex1);
            }
        }

        private static string EncodeIllegalCharacters(object rpcValue, out bool isValid)
        {
            // By default the value's own string form is returned unchanged.
            string encodedValue = $"{rpcValue}";
            try
            {
                // Answer from http://stackoverflow.com/questions/8088155/dealing-with-xml-illegal-characters start
                System.Xml.XmlConvert.VerifyXmlChars($"{rpcValue}");
                isValid = true;
                // Answer from http://stackoverflow.com/questions/8088155/dealing-with-xml-illegal-characters slut

            }
            catch
            {
                isValid = false;
            }
            if (!isValid)
            {
                // EncodeName escapes disallowed characters as _xHHHH_ sequences, so the consumer
                // has to decode the result.
                encodedValue = $"{System.Xml.XmlConvert.EncodeName($"{rpcValue}")}";
            }

            return encodedValue;
        }

        private long LongFromLargeInteger(object largeInteger, string propertyName)
        {
            try
            {
                System.Type type = largeInteger.GetType();

                // HighPart and LowPart are read by reflection because the value is a COM object
                // with no managed type.
                int highPart = (int)type.InvokeMember("HighPart", System.Reflection.BindingFlags.GetProperty, null, largeInteger, null);
                int lowPart = (int)type.InvokeMember("LowPart", System.Reflection.BindingFlags.GetProperty, null, largeInteger, null);

                // The cast to uint stops the low half from sign-extending. highPart=1 and
                // lowPart=-1 give 0x1FFFFFFFF, which is 8,589,934,591.
                return (long)highPart << 32 | (uint)lowPart;
            }
            catch (Exception ex)
            {
                // The property name is kept in the message, and the reflection error is kept as
                // the inner exception.
                throw new Exception($"Failed to convert property '{propertyName}'.", ex);
            }
        }

        /// <summary>
        /// Create <see cref="With" /> object from XML to Object
        /// </summary>
        /// <param name="with">The with XElement.</param>
        /// <returns>Return created <see cref="With" />.</returns>
        protected With CreateWithObject(XElement with)
        {
            // DC is required and is read with .Value, so a missing DC attribute throws. The other
            // settings default: scope Base, sizeLimit 0, and empty strings for the rest.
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
        /// Get all AD properties for a specific context.
        /// </summary>
        /// <param name="properties">The Xml Element Properties.</param>
        /// <returns>A list containing all available properties.</returns>
        protected System.Collections.Generic.List<ActiveDirectoryProperty> GetProperties(XElement properties)
        {
            // Only Property elements under a Properties element are taken, at any depth. A missing
            // name attribute throws.
            return properties.Descendants("Properties").Descendants("Property").Select(
                    property =>
                        new ActiveDirectoryProperty
                        {
                            Name = property.Attribute("name").Value,
                            Value = property.AttributeValueNull("value"),
                            ContentType = property.AttributeValueNull("contentType", ActiveDirectoryPropertyTypeEnum.String)
                        }).ToList();
        }

        /// <summary>
        /// Selects the members. Used in all Operations where process and parse members from Xml.
        /// </summary>
        /// <param name="memberCollection">The member collection.</param>
        /// <param name="collectionMemberName">Name of the collection member.</param>
        /// <param name="adHelper">The directory helper.</param>
        /// <returns></returns>
        /// <exception cref="System.MissingMemberException">
        /// A problem occured while querying for Member with proposed path. Make
        /// sure this member exists and/or is accessible with current credentials.
        /// </exception>
        protected System.Collections.Generic.List<DirectoryEntry> SelectMembers(XElement memberCollection, string collectionMemberName, ActiveDirectoryHelper adHelper)
        {
            System.Collections.Generic.List<DirectoryEntry> members = null;

            // Each member needs CN, OU and DC, each with the matching prefix, or the helper throws
            // before any entry is created.
            members = memberCollection.Elements(collectionMemberName)
                .Select(user => new DirectoryEntry(adHelper.GetDistinguishedName(user.Attribute("CN", PathPartEnum.CN, true), user.Attribute("OU", PathPartEnum.OU, true), user.Attribute("DC", PathPartEnum.DC, true)))).ToList();

            foreach (var member in members)
            {
                try
                {
                    // Checks if specified user or group can be found in AD.
                    var tempNameFound = member.Name;
                }
                catch (DirectoryServicesCOMException extendedError)
                {
                    // COM errors carry the server's extended message, which is appended so the
                    // caller sees why the bind failed.
                    throw new MissingMemberException($"A problem occured while querying for Member with proposed path='{member.Path}'. Make sure this member exists and/or is accessible with current credentials. {extendedError.ExtendedErrorMessage}", extendedError);
                }
                catch (Exception ex)
                {
                    throw new MissingMemberException($"A problem occured while querying for Member with proposed path='{member.Path}'. Make sure this member exists and/or is accessible with current credentials.", ex);
                }
            }

            return members;
        }
    }
}
