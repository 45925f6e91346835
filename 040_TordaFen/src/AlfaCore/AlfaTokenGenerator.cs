using System;
using System.Security.Cryptography;
using System.Text;

namespace AlfaCore
{
	/// <summary>
	/// Generates the secret keys (API hashes) of users for the REST API. The key is a keyed hash of
	/// the user's data under a fresh random key, so generating again gives a new key, and the key
	/// cannot be worked out from the user's data.
	/// </summary>
	public static class AlfaTokenGenerator
	{
		public static string GetSecretKey(string aData)
		{
			byte[] key = new byte[32];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(key);
			}
			using (HMACSHA256 hmac = new HMACSHA256(key))
			{
				byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(aData ?? ""));
				StringBuilder sb = new StringBuilder(hash.Length * 2);
				foreach (byte b in hash)
				{
					sb.Append(b.ToString("x2"));
				}
				return sb.ToString();
			}
		}
	}
}
