/*
 * Holds one workflow history entry and moves it to and from records of the "WorkflowEventTable"
 * class. An entry carries its type, workflow, step, actor, timestamp, message, and lists of
 * affected actors and objects. CreateInstance asks the context for a new instance and fills it
 * through PutIntoInstance. PutIntoInstance also records the instance's reference and adds
 * relations only for lists that are not empty. ReadStepEvents queries the events of one type for
 * one step and rebuilds an event object from each row.
 */
using System;
using System.Collections;

using QuanoLix;

namespace AlfaCore
{
	public class AlfaWorkflowEvent
  {
    /// <summary>
    /// The same class name is used both to create instances and to query stored events.
    /// </summary>
    public const string AlfaClass = "WorkflowEventTable";
		public enum Types 
		{
			None,
			Error,
			WorkflowStarted, WorkflowSuspended, WorkflowResumed, WorkflowFinished, WorkflowUpdated,
			WorkflowWithdrawn, WorkflowTriggered, WorkflowTriggeredAndWait,
      StepEntered, StepExited, StepPerformed, StepConfirmed, StepConfirmedAsProxy, StepDelegated, StepRefused, 
      StepExpired, StepCanceled, StepResponsibilityRescanned, Resolved_StepResponsiblesNotFound,
    };
    protected Types type;
    public bool DelegateAll = false;
		/// <summary>
		/// Stays Empty until PutIntoInstance copies in the reference of the stored instance.
		/// </summary>
		protected AlfaReference reference = AlfaReference.Empty;
		public AlfaReference Workflow = AlfaReference.Empty;
    protected AlfaReference step = AlfaReference.Empty;
    protected AlfaReference actor = AlfaReference.Empty;
		protected DateTime timeStamp = DateTime.MinValue;
		protected string msg = "";
    protected AlfaRefArray affectedActors = new AlfaRefArray();
		protected AlfaRefArray affectedObjects = new AlfaRefArray();
    //--------------------------------------------------------------------------
    public AlfaWorkflowEvent()
    {
    }
    //--------------------------------------------------------------------------
    public AlfaWorkflowEvent(AlfaReference aStep, AlfaReference anActor, DateTime aTimeStamp)
    {
      step = aStep;
      actor = anActor;
      timeStamp = aTimeStamp;
    }
		//--------------------------------------------------------------------------
    public AlfaWorkflowEvent(Types aType, AlfaReference wfRef, AlfaReference curStep, AlfaReference anActor, DateTime aTimeStamp)
    {
			type = aType;
      Workflow = wfRef;
			step = curStep;
      actor = anActor;
			timeStamp = aTimeStamp;
		}
		//--------------------------------------------------------------------------
    public AlfaInstance CreateInstance(IAlfaContext aCntx)
    {
      AlfaInstance inst = aCntx.CreateInstance (AlfaClass);
      // Throws instead of returning null, so callers of CreateInstance always get an instance
      // back.
      if (inst == null) throw new AlfaSolutionException (string.Format(Tr.Translate("Cannot create {0} instance"), AlfaClass));
      PutIntoInstance (aCntx, inst);
      return inst;
    }
		//--------------------------------------------------------------------------
		public void PutIntoInstance (IAlfaContext aCntx, AlfaInstance anInst)
    {
      // The event keeps the new instance's reference before the values are written.
      reference = anInst.Reference;
      anInst.PutValue ("Workflow", Workflow);
      anInst.PutValue("Step", step);
			anInst.PutValue ("Type", type);
			anInst.PutValue ("Actor", actor);
			anInst.PutValue ("TimeStamp", timeStamp);
			anInst.PutValue ("Message", msg);
			// Affected actors and objects are stored as relations through the context, not as
			// instance values. An empty list adds no relation.
			if (affectedActors.Count > 0) aCntx.AddRelations (anInst.Reference, "AffectedActors", affectedActors);
			if (affectedObjects.Count > 0) aCntx.AddRelations (anInst.Reference, "AffectedObjects", affectedObjects);
		}
		//--------------------------------------------------------------------------
		public static ArrayList ReadStepEvents (AlfaModelSource ms, AlfaReference aStep, Types aType)
    {
      // Step and Type are not selected because the filter fixes them; they are copied from the
      // arguments instead. TimeStamp is passed as the ordering column.
      AlfaSql sql = new AlfaSql(AlfaClass, "Workflow,Actor,TimeStamp,Message,AffectedActors,AffectedObjects", "TimeStamp");
      // Matches events whose Step relation contains the given step and whose Type equals the enum
      // member's name, for example 'StepEntered'.
      sql.Where = "(AND Step CONTAINS " + aStep.ToSqlString() + " Type = '" + aType.ToString() + "')";
			AlfaDataSet ds = ms.GetDataSet (sql);
			ArrayList res = new ArrayList(ds.Count);
      for (int i = 0; i < ds.Count; i++)
      {
        AlfaWorkflowEvent ev = new AlfaWorkflowEvent();
        ev.type = aType;
        ev.step = aStep;
				ev.Workflow = ds.GetReference (i, "Workflow");
				ev.Actor = ds.GetReference (i, "Actor");
				ev.TimeStamp = ds.GetDate (i, "TimeStamp");
				ev.Message = ds.GetString (i, "Message");
				ev.affectedActors = ds.GetRefArray (i, "AffectedActors");
				ev.affectedObjects = ds.GetRefArray (i, "AffectedObjects");
				res.Add (ev);
			}
			return res;
    }
		//--------------------------------------------------------------------------
		public AlfaReference Reference { get{ return reference; } set{ reference = value; } }
    public AlfaReference Step { get{ return step; } set{ step = value; } }
		public AlfaReference Actor { get{ return actor; } set{ actor = value; } }
		public Types Type { get{ return type; } set{ type = value; } }
		public DateTime TimeStamp { get{ return timeStamp; } set{ timeStamp = value; } }
		public string Message { get{ return msg; } set{ msg = value; } }
		/// <summary>
		/// These getters return the live arrays, so callers fill affected actors or objects by
		/// adding to them before PutIntoInstance.
		/// </summary>
		public AlfaRefArray AffectedActors { get{ return affectedActors; } }
		public AlfaRefArray AffectedObjects { get{ return affectedObjects; } }
		//--------------------------------------------------------------------------
	}
}
