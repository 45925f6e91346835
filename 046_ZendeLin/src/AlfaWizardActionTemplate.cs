/*
 * Describes the settings of a single wizard action purely as attribute metadata. Each public field
 * carries an AlfaDMember attribute giving a display label, a second key string, a description and
 * optional editor hints. The one method carries an AlfaDMethod attribute naming an event. Nothing
 * here reads or writes the fields, and the constructor and method bodies are empty. The AlfaClass
 * value AlfaDesignTemplate is the same one used on the other wizard template classes.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
  [AlfaClass("AlfaDesignTemplate")]
  public class AlfaWizardActionTemplate
  {
    public AlfaWizardActionTemplate()
    {
    }
        [AlfaDMember("Technical Name", "Name", Description = "Enter a technical name for the wizard step action.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string name;
        [AlfaDMember("Technical Comment", "Comments", Description = "Enter technical information regarding the configuration of the wizard step.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string comments;
        [AlfaDMember("Parameter", "Parameters", Description = "", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string parameters;
        /// <summary>
        /// Enum-typed fields such as this one, buttons and checkResultType set no DesignEditorType.
        /// Every string field of this class names either TextEditor or a query editor.
        /// </summary>
        [AlfaDMember("Action Type", "ActionType", Description = "Defines the action type.")]
        public QuanoLix.WizardActionType actionType;
        /// <summary>
        /// The second attribute argument often differs from the field name: this field is text, its
        /// label is Statement and its key is "Text". Look settings up by that key string rather
        /// than by the field name.
        /// </summary>
        [AlfaDMember("Statement", "Text", Description = "Defines content of action (Script, SQL, etc.).", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string text;
        [AlfaDMember("Prompt", "Prompt", Description = "", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string prompt;
        [AlfaDMember("Cancel Step Message Prompt Buttons", "Buttons", Description = "")]
        public QuanoLix.WizardActionCancelStepMessageBoxButtons buttons;
        /// <summary>
        /// The three query fields from here through nativeSql hold the check query in three editor
        /// forms: TextEditor, AQLEditor and SQLEditor. With checkResultType they are the only
        /// fields that carry Group "Condition" and EditInExpand All.
        /// </summary>
        [AlfaDMember("Check Query as Text", "CheckSql", Description = "Enter an Briritor query or a native SQL query to return a set of properties. This attribute should not be defined if a property is defined in the Property attribute.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand=ExpandEditModes.All, Group="Condition")]
        public string sqlAsText;
        [AlfaDMember("Check via Briritor Query", "CheckAlfaSql_Design", Description = "Define an Briritor query using the Briritor Query Builder to return a set of properties. This attribute should not be defined if a property is defined in the Property attribute.", DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, IsEditable = true, EditInExpand=ExpandEditModes.All, Group="Condition")]
        public string alfaSql;
        [AlfaDMember("Check via Native Query", "CheckNativeSql_Design", Description = "Define an Briritor query using the Briritor Query Builder to return a set of properties. This attribute should not be defined if a property is defined in the Property attribute.", DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, IsEditable = true, EditInExpand=ExpandEditModes.All, Group="Condition")]
        public string nativeSql;
        /// <summary>
        /// Per its description, Positive passes when the property has a value or the query returns
        /// at least one row, and Negative passes in the opposite case.
        /// </summary>
        [AlfaDMember("Check Result Type", "CheckResultType", Description = "Select either Positive or Negative to define what constitutes a valid condition. Positive means that the condition is valid if the selected property has a value or the query has delivered a result (at least one row.) Negative means that the condition is valid if the selected property has no value or the query doesn't deliver any results.", EditInExpand = ExpandEditModes.All, Group="Condition")]
        public QuanoLix.AlfaRuleResultType checkResultType;

    /// <summary>
    /// The body is empty, so the method adds only its attribute. The first argument "WizardHandler"
    /// matches the CodeClassType on AlfaWizardDefTemplate.assemblyClass.
    /// </summary>
    [AlfaDMethod("WizardHandler", "OnExecuteAction", "Methods", Description = "Event fired to execute action (4 arguments: Wizard, Step, Action, WizardOperation).")]
    public void OnExecuteAction()
    {
    }
  }
}
