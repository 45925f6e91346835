/*
 * Builds a signed RS256 JWT from a claims template and a private key loaded from a certificate
 * file. GetToken base64url-encodes the header and the claims, joins them with a dot and signs that
 * exact string. The signature is encoded the same way and appended as the third part. The
 * certificate file is opened again on every call, so its path and password must stay valid for the
 * provider's lifetime.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.Auth
{
    public class TokenProvider
    {

        private readonly string _accountId;
        private readonly string _certFilePath;
        private readonly string _certSecret;

        public TokenProvider(string accountId, string certFilePath, string certSecret)
        {
            _accountId = accountId;
            _certFilePath = certFilePath;
            _certSecret = certSecret;
        }

        public string GetToken()
        {
            string header = GetJWTHeader();
            string claims = GetJWTClaims();

            string encHeader = Base64UrlEncode(header);
            string encClaims = Base64UrlEncode(claims);

            // The signature must be computed over exactly this "header.claims" string, or it will
            // not match the token returned below.
            string unsigned = encHeader + "." + encClaims;

            byte[] signatureBytes = GetSignture(unsigned);
            
            string signature = Base64UrlEncode(signatureBytes);

            return encHeader + "." + encClaims + "." + signature;
        }

        private string GetJWTHeader()
        {
            return "{\"alg\":\"RS256\",\"typ\":\"JWT\"}";
        }

        private string GetJWTClaims()
        {
            // Replace below swaps "{account_id}" for the account id, 99999 for the current Unix
            // time and 12345 for that time plus one hour. So a token built at 1000 seconds carries
            // iat 1000 and exp 4600.
            string format = $"{{{Environment.NewLine}\"iss\": \"{{account_id}}\"," +
                            $"{Environment.NewLine}\"scope\": \"https://www.googleapis.com/auth/dialogflow\"," +
                            $"{Environment.NewLine}\"aud\": \"https://www.googleapis.com/oauth2/v4/token\"," +
                            $"{Environment.NewLine}\"iat\": 99999," +
                            $"{Environment.NewLine}\"exp\": 12345{Environment.NewLine}}}";

            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            long expiry = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();

            return format.Replace("{account_id}", _accountId)
                .Replace("99999", now.ToString())
                .Replace("12345", expiry.ToString());
        }

        private string Base64UrlEncode(string input)
        {
            return Base64UrlEncode(Encoding.ASCII.GetBytes(input));
        }

        /// <summary>
        /// Standard Base64 is made URL-safe by dropping "=" padding and mapping '+' to '-' and '/'
        /// to '_'. For example, the bytes FB FF encode to "+/8=" and end up as "-_8".
        /// </summary>
        private string Base64UrlEncode(byte[] input)
        {
            char[] padding = { '=' };

            return Convert.ToBase64String(input)
                .TrimEnd(padding)
                .Replace('+', '-')
                .Replace('/', '_');
        }

        private byte[] GetSignture(string input)
        {
            return SignWithRSACert(input);
        }
        
        private byte[] SignWithRSACert(string data)
        {

            // Exportable is needed for ExportParameters(true) below to return the private key.
            // That key is then copied into a new provider, which signs the UTF-8 bytes with
            // SHA-256.
            using (X509Certificate2 cert = new X509Certificate2(_certFilePath, _certSecret,
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable))
            {
                RSACryptoServiceProvider key = (RSACryptoServiceProvider)cert.PrivateKey;

                using (RSACryptoServiceProvider sha256Key = new RSACryptoServiceProvider())
                {
                    sha256Key.ImportParameters(key.ExportParameters(true));

                    return sha256Key.SignData(Encoding.UTF8.GetBytes(data), "SHA256");
                }
            }
        }
    }
}
