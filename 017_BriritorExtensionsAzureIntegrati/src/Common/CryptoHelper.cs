using System;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using System.Net;

namespace Briritor.Extensions.AzureIntegration.Common
{
    /// <summary>
    /// <para>A helper class dealing with hashing and encoding of data.</para>
    /// </summary>
    /// 
    public static class CryptoHelper
    {
        /// <summary>
        /// Encode hex bytes.
        /// </summary>
        /// <param name="data">The data bytes.</param>
        /// <param name="lowercase">True if should hex lowercase, otherwise false.</param>
        /// <returns>The hex string.</returns>
        /// 
		public static string ByteToHex(byte[] data, bool lowercase)
		{
            // For example, the bytes {0x0A, 0xFF} give "0aff" when lowercase is set and "0AFF"
            // otherwise. A null array throws.
            var stringBuilder = new StringBuilder();

			for (int i = 0; i < data.Length; i++)
            {
				// Each byte always yields exactly two digits, so the output is twice the input
				// length. The invariant culture keeps the digits independent of locale.
				stringBuilder.Append(data[i].ToString(lowercase ? "x2" : "X2", CultureInfo.InvariantCulture));	
			}

			return stringBuilder.ToString();			
		}

        private static string HMAC_SHA256 = "HmacSHA256";

        /// <summary>
        /// Computes SHA-256 hash with a key.
        /// </summary> 
        /// <param name="data">The data.</param>
        /// <param name="key">The key bytes.</param>
        /// <returns>The SHA-256 hash bytes.</returns>
        /// 
        public static byte[] ComputeSHA256HashWithKey(string data, byte[] key)	
        {
            // This computes an HMAC keyed with key over the UTF-8 bytes of data. The key is set
            // before hashing.
            using (var h = KeyedHashAlgorithm.Create(HMAC_SHA256))
			{
                h.Key = key;
                return h.ComputeHash(Encoding.UTF8.GetBytes(data));
			}
        }

        /// <summary>
        /// Computes SHA-256 hash.
        /// </summary>
        /// <param name="data">The data bytes.</param>
        /// <returns>The SHA-256 hash bytes.</returns>
        /// 
        public static byte[] ComputeSHA256Hash(byte[] data)
		{
			// The hash is taken over the bytes as given. The result is 32 bytes.
			using (var hash = HashAlgorithm.Create("SHA-256"))
			{
				return hash.ComputeHash(data);
			}
		}

        /// <summary>
        /// Computes SHA-256 hash.
        /// </summary>
        /// <param name="data">The data string.</param>
        /// <returns>The SHA-256 hash bytes.</returns>
        /// 
        public static byte[] ComputeSHA256Hash(string data)
		{
			using (SHA256 hash = SHA256.Create())
			{
				// The string is hashed as UTF-8, so the same text gives the same 32 bytes on every
				// machine.
				return hash.ComputeHash(UTF8Encoding.UTF8.GetBytes(data));
			}
		}
		
		/// <summary>
        /// Uri encode.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="encodeSlash">True to encoding slash.</param>
        /// <returns>The encoded string.</returns>
        /// 
		public static string UriEncode(string input, bool encodeSlash)
		{
			// Letters, digits and "_-~." are copied unchanged. A "/" is copied or written as "%2F"
			// depending on encodeSlash. Every other character goes through WebUtility.UrlEncode,
			// which turns a space into "+". For example, "a b/c" with encodeSlash false gives
			// "a+b/c".
			var result = new StringBuilder();

			for (var i = 0; i < input.Length; i++)
			{
				var ch = input[i];

				if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || ch == '_' || ch == '-' || ch == '~' || ch == '.')
				{
					result.Append(ch);
				}
				else if (ch == '/')
				{
					result.Append(encodeSlash ? "%2F" : ch.ToString());
				}
				else if (char.IsHighSurrogate(ch) && i + 1 < input.Length && char.IsLowSurrogate(input[i + 1]))
				{
					result.Append(WebUtility.UrlEncode(input.Substring(i, 2)));
					i++;
				}
				else
				{
					// Each char is encoded on its own, so the output depends on how
					// WebUtility.UrlEncode handles that single char.
					result.Append(WebUtility.UrlEncode(ch.ToString()));
				}
			}

			return result.ToString();
		}

        /// <summary>
        /// Get parameters as string.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>The parameters string.</returns>
        /// 
		public static string GetParametersAsString(IDictionary<string, string> parameters)
		{
			var keys = new string[parameters.Keys.Count];
			parameters.Keys.CopyTo(keys, 0);
			// Keys are sorted so that the output does not depend on the dictionary's order.
			// Array.Sort on strings uses the current culture's comparison.
			Array.Sort(keys);

			var res = new StringBuilder(512);

			foreach (var key in keys)
			{
				var value = parameters[key];

				// A key whose value is null is left out completely. Keys are appended as they are,
				// without encoding.
				if (value != null)
				{
					res.Append(key);
					res.Append('=');
                    res.Append(UriEncode(value, false));
					res.Append('&');
				}
			}

			var s = res.ToString();

			// This covers the case where the dictionary is empty or every value is null.
			if (s.Length == 0)
			{
				return string.Empty;
			}

			// This drops the trailing "&". For example, {b:"2", a:"x y"} gives "a=x+y&b=2".
			return s.Remove(s.Length - 1);
		}
    }
}
