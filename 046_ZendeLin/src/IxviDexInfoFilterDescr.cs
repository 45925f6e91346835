/*
 * Describes a filter over object information such as creation and update dates, name, tags,
 * workspaces, extensions, survey, configuration, creator and version. IxviDexInfoFilterTempl
 * supplies the member attributes, and IxviDexInfoFilterDescr adds the behaviour. Workspaces is
 * hidden without the workspace-design license, Tags rejects a single string value, and Survey and
 * Configuration become exclusive drop-downs that begin with an empty entry. For Extensions and
 * Workspaces, the collection editor first receives the sorted options and the current selection.
 * The chosen list is then copied into a new AlfaStrArray that becomes the member value.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Collections.Generic;

namespace ZendeLin
{
	[AlfaClass("AlfaDesignTemplate")]
	public class IxviDexInfoFilterTempl 
	{
		[AlfaDMember("Creation Date After","CreatedAfter")]
		public DateTime createdAfter;
		[AlfaDMember("Creation Date Before","CreatedBefore")]
		public DateTime createdBefore;
		[AlfaDMember("Last Update After","UpdatedAfter")]
		public DateTime updatedAfter;
		[AlfaDMember("Last Update Before","UpdatedBefore")]
		public DateTime updatedBefore;
		[AlfaDMember("Name","Name")]
		public string objName;
		[AlfaDMember("Tags","Tags",DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public AlfaStrArray tags;
		/// <summary>
		/// Workspaces and Extensions both use the collection editor, but only Workspaces has
		/// ShowInExpand set.
		/// </summary>
		[AlfaDMember("Workspaces","Workspaces",DesignEditorType=QuanoLix.AlfaPropGridEditorTypes.CollectionEditor,ShowInExpand=true)]
		public AlfaStrArray workspaces;
		[AlfaDMember("Extensions","Extensions",DesignEditorType=QuanoLix.AlfaPropGridEditorTypes.CollectionEditor,ShowInExpand=false)]
		public AlfaStrArray exts;
		[AlfaDMember("Unsaved Changes","UnsavedChanges")]
		public bool bChanged;
		[AlfaDMember("Survey", "Survey", HasConverter = true, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public string survey;
		[AlfaDMember("Configuration", "Configuration", Group = "Configuration", HasConverter = true)]
		public string configuration;
		[AlfaDMember("Creator","Creator")]
		public string creator = "";
		[AlfaDMember("Last Update User","Author")]
		public string author = "";
		[AlfaDMember("Version","Version")]
		public string version = "";	

	}//class

	/// <summary>
	/// IxviDexInfoFilterDescr is the Descriptor class for the property grid.
	/// </summary>
	public class IxviDexInfoFilterDescr: AlfaObjDescriptor
	{
		public IxviDexInfoFilterDescr(IAlfaPropertyGrid aGrid,IxviDexInfoFilter aFilter)
		:base(aGrid,aFilter,"Briritor TechInfo Filter","ZendeLin.IxviDexInfoFilterTempl,ZendeLin")
		{
			//related workspace views need to be disabled
			this.SetMemberVisible("Workspaces",ms.LicenseManager.SupportWorkspace_Design);
		}
		/// <summary>
		/// Only Tags is checked. A value that arrives as a single string throws a translated error
		/// with the value and the member name filled in, while values of any other type pass. Other
		/// members are not checked here.
		/// </summary>
		public override void ValidateMember(AlfaMemberDescriptor md, object aVal)
		{
			if (md.Name == "Tags")
			{
				string nonExCompArt = aVal as string;
				if (null != nonExCompArt)
				{
					throw new AlfaCoreException(string.Format(Tr.Translate(AlfaError.MM_ERROR + 0x05), nonExCompArt, Tr.TranslateMM(md.Name)));
				}
			}
		}
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "Survey")
				return true;
			if (md.Name == "Configuration")
				return true;
			return base.HasMemberCollection(md);
		}
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "Survey")
				return true;
			if (md.Name == "Configuration")
				return true;
			return base.IsMemberCollectionExclusive(md);
		}
		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "Survey")
			{
				// Survey names are sorted, then an empty string is inserted at index 0 so a blank
				// choice always comes first.
				SurveyManager mngr = new SurveyManager(ms);
				AlfaStrArray srvs = mngr.GetAllSurveyNames();
				srvs.Sort();
				srvs.Insert(0, "");
				return new StandardValuesCollection(srvs);
			}
			if (md.Name == "Configuration")
			{
				// The list always starts with an empty entry. The primary configuration is added
				// as a second choice only when the config manager is primary.
				AlfaStrArray cfgs = new AlfaStrArray();
				cfgs.Add("");
				if (ms.MultiConfigManager.IsPrimary)
				{
					cfgs.Add(ms.MultiConfigManager.PrimaryConfig);
				}
				return new StandardValuesCollection(cfgs);
			}
			return base.GetMemberCollection(md);
		}
		/// <summary>
		/// The return value is the full option list. The filter's current values are appended to
		/// the caller's attrArray, which the editor treats as the selection. Any other member gets
		/// an empty array and an untouched attrArray.
		/// </summary>
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd,IList attrArray)
		{
			IxviDexInfoFilter tif = this.BaseObject as IxviDexInfoFilter;
			if(pd.Name == "Extensions")
			{
				// Extension options are every name of the AlfaExtensions enum, sorted
				// alphabetically.
				AlfaStrArray alOpts = new AlfaStrArray(System.Enum.GetNames(typeof(AlfaExtensions)));
				alOpts.Sort();
				attrArray.AddRange(tif.Extensions);
				return alOpts;
			}
			else
			if(pd.Name == "Workspaces")
			{
				// Workspace options come from the licensed product scope, not from the metamodel.
				AlfaStrArray alOpts = new QuanoLix.AlfaStrArray(AlfaRunTimeEnv.LicenseManager.ProductScopeManager.BriritorWorkspaces);
				alOpts.Sort();
				attrArray.AddRange(tif.Workspaces);
				return alOpts;
			}
			return new AlfaStrArray();
		}
		/// <summary>
		/// For both collection members the editor's result is copied into a fresh AlfaStrArray that
		/// is returned as the new value. Other members return null.
		/// </summary>
		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd,IList resArray)
		{
			if(pd.Name == "Extensions")
			{
				AlfaStrArray ar = new AlfaStrArray();
				ar.Set(resArray);
				return ar;
			}
			else
			if(pd.Name == "Workspaces")
			{
				AlfaStrArray ar = new AlfaStrArray();
				ar.Set(resArray);
				return ar;
			}
			return null;
		}
	}
}
