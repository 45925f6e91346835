using System;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// The GUID table's lookup and the in-memory side of a relation delete, on the local repository.
	/// </summary>
	public class GuidAndRelationTests
	{
		/// <summary>GetRecord hands the stored reference back to the caller (in a table of its own, dropped after).</summary>
		[Fact]
		public void GuidRecordGivesBackTheStoredReference()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			AlfaGuidManager guids = ms.DB.CreateGuidManager();
			guids.TableName = "RT_GUIDREF_" + Guid.NewGuid().ToString("N").Substring(0, 8);
			try
			{
				guids.CreateTable();
				string guid = Guid.NewGuid().ToString("N");
				AlfaReference stored = new AlfaReference(11, 22, 1);
				guids.InsertRecords(new AlfaStrArray { guid }, new AlfaRefArray { stored });

				AlfaReference found = AlfaReference.Empty;
				Assert.True(guids.GetRecord(guid, ref found));
				Assert.Equal(stored, found);
			}
			finally
			{
				guids.DeleteTable();
				ms.Clear();
			}
		}

		/// <summary>A deleted single reference is cleared on the instance held in memory, too.</summary>
		[Fact]
		public void DeletedRelationIsClearedOnTheInstanceInMemory()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			AlfaReference artifact = AlfaReference.Empty;
			AlfaReference step = AlfaReference.Empty;
			try
			{
				ms.StartInMemoryTransaction(true);
				AlfaInstance mandate = ms.CreateInstance("ALFA_MANDATE");
				mandate.PutValue("NAME", "Relation delete artifact");
				artifact = mandate.Reference;
				AlfaInstance inst = ms.CreateInstance("WorkflowStep");
				inst.PutValue("Artifact", artifact);
				step = inst.Reference;
				Assert.True(ms.EndInMemoryTransaction(true).Executed);
				Assert.NotNull(ms.GetInstance(step));

				int propId = ms.FindClassByName("WorkflowStep").GetPropertyIndex("Artifact");
				ms.DeleteRelationsFromDatabase(new AlfaRelationArray { new AlfaRelation(step, propId, artifact) });

				Assert.False(ms.FindInstanceInMemory(step).GetValue("Artifact").Defined());
			}
			finally
			{
				DocumentsAndJobArgumentsTests.DeleteInstances(ms, step, artifact);
				ms.Clear();
			}
		}
	}
}
