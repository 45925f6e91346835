/*
 * Shows and edits a visualization item in a property grid. The template selects the members and
 * keeps Type read-only. The descriptor checks two edits before the base class applies them. A new
 * name must not belong to another item in the view manager and must pass the common name check.
 * Accessibility may not be set to Protected.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ZendeLin
{

  [AlfaClassAttribute("AlfaDesignTemplate")]
	public class VisualizationItemTemplate
	{
    [AlfaDMemberAttribute("(Name)", "Name")]
    public string name;
    [AlfaDMemberAttribute("Description", "Description", EditInExpand=ExpandEditModes.ReadOnly, DesignEditorType=AlfaPropGridEditorTypes.TextEditor, Description = "")]
    public string descr;
    [AlfaDMemberAttribute("Group", "Group")]
		public string group;
    [AlfaDMemberAttribute("Type", "Type", IsReadOnly = true)]
    public VisualizationItem.Types type;
    [AlfaDMemberAttribute("Sub-Type", "SubType")]
    public VisualizationItem.SubTypes subType;
    [AlfaDMemberAttribute("HTML Content", "Content", EditInExpand=ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "")]
    public string content;
    [AlfaDMemberAttribute("Tech Info", "TechInfo", EditInExpand=ExpandEditModes.ReadOnly, DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin"
    , Description = "For Briritor only. This information should not be edited.")]
    public int techInfo;
    [AlfaDMemberAttribute("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
    public AlfaAccessibility accessibility;
    [AlfaDMemberAttribute("Visibility", "Visibility", Description = "Select one of the predefined types.")]
    public Visibility visibility;
  }

	public class VisualizationItemDescriptor : AlfaObjDescriptor
	{
		public VisualizationItemDescriptor(IAlfaPropertyGrid aGrid, VisualizationItem anItem) : base(aGrid, anItem, "Briritor Attribute Section", "ZendeLin.VisualizationItemTemplate,ZendeLin", false, null)
		{
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if (md.Name == "Name")
			{
				// Looked up by name in the view manager. The item itself is allowed, so keeping
				// the current name does not throw. This uniqueness check runs before the form
				// check.
				VisualizationItem item = grid.ModelSource.ViewManager.VisualizationItems[(string) aVal];
        if (item != null && item != baseObject)
          throw new ArgumentException(Tr.Translate("A visualization item with the same name already exists. Please define a unique name for the selected item."), Tr.Translate("Name"));
        MMDesignUtils.CheckName((string) aVal, false);
			}
			// The value is cast directly to AlfaAccessibility, and Protected is the only value
			// rejected.
			if (md.Name == "Accessibility" && (AlfaAccessibility) aVal == AlfaAccessibility.Protected)
				throw new Exception(Tr.Translate("Accessibility conflict") + ": " +
					Tr.Translate("A visualization item can only be public or private."));
      return base.ChangeMember(md, aVal);
		}
	}
}
