/*
 * Translates text through Amazon Translate by sending a TranslateText request signed with AWS
 * Signature Version 4, using the configured access key, secret key and region. Translate is the
 * entry point. It returns an empty string when the service is not usable or the text is empty, and
 * otherwise calls CallAWSTranslate. CallAWSTranslate runs TranslateTextWithoutSDK and turns web
 * and other failures into logged AlfaCoreException messages. TranslateTextWithoutSDK builds the
 * JSON body, canonical request, string to sign and derived signing key, then sends the request
 * through AlfaTranslationServicesHttpClient, and Translate reads TranslatedText from the returned
 * JSON.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using AlfaCore.Rest.v2;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Holds one service configuration, read on each call, and keeps no other state between
    /// translations.
    /// </summary>
    public class AWSTranslator
    {
        private AlfaTranslationServiceInfo service;

        /// <summary>
        /// Translation is attempted only when a configuration exists, is active, is defined and is
        /// of the AWS type; in any other case Translate returns an empty string instead of
        /// throwing.
        /// </summary>
        private bool KeysFound
        {
            get { return service != null && service.IsActive && service.ServiceDefined && service.Type == AutoTranslator.AWS; }
        }


        public AWSTranslator(AlfaTranslationServiceInfo service)
        {
            this.service = service;
        }

        public string Translate(string text, int fromCulture, int toCulture, AlfaHttpProxy proxy = null, string textType = "plain")
        {
            string output = "";

            // Quit if AWS keys not found
            if (!KeysFound)
                return output;

            // Translate text
            if (!string.IsNullOrEmpty(text))
            {
                // Records whether CallAWSTranslate returned, so the catch below can tell a request
                // failure from a failure while reading the response.
                bool requestSuccess = false;
                try
                {
                    // CallAWSTranslate
                    string jsonResult = CallAWSTranslate(text, fromCulture, toCulture, proxy);
                    requestSuccess = true;
                    JObject result = JObject.Parse(jsonResult);
                    output = "";

                    // The test runs on the whole serialized JSON text, so the key name appearing
                    // anywhere in the response passes it.
                    if (result.ToString().Contains("TranslatedText"))
                    {
                        dynamic dynamicResult = result;
                        output = dynamicResult.TranslatedText.Value;
                    }
                    else
                    {
                        requestSuccess = true;
                        // A response without the field is raised carrying its JSON text; the catch
                        // below finds no XML in it and passes it on with an empty detail string.
                        throw new AlfaCoreException(result.ToString());
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from CallAWSTranslate already carry a message built there, so
                    // they leave unchanged.
                    if (!requestSuccess)
                        throw;

                    string welcome = "";
                    // If the message is not XML, LoadXml throws, the empty catch swallows it and
                    // the detail stays empty.
                    try
                    {
                        // The exception result is xml
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(e.Message);

                        // Collect the text of each Message node
                        foreach (XmlNode node in xmldoc.GetElementsByTagName("Message"))
                        {
                            // Each Message element adds its text and a newline, so two elements
                            // give "first\nsecond\n".
                            welcome += node.InnerText + "\n";
                        }
                    }
                    catch (Exception)
                    {
                    }

                    throw new AlfaCoreException(AutoTranslatorUtils.GetExceptionMessage(e, welcome));
                }
            }
            return output;
        }

        // CallAWSTranslate
        public string CallAWSTranslate(string text, int fromCulture, int toCulture, AlfaHttpProxy proxy = null)
        {
            string jsonResult = "";

            // Web failures get a detail string taken from the service's error response before
            // being logged and rethrown.
            try
            {
                jsonResult = TranslateTextWithoutSDK(text, fromCulture, toCulture, proxy);
            }
            catch (WebException e)
            {
                string webMessage = "";
                string error = "";

                if (e.Response != null)
                {
                    foreach (var key in e.Response.Headers)
                    {
                        webMessage += "\n" + string.Format("{0}: {1}", key, e.Response.Headers[(string)key]);
                    }

                    using (var stream = e.Response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (var streamReader = new StreamReader(stream))
                            {
                                // The raw body is stored first, so if it is not JSON with message
                                // and __type the exception still carries the raw text.
                                error += streamReader.ReadToEnd();
                                webMessage += "\n" + error;
                                try
                                {
                                    dynamic objResponse = JsonConvert.DeserializeObject(error);
                                    error = objResponse.message;
                                    // An error body with __type T and message M ends as "T: M".
                                    error = objResponse.__type + ": " + error;
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a response, for example when no connection could be made, the
                    // exception message itself is tried as a JSON error body; if it is not JSON,
                    // error stays empty.
                    try
                    {
                        dynamic objResponse = JsonConvert.DeserializeObject(e.Message);
                        error = objResponse.message;
                        error = objResponse.__type + ": " + error;
                    }
                    catch (Exception)
                    {
                    }
                }

                // The detail is combined with the exception by AutoTranslatorUtils, and that same
                // text is both logged with the original exception and thrown.
                string exceptionMessage = AutoTranslatorUtils.GetExceptionMessage(e, error);
                LogHelper.WriteDebug(LogSubjects.Exception, exceptionMessage, e);
                throw new AlfaCoreException(exceptionMessage);
            }
            catch (Exception e)
            {
                // Any other failure, including an unknown culture id or a missing glossary entry
                // type, is logged and rethrown as TordaFenException without a detail string.
                string exceptionMessage = AutoTranslatorUtils.GetExceptionMessage(e);
                LogHelper.WriteDebug(LogSubjects.Exception, exceptionMessage);
                throw new AlfaCoreException(exceptionMessage);
            }
            return jsonResult;
        }

        private string TranslateTextWithoutSDK(string text, int fromCulture, int toCulture, AlfaHttpProxy aProxy = null)
        {
            // The culture ids are Windows LCIDs, so 1033 and 1031 give the language codes "en" and
            // "de".
            var culture = System.Globalization.CultureInfo.GetCultureInfo(fromCulture);
            string fromLanguage = culture.TwoLetterISOLanguageName;

            culture = System.Globalization.CultureInfo.GetCultureInfo(toCulture);
            string toLanguage = culture.TwoLetterISOLanguageName;

            // The time is read once so the date stamp, the x-amz-date header and the credential
            // scope agree; separate reads could fall on different days around midnight UTC and the
            // signature would be rejected.
            var now = DateTime.UtcNow;

            string region = this.service.Region;
            string service = "translate." + region + ".amazonaws.com";


            var uri = new Uri("https://" + service);
            // The default https port is appended, so region eu-west-1 gives
            // "translate.eu-west-1.amazonaws.com:443"; this value is both signed as the host
            // header and used in the request URL.
            service = $"{uri.Host}:{uri.Port}";

            // Glossary keys pair the two culture ids, e.g. "1033_1031"; when that yields nothing,
            // the source-only key "1033_*" applies to any target.
            string terminologyNames = (string)this.service.Glossaries[fromCulture.ToString() + "_" + toCulture.ToString()]; ;
            if (string.IsNullOrEmpty(terminologyNames))
                terminologyNames = (string)this.service.Glossaries[fromCulture.ToString() + "_*"]; ;

            string requestParameters = "";
            // Without a terminology name the body omits TerminologyNames altogether; with one, it
            // is sent as a one-element array.
            if (string.IsNullOrEmpty(terminologyNames))
            {
                requestParameters = JsonConvert.SerializeObject(new
                                                                    {
                                                                        SourceLanguageCode = fromLanguage,
                                                                        TargetLanguageCode = toLanguage,
                                                                        Text = text
                                                                    });
            }
            else
            {
                string[] TerminologyNames = { terminologyNames };
                requestParameters = JsonConvert.SerializeObject(new
                                                                    {
                                                                        SourceLanguageCode = fromLanguage,
                                                                        TargetLanguageCode = toLanguage,
                                                                        Text = text,
                                                                        TerminologyNames = TerminologyNames
                                                                    });
            }

            // The hash covers exactly this serialized string, so the same string must be the body
            // that is sent or the signature will not match.
            var payloadHash = HexEncode(Hash(ToBytes(requestParameters)));

            var dateStamp = now.ToString("yyyyMMdd");
            // The timestamp is the date, a literal T, hours, minutes and seconds, then Z, all in
            // UTC as the signature scheme requires.
            var xAmzDate = now.ToString("yyyyMMddTHHmmss") + "Z";

            var credentialScope = string.Format("{0}/{1}/{2}/aws4_request", dateStamp, region, "translate");

            // Task 1
            var payloadBytes = ToBytes(requestParameters);

            // Task 2

            // Http headers to process
            var processedHeaders = new SortedDictionary<string, string>()
            {
                {"content-length", payloadBytes.Length.ToString()},
                {"content-type" , "application/x-amz-json-1.1"},
                {"host" , service},
                {"x-amz-date" , xAmzDate},
                {"x-amz-target" , "AWSShineFrontendService_20170701.TranslateText"}
            };

            // The sorted dictionary yields the headers in name order, content-length,
            // content-type, host, x-amz-date, x-amz-target, as the canonical form requires; each
            // line is name:value and the block ends with a newline.
            var canonicalHeaders = string.Join("\n", processedHeaders
                                              .Select(x => x.Key.ToLowerInvariant() + ":" + x.Value.Trim())) + "\n";

            var signedHeaders = string.Join(";", processedHeaders.Select(x => x.Key.ToLowerInvariant()));

            // The canonical request is the method, path "/", an empty query string, the header
            // block followed by a blank separator line, the signed header list and the body hash,
            // each on its own line.
            var canonicalRequestHash = HexEncode(
                Hash(
                    ToBytes(
                        "POST" + "\n" +
                        "/" + "\n" +
                        "" + "\n" +
                        canonicalHeaders + "\n" +
                        signedHeaders + "\n" +
                        payloadHash
                    )
                )
            );

            var stringToSign = string.Format("{0}\n{1}\n{2}\n{3}",
                        "AWS4-HMAC-SHA256",
                        xAmzDate,
                        credentialScope,
                        canonicalRequestHash);

            // The key is derived by chaining HMACs over date, region and service, so it is valid
            // only for this day's credential scope.
            var signingKey = GetSignatureKey(this.service.SecretKey, dateStamp, region, "translate");

            var signature = HexEncode(HmacSha256(stringToSign, signingKey));

            // The algorithm name is not part of this string; it is supplied as the key of
            // AuthorizationKeyValuePair below.
            var authorizationHeader = string.Format("Credential={0}/{1}/{2}/{3}/aws4_request, SignedHeaders={4}, Signature={5}",
                                                    this.service.AccessKey, dateStamp, region, "translate" ,  signedHeaders, signature);

            var uriTranslatorRequest = "https://" + service + "/";
            if(!string.IsNullOrEmpty(""))
                uriTranslatorRequest += "?";

            var restParams = new RestClientMethodInfo();
            restParams.ContentType = "application/x-amz-json-1.1";
            restParams.MethodType = RestMethodTypes.POST;
            restParams.Url = uriTranslatorRequest;
            restParams.Service = service;
            restParams.AcceptEncoding = "";
            restParams.Accept = "application/json";
            restParams.AuthorizationKeyValuePair = new KeyValuePair<string, string>("AWS4-HMAC-SHA256", authorizationHeader);

            var headers = new Dictionary<string, string>();
            // These header names differ in case from the signed ones, which works because the
            // canonical form lowercases names; their values must equal the signed values.
            headers.Add("X-Amz-date", xAmzDate);
            headers.Add("X-Amz-Target", "AWSShineFrontendService_20170701.TranslateText");

            var result = AlfaTranslationServicesHttpClient.MakeRequest(aProxy, restParams, requestParameters,
                                                    this.service.Timeout,
                                                    "", true, headers);
            return result;
        }

        static byte[] GetSignatureKey(string key, string dateStamp, string regionName, string serviceName)
        {
            // The secret gets the "AWS4" prefix, and each step's output keys the next HMAC: date,
            // then region, then service, then the fixed "aws4_request".
            var kDate = HmacSha256(dateStamp, ToBytes("AWS4" + key));
            var kRegion = HmacSha256(regionName, kDate);
            var kService = HmacSha256(serviceName, kRegion);
            return HmacSha256("aws4_request", kService);
        }

        static byte[] ToBytes(string str)
        {
            return Encoding.UTF8.GetBytes(str.ToCharArray());
        }

        static string HexEncode(byte[] bytes)
        {
            // BitConverter gives "0A-FF" for bytes 0x0A, 0xFF; removing dashes and lowercasing
            // yields "0aff", the hex form the signature uses.
            return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        }

        static byte[] Hash(byte[] bytes)
        {
            return SHA256.Create().ComputeHash(bytes);
        }

        /// <summary>
        /// The data comes first and the key second, so each step in GetSignatureKey passes the
        /// previous result as the key.
        /// </summary>
        static byte[] HmacSha256(string data, byte[] key)
        {
            return new HMACSHA256(key).ComputeHash(ToBytes(data));
        }

    }
}
