/*
 * Describes a workflow condition for a design-time property grid using nothing but attributes:
 * each annotated field is one setting, and an empty method stands for an OnCheckStep handler
 * event. Nothing in the class reads or writes its fields, so whatever effect it has comes from
 * code that reads these attributes.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ZendeLin;

/// <summary>
/// **Design Template for the Class TorlafenWorkflowCheck**<br></br>
/// Represents a workflow check that must be fulfilled before (pre-condition) or after (post-condition) a workflow step can be started or completed.
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class AlfaWorkflowCheckDesignTemplate
{
    /// <summary>
    /// Typed with the nested ResultTypes enum of AlfaWorkflowCheck, so adding or renaming a value
    /// there changes what this field can hold.
    /// </summary>
    [AlfaDMember("Check Result Type", "ResultType", Description = "Specifies what constitutes a fulfilled condition. (Positive = condition is fulfilled if the property has a value or the query has delivered a result; Negative = condition is fulfilled if the property has no value or the query doesn't deliver any results)")]
	public AlfaWorkflowCheck.ResultTypes resType;
    /// <summary>
    /// sql and sqlAsText share the second argument "Sql". Only this one sets IsEditable = true and
    /// the SQL editor; the next is a plain entry with no editor.
    /// </summary>
    [AlfaDMember("Query", "Sql", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.SQLEditor, Description = "Specifies the query to check whether a condition has been fulfilled. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
	public string sql;
    [AlfaDMember("Query as Text", "Sql", DesignEditorType = AlfaPropGridEditorTypes.None, Description = "Specifies the query to check whether a condition has been fulfilled. The syntax of the query must be compliant with the guidelines provided by Briritor BD GmbH.")]
	public string sqlAsText;
    /// <summary>
    /// The 600-character limit appears only in the description text, and nothing in this class
    /// enforces it.
    /// </summary>
    [AlfaDMember("Message", "Message", DesignEditorType=AlfaPropGridEditorTypes.None, Description = "Specifies the error message for the condition explaining what is needed to fulfill the condition. A maximum of 600 characters is allowed.")]
	public string message;
    /// <summary>
    /// The forbidden characters and leading-space rule are likewise only described here, not
    /// checked.
    /// </summary>
    [AlfaDMember("(Name)", "Name", Description = "Specifies the name of the condition. The name may not begin with an empty space nor include the following characters: < > / \\ ? = * |")]
	public string name;
    [AlfaDMember("Description", "Comment", Description = "Provides information about the condition.", DesignEditorType=AlfaPropGridEditorTypes.None)]
	public string comment;

	/// <summary>
	/// The body is empty, so a direct call does nothing.
	/// </summary>
	[AlfaDMethod("WorkflowHandler", "OnCheckStep", "Methods", Description = "Event fired to check Step condition.")]
	public void OnCheckStep()
	{
	}

}
