using AlfaCore;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// The standard import finds the stored object of an import entry by the class key that its
	/// class definition names (StdImport.GetAlfaInstance, as ITPlanImport calls it), on the local repository.
	/// </summary>
	public class StdImportTests
	{
		/// <summary>An import whose file defines the class WorkflowStep with the key Artifact.</summary>
		private class WorkflowStepImport : StdImport
		{
			public WorkflowStepImport(AlfaModelSource aMS) : base(null, aMS)
			{
				classDefs.Add("WorkflowStep", new StdImportClassDef { ClassName = "WorkflowStep", Key = "Artifact" });
			}
		}

		/// <summary>The entry gives the reference key as text, in the form a reference is written.</summary>
		[Fact]
		public void EntryWithAReferenceKeyFindsTheStoredObject()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			AlfaReference artifact = AlfaReference.Empty;
			AlfaReference step = AlfaReference.Empty;
			try
			{
				ms.StartInMemoryTransaction(true);
				AlfaInstance mandate = ms.CreateInstance("ALFA_MANDATE");
				mandate.PutValue("NAME", "Import key artifact");
				artifact = mandate.Reference;
				AlfaInstance inst = ms.CreateInstance("WorkflowStep");
				inst.PutValue("Artifact", artifact);
				step = inst.Reference;
				Assert.True(ms.EndInMemoryTransaction(true).Executed);

				StdImportInstance entry = new StdImportInstance { ClassName = "WorkflowStep" };
				entry.Props.Add("Artifact", new AlfaStrValue { Datum = artifact.ToString() });

				Assert.Equal(step, new WorkflowStepImport(ms).GetAlfaInstance(ms, entry));
			}
			finally
			{
				DocumentsAndJobArgumentsTests.DeleteInstances(ms, step, artifact);
				ms.Clear();
			}
		}
	}
}
