/*
 * Produces four random strings of letters and digits, two field identifiers and two keys, and
 * joins them with semicolons in ToString. Each value starts from fresh AlfaGuid strings run
 * through GetEncrString, which Base64-encodes the text and swaps each non-alphanumeric character
 * for a random digit. The static DecryptString extracts text from a string by taking one character
 * at each fixed 11-character interval.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using QuanoLix;

namespace PrideRen
{
	public class EncryptedLoginData
	{
		public const string SessionKey = "lgnencrdt"; // Used for serialization/retrieval.

		private string userAttr = "";
		private string pwdAttr = "";
		private string uKey = "";
		private string pKey = "";

		public EncryptedLoginData()
		{
			userAttr = GetFieldId();
			pwdAttr = GetFieldId();
			// Keys are not cut to length, unlike the field ids, which are one letter followed by
			// 30 characters.
			pKey = GetEncrString(AlfaGuid.New() + AlfaGuid.New());
			uKey = GetEncrString(AlfaGuid.New() + AlfaGuid.New());
		}

		/// <summary>
		/// Values are joined in the order userAttr, pwdAttr, uKey, pKey; generated values hold only
		/// letters and digits, so ';' separates them unless a setter stored a value containing ';'.
		/// </summary>
		public override string ToString()
		{
			return string.Join(';',
					new String[] { userAttr, pwdAttr, uKey, pKey });
		}

		public string UserAttr
		{
			get
			{
				return userAttr;
			}
			set
			{
				userAttr = value;
			}
		}

		public string PwdAttr
		{
			get
			{
				return pwdAttr;
			}
			set
			{
				pwdAttr = value;
			}
		}

		public string UKey
		{
			get
			{
				return uKey;
			}
			set
			{
				uKey = value;
			}
		}

		public string PKey
		{
			get
			{
				return pKey;
			}
			set
			{
				pKey = value;
			}
		}

		/// <summary>
		/// Keeps the characters at indices 10, 21, 32 and so on: a 22-character input yields those
		/// at 10 and 21, an input shorter than 11 characters or empty gives "", and null returns
		/// null.
		/// </summary>
		public static string DecryptString(string aStr)
		{
			if (aStr == null)
			{
				return null;
			}

			string result = "";

			if (!string.IsNullOrEmpty(aStr) || aStr.Length >= 11)
			{
				for (int i = 10; i < aStr.Length; i += 11)
				{
					result += aStr[i];
				}
			}

			return result;
		}

		/// <summary>
		/// Prefixes the first letter found in a fresh GUID, or 'p' if it has none, to the first 30
		/// characters of its encoded form, so every id starts with a letter; Substring throws if
		/// the encoded form is under 30 characters.
		/// </summary>
		private String GetFieldId()
		{
			string tmpGuid = AlfaGuid.New();
			char firstLetter = 'p';

			for (int i = 0; i < tmpGuid.Length; i++)
			{
				Char c = tmpGuid[i];
				if (Char.IsLetter(c))
				{
					firstLetter = c;
					break;
				}
			}

			return firstLetter + GetEncrString(tmpGuid).Substring(0, 30);
		}

		/// <summary>
		/// Example: "ab" encodes to "YWI=", and the '=' becomes a random digit, giving something
		/// like "YWI7"; '+' and '/' are replaced the same way, so the length matches the Base64
		/// length.
		/// </summary>
		private string GetEncrString(string fromString)
		{
			string base64Str = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(fromString));

			string result = "";

			for (int i = 0; i < base64Str.Length; i++)
			{
				char c = base64Str[i];
				if (!Char.IsLetterOrDigit(c))
				{
					c = RandomNumberGenerator.GetInt32(10).ToString(CultureInfo.InvariantCulture)[0];
				}

				result += c;
			}

			return result;
		}
	}
}
