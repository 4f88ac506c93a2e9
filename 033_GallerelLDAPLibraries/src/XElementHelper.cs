namespace Gallerel.LDAP.Libraries
{
    using System;
    using System.DirectoryServices;
    using System.Linq;
    using System.Transactions;
    using System.Xml.Linq;

    using Common;

    /// <summary>
    /// Some hek/extra methods for extracting values from XML Attributes.
    /// </summary>
    /// <remarks>
    /// Static extension class to make sure there won't be any Null reference exceptions when retrieving values from Xml.
    /// Best way to prevent null value exceptions when retreiving attribute/element values is to set default values in 
    /// the XML Definition xsd file. However, this is not always possible, so I decided to implement some extension
    /// methods for XML helper functionss.
    /// </remarks>
    public static class XElementHelper
    {
        /// <summary>
        /// Gets the value of a specific Attribute from an XML Element.
        /// </summary>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="element">The element.</param>
        /// <param name="valueRequired">if set to <c>true</c> a required pattern must be provided.</param>
        /// <returns>Returns the attribute value from XML, or Empty string if not found. Set <see name="valueRequired" /> to ensure a value is provided. </returns>
        public static string Attribute(this XElement element, string attributeName, bool valueRequired)
        {
            // Every failure, including the ArgumentException below, is replaced by a generic
            // exception without an inner exception.
            try
            {
                // Expect empty value if not found.
                string value = valueRequired ? null : string.Empty;
                string message = $"Value for property '{attributeName}' is missing. A value must be provided for this attribute since it has been deemed required by current operation.";

                if (element != null)
                {
                    var xattribute = element.Attribute(attributeName);

                    if (xattribute != null)
                    {
                        value = xattribute.Value;
                    }
                }

                // SET A DEFAULT VALUE IF VALUE REQUIRED
                if (valueRequired)
                {
                    // Both missing and empty count as not provided when a value is required.
                    if(value == null || value.Length == 0)
                    {
                        // Currently not used by consumers of attribute to verify value. Conside other types of kind of Exceptions to throw in the future.
                        throw new ArgumentException(message, attributeName);

                    }
                }

                // An optional attribute that is missing gives an empty string, never null.
                return value;
            }
            catch (Exception)
            {
                // Create meningful exception for this static extension method.
                throw new Exception($"Failed to read value for attribute: '{attributeName}'{(valueRequired ? ". Value must be provided" : ". Value is optional")}.");
            }
        }
        /// <summary>
        /// Gets the value of a specific Attribute from an XML Element. Speciel case for <see cref="Gallerel.LDAP.Libraries.Common.PathPartEnum"/>. Make sure the value part is correct.
        /// </summary>
        /// <param name="element">The XML Element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="part">Attribute Name (CN | OU | DC).</param>
        /// <param name="valueRequired">if set to <c>true</c> a required pattern must be provided.</param>
        /// <returns>Returns the attribute value from XML, or Empty string if not found. Set <see name="valueRequired" /> to ensure a value is provided. </returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public static string Attribute(this XElement element, string attributeName, PathPartEnum part, bool valueRequired)
        {
            // Failures are wrapped with the attribute name, and the original error is kept as the
            // inner exception.
            try
            {
                // Expect empty value if not found.
                string value = valueRequired ? null : string.Empty;

                if (element != null)
                {
                    var xattribute = element.Attribute(attributeName);

                    if (xattribute != null)
                    {
                        value = xattribute.Value;
                    }
                }

                // SET A DEFAULT VALUE IF VALUE REQUIRED
                if (valueRequired)
                {
                    if (value == null || value.Length == 0)
                    {
                        // Currently not used by consumers of attribute to verify value. Conside other types of kind of Exceptions to throw in the future.
                        throw new ArgumentException($"Value for property '{attributeName}' is missing. A value must be provided for this attribute since it has been deemed required by current operation.", attributeName);
                    }
                }

                // The prefix check is skipped when the value is optional and empty, so a missing
                // optional attribute gives an empty string.
                if (!valueRequired && value.Length == 0)
                {
                    return value;
                }

                switch (part)
                {
                    case PathPartEnum.CN:
                        // The prefix test is case-insensitive, so "cn=Bob" passes. The value is
                        // returned unchanged, including its prefix.
                        if (!value.ToUpper().StartsWith("CN="))
                        {
                            throw new ArgumentException($"Provided CN part does not begin with 'CN=' and is therefor invalid. Attribute value 'CN' = '{value}'. Make sure to use pattern CN=name. Correct message and retry operation.", "CN");
                        }

                        break;
                    case PathPartEnum.OU:
                        if (!value.ToUpper().StartsWith("OU="))
                        {
                            throw new ArgumentException($"Provided OU part does not begin with 'OU=' and is therefor invalid. Attribute value 'OU' = '{value}'. Make sure to use pattern OU=name. Correct message and retry operation.", "OU");
                        }
                        break;
                    case PathPartEnum.DC:

                        if (!value.ToUpper().StartsWith("DC="))
                        {
                            throw new ArgumentException($"Provided DC part does not begin with 'DC=' and is therefor invalid. Attribute value 'DC' = '{value}'. Make sure to use pattern DC=name. Correct message and retry operation.", "DC");
                        }

                        break;

                    // Any PathPartEnum value added later has to be handled here, or every call
                    // with it throws.
                    default:
                        throw new NotImplementedException($"Not implemented exception: Switch in static extension method Attribute (XElementHelper) for Enum '{typeof(PathPartEnum).Name}' with value {Enum.GetName(typeof(PathPartEnum), part)} is not implemented.");
                }

                return value;
            }
            catch (Exception ex)
            {
                // Create meningful exception for this static extension method.
                throw new Exception($"Failed to read value from attribute: '{attributeName}'.", ex);
            }
        }

        /// <summary>
        /// Gets the value of a specific Attribute from an XML Element, or Empty string if not found.
        /// </summary>
        /// <param name="element">The XML Element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <returns>Returns the attribute value from XML, or Empty string if not found.</returns>
        public static string AttributeValueNull(this XElement element, string attributeName)
        {
            // A null element gives an empty string, so callers never get null.
            if (element == null)
            {
                return "";
            }

            var xattribute = element.Attribute(attributeName);
            return xattribute != null ? xattribute.Value : "";
        }

        /// <summary>
        /// Gets the value of a specific Attribute from an XML Element, or specified default value if not found.
        /// </summary>
        /// <param name="element">The XML Element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="defaultValueIfMissing">If attribute value is not provide use this default value.</param>
        /// <returns>Returns the attribute value from XML, or specified default value if not found.</returns>
        public static bool AttributeValueNull(this XElement element, string attributeName, bool defaultValueIfMissing)
        {
            if (element == null)
            {
                return defaultValueIfMissing;
            }

            var xattribute = element.Attribute(attributeName);
            // bool.Parse accepts "true" or "false" in any case. "1" or "yes" throw
            // FormatException.
            return xattribute != null ? bool.Parse(xattribute.Value) : defaultValueIfMissing;
        }

        /// <summary>
        /// Gets the <see cref="TransactionScopeOption" /> value of a specific Attribute from an XML Element, or specified default value if not found.
        /// </summary>
        /// <param name="element">The XML Element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="defaultValueIfMissing">If attribute value is not provide use this default value.</param>
        /// <returns>Returns the <see cref="TransactionScopeOption" /> value from XML, or specified default value if not found.</returns>
        public static TransactionScopeOption AttributeValueNull(this XElement element, string attributeName, TransactionScopeOption defaultValueIfMissing)
        {
            if (element == null)
            {
                return defaultValueIfMissing;
            }

            var xattribute = element.Attribute(attributeName);
            // Enum.Parse is case-sensitive and throws on unknown names. Numeric strings are
            // accepted even when they match no defined member.
            return xattribute != null ? (TransactionScopeOption)Enum.Parse(typeof(TransactionScopeOption), xattribute.Value) : defaultValueIfMissing;
        }

        /// <summary>
        /// Gets the <see cref="SearchScope" /> value of a specific Attribute from an XML Element, or specified default value if not found.
        /// </summary>
        /// <param name="element">The XML Element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="defaultValueIfMissing">If attribute value is not provide use this default value.</param>
        /// <returns>Returns the <see cref="SearchScope" /> value from XML, or specified default value if not found.</returns>
        public static SearchScope AttributeValueNull(this XElement element, string attributeName, SearchScope defaultValueIfMissing)
        {
            if (element == null)
            {
                return defaultValueIfMissing;
            }

            var xattribute = element.Attribute(attributeName);
            // The value must match a SearchScope name exactly, for example "Subtree". Numeric
            // strings also parse.
            return xattribute != null ? (SearchScope)Enum.Parse(typeof(SearchScope), xattribute.Value) : defaultValueIfMissing;
        }

        /// <summary>
        /// Gets the value of a specific Attribute from an XML Element, or specified default value if not found.
        /// </summary>
        /// <param name="element">The XML Element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="defaultValueIfMissing">If attribute value is not provide use this default value.</param>
        /// <returns>Returns the attribute value from XML, or specified default value if not found.</returns>
        public static int AttributeValueNull(this XElement element, string attributeName, int defaultValueIfMissing)
        {
            if (element == null)
            {
                return defaultValueIfMissing;
            }

            var xattribute = element.Attribute(attributeName);
            // An attribute that is present but empty or not numeric throws FormatException; only
            // absence gives the default.
            return xattribute != null ? int.Parse(xattribute.Value) : defaultValueIfMissing;
        }

        /// <summary>
        /// Gets the <see cref="ActiveDirectoryPropertyTypeEnum" /> value of a specific Attribute from an XML Element, or specified default value if not found.
        /// </summary>
        /// <param name="element">The XML Element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="defaultValueIfMissing">If attribute value is not provide use this default value.</param>
        /// <returns>Returns the <see cref="ActiveDirectoryPropertyTypeEnum" /> value from XML, or specified default value if not found.</returns>
        public static ActiveDirectoryPropertyTypeEnum AttributeValueNull(this XElement element, string attributeName, ActiveDirectoryPropertyTypeEnum defaultValueIfMissing)
        {
            if (element == null)
            {
                return defaultValueIfMissing;
            }

            var xattribute = element.Attribute(attributeName);
            // Names are case-sensitive, and unknown names throw instead of falling back to the
            // default.
            return xattribute != null ? (ActiveDirectoryPropertyTypeEnum)Enum.Parse(typeof(ActiveDirectoryPropertyTypeEnum), xattribute.Value) : defaultValueIfMissing;
        }

        /// <summary>
        /// Gets the value of a specific Attribute from an XML Element, or Empty string if not found.
        /// </summary>
        /// <param name="element">The XML Element.</param>
        /// <param name="elementName">Name of the XML Element.</param>
        /// <returns>Returns the attribute value from XML, or Empty string if not found.</returns>
        public static string ElementValueNull(this XElement element, string elementName)
        {
            if (element == null)
            {
                return "";
            }

            // The text of the named child element is returned, including the text of its
            // descendants.
            var xelement = element.Element(elementName);
            return xelement != null ? xelement.Value : "";
        }
    }
}
