/*
 * Defines the grid template for an application workspace and the descriptor that edits a workspace
 * definition against it. The template's attributes map each field to a member of the definition
 * and set its label, editor and read-only rules, and the Entries member opens a collection editor.
 * The descriptor fills that editor from the workspace's entries and rebuilds a view-entry array
 * from the result. It also refuses a name already used by another workspace and maps every icon
 * name to a default icon.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen; 
using System.Collections;

namespace ZendeLin
{
    /// <summary>
    /// The template's fields hold no data themselves. Each attribute names the definition member it
    /// stands for; for example, the field views stands for Entries.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
	public class AlfaWorkSpaceTemplate
	{	
		[AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a technical name for the workspace. This name cannot be changed once it has been defined.")]
		public string name;
		[AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a caption for the workspace. This is the default caption that is displayed in the solution interface.")]
		public string caption;
		[AlfaDMember("GUID", "Guid", IsReadOnly = true,  Description = "This attribute cannot be edited.")]
		public string guid;
        /// <summary>
        /// This member is edited through AlfaWorkSpaceDescriptor's collection-editor hooks.
        /// </summary>
        [AlfaDMember("View Sequence", "Entries", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Define the sequence of the page view and configured reports that have been configured for the object view.")]
        public AlfaStrArray views;
		[AlfaDMember("Icon","Picture",ShowInExpand=false, IsEditable=false,HasPicture=true,EditStyle="DropDown",DesignEditorType=AlfaPropGridEditorTypes.IconSelector, Description="Defines the name of the icon (32x32 or 28x28).")]
		public string picture;
		[AlfaDMember("Tech Info","TechInfo",EditInExpand=ExpandEditModes.ReadOnly, DesignTemplate="ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "For Briritor only. This attribute should not be edited.")]
		public int techInfo;
        [AlfaDMember("Visible", "Visible", EditInExpand = ExpandEditModes.ReadOnly, Description = "Select True if the workspace should be displayed in the custom view. Select False if the workspace should not be displayed in the custom view.")]
        public bool bVisible;
        
        [AlfaDMember("Local Settings", "ViewEntry", DesignTemplate = "ZendeLin.AlfaViewEntryTemplate,ZendeLin", Description = "Contains information about the implementation.")]
        public int viewEntry;
        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types")]
        public Visibility visibility;
        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types")]
        public AlfaAccessibility accessibility;
        [AlfaDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
        public bool bCachedDef;
	}

	public class AlfaWorkSpaceDescriptor : AlfaObjDescriptor
	{
		public AlfaWorkSpaceDescriptor(IAlfaPropertyGrid aGrid, AlfaWorkSpaceDef aView, bool bReadOnly)
			: base(aGrid, aView, "Briritor Application Workspace", "ZendeLin.AlfaWorkSpaceTemplate,ZendeLin")
		{
			if (bReadOnly)
				SetMemberEditable("", true);
        }

        /// <summary>
        /// Name is checked before the base change, so a duplicate throws and the previous name
        /// stays.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "Name")
            {
                CheckWorkSpaceName(md, (string)aVal);
            }

            return base.ChangeMember(md, aVal);
        }

        /// <summary>
        /// Looks the name up among all workspaces. No match passes. A match held by a different
        /// workspace throws ArgumentException, and a match on the edited workspace itself goes
        /// through the name check with a length limit of 128.
        /// </summary>
        public void CheckWorkSpaceName(AlfaMemberDescriptor md, string aName)
        {
            AlfaWorkSpaceDef foundWorkSpace = grid.ModelSource.ViewManager.WorkSpaces.FindByName(aName);
            if (foundWorkSpace == null)
                return;
            else
            {
                if (foundWorkSpace != md.Owner.BaseObject)
                    throw new ArgumentException(Tr.Translate("A workspace with the same name already exists."), Tr.Translate("Name"));
                else
                    MMDesignUtils.CheckName(aName, false,128);
            }
        }



        /// <summary>
        /// Entries goes to the editor as returned by the definition's Entries property. Any other
        /// property gets an empty list.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            if (pd.Name == "Entries")
                return ((AlfaWorkSpaceDef)BaseObject).Entries;
            else
                return new AlfaStrArray();
        }

        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "Entries")
            {
                // The editor's result is rebuilt as a new view-entry array. Every item must be a
                // TorlafenViewEntry, or the cast throws.
                AlfaViewEntryArray objArray = new AlfaViewEntryArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    objArray.Add((AlfaViewEntry)resArray[i]);
                }

                return objArray;
            }

            // Properties other than Entries produce no rebuilt value.
            return null;
        }

        /// <summary>
        /// The property descriptor is not consulted, so every icon name resolves through
        /// GetDefaultIcon.
        /// </summary>
        public override AlfaIcon GetIconForValue(string anIconName, AlfaObjPropDescriptor pd)
        {
            return GetDefaultIcon(anIconName);
        }
    }
}
