/*
 * Lets a property grid edit an export scheme, adding lookups and checks that the export sets lack.
 * The template's attributes declare the members, their groups and editors, and an OnInit method
 * tied to ADIF_ExportHandler. The descriptor is built with the full scheme list and an assistant
 * manager. Its constructor computes the group and category choices once and sets which members
 * start visible. ChangeMember enforces a unique name and a fixed assistant, and keeps the
 * Arguments Table Name member's visibility in step with the compatibility flag. The collection
 * overrides feed drop-down choices for Group, Category and Assistant and copy the Items list into
 * and out of the collection editor.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using QuanoLix;
using MibeNor;
using PrideRen;
using AlfaCore;

namespace ZendeLin
{
	// ADIF_ExportScheme
	[AlfaClass("AlfaDesignTemplate")]
	public class ADIF_ExportSchemeTemplate
	{
		[AlfaDMember("(Name)", "Name", EditInExpand = QuanoLix.ExpandEditModes.All)]
		public bool Name;

		[AlfaDMember("Description", "Description", EditInExpand = QuanoLix.ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public String description;

		/// <summary>
		/// Read-only in the expanded view, unlike most editable members around it.
		/// </summary>
		[AlfaDMember("Commit After Run", "CommitAfterRun", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly)]
		public Boolean bCommitAfterRun;

		[AlfaDMember("Debug Heart Beat", "DebugHeartBeat", EditInExpand = QuanoLix.ExpandEditModes.All)]
		public int bDebugHeartBeat;

		[AlfaDMember("Sender Email", "SenderMail", EditInExpand = QuanoLix.ExpandEditModes.All)]
		public String senderMail;

		[AlfaDMember("Recipient Email", "RecipientMail", EditInExpand = QuanoLix.ExpandEditModes.All)]
		public String recipientMail;

		/// <summary>
		/// Shown only while Parameters Backward Compatibility Mode is on; the descriptor's
		/// constructor and ChangeMember both set this.
		/// </summary>
		[AlfaDMember("Arguments Table Name", "ArgTableName", EditInExpand = QuanoLix.ExpandEditModes.All)]
		public String argTableName;

		[AlfaDMember("Debug Arguments", "DebugArguments", EditInExpand = QuanoLix.ExpandEditModes.All)]
		public String debugArgs;

		/// <summary>
		/// Visible only when the descriptor reports IsDesign.
		/// </summary>
		[AlfaDMember("Drop Log Table", "DropLogTable", Description = "For internal use only.", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly)]
		public Boolean bDropLogTable;

		[AlfaDMember("Applicable for REST API", "ApplicableForApi", EditInExpand = QuanoLix.ExpandEditModes.All, IsEditable = true)]
		public Boolean bApplyApi;

		[AlfaDMember("Estimated Execution Time", "EstimatedExecutionTime", EditInExpand = QuanoLix.ExpandEditModes.All, IsEditable = true)]
		public int iEstimatedExecutionTime;

		/// <summary>
		/// HasConverter pairs with the descriptor's GetMemberCollection, which offers the group
		/// names gathered from all schemes.
		/// </summary>
		[AlfaDMember("Group", "Group", HasConverter = true, EditInExpand = QuanoLix.ExpandEditModes.All)]
		public String group;

		/// <summary>
		/// Edited only through the collection editor, which the descriptor serves under "Items" as
		/// ADIF_IBase elements.
		/// </summary>
		[AlfaDMember("Items", "Items", IsEditable = false, EditInExpand = QuanoLix.ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Defines an ordered list of entries.")]
		public ADIF_IBaseArray items;

		[AlfaDMember("Open Database Transaction", "Transactional", ShowInExpand = false, Description = "")]
		public Boolean bOpenDbTA;

		[AlfaDMember("Visibility", "Visibility", ShowInExpand = false, Description = "Select one of the predefined types.")]
		public Visibility visibility;

		[AlfaDMember("Accessibility", "Accessibility", ShowInExpand = false, Description = "Select one of the predefined types.")]
		public AlfaAccessibility accessibility;

		[AlfaDMember("Execution Instructions", "ExecutionInstructions", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, ShowInExpand = false, Description = "Updated based on creating entries from data connection.")]
		public String executionInstructions;

		/// <summary>
		/// The converter's choices are the AdifExport assistants, rebuilt on every request. Once
		/// the scheme has assistant entries, ChangeMember refuses any new value.
		/// </summary>
		[AlfaDMember("Assistant", "Assistant", HasConverter = true, EditInExpand = QuanoLix.ExpandEditModes.All, Description = "For internal use only.")]
		public String Assistant;

		[AlfaDMember("Assembly", "AssemblyName", IsEditable = true, ShowInExpand = false)]
		public String assembly;

		/// <summary>
		/// CodeClassType names ADIF_ExportHandler, the same type named by the OnInit method
		/// attribute below.
		/// </summary>
		[AlfaDMember("Assembly Class", "AssemblyClass", IsEditable = true, ShowInExpand = false, CodeClassType = "ADIF_ExportHandler")]
		public String assemblyClass;

		/// <summary>
		/// The drop-down choices come from the categories list the descriptor builds in its
		/// constructor.
		/// </summary>
		[AlfaDMember("Category", "Category", Group = "Common", HasConverter = true, EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Description = "For internal use only.")]
		public String category;

		[AlfaDMember("Caption", "Caption", IsEditable = true, EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, Group = "Formatting")]
		public String caption;

		[AlfaDMember("Header", "Header", IsEditable = true, ShowInExpand = false, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "For internal use only.", Group = "Formatting")]
		public String header;

		[AlfaDMember("Footer", "Footer", IsEditable = true, ShowInExpand = false, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "For internal use only.", Group = "Formatting")]
		public String footer;

		/// <summary>
		/// Changing this value shows or hides Arguments Table Name before the base stores it.
		/// </summary>
		[AlfaDMember("Parameters Backward Compatibility Mode", "ParamBackwardCompatibilityMode", EditInExpand = QuanoLix.ExpandEditModes.All, Description = "", Group = "Advanced Settings")]
		public Boolean bParamBackwardCompatibilityMode;

		[AlfaDMember("Water Sign", "WaterSign", EditInExpand = QuanoLix.ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "For internal use only.")]
		public String internalParams;

		[AlfaDMember("Priority", "Priority", EditInExpand = QuanoLix.ExpandEditModes.All, IsEditable = true, Group = "Execution Policy", Description = "")]
		public int pripority;

		[AlfaDMember("Exclusive Database Access", "ExclusiveDbAccess", EditInExpand = QuanoLix.ExpandEditModes.All, IsEditable = true, Group = "Execution Policy", Description = "")]
		public Boolean exclusiveDbAccess;

		/// <summary>
		/// DesignTemplate points the grid at a separate template for this member's contents.
		/// </summary>
		[AlfaDMember("Tech Info", "TechInfo", EditInExpand = QuanoLix.ExpandEditModes.ReadOnly, DesignTemplate = "PrideRen.IxviDexInfoTemplate,PrideRen", Description = "For Briritor only. This information should not be edited.")]
		public int techInfo;

		[AlfaDMember("Briritor User Interface Behavior", "AlfaUIBehaviour", EditInExpand = QuanoLix.ExpandEditModes.All)]
		public String alfaUIBehaviour;

        /// <summary>
        /// The empty body does nothing; the attribute ties the name OnInit to ADIF_ExportHandler
        /// under "Methods".
        /// </summary>
        [AlfaDMethod("ADIF_ExportHandler", "OnInit", "Methods")]
        public void OnInit()
        {
        }
	}

	public class ADIF_ExportSchemeDescriptor : AlfaObjDescriptor
	{
		private AlfaAssistantManager astMan;

		/// <summary>
		/// The initial values of these three fields are replaced in the constructor.
		/// </summary>
		private ADIF_SchemeArray schemes = new ADIF_SchemeArray();

		private AlfaStrArray groups = new AlfaStrArray();

		private AlfaStrArray cats = new AlfaStrArray();

		public ADIF_ExportSchemeDescriptor(IAlfaPropertyGrid aGrid, ADIF_ExportScheme anObject, ADIF_SchemeArray aSchemes, AlfaAssistantManager astMan)
			: base(aGrid, anObject, "ADIF Export Scheme Description", "ZendeLin.ADIF_ExportSchemeTemplate,ZendeLin")
		{
			schemes = aSchemes;
			// Groups are gathered once here, so a group added to another scheme after this
			// descriptor is built does not appear in the drop-down until a new descriptor is made.
			groups = schemes.GetAllGroups();
			this.astMan = astMan;

			// ms comes from the base descriptor. Sorting and then inserting "" at index 0 puts a
			// blank choice first, so categories that sort to Audit, Sales become "", Audit, Sales.
			cats = AlfaCore.MMUseCaseManager.GetAllCategories(ms, AlfaCore.MMUseCaseManager.Scopes.ADIF);
			cats.Sort();
			cats.Insert(0, "");

			SetMemberVisible("DropLogTable", IsDesign);
			// Initial visibility follows the object's current flag; ChangeMember updates it later.
			SetMemberVisible("ArgTableName", anObject.ParamBackwardCompatibilityMode);
		}

		protected override string GetAssemblyClass()
		{
			// Lets the base read the assembly class straight from the edited scheme.
			return ((ADIF_ExportScheme)baseObject).AssemblyClass;
		}

		protected override string GetAssemblyName()
		{
			return ((ADIF_ExportScheme)baseObject).AssemblyName;
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if (md.Name.Equals("Name"))
			{
				MMDesignUtils.CheckName((String)aVal, false, 128);

				// The reference comparison lets a scheme keep its own name. With schemes A and B,
				// renaming B to "A" finds A, which is not B, and throws; renaming A to "A" finds A
				// itself and passes.
				object found = schemes.FindByName((String)aVal);
				if (found != null && found != BaseObject)
				{
					throw new Exception(Tr.Translate("Name already exists."));
				}
			}
			else if (md.Name == "Assistant")
			{
				// Checked before the base call, so the exception stops the new assistant from
				// being stored.
				if ((BaseObject as ADIF_Scheme).HasAssistantEntries())
				{
					throw new Exception(Tr.Translate("The assistant cannot be changed because another assistant has been already used for the ADIF scheme."));
				}
			}
			else if (md.Name == "ParamBackwardCompatibilityMode")
			{
				// Visibility changes before the base applies the value, so the grid shows or hides
				// Arguments Table Name together with the flag.
				SetMemberVisible("ArgTableName", (Boolean)aVal);
			}

			return base.ChangeMember(md, aVal);
		}

		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			ADIF_ExportScheme m = (ADIF_ExportScheme)BaseObject;
			if (pd.Name == "Items")
			{
				// Copies Items in order into a new list; editing that list does not change m.Items
				// directly.
				ArrayList res = new ArrayList();
				for (int i = 0; i < m.Items.Count; i++)
					res.Add(m.Items[i]);
				return res;
			}
			// Other properties get an empty list rather than null.
			return new ArrayList(); ;
		}

		public override Object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			ADIF_ExportScheme m = (ADIF_ExportScheme)BaseObject;
			if (pd.Name == "Items")
			{
				// Each element must be an ADIF_IBase or the cast throws; the new array is
				// returned, not assigned to the scheme here.
				ADIF_IBaseArray res = new ADIF_IBaseArray();
				for (int i = 0; i < resArray.Count; i++)
					res.Add((ADIF_IBase)resArray[i]);
				return res;
			}
			return null;
		}

		/// <summary>
		/// Group and Category get drop-down values here. Assistant is not listed, so it depends on
		/// the base for this answer.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "Group")
				return true;

			if (md.Name == "Category")
				return true;

			return base.HasMemberCollection(md);
		}

		/// <summary>
		/// False marks the Group and Category lists as not exclusive in the TypeConverter sense, so
		/// a value outside the suggestions can still be entered.
		/// </summary>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "Group")
				return false;

			if (md.Name == "Category")
				return false;

			return base.IsMemberCollectionExclusive(md);
		}

		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "Group")
				return new System.ComponentModel.TypeConverter.StandardValuesCollection(groups);

			if (md.Name == "Assistant")
			{
				// Built fresh on each call, so assistants added meanwhile show up. After sorting,
				// "" is inserted first so the assistant can be left blank.
				AlfaStrArray a = astMan.Assistans.GetAllNamesByCategory(AlfaAssistant.Categories.AdifExport);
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
