/*
 * Declares the top-level settings of a whole wizard as attribute metadata. These cover identity
 * (name, type, guid, class), assembly and handler class, header caption and format, window size,
 * navigation and check behaviour, rights, accessibility, visibility, a help link and the ordered
 * steps collection. Each public field carries an AlfaDMember attribute with a label, a key string
 * and hints such as EditInExpand, HasConverter or IsEditable. The methods have empty bodies, so
 * they add nothing beyond whatever attributes they carry.
 */
using System;
using QuanoLix;
using System.ComponentModel;
using AlfaCore;
using System.Reflection;
using PrideRen;

namespace ZendeLin
{
  [AlfaClass("AlfaDesignTemplate")]
  public class AlfaWizardDefTemplate
  {
    public AlfaWizardDefTemplate()
    {
    }
        /// <summary>
        /// Only five fields here set EditInExpand All: name, exitButtonName, caption, comment and
        /// AutomatedHelpIndex. Most others are ReadOnly, and guid, techComment, accessibility,
        /// visibility and bCachedDef set no EditInExpand.
        /// </summary>
        [AlfaDMember("(Name)", "Name", Description = "Edit the technical name of the wizard.", EditInExpand = ExpandEditModes.All)]
        public string name;
        [AlfaDMember("Type", "Type", EditInExpand = ExpandEditModes.ReadOnly)]
        public QuanoLix.AlfaWizardType type;
        /// <summary>
        /// The guid field is the only one in this class marked IsReadOnly, and it is also kept out
        /// of the expand view with ShowInExpand false.
        /// </summary>
        [AlfaDMember("GUID", "Guid", IsReadOnly=true, ShowInExpand=false)]
        public string guid;
        /// <summary>
        /// The className, group and DecisionTreeName strings set HasConverter true. Per the
        /// className description, check entries of this wizard may also run as validation rules for
        /// objects of that class.
        /// </summary>
        [AlfaDMember("Class Name", "ClassName", Description = "Displays the base object class of the wizard. Any wizard check entries defined for this wizard may be executed as validation rules for objects of this object class in the context of the Execute Object Validation on Access functionality.", EditInExpand = ExpandEditModes.ReadOnly, HasConverter=true)]
        public string className;
        /// <summary>
        /// Like steps, the assembly and assemblyClass fields pair IsEditable false with
        /// EditInExpand ReadOnly, so the grid is told not to edit them.
        /// </summary>
        [AlfaDMember("Assembly", "AssemblyName", Description = "For Briritor only. This attribute should not be edited.", IsEditable = false, EditInExpand = ExpandEditModes.ReadOnly)]
        public string assembly;
        /// <summary>
        /// CodeClassType "WizardHandler" matches the first argument of every AlfaDMethod attribute
        /// in these templates. Change that string everywhere together or the match is lost.
        /// </summary>
        [AlfaDMember("Assembly Class", "AssemblyClass", CodeClassType="WizardHandler", Description = "For Briritor only. This attribute should not be edited.", EditInExpand = ExpandEditModes.ReadOnly,IsEditable = false)]
        public string assemblyClass;
        [AlfaDMember("Exit Button Alias", "ExitButtonName", Description = "Enter the text that should appear on the wizard’s Exit button. The text you define here will replace the word Exit.", EditInExpand = ExpandEditModes.All)]
        public string exitButtonName;
        /// <summary>
        /// Per its description, the value has two lines: a comma-separated property list, then a
        /// header line with each property in braces. For example, Number,Name followed by {Number}
        /// {Name}. This class does not check that shape.
        /// </summary>
        [AlfaDMember("Format String", "FormatString", Description = "Define the information to display about the object in the header of the wizard (for example, the identification number, name, and version of the object). In the text editor, enter a comma-separated list of the standard or custom properties to use in the format string on the first line. On the next line, define the content that should be displayed in the header of the wizard. All attributes in the second line must be enclosed in brackets: {attribute} and correctly spelled.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = ExpandEditModes.ReadOnly)]
        public string formatStr;
        [AlfaDMember("Caption", "Caption", Description = "Enter a caption for the wizard. The caption will be displayed in the header of the wizard.", EditInExpand = ExpandEditModes.All)]
        public string caption;
        [AlfaDMember("Group", "Group", Description = "Enter the name of a wizard group to create a new group and assign the selected wizard to it. The new wizard group will automatically be added to the explorer. Or select an existing wizard group in the drop-down list to assign the selected wizard to it.", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
        public string group;
        /// <summary>
        /// The keys "Width" and "Height" differ from the field names minWidth and minHeight. Both
        /// ints sit in Group Graphic and are 0 when unset, and their descriptions name 825 and 740
        /// as lower bounds that no code here applies.
        /// </summary>
        [AlfaDMember("Width", "Width", Description = "Enter the width of the wizard in pixels. The default width of 825 pixels ensures that all buttons are correctly visualized at the bottom of the wizard. Any value below 825 will be ignored.", Group="Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
        public int minWidth;
        [AlfaDMember("Height", "Height", Description = "Enter the height of the wizard in pixels. The default height of 740 pixels ensures that the wizard can be viewed in SVGA monitors. Any value below 740 will be ignored.", Group="Graphic", EditInExpand = ExpandEditModes.ReadOnly)]
        public int minHeight;
        /// <summary>
        /// Every bool field except bCachedDef is EditInExpand ReadOnly. An unset bool is false,
        /// which matches the default named in this field's description.
        /// </summary>
        [AlfaDMember("Execute Post-Conditions on Back Moves", "DoCheckOnBack", Description = "Enter True if post-conditions must be fulfilled for a current wizard step in order to return to the preceding wizard step when the Back button is clicked in the wizard. Enter False if the wizard post-conditions must not be fulfilled in order to return to the preceding wizard step via the Back button. The default value is False.", EditInExpand = ExpandEditModes.ReadOnly)]
        public bool bDoCheckOnBack;
        [AlfaDMember("Execute Post-Conditions in the Transaction of the Wizard Step", "DoCheckInTransaction", Description = "", EditInExpand = ExpandEditModes.ReadOnly)]
        public bool bDoCheckInTransaction;
        [AlfaDMember("Show Wizard Steps Combo-Box", "ShowSteps", Description = "Enter True if the Go To Step functionality is displayed in the wizard. Enter False if the Go To Step functionality should not be displayed in the wizard.", EditInExpand = ExpandEditModes.ReadOnly)]
        public bool bShowSteps;
        [AlfaDMember("Show Comments Panel", "ShowCommentsPanel", Description = "Enter True if the header of the wizard should be displayed The header can be configured to contain such information such as the step name, step comments, etc. Enter False if the header of the wizard should not be displayed at all.", EditInExpand = ExpandEditModes.ReadOnly)]
        public bool bShowCommentsPanel;
        /// <summary>
        /// Per the description, the order of this collection is the step sequence. It is edited
        /// only through a CollectionEditor with IsEditable false, like the arrays in
        /// AlfaWizardStepPreActionsTemplate and its sibling templates.
        /// </summary>
        [AlfaDMember("Steps", "Steps", Description = "Order the sequence of the views that have been assigned to the wizard.", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = false, DesignEditorType=AlfaPropGridEditorTypes.CollectionEditor)]
        public AlfaWizardStepArray steps;
        /// <summary>
        /// The label is Description but the key is "Comment", while techComment below is keyed
        /// "TechComment", so match on the key.
        /// </summary>
        [AlfaDMember("Description", "Comment", Description = "Enter text in order to provide technical information about the wizard.", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string comment;
        [AlfaDMember("Technical Comment", "TechComment", Description = "Specify a comment for the wizard.")]
        public string techComment;
        /// <summary>
        /// The techInfo field is an int whose DesignTemplate names another template as
        /// "Namespace.Type,Assembly" text. The compiler does not check that string, so renaming the
        /// type or assembly means editing it here and in AlfaWizardStepTemplate.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "Contains information about the implementation.", EditInExpand = ExpandEditModes.ReadOnly)]
        public int techInfo;
        /// <summary>
        /// This is the only field in this class with an Accessibilities argument, set to
        /// QuanoLix.Accessibilities.All.
        /// </summary>
        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.", Accessibilities = QuanoLix.Accessibilities.All)]
        public QuanoLix.AlfaAccessibility accessibility;
        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public QuanoLix.Visibility visibility;
        [AlfaDMember("Check Rights", "CheckRights", Description = "Enter True if the wizard should check the permissions rights for the objects managed by the wizard. Enter False if the wizard should not check the permissions rights for the objects managed by the wizard.", EditInExpand = ExpandEditModes.ReadOnly)]
        public bool bCheckRights;
        [AlfaDMember("Has Back Button", "HasBackButton", Description = "Select True if the Back button should be displayed in the wizard. The Back button allows the user to return to the preceding wizard step. Enter False if the Back button should not be displayed.", EditInExpand = ExpandEditModes.ReadOnly)]
        public bool bHasBackButton;
        [AlfaDMethod("WizardHandler", "OnEnter", "Methods", Description = "Event fired before wizard is shown.")]
        [AlfaDMember("Cached Definition", "CachedDef", ShowInExpand=false)]
        public bool bCachedDef;
        [AlfaDMember("Decision Tree Name", "DecisionTreeName", Description = "Displays the decision tree part of the wizard.", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true)]
        public string DecisionTreeName;

        /// <summary>
        /// This is the only field in Group "Custom Help". It is a free-text string whose
        /// description expects an external help address, and nothing here validates it.
        /// </summary>
        [AlfaDMember("Automated Assistant URL", "AutomatedHelpIndex", Group = "Custom Help",
            Description = "Enter an external URL to configure the automated online Help for the object. For example http://urlname/main.html.",
            EditInExpand = ExpandEditModes.All)]
        public string AutomatedHelpIndex;

    /// <summary>
    /// OnExit has an empty body and carries no attribute of its own.
    /// </summary>
    public void OnExit()
    {
    }

    [AlfaDMethod("WizardHandler", "OnExit", "Methods", Description = "Event fired before exit wizard.")]
    public void OnEnter()
    {
    }

    /// <summary>
    /// The event key matches the method name, and the handler type is again "WizardHandler". The
    /// body is empty.
    /// </summary>
    [AlfaDMethod("WizardHandler", "OnGetStepBaseRef", "Methods", Description = "Event fired before wizard enters the step.")]
    public void OnGetStepBaseRef()
    {
    }
  }
}
