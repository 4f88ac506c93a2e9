// Stand-in for the WCFExtras package (not served): only the XmlComments attribute that the Log API
// contracts carry. The real one copies XML doc comments into the WSDL; this one only marks them.
using System;

namespace WCFExtras.Wsdl.Documentation
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class XmlCommentsAttribute : Attribute
    {
    }
}
