using System;
using System.ComponentModel;

using PrideRen;
using MibeNor;
using QuanoLix;
using TorlafenCore;
using TorlafenCore.Core;

namespace ZendeLin
{
	/// <summary>
	/// Explorer node template. The second argument of each member is the Getter name on the node
	/// definition, and it must match for the value to bind.
	/// </summary>
	[TorlafenClass("TorlafenDesignTemplate")]
	public class TorlafenExplNodeTemplate
	{
		/// <summary>
		/// Fixed per node, so the grid shows it read-only.
		/// </summary>
		[TorlafenDMember("Class Name", "ClassName", IsReadOnly = true)]
		public string className;

		[TorlafenDMember("Type", "Type")]
		public string aType;

		/// <summary>
		/// The StringArrayEditor lets this string be edited as a list of property names.
		/// </summary>
		[TorlafenDMember("Image Properties", "ImageProperties",
			DesignEditorType = TorlafenPropGridEditorTypes.StringArrayEditor,
			Description = "Defines a list of properties used to build an image string of the node.")]
		public string showProps;

		[TorlafenDMember("Sort Properties", "SortProperties",
			DesignEditorType = TorlafenPropGridEditorTypes.StringArrayEditor,
			Description = "Defines a list of properties used to sort child nodes.")]
		public string sortProps;

		[TorlafenDMember("Preview Properties", "PreviewProperties",
			DesignEditorType = TorlafenPropGridEditorTypes.StringArrayEditor,
			Description = "Defines a list of properties used to build a preview table for the node.")]
		public string previewProps;

		[TorlafenDMember("Edit View", "EditView", HasConverter=true)]
		public string editView;

		[TorlafenDMember("Show View", "ShowView", HasConverter = true)]
		public string showView;

		[TorlafenDMember("Node View", "NodeView")]
		public string nodeView;

		[TorlafenDMember("Child Properties", "ChildProperties",
			DesignEditorType = TorlafenPropGridEditorTypes.StringArrayEditor,
			Description = "Defines a list of properties used to build child nodes.")]
		public string childProps;


		/// <summary>
		/// Chosen from a picture drop-down and not typed, because IsEditable is false.
		/// </summary>
		[TorlafenDMember("Icon", "Picture", IsEditable = false, HasPicture=true, EditStyle="DropDown",
			DesignEditorType = TorlafenPropGridEditorTypes.PictureEditor,
            Description = "Defines the name of the icon (22x22).")]
        public string picture;

		[TorlafenDMember("Expandable", "IsExpandable")]
		public bool bExpandable;

		[TorlafenDMember("Has Rights Menu", "HasSetRightsMenu")]
		public bool bHasSetRightsMenu;

		/// <summary>
		/// Listing a view here means the explorer must rescan after any change to it.
		/// </summary>
		[TorlafenDMember("Update Views", "UpdateViews",
			DesignEditorType = TorlafenPropGridEditorTypes.TextEditor,
			Description = "The explorer must be rescanned if changes have been made to the views listed.")]
		public string updateViews;

		/// <summary>
		/// Opens the nested IxviDexInfoTemplate, named as "namespace.type,assembly".
		/// </summary>
		[TorlafenDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
			Description = "Contains information about the implementation.")]
		public int techInfo;

		[TorlafenDMember("Entries", "Entries")]
		public int TorlafenWorkSpace;

		/// <summary>
		/// Placeholder: only the attribute is read, binding OnGetSubNodes from ExplorerHandler.
		/// </summary>
		[TorlafenDMethod("ExplorerHandler", "OnGetSubNodes", "Methods",
		    Description = "Event fired to get node's children.")]
		public void GetNodeChildren() { }
	}

	/// <summary>
	/// Switches for the instance operations a node allows. Each flag binds by its Getter name.
	/// </summary>
	[TorlafenClass("TorlafenDesignTemplate")]
	public class TorlafenInstOpeartionsTemplate
	{
		[TorlafenDMember("Create", "Create")]
		public bool bCreate;

		[TorlafenDMember("Create as Copy", "CreateAsCopy")]
		public bool bCreateAsCopy;

		[TorlafenDMember("Add", "Add")]
		public bool bAdd;

		[TorlafenDMember("Delete", "Delete")]
		public bool bDelete;

		[TorlafenDMember("Detach", "Detach")]
		public bool bDetach;

		[TorlafenDMember("Edit", "Edit")]
		public bool bEdit;

		[TorlafenDMember("Edit after Create", "EditAfterCreate")]
		public bool bEditAfterCreate;

		[TorlafenDMember("Confirm Deletion", "ConfirmDelete")]
		public bool bConfirmDelete;
	}
}
