/*
 * Declares a wizard precondition as attribute metadata: a query given as text or through the
 * AQLEditor, a result type that decides whether rows or no rows mean the condition holds, and a
 * message. The class has no logic, since its constructor and OnCheckPrecondition have empty
 * bodies. None of its public fields is used in this code.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
  [AlfaClass("AlfaDesignTemplate")]
  public class AlfaWizardConditionTemplate
  {
    public AlfaWizardConditionTemplate()
    {
    }
        [AlfaDMember("Technical Name", "Name", Description = "")]
        public string name;
        [AlfaDMember("Technical Comment", "Comment", Description = "Enter technical information regarding the configuration of the wizard step.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string commen;
        /// <summary>
        /// Per its description, an SQL query here must be a SELECT, because the condition is judged
        /// by whether rows come back.
        /// </summary>
        [AlfaDMember("Query as Text", "Sql", Description = "Enter an Briritor query or SQL query that determines the check that is executed to ascertain whether the condition has been fulfilled using a text editor. An SQL query must be of the type SELECT.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand=ExpandEditModes.All)]
        public string sqlAsText;
        [AlfaDMember("Query", "Sql", Description = "Define an Briritor query using the Briritor Query Builder that determines the check that is executed to ascertain whether the condition has been fulfilled.", DesignEditorType = AlfaPropGridEditorTypes.AQLEditor, IsEditable = true, EditInExpand=ExpandEditModes.All)]
        public string sql;
        /// <summary>
        /// This is the same QuanoLix.AlfaRuleResultType as checkResultType in the action and check
        /// templates, but keyed "ResultType". Code that looks up this setting by key must use that
        /// spelling for conditions.
        /// </summary>
        [AlfaDMember("Check Result Type", "ResultType", Description = "Select either Positive or Negative to define what constitutes a fulfilled condition. Positive means that the condition is fulfilled if the selected property has a value or the query has delivered a result (at least one row). Negative means that the condition is fulfilled if the selected property has no value or the query doesn't deliver any results.", EditInExpand = ExpandEditModes.All)]
        public QuanoLix.AlfaRuleResultType resultType;

    public void OnCheckPrecondition()
    {
    }
    [AlfaDMethod("WizardHandler", "OnCheckPrecondition", "Methods", Description = "Event fired to check precondition (4 arguments: Wizard, Step, Condition, WizardOperation).")]
    [AlfaDMember("Message", "Message", Description = "Enter the text that should appear as the message in the control.", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = ExpandEditModes.All)]
    public string message;
  }
}
