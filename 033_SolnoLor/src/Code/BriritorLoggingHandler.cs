/*
 * Logs each REST request and its response, masking credentials in the logged text first. SendAsync
 * reads the headers and body and chooses a masking path. It logs the URL at info level and the
 * headers and body at debug level, forwards the request, then logs the response the same way.
 * Token-endpoint calls get form-encoded username and password values and the returned access token
 * masked. ADIF calls get EventRestUserName and EventRestPassword masked, either by JSON
 * deserialization or, for multipart bodies, by text search. Only the logged copies change; the
 * request and response themselves are passed on as they are.
 */
namespace SolnoLor.Code
{
  using SolnoLor.Code.JWT;
  using QuanoLix;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net.Http;
  using System.Net.Http.Headers;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Web;
  using System.Web.Caching;
  using System.Web.Http;
  using System.Web.Http.Controllers;
  using System.Web.Hosting;
  using AlfaCore;
  using AlfaCore.Rest;
  using AlfaCore.Rest.v2;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Converters;

  /* For logging only and show all members of a REST call */
  internal class BriritorLoggingHandler : DelegatingHandler
  {
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
      // Headers are collected first so that GetHeaderTextToLog can hide the Authorization value
      // before anything is written.
      var requestHeaders = request.Headers.ToDictionary(h => h.Key, h => h.Value);
     
      var headersToLog = string.Join("\r\n", requestHeaders.Select(h => GetHeaderTextToLog(h)));

      // Token requests use form-data masking; every other request goes through
      // EncryptRequestBodyContent, which only alters ADIF bodies.
      bool bLogEncryptedValues = LogEncryptedValues(request);
      string bodyToLog = await request.Content.ReadAsStringAsync();
      if (bLogEncryptedValues) bodyToLog = EncryptTokenRequestContent(request, bodyToLog);
      else bodyToLog = EncryptRequestBodyContent(request, bodyToLog);

      QuanoLix.LogHelper.WriteInfo(LogSubjects.REST, string.Format("\r\nUrl: {0}", request.RequestUri));

      string callPath = request.RequestUri.ToString().ToLowerInvariant();
      // For varupdate, varlist and scim calls only the URL line is written; their headers and body
      // never reach the debug log. The test is a substring match on the lowercased full URI.
      if (!(callPath.Contains("api/v2/varupdate") || (callPath.Contains("api/v2/varlist") || (callPath.Contains("api/scim")))))
      {
        QuanoLix.LogHelper.WriteDebug(LogSubjects.REST, string.Format("\r\nUrl: {0}\r\n---------\r\nHeaders:\r\n{1}\r\n------------\r\nBody:\r\n {2}", request.RequestUri, headersToLog, bodyToLog));
      }

      // The request is forwarded only after its body has been read and logged, so the request
      // entry comes before any downstream work.
      var response = await base.SendAsync(request, cancellationToken);

      if (response.Content != null)
      {
        string responseMessage = await response.Content.ReadAsStringAsync();
        // Only the token endpoint's response is masked; other responses are logged as received,
        // subject to the same path exclusion below.
        if (bLogEncryptedValues) responseMessage = EncryptTokenResponseContent(responseMessage);

        QuanoLix.LogHelper.WriteInfo(LogSubjects.REST, "Response received");

        if (!(callPath.Contains("api/v2/varupdate") || (callPath.Contains("api/v2/varlist") || (callPath.Contains("api/scim")))))
        {
          QuanoLix.LogHelper.WriteDebug(LogSubjects.REST, @"Response: " + "\r\n " + responseMessage);
        }
      }
      
      return response;
    }

    /// <summary>
    /// Builds one log line per header as name, colon, then the values joined by commas. An
    /// Authorization header, matched case-insensitively, shows *** whatever its values.
    /// </summary>
    private string GetHeaderTextToLog(KeyValuePair<string, IEnumerable<string>> header)
    {
      string semicolonSeparatedvalues;
      if (header.Key.ToLower() == "authorization")
      {
        semicolonSeparatedvalues = header.Key + ": " + string.Join(",", new string[] { "***" });
      }
      else semicolonSeparatedvalues = header.Key + ": " + string.Join(",", header.Value);
      return semicolonSeparatedvalues;
    }

    /// <summary>
    /// True only for the token endpoint, which is the virtual path root plus /api/token with a
    /// doubled slash collapsed, compared case-insensitively to the request path. A root of / gives
    /// //api/token, then /api/token; a root of /app gives /app/api/token. A failure to read the
    /// request context is logged and yields false.
    /// </summary>
    private bool LogEncryptedValues(HttpRequestMessage request)
    {
      bool bLogEncryptedValues = false;
      try
      {
        HttpRequestContext context = request.GetRequestContext();
        var virtualPathRoot = context.VirtualPathRoot;
        string tokenEndPoint = (virtualPathRoot + "/api/token").Replace(@"//", @"/");
        bLogEncryptedValues = request.RequestUri.AbsolutePath.ToLowerInvariant().Equals(tokenEndPoint.ToLowerInvariant(), StringComparison.InvariantCulture);
      }
      catch (Exception exc)
      {
        LogHelper.WriteDebug(LogSubjects.REST, exc.Message);
      }

      return bLogEncryptedValues;
    }

    /// <summary>
    /// Masks credential values by text search rather than JSON parsing. For each quoted key, found
    /// case-insensitively, the value runs from the following colon to the next comma or, failing
    /// that, the next closing brace. A value ending in a quote keeps only its first and last
    /// characters around ***. Example: "EventRestPassword":"secret", becomes
    /// "EventRestPassword":"***t",. Values without a closing quote, such as numbers, stay as they
    /// are. Any exception returns the body unmasked.
    /// </summary>
    private string ObfuscatePayload(string aBody)
    {
      if (String.IsNullOrEmpty(aBody)) return aBody;

      var valuesToObfuscate = new List<string>() { @"""EventRestUserName""", @"""EventRestPassword""" };
      try
      {
        string text = aBody;
        string textLower = aBody.ToLower();

        // for each string to obfuscate
        for (int i = 0; i < valuesToObfuscate.Count; i++)
        {
          var toSearch = valuesToObfuscate[i].ToLower();
          int startIndex = 0;
          // search all instances of text to obfuscate in the searchBody
          var indexOf = textLower.IndexOf(toSearch, startIndex, StringComparison.Ordinal);
          while (indexOf >= 0)
          {
            indexOf += toSearch.Length; // move after the textToBeObfuscated
            // The next search starts past this key. Masking only rewrites text after that point,
            // so the offset still holds in the rebuilt text.
            startIndex = indexOf + 1;
            string startText = text.Substring(0, indexOf);
            string endText = text.Substring(indexOf);

            string obfuscatedText = "";
            int j = endText.IndexOf(":", StringComparison.Ordinal);
            if (j > -1)
            {
              // The key and colon move into the kept prefix, leaving only the value and what
              // follows it in endText.
              startText += endText.Substring(0, j + 1);
              endText = endText.Substring(j + 1);

              // looking for coma after the :
              j = endText.IndexOf(",", StringComparison.Ordinal);
              if (j > -1)
              {
                obfuscatedText = endText.Substring(0, j);
                endText = endText.Substring(j);
              }
              else
              {
                j = endText.IndexOf("}", StringComparison.Ordinal);
                if (j > -1)
                {
                  obfuscatedText = endText.Substring(0, j);
                  endText = endText.Substring(j);
                }
              }

              // obscure the found text
              if (!String.IsNullOrWhiteSpace(obfuscatedText))
              {
                if (obfuscatedText.TrimEnd().EndsWith(@""""))
                {
                  var trimmedObfuscatedText = obfuscatedText.TrimEnd().TrimEnd(new[] { '\"' });
                  if (!String.IsNullOrWhiteSpace(trimmedObfuscatedText))
                    obfuscatedText = trimmedObfuscatedText[0].ToString() + "***" + trimmedObfuscatedText[trimmedObfuscatedText.Length - 1] + "\"";
                }
              }
            }
            // The lowercase copy is rebuilt each time because masking changes the text length and
            // the search runs on that copy.
            text = startText + obfuscatedText + endText;
            textLower = text.ToLower();
            indexOf = textLower.IndexOf(toSearch, startIndex, StringComparison.Ordinal);
          }
        }
        return text;
      }
      catch (Exception exc)
      {
        LogHelper.WriteDebug(LogSubjects.REST, @"ObfuscatePayload: " + exc.Message);
      }
      return aBody;
    }

    /// <summary>
    /// Leaves alone every body whose path does not contain /api/v2/adif; an empty body becomes an
    /// empty string. Multipart ADIF bodies are masked by text search and others through the typed
    /// requests in EncryptedRequestContent. An empty result from that method means nothing was
    /// masked, so the original body is returned.
    /// </summary>
    private string EncryptRequestBodyContent(HttpRequestMessage request, string aBody)
    {
      if (string.IsNullOrEmpty(aBody)) return "";
      try
      {
        HttpRequestContext context = request.GetRequestContext();

        var virtualPathRoot = context.VirtualPathRoot;
        string tokenEndPoint = @"/api/v2/adif";
        string lowerUri = request.RequestUri.AbsolutePath.ToLowerInvariant();
        if (!lowerUri.Contains(tokenEndPoint)) return aBody;
        // The trailing slash lets the endpoint checks in EncryptedRequestContent match a bare
        // path: /api/v2/adifimport becomes /api/v2/adifimport/, which contains the import endpoint
        // string.
        lowerUri += "/";

        if (request.Content.IsMimeMultipartContent())
        {
          aBody = ObfuscatePayload(aBody);
        }
        else
        {
          
          if (!string.IsNullOrEmpty(aBody))
          {
            string encrypted = EncryptedRequestContent(lowerUri, aBody);
            if (!string.IsNullOrEmpty(encrypted)) return encrypted;
          }
        }
      }
      catch(Exception exc)
      {
        LogHelper.WriteDebug(LogSubjects.REST, @"EncryptRequestBodyContent: " + exc.Message);
        return aBody;
      }
      return aBody;
    }

    /// <summary>
    /// Picks the request type from the path, deserializes the body into it, masks the credential
    /// fields and serializes the result again. Returns an empty string when no endpoint matches, no
    /// credential is set or the JSON cannot be read; the caller treats that as nothing to mask.
    /// </summary>
    private string EncryptedRequestContent(string requestUri, string aPayload)
    {
      // check what is being requested

      try
      {
        string importEndPoint = "/api/v2/adifimport/";
        if (requestUri.Contains(importEndPoint))
        {
          var o = JsonConvert.DeserializeObject<RestAdifImportRequest>(aPayload);
          if (EncryptRestAdifRequest(o))
          {
            return JsonUtils.SerializeObject(o);
          }
        }

        string exportEndPoint = "/api/v2/adifexport/";
        if (requestUri.Contains(exportEndPoint))
        {
          var o = JsonConvert.DeserializeObject<RestAdifExportRequest>(aPayload);
          if (EncryptRestAdifRequest(o))
          {
            return JsonUtils.SerializeObject(o);
          }
        }

        string logEndPoint = "/api/v2/adiflog/";
        if (requestUri.Contains(logEndPoint))
        {
          var o = JsonConvert.DeserializeObject<RestAdifLogRequest>(aPayload);
          if (EncryptRestAdifRequest(o))
          {
            return JsonUtils.SerializeObject(o);
          }
        }
      }
      catch { }
      return "";
    }

    /// <summary>
    /// Replaces each non-empty credential with its first character, *** and its last character, so
    /// secret becomes s***t and a one-character value a becomes a***a. Returns true only when at
    /// least one field was set, so a request without credentials is not reserialized.
    /// </summary>
    private bool EncryptRestAdifRequest(RestAdifRequestBase aRequest)
    {
      if (aRequest != null)
      {
        try
        {
          bool bHasFields = (!string.IsNullOrEmpty(aRequest.EventRestUserName) || !string.IsNullOrEmpty(aRequest.EventRestPassword));
          if (bHasFields)
          {
            if (!string.IsNullOrEmpty(aRequest.EventRestPassword))
            {
              var text = aRequest.EventRestPassword;
              aRequest.EventRestPassword = text[0].ToString() + "***" + text[text.Length - 1];
            }
            if (!string.IsNullOrEmpty(aRequest.EventRestUserName))
            {
              var text = aRequest.EventRestUserName;
              aRequest.EventRestUserName = text[0].ToString() + "***" + text[text.Length - 1];
            }
            return bHasFields;
          }
        }
        catch (Exception exc)
        {
          LogHelper.WriteDebug(LogSubjects.REST, exc.Message);
        }
      }
      return false;
    }

    /// <summary>
    /// For form-encoded token requests, rebuilds the body as field=value pairs joined by &amp;.
    /// Fields named username or password, matched case-insensitively, show only their first
    /// character, *** and last character. Values come from ParseQueryString and so appear
    /// URL-decoded. Other content types, and any parse failure, leave the body as given.
    /// </summary>
    private string EncryptTokenRequestContent(HttpRequestMessage request, string content)
    {
      List<string> valuesToObfuscate = new List<string>() { "password", "username" };
      string curContent = content;
      try
      {
        if (request.Content.IsFormData())
        {
          curContent = "";
          System.Collections.Specialized.NameValueCollection queryValues = System.Web.HttpUtility.ParseQueryString(content);
          var keys = queryValues.AllKeys;
          foreach (String fld in keys)
          {
            if (!string.IsNullOrEmpty(curContent)) curContent += "&";
            if (valuesToObfuscate.Contains(fld.ToLower()))
            {
              var text = queryValues[fld];
              if (!string.IsNullOrEmpty(text)) curContent += $"{fld}={text[0].ToString()}***{text[text.Length - 1]}";
            }
            else curContent += $"{fld}={queryValues[fld]}";
          }
        }
      }
      catch (Exception exc)
      {
        LogHelper.WriteDebug(LogSubjects.REST, exc.Message);
        curContent = content;
      }
      return curContent;
    }

    /// <summary>
    /// Reads the token response as the bearer-response type, sets its access_token to *** and
    /// serializes it back. Content that is not JSON, or that fails to convert, is logged and
    /// returned unchanged.
    /// </summary>
    private string EncryptTokenResponseContent(string content)
    {
      if (!string.IsNullOrEmpty(content))
      {
        try
        {
          var json = JsonConvert.DeserializeObject<Dictionary<string, object>>(content);

          ApiBearearKeyHandler.AlfaBearerResponse aBearerReponse = JsonConvert.DeserializeObject<ApiBearearKeyHandler.AlfaBearerResponse>(content);
          aBearerReponse.access_token = "***";
          content = JsonConvert.SerializeObject(aBearerReponse);
        }
        catch (Exception exc)
        {
          LogHelper.WriteDebug(LogSubjects.REST, exc.Message);
        }
      }
      return content;
    }
  }
}
