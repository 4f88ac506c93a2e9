using System;
using VALRITO.Libraries.Models.Generic.Base.Abstract;

namespace VALRITO.Libraries.Models.Generic.Artifacts
{
	/// <summary>
	/// Class ApiKey.
	/// </summary>
	[Serializable]
	public sealed class ApiKey : BaseString
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ApiKey"/> class.
		/// </summary>
		public ApiKey()
		{
			// A null value makes ToString and the string conversion return null.
			_value = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ApiKey"/> class.
		/// </summary>
		/// <param name="apiKey">The API key.</param>
		public ApiKey(string apiKey)
		{
			_value = apiKey;
		}

		/// <summary>
		/// Performs an implicit conversion from <see cref="System.String" /> to <see cref="ApiKey" />.
		/// </summary>
		/// <param name="apiKey">The API key.</param>
		/// <returns>The result of the conversion.</returns>
		public static implicit operator ApiKey(string apiKey)
		{
			// Null maps to a null ApiKey rather than a wrapper holding null.
			return apiKey == null ? null : new ApiKey(apiKey);
		}

		/// <summary>
		/// Performs an implicit conversion from <see cref="ApiKey"/> to <see cref="System.String"/>.
		/// </summary>
		/// <param name="apiKey">The API key.</param>
		/// <returns>The result of the conversion.</returns>
		public static implicit operator string(ApiKey apiKey)
		{
			// A null ApiKey converts to a null string instead of throwing.
			return apiKey?._value;
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String" /> that represents this instance.</returns>
		public override string ToString()
		{
			return _value;
		}

		/// <summary>
		/// Genrerate new Api Key
		/// </summary>
		public void GenerateNew()
		{
			// Replaces the value with a new random GUID string.
			_value = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Gets the service bus relay authentication value.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>System.String.</returns>
		public string GetServiceBusRelayAuthenticationValue(string key)
		{
			// A null, empty or whitespace value gives string.Empty rather than throwing.
			if (!string.IsNullOrWhiteSpace(_value))
			{
				string[] tmpSplit1 = _value.Split(new char[] { ';' });
				foreach (string s in tmpSplit1)
				{
					// Key match ignores case, and only the first '=' splits, so values may contain
					// '='. For "Key=a=b;Name=x", key "key" gives "a=b". A null key throws.
					if (s.ToLower().StartsWith(key.ToLower() + "="))
						return s.Split(new char[] { '=' }, 2)[1];
				}
			}

			return string.Empty;
		}
	}
}
