/*
 * Encodes and decodes query strings that carry a marker parameter named by AlfaQueryParam, with
 * the mode chosen by the EncryptBriritorUrlParameters runtime option. When the option is on,
 * EncryptUrlDataString Base64-encodes the whole UTF-8 query into that one parameter, and
 * DecryptUrlDataString or DecryptAndParseQueryString decode it and merge in any other parameters
 * present. When it is off, the marker is only appended as "=true" and decoding strips it again.
 * The static helpers build query strings from name/value collections and test URLs for
 * parseability or a javascript scheme.
 */
using QuanoLix;
using MibeNor.Model.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AlfaCore
{
    public class AlfaUrlManager
    {
        public const string AlfaQueryParam = "alfa_param";        

        private BriritorRuntimeOptions _rtOptions;

        public AlfaUrlManager(IOptions<BriritorRuntimeOptions> opt)
        {
            _rtOptions = opt.Value;
        }
        public string EncryptUrlDataString(string aStr)
        {            
            if (_rtOptions.EncryptBriritorUrlParameters)
            {
                // Example: "a=1&b=2" becomes Base64 of its UTF-8 bytes, then
                // "?alfa_param=<base64>" with URI escaping, so '+', '/' and '=' in the Base64 text
                // are percent-encoded.
                aStr = Convert.ToBase64String(Encoding.UTF8.GetBytes(aStr));
                aStr = QueryString.Create(AlfaQueryParam, aStr).ToUriComponent();
            }
            else
            {
                // QueryString requires the text to start with '?', so the input is expected in
                // that form; e.g. "?a=1" becomes "?a=1&alfa_param=true".
                aStr += "&" + AlfaQueryParam + "=true";
                aStr = new QueryString(aStr).ToUriComponent();
            }
            return aStr;
        }

        public string DecryptUrlDataString(string aStr)
        {
            var retVal = string.Empty;
            try
            {         
                var decryptedQueryString = QueryString.Empty;
                // ParseQuery accepts a leading '?' and undoes percent escapes, so the marker value
                // arrives here as plain Base64 text.
                var queryValues = QueryHelpers.ParseQuery(aStr);
                if (_rtOptions.EncryptBriritorUrlParameters)
                {
                    if (queryValues.TryGetValue(AlfaQueryParam, out var encodedData) && encodedData.Count > 0)
                    {
                        var textEncodedData = encodedData.First();
                        var decryptedData = ApplyDecryption(textEncodedData);
                        // When the marker is the only parameter, the decoded text is returned
                        // verbatim; otherwise it is parsed as a query string and the plain
                        // parameters are appended to it below.
                        if (queryValues.Count == 1)                        
                            retVal = decryptedData;                        
                        else                        
                            decryptedQueryString = QueryString.FromUriComponent(decryptedData);
                                                
                    }
                    else
                        retVal = aStr;                    
                }
                else                    
                    decryptedQueryString = QueryString.Empty;

                // Rebuilds the query from every parameter except the marker. With encryption off
                // this strips the appended flag, e.g. "?a=1&alfa_param=true" gives "?a=1"; with
                // encryption on the plain parameters follow the decoded ones.
                if (string.IsNullOrEmpty(retVal))
                {
                    foreach (var key in queryValues.Keys.Where(k => k != AlfaQueryParam))
                    {
                        foreach (var val in queryValues[key])                                                    
                            decryptedQueryString = decryptedQueryString.Add(key, val);                                                                            
                    }
                    retVal = decryptedQueryString.ToUriComponent();
                }                                        
            }
            catch (Exception e)
            {
                // Any failure, such as invalid Base64 in the marker, is logged and the method
                // returns whatever retVal held at that point, usually empty.
                LogHelper.WriteError(LogSubjects.Presentation, e.Message, e);
            }
            
            if (LogHelper.IsDebugLoggingEnabled(LogSubjects.Presentation))
                LogHelper.WriteDebug(LogSubjects.Presentation, $"Decrypt \nBefore: {aStr}\nAfter: {retVal}");
            
            return retVal;            
        }

        private string ApplyDecryption(string src)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(src));
        }

        /// <summary>
        /// Returns null whenever the marker parameter is absent, whatever the encryption setting,
        /// so only marked query strings yield a dictionary.
        /// </summary>
        public Dictionary<string, StringValues> DecryptAndParseQueryString(string aStr)
        {
            var queryValues = QueryHelpers.ParseQuery(aStr);
            if (queryValues.TryGetValue(AlfaQueryParam, out var encodedData) && encodedData.Count > 0)
            {
                string decryptedString = string.Empty;
                if (_rtOptions.EncryptBriritorUrlParameters)
                {
                    var textEncodedData = encodedData.First();
                    decryptedString = ApplyDecryption(textEncodedData);
                }
                else
                    decryptedString = aStr;

                // The decoded pairs form the base dictionary; each other plain parameter is then
                // added, or merged when its key already exists.
                var decryptedQueryValues = QueryHelpers.ParseQuery(decryptedString);
                foreach (var kvp in queryValues.Where(k => k.Key != AlfaQueryParam))
                {
                    if (decryptedQueryValues.TryGetValue(kvp.Key, out var values))
                    {                                                
                        // For a shared key, the decoded values come first and the plain ones after
                        // them.
                        var newValue = StringValues.Concat(values, kvp.Value);
                        decryptedQueryValues[kvp.Key] = newValue;
                    }
                    else
                        decryptedQueryValues.Add(kvp.Key, kvp.Value);
                }
                return decryptedQueryValues;
            }

            return null;
        }

        public static string CreateQueryString(AlfaNameValueCollection values)
        {
            // An empty collection gives an empty string rather than a bare "?".
            if (values.Count == 0)
                return string.Empty;

            // Each key is passed with all its values, and QueryString.Create repeats the key once
            // per value.
            return QueryString.Create(values.AllKeys.Select(key => new KeyValuePair<string, StringValues>(key, values.GetValues(key)))).ToUriComponent();            
        }

        public static string XSSEncodeForURLParam(string aStr)
        {
            return AlfaRunTimeEnv.RuntimePlatformService.AntiXSSUrlEncode(aStr);
        }

        /// <summary>
        /// Indication if a given string is a Javascript URI.
        /// </summary>
        public static bool IsJavascriptURL(string url)
        {
            bool bResult = false;

            try
            {
                // Relative or malformed input makes the Uri constructor throw and is reported as
                // false; a scheme such as "JavaScript:" still matches because the scheme is
                // lower-cased.
                Uri uri = new Uri(url);
                if (uri.Scheme.ToLowerInvariant() == "javascript")
                {
                    bResult = true;
                }
            }
            catch { }

            return bResult;
        }

        /// <summary>
        /// Returns inication if the url string passed is valid or not
        /// </summary>
        public static bool IsValidURL(string url)
        {
            bool bResult = true;
            try
            {
                // This constructor accepts only absolute URIs, so a relative path like "/home" or
                // a null string lands in the catch and returns false.
                Uri rUrl = new Uri(url);
            }
            catch
            {
                bResult = false;
            }
            return bResult;
        }
    }
}
