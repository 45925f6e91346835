using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Web;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using QuanoLix;

namespace TelbeVo
{
	/// <summary>
	/// Helpers of the web presentation: JSON for the client scripts (handed on to Newtonsoft.Json),
	/// url parameters, file names and HTML read as XML.
	/// </summary>
	public static class WebUtils
	{
		/// <summary>
		/// Serializes an object for the client script. Objects of the known types are written with
		/// their type name ("$type") where the declared type does not tell it, so that
		/// DeserializeJSObject can rebuild them.
		/// </summary>
		public static string SerializeJSObject(object anObj, IEnumerable<Type> aKnownTypes)
		{
			return JsonConvert.SerializeObject(anObj, CreateJSSettings(aKnownTypes));
		}

		/// <summary>
		/// Reads an object of the given type from a JSON string written by the client script or
		/// by SerializeJSObject; type names are resolved among the known types only.
		/// </summary>
		public static object DeserializeJSObject(Type aType, string aJson, IEnumerable<Type> aKnownTypes)
		{
			if (string.IsNullOrEmpty(aJson))
				return null;
			return JsonConvert.DeserializeObject(aJson, aType, CreateJSSettings(aKnownTypes));
		}

		private static JsonSerializerSettings CreateJSSettings(IEnumerable<Type> aKnownTypes)
		{
			return new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Auto,
				SerializationBinder = new KnownTypesBinder(aKnownTypes),
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore
			};
		}

		/// <summary>
		/// Maps the known types to their short names and back; other type names are refused.
		/// </summary>
		private class KnownTypesBinder : ISerializationBinder
		{
			private readonly List<Type> knownTypes;

			public KnownTypesBinder(IEnumerable<Type> aKnownTypes)
			{
				knownTypes = aKnownTypes != null ? aKnownTypes.ToList() : new List<Type>();
			}

			public Type BindToType(string assemblyName, string typeName)
			{
				Type t = knownTypes.FirstOrDefault(k => k.Name == typeName || k.FullName == typeName);
				if (t == null)
					throw new JsonSerializationException("Unknown type: " + typeName);
				return t;
			}

			public void BindToName(Type serializedType, out string assemblyName, out string typeName)
			{
				assemblyName = null;
				typeName = serializedType.Name;
			}
		}

		/// <summary>
		/// The pattern the browser checks an edit's input against: the control's own validator
		/// expression, the one the view checks the value with on the server; empty for none.
		/// </summary>
		public static string GetControlValidator(PrideRen.AlfaControl aControl)
		{
			if (aControl == null || aControl.ControlDef == null)
				return "";
			return aControl.ControlDef.Validator ?? "";
		}

		/// <summary>
		/// The query parameters of an url (the part after '?', without the '#' fragment), decoded.
		/// An url without query gives an empty collection.
		/// </summary>
		public static NameValueCollection GetUrlParams(string anUrl)
		{
			NameValueCollection result = new NameValueCollection();
			if (string.IsNullOrEmpty(anUrl))
				return result;
			int iHash = anUrl.IndexOf('#');
			if (iHash >= 0)
				anUrl = anUrl.Substring(0, iHash);
			int iQuery = anUrl.IndexOf('?');
			string query = iQuery >= 0 ? anUrl.Substring(iQuery + 1) : (anUrl.Contains("=") ? anUrl : "");
			result.Add(HttpUtility.ParseQueryString(query));
			return result;
		}

		/// <summary>
		/// The query string (without '?') of the parameters, names and values escaped.
		/// </summary>
		public static string GetQueryFromParams(NameValueCollection aParams)
		{
			StringBuilder sb = new StringBuilder();
			if (aParams == null)
				return string.Empty;
			foreach (string key in aParams.AllKeys)
			{
				string[] values = aParams.GetValues(key) ?? new string[] { "" };
				foreach (string value in values)
				{
					if (sb.Length > 0)
						sb.Append('&');
					if (key != null)
						sb.Append(Uri.EscapeDataString(key)).Append('=');
					sb.Append(Uri.EscapeDataString(value ?? ""));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Returns the value as it is when it holds no markup or script, else an empty string, so
		/// that a value taken from the url cannot inject script into the page.
		/// </summary>
		public static string CheckForScript(string aValue)
		{
			if (string.IsNullOrEmpty(aValue))
				return aValue;
			string decoded = Uri.UnescapeDataString(aValue);
			if (decoded.IndexOfAny(new char[] { '<', '>' }) >= 0
				|| decoded.IndexOf("javascript:", StringComparison.OrdinalIgnoreCase) >= 0
				|| decoded.IndexOf("vbscript:", StringComparison.OrdinalIgnoreCase) >= 0)
				return string.Empty;
			return aValue;
		}

		/// <summary>
		/// Replaces the characters that a file name may not hold (in the last part of the path) by
		/// '_' and unifies the directory separators of the path.
		/// </summary>
		public static string NormalizeFileName(string aPath)
		{
			if (string.IsNullOrEmpty(aPath))
				return aPath;
			int iSep = aPath.LastIndexOfAny(new char[] { '\\', '/' });
			string dir = iSep >= 0 ? aPath.Substring(0, iSep + 1) : "";
			string name = iSep >= 0 ? aPath.Substring(iSep + 1) : aPath;
			char[] invalid = Path.GetInvalidFileNameChars();
			StringBuilder sb = new StringBuilder(name.Length);
			foreach (char c in name)
				sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
			char sep = dir.Contains("/") && !dir.Contains("\\") ? '/' : Path.DirectorySeparatorChar;
			dir = dir.Replace('\\', sep).Replace('/', sep);
			return dir + sb.ToString();
		}

		/// <summary>
		/// The text as hexadecimal digits (two per UTF-8 byte), safe in an url.
		/// </summary>
		public static string ToBinHex(string aText)
		{
			if (aText == null)
				return null;
			byte[] bytes = Encoding.UTF8.GetBytes(aText);
			StringBuilder sb = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
				sb.Append(b.ToString("X2"));
			return sb.ToString();
		}

		/// <summary>
		/// True when the text holds only letters and digits (and spaces when bAllowSpaces is set).
		/// </summary>
		public static bool IsStringAlphaNumeric(string aText, bool bAllowSpaces)
		{
			if (string.IsNullOrEmpty(aText))
				return true;
			foreach (char c in aText)
			{
				if (char.IsLetterOrDigit(c))
					continue;
				if (bAllowSpaces && c == ' ')
					continue;
				return false;
			}
			return true;
		}

		/// <summary>
		/// The text of the first CDATA section of the node, or its inner text when it has none.
		/// </summary>
		public static string GetCDataValue(XmlNode aNode)
		{
			if (aNode == null)
				return null;
			foreach (XmlNode child in aNode.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.CDATA)
					return child.Value;
			}
			return aNode.InnerText;
		}

		/// <summary>
		/// The browser named by a user agent string; Legacy when it is not recognised.
		/// </summary>
		public static InternetBrowser GetBrowser(string aUserAgent)
		{
			if (string.IsNullOrEmpty(aUserAgent))
				return InternetBrowser.Legacy;
			string ua = aUserAgent.ToLowerInvariant();
			if (ua.Contains("opera mini") || ua.Contains("opr/") || ua.Contains("opera"))
				return InternetBrowser.Opera;
			if (ua.Contains("ipad"))
				return InternetBrowser.iPad;
			if (ua.Contains("android"))
				return InternetBrowser.Android;
			if (ua.Contains("msie 10"))
				return InternetBrowser.IE10;
			if (ua.Contains("msie 9"))
				return InternetBrowser.IE9;
			if (ua.Contains("msie 8"))
				return InternetBrowser.IE8;
			if (ua.Contains("msie 7"))
				return InternetBrowser.IE7;
			if (ua.Contains("chrome") || ua.Contains("edg/"))
				return InternetBrowser.Chrome;
			if (ua.Contains("firefox"))
				return InternetBrowser.Mozilla;
			if (ua.Contains("safari"))
				return InternetBrowser.Safari;
			if (ua.Contains("gecko"))
				return InternetBrowser.Gecko;
			return InternetBrowser.Legacy;
		}

		/// <summary>
		/// Reads an HTML file as an XML document (HtmlAgilityPack writes it as well-formed XML).
		/// </summary>
		public static XmlDocument CreateXmlFromHtmlFile(string aFileName)
		{
			return CreateXmlFromHtmlString(File.ReadAllText(aFileName));
		}

		/// <summary>
		/// Reads HTML text as an XML document (HtmlAgilityPack writes it as well-formed XML).
		/// </summary>
		public static XmlDocument CreateXmlFromHtmlString(string aHtml)
		{
			HtmlDocument html = new HtmlDocument();
			html.OptionOutputAsXml = true;
			html.LoadHtml(aHtml ?? string.Empty);
			XmlDocument doc = new XmlDocument();
			using (StringWriter writer = new StringWriter())
			{
				html.Save(writer);
				doc.LoadXml(writer.ToString());
			}
			return doc;
		}
	}
}
