/*
 * Maps content-provider type names and five fixed method names to short codes and back. Init must
 * run first. It scans the assembly of baseType, gives each subclass the code "pc_" plus a hex
 * counter in the order GetTypes returns them, and numbers the methods in list order. The maps are
 * static, so every caller shares them. Looking up a key that is not mapped throws
 * AjaxReflectionMapException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using System.Web.UI.HtmlControls;
using TelbeVo;

namespace TelbeVo.AjaxReflection.A
{
	public class AjaxReflectionMap
	{
		static NameValueCollection codeToNameProviders = new NameValueCollection();
		static NameValueCollection nameToCodeProviders = new NameValueCollection();
		static NameValueCollection codeToNameMethods = new NameValueCollection();
		static NameValueCollection nameToCodeMethods = new NameValueCollection();

		public static void Init(Type baseType)
		{
			Assembly assembly = baseType.Assembly;
			Type[] types = assembly.GetTypes();
			int k = 0;
			foreach (Type type in types)
			{
				if (type.IsSubclassOf(baseType))
				{
					// Example: the eleventh subclass found, with k equal to 10, gets "pc_A"; the
					// seventeenth gets "pc_10".
					string sCode = "pc_" + (k++).ToString("X" , System.Globalization.CultureInfo.InvariantCulture);
					string sName = type.FullName;
					codeToNameProviders[sCode] = sName;
					nameToCodeProviders[sName] = sCode;
				}
			}

			k = 0;
			var lstMethods = new List<string>();
            lstMethods.Add("CreateContent");
            lstMethods.Add("HandleEvent");
			lstMethods.Add("UploadFiles");
			lstMethods.Add("UploadControlPicture");
            lstMethods.Add("FilePickerUpload");

			for (int i = 0; i < lstMethods.Count; i++)
			{
				// Example: "UploadFiles" is at index 2, so it gets "mc_2".
				string sCode = "mc_" + i.ToString("X", System.Globalization.CultureInfo.InvariantCulture);
				string sName = lstMethods[i];
				codeToNameMethods[sCode] = sName;
				nameToCodeMethods[sName] = sCode;
			}
		}

		public static string GetProviderName(string aCode)
		{
			if (!codeToNameProviders.ContainsKey(aCode))
				ThrowException();

			return codeToNameProviders[aCode];
		}

		static string GetProviderCode(string aName)
		{
			if (!nameToCodeProviders.ContainsKey(aName))
				ThrowException();

			return nameToCodeProviders[aName];
		}

		public static string GetProviderCode(Type aType)
		{
			return GetProviderCode(aType.FullName);
		}

		public static string GetMethodName(string aCode)
		{
			if (!codeToNameMethods.ContainsKey(aCode))
				ThrowException();

			return codeToNameMethods[aCode];
		}

		public static string GetMethodCode(string aName)
		{
			if (!nameToCodeMethods.ContainsKey(aName))
				ThrowException();

			return nameToCodeMethods[aName];
		}

		static void ThrowException()
		{
			throw new AjaxReflectionMapException(Tr.Translate("Invalid parameter"));
		}

		public static string GetClienAssignContentProviderScript(Type aType)
		{
			// Builds a script that sets the client's provider to the type's code; it throws if
			// Init did not register the type.
			string sScript = "window.eventManager.provider = '" + GetProviderCode(aType) + "';";
			return sScript;
		}
	}

	public class AjaxReflectionMapException : Exception
	{
		public AjaxReflectionMapException(string msg) : base(msg) { }
	}
}
