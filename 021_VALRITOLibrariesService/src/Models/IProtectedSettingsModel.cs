/*
 * Holds protected setting values in a string-keyed dictionary, initially null.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Service.Models
{
    public class IProtectedSettingsModel
    {
        public Dictionary<string, string> ProtectedValues { get; set; }
    }
}
