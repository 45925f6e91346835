/*
 * Declares the design-time template for a button as a long list of public fields with no logic of
 * their own. Each field's AlfaDMember attribute gives it a caption, a key string, an optional
 * group ("User Interface" or "Advanced"), a description and editor settings. It is the only
 * template here whose AlfaClass attribute passes a second argument, true, and the only one with an
 * explicit constructor. access is the only field that sets EditInExpand to All; every other field
 * that sets it uses ReadOnly.
 */
using QuanoLix;
using AlfaCore;
using MibeNor;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;


namespace ZendeLin
{
	[AlfaClass("AlfaDesignTemplate", true)]
	public class AlfaButtonTemplate
    {

        /// <summary>
        /// The empty public parameterless constructor lets the type be created with new
        /// AlfaButtonTemplate(). All fields start at their defaults: null, false, 0 or the enums'
        /// zero value.
        /// </summary>
        public AlfaButtonTemplate() { }

        /// <summary>
        /// aClassName, operation, applyTo, applyToClass, objSelector, inplaceSelector,
        /// selectedClass, editView, wizardView, dataWorkbenchView, viewPrefix, viewSuffix and
        /// shortcut set HasConverter = true, while applyToCategory sets it to false explicitly.
        /// </summary>
        [AlfaDMember("Class", "ClassName", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true)]
        public string aClassName;

        [AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.ReadOnly)]
        public string name;

        [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly)]
        public string caption;

        /// <summary>
        /// Key strings often differ from field names: bCaptionTr is "CaptionTranslatable",
        /// operation is "OperationAsString" and selMode is "MultiSelect". Renaming a field leaves
        /// its key string as written.
        /// </summary>
        [AlfaDMember("Extract Caption for Translation", "CaptionTranslatable", EditInExpand = ExpandEditModes.ReadOnly)]
        public bool bCaptionTr;
        [AlfaDMember("Operation Caption", "OperationCaption", EditInExpand = ExpandEditModes.ReadOnly)]
        public string operCaption;

        /// <summary>
        /// icon is an int with HasPicture = true, chosen through SelectLargeIconDlg. It sets
        /// IsEditable = true alongside ReadOnly expand editing and shares the "User Interface"
        /// group with btnLoc.
        /// </summary>
        [AlfaDMember("Icon", "Picture", EditInExpand = ExpandEditModes.ReadOnly, Group = "User Interface", Description = "Defines the name of the icon.",
            DesignEditorType = AlfaPropGridEditorTypes.SelectLargeIconDlg, IsEditable = true, HasPicture = true)]
        public int icon;

        [AlfaDMember("Button Location", "Location", Description = "Select one of the predefined values.", EditInExpand = ExpandEditModes.ReadOnly, Group = "User Interface")]
        public ButtonLocation btnLoc;

        [AlfaDMember("Access in User Interface", "Access", Description = "", EditInExpand = ExpandEditModes.All, ShowInExpand = true)]
        public ButtonAccessRight access;

        [AlfaDMember("Hint", "Hint", EditInExpand = ExpandEditModes.ReadOnly)]
        public string hint;

        [AlfaDMember("Parameter", "Parameters", EditInExpand = ExpandEditModes.ReadOnly, Group = "Advanced")]
        public string parameters;

        [AlfaDMember("Operation", "OperationAsString", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
        public string operation;

        [AlfaDMember("Operation Info", "OperationInfo", EditInExpand = ExpandEditModes.ReadOnly, Group = "Advanced")]
        public string operationInfo;

        /// <summary>
        /// viewMode sets ShowInExpand = false, as do viewPrefix, viewSuffix and
        /// bIgnoreMultiConfiguration further down.
        /// </summary>
        [AlfaDMember("View Mode", "ViewMode", EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand = false)]
        public string viewMode;

        [AlfaDMember("Button Type", "Type", EditInExpand = ExpandEditModes.ReadOnly, Group = "Advanced")]
        public string buttonType;

        [AlfaDMember("Apply Operation To", "ApplyTo", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
        public string applyTo;

        [AlfaDMember("Apply Operation to Class", "ApplyToClass", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
        public string applyToClass;

        [AlfaDMember("Apply Operation to Category", "ApplyToCategory", HasConverter = false, EditInExpand = ExpandEditModes.ReadOnly)]
        public string applyToCategory;

        [AlfaDMember("Edit after Create", "EditAfterCreate", EditInExpand = ExpandEditModes.ReadOnly)]
        public bool bEditAfterCreate;

        [AlfaDMember("Object Selector", "ObjectSelector", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
        public string objSelector;

        [AlfaDMember("Inplace Selector", "InplaceSelector", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
        public string inplaceSelector;

        [AlfaDMember("Multi-Select", "MultiSelect", EditInExpand = ExpandEditModes.ReadOnly)]
        public bool selMode;

        [AlfaDMember("Selected Class", "SelectedClass", Description = "", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
        public string selectedClass;

        /// <summary>
        /// editView, wizardView, navigateView and dataWorkbenchView share the caption "View" and
        /// the same description and differ only in their key strings. navigateView uses the
        /// ViewSourceEditor instead of setting HasConverter.
        /// </summary>
        [AlfaDMember("View", "View", Description = "Defines the name of the edit/navigate view used to create/access an instance.", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true)]
        public string editView;

        [AlfaDMember("View", "WizardName", Description = "Defines the name of the edit/navigate view used to create/access an instance.", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true)]
        public string wizardView;

        [AlfaDMember("View", "NavigateView", Description = "Defines the name of the edit/navigate view used to create/access an instance.", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.ViewSourceEditor)]
        public string navigateView;

        [AlfaDMember("View", "DataWorkbenchName", Description = "Defines the name of the edit/navigate view used to create/access an instance.", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true)]
        public string dataWorkbenchView;

        /// <summary>
        /// viewPrefix, viewSuffix and bIgnoreMultiConfiguration set no EditInExpand value and
        /// ShowInExpand = false. The two string fields still set HasConverter = true.
        /// </summary>
        [AlfaDMember("View Prefix", "ViewPrefix", Description = "", HasConverter = true, ShowInExpand = false)]
        public string viewPrefix;

        [AlfaDMember("View Suffix", "ViewSuffix", Description = "", HasConverter = true, ShowInExpand = false)]
        public string viewSuffix;

        [AlfaDMember("Ignore Multi Configuration", "IgnoreMultiConfiguration", Description = "", ShowInExpand = false)]
        public bool bIgnoreMultiConfiguration;

        [AlfaDMember("Visible", "Visible", EditInExpand = ExpandEditModes.ReadOnly)]
        public bool bVisible;

        [AlfaDMember("Confirm Message", "ConfirmMessage", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string confirmMessage;

        [AlfaDMember("Disable in Show Mode", "DisableInShowMode", EditInExpand = ExpandEditModes.ReadOnly)]
        public bool bDisableInShowMode;

        [AlfaDMember("Transactional", "Transaction", EditInExpand = ExpandEditModes.ReadOnly, Group = "Advanced")]
        public bool bTransaction;

        [AlfaDMember("Enable Action", "EnableAction", EditInExpand = ExpandEditModes.ReadOnly, Group = "Advanced", Description = "If True, the action handle is called with the flag EnableAction = true.")]
        public bool bEnableAction;

        /// <summary>
        /// itemNames and baseClasses are both AlfaStrArray fields but name different editors.
        /// itemNames uses OrderObjectsDlg for an ordered list, while baseClasses uses the
        /// AlfaStrArray editor.
        /// </summary>
        [AlfaDMember("Menu Items", "MenuItemNames", EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines an ordered list of menu items.", DesignEditorType = AlfaPropGridEditorTypes.OrderObjectsDlg)]
        public AlfaStrArray itemNames;

        [AlfaDMember("Base Classes", "BaseClasses", EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines a list of classes required to open this view.", DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray)]
        public AlfaStrArray baseClasses;

        /// <summary>
        /// js, xmlDef, actionsXml and confirmMessage are free text edited through TextEditor. All
        /// but confirmMessage sit in the "Advanced" group.
        /// </summary>
        [AlfaDMember("Java Script", "JavaScript", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Group = "Advanced")]
        public string js;

        [AlfaDMember("Show Stereotype Dialog", "ShowStereotypeDlg", EditInExpand = ExpandEditModes.ReadOnly, Group = "Advanced",
            Description = "If True, a dialog box will be displayed asking the user to select the stereotype that the new object is based on before the object is created/created as copy.")]
        public bool bShowStereotypeDlg;

        [AlfaDMember("XML Definition", "XmlDef", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
            Description = "For Briritor only.", Group = "Advanced")]
        public string xmlDef;

        [AlfaDMember("Actions - XML", "ActionsXml", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
            Description = "For Briritor only.", Group = "Advanced")]
        public string actionsXml;

        [AlfaDMember("Shortcut", "Shortcut", EditInExpand = ExpandEditModes.ReadOnly, Description = "Defines the keyboard shortcut for the Windows client.(Ctrl+Alt+Shift+B)", HasConverter = true)]
        public string shortcut;

        [AlfaDMember("Rescan After Execution", "RescanAfterExecution", EditInExpand = ExpandEditModes.ReadOnly,
            Description = "For internal use only", Group = "Advanced")]
        public bool bRescanAfterExecution;

        /// <summary>
        /// supportForAlfaBot and access are the two fields in this template that set ShowInExpand =
        /// true.
        /// </summary>
        [AlfaDMember("AlfaBot Usage Instruction", "SupportForAlfaBot", EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand = true)]
        public AlfaBotButtonSupport supportForAlfaBot;

        [AlfaDMember("File Extensions", "FileExt", EditInExpand = ExpandEditModes.ReadOnly, Description = "For internal use only", Group = "Advanced")]
        public string fileExt;

        [AlfaDMember("Stereotypes", "StereotypesDesign", EditInExpand = ExpandEditModes.ReadOnly, Group = "Advanced")]
        public bool Stereotypes;

        //---- inherited properties ----
        #region Inherited properties

        [AlfaDMember("Assembly", "AssemblyName", IsEditable = false)]
        public string assembly;

        /// <summary>
        /// assembly and assemblyClass set IsEditable = false and no expand settings. assemblyClass
        /// also gives the string "ButtonCodeHandler" as its CodeClassType.
        /// </summary>
        [AlfaDMember("Assembly Class", "AssemblyClass", IsEditable = false, CodeClassType = "ButtonCodeHandler")]
        public string assemblyClass;
        #endregion

    } //class TorlafenButtonTemplate
}
