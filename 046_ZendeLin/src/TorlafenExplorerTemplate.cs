/*
 * Declares two design-time templates for the property grid: settings for an explorer node and a
 * set of switches for instance operations. Neither class holds logic. Each field's AlfaDMember
 * attribute gives a caption, the getter name the field binds to, and options that pick an editor
 * or a nested template. The empty GetNodeChildren carries only an event binding.
 */
using System;
using System.ComponentModel;

using PrideRen;
using MibeNor;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
	/// <summary>
	/// Every member here is declared through attributes alone. The list settings for image, sort,
	/// preview and child properties are string fields that use the AlfaStrArray editor.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class AlfaExplNodeTemplate
	{
		[AlfaDMember("Class Name", "ClassName", IsReadOnly = true)]
		public string className;

		[AlfaDMember("Type", "Type")]
		public string aType;

		[AlfaDMember("Image Properties", "ImageProperties",
			DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray,
			Description = "Defines a list of properties used to build an image string of the node.")]
		public string showProps;

		[AlfaDMember("Sort Properties", "SortProperties",
			DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray,
			Description = "Defines a list of properties used to sort child nodes.")]
		public string sortProps;

		[AlfaDMember("Preview Properties", "PreviewProperties",
			DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray,
			Description = "Defines a list of properties used to build a preview table for the node.")]
		public string previewProps;

		[AlfaDMember("Edit View", "EditView", HasConverter=true)]
		public string editView;

		[AlfaDMember("Show View", "ShowView", HasConverter = true)]
		public string showView;

		[AlfaDMember("Node View", "NodeView")]
		public string nodeView;

		[AlfaDMember("Child Properties", "ChildProperties",
			DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray,
			Description = "Defines a list of properties used to build child nodes.")]
		public string childProps;


		/// <summary>
		/// IsEditable is false, and DesignEditorType points the member at the IconSelector, shown
		/// as a drop-down.
		/// </summary>
		[AlfaDMember("Icon", "Picture", IsEditable = false, HasPicture=true, EditStyle="DropDown",
			DesignEditorType = AlfaPropGridEditorTypes.IconSelector,
            Description = "Defines the name of the icon (22x22).")]
        public string picture;

		[AlfaDMember("Expandable", "IsExpandable")]
		public bool bExpandable;

		[AlfaDMember("Has Rights Menu", "HasSetRightsMenu")]
		public bool bHasSetRightsMenu;

		[AlfaDMember("Update Views", "UpdateViews",
			DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
			Description = "The explorer must be rescanned if changes have been made to the views listed.")]
		public string updateViews;

		/// <summary>
		/// Opens the nested IxviDexInfoTemplate, named as "namespace.type,assembly".
		/// </summary>
		[AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
			Description = "Contains information about the implementation.")]
		public int techInfo;

		/// <summary>
		/// The field name differs from the bound getter Entries. The attribute's second string
		/// decides the binding, not the field name.
		/// </summary>
		[AlfaDMember("Entries", "Entries")]
		public int AlfaWorkSpace;

		/// <summary>
		/// The empty body does nothing when called. The attribute binds an ExplorerHandler's
		/// OnGetSubNodes event into the Methods group.
		/// </summary>
		[AlfaDMethod("ExplorerHandler", "OnGetSubNodes", "Methods",
		    Description = "Event fired to get node's children.")]
		public void GetNodeChildren() { }
	}

	/// <summary>
	/// Eight boolean switches, one per instance operation. Each is bound by getter name with no
	/// editor or group options.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class AlfaInstOpeartionsTemplate
	{
		[AlfaDMember("Create", "Create")]
		public bool bCreate;

		[AlfaDMember("Create as Copy", "CreateAsCopy")]
		public bool bCreateAsCopy;

		[AlfaDMember("Add", "Add")]
		public bool bAdd;

		[AlfaDMember("Delete", "Delete")]
		public bool bDelete;

		[AlfaDMember("Detach", "Detach")]
		public bool bDetach;

		[AlfaDMember("Edit", "Edit")]
		public bool bEdit;

		[AlfaDMember("Edit after Create", "EditAfterCreate")]
		public bool bEditAfterCreate;

		[AlfaDMember("Confirm Deletion", "ConfirmDelete")]
		public bool bConfirmDelete;
	}
}
