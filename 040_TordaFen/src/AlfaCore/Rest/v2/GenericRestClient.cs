/*
 * Reads generic REST connection definitions from XML and uses them to call a configured endpoint,
 * either to test the connection or to run a method and return its response text. TestConnection
 * and CallMethod both look up a connection, rewrite its method path through ApplyConnectionVars,
 * then branch on the authorization type. Basic builds an encoded credential header, while Token
 * first fetches a token and may afterwards call a release endpoint with it. The small method-info
 * classes copy service, path and header settings from a connection into request descriptions for
 * the base client's MakeRequest and GetToken. The remaining classes are payload shapes for errors,
 * rejected objects and password-regeneration results.
 */
using System;
using System.Xml;
using System.Net;
using System.Text;
using System.Collections.Generic;

namespace AlfaCore.Rest.v2
{
  public class GenericRestClient : RestClient
  {
    public const string CONN_CLASS = "GenericREST_DBConnection";
    public const string XML_OBJECT = "GenericRestConfig";
    public const string XMLTAG = "GenericRestConfig";
    public override string XmlObject { get { return XML_OBJECT; } }
    public override string XmlElementTag { get { return XMLTAG; } }
    //===========================================================================
    //===========================================================================
    //===========================================================================
    public GenericRestClient(AlfaModelSource ms) : base(ms)
    {
    } // CTOR
    //===========================================================================
    #region read/write
    //===========================================================================
    public GenericRestConnectionInfo FindGenericRestConnection(string aConnName)
    {
      // Yields null when the named connection exists but is of another connection type, because
      // the cast uses as.
      return FindConnectionByName(aConnName) as GenericRestConnectionInfo;
    } // FindGenericRestConnection
    //===========================================================================
    public GenericRestConnectionInfo FindGenericRestConnection(QuanoLix.AlfaReference aRef)
    {
      return FindConnectionByReference(aRef) as GenericRestConnectionInfo;
    } // FindGenericRestConnection
    //===========================================================================
    public override void ReadXml(System.Xml.XmlReader reader)
    {
      // A self-closing config element has no children, and reading on would walk into the elements
      // that follow it.
      if (reader.IsEmptyElement) return;

      // Stops at the first EndElement node the loop reads; every Connection element becomes a new
      // entry in Connections and other element names are ignored.
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
                if (reader.Name == "Connection")
                {
                  GenericRestConnectionInfo aItem = new GenericRestConnectionInfo();
                  aItem.ReadXml(reader);
                  Connections.Add(aItem);
                } // if element
                break;
          case XmlNodeType.EndElement:
                return;
        } // switch
      } // while
    } // ReadXml
    //===========================================================================
    public override void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
    {
    }  // WriteXml
    //===========================================================================
    #endregion
    //===========================================================================
    //===========================================================================
    //===========================================================================
    #region connection management
    //===========================================================================
    //===========================================================================
    //===========================================================================
    public override void TestConnection(QuanoLix.AlfaReference aConnRef)
    {
      // A missing definition or an empty Service stops the test before any request is sent.
      GenericRestConnectionInfo connInfo = FindGenericRestConnection(aConnRef);
      if (connInfo == null) throw new AlfaSystemException(Tr.Translate("The connection definition has not been found."));
      if (String.IsNullOrEmpty(connInfo.Service)) throw new AlfaSystemException(Tr.Translate("There is no server to connect to."));
      // Stores the rewritten path back on connInfo so the request objects built below read it;
      // with no arguments passed, placeholders find no value and their variable pieces are
      // dropped.
      connInfo.MethodPath = ApplyConnectionVars(connInfo.MethodPath);

      RestAuthTypes authT = connInfo.AuthType;
      switch (authT)
      {
        case RestAuthTypes.Basic:
          string credentials = "";
          // Credentials are UTF-8 "user:password" in Base64, prefixed by the configured
          // Authorization scheme and a space; user u, password p and scheme Basic give "Basic
          // dTpw". A blank user name leaves only the scheme and a trailing space.
          if (!String.IsNullOrWhiteSpace(connInfo.UserName))
          {
            byte[] credentialBuffer = new System.Text.UTF8Encoding().GetBytes(connInfo.UserName + ":" + connInfo.UserPassword);
            credentials = Convert.ToBase64String(credentialBuffer);
          }
          credentials = connInfo.Authorization + " " + credentials;
          GenericRestClientMethodInfo methodBasic = new GenericRestClientMethodInfo(connInfo, credentials);
          if (String.IsNullOrEmpty(connInfo.Service)) throw new AlfaSystemException(Tr.Translate("There is no server to connect to."));
          AlfaHttpClientRequest ahcr = new AlfaHttpClientRequest
          {
            Server = connInfo.Service,
            Url = connInfo.Service + connInfo.MethodPath,
            Method = connInfo.MethodType.ToString(),
            ContentType = connInfo.ContentType,
            Authorization = credentials,
            AcceptEncoding = "",
            SetReferer = connInfo.SetReferer,
            UserAgent = connInfo.UserAgent,
          };
          // A configured Proxy is handed to the client; otherwise the client is built without one.
          AlfaHttpClient client = null;
          if (connInfo.Proxy != null)
          {
            client = new AlfaHttpClient(connInfo.Proxy, "");
          }
          else
          {
            client = new AlfaHttpClient();
          }
          var request = client.CreateRequest(ahcr);
          var respTask = client.MakeRequest(request);
          // Blocks on the task result; the response body is not examined, so the test passes
          // whenever the request completes without an exception.
          string response = respTask.Result;
          break;
        case RestAuthTypes.Token:
          GenericRestClientMethodInfo_GetToken mi_GetToken = new GenericRestClientMethodInfo_GetToken(connInfo);
          // Fetching a token is itself the test; when one comes back and a release path is
          // configured, the token is released at once through the release endpoint.
          RestClientToken tok = GetToken(mi_GetToken, "", connInfo.Proxy, connInfo.SetReferer);
          if (tok != null)
          {
            if (!String.IsNullOrEmpty(connInfo.AuthReleasePath))
            {
              GenericRestClientReleaseInfo releaseMethod = new GenericRestClientReleaseInfo(connInfo, tok.Authorization, tok.TokenKey);
              string respAuth = MakeRequest(releaseMethod, "", "", connInfo.Proxy, connInfo.SetReferer);
            }
          } // if tok
          break;
        case RestAuthTypes.OAuth:
          // OAuth sends nothing, so once the definition checks pass it raises nothing; any other
          // type throws.
          break;
        default:
          throw new AlfaSystemException(Tr.Translate("Authorization type not supported"));
      }
    } // TestConnection
    //===========================================================================
    public string CallMethod(QuanoLix.AlfaReference connRef, Dictionary<string, string> connArgs, string args)
    {
      // Looks up the connection by reference, substitutes connArgs into its method path, passes
      // args to MakeRequest under the chosen authorization and returns the response text; OAuth
      // and unknown types send nothing and return an empty string.
      string output = "";

      GenericRestConnectionInfo connInfo = null;
      if (QuanoLix.AlfaReference.IsNullOrEmpty(connRef)) throw new AlfaException(Tr.Translate("Connection not defined."));
      {
        connInfo = FindConnectionByReference(connRef) as GenericRestConnectionInfo;
        if (connInfo == null) throw new AlfaException(Tr.Translate("Connection not found."));
      }
      // Writes the substituted path back onto connInfo, which GenericRestClientMethodInfo then
      // reads to build the full URL.
      connInfo.MethodPath = ApplyConnectionVars(connInfo.MethodPath, connArgs);

      RestAuthTypes authT = connInfo.AuthType;
      switch (authT)
      {
        case RestAuthTypes.Basic:
          // Same credential string as in TestConnection, sent through the base client's
          // MakeRequest instead of a direct HTTP client.
          string credentials = "";
          if (!String.IsNullOrWhiteSpace(connInfo.UserName))
          {
            byte[] credentialBuffer = new System.Text.UTF8Encoding().GetBytes(connInfo.UserName + ":" + connInfo.UserPassword);
            credentials = Convert.ToBase64String(credentialBuffer);
          }
          credentials = connInfo.Authorization + " " + credentials;
          GenericRestClientMethodInfo methodBasic = new GenericRestClientMethodInfo(connInfo, credentials);
          output = MakeRequest(methodBasic, args,"", connInfo.Proxy, connInfo.SetReferer);
          break;
        case RestAuthTypes.Token:
          GenericRestClientMethodInfo_GetToken mi_GetToken = new GenericRestClientMethodInfo_GetToken(connInfo);
          RestClientToken tok = GetToken(mi_GetToken, "", connInfo.Proxy, connInfo.SetReferer);
          // The release step sits in finally so the token is released even when the method call
          // throws; errors from the release are swallowed so they cannot replace the call's own
          // result or exception.
          try
          {
            GenericRestClientMethodInfo method = new GenericRestClientMethodInfo(connInfo, tok.Authorization);
            output = MakeRequest(method, args,"", connInfo.Proxy, connInfo.SetReferer);
          }
          finally {
            if (!String.IsNullOrWhiteSpace(connInfo.AuthReleasePath))
            {
              try
              {
                GenericRestClientReleaseInfo releaseMethod = new GenericRestClientReleaseInfo(connInfo, tok.Authorization, tok.TokenKey);
                string respAuth = MakeRequest(releaseMethod, "", "", connInfo.Proxy, connInfo.SetReferer);
              }
              catch (Exception)
              {
              }
            }
          } // finally

          break;
        case RestAuthTypes.OAuth:
          break;
        default:
          break;
      }
      return output;
    } // CallMethod
    //===========================================================================
    #endregion
    //===========================================================================
    //===========================================================================
    //===========================================================================
    protected string ApplyConnectionVars(string url, Dictionary<string, string> connArgs = null)
    {
      // Rebuilds a URL template, substituting ${name} placeholders from connArgs after splitting
      // it into path, query and anchor. Without a placeholder the URL returns unchanged; otherwise
      // each kept path piece gets a leading slash and empty pieces vanish.
      if (!url.Contains("${")) return url;
      string beforeQuery = "";
      string query = "";
      string afterQuery = "";
      // Splits on the first '?' and first '#'; for "a/b?x=1#top" the query starts at index 4 and
      // runs 7-3-1 = 3 characters, giving beforeQuery "a/b", query "x=1" and afterQuery "top".
      int iQueryStart = url.IndexOf('?');
      int iAnchorStart = url.IndexOf('#');
      if (iQueryStart > -1)
      {
        beforeQuery = url.Substring(0,iQueryStart);
        if (iAnchorStart > - 1)
        {
          query = url.Substring(iQueryStart + 1, iAnchorStart - iQueryStart - 1);
          afterQuery = url.Substring(iAnchorStart + 1);
        }
        else
        {
          query = url.Substring(iQueryStart + 1);
        }
      }
      else
      {
        if(iAnchorStart > -1)
        {
          beforeQuery = url.Substring(0, iAnchorStart);
          afterQuery = url.Substring(iAnchorStart + 1);
        }
        else
        {
          beforeQuery = url;
        }
      }
      //
      string newUrl = "";
      // Resource names
      QuanoLix.AlfaStrArray listResources = new QuanoLix.AlfaStrArray(beforeQuery, '/');
      foreach (var resource in listResources)
      {
        if (!String.IsNullOrWhiteSpace(resource))
        {
          // A path piece counts as a variable only when it begins with ${, its name running to the
          // first closing brace; a missing or empty value drops the piece, and a piece such as
          // "v${x}" is kept literally.
          if (resource.StartsWith("${"))
          { // Resource: It is a variable?
            int iInicio = resource.IndexOf("${", 0);
            int iFin = resource.IndexOf("}", iInicio + 1);
            if (iInicio > -1 && iFin > -1)
            {
              string varName = resource.Substring(iInicio + 2, iFin - iInicio - 2);
              string varValue;
              if (connArgs != null && connArgs.TryGetValue(varName,out varValue))
              {
                // Values are escaped with Uri.EscapeUriString, so a space becomes %20.
                if (!String.IsNullOrEmpty(varValue)) newUrl += "/" + Uri.EscapeUriString(varValue);
              }
            } // if inicio - fin
          }
          else
          {
            newUrl += "/" + Uri.EscapeUriString(resource);
          }
        } // if resource !empty
      } // foreach resource
      // QUery
      QuanoLix.AlfaStrArray listQueryParams = new QuanoLix.AlfaStrArray(query,'&');
      // first picks the separator: the first parameter that survives gets "?" and later ones "&",
      // so dropped parameters leave no stray separator.
      bool first = true;
      foreach (var param in listQueryParams)
      {
        if (!String.IsNullOrWhiteSpace(param))
        {
          // In the query a placeholder may sit anywhere in a parameter and the text around it is
          // kept: "x=${q}" with q = "z" gives "x=z". Only the first placeholder per parameter is
          // replaced, and a missing or empty value drops the parameter.
          if (param.Contains("${"))
          { // parametro: es variable?
            int iInicio = param.IndexOf("${");
            int iFin = param.IndexOf("}", iInicio + 1);
            if (iInicio > -1 && iFin > -1)
            {
              string varName = param.Substring(iInicio + 2, iFin - iInicio - 2);
              string varValue;
              if (connArgs != null && connArgs.TryGetValue(varName, out varValue))
              {
                if (!String.IsNullOrEmpty(varValue))
                {
                  varValue = param.Substring(0,iInicio) + varValue + param.Substring(iFin + 1);
                  if (first)
                  {
                    newUrl += "?" + Uri.EscapeUriString(varValue);
                    first = false;
                  }
                  else
                    newUrl += "&" + Uri.EscapeUriString(varValue);
                }
              } // if variable connArgs
            } // if variable
          }
          else
          {
            if (first)
            {
              newUrl += "?" + Uri.EscapeUriString(param);
              first = false;
            }
            else newUrl += "&" + Uri.EscapeUriString(param);
          }
        } // if param !empty
      } // foreach param
      // Anchor
      if(!String.IsNullOrWhiteSpace(afterQuery))
      {
        // The anchor is either one whole variable, its name found by trimming $, { and } from the
        // ends, or literal text.
        if(afterQuery.StartsWith("${"))
        {
          string varName = afterQuery.TrimStart('$').TrimStart('{').TrimEnd('}');
          string varValue;
          if(connArgs != null && connArgs.TryGetValue(varName,out varValue))
          {
            if (!String.IsNullOrEmpty(varValue)) newUrl += "#" + Uri.EscapeUriString(varValue);
          }
        }
        else
        {
          newUrl += "#" + Uri.EscapeUriString(afterQuery);
        }
      }
      //
      return newUrl;
    } // ApplyConnectionVars
    //===========================================================================
    //===========================================================================
    //===========================================================================
  } // class GenericRestClient
  //===========================================================================
  //===========================================================================
  //===========================================================================
  public class GenericRestClientMethodInfo_GetToken : RestClientMethodInfo_GetToken
  {
    /// <summary>
    /// Targets the token endpoint at Service + AuthPath with AuthMethodType, sending the configured
    /// Authorization value as is, without the Base64 credentials built for Basic.
    /// </summary>
    public GenericRestClientMethodInfo_GetToken(GenericRestConnectionInfo conn)
      : base (conn.Service
            , conn.AuthMethodType
            , conn.Service + conn.AuthPath)
    {
      Authorization = conn.Authorization;
      AcceptEncoding = "";
      UserAgent = conn.UserAgent;
    }
  }
  //===========================================================================
  //===========================================================================
  //===========================================================================
  public class GenericRestClientMethodInfo : RestClientMethodInfo
  {
    /// <summary>
    /// The full URL appends MethodPath to Service, so this is constructed only after MethodPath has
    /// been substituted.
    /// </summary>
    public GenericRestClientMethodInfo(GenericRestConnectionInfo conn, string auth)
    {
      Authorization = auth;
      Service = conn.Service;
      Url = conn.Service + conn.MethodPath;
      MethodType = conn.MethodType;
      ContentType = conn.ContentType;
      AcceptEncoding = "";
      UserAgent = conn.UserAgent;
    }
  }
    //===========================================================================
    //===========================================================================
    //===========================================================================
    public class GenericRestClientReleaseInfo : RestClientMethodInfo
    {
        /// <summary>
        /// Every ${token} in AuthReleasePath becomes the token key; "/logout/${token}" with key
        /// "abc" gives Service + "/logout/abc". The HTTP method comes from AuthReleaseType.
        /// </summary>
        public GenericRestClientReleaseInfo(GenericRestConnectionInfo conn, string auth, string token)
        {
            Authorization = auth;
            Service = conn.Service;
            Url = conn.Service + conn.AuthReleasePath.Replace("${token}", token);
            MethodType = conn.AuthReleaseType;
            AcceptEncoding = "";
            UserAgent = conn.UserAgent;
        }
    }
    //===========================================================================
    //===========================================================================
    //===========================================================================
    [System.Runtime.Serialization.DataContract]
  public class RestError
  {
    /// <summary>
    /// Members serialize in the order kind, request, status, code, message, details; a new instance
    /// defaults to kind RESULT, status ERROR and code 400.
    /// </summary>
    [System.Runtime.Serialization.DataMember(Order = 0)]
    public string kind = "RESULT";
    [System.Runtime.Serialization.DataMember(Order = 1)]
    public string request = "";
    [System.Runtime.Serialization.DataMember(Order = 2)]
    public string status = "ERROR";
    [System.Runtime.Serialization.DataMember(Order = 3)]
    public int code = 400;
    [System.Runtime.Serialization.DataMember(Order = 4)]
    public string message = "";
    [System.Runtime.Serialization.DataMember(Order = 5)]
    public string details = "";

    public RestError(int aCode, string aRequest, string aMsg)
    {
      code = aCode;
      request = aRequest;
      message = aMsg;
    }

    /// <summary>
    /// This overload leaves message and details empty.
    /// </summary>
    public RestError(int aCode,  string aRequest)
    {
      code = aCode;
      request = aRequest;
    }
}
//=============================================================================
//=============================================================================
//=============================================================================
  public class RejectedObject : QuanoLix.IAlfaJsonSerializable
  {
    /// <summary>
    /// The Newtonsoft attributes keep the property names Id, RefStr and Message, while WriteJson
    /// writes lowercase id, refstr and message, so the two paths differ in key casing.
    /// </summary>
    [Newtonsoft.Json.JsonProperty]
    public string Id { get; set; }

    [Newtonsoft.Json.JsonProperty]
    public string RefStr { get; set; }

    [Newtonsoft.Json.JsonProperty]
    public string Message { get; set; }

    public RejectedObject() { }
    public RejectedObject(string id, string refstr, string message)
    {
      Id = id;
      RefStr = refstr;
      Message = message;
    }

    public void WriteJson(QuanoLix.AlfaJsonWriter aWriter)
    {
      aWriter.WriteStartObject();
      aWriter.WriteProperty("id", Id);
      aWriter.WriteProperty("refstr", RefStr);
      aWriter.WriteProperty("message", Message);
      aWriter.WriteEndObject();
    }

    public void ReadJson(QuanoLix.AlfaJsonReader aReader)
    {
      // Reading is not supported through this interface; only WriteJson produces output.
      throw new NotSupportedException();
    }
  }
//=============================================================================
//=============================================================================
//=============================================================================
  public class RestRegeneratePasswordResponse
  {
    /// <summary>
    /// A null ResultMessages is omitted from the JSON rather than written as null.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public IDictionary<string,string> ResultMessages { get; set; }
    public RestRegeneratePasswordResponse()
    {
    }

    public string ToJson()
    {
      return QuanoLix.JsonUtils.SerializeObject(this, false);
    }
  }
}
