/*
 * Keeps the configured extensions, loaded from a stored XML object through the view manager, and
 * creates handler objects from each extension's assembly by reflection. ReadXml() must run before
 * the Create methods, because they look extensions up in Extensions by enum name.
 * CreateSolutionManager fixes the class type to SolutionManagerHandler and can first check that
 * the extension's connection class exists in the model context. CreateCodeHandler scans the
 * assembly for a type whose AlfaClassAttribute matches the class type and sub type, creates it,
 * gives it the context and casts it to T. AlfaExtension holds one entry's attributes, and
 * AlfaExtensionArray adds lookups by name.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using QuanoLix;
using System.Reflection;

namespace AlfaCore
{
	/// <summary>
	/// Extension manager Handles all extensions
	/// </summary>
	public class AlfaExtensionManager: IAlfaXmlSerializable
	{
		/// <summary>
		/// XMLTAG is the root element name and XMLOBJECT the name of the stored XML object. The two
		/// currently hold the same string.
		/// </summary>
		public const string XMLTAG="ExtensionManager";
		public const string XMLOBJECT="ExtensionManager";
		public string XmlElementTag{get{return XMLTAG;}} 
		public const string CODEHANDLER_SERVICEREGISTRY_MANAGER="ServiceRegistryManager";
		public const string CODEHANDLER_PROJECTINTEGRATION_MANAGER="ProjectIntegrationManager";
        public const string CODEHANDLER_MPPINTEGRATION_MANAGER = "MPPIntegrationManager";
        public const string CODEHANDLER_JIRAPROJECT_INTEGRATION_MANAGER="JIRAProjectIntegrationManager";
		public const string CODEHANDLER_JIRAVERSION_INTEGRATION_MANAGER="JIRAVersionIntegrationManager";
		public const string CODEHANDLER_JIRACOMPONENT_INTEGRATION_MANAGER="JIRAComponentIntegrationManager";
		public const string CODEHANDLER_ALFAPROJECT_JIRAINTEGRATION_MANAGER="AlfaProjectJIRAIntegrationManager";
		public const string CODEHANDLER_OPENAPI_MANAGER="OpenAPIManager";
		public const string CODEHANDLER_CHATBOT_MANAGER="ChatBotManager";
		public const string CODEHANDLER_DATACAPTURE_MANAGER="DataCaptureManager";
		public const string CODEHANDLER_AZUREDEVOPS_MANAGER="AzureDevOpsManager";
        public const string CODEHANDLER_JOBSCHEDULE_MAMAGER = "JobScheduleManager";
        public const string CODEHANDLER_VOICE_SUPPORT = "VoiceSupport";

        public AlfaModelSource MS;
		public AlfaExtensionArray Extensions=new AlfaExtensionArray();

		public AlfaExtensionManager(AlfaModelSource ms)
		{
			MS=ms;
		}

		/// <summary>
		/// When the XML object is not defined, Extensions keeps whatever it already holds.
		/// </summary>
		public void ReadXml()
		{
			AlfaXmlObject aXml=MS.ViewManager.GetXmlObjectDef(XMLOBJECT);
			if (aXml!=null)
			{
				XmlSerializableUtils.ReadXml(this,XmlElementTag,aXml.XmlDef);
			}
		}

		/// <summary>
		/// Extension entries are appended to Extensions. The loop ends at the first end element, so
		/// Extension elements carry only attributes; a child end tag inside one would stop the read
		/// early.
		/// </summary>
		public void ReadXml(XmlReader xmlReader)
		{
			if(xmlReader.IsEmptyElement)
				return;
			while(xmlReader.Read())
			{
				if(xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == AlfaExtension.XMLTAG)
				{
					AlfaExtension aExtension=new AlfaExtension();
					aExtension.ReadXml(xmlReader);
					Extensions.Add(aExtension);
				}
				else if(xmlReader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			for(int nExt=0; nExt<Extensions.Count;nExt++)
			{
				Extensions[nExt].WriteXml(xmlWriter);
			}
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Throws when no extension with that enum value is configured.
		/// </summary>
		public T CreateSolutionManager<T> (AlfaExtensions extType, string managerType, bool bCheckConnectionClass=false) 
		{
			AlfaExtension aExtension=Extensions.FindByName(extType);
			if (aExtension==null) throw new AlfaSystemException(string.Format(Tr.Translate("The extension {0} has not been found."),extType));
			return CreateSolutionManager<T>(aExtension,managerType,bCheckConnectionClass);
		}

		public T CreateSolutionManager<T> (AlfaExtension ext, string managerType, bool bCheckConnectionClass=false) 
		{
			// When requested, the connection class must be non-blank and known to the context,
			// which means GetClassId does not return -1.
			if (bCheckConnectionClass==true)
			{
				if (string.IsNullOrWhiteSpace(ext.ConnectionClass))
					throw new AlfaSystemException(string.Format(Tr.Translate("Extension {0} class not found"),ext.Name));
				if (MS.Context.GetClassId(ext.ConnectionClass)==-1)
					throw new AlfaSystemException(string.Format(Tr.Translate("Extension {0} class {1} not found"),ext.Name,ext.ConnectionClass));
			}
			return CreateCodeHandler<T>(ext,"SolutionManagerHandler",managerType);
		}

		public T CreateCodeHandler<T> (AlfaExtensions extType,string classType, string subType)
		{
			AlfaExtension aExtension=Extensions.FindByName(extType);
			if (aExtension==null) throw new AlfaSystemException(string.Format(Tr.Translate("The extension {0} has not been found."),extType));

			return CreateCodeHandler<T>(aExtension,classType,subType);
		}

		/// <summary>
		/// ClassType and SubType must match exactly. With the default subType, only attributes
		/// whose SubType is an empty string match.
		/// </summary>
		public T CreateCodeHandler<T> (AlfaExtension ext,string classType, string subType="")
		{
			if(string.IsNullOrWhiteSpace(ext.Assembly)) throw new AlfaSystemException(string.Format(Tr.Translate("The extension {0} has not been defined."),ext.Name));

			System.Reflection.Assembly aExtensionAssembly=MS.AssemblyManager.GetAssembly(ext.Assembly);
			if (aExtensionAssembly==null) throw new AlfaSystemException(string.Format(Tr.Translate("The extension {0} has not been found."),ext.Name));

			Type aType=null;
			Type[] aTypes=aExtensionAssembly.GetTypes();
			foreach(Type aTypeI in aTypes)
			{
				// Inherited attributes count, so a subclass of an attributed type also matches.
				// The first match in the assembly's type order wins.
				object[] aAttributes=aTypeI.GetCustomAttributes(typeof(AlfaClassAttribute),true);
				if(aAttributes!=null && aAttributes.Length > 0)
				{
					for (int i=0; i<aAttributes.Length;i++)
					{
						AlfaClassAttribute aEC=(AlfaClassAttribute)aAttributes[i];
						if (aEC.ClassType==classType && aEC.SubType==subType)
						{
							aType=aTypeI;
							break;
						}
					}
					if (aType!=null) break;
				}
			}
			if (aType==null) throw new AlfaSystemException(string.Format(Tr.Translate("Extension {0} class for {1} not found"),ext.Name,subType));
			// Needs a public parameterless constructor; otherwise Activator.CreateInstance throws.
			object aObj=Activator.CreateInstance(aType);
			if (aObj==null) throw new AlfaSystemException(string.Format(Tr.Translate("The code handler for the extension {0} could not be created."),ext.Name));
			((AlfaExecutable)aObj).SetContext(MS.Context);
			return (T)aObj;
		}
    }

    /// <summary>
    /// Definition of a single extension
    /// </summary>
    public class AlfaExtension: IAlfaXmlSerializable
	{
		public static string XMLTAG="Extension";
		public string XmlElementTag{get{return XMLTAG;}}
		
		public AlfaExtensions Name;
		public string Caption="";
		public string ConnectionClass="";
		public string Assembly="";

		public void ReadXml(XmlReader xmlReader)
		{
			// A missing or unrecognised Name falls back to AlfaExtensions.None instead of failing.
			if (!Enum.TryParse<AlfaExtensions>(xmlReader.GetAttribute("Name"),out Name))
				Name=AlfaExtensions.None;
			// GetAttribute returns null for an absent attribute, so these fields can become null
			// and replace their empty-string defaults.
			Caption=xmlReader.GetAttribute("Caption");
			ConnectionClass=xmlReader.GetAttribute("ConnectionClass");
			Assembly=xmlReader.GetAttribute("Assembly");
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name",Name.ToString());
			xmlWriter.WriteAttributeString("Caption",Caption);
			xmlWriter.WriteAttributeString("ConnectionClass",ConnectionClass);
			xmlWriter.WriteAttributeString("Assembly",Assembly);
			xmlWriter.WriteEndElement();
		}
	}

	public class AlfaExtensionArray:List<AlfaExtension>
	{
		public AlfaExtension FindByName(AlfaExtensions aName)
		{
			// Returns the first matching entry, or null when there is none.
			AlfaExtension aExtension=base.Find(delegate(AlfaExtension ext){return ext.Name==aName;});
			return aExtension;
		}

		public AlfaExtension FindByName(string aName)
		{
			// Compares against the enum's name text, so the match is exact and case-sensitive.
			AlfaExtension aExtension=base.Find(delegate(AlfaExtension ext){return ext.Name.ToString()==aName;});
			return aExtension;
		}

	}

	public class AlfaExtensionConnection
	{
		public AlfaExtensions Extension;
		public AlfaReference Reference=AlfaReference.Empty;
		public string Caption="";
		public string Name="";
	}
}
