using QuanoLix;
using TorlafenCore;
using ZendeLin.Class_AETO;
using MibeNor;
using Gudu.SqlParser;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;


namespace ZendeLin
{
	/// <summary>
	/// Design template describing the editable attributes of a toolbar button; each field's
	/// attribute supplies the grid caption and the property name it maps to.
	/// </summary>
	[TorlafenClass("TorlafenDesignTemplate", true)]
	public class TorlafenButtonTemplate
    {

        /// <summary>
        /// Parameterless constructor kept so the template can be created without arguments.
        /// </summary>
        public TorlafenButtonTemplate() { }

        /// <summary>
        /// HasConverter marks fields whose grid value is supplied through a converter rather than
        /// typed freely.
        /// </summary>
        [TorlafenDMember("Class", "ClassName", EditInExpand = ExpandEditModes.AUTO, HasConverter = true)]
        public string aClassName;

        [TorlafenDMember("(Name)", "Name", EditInExpand = ExpandEditModes.AUTO)]
        public string name;

        [TorlafenDMember("Caption", "Caption", EditInExpand = ExpandEditModes.AUTO)]
        public string caption;

        [TorlafenDMember("Extract Caption for Translation", "CaptionTranslatable", EditInExpand = ExpandEditModes.AUTO)]
        public bool bCaptionTr;
        /// <summary>
        /// Second string here is the mapped property name; it must match the target property, not
        /// the display caption.
        /// </summary>
        [TorlafenDMember("Operation Caption", "OperationCaption", EditInExpand = ExpandEditModes.AUTO)]
        public string operCaption;

        /// <summary>
        /// Stored as an int, not a name; the Icon32 editor and HasPicture let the grid show the
        /// picture for that value.
        /// </summary>
        [TorlafenDMember("Icon", "Picture", EditInExpand = ExpandEditModes.AUTO, Group = "User Interface", Description = "Defines the name of the icon.",
            DesignEditorType = TorlafenPropGridEditorTypes.Icon32, IsEditable = true, HasPicture = true)]
        public int icon;

        [TorlafenDMember("Button Location", "Location", Description = "Select one of the predefined values.", EditInExpand = ExpandEditModes.AUTO, Group = "User Interface")]
        public ButtonLocation btnLoc;

        /// <summary>
        /// Edited vertically in the expanded view and always shown there, unlike most button fields
        /// which use AUTO.
        /// </summary>
        [TorlafenDMember("Access in User Interface", "Access", Description = "", EditInExpand = ExpandEditModes.VERTEDIT, ShowInExpand = true)]
        public ButtonAccessRight access;

        [TorlafenDMember("Hint", "Hint", EditInExpand = ExpandEditModes.AUTO)]
        public string hint;

        [TorlafenDMember("Parameter", "Parameters", EditInExpand = ExpandEditModes.AUTO, Group = "Advanced")]
        public string parameters;

        /// <summary>
        /// Maps to OperationAsString, so the operation is edited as text through a converter.
        /// </summary>
        [TorlafenDMember("Operation", "OperationAsString", HasConverter = true, EditInExpand = ExpandEditModes.AUTO)]
        public string operation;

        [TorlafenDMember("Operation Info", "OperationInfo", EditInExpand = ExpandEditModes.AUTO, Group = "Advanced")]
        public string operationInfo;

        [TorlafenDMember("View Mode", "ViewMode", EditInExpand = ExpandEditModes.AUTO, ShowInExpand = false)]
        public string viewMode;

        [TorlafenDMember("Button Type", "Type", EditInExpand = ExpandEditModes.AUTO, Group = "Advanced")]
        public string buttonType;

        [TorlafenDMember("Apply Operation To", "ApplyTo", HasConverter = true, EditInExpand = ExpandEditModes.AUTO)]
        public string applyTo;

        [TorlafenDMember("Apply Operation to Class", "ApplyToClass", HasConverter = true, EditInExpand = ExpandEditModes.AUTO)]
        public string applyToClass;

        /// <summary>
        /// Unlike ApplyTo and ApplyToClass, this field has no converter and is typed as plain text.
        /// </summary>
        [TorlafenDMember("Apply Operation to Category", "ApplyToCategory", HasConverter = false, EditInExpand = ExpandEditModes.AUTO)]
        public string applyToCategory;

        [TorlafenDMember("Edit after Create", "EditAfterCreate", EditInExpand = ExpandEditModes.AUTO)]
        public bool bEditAfterCreate;

        [TorlafenDMember("Object Selector", "ObjectSelector", HasConverter = true, EditInExpand = ExpandEditModes.AUTO)]
        public string objSelector;

        [TorlafenDMember("Inplace Selector", "InplaceSelector", HasConverter = true, EditInExpand = ExpandEditModes.AUTO)]
        public string inplaceSelector;

        [TorlafenDMember("Multi-Select", "MultiSelect", EditInExpand = ExpandEditModes.AUTO)]
        public bool selMode;

        [TorlafenDMember("Selected Class", "SelectedClass", Description = "", HasConverter = true, EditInExpand = ExpandEditModes.AUTO)]
        public string selectedClass;

        [TorlafenDMember("View", "View", Description = "Defines the name of the edit/navigate view used to create/access an instance.", EditInExpand = ExpandEditModes.AUTO, HasConverter = true)]
        public string editView;

        /// <summary>
        /// Four fields share the caption "View" but map to View, WizardName, NavigateView and
        /// DataWorkbenchName; they differ only by the mapped name.
        /// </summary>
        [TorlafenDMember("View", "WizardName", Description = "Defines the name of the edit/navigate view used to create/access an instance.", EditInExpand = ExpandEditModes.AUTO, HasConverter = true)]
        public string wizardView;

        /// <summary>
        /// The only one of the four view fields with its own NavigateView editor instead of a
        /// converter.
        /// </summary>
        [TorlafenDMember("View", "NavigateView", Description = "Defines the name of the edit/navigate view used to create/access an instance.", EditInExpand = ExpandEditModes.AUTO, DesignEditorType = TorlafenPropGridEditorTypes.NavigateView)]
        public string navigateView;

        [TorlafenDMember("View", "DataWorkbenchName", Description = "Defines the name of the edit/navigate view used to create/access an instance.", EditInExpand = ExpandEditModes.AUTO, HasConverter = true)]
        public string dataWorkbenchView;

        /// <summary>
        /// Prefix, suffix and Ignore Multi Configuration are hidden from the expanded view.
        /// </summary>
        [TorlafenDMember("View Prefix", "ViewPrefix", Description = "", HasConverter = true, ShowInExpand = false)]
        public string viewPrefix;

        [TorlafenDMember("View Suffix", "ViewSuffix", Description = "", HasConverter = true, ShowInExpand = false)]
        public string viewSuffix;

        [TorlafenDMember("Ignore Multi Configuration", "IgnoreMultiConfiguration", Description = "", ShowInExpand = false)]
        public bool bIgnoreMultiConfiguration;

        [TorlafenDMember("Visible", "Visible", EditInExpand = ExpandEditModes.AUTO)]
        public bool bVisible;

        [TorlafenDMember("Confirm Message", "ConfirmMessage", EditInExpand = ExpandEditModes.AUTO, DesignEditorType = TorlafenPropGridEditorTypes.MultiTextEditor)]
        public string confirmMessage;

        [TorlafenDMember("Disable in Show Mode", "DisableInShowMode", EditInExpand = ExpandEditModes.AUTO)]
        public bool bDisableInShowMode;

        [TorlafenDMember("Transactional", "Transaction", EditInExpand = ExpandEditModes.AUTO, Group = "Advanced")]
        public bool bTransaction;

        [TorlafenDMember("Enable Action", "EnableAction", EditInExpand = ExpandEditModes.AUTO, Group = "Advanced", Description = "If True, the action handle is called with the flag EnableAction = true.")]
        public bool bEnableAction;

        /// <summary>
        /// OrderedNameList keeps the sequence the user sets, so item order is significant here,
        /// unlike Base Classes which uses NameList.
        /// </summary>
        [TorlafenDMember("Menu Items", "MenuItemNames", EditInExpand = ExpandEditModes.AUTO, Description = "Defines an ordered list of menu items.", DesignEditorType = TorlafenPropGridEditorTypes.OrderedNameList)]
        public TorlafenStrArray itemNames;

        [TorlafenDMember("Base Classes", "BaseClasses", EditInExpand = ExpandEditModes.AUTO, Description = "Defines a list of classes required to open this view.", DesignEditorType = TorlafenPropGridEditorTypes.NameList)]
        public TorlafenStrArray baseClasses;

        [TorlafenDMember("Java Script", "JavaScript", EditInExpand = ExpandEditModes.AUTO, DesignEditorType = TorlafenPropGridEditorTypes.MultiTextEditor, Group = "Advanced")]
        public string js;

        [TorlafenDMember("Show Stereotype Dialog", "ShowStereotypeDlg", EditInExpand = ExpandEditModes.AUTO, Group = "Advanced",
            Description = "If True, a dialog box will be displayed asking the user to select the stereotype that the new object is based on before the object is created/created as copy.")]
        public bool bShowStereotypeDlg;

        [TorlafenDMember("XML Definition", "XmlDef", EditInExpand = ExpandEditModes.AUTO, DesignEditorType = TorlafenPropGridEditorTypes.MultiTextEditor,
            Description = "For Briritor only.", Group = "Advanced")]
        public string xmlDef;

        [TorlafenDMember("Actions - XML", "ActionsXml", EditInExpand = ExpandEditModes.AUTO, DesignEditorType = TorlafenPropGridEditorTypes.MultiTextEditor,
            Description = "For Briritor only.", Group = "Advanced")]
        public string actionsXml;

        [TorlafenDMember("Shortcut", "Shortcut", EditInExpand = ExpandEditModes.AUTO, Description = "Defines the keyboard shortcut for the Windows client.(Ctrl+Alt+Shift+B)", HasConverter = true)]
        public string shortcut;

        [TorlafenDMember("Rescan After Execution", "RescanAfterExecution", EditInExpand = ExpandEditModes.AUTO,
            Description = "For internal use only", Group = "Advanced")]
        public bool bRescanAfterExecution;

        [TorlafenDMember("TorlafenBot Usage Instruction", "SupportForTorlafenBot", EditInExpand = ExpandEditModes.AUTO, ShowInExpand = true)]
        public TorlafenBotButtonSupport supportForTorlafenBot;

        [TorlafenDMember("File Extensions", "FileExt", EditInExpand = ExpandEditModes.AUTO, Description = "For internal use only", Group = "Advanced")]
        public string fileExt;

        [TorlafenDMember("Stereotypes", "StereotypesDesign", EditInExpand = ExpandEditModes.AUTO, Group = "Advanced")]
        public bool Stereotypes;

        //---- inherited properties ----
        #region Inherited properties

        [TorlafenDMember("Assembly", "AssemblyName", IsEditable = false)]
        public string assembly;

        /// <summary>
        /// Not editable; CodeClassType ties this field to ButtonCodeHandler code classes.
        /// </summary>
        [TorlafenDMember("Assembly Class", "AssemblyClass", IsEditable = false, CodeClassType = "ButtonCodeHandler")]
        public string assemblyClass;
        #endregion

    } //class TorlafenButtonTemplate
}
