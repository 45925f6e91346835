/*
 * Groups support types for running workflows. AlfaWorkflowStateContext is a name/value store of
 * strings for one step's state. It is written to and read from an XML element and kept in the step
 * record's StateContext field. WorkflowGraph builds one step per step template and links each step
 * to the steps that name it as a next step. It then applies stored step rows and decides whether a
 * step may be entered by walking its inputs for waiting steps. The remaining classes only carry
 * data.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;
using System.Collections.Specialized;

using QuanoLix;

namespace AlfaCore
{
  //--------------------------------------------------------------------------------
  public class AlfaWorkflowStateContext : IAlfaXmlSerializable
  {
    /// <summary>
    /// NameValueCollection compares keys without regard to case. The indexer replaces a value,
    /// while Add appends to it.
    /// </summary>
    protected NameValueCollection vars = new NameValueCollection();
    public const string XMLTAG = "AlfaWorkflowStateContext";
    //--------------------------------------------------------------------------------
    public string XmlElementTag { get{ return XMLTAG; } }
    //--------------------------------------------------------------------------------
    public void Clear()
    {
      vars.Clear();
    }
    //--------------------------------------------------------------------------------
    public void Put (string aName, string aValue)
    {
      // Replaces any earlier value for the name. A null or empty value later reads back as "".
      vars[aName] = aValue;
    }
    //--------------------------------------------------------------------------------
    public void Put(string aName, AlfaReference aRef)
    {
      // Stored as the reference's text and parsed back by the AlfaReference string constructor in
      // GetReference.
      vars[aName] = aRef.ToString();
    }
    //--------------------------------------------------------------------------------
    public void Put(string aName, bool aValue)
    {
      // XmlConvert writes "true" or "false", which GetBoolValue parses back.
      vars[aName] = XmlConvert.ToString(aValue);
    }
    //--------------------------------------------------------------------------------
    public string GetString (string aName)
    {
      string str = vars[aName];
      // A missing name and an empty value both give "".
      if (!string.IsNullOrEmpty(str)) return str;
      return "";
    }
    //--------------------------------------------------------------------------------
    public AlfaReference GetReference (string aName)
    {
      string refStr = vars[aName];
      if (!string.IsNullOrEmpty(refStr))
	      return new AlfaReference(refStr);
      return AlfaReference.Empty;
    }
    //--------------------------------------------------------------------------------
    public bool GetBoolValue(string aName)
    {
      string str = GetString(aName);
      // A missing or empty value gives false. Text that XmlConvert does not accept as a boolean,
      // such as "yes", makes ToBoolean throw a FormatException.
      return (!string.IsNullOrEmpty(str) && XmlConvert.ToBoolean(str));
    }
    //--------------------------------------------------------------------------------
    public AlfaReference User{ get{ return GetReference("User"); } set{ Put ("User", value); } }
    public string Message { get{ return GetString("Message"); } set{ Put ("Message", value); } }
    public AlfaReference EventEntry { get { return GetReference("EventEntry"); } set { Put("EventEntry", value); } }
    public bool EnterNextSteps { get { return GetBoolValue("EnterNextSteps"); } set { Put("EnterNextSteps", value); } }
        //--------------------------------------------------------------------------------
        public void ReadXml(XmlReader reader)
    {
      // Clearing first means the read replaces the content rather than merging into it.
      Clear();
      // A self-closing container has no children; reading on would consume the nodes that follow
      // it.
      if (reader.IsEmptyElement) return;
      while (reader.Read())
      {
	       if (reader.NodeType == XmlNodeType.Element)
	       {
		        if (reader.Name == "Variable")
		        {
		          string sName = reader.GetAttribute ("Name");
		          string sVal = reader.GetAttribute ("Value");
		          // Variables whose name or value is missing or empty are dropped.
		          if (!string.IsNullOrEmpty(sVal) && !string.IsNullOrEmpty(sName))
			          vars.Add (sName, sVal);
		        }
	       }
	       // Variables are written without content and so have no end tags. The first end tag met
	       // is therefore the container's own closing tag.
	       if (reader.NodeType == XmlNodeType.EndElement) break;
      }
    }
    //--------------------------------------------------------------------------------
    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement (XMLTAG);
      foreach (string name in vars.AllKeys)
      {
	      string sVal = vars[name];
	      // Empty values are not written, which matches ReadXml dropping them.
	      if (!string.IsNullOrEmpty (sVal))
	      {
          writer.WriteStartElement ("Variable");
	        writer.WriteAttributeString ("Name", name);
	        writer.WriteAttributeString ("Value", sVal);
          writer.WriteEndElement();
	      }
      }
      writer.WriteEndElement();
    }
    //--------------------------------------------------------------------------
    public void ReadFromDatabase(AlfaModelSource ms, AlfaReference aStep)
    {
      // Reads only the StateContext column of the given WorkflowStep record.
      AlfaSelectSql sql = new AlfaSelectSql("WorkflowStep", aStep, "StateContext");
      AlfaDataSet ds = ms.GetDataSet(sql);
      // With no matching row the method returns before reading, so the current variables are left
      // as they are, not cleared.
      if (ds.Count == 0) return;
      string sContext = ds.GetString(0, "StateContext");
      XmlSerializableUtils.ReadXml(this, XMLTAG, sContext);
    }
    //--------------------------------------------------------------------------
    public void SaveIntoDatabase(AlfaModelSource ms, AlfaReference aStep)
    {
      bool needTransaction = false;
      // An in-memory transaction is opened only if none is active, and only that one is ended
      // here. b becomes true only after the value is written, so an exception ends the transaction
      // with false.
      if (ms.GetActiveTransaction() == null)
      {
        ms.StartInMemoryTransaction (true);
        needTransaction = true;
      }
      bool b = false;
      try
      {
        ms.GetInstanceForUpdate(aStep);
        string sContext = XmlSerializableUtils.WriteXml(this);
        ms.Context.PutValue(aStep, "StateContext", sContext);
        b = true;
      }
      finally
      {
        if (needTransaction) ms.EndInMemoryTransaction (b, false);
      }
    }
  }
  //--------------------------------------------------------------------------------
  [Serializable]
	public class WorkflowEmail
  {
    /// <summary>
    /// StepReference starts as null, unlike User, which starts as AlfaReference.Empty.
    /// </summary>
    public AlfaReference StepReference = null;
    public AlfaWorkflowTemplate RuntimeWorkflowTemplate = null;
    public string Step = "";
    public string TextTemplate = "";
    public AlfaReference User = AlfaReference.Empty;
    public string Subject = "";
    public string Body = "";
  }
	//--------------------------------------------------------------------------------
  [Serializable]
  public class WorkflowEmailArray : AlfaObjectArray
  {
  }
  //--------------------------------------------------------------------------------
  public class WorkflowGraph
  {
    private AlfaWorkflow workflow;
    private AlfaWorkflowStepArray steps = new AlfaWorkflowStepArray();
    /// <summary>
    /// Step names listed here are skipped when stored rows are applied in ReadFromDatabase. Callers
    /// fill the list through ContextSteps.
    /// </summary>
    private AlfaStrArray contextSteps = new AlfaStrArray();
    //--------------------------------------------------------------------------------
    public WorkflowGraph (AlfaWorkflow aWorkflow)
    {
      workflow = aWorkflow;
    }
    //--------------------------------------------------------------------------------
    public AlfaWorkflowStepArray Steps { get{ return steps; } }
    public AlfaStrArray ContextSteps { get { return contextSteps; } }
    //--------------------------------------------------------------------------------
    public static WorkflowGraph Create(AlfaWorkflow aWorkflow)
    {
        WorkflowGraph graph = new WorkflowGraph(aWorkflow);
        // The order matters: Create must build the steps before ReadFromDatabase can match stored
        // rows to them by name.
        graph.Create();
        graph.ReadFromDatabase();
        return graph;
    }
    //--------------------------------------------------------------------------------
    public void Create()
    {
	    // Maps template names to steps. Two templates with the same name make Hashtable.Add throw
	    // an ArgumentException.
	    Hashtable hash = new Hashtable();
	    for (int i = 0; i < workflow.Template.StepTemplates.Count; i++)
	    {
          AlfaWorkflowStepTemplate template = workflow.Template.StepTemplates[i];
          AlfaWorkflowStep step = new AlfaWorkflowStep(workflow, template);

          // Every step starts in state None until a stored row overrides it.
          step.State = AlfaWorkflowStep.States.None;
          steps.Add(step);
          hash.Add(template.Name, step);
      }
      for (int i = 0; i < steps.Count; i++)
      {
        AlfaWorkflowStep step = steps[i];
        // Inputs holds predecessors: if step A lists B among its next steps, B.Inputs receives A.
        // Next-step names with no matching template are ignored.
        for (int j = 0; j < step.Template.NextStepNames.Count; j++)
        {
          AlfaWorkflowStep input = (AlfaWorkflowStep) hash [step.Template.NextStepNames[j]];
          if (input != null) input.Inputs.Add (step);
        }
      }
    }
    //--------------------------------------------------------------------------------
    public void ReadFromDatabase()
    {
      Hashtable stepHash = new Hashtable();
      AlfaSql sql = new AlfaSql("WorkflowStep", "NewArtifact,StartStep,Artifact," +
                                "PreviousStep,Name,State,LastError,SignOnUsers,SignOffUsers,Caption,DueDate,ReminderFrequence,SignOnUserGroups,SignOffUserGroups", "Start");
      sql.Where = "Workflow CONTAINS " + workflow.Reference.ToSqlString();
      sql.SortOrder = SqlSortOrder.Descending;
      AlfaDataSet ds = workflow.MS.GetDataSet(sql);
      for (int i = 0; i < ds.Count; i++)
      {
        string sName = ds.GetString(i, "Name");
        if (contextSteps.Contains(sName)) continue;
        AlfaWorkflowStep step = steps.FindByName(sName);
        // Rows for names without a template are ignored. If two rows exist for the same name, the
        // later-started one is applied and the earlier one is skipped through stepHash.
        if (step == null || stepHash.ContainsKey(sName)) continue;
        step.SetAttributes(ds, i);
        stepHash.Add(sName, step);
      }
    }
    //--------------------------------------------------------------------------------
    public AlfaWorkflowStepArray GetWaitingSteps()
    {
      AlfaWorkflowStepArray arr = new AlfaWorkflowStepArray();
      for (int i = 0; i < steps.Count; i++)
      {
        AlfaWorkflowStep step = steps[i];
        if (step.IsWaitingState()) arr.Add (step);
      }
      return arr;
    }
    //--------------------------------------------------------------------------------
    public bool CanEnterStep(string prevStep, AlfaWorkflowStep aStep)
    {
      // A step that is already waiting cannot be entered again.
      if (aStep.IsWaitingState()) return false;
      AlfaStrArray done = new AlfaStrArray();
      // The new list starts with the target's name, which CheckInputPath reads back as done[0] at
      // every depth. The previous step is added so the walk does not climb back through it.
      done.Adjoin(aStep.Name);
      if (!string.IsNullOrWhiteSpace(prevStep)) done.Add(prevStep);
      if (!CheckInputPath(aStep, done)) return false;

      return true;
    }
    //--------------------------------------------------------------------------------
    private bool CheckInputPath(AlfaWorkflowStep aStep, AlfaStrArray done)
    {
      // Example with A→B→C and C naming A as a next step: checking A walks C, then B. B has A as
      // an input, so true is returned there, and a loop through the target's own successors does
      // not block it.
      if (done.Count > 0 && aStep.Inputs.FindByName(done[0]) != null) // exception for going backwards via nextsteps!
        return true;
      for (int i = 0; i < aStep.Inputs.Count; i++)
      {
        AlfaWorkflowStep input = aStep.Inputs[i];
        // Inputs that share the current step's non-empty branch marker are skipped and do not
        // block it.
        if (!string.IsNullOrEmpty(input.BranchGuid) && input.BranchGuid.Equals(aStep.BranchGuid)) continue;
        // Names already in done are not visited again, which also ends the walk on cycles.
        if (done.Contains(input.Name)) continue;
        done.Add(input.Name);
        // Any waiting step upstream of the target blocks entry to it.
        if (input.IsWaitingState()) return false;
        if (!CheckInputPath(input, done)) return false;
      }
      return true;
    }
    //--------------------------------------------------------------------------------
  }
  //--------------------------------------------------------------------------------
  public class WorkflowException : Exception
  {
    public enum Types
    {
           WorkflowAlreadyExistsForObject,
           InvalidQuery
    }
    //--------------------------------------------------------------------------------
    public WorkflowException (string aMsg) : base(aMsg)
    {
    }
  }
  //--------------------------------------------------------------------------------
  public class WorkflowArguments
  {
    public string EventCallbackID = "";
    public string EventBaseObject = "";
    public string EventRestService = "";
    public string EventRestUserName = "";
    public string EventRestPassword = "";
  }
  //--------------------------------------------------------------------------------
}
