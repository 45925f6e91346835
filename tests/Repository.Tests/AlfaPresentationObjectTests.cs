using AlfaCore;
using PrideRen;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// A presentation object takes its view mode from the user's rights on its base object when it
	/// is set up (Init, through SetPOViewMode).
	/// </summary>
	public class AlfaPresentationObjectTests
	{
		/// <summary>
		/// An object whose rights are exactly Read (here an artifact of an open workflow step with
		/// exclusive edit rights, for a user not signed on, as in ExclusiveEditRightsTests) is
		/// shown read-only.
		/// </summary>
		[Fact]
		public void AnObjectTheUserMayOnlyReadIsShownReadOnly()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			AlfaReference artifact = ms.UserManager.ReadUser("BATCH").Reference;
			ms.StartInMemoryTransaction(true);
			AlfaInstance step = ms.CreateInstance("WorkflowStep");
			step.PutValue("State", AlfaWorkflowStep.States.Pending.ToString());
			step.PutValue("ExclusiveEditRights", true);
			step.PutValue("Artifact", artifact);
			Assert.True(ms.EndInMemoryTransaction(true).Executed);
			try
			{
				AlfaModelSource userMs = ModelSourceTests.OpenModelSource("ADMIN");
				Assert.Equal(AccessRights.Read, userMs.RightsManager.GetInstanceRights(artifact));
				AlfaPresentationObject po = new AlfaPresentationObject(userMs, null, "po");
				po.SetBaseReference(artifact);
				po.Init();
				Assert.Equal(AppViewMode.ReadOnly, po.ViewMode);
				userMs.Clear();
			}
			finally
			{
				DocumentsAndJobArgumentsTests.DeleteInstances(ms, step.Reference);
				ms.Clear();
			}
		}
	}
}
