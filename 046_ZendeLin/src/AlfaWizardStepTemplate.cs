/*
 * Declares the settings of one wizard step as attribute metadata. These cover what the step shows
 * (type, view, page, custom editor), how its caption and header look, which class properties stay
 * available, whether it is read-only, how a different base object is found by query, and its
 * nested sub-steps. Every field is public with an AlfaDMember attribute, and the class has only an
 * empty constructor. Nearly all fields are EditInExpand ReadOnly; techComment, xmlDef and techInfo
 * set no EditInExpand. The steps field holds QuanoLix.AlfaWizardStepArray, so a step can contain
 * sub-steps.
 */
using System;
using QuanoLix;
using MibeNor;
using System.Drawing;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
  [AlfaClass("AlfaDesignTemplate")]
  public class AlfaWizardStepTemplate
  {
    public AlfaWizardStepTemplate()
    {
    }
        [AlfaDMember("(Name)", "Name", Description = "Enter a technical name for the wizard step.", EditInExpand = ExpandEditModes.ReadOnly)]
        public string name;
        /// <summary>
        /// The className, stepType, view, page and customEditor fields set HasConverter true. Per
        /// their descriptions, the valid choices for view and page depend on stepType, so they
        /// change when stepType changes.
        /// </summary>
        [AlfaDMember("Class Name", "ClassName", Description = "Select class name (stereotype).", EditInExpand = ExpandEditModes.ReadOnly, HasConverter=true)]
        public string className;
        [AlfaDMember("Caption", "Caption", Description = "Enter a caption for the wizard step. The caption is displayed on the header of the wizard step. If the wizard step is an editor, the caption will be displayed as well as the tab name (<Caption / TabName>). The caption you define here will replace the default name of standard and custom editors, standard Briritor views, as well as the caption defined for configured reports.", Group="Caption", EditInExpand = ExpandEditModes.ReadOnly)]
        public string caption;
        /// <summary>
        /// Per the description, View lets view name a standard page view, and Editor lets view name
        /// an editor and customEditor a custom one. Report makes view a query-based report.
        /// bTabAsStep only matters for Editor.
        /// </summary>
        [AlfaDMember("Wizard Step Type", "StepType", Description = "Define the type of wizard step. If you select View, you can specify a standard Briritor page view in the View attribute. If you select Editor, you can specify an editor in the View attribute and, if necessary, a custom editor in the Custom Editor attribute. If you select Report, you can specify a query-based configured report in the View attribute.", EditInExpand = ExpandEditModes.ReadOnly, HasConverter=true)]
        public QuanoLix.AlfaWizardStepType stepType;
        [AlfaDMember("View", "View", HasConverter=true, Description = "Select the wizard step to implement for the selected wizard. The options that you can select from will depend on the value defined for the Step Type attribute.", EditInExpand = ExpandEditModes.ReadOnly)]
        public string view;
        /// <summary>
        /// Per the description, an empty page means every tab of the editor is shown; a value hides
        /// all other tabs.
        /// </summary>
        [AlfaDMember("Page", "Page", HasConverter=true, Description = "Select the tabbed page of a standard/custom editor to display for a wizard step of type Editor. All other tabbed pages will be hidden. If no value is selected, then all tabbed pages defined for the standard/custom editor will be displayed.", EditInExpand = ExpandEditModes.ReadOnly)]
        public string page;
        /// <summary>
        /// This uses the CheckObjectsDlg editor with IsEditable true, like the check template's
        /// property field. Per its description it overrides the user profile's excluded properties
        /// for this step.
        /// </summary>
        [AlfaDMember("Override Property Exceptions", "BaseProperties", Description = "Select the class properties that must be available in the wizard view. This setting overrides the Excluded Property attribute of the class setting associated with the user profile.", IsEditable = true, EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType= AlfaPropGridEditorTypes.CheckObjectsDlg)]
        public QuanoLix.AlfaClassLocalSettingsArray baseProps;
        /// <summary>
        /// The caption, captionSuffix and captionColor fields share Group "Caption".
        /// </summary>
        [AlfaDMember("Caption Step Suffix", "CaptionSuffix", Description = "Caption suffix to add to the wizard step caption. ", Group="Caption", EditInExpand = ExpandEditModes.ReadOnly)]
        public string captionSuffix;

        /// <summary>
        /// System.Drawing.ColorConverter turns a Color into text and back, for example a known name
        /// such as Red. An unset Color field equals Color.Empty.
        /// </summary>
        [AlfaDMember("Caption Step Color", "CaptionColor", Description = "The color to display the optional wizard step caption. ", ConverterType=typeof(System.Drawing.ColorConverter), Group="Caption", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType=AlfaPropGridEditorTypes.ColorEditor)]
        public Color captionColor;
        [AlfaDMember("Custom Editor", "CustomEditor", Description = "Select a custom editor to include in the wizard step.", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
        public string customEditor;
        [AlfaDMember("Description", "Comment", Description = "Enter text providing users with instructions for this wizard step. The instructions are displayed on the header of the wizard step.", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string comment;
        [AlfaDMember("Technical Comment", "TechComment", Description = "Specify a comment for the wizard step.")]
        public string techComment;
        /// <summary>
        /// The xmlDef field is a TextEditor string kept out of the expand view with no description,
        /// and nothing in this class parses it.
        /// </summary>
        [AlfaDMember("XML Definition", "XmlDef", ShowInExpand=false, DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
        public string xmlDef;
        /// <summary>
        /// Per its description, the value holds XHTML with one block per language wrapped in
        /// numeric language tags. This class stores it as a single string and does not parse it.
        /// </summary>
        [AlfaDMember("Header HTML", "HeaderHtml", Description = "Enter the text as XHTML code for the header of the wizard step. If you require the HTML description in additional languages for your user community, you must define each language text within the correct language tags. Please use the following tags: <1033>ENGLISH</1033> or <1031>DEUTSCH</1031>.",DesignEditorType=AlfaPropGridEditorTypes.TextEditor, EditInExpand=ExpandEditModes.ReadOnly)]
        public string headerHtml;
        /// <summary>
        /// The check template's page field depends on this flag: when it is true and stepType is
        /// Editor, check entries must name the tab they apply to.
        /// </summary>
        [AlfaDMember("Tab as Separate Step", "TabAsStep", Description = "Select True if each tab in the editor should be configured as a separate wizard step in the wizard process. Select False if all tabs in the editor should be configured as one wizard step. This attribute is only relevant if Editor is selected in the Step Type attribute.", EditInExpand = ExpandEditModes.ReadOnly)]
        public bool bTabAsStep;
        [AlfaDMember("Cancel Button Hint", "ExitButtonHint", Description = "Hint to display in the cancel button for the current wizard step.", EditInExpand=ExpandEditModes.ReadOnly)]
        public string bExitButtonHint;
        /// <summary>
        /// The bReadOnly field is the only one here that sets both ShowInExpand false and
        /// EditInExpand ReadOnly.
        /// </summary>
        [AlfaDMember("Is Read-Only", "IsReadOnly", Description = "Select True if this wizard step is ReadOnly. In this case, the view will open with ReadOnly permissions and cannot be edited. Select False if this wizard step should have Read/Write permissions.", ShowInExpand = false, EditInExpand=ExpandEditModes.ReadOnly)]
        public bool bReadOnly;
        /// <summary>
        /// The baseRefQuery and baseObjectQuery fields hold the base-object query as text or
        /// through the AQLEditor. Per the descriptions, leaving it unset keeps the wizard's
        /// original object for this step.
        /// </summary>
        [AlfaDMember("Base Object via Query as Text", "BaseRefQuery", Description = "Enter an Briritor query or SQL query in order to change to a different object for the wizard step. The query must be entered for each wizard step for which it is relevant. If no query is defined for the wizard step, the wizard will return to the original object targeted by the wizard be documented.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand=ExpandEditModes.ReadOnly)]
        public string baseRefQuery;
        [AlfaDMember("Base Object via Query", "BaseRefQuery", Description = "Define an Briritor query using the Briritor Query Builder in order to change to a different object for the wizard step. The query must be entered for each wizard step for which it is relevant. If no query is defined for the wizard step, the wizard will return to the original object targeted by the wizard.", DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, IsEditable = true, EditInExpand=ExpandEditModes.ReadOnly)]
        public string baseObjectQuery;
        /// <summary>
        /// This collection is edited only through a CollectionEditor with IsEditable false, like
        /// the wizard-level steps. Its entries are themselves steps, which forms a tree.
        /// </summary>
        [AlfaDMember("Steps", "Steps", Description = "Order the sequence of sub-steps.", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, IsEditable = false, EditInExpand=ExpandEditModes.ReadOnly)]
        public QuanoLix.AlfaWizardStepArray steps;
        /// <summary>
        /// This uses the same DesignTemplate type-name string as AlfaWizardDefTemplate.techInfo;
        /// update both if that template type moves.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "Contains information about the implementation.", ShowInExpand = false)]
        public int techInfo;
  }
}
