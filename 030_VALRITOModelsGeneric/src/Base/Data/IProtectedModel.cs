using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Models.Generic.Base.Data
{
  /// <summary>
  /// POCO specification for exporting/importing data that might contain protected data (should be encrypted),
  /// like passwords.
  /// </summary>
  public interface IProtectedModel
  {
    /// <summary>
    /// Contains the key, value to decrypt the protected data values.
    /// Decrypting will occur in VALRITO.Models.Generic.Converters.GenericConverter(_settings) method.
    /// It takes the Key (like SQLConnection) and extracts the value (string, could be a dictionary or List
    /// of strings).
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = int.MaxValue)]
    Dictionary<string, string> ProtectedValues { get; set; }
  }
}
