using VALRITO.Models.Generic.Base.Data;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.Converters
{
  public enum ProtectedStringConverterSettings
  {
    Default = 0,

    Encrypt = 1,

    /// <summary>
    /// Value 3 contains Encrypt's bit, so a bit test for Encrypt also matches this.
    /// </summary>
    EncryptIncludeUsername = 1 | 2,

    IgnoreEncrypt = 4,

    AsString = 8,

    Replace = 16,

    /// <summary>
    /// Writes the DPAPI {"Protected"} object, as Encrypt does.
    /// </summary>
    ProtectOn = 32
  }
}
