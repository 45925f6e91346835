/*
 * Wraps a REST endpoint with four calls (select, object, update, metamodel). Each call builds a
 * query URL under the endpoint, runs with the thread culture set to en-GB, and passes the URL to
 * MakeRequest. MakeRequest sets up an optional proxy, adds authorization headers from GetUrlToken,
 * sends the request synchronously and returns the response body as text. GetUrlToken picks the
 * private key when a user is set and the public key otherwise, and transforms the key only in
 * "API" access mode. Keys, user, access mode and proxy settings are read from fields at send time,
 * so they must be set before a call.
 */
using System;
using BriraRo.BLL;
using System.Net.Http;
using System.Net;
using System.IO;
using System.Reflection;
using System.Text;
using System.Globalization;
using System.Threading;
using System.Text.Json.Serialization;
using System.Web;


namespace AlfaRest.v1
{

	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum HttpVerb
	{
		GET,
		POST,
		PUT,
		DELETE
	}

	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class AlfaRestService
	{
		/// <summary>
		/// Base URL fixed at construction; every Call method appends its operation segment to it.
		/// </summary>
		private readonly string _endPoint;
		/// <summary>
		/// Holds the last URL passed to MakeRequest, exposed through RequestUrl.
		/// </summary>
		private string _requestUrl = "";
		private string _publicMasterKey = "";
		private string _user = "";
		private string _privateMasterKey = "";
		/// <summary>
		/// Any value other than the exact string "API" makes GetUrlToken send the raw key instead
		/// of a generated token.
		/// </summary>
		private string _accessMode = "API";
		private string _proxyUrl = "";
		private string _proxyUser = "";
		private string _proxyPsw = "";
		private string _proxyDomain = "";
		private bool _proxyBypassonlocal = true;

		public AlfaRestService(string endpoint, string aPublicMasterKey)
		{
			_endPoint = endpoint;
			_publicMasterKey = aPublicMasterKey;
		}

		/// <summary>
		/// A non-whitespace user makes GetUrlToken choose the private key over the public one.
		/// </summary>
		public AlfaRestService(string endpoint, string aPrivateMasterKey, string aUser)
		{
			_endPoint = endpoint;
			_privateMasterKey = aPrivateMasterKey;
			_user = aUser;
		}

		public string RequestUrl
		{
			get { return _requestUrl; }
		}

		public string AccessMode
		{
			get { return _accessMode; }
			set { _accessMode = value; }
		}

		public string PrivateMasterKey
		{
			get { return _privateMasterKey; }
			set { _privateMasterKey = value; }
		}

		public string PublicMasterKey
		{
			get { return _publicMasterKey; }
			set { _publicMasterKey = value; }
		}
		public string User
		{
			get { return _user; }
			set { _user = value; }
		}
		public string ProxyUrl
		{
			get { return _proxyUrl; }
			set { _proxyUrl = value; }
		}
		public string ProxyUser
		{
			get { return _proxyUser; }
			set { _proxyUser = value; }
		}
		public bool ProxyBypassonlocal
		{
			get { return _proxyBypassonlocal; }
			set { _proxyBypassonlocal = value; }
		}
		public string ProxyPassword
		{
			get { return _proxyPsw; }
			set { _proxyPsw = value; }
		}

		public string ProxyDoamin
		{
			get { return _proxyDomain; }
			set
			{
				_proxyDomain = value;
			}
		}

		public string Base64Encode(string plainText)
		{
			var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
			return System.Convert.ToBase64String(plainTextBytes);
		}

		public string Base64Decode(string base64EncodedData)
		{
			// Spaces are turned back into '+' first, because a '+' in base64 text can arrive as a
			// space after URL decoding.
			var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData.Replace(' ', '+'));
			return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
		}

		protected string MakeRequest(string anUrl, HttpVerb aMethod)
		{
			this._requestUrl = anUrl;
			using HttpClientHandler handler = new HttpClientHandler();

			// A proxy is used only when ProxyUrl is non-empty; proxy credentials are attached only
			// when ProxyUser is also set.
			if (!string.IsNullOrEmpty(_proxyUrl))
			{
				if (!string.IsNullOrEmpty(_proxyUser))
				{
					NetworkCredential credentials = new NetworkCredential(_proxyUser, _proxyPsw, _proxyDomain);
					handler.Proxy = new WebProxy(_proxyUrl, _proxyBypassonlocal, new string[] { }, credentials);
				}
				else
				{
					handler.Proxy = new WebProxy(_proxyUrl, _proxyBypassonlocal);
				}
			}

			var request = new HttpRequestMessage(new HttpMethod(aMethod.ToString()), _requestUrl);//this request object doesn't contain any content, that doesn't make sense for POST, PUT and DELETE
			// Both branches call GetUrlToken once per header, so each header gets its own call;
			// only the user branch adds the User header.
			if (!string.IsNullOrEmpty(_publicMasterKey))
			{
				request.Headers.Add("Authorization", GetUrlToken());
				request.Headers.Add("ALFA_Authorization", GetUrlToken());
			}
			else
			{
				request.Headers.Add("Authorization", GetUrlToken());
				request.Headers.Add("ALFA_Authorization", GetUrlToken());
				request.Headers.Add("User", _user);
			}
			request.Headers.Add("AccessMode", _accessMode);

			if (anUrl.IndexOf("api/v1/", StringComparison.Ordinal) == -1)
			{ /*not use default credentials if accessing API via HTTP*/
				handler.Credentials = CredentialCache.DefaultNetworkCredentials;
			}

			using var client = new HttpClient(handler);
			client.BaseAddress = new Uri(anUrl);

			using (var response = client.Send(request))
			{
				String strres = String.Empty;
				// Throws before the body is read when the status is not a success code.
				response.EnsureSuccessStatusCode();

				using (Stream s = response.Content.ReadAsStream())
				{
					using (StreamReader rd = new StreamReader(s))
					{
						strres = rd.ReadToEnd();
					}
				}
				return strres;
			}
		}

		protected string GetUrlToken()
		{
			string keyvalue = _publicMasterKey;
			// With both constructors' fields set, a non-blank user always wins: user "u" selects
			// the private key even if a public key exists.
			if (!string.IsNullOrWhiteSpace(_user)) { keyvalue = _privateMasterKey; }

			if (this._accessMode == "API")
			{
				return AlfaTokenGenerator.GenerateTempToken(keyvalue);
			}
			else
			{
				return keyvalue;
			}
		}

		protected string GetUrlPrefix(string anUrl, string anOp)
		{
			if (anUrl[anUrl.Length - 1] != '/') { return anUrl = anUrl + "/" + anOp + "/"; }
			else { return anUrl = anUrl + anOp + "/"; }
		}

		public string CallSelect(string query, int offset, int limit)
		{
			// The previous culture is saved by LCID and restored in finally, even when the request
			// throws.
			int oldLCID = Thread.CurrentThread.CurrentCulture.LCID;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
			try
			{
				string url = GetUrlPrefix(_endPoint, "select") + "?";
				// Offset 0 and limit 50 produce "offset=0&limit=50".
				url += String.Format("offset={0}&limit={1}", offset, limit);
				// The query is UTF-8 base64 and then URL-encoded, so '+', '/' and '=' keep their
				// meaning in the query string.
				url += "&query=" + HttpUtility.UrlEncode(Base64Encode(query));


				string xml = MakeRequest(url, AlfaRest.v1.HttpVerb.GET);

				return xml;
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo(oldLCID);
			}
		}

		public string CallObject(string aReference, string aLanguage, bool bEmptyValues)
		{
			int oldLCID = Thread.CurrentThread.CurrentCulture.LCID;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
			try
			{
				string url = GetUrlPrefix(_endPoint, "object") + "?";

				// The reference and language are URL-encoded, so characters such as
				// '&' or '#' do not change the query.
				url = url + "refstr=" + HttpUtility.UrlEncode(aReference);
				if (!string.IsNullOrEmpty(aLanguage))
				{
					url = url + "&language=" + HttpUtility.UrlEncode(aLanguage);
				}
				// Only a false flag adds a parameter; true leaves emptyvalues out entirely.
				if (!bEmptyValues)
				{
					url += "&emptyvalues=false";
				}

				string xml = MakeRequest(url, AlfaRest.v1.HttpVerb.GET);

				return xml;
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo(oldLCID);
			}
		}

		public string CallUpdate(string jsonstr)
		{
			int oldLCID = Thread.CurrentThread.CurrentCulture.LCID;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
			try
			{
				string url = GetUrlPrefix(_endPoint, "update") + "?";

				// The JSON travels in the query string, encoded the same way as the select query.
				url = url + "content=" + HttpUtility.UrlEncode(Base64Encode(jsonstr));

				string ret = MakeRequest(url, AlfaRest.v1.HttpVerb.POST);

				return ret;
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo(oldLCID);
			}
		}

		public string CallMetaModel(string classnames, string cultures)
		{
			int oldLCID = Thread.CurrentThread.CurrentCulture.LCID;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
			try
			{
				string url = GetUrlPrefix(_endPoint, "metamodel") + "?";
				if (!string.IsNullOrEmpty(classnames))
				{
					url = url + "classes=" + HttpUtility.UrlEncode(classnames);

				}
				if (!string.IsNullOrEmpty(cultures))
				{
					// The '&' is added only when both parameters are present; with neither, the
					// URL ends in a bare "?".
					if (!string.IsNullOrEmpty(classnames)) { url += "&"; }
					url = url + "cultures=" + HttpUtility.UrlEncode(cultures);

				}
				string xml = MakeRequest(url, AlfaRest.v1.HttpVerb.GET);
				return xml;
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo(
			   oldLCID);
			}
		}
	}
}
