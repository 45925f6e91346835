using AlfaCore;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// An open workflow step with exclusive edit rights leaves its artifact read-only to a
	/// user who is not among its sign-on users or has signed off (AlfaRightsManager.GetInstanceRights
	/// through AlfaWorkflowManager.CheckExclusiveEditRights).
	/// </summary>
	public class ExclusiveEditRightsTests
	{
		/// <summary>Each case asks in a model source of its own, as the rights are cached.</summary>
		[Theory]
		[InlineData(AlfaWorkflowStep.States.Pending, false, false, AccessRights.Read)]
		[InlineData(AlfaWorkflowStep.States.Pending, true, false, AccessRights.Master)]
		[InlineData(AlfaWorkflowStep.States.Pending, true, true, AccessRights.Read)]
		[InlineData(AlfaWorkflowStep.States.Confirmed, false, false, AccessRights.Master)]
		public void AnOpenExclusiveStepDeniesEditingItsArtifactToWhoIsNotSignedOn(AlfaWorkflowStep.States aState, bool bSignedOn, bool bSignedOff, AccessRights expected)
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			AlfaReference admin = ms.UserManager.ReadUser("ADMIN").Reference;
			AlfaReference artifact = ms.UserManager.ReadUser("BATCH").Reference;
			ms.StartInMemoryTransaction(true);
			AlfaInstance step = ms.CreateInstance("WorkflowStep");
			step.PutValue("State", aState.ToString());
			step.PutValue("ExclusiveEditRights", true);
			step.PutValue("Artifact", artifact);
			// the user lists as the workflow engine writes them (AlfaWorkflow.RescanResponsibility)
			AlfaRefArray signOnUsers = bSignedOn ? new AlfaRefArray { admin } : new AlfaRefArray();
			AlfaRefArray signOffUsers = bSignedOff ? new AlfaRefArray { admin } : new AlfaRefArray();
			ms.Context.AddRelations(step.Reference, "SignOnUsers", signOnUsers);
			ms.Context.AddRelations(step.Reference, "SignOffUsers", signOffUsers);
			Assert.True(ms.EndInMemoryTransaction(true).Executed);
			try
			{
				AlfaModelSource userMs = ModelSourceTests.OpenModelSource("ADMIN");
				Assert.Equal(expected, userMs.RightsManager.GetInstanceRights(artifact));
				userMs.Clear();
			}
			finally
			{
				ms.StartInMemoryTransaction(true);
				ms.Context.RemoveRelations(step.Reference, "SignOnUsers", signOnUsers);
				ms.Context.RemoveRelations(step.Reference, "SignOffUsers", signOffUsers);
				ms.EndInMemoryTransaction(true);
				DocumentsAndJobArgumentsTests.DeleteInstances(ms, step.Reference);
				ms.Clear();
			}
		}
	}
}
