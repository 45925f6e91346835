/*
 * Defines the serializable parts of a workflow definition: typed arrays of step templates, checks
 * and step actions, a step map used when updating templates, and per-button display settings. Each
 * type that implements IAlfaXmlSerializable reads its state from the attributes of the current
 * XmlReader element and writes it back through AlfaXmlWriter. Step templates link to each other by
 * name, through NextStepNames, and the step template array resolves those names in both
 * directions. Checks and actions are validated by appending translated messages, prefixed with the
 * step name, to a caller-supplied error list rather than by throwing.
 */
using System;
using System.Collections;
using System.Xml;
using QuanoLix;

namespace AlfaCore;

[Serializable]
public class AlfaWorkflowStepTemplateArray : AlfaObjectArray
{
	public AlfaWorkflowStepTemplateArray() : base(4)
	{
	}

	public AlfaWorkflowStepTemplateArray(int aSize) : base(aSize)
	{
	}

	/// <summary>
	/// The getter casts each element, so anything other than an AlfaWorkflowStepTemplate stored
	/// through the base indexer throws InvalidCastException when read here.
	/// </summary>
	public new AlfaWorkflowStepTemplate this[int index]
	{
		get
		{
			return (AlfaWorkflowStepTemplate)base[index];
		}
		set
		{
			base[index] = value;
		}
	}

	public AlfaStrArray GetNames()
	{
		AlfaStrArray alfaStrArray = new AlfaStrArray();
		for (int i = 0; i < Count; i++)
		{
			alfaStrArray.Add(this[i].Name);
		}
		return alfaStrArray;
	}

	/// <summary>
	/// Linear scan using ordinal string equality. When names repeat, the first match wins; when
	/// nothing matches, null is returned.
	/// </summary>
	public AlfaWorkflowStepTemplate FindByName(string aName)
	{
		for (int i = 0; i < Count; i++)
		{
			if (this[i].Name == aName)
			{
				return this[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Resolves each name in aStep.NextStepNames against this array, keeping the order of
	/// NextStepNames. Names with no matching template are silently dropped, and a name listed twice
	/// yields the same template twice.
	/// </summary>
	public AlfaWorkflowStepTemplateArray GetNextSteps(AlfaWorkflowStepTemplate aStep)
	{
		AlfaWorkflowStepTemplateArray alfaWorkflowStepTemplateArray = new AlfaWorkflowStepTemplateArray();
		for (int i = 0; i < aStep.NextStepNames.Count; i++)
		{
			AlfaWorkflowStepTemplate alfaWorkflowStepTemplate = FindByName(aStep.NextStepNames[i]);
			if (alfaWorkflowStepTemplate != null)
			{
				alfaWorkflowStepTemplateArray.Add(alfaWorkflowStepTemplate);
			}
		}
		return alfaWorkflowStepTemplateArray;
	}

	/// <summary>
	/// Works in the opposite direction to GetNextSteps: it collects every template whose
	/// NextStepNames contains aName. How names match depends on AlfaStrArray.Contains.
	/// </summary>
	public AlfaWorkflowStepTemplateArray GetPreviousSteps(string aName)
	{
		AlfaWorkflowStepTemplateArray alfaWorkflowStepTemplateArray = new AlfaWorkflowStepTemplateArray();
		for (int i = 0; i < Count; i++)
		{
			AlfaWorkflowStepTemplate alfaWorkflowStepTemplate = this[i];
			if (alfaWorkflowStepTemplate.NextStepNames.Contains(aName))
			{
				alfaWorkflowStepTemplateArray.Add(alfaWorkflowStepTemplate);
			}
		}
		return alfaWorkflowStepTemplateArray;
	}

	/// <summary>
	/// The suffix is always appended to the original aName, never to the previous candidate. For
	/// example, if Contains reports both "Approve" and "Approve_1", the loop tries "Approve_1" and
	/// then returns "Approve_2".
	/// </summary>
	public string GetStepTemplateUniqueName(string aName)
	{
		string text = aName;
		int num = 1;
		while (Contains(text))
		{
			text = aName + "_" + num;
			num++;
		}
		return text;
	}

	/// <summary>
	/// Joins the names with a bare comma and no spaces; an empty array gives "".
	/// </summary>
	public override string ToString()
	{
		string text = "";
		for (int i = 0; i < Count; i++)
		{
			if (i > 0)
			{
				text += ",";
			}
			text += this[i].Name;
		}
		return text;
	}
}

/// <summary>
/// A pre- or post-condition of a workflow step. Sql holds the query and Message the accompanying
/// text; Methods holds attached AlfaMethod entries.
/// </summary>
[Serializable]
public class AlfaWorkflowCheck : IAlfaXmlSerializable
{
	public enum Types
	{
		PRE,
		POST
	}

	public enum ResultTypes
	{
		Positive,
		Negative
	}

	public const string XMLTAG = "AlfaWorkflowCheck";

	protected Types type;

	protected ResultTypes resType = ResultTypes.Positive;

	protected string name = "";

	protected string comment = "";

	protected string message = "";

	protected string sql = "";

	protected AlfaMethodArray methods = new AlfaMethodArray();

	public string XmlElementTag => "AlfaWorkflowCheck";

	public AlfaWorkflowCheck()
	{
	}

	/// <summary>
	/// Copies only message and sql. The remaining fields keep their initializers: type becomes PRE,
	/// the enum's first value, and the result type becomes Positive.
	/// </summary>
	public AlfaWorkflowCheck(AlfaWorkflowCheck anObj)
	{
		message = anObj.message;
		sql = anObj.sql;
	}

	public AlfaWorkflowCheck(Types aType)
	{
		type = aType;
	}

	public Types Type
	{
		get
		{
			return type;
		}
		set
		{
			type = value;
		}
	}

	public string Sql
	{
		get
		{
			return sql;
		}
		set
		{
			sql = value;
		}
	}

	public AlfaMethodArray Methods
	{
		get
		{
			return methods;
		}
		set
		{
			methods = value;
		}
	}

	public ResultTypes ResultType
	{
		get
		{
			return resType;
		}
		set
		{
			resType = value;
		}
	}

	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}

	public string Comment
	{
		get
		{
			return comment;
		}
		set
		{
			comment = value;
		}
	}

	public string Message
	{
		get
		{
			return message;
		}
		set
		{
			message = value;
		}
	}

	/// <summary>
	/// The legacy values "EnterStep" and "ExitStep" map to PRE and POST. Any other non-empty Type
	/// is passed to Enum.Parse, which throws for an unknown name. If Type or ResultType is absent,
	/// the current value is kept; absent string attributes become "".
	/// </summary>
	public void ReadXml(XmlReader reader)
	{
		string attribute = reader.GetAttribute("Type");
		if (!string.IsNullOrEmpty(attribute))
		{
			if (attribute.Equals("EnterStep"))
			{
				type = Types.PRE;
			}
			else if (attribute.Equals("ExitStep"))
			{
				type = Types.POST;
			}
			else
			{
				type = (Types)Enum.Parse(typeof(Types), attribute);
			}
		}
		attribute = reader.GetAttribute("ResultType");
		if (!string.IsNullOrEmpty(attribute))
		{
			resType = (ResultTypes)Enum.Parse(typeof(ResultTypes), attribute);
		}
		sql = reader.GetAttribute("Sql");
		if (sql == null)
		{
			sql = "";
		}
		message = reader.GetAttribute("Message");
		if (message == null)
		{
			message = "";
		}
		name = reader.GetAttribute("Name");
		if (name == null)
		{
			name = "";
		}
		comment = reader.GetAttribute("Comment");
		if (comment == null)
		{
			comment = "";
		}
		// A non-empty TechComment replaces whatever Comment supplied.
		attribute = reader.GetAttribute("TechComment");
		if (!string.IsNullOrEmpty(attribute))
		{
			comment = attribute;
		}
		// A self-closing element has no children, so returning here keeps the reader from moving
		// into the siblings that follow.
		if (reader.IsEmptyElement)
		{
			return;
		}
		// Stops after the first AlfaMethod child or at the first end element, so at most one
		// method is added per call. Methods are appended to the existing list, which is not
		// cleared first.
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaMethod")
			{
				AlfaMethod aValue = new AlfaMethod();
				aValue.ReadXml(reader);
				methods.Add(aValue);
				break;
			}
			else if (reader.NodeType == XmlNodeType.EndElement)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Type is written by enum name (PRE or POST), so the EnterStep and ExitStep aliases are only
	/// accepted on read. The comment is written as Comment, never as TechComment.
	/// </summary>
	public void WriteXml(AlfaXmlWriter writer)
	{
		writer.WriteStartElement("AlfaWorkflowCheck");
		writer.WriteAttributeString("Name", name);
		writer.WriteAttributeString("Comment", comment);
		writer.WriteAttributeString("Type", type.ToString());
		writer.WriteAttributeString("ResultType", resType.ToString());
		writer.WriteAttributeString("Sql", sql);
		writer.WriteAttributeString("Message", message);
		for (int i = 0; i < methods.Count; i++)
		{
			methods[i].WriteXml(writer);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Only an empty Sql is reported, and the message names the check kind, for example "Step1: The
	/// Query attribute must be defined for the pre-condition."
	/// </summary>
	public void Validate(string stepName, AlfaStrArray errors)
	{
		if (sql == "")
		{
			if (type == Types.PRE)
			{
				errors.Add(stepName + ": " + Tr.Translate("The Query attribute must be defined for the pre-condition."));
			}
			else if (type == Types.POST)
			{
				errors.Add(stepName + ": " + Tr.Translate("The Query attribute must be defined for the post-condition."));
			}
		}
	}

	/// <summary>
	/// Display text falls back in order: name, comment, message, then a fixed label chosen by Type.
	/// </summary>
	public override string ToString()
	{
		if (name != "")
		{
			return name;
		}
		if (comment != "")
		{
			return comment;
		}
		if (message != "")
		{
			return message;
		}
		if (Type == Types.PRE)
		{
			return "Pre-Condition";
		}
		return "Post-Condition";
	}
}

[Serializable]
public class AlfaWorkflowCheckArray : AlfaObjectArray
{
	public AlfaWorkflowCheckArray()
		: base(4)
	{
	}

	public AlfaWorkflowCheckArray(int aSize)
		: base(aSize)
	{
	}

	public new AlfaWorkflowCheck this[int index]
	{
		get
		{
			return (AlfaWorkflowCheck)base[index];
		}
		set
		{
			base[index] = value;
		}
	}

	/// <summary>
	/// Returns a new array that holds references to the same check objects, so changing a returned
	/// check changes the original.
	/// </summary>
	public AlfaWorkflowCheckArray FindByType(AlfaWorkflowCheck.Types aType)
	{
		AlfaWorkflowCheckArray alfaWorkflowCheckArray = new AlfaWorkflowCheckArray();
		for (int i = 0; i < Count; i++)
		{
			if (this[i].Type == aType)
			{
				alfaWorkflowCheckArray.Add(this[i]);
			}
		}
		return alfaWorkflowCheckArray;
	}

	/// <summary>
	/// Runs backwards because RemoveAt shifts later elements down. Running forwards would skip the
	/// element right after each removal, so two adjacent matches would leave one behind.
	/// </summary>
	public void RemoveByType(AlfaWorkflowCheck.Types aType)
	{
		for (int num = Count - 1; num >= 0; num--)
		{
			if (this[num].Type == aType)
			{
				RemoveAt(num);
			}
		}
	}
}

/// <summary>
/// An action fired at a workflow event (EventType). Its type-specific payload is held in the single
/// parameters field.
/// </summary>
[Serializable]
public class AlfaWorkflowStepAction : IAlfaXmlSerializable
{
	public enum Types
	{
		None,
		Script,
		TriggerWorkflow,
		TriggerEvent,
		Notification,
		Method,
		SQL,
		FinishWorkflow,
		WithdrawWorkflow,
		StopWorkflow,
		AutoClosureSubworkflowSteps
	}

	public const string XMLTAG = "AlfaWorkflowStepAction";

	protected Types type;

	protected AlfaWorkflowEvent.Types eventType;

	protected string name = "";

	protected string techComment = "";

	protected string sql = "";

	protected string parameters = "";

	protected AlfaMethodArray methods = new AlfaMethodArray();

	public string XmlElementTag => "AlfaWorkflowStepAction";

	public string CcSql { get; set; } = "";


	public string BccSql { get; set; } = "";


	public AlfaWorkflowStepAction()
	{
	}

	public AlfaWorkflowStepAction(AlfaWorkflowStepAction anObj)
	{
		XmlSerializableUtils.Copy(anObj, XMLTAG, this);
	}

	public AlfaWorkflowStepAction(AlfaWorkflowEvent.Types anEvent, Types aType)
	{
		eventType = anEvent;
		type = aType;
	}

	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}

	public Types Type
	{
		get
		{
			return type;
		}
		set
		{
			type = value;
		}
	}

	public AlfaWorkflowEvent.Types EventType
	{
		get
		{
			return eventType;
		}
		set
		{
			eventType = value;
		}
	}

	public string TechComment
	{
		get
		{
			return techComment;
		}
		set
		{
			techComment = value;
		}
	}

	public string Sql
	{
		get
		{
			return sql;
		}
		set
		{
			sql = value;
		}
	}

	public AlfaMethodArray Methods
	{
		get
		{
			return methods;
		}
		set
		{
			methods = value;
		}
	}

	public string Parameters
	{
		get
		{
			return parameters;
		}
		set
		{
			parameters = value;
		}
	}

	/// <summary>
	/// WorkflowTemplate, TextTemplate, EventTemplate and Statements are all views of parameters, so
	/// setting one changes every other. Which name applies depends on Type; Validate, for example,
	/// reads parameters as a workflow template name for TriggerWorkflow.
	/// </summary>
	public string WorkflowTemplate
	{
		get
		{
			return parameters;
		}
		set
		{
			parameters = value;
		}
	}

	public string TextTemplate
	{
		get
		{
			return parameters;
		}
		set
		{
			parameters = value;
		}
	}

	public string EventTemplate
	{
		get
		{
			return parameters;
		}
		set
		{
			parameters = value;
		}
	}

	public string Statements
	{
		get
		{
			return parameters;
		}
		set
		{
			parameters = value;
		}
	}

	/// <summary>
	/// Resets eventType to StepExited, type to None and parameters to "" before reading. Name and
	/// Sql keep their previous values if those attributes are absent.
	/// </summary>
	public void ReadXml(XmlReader reader)
	{
		eventType = AlfaWorkflowEvent.Types.StepExited;
		type = Types.None;
		parameters = "";
		string attribute = reader.GetAttribute("Name");
		if (attribute != null)
		{
			name = attribute;
		}
		techComment = reader.GetAttribute("TechComment");
		if (techComment == null)
		{
			techComment = "";
		}
		// The legacy ActionPoint values PRE and POST map to StepEntered and StepExited. A later
		// EventType attribute overrides them, and Enum.Parse throws for an unknown EventType name.
		attribute = reader.GetAttribute("ActionPoint");
		if (attribute != null)
		{
			if (attribute == "PRE")
			{
				eventType = AlfaWorkflowEvent.Types.StepEntered;
			}
			else if (attribute == "POST")
			{
				eventType = AlfaWorkflowEvent.Types.StepExited;
			}
		}
		attribute = reader.GetAttribute("EventType");
		if (attribute != null)
		{
			eventType = (AlfaWorkflowEvent.Types)Enum.Parse(typeof(AlfaWorkflowEvent.Types), attribute);
		}
		attribute = reader.GetAttribute("Sql");
		if (attribute != null)
		{
			sql = attribute;
		}

		attribute = reader.GetAttribute("CcSql");
		CcSql = !string.IsNullOrWhiteSpace(attribute) ? attribute : "";

		attribute = reader.GetAttribute("BccSql");
		BccSql = !string.IsNullOrWhiteSpace(attribute) ? attribute : "";

		attribute = reader.GetAttribute("Parameters");
		if (attribute != null)
		{
			parameters = attribute;
		}
		// "Extended" becomes Script. Clear, Set, Copy and Move are converted into script
		// statements that overwrite any Parameters attribute read above, and type then becomes
		// Script.
		attribute = reader.GetAttribute("Type");
		if (attribute != null)
		{
			if (attribute.Equals("Extended"))
			{
				type = Types.Script;
			}
			else if (attribute == "Clear" || attribute == "Set" || attribute == "Copy" || attribute == "Move")
			{
				string text = reader.GetAttribute("PropName");
				if (string.IsNullOrWhiteSpace(text))
				{
					text = "";
				}
				string text2 = reader.GetAttribute("PropValue");
				if (string.IsNullOrWhiteSpace(text2))
				{
					text2 = "";
				}
				string text3 = reader.GetAttribute("Relation");
				if (string.IsNullOrWhiteSpace(text3))
				{
					text3 = "";
				}
				string text6;
				switch (attribute)
				{
				// Example: PropName "Status" with Relation "Order" gives
				// "Clear(BASE.Order.Status);"; without a Relation it gives "Clear(BASE.Status);".
				case "Clear":
				{
					string text5 = "";
					if (text3 != "")
					{
						text5 = "BASE." + text3 + "." + text;
					}
					else
					{
						text5 = "BASE." + text;
					}
					parameters = "Clear(" + text5 + ");";
					break;
				}
				case "Set":
				{
					string text4 = "";
					text4 = ((!(text3 != "")) ? ("BASE." + text) : ("BASE." + text3 + "." + text));
					// The value is left unquoted only if, after trimming leading '@' and ':' and
					// upper-casing, it is CURRENT_USER, CURRENT_PROFILE, CURRENT_MANDATE or TODAY.
					// The untrimmed text is kept in the output: "@today" gives "Set(BASE.Status,
					// @today);", while "Done" gives "Set(BASE.Status, \"Done\");".
					string text7 = text2.TrimStart('@', ':').ToUpperInvariant();
					if (text7 != "CURRENT_USER" && text7 != "CURRENT_PROFILE" && text7 != "CURRENT_MANDATE" && text7 != "TODAY")
					{
						text2 = "\"" + text2 + "\"";
					}
					parameters = "Set(" + text4 + ", " + text2 + ");";
					break;
				}
				// The list built from PropName must have exactly two entries, source then target.
				// Relation prefixes only the target. For example, "A,B" with Relation "R" gives
				// "Set(BASE.R.B, BASE.A);", and Move then adds a CRLF followed by
				// "Clear(BASE.A);". With any other count, parameters keeps whatever the Parameters
				// attribute gave, but type still becomes Script.
				case "Copy":
				case "Move":
				{
					AlfaStrArray alfaStrArray = new AlfaStrArray(text, ',');
					if (alfaStrArray.Count == 2)
					{
						string text8 = "BASE." + alfaStrArray[0];
						text6 = "";
						text6 = ((!(text3 != "")) ? ("BASE." + alfaStrArray[1]) : ("BASE." + text3 + "." + alfaStrArray[1]));
						parameters = "Set(" + text6 + ", " + text8 + ");";
						if (attribute == "Move")
						{
							parameters = parameters + "\r\nClear(" + text8 + ");";
						}
					}
					break;
				}
				}
				type = Types.Script;
			}
			else
			{
				// An unknown type name does not throw. It is logged at debug level and the action
				// falls back to None.
				try
				{
					type = (Types)Enum.Parse(typeof(Types), attribute);
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Workflow, ex.Message, ex, false);
					type = Types.None;
				}
			}
		}
		if (reader.IsEmptyElement)
		{
			return;
		}
		// As with checks, at most one AlfaMethod child is read, and it is appended to the existing
		// list.
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaMethod")
			{
				AlfaMethod aValue = new AlfaMethod();
				aValue.ReadXml(reader);
				methods.Add(aValue);
				break;
			}
			else if (reader.NodeType == XmlNodeType.EndElement)
			{
				break;
			}
		}
	}

	/// <summary>
	/// The current Type is always written by name, so a legacy Clear, Set, Copy or Move action
	/// reads back as Script with its generated statements. ActionPoint is never written; EventType
	/// is.
	/// </summary>
	public void WriteXml(AlfaXmlWriter writer)
	{
		writer.WriteStartElement("AlfaWorkflowStepAction");
		writer.WriteAttributeString("Name", name);
		writer.WriteAttributeString("Type", type.ToString());
		writer.WriteAttributeString("EventType", eventType.ToString());
		writer.WriteAttributeString("Sql", sql);
		writer.WriteAttributeString("CcSql", CcSql);
		writer.WriteAttributeString("BccSql", BccSql);
		writer.WriteAttributeString("Parameters", parameters);
		writer.WriteAttributeString("TechComment", techComment);
		for (int i = 0; i < methods.Count; i++)
		{
			methods[i].WriteXml(writer);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Only TriggerWorkflow actions are checked. For a step that is the template's
	/// StartStepForNewObject, the method returns after that error, and the triggered template is
	/// not looked up.
	/// </summary>
	public void Validate(AlfaModelSource ms, string stepName, AlfaStrArray errors, AlfaWorkflowStepTemplate aStep)
	{
		if (type != Types.TriggerWorkflow)
		{
			return;
		}
		if (sql == "")
		{
			errors.Add(stepName + ": " + Tr.Translate("A query has not been defined for the workflow trigger."));
		}
		if (parameters == "")
		{
			errors.Add(stepName + ": " + Tr.Translate("A workflow template has not been defined for the workflow trigger."));
		}
		if (aStep.Name == aStep.WorkflowTemplate.StartStepForNewObject)
		{
			errors.Add($"{string.Format(Tr.Translate("The action {1} for the start workflow step {0} cannot be set to wait for triggered workflows."), aStep.Name, name)}");
			return;
		}
		AlfaWorkflowTemplate workflowTemplate = ms.WorkflowManager.GetWorkflowTemplate(parameters);
		if (workflowTemplate == null)
		{
			errors.Add($"{string.Format(Tr.Translate("The workflow template {0} that is to be triggered by the workflow step action {1} defined for the workflow step {2} cannot be found."), parameters, name, aStep.Name)}");
		}
		else if (!workflowTemplate.IsActive && !workflowTemplate.Name.Equals(aStep.WorkflowTemplate.Name))
		{
			errors.Add($"{string.Format(Tr.Translate("The workflow template {0} that is to be triggered by the workflow step action {1} defined for the workflow step {2} is not active."), parameters, name, aStep.Name)}");
		}
	}

	/// <summary>
	/// A set name is returned as is. Otherwise the result is the type name followed by ": ", plus
	/// parameters for TriggerWorkflow, for example "TriggerWorkflow: Review". CR and LF become
	/// spaces, so multi-line statements display on one line.
	/// </summary>
	public override string ToString()
	{
		if (name != "")
		{
			return name;
		}
		string text = type.ToString() + ": ";
		if (name != "")
		{
			text += name;
		}
		else if (type == Types.TriggerWorkflow)
		{
			text += parameters;
		}
		text = text.Replace('\r', ' ');
		return text.Replace('\n', ' ');
	}
}

[Serializable]
public class AlfaWorkflowStepActionArray : AlfaObjectArray
{
	public AlfaWorkflowStepActionArray()
		: base(4)
	{
	}

	public AlfaWorkflowStepActionArray(int aSize)
		: base(aSize)
	{
	}

	public new AlfaWorkflowStepAction this[int index]
	{
		get
		{
			return (AlfaWorkflowStepAction)base[index];
		}
		set
		{
			base[index] = value;
		}
	}

	/// <summary>
	/// Like the other filters, this returns a new array that references the same action objects.
	/// </summary>
	public AlfaWorkflowStepActionArray FindByEvent(AlfaWorkflowEvent.Types anEventType)
	{
		AlfaWorkflowStepActionArray alfaWorkflowStepActionArray = new AlfaWorkflowStepActionArray();
		for (int i = 0; i < Count; i++)
		{
			AlfaWorkflowStepAction alfaWorkflowStepAction = this[i];
			if (alfaWorkflowStepAction.EventType == anEventType)
			{
				alfaWorkflowStepActionArray.Add(alfaWorkflowStepAction);
			}
		}
		return alfaWorkflowStepActionArray;
	}

	public AlfaWorkflowStepActionArray FindByType(AlfaWorkflowStepAction.Types aType)
	{
		AlfaWorkflowStepActionArray alfaWorkflowStepActionArray = new AlfaWorkflowStepActionArray();
		for (int i = 0; i < Count; i++)
		{
			AlfaWorkflowStepAction alfaWorkflowStepAction = this[i];
			if (alfaWorkflowStepAction.Type == aType)
			{
				alfaWorkflowStepActionArray.Add(alfaWorkflowStepAction);
			}
		}
		return alfaWorkflowStepActionArray;
	}

	/// <summary>
	/// Runs backwards for the same reason as RemoveByType: RemoveAt shifts the indexes that follow.
	/// </summary>
	public void RemoveByEvent(AlfaWorkflowEvent.Types anEventType)
	{
		for (int num = Count - 1; num >= 0; num--)
		{
			if (this[num].EventType == anEventType)
			{
				RemoveAt(num);
			}
		}
	}
}

/// <summary>
/// Maps step names of SourceTemplate to step names of TargetTemplate.
/// </summary>
[Serializable]
public class AlfaWorkflowTemplateUpdateInfo : IAlfaXmlSerializable
{
	public static string XMLTAG = "AlfaWorkflowTemplateUpdateInfo";

	public string SourceTemplate = "";

	public string TargetTemplate = "";

	public Hashtable StepMap = new Hashtable();

	public string XmlElementTag => XMLTAG;

	/// <summary>
	/// Unmapped steps give "" because the Hashtable indexer returns null for a missing key. A null
	/// aSrcStep makes Hashtable throw ArgumentNullException.
	/// </summary>
	public string GetTargetStep(string aSrcStep)
	{
		string text = (string)StepMap[aSrcStep];
		if (text != null)
		{
			return text;
		}
		return "";
	}

	/// <summary>
	/// State is cleared first, so reading replaces the map instead of merging into it. StepMap
	/// elements with an empty Source or Target are skipped, and a repeated Source makes
	/// Hashtable.Add throw ArgumentException.
	/// </summary>
	public void ReadXml(XmlReader reader)
	{
		SourceTemplate = "";
		TargetTemplate = "";
		StepMap.Clear();
		string attribute = reader.GetAttribute("SourceTemplate");
		if (attribute != null)
		{
			SourceTemplate = attribute;
		}
		attribute = reader.GetAttribute("TargetTemplate");
		if (attribute != null)
		{
			TargetTemplate = attribute;
		}
		if (reader.IsEmptyElement)
		{
			return;
		}
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "StepMap")
			{
				string text = reader.GetAttribute("Source");
				string text2 = reader.GetAttribute("Target");
				if (!(string.IsNullOrEmpty(text) || string.IsNullOrEmpty(text2)))
				{
					StepMap.Add(text, text2);
				}
			}
			else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG)
			{
				break;
			}
		}
	}

	/// <summary>
	/// StepMap elements come out in Hashtable key order, which is not the insertion order. Entries
	/// with an empty target are skipped, matching what ReadXml accepts.
	/// </summary>
	public void WriteXml(AlfaXmlWriter writer)
	{
		writer.WriteStartElement(XMLTAG);
		writer.WriteAttributeString("SourceTemplate", SourceTemplate);
		writer.WriteAttributeString("TargetTemplate", TargetTemplate);
		ArrayList arrayList = new ArrayList(StepMap.Keys);
		for (int i = 0; i < arrayList.Count; i++)
		{
			string text = (string)StepMap[arrayList[i]];
			if (!string.IsNullOrEmpty(text))
			{
				writer.WriteStartElement("StepMap");
				writer.WriteAttributeString("Source", (string)arrayList[i]);
				writer.WriteAttributeString("Target", text);
				writer.WriteEndElement();
			}
		}
		writer.WriteEndElement();
	}
}

/// <summary>
/// Per-button settings (operation, visibility, caption, picture) that Override layers onto another
/// instance.
/// </summary>
[Serializable]
public class WorkflowButtonInfo : IAlfaXmlSerializable
{
	public enum Visibilities
	{
		Visible,
		Hidden,
		Inherited,
		/// New members: visibility conditions of their own kind that the designer offers.
		Control = 4, Security = 5, StepMasterRecordWrite = 6, StepRecordWrite = 7,
	}

	public enum WFVisibilities
	{
		Visible,
		Hidden
	}

	public const string XMLTAG = "WorkflowButtonInfo";

	public string XmlElementTag => "WorkflowButtonInfo";

	protected ButtonOperation oper = ButtonOperation.Unknown;

	/// <summary>
	/// A new instance starts as Inherited, but Clear and ReadXml both fall back to Visible.
	/// </summary>
	protected Visibilities visibility = Visibilities.Inherited;

	protected string caption = "";

	protected string picture = "";

	public WorkflowButtonInfo()
	{
	}

	public WorkflowButtonInfo(ButtonOperation oper)
	{
		this.oper = oper;
	}

	/// <summary>
	/// Takes only a non-blank caption or picture, and only a Visible or Hidden visibility.
	/// Inherited and the other visibility values leave this instance's visibility as it was, and
	/// Operation is never copied. Example: a source that is Inherited with caption "Send" changes
	/// only the caption.
	/// </summary>
	public void Override(WorkflowButtonInfo srcInfo)
	{
		if (!string.IsNullOrWhiteSpace(srcInfo.caption))
		{
			caption = srcInfo.caption;
		}
		if (!string.IsNullOrWhiteSpace(srcInfo.picture))
		{
			picture = srcInfo.picture;
		}
		if (srcInfo.visibility == Visibilities.Visible)
		{
			visibility = Visibilities.Visible;
		}
		else if (srcInfo.visibility == Visibilities.Hidden)
		{
			visibility = Visibilities.Hidden;
		}
	}

	public ButtonOperation Operation
	{
		get
		{
			return oper;
		}
		set
		{
			oper = value;
		}
	}

	public Visibilities Visibility
	{
		get
		{
			return visibility;
		}
		set
		{
			visibility = value;
		}
	}

	/// <summary>
	/// A value that cannot be parsed falls back to Visible. Enum.TryParse also accepts numeric
	/// strings, so "4" becomes Control.
	/// </summary>
	public string VisibilityAsString
	{
		get
		{
			return visibility.ToString();
		}
		set
		{
			if (!Enum.TryParse<Visibilities>(value, out visibility))
			{
				visibility = Visibilities.Visible;
			}
		}
	}

	public string Caption
	{
		get
		{
			return caption;
		}
		set
		{
			caption = value;
		}
	}

	public string Picture
	{
		get
		{
			return picture;
		}
		set
		{
			picture = value;
		}
	}

	public void Clear()
	{
		visibility = Visibilities.Visible;
		caption = "";
		picture = "";
	}

	/// <summary>
	/// A freshly constructed instance is Inherited, so it is not considered empty until Clear or
	/// ReadXml sets it to Visible.
	/// </summary>
	public bool IsEmpty => visibility == Visibilities.Visible && string.IsNullOrWhiteSpace(caption) && string.IsNullOrWhiteSpace(picture);

	/// <summary>
	/// True only for Visible; Inherited and every other value count as not visible.
	/// </summary>
	public bool IsVisible => visibility == Visibilities.Visible;

	public override string ToString()
	{
		return "";
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	/// <summary>
	/// Clear runs first, so a missing Caption or Picture reads as "". A missing or unknown
	/// Visibility becomes Visible, and a missing or unknown Operation becomes Unknown.
	/// </summary>
	public void ReadXml(XmlReader xmlReader)
	{
		Clear();
		string attribute = xmlReader.GetAttribute("Operation");
		if (!Enum.TryParse<ButtonOperation>(attribute, out oper))
		{
			oper = ButtonOperation.Unknown;
		}
		attribute = xmlReader.GetAttribute("Visibility");
		if (!Enum.TryParse<Visibilities>(attribute, out visibility))
		{
			visibility = Visibilities.Visible;
		}
		attribute = xmlReader.GetAttribute("Caption");
		if (attribute != null)
		{
			caption = attribute;
		}
		attribute = xmlReader.GetAttribute("Picture");
		if (attribute != null)
		{
			picture = attribute;
		}
	}

	/// <summary>
	/// A blank caption or picture is left out entirely; ReadXml then restores it as "", so blank
	/// values survive a round trip.
	/// </summary>
	public void WriteXml(AlfaXmlWriter xmlWriter)
	{
		xmlWriter.WriteStartElement("WorkflowButtonInfo");
		xmlWriter.WriteAttributeString("Operation", oper.ToString());
		xmlWriter.WriteAttributeString("Visibility", visibility.ToString());
		if (!string.IsNullOrWhiteSpace(caption))
		{
			xmlWriter.WriteAttributeString("Caption", caption);
		}
		if (!string.IsNullOrWhiteSpace(picture))
		{
			xmlWriter.WriteAttributeString("Picture", picture);
		}
		xmlWriter.WriteEndElement();
	}
}
