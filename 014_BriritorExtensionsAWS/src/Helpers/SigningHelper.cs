/*
 * Supplies the hashing and encoding steps of AWS Signature Version 4: hex output, SHA-256 and
 * HMAC-SHA256 digests, derivation of the signing key, and the URI encoding and sorted query string
 * used in a canonical request. The methods keep no state. The key from GetRequestSignatureKey is
 * used for HMAC, and SigV4 writes digests in lowercase hex, which ByteToHex produces when
 * lowercase is true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Briritor.Extensions.AWS.Helpers
{
    public static class SigningHelper
    {
        static string HMAC_SHA256 = "HmacSHA256";

        /// <summary>
        /// Each byte becomes two hex digits with a leading zero where needed, so {0x0A, 0xFF} gives
        /// "0aff" in lowercase or "0AFF" in uppercase. An empty array gives "".
        /// </summary>
        internal static string ByteToHex(byte[] data, bool lowercase)
        {
            StringBuilder sb = new StringBuilder();
            for (int byteIndex = 0; byteIndex < data.Length; byteIndex++)
            {
                sb.Append(data[byteIndex].ToString(lowercase ? "x2" : "X2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The HMAC output is always 32 bytes, which lets each step of the key chain use the
        /// previous result as the next key.
        /// </summary>
        internal static byte[] ComputeSHA256HashWithKey(string data, byte[] key)
        {
            using (KeyedHashAlgorithm kha = KeyedHashAlgorithm.Create(HMAC_SHA256))
            {
                kha.Key = key;
                return kha.ComputeHash(Encoding.UTF8.GetBytes(data));
            }
        }

        internal static byte[] ComputeSHA256Hash(byte[] data)
        {
            using (HashAlgorithm ha = HashAlgorithm.Create("SHA-256"))
            {
                return ha.ComputeHash(data);
            }
        }

        internal static byte[] ComputeSHA256Hash(string data)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                var dataAsBytes = Encoding.UTF8.GetBytes(data);
                return sha256.ComputeHash(dataAsBytes);
            }
        }

        /// <summary>
        /// Chains HMACs: "AWS4" plus the secret keys the date stamp, that result keys the region,
        /// then the service, then the literal "aws4_request". The date stamp must be the same
        /// yyyyMMdd day used in the credential scope, or the signatures will not match.
        /// </summary>
        internal static byte[] GetRequestSignatureKey(string key,
                                                      string dateStamp,
                                                      string regionName,
                                                      string serviceName)
        {
            var awsv4_secret = Encoding.UTF8.GetBytes(("AWS4" + key).ToCharArray());
            var k_date = ComputeSHA256HashWithKey(dateStamp, awsv4_secret);
            var k_region = ComputeSHA256HashWithKey(regionName, k_date);
            var k_service = ComputeSHA256HashWithKey(serviceName, k_region);
            return ComputeSHA256HashWithKey("aws4_request", k_service);
        }

        /// <summary>
        /// Unreserved characters pass through unchanged. A slash stays literal only when
        /// encodeSlash is false, which keeps path separators intact. For example, a space becomes
        /// "%20" here rather than the "+" that WebUtility.UrlEncode produces.
        /// </summary>
        internal static string UriEncode(string input, bool encodeSlash)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < input.Length; i++)
            {
                char ch = input[i];
                if ((ch >= 'A' && ch <= 'Z') ||
                    (ch >= 'a' && ch <= 'z') ||
                    (ch >= '0' && ch <= '9') ||
                    ch == '_' ||
                    ch == '-' ||
                    ch == '~' ||
                    ch == '.')
                {
                    result.Append(ch);
                }
                else if (ch == '/')
                {
                    result.Append(encodeSlash ? "%2F" : ch.ToString());
                }
                else
                {
                    // For example, '=' becomes "%3D", with the uppercase hex that
                    // WebUtility.UrlEncode writes.
                    result.Append(WebUtility.UrlEncode(ch.ToString()).Replace("+", "%20"));
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Keys are sorted ordinally by Array.Sort and null values are skipped, e.g. {b:"2", a:"x
        /// y"} gives "a=x%20y&amp;b=2". An empty or all-null dictionary gives "".
        /// </summary>
        internal static string GetParametersAsString(IDictionary<string, string> parameters)
        {
            String[] keys = new String[parameters.Keys.Count];
            parameters.Keys.CopyTo(keys, 0);
            // An ordinal sort orders by UTF-16 code unit, so uppercase keys come first: "Version"
            // sorts before "marker".
            Array.Sort(keys, StringComparer.Ordinal);

            StringBuilder data = new StringBuilder(512);
            foreach (var key in keys)
            {
                var value = parameters[key];
                if (value != null)
                {
                    data.Append(key);
                    data.Append('=');
                    data.Append(UriEncode(value, false));
                    data.Append('&');
                }
            }

            string result = data.ToString();
            // Drops the '&' left after the last pair. The length check keeps Remove(-1) from
            // throwing when nothing was appended.
            return result.Length == 0 ? string.Empty : result.Remove(result.Length - 1);
        }
    }
}
