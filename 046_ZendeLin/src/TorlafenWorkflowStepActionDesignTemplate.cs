/*
 * Lays out the settings of one workflow step action for a design-time property grid as attributes
 * on plain fields: a name, an action type, three query texts, the templates it can trigger, a
 * statement list and a technical comment. An empty method stands for an OnExecuteAction handler
 * event. Every field except techComment sets EditInExpand = ExpandEditModes.All. No field is read
 * or written in this class.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin;

/// <summary>
/// **Design Template for the Class TorlafenWorkflowStepAction**<br></br>
/// Designates an action to be triggered via a workflow step before (pre-action) or after (post-action) the workflow step is completed.
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class AlfaWorkflowStepActionDesignTemplate
{
    /// <summary>
    /// The second argument, Name, differs from the field name propName, as it does for most fields
    /// here. Renaming a field therefore leaves its attribute string unchanged.
    /// </summary>
    [AlfaDMember("Technical Name", "Name", EditInExpand = ExpandEditModes.All, Description = "Specifies the technical name for the workflow step action.")]
	public string propName;
    /// <summary>
    /// Uses the nested Types enum of AlfaWorkflowStepAction. The descriptions of later fields tie
    /// some of them to particular uses, such as the text template for email notifications.
    /// </summary>
    [AlfaDMember("Type", "Type", EditInExpand = ExpandEditModes.All, Description = "Specifies the type of action that is to occur.")]
	public AlfaWorkflowStepAction.Types type;
    /// <summary>
    /// The main, CC and BCC query texts use the second arguments Sql, CcSql and BccSql. All three
    /// set DesignEditorType to None, so they are plain text entries, and all three carry the same
    /// description word for word.
    /// </summary>
    [AlfaDMember("Query as Text", "Sql", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.None, Description = "Specifies the query to find the object to be processed by the workflow step action. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
	public string sqlAsText;
    [AlfaDMember("CC Query as Text", "CcSql", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.None, Description = "Specifies the query to find the object to be processed by the workflow step action. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
	public string ccSqlAsText;
    [AlfaDMember("BCC Query as Text", "BccSql", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.None, Description = "Specifies the query to find the object to be processed by the workflow step action. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
	public string bccSqlAsText;
    /// <summary>
    /// The workflow, text and event template names and the Statements entry are the only members
    /// here with HasConverter = true. Because they are stored as strings, a wrong template name is
    /// not caught at compile time.
    /// </summary>
    [AlfaDMember("Workflow Template", "WorkflowTemplate", HasConverter = true, EditInExpand = ExpandEditModes.All, Description = "Specifies the workflow template that should be triggered via the workflow step action.")]
	public string workflowTemplate;
    [AlfaDMember("Text Template", "TextTemplate", HasConverter = true, EditInExpand = ExpandEditModes.All, Description = "Specifies the text template to send if email notifications are triggered for the workflow step action.")]
	public string textTemplate;
	/// <summary>
	/// Unlike the other members, this entry has an empty Description.
	/// </summary>
	[AlfaDMember("Event Template", "EventTemplate", HasConverter = true, EditInExpand = ExpandEditModes.All, Description = "")]
	public string eventTemplate;
    /// <summary>
    /// All statements are kept in one string. The description calls for semicolon-separated
    /// statements, and nothing in this class splits or checks them.
    /// </summary>
    [AlfaDMember("Statements", "Statements", HasConverter = true, EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.None, Description = "Specifies one or more object modifying statements (SET, CLEAR, ADDRELATIONS, REMOVERELATIONS, UPDATE, INSERT) separated by semi-colons to modify one or multiple scalar or reference properties via the workflow step action. The syntax of the statements must be compliant with the guidelines provided by Briritor BD GmbH.")]
	public string extStatements;
    /// <summary>
    /// The only member without an EditInExpand setting.
    /// </summary>
    [AlfaDMember("Technical Comment", "TechComment", Description = "Specifies technical information regarding the configuration of the workflow step action.", DesignEditorType=AlfaPropGridEditorTypes.None)]
	public string techComment;

    /// <summary>
    /// The body is empty, so a direct call has no effect. Per its description, this single slot
    /// serves both pre- and post-actions.
    /// </summary>
    [AlfaDMethod("WorkflowHandler", "OnExecuteAction", "Methods", Description = "Event fired to execute Step PRE- or POST-action.")]
	public void OnExecuteAction()
	{
	}
}
