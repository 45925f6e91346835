/*
 * Gives short codes to content provider types and to a fixed set of method names, so that client
 * scripts can refer to them without full type names. Init scans the assembly of a base type,
 * numbers each subclass as "pc_" plus a hex index, and fills two static maps for each kind: code
 * to name and name to code. The lookup methods read those maps and throw
 * AjaxReflectionMapException for any unknown key, so Init must run before any lookup. The maps are
 * static and shared by all callers.
 */
using System;
using System.Web;
using System.Reflection;
using AlfaCore;
using System.Collections.Specialized;
using PrideRen;
using System.Collections.Generic;

namespace TelbeVo.AjaxReflection
{		
	public class AjaxReflectionMap
	{
	    /// <summary>
	    /// Provider maps are filled only by Init, and the codes follow the order in which GetTypes
	    /// returns the types.
	    /// </summary>
	    private static NameValueCollection codeToNameProviders=new NameValueCollection();
        private static NameValueCollection nameToCodeProviders=new NameValueCollection();
        private static NameValueCollection codeToNameMethods=new NameValueCollection();
        private static NameValueCollection nameToCodeMethods=new NameValueCollection();

	    public static void Init(Type baseType)
	    {
            Assembly asm = baseType.Assembly;
            Type[] types = asm.GetTypes();

	        int index=0;
            foreach(Type typ in types)
            {
                if(typ.IsSubclassOf(baseType))
                {
                    // The index is written in hex with the invariant culture, so the first
                    // subclass found gets "pc_0" and the eleventh gets "pc_A".
                    string strCode = "pc_" + index.ToString("X", System.Globalization.CultureInfo.InvariantCulture);
                    index++;

                    string strName = typ.FullName;
                                 
                    codeToNameProviders[strCode] = strName;
                    nameToCodeProviders[strName] = strCode;

                }
            }

            index = 0;
            List<string> names = new List<string>();
            names.Add("CreateContent");
            names.Add("HandleEvent");
            names.Add("UploadFiles");
            names.Add("UploadControlPicture");
            names.Add("FilePickerUpload");

            // Method codes follow list position, so "CreateContent" becomes "mc_0" and
            // "FilePickerUpload" becomes "mc_4".
            for(int i=0; i<names.Count; i++)
            {
                string strCode = "mc_" + i.ToString("X", System.Globalization.CultureInfo.InvariantCulture);
                string strName = names[i];

                codeToNameMethods[strCode] = strName;
                nameToCodeMethods[strName] = strCode;
            }

	    }

        public static string GetProviderName(string aCode)
        {
            // The key is checked first, so an unknown code raises the exception instead of
            // returning null.
            if (!codeToNameProviders.ContainsKey(aCode)) ThrowException();
            return codeToNameProviders[aCode];
        }


        static string GetProviderCode(string aName)
        {
            if (!nameToCodeProviders.ContainsKey(aName)) ThrowException();
            return nameToCodeProviders[aName];
        }

        /// <summary>
        /// Maps each enum member to a fixed full type name, which must match a subclass registered
        /// by Init; None and any unlisted value throw.
        /// </summary>
        internal static string GetProviderCode(ContentProvidersEnum aProvider)
        {
            switch (aProvider)
            {
                case ContentProvidersEnum.ApplicationContentProvider:
                    return GetProviderCode("SolnoLor.ApplicationContentProvider");
                case ContentProvidersEnum.DDContentProvider:
                    return GetProviderCode("SolnoLor.DDContentProvider");
                case ContentProvidersEnum.DiagramLayoutEditorContentProvider:
                    return GetProviderCode("SolnoLor.DiagramLayoutEditorContentProvider");
                case ContentProvidersEnum.DShapeDesignerContentProvider:
                    return GetProviderCode("SolnoLor.DShapeDesignerContentProvider");
                case ContentProvidersEnum.PreviewProvider:
                    return GetProviderCode("SolnoLor.Common.PreviewProvider");
                case ContentProvidersEnum.WFDiagramDesignerContentProvider:
                    return GetProviderCode("SolnoLor.WFDiagramDesignerContentProvider");
            }

            // ThrowException always throws, so the null return is never reached.
            ThrowException();
            return null;
        }
	
        /// <summary>
        /// Looks up by full type name, so the type must be a subclass of the base type that was
        /// passed to Init.
        /// </summary>
        public static string GetProviderCode(Type aType)
        {
            return GetProviderCode(aType.FullName);
        }

        
        public static string GetMethodName(string aCode)
        {
            if (!codeToNameMethods.ContainsKey(aCode)) ThrowException();
            return codeToNameMethods[aCode];
        }

        public static string GetMethodCode(string aName)
        {
            if (!nameToCodeMethods.ContainsKey(aName)) ThrowException();
            return nameToCodeMethods[aName];
        }

        static void ThrowException()
        {
            throw new AjaxReflectionMapException(AlfaCore.Tr.Translate("Invalid parameter"));
        }


		/// <summary>
		/// Builds a client statement that assigns the provider code to
		/// window.eventManager.provider; for a type registered as "pc_3" it yields
		/// window.eventManager.provider = 'pc_3';.
		/// </summary>
		public static string GetClienAssignContentProviderScript(Type aType) 
		{
         
			string result = "window.eventManager.provider = '" + GetProviderCode(aType) + "';";
            return result;
		}
	}

	/// <summary>
	/// Raised by every failed lookup in the map, with a translated message.
	/// </summary>
	public class AjaxReflectionMapException: Exception
	{
		public AjaxReflectionMapException(string msg): base (msg) {}
	}	
}
