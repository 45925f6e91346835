/*
 * Declares a wizard check entry as attribute metadata. The entry holds the message shown when it
 * is violated, what is checked (a property list or a query), how severe a violation is, how the
 * result is read and which editor page it covers. The fields are public and never read or written
 * here, and the constructor and single method are empty, so the attributes are the whole content.
 * Every field from message onward sets EditInExpand All, while name and comment set none.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
  [AlfaClass("AlfaDesignTemplate")]
  public class AlfaWizardCheckTemplate
  {
    public AlfaWizardCheckTemplate()
    {
    }

        [AlfaDMember("Technical Name", "Name", Description = "")]
        public string name;
        [AlfaDMember("Technical Comment", "Comment", Description = "Enter technical information regarding the configuration of the wizard step.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string comment;
        [AlfaDMember("Message", "Message", Description = "Enter the text that should appear as the message when the wizard check entry is violated.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = ExpandEditModes.All)]
        public string message;
        /// <summary>
        /// The property field uses the CheckObjectsDlg editor, the same editor as
        /// AlfaWizardStepTemplate.baseProps. Its description makes it exclusive with the query
        /// fields below: define a property or a query, not both.
        /// </summary>
        [AlfaDMember("Properties", "Property", Description = "Define one ore more properties of the object class that should be processed in the wizard step. If a value is not defined for a property, the prompt message will be displayed. This attribute should not be defined if an Briritor query is defined in the Briritor Query attribute.", DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg, EditInExpand = ExpandEditModes.All)]
        public string property;
        /// <summary>
        /// The sqlAsText and sql fields offer the same query in two editors, plain TextEditor and
        /// the AQLEditor with IsEditable true.
        /// </summary>
        [AlfaDMember("Query as Text", "Sql", Description = "Enter an Briritor query or a native SQL query to return a set of properties. This attribute should not be defined if a property is defined in the Property attribute.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = ExpandEditModes.All)]
        public string sqlAsText;
        [AlfaDMember("Query", "Sql", Description = "Define an Briritor query using the Briritor Query Builder to return a set of properties. This attribute should not be defined if a property is defined in the Property attribute.", DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, IsEditable = true, EditInExpand = ExpandEditModes.All)]
        public string sql;
        /// <summary>
        /// The presence field is typed by the _Design variant of the check-type enum. Its
        /// description marks two of its options as internal only, and no code in this class
        /// restricts which member is stored.
        /// </summary>
        [AlfaDMember("Presence", "Presence_Design", Description = "Select Info if a violation of the wizard check entry triggers an information box informing the user about the requested property value. Select Desirable if a violation of the wizard check entry triggers a warning message informing the user about the optional property value. Select Always if a violation of the wizard check entry triggers an error message informing the user about the required property value. The options Info and SystemError are for internal use only and should not be selected.", EditInExpand = ExpandEditModes.All)]
        public QuanoLix.AlfaWizardCheckType_Design presence;
        /// <summary>
        /// This uses the same enum and key as checkResultType on the action template. Positive
        /// means a value or at least one row passes, and Negative means no value or no rows passes.
        /// </summary>
        [AlfaDMember("Check Result Type", "CheckResultType", Description = "Select either Positive or Negative to define what constitutes a valid condition. Positive means that the condition is valid if the selected property has a value or the query has delivered a result (at least one row.) Negative means that the condition is valid if the selected property has no value or the query doesn't deliver any results.", EditInExpand = ExpandEditModes.All)]
        public QuanoLix.AlfaRuleResultType checkResultType;
        /// <summary>
        /// The page field is a string with HasConverter true. Per its description it only matters
        /// when AlfaWizardStepTemplate has stepType Editor and bTabAsStep true, and it must then
        /// name one of that editor's tabs.
        /// </summary>
        [AlfaDMember("Apply to Page", "Page", HasConverter=true, Description = "If the wizard step has the Type attribute set to Editor and the Tab as Separate Step attribute set to True, you must define which editor tab the check entries should apply to. To do so, select the relevant tab that should be checked by the check entry in the Apply to Page attribute of the wizard check entry.", EditInExpand = ExpandEditModes.All)]
        public string page;

    /// <summary>
    /// The body is empty. The attribute supplies the event key "OnCheckStep" and the handler type
    /// "WizardHandler" shared by every AlfaDMethod in these templates.
    /// </summary>
    [AlfaDMethod("WizardHandler", "OnCheckStep", "Methods", Description = "Event fired to perform check.")]
    public void OnExitStep()
    {
    }
  }
}
