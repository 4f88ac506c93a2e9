/*
 * Extension methods that read attributes and child-element text from request XML and handle absent
 * data in a uniform way. The two Attribute overloads enforce required values, and the path-part
 * overload also checks for the "CN=", "OU=" or "DC=" prefix. The AttributeValueNull overloads
 * return a caller-supplied default, or "" for strings, when the element or attribute is absent,
 * and otherwise parse the text into the target type. ElementValueNull applies the same rule to
 * child-element text.
 */
using System;
using System.DirectoryServices;
using System.Linq;
using System.Transactions;
using System.Xml.Linq;
using VALRITO.LDAPAdapter.Common.ActiveDirectory;

namespace IS.BizTalk.Adapters.LDAP
{
  public static class XElementHelper
  {
    /// <summary>
    /// Returns the attribute text, or "" when the value is optional and absent, and throws when it
    /// is required and absent or empty. Any failure is rethrown as a plain Exception whose message
    /// says whether the value was required; the inner exception is not attached.
    /// </summary>
    public static string Attribute(this XElement element, string attributeName, bool valueRequired)
    {
      try
      {
        // Starting required reads at null lets the check below catch a missing attribute; an
        // optional read starts at "".
        string returnValue = valueRequired ? null : string.Empty;
        string valueMissingErrrorMessage = string.Format("Value for property '{0}' is missing. A value must be provided for this attribute since it has been deemed required by current operation.", attributeName);

        if (element != null)
        {
          XAttribute attribute = element.Attribute(attributeName);
          if (attribute != null)
          {
            returnValue = attribute.Value;
          }
        }

        if (valueRequired)
        {
          if (returnValue == null || returnValue.Length == 0)
          {
            throw new System.ArgumentException(valueMissingErrrorMessage, attributeName);
          }
        }

        return returnValue;
      }
      catch (Exception)
      {
        throw new Exception(string.Format("Failed to read value for attribute: '{0}'{1}.", attributeName, (valueRequired ? ". Value must be provided" : ". Value is optional")));
      }
    }

    /// <summary>
    /// Applies the same reading rules, then checks that the value starts with the prefix for part.
    /// Errors are wrapped with the original exception as inner.
    /// </summary>
    public static string Attribute(this XElement element, string attributeName, PathPartEnum part, bool valueRequired)
    {
      try
      {
        string returnValue = valueRequired ? null : string.Empty;

        if (element != null)
        {
          XAttribute attribute = element.Attribute(attributeName);
          if (attribute != null)
          {
            returnValue = attribute.Value;
          }
        }

        //Check correctness of supplied value
        if (valueRequired)
        {
          string valueMissingErrrorMessage = string.Format("Value for property '{0}' is missing. A value must be provided for this attribute since it has been deemed required by current operation.", attributeName);

          if (returnValue == null || returnValue.Length == 0)
          {
            throw new System.ArgumentException(valueMissingErrrorMessage, attributeName);
          }
        }

        // The prefix check ignores case, so "cn=x" passes. An optional value that is missing is
        // returned as "" without the prefix check.
        if (!valueRequired && returnValue.Length == 0)
        {
          return returnValue;
        }

        switch (part)
        {
          case PathPartEnum.CN:
            // Only the prefix is checked, so "CN=" with nothing after it passes.
            if (!returnValue.ToUpper().StartsWith("CN="))
            {
              throw new System.ArgumentException(string.Format("Provided CN part does not begin with 'CN=' and is therefor invalid. Attribute value 'CN' = '{0}'. Make sure to use pattern CN=name. Correct message and retry operation.", returnValue), PathPartEnum.CN.ToString());
            }
            break;
          case PathPartEnum.OU:
            if (!returnValue.ToUpper().StartsWith("OU="))
            {
              throw new System.ArgumentException(string.Format("Provided OU part does not begin with 'OU=' and is therefor invalid. Attribute value 'OU' = '{0}'. Make sure to use pattern OU=name. Correct message and retry operation.", returnValue), PathPartEnum.OU.ToString());
            }
            break;
          case PathPartEnum.DC:
            if (!returnValue.ToUpper().StartsWith("DC="))
            {
              throw new System.ArgumentException(string.Format("Provided DC part does not begin with 'DC=' and is therefor invalid. Attribute value 'DC' = '{0}'. Make sure to use pattern DC=name. Correct message and retry operation.", returnValue), PathPartEnum.DC.ToString());
            }
            break;
          default:
            // Any other PathPartEnum value is rejected rather than returned unchecked.
            throw new NotImplementedException(string.Format("Not implemented exception: Switch in static extension method Attribute (XElementHelper) for Enum '{0}' with value {1} is not implemented.", typeof(PathPartEnum).Name, Enum.GetName(typeof(PathPartEnum), part)));
        }

        return returnValue;
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("Failed to read value from attribute: '{0}'.", attributeName), ex);
      }
    }

    /// <summary>
    /// A missing element, a missing attribute and an attribute with empty text all give "".
    /// </summary>
    public static string AttributeValueNull(this XElement element, string attributeName)
    {
      if (element == null)
      {
        return "";
      }

      XAttribute attribute = element.Attribute(attributeName);
      if (attribute != null)
      {
        return attribute.Value;
      }
      else
      {
        return "";
      }
    }

    public static bool AttributeValueNull(this XElement element, string attributeName, bool defaultValueIfMissing)
    {
      if (element == null)
      {
        return defaultValueIfMissing;
      }

      XAttribute attribute = element.Attribute(attributeName);
      if (attribute != null)
      {
        // bool.Parse accepts "true" or "false" in any case and throws on anything else, including
        // "".
        return bool.Parse(attribute.Value);
      }
      else
      {
        return defaultValueIfMissing;
      }
    }

    public static TransactionScopeOption AttributeValueNull(this XElement element, string attributeName, TransactionScopeOption defaultValueIfMissing)
    {
      if (element == null)
      {
        return defaultValueIfMissing;
      }

      XAttribute attribute = element.Attribute(attributeName);
      if (attribute != null)
      {
        // Enum.Parse is case-sensitive here and also accepts numeric text such as "1".
        return (TransactionScopeOption)Enum.Parse(typeof(TransactionScopeOption), attribute.Value);
      }
      else
      {
        return defaultValueIfMissing;
      }
    }

    public static SearchScope AttributeValueNull(this XElement element, string attributeName, SearchScope defaultValueIfMissing)
    {
      if (element == null)
      {
        return defaultValueIfMissing;
      }

      XAttribute attribute = element.Attribute(attributeName);
      if (attribute != null)
      {
        // For example, both "Subtree" and "2" give SearchScope.Subtree, and an unknown name
        // throws.
        return (SearchScope)Enum.Parse(typeof(SearchScope), attribute.Value);
      }
      else
      {
        return defaultValueIfMissing;
      }
    }


    public static int AttributeValueNull(this XElement element, string attributeName, int defaultValueIfMissing)
    {
      if (element == null)
      {
        return defaultValueIfMissing;
      }

      XAttribute attribute = element.Attribute(attributeName);
      if (attribute != null)
      {
        // int.Parse throws on empty or non-numeric text, so an attribute that is present but blank
        // fails instead of using the default.
        return int.Parse(attribute.Value);
      }
      else
      {
        return defaultValueIfMissing;
      }
    }

    public static ActiveDirectoryPropertyTypeEnum AttributeValueNull(this XElement element, string attributeName, ActiveDirectoryPropertyTypeEnum defaultValueIfMissing)
    {
      if (element == null)
      {
        return defaultValueIfMissing;
      }

      XAttribute attribute = element.Attribute(attributeName);
      if (attribute != null)
      {
        // Follows the same parsing rules as the other enum overloads: case-sensitive names or
        // numeric text.
        return (ActiveDirectoryPropertyTypeEnum)Enum.Parse(typeof(ActiveDirectoryPropertyTypeEnum), attribute.Value);
      }
      else
      {
        return defaultValueIfMissing;
      }
    }

    /// <summary>
    /// Returns the named child element's text. A null element or a missing child gives "".
    /// </summary>
    public static string ElementValueNull(this XElement element, string elementName)
    {
      if (element == null)
      {
        return "";
      }

      XElement child = element.Element(elementName);
      if (child != null)
      {
        return child.Value;
      }
      else
      {
        return "";
      }
    }
  }
}
