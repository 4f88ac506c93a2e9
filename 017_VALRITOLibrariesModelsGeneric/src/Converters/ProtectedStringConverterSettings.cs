using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VALRITO.Libraries.Models.Generic.Converters
{
	/// <summary>
	/// Values 3 and 4 are not single bits, so combining these with '|' gives ambiguous results.
	/// </summary>
	public enum ProtectedStringConverterSettings
	{
		Default = 0,
		Encrypt = 1,
		EncryptIncludeUsername = 3,
		IgnoreEncrypt = 4,
		AsString = 8,
		Replace = 16 //Removes IgnoreEncryption property and replcaes ProtectedValues with string name=value;name=value;...
	}
}
