/*
 * Supports resource bundle sets in a property grid. An abstract template declares through
 * attributed fields which members of a set appear, and most of them are read-only in Expand. A
 * descriptor binds either a ResourceBundleSetGrid or an OASResourceBundleSet to that template.
 * Before the base applies an edit, the descriptor checks it: a new name must pass the shared name
 * check and be unique among the loaded sets, and the assistant of an OAS set cannot change once
 * the set has bundle items. The descriptor also supplies the sorted list of bundle-resource
 * assistants offered for the Assistant member.
 */
namespace ZendeLin
{
    using System;
    using System.ComponentModel;
    using QuanoLix;
    using AlfaCore;
    using AlfaCore.ResourceBundles;
    using PrideRen;

    [AlfaClass("AlfaDesignTemplate")]
	public abstract class ResourceBundleDescriptors
	{
		[AlfaDMember("Name","Name", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
		public string name;

		[AlfaDMember("Group", "Group", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true)]
		public string group;

        [AlfaDMember("Description", "Comment", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = ExpandEditModes.ReadOnly, Description = "Specifies a description. A maximum of 600 characters is allowed.")]
        public string comment;

		[AlfaDMember("Assistant", "Assistant", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
		public string Assistant;	//The assistent that will call this resource bundle

		[AlfaDMember("Assembly", "AssemblyName", IsEditable = false, ShowInExpand = false, EditInExpand = ExpandEditModes.ReadOnly, Description = "This attribute should be edited.")]
		public string assembly;

		[AlfaDMember("Assembly Class", "AssemblyClass", IsEditable = false, ShowInExpand = false, CodeClassType = "ResourceCodeHandler", EditInExpand = ExpandEditModes.ReadOnly, Description = "This attribute should be edited.")]
		public string assemblyClass;

		[AlfaDMember("Bundle Type", "ResBundleType", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
		public ResourceBundleTypes ResBundleType;

        [AlfaDMember("Accessibility", "Accessibility", Group = "Protection Info", Accessibilities = Accessibilities.All, Description = "Select one of the predefined types")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Group = "Protection Info", Description = "Specifies whether the configuration object is visible in Briritor Expand.")]
        public Visibility visibility;

		[AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly, DesignTemplate = "PrideRen.IxviDexInfoTemplate,PrideRen", 
        Description = "Contains technical information about the implementation.")]
        public int techInfo;
	}

    public class ResourceBundles_Descriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// Assistant manager given to both constructors; GetMemberCollection reads its assistant
		/// names each time the Assistant dropdown is built.
		/// </summary>
		AlfaAssistantManager _astMan;

		public ResourceBundles_Descriptor(IAlfaPropertyGrid aGrid, ResourceBundleSetGrid aTempLevel2, AlfaAssistantManager astMan)
			: base(aGrid, aTempLevel2, "Resource Bundle base", "ZendeLin.ResourceBundleDescriptors,ZendeLin")
		{
			_astMan = astMan;
		}

		public ResourceBundles_Descriptor(IAlfaPropertyGrid aGrid, OASResourceBundleSet aTempLevel2, AlfaAssistantManager astMan)
			: base(aGrid, aTempLevel2, "Resource Bundle base", "ZendeLin.ResourceBundleDescriptors,ZendeLin")
		{
			_astMan = astMan;
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			// Member names are compared case-insensitively in ChangeMember, but
			// GetMemberCollection compares "Assistant" exactly.
			if (string.Equals(md.Name, "Name", StringComparison.OrdinalIgnoreCase))
			{
				// Check that the name is appropriate and send information back to the dialog
				string newName = (string)aVal;
				MMDesignUtils.CheckName(newName, false, 128);

				// Like the report rename check, this test excludes the set being edited,
				// so re-entering its current name does not count as a duplicate.
				if (MS.ResourceBundleManager.ResourceBundleSets.Exists(t => (t.Name == newName) && !ReferenceEquals(t, baseObject)))
				{
					// The second argument of ArgumentException is its parameter name, so the
					// rejected name is carried there.
					throw new ArgumentException(Tr.Translate("A Resource bundle with the same name already exists. Please define a unique name."), newName);
				}
			}

			if (string.Equals(md.Name, "Assistant", StringComparison.OrdinalIgnoreCase))
			{
				// Only OAS sets are checked; for a ResourceBundleSetGrid the cast gives null and
				// the assistant can change freely.
				var bundle = baseObject as OASResourceBundleSet;
				if (bundle != null)
				{
					// Because of the null-conditional operator, a null item list counts as empty:
					// null > 0 is false, so the change is allowed, while one or more items block
					// it.
					if (bundle.ResBundleItems?.Count > 0)
					{
						throw new ArgumentException(Tr.Translate("Assistant cannot be changed as there are existing bundle details."), md.Name);
					}
				}
			}

			// The grid is refreshed only after both checks above have passed, because either check
			// throws before this point.
			grid.Refresh();
			return base.ChangeMember(md, aVal);
		}


		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "Assistant")
			{
				AlfaStrArray arr = _astMan.Assistans.GetAllNamesByCategory(AlfaAssistant.Categories.BundleResource);
				arr.Sort();
				// The blank entry goes in at index 0 after sorting, so it lets the user clear the
				// assistant; for example, names {B, A} become {"", A, B}.
				arr.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(arr);
			}
			return base.GetMemberCollection(md);
		}
	}
}
