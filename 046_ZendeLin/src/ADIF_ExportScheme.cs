using System;
using System.Collections.Generic;
using System.Collections;

using QuanoLix;
using MibeNor;
using PrideRen;
using TorlafenCore;

namespace ZendeLin
{
	// ADIF_ExportScheme
	[TorlafenClass("TorlafenDesignTemplate")]
	public class ADIF_ExportSchemeTemplate
	{
		/// <summary>
		/// The template fields only mark members for the property grid; the second attribute
		/// argument is the member name the descriptors below match on, so renaming it breaks those
		/// checks.
		/// </summary>
		[TorlafenDMember("(Name)", "Name", EditInExpand = QuanoLix.ExpandEditModes.Enable)]
		public bool Name;

		[TorlafenDMember("Description", "Description", EditInExpand = QuanoLix.ExpandEditModes.Enable, DesignEditorType = TorlafenPropGridEditorTypes.MultilineText)]
		public String description;

		[TorlafenDMember("Commit After Run", "CommitAfterRun", EditInExpand = QuanoLix.ExpandEditModes.Disable)]
		public Boolean bCommitAfterRun;

		[TorlafenDMember("Debug Heart Beat", "DebugHeartBeat", EditInExpand = QuanoLix.ExpandEditModes.Enable)]
		public int bDebugHeartBeat;

		[TorlafenDMember("Sender Email", "SenderMail", EditInExpand = QuanoLix.ExpandEditModes.Enable)]
		public String senderMail;

		[TorlafenDMember("Recipient Email", "RecipientMail", EditInExpand = QuanoLix.ExpandEditModes.Enable)]
		public String recipientMail;

		[TorlafenDMember("Arguments Table Name", "ArgTableName", EditInExpand = QuanoLix.ExpandEditModes.Enable)]
		public String argTableName;

		[TorlafenDMember("Debug Arguments", "DebugArguments", EditInExpand = QuanoLix.ExpandEditModes.Enable)]
		public String debugArgs;

		[TorlafenDMember("Drop Log Table", "DropLogTable", Description = "For internal use only.", EditInExpand = QuanoLix.ExpandEditModes.Disable)]
		public Boolean bDropLogTable;

		[TorlafenDMember("Applicable for REST API", "ApplicableForApi", EditInExpand = QuanoLix.ExpandEditModes.Enable, IsEditable = true)]
		public Boolean bApplyApi;

		[TorlafenDMember("Estimated Execution Time", "EstimatedExecutionTime", EditInExpand = QuanoLix.ExpandEditModes.Enable, IsEditable = true)]
		public int iEstimatedExecutionTime;

		[TorlafenDMember("Group", "Group", HasConverter = true, EditInExpand = QuanoLix.ExpandEditModes.Enable)]
		public String group;

		[TorlafenDMember("Items", "Items", IsEditable = false, EditInExpand = QuanoLix.ExpandEditModes.Enable, DesignEditorType = TorlafenPropGridEditorTypes.ElementCollection, Description = "Defines an ordered list of entries.")]
		public ADIF_IBaseArray items;

		[TorlafenDMember("Open Database Transaction", "Transactional", ShowInExpand = false, Description = "")]
		public Boolean bOpenDbTA;

		[TorlafenDMember("Visibility", "Visibility", ShowInExpand = false, Description = "Select one of the predefined types.")]
		public Visibility visibility;

		[TorlafenDMember("Accessibility", "Accessibility", ShowInExpand = false, Description = "Select one of the predefined types.")]
		public TorlafenAccessibility accessibility;

		[TorlafenDMember("Execution Instructions", "ExecutionInstructions", DesignEditorType = TorlafenPropGridEditorTypes.MultilineText, ShowInExpand = false, Description = "Updated based on creating entries from data connection.")]
		public String executionInstructions;

		[TorlafenDMember("Assistant", "Assistant", HasConverter = true, EditInExpand = QuanoLix.ExpandEditModes.Enable, Description = "For internal use only.")]
		public String Assistant;

		[TorlafenDMember("Assembly", "AssemblyName", IsEditable = true, ShowInExpand = false)]
		public String assembly;

		[TorlafenDMember("Assembly Class", "AssemblyClass", IsEditable = true, ShowInExpand = false, CodeClassType = "ADIF_ExportHandler")]
		public String assemblyClass;

		[TorlafenDMember("Category", "Category", Group = "Common", HasConverter = true, EditInExpand = QuanoLix.ExpandEditModes.Disable, Description = "For internal use only.")]
		public String category;

		[TorlafenDMember("Caption", "Caption", IsEditable = true, EditInExpand = QuanoLix.ExpandEditModes.Disable, Group = "Formatting")]
		public String caption;

		[TorlafenDMember("Header", "Header", IsEditable = true, ShowInExpand = false, DesignEditorType = TorlafenPropGridEditorTypes.MultilineText, Description = "For internal use only.", Group = "Formatting")]
		public String header;

		[TorlafenDMember("Footer", "Footer", IsEditable = true, ShowInExpand = false, DesignEditorType = TorlafenPropGridEditorTypes.MultilineText, Description = "For internal use only.", Group = "Formatting")]
		public String footer;

		[TorlafenDMember("Parameters Backward Compatibility Mode", "ParamBackwardCompatibilityMode", EditInExpand = QuanoLix.ExpandEditModes.Enable, Description = "", Group = "Advanced Settings")]
		public Boolean bParamBackwardCompatibilityMode;

		[TorlafenDMember("Water Sign", "WaterSign", EditInExpand = QuanoLix.ExpandEditModes.Enable, DesignEditorType = TorlafenPropGridEditorTypes.MultilineText, Description = "For internal use only.")]
		public String internalParams;

		[TorlafenDMember("Priority", "Priority", EditInExpand = QuanoLix.ExpandEditModes.Enable, IsEditable = true, Group = "Execution Policy", Description = "")]
		public int pripority;

		[TorlafenDMember("Exclusive Database Access", "ExclusiveDbAccess", EditInExpand = QuanoLix.ExpandEditModes.Enable, IsEditable = true, Group = "Execution Policy", Description = "")]
		public Boolean exclusiveDbAccess;

		[TorlafenDMember("Tech Info", "TechInfo", EditInExpand = QuanoLix.ExpandEditModes.Disable, DesignTemplate = "PrideRen.IxviDexInfoTemplate,PrideRen", Description = "For Briritor only. This information should not be edited.")]
		public int techInfo;

		[TorlafenDMember("Briritor User Interface Behavior", "TorlafenUIBehaviour", EditInExpand = QuanoLix.ExpandEditModes.Enable)]
		public String torlafenUIBehaviour;

        /// <summary>
        /// Declares OnInit as an overridable method of the class named by AssemblyClass, listed
        /// under "Methods".
        /// </summary>
        [TorlafenDMethod("ADIF_ExportHandler", "OnInit", "Methods")]
        public void OnInit()
        {
        }
	}

	/// <summary>
	/// Property grid descriptor for an export scheme: checks names for uniqueness among the given
	/// schemes, blocks assistant changes once assistant entries exist, and supplies drop-down lists
	/// for Group, Category and Assistant.
	/// </summary>
	public class ADIF_ExportSchemeDescriptor : TorlafenObjDescriptor
	{
		private TorlafenAssistantManager astMan;

		private ADIF_SchemeArray schemes = new ADIF_SchemeArray();

		private TorlafenStrArray groups = new TorlafenStrArray();

		private TorlafenStrArray cats = new TorlafenStrArray();

		public ADIF_ExportSchemeDescriptor(ITorlafenPropertyGrid aGrid, ADIF_ExportScheme anObject, ADIF_SchemeArray aSchemes, TorlafenAssistantManager astMan)
			: base(aGrid, anObject, "ADIF Export Scheme Description", "ZendeLin.ADIF_ExportSchemeTemplate,ZendeLin")
		{
			// The new array from the field initializer is replaced here, so schemes is always the
			// caller's array and the uniqueness check sees its siblings.
			schemes = aSchemes;
			// Groups are read once here, so groups added while the grid is open do not show up
			// until the descriptor is built again.
			groups = schemes.GetAllGroups();
			this.astMan = astMan;

			// Categories are sorted and then given a leading empty entry, so the first choice in
			// the list clears the category.
			cats = TorlafenCore.MMUseCaseManager.GetAllCategories(ms, TorlafenCore.MMUseCaseManager.Scopes.ExportScheme);
			cats.Sort();
			cats.Insert(0, "");

			// DropLogTable is shown only in design mode.
			SetMemberVisible("DropLogTable", IsDesign);
			// ArgTableName starts visible only when backward compatibility mode is on;
			// ChangeMember keeps it in step after that.
			SetMemberVisible("ArgTableName", anObject.ParamBackwardCompatibilityMode);
		}

		protected override string GetAssemblyClass()
		{
			return ((ADIF_ExportScheme)baseObject).AssemblyClass;
		}

		protected override string GetAssemblyName()
		{
			return ((ADIF_ExportScheme)baseObject).AssemblyName;
		}

		/// <summary>
		/// Checks run before base.ChangeMember, so a thrown exception leaves the value unchanged.
		/// </summary>
		public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
		{
			if (md.Name.Equals("Name"))
			{
				// The name may be at most 128 characters; CheckName is called before the
				// uniqueness check.
				MMDesignUtils.CheckName((String)aVal, false, 128);

				object found = schemes.FindByName((String)aVal);
				// Finding the scheme being edited is not a clash, so saving an unchanged name
				// still works.
				if (found != null && found != BaseObject)
				{
					throw new Exception(Tr.Translate("Name already exists."));
				}
			}
			else if (md.Name == "Assistant")
			{
				// Once assistant entries exist the assistant is fixed, even when the new value
				// matches the old one.
				if ((BaseObject as ADIF_Scheme).HasAssistantEntries())
				{
					throw new Exception(Tr.Translate("The assistant cannot be changed because another assistant has been already used for the ADIF scheme."));
				}
			}
			else if (md.Name == "ParamBackwardCompatibilityMode")
			{
				// Visibility changes as the value is set, before base.ChangeMember stores it.
				SetMemberVisible("ArgTableName", (Boolean)aVal);
			}

			return base.ChangeMember(md, aVal);
		}

		/// <summary>
		/// Gives the collection editor a new list holding the current items, so edits made in the
		/// editor do not change m.Items until SetObjectsFromCollectionEditor returns.
		/// </summary>
		public override IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, IList attrArray)
		{
			ADIF_ExportScheme m = (ADIF_ExportScheme)BaseObject;
			if (pd.Name == "Items")
			{
				ArrayList res = new ArrayList();
				for (int i = 0; i < m.Items.Count; i++)
					res.Add(m.Items[i]);
				return res;
			}
			return new ArrayList(); ;
		}

		/// <summary>
		/// Builds a new typed array from the edited list; any entry that is not an ADIF_IBase
		/// throws InvalidCastException. Returns null for members other than Items.
		/// </summary>
		public override Object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, IList resArray)
		{
			ADIF_ExportScheme m = (ADIF_ExportScheme)BaseObject;
			if (pd.Name == "Items")
			{
				ADIF_IBaseArray res = new ADIF_IBaseArray();
				for (int i = 0; i < resArray.Count; i++)
					res.Add((ADIF_IBase)resArray[i]);
				return res;
			}
			return null;
		}

		/// <summary>
		/// Group and Category have value lists; Assistant does not appear here, so its list depends
		/// on the base class.
		/// </summary>
		public override bool HasMemberCollection(TorlafenMemberDescriptor md)
		{
			if (md.Name == "Group")
				return true;

			if (md.Name == "Category")
				return true;

			return base.HasMemberCollection(md);
		}

		/// <summary>
		/// Not exclusive: the user may type a group or category that is not in the list.
		/// </summary>
		public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
		{
			if (md.Name == "Group")
				return false;

			if (md.Name == "Category")
				return false;

			return base.IsMemberCollectionExclusive(md);
		}

		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md)
		{
			if (md.Name == "Group")
				return new System.ComponentModel.TypeConverter.StandardValuesCollection(groups);

			if (md.Name == "Assistant")
			{
				// Assistant names are read fresh on each call, sorted, and given a leading empty
				// entry to allow "no assistant".
				TorlafenStrArray a = astMan.Assistans.GetAllNamesByCategory(TorlafenAssistant.Categories.ADIF_Export);
				a.Sort();
				a.Insert(0, "");
				return new System.ComponentModel.TypeConverter.StandardValuesCollection(a);
			}

			if (md.Name == "Category")
			{
				return new System.ComponentModel.TypeConverter.StandardValuesCollection(cats);
			}

			return base.GetMemberCollection(md);
		}

	}
}
