using System;
using System.Linq;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// 070 -RescanResponsibility and -StepClosure on a repository with workflow classes:
	/// the classes in the form the workflow engine reads them (the step's user lists are reference
	/// arrays kept in RELATIONS, the Workflow class has no SourceArtifact), a run-time template whose
	/// step names ADMIN as responsible, and a running workflow with its pending step.
	/// </summary>
	public class WorkflowRescanTests
	{
		private static readonly string[][] Classes =
		{
			new[] { "901", "WorkflowBase" },
			new[] { "902", "Workflow", "Name:String", "Caption:String", "State:String", "Category:String", "Artifact:Reference", "Initiator:Reference",
				"Owner:Reference", "Template:Reference", "RuntimeTemplate:Reference", "Locker:Reference", "ParentStep:Reference", "End:DateTime" },
			new[] { "903", "WorkflowStep", "Name:String", "Caption:String", "State:String", "LastError:String", "NewArtifact:Boolean", "StartStep:Boolean",
				"Confirmable:Boolean", "ReminderFrequence:Integer", "DueDate:DateTime", "End:DateTime", "Workflow:Reference", "Artifact:Reference",
				"PreviousStep:Reference", "Locker:Reference", "SignOnUsers:ReferenceArray", "SignOffUsers:ReferenceArray",
				"SignOnUserGroups:ReferenceArray", "SignOffUserGroups:ReferenceArray" },
			new[] { "904", "WorkflowEventTable", "Workflow:Reference", "Step:Reference", "Type:String", "Actor:Reference", "TimeStamp:DateTime",
				"Message:Text", "AffectedActors:ReferenceArray", "AffectedObjects:ReferenceArray" },
			new[] { "905", "WorkflowTemplate", "Name:String", "XmlDef:Text", "State:String", "Owner:Reference" },
			new[] { "906", "ALFA_WF_RUNTIMETEMPLATE", "XmlDef:Text", "Template:Reference" },
		};

		private const string TemplateXml = "<AlfaWorkflowTemplate Name=\"{0}\"><AlfaWorkflowStep Name=\"Approve\" Type=\"Editor\" ConfirmationType=\"AllUsers\" " +
			"AllowAutomaticClosure=\"true\" PersonSql=\"BRIRITOR_QUERY_400&#13;&#10;FIND Person&#13;&#10;WHERE USER_NAME = 'ADMIN'&#13;&#10;\" /></AlfaWorkflowTemplate>";

		/// <summary>Creates the classes where the repository has none (true then) and opens a model source that reads them.</summary>
		private static bool CreateClasses(out AlfaModelSource ms)
		{
			ms = ModelSourceTests.OpenModelSource();
			bool bCreate = ms.FindClassByName("Workflow") == null;
			foreach (string[] cls in bCreate ? Classes : new string[0][])
			{
				string[][] props = cls.Skip(2).Select(p => p.Split(':')).ToArray();
				ms.DB.ExecuteSql($"INSERT INTO ALFACLASS (CLASSID, CLASSNAME, CLASSDEF) VALUES ({cls[0]}, '{cls[1]}', '<AlfaClass Name=\"{cls[1]}\" Id=\"{cls[0]}\" " +
					$"DBTableName=\"{cls[1]}\" HasTable=\"{(props.Length > 0 ? "true" : "false")}\">" + string.Concat(props.Select(p => $"<AlfaProp Name=\"{p[0]}\" TechName=\"A_{p[0]}\" " +
					$"Type=\"{p[1]}\" Size=\"255\" TypeInfo=\"Person\" RefSupport=\"true\" IsPersistent=\"true\" />")) + "</AlfaClass>')");
				if (props.Length == 0)
					continue;
				ms.DB.ExecuteSql($"INSERT INTO ALFAINSTID (CLASSID, INSTCOUNTER) VALUES ({cls[0]}, 1)");
				// the columns in the order the class cursor writes them: REFSTR, INSTGUID, the properties, MANDATEMASK, ALFA_INSTID
				ms.DB.ExecuteSql($"CREATE TABLE {cls[1]} (REFSTR VARCHAR(20) NOT NULL, INSTGUID VARCHAR(33)" +
					string.Concat(props.Where(p => p[1] != "ReferenceArray").Select(p => $", A_{p[0]} " + (p[1] == "String" ? "VARCHAR(256)" : p[1] == "Reference" ? "VARCHAR(20)" :
					p[1] == "DateTime" ? "TIMESTAMP" : p[1] == "Text" ? "TEXT" : p[1] == "Integer" ? "INTEGER" : "SMALLINT"))) + ", MANDATEMASK INTEGER, ALFA_INSTID INTEGER PRIMARY KEY)");
			}
			if (bCreate)
			{
				ms.Clear();
				ms = ModelSourceTests.OpenModelSource();
			}
			ms.Context.LogWriter = new ADIF_LogWriter(ms, new RemoteProcedureCall(), new ADIF_Arguments());
			((ADIF_LogWriter)ms.Context.LogWriter).Open();
			return bCreate;
		}

		private static void DropClasses(AlfaModelSource ms, bool bCreated)
		{
			for (int i = 0; bCreated && i < Classes.Length; i++)
			{
				ms.DB.ExecuteSql("DELETE FROM RELATIONS WHERE FROMREF LIKE '" + Classes[i][0] + "-%'");
				ms.DB.ExecuteSql("DELETE FROM ALFAINSTID WHERE CLASSID = " + Classes[i][0]);
				ms.DB.ExecuteSql("DELETE FROM ALFACLASS WHERE CLASSID = " + Classes[i][0]);
				ms.DB.ExecuteSql("DROP TABLE IF EXISTS " + Classes[i][1]);
			}
			ms.Clear();
		}

		/// <summary>A run-time template of the name, and a running workflow of it with its pending step Approve that nobody is responsible for.</summary>
		private static AlfaReference CreateRunningWorkflow(AlfaModelSource ms, string aName, out AlfaReference aStep)
		{
			ms.StartInMemoryTransaction(true);
			AlfaInstance template = ms.CreateInstance("ALFA_WF_RUNTIMETEMPLATE");
			template.PutValue("XmlDef", string.Format(TemplateXml, aName));
			AlfaInstance wf = ms.CreateInstance("Workflow");
			wf.PutValue("Name", aName);
			wf.PutValue("State", AlfaWorkflow.States.Running.ToString());
			wf.PutValue("RuntimeTemplate", template.Reference);
			AlfaInstance step = ms.CreateInstance("WorkflowStep");
			step.PutValue("Name", "Approve");
			step.PutValue("State", AlfaWorkflowStep.States.Pending.ToString());
			step.PutValue("Workflow", wf.Reference);
			Assert.True(ms.EndInMemoryTransaction(true).Executed);
			aStep = step.Reference;
			return wf.Reference;
		}

		/// <summary>The workflow of a Workflow class without SourceArtifact is read (AlfaWorkflow.ReadWorkflow).</summary>
		[Fact]
		public void WorkflowOfAClassWithoutSourceArtifactIsRead()
		{
			bool bCreated = CreateClasses(out AlfaModelSource ms);
			try
			{
				string name = "WF" + Guid.NewGuid().ToString("N");
				AlfaReference wf = CreateRunningWorkflow(ms, name, out _);
				Assert.Equal(name, AlfaWorkflow.ReadWorkflow(ms.Context, wf).Name);
			}
			finally
			{
				DropClasses(ms, bCreated);
			}
		}

		/// <summary>
		/// -RescanResponsibility writes the responsible user into the step's SignOnUsers, and the
		/// step, read back with that user, waits for the confirmation.
		/// </summary>
		[Fact]
		public void RescanWritesTheResponsibleUserAndTheStepWaits()
		{
			bool bCreated = CreateClasses(out AlfaModelSource ms);
			try
			{
				string name = "WF" + Guid.NewGuid().ToString("N");
				AlfaReference wf = CreateRunningWorkflow(ms, name, out _);
				ms.WorkflowManager.ReadFromDatabase();
				ms.WorkflowManager.RescanResponsibility(name, WorkflowRescanModes.ReapplyStepDelegation);

				AlfaWorkflowStepArray steps = AlfaWorkflow.ReadWorkflow(ms.Context, wf).ReadCurrentSteps(true);
				Assert.Single(steps);
				Assert.Equal(ms.UserManager.ReadUser("ADMIN").Reference, Assert.Single(steps[0].SignOnUsers));
			}
			finally
			{
				DropClasses(ms, bCreated);
			}
		}

		/// <summary>-StepClosure stores the end time of the step it closes.</summary>
		[Fact]
		public void ClosedStepHasItsEndTime()
		{
			bool bCreated = CreateClasses(out AlfaModelSource ms);
			try
			{
				string name = "WF" + Guid.NewGuid().ToString("N");
				CreateRunningWorkflow(ms, name, out AlfaReference step);
				ms.WorkflowManager.AutoCloseStep(name);

				AlfaDataSet ds = ms.GetDataSet(new AlfaSelectSql("WorkflowStep", step, "State,End"));
				Assert.Equal(AlfaWorkflowStep.States.Confirmed.ToString(), ds.GetString(0, "State"));
				Assert.NotEqual(DateTime.MinValue, ds.GetDate(0, "End"));
			}
			finally
			{
				DropClasses(ms, bCreated);
			}
		}
	}
}
