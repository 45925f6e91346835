/*
 * Creates a mandate with ID 7, exports its NAME, ID and DESCRIPTION to a temporary XML file, then
 * sets ID to 9 and gives it a description, and imports the file twice. The eMerge import keeps ID
 * 9, and the eSubstitute import sets ID back to 7 while the later description stays, as it was
 * empty at export. After each import, ReadMandate queries by the unique name and must find one
 * row. The finally block deletes the mandate only once it has a reference, then removes the file.
 */
using System;
using System.IO;
using AlfaCore;
using PrideRen;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// The instance export and import of 039_MiteRex (ExpImpManager.Export/Import) on the local
	/// repository: an exported instance is found again by its GUID on import; eMerge fills only its
	/// empty values, eSubstitute writes the file's values over the instance's.
	/// </summary>
	public class ExportImportTests
	{
		[Fact]
		public void ExportedMandateIsMergedAndSubstitutedByItsGuid()
		{
			// The GUID makes the name unique, so ReadMandate sees only this test's mandate.
			string name = "Exported mandate " + Guid.NewGuid().ToString("N");
			string file = Path.Combine(Path.GetTempPath(), "Repository.Tests_" + Guid.NewGuid().ToString("N") + ".xml");
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			// Stays empty if the insert never runs, so the finally block skips the delete.
			AlfaReference mandate = AlfaReference.Empty;
			try
			{
				ms.StartInMemoryTransaction(true);
				AlfaInstance inst = ms.CreateInstance("ALFA_MANDATE");
				inst.PutValue("NAME", name);
				inst.PutValue("ID", 7);
				mandate = inst.Reference;
				Assert.True(ms.EndInMemoryTransaction(true).Executed);

				AlfaExportDef def = new AlfaExportDef();
				// DESCRIPTION is listed but still empty when the export runs.
				def.ReadXml("<AlfaExportDef Name=\"Mandates\"><ExportClass ClassName=\"ALFA_MANDATE\" PropertiesToExport=\"NAME,ID,DESCRIPTION\" /></AlfaExportDef>");
				def.Header.InstancesToExport.Add(mandate);
				def.Header.OutputFile = file;
				def.Init(ms);
				new AlfaExportImport(ms).ExportToFile(def);

				ms.StartInMemoryTransaction(true);
				AlfaInstRef iRef = new AlfaInstRef(mandate);
				// Loads the instance into iRef for update; PutValue on iRef.Instance needs this
				// first.
				ms.GetInstanceForUpdate(iRef);
				iRef.Instance.PutValue("ID", 9);
				iRef.Instance.PutValue("DESCRIPTION", "changed after the export");
				Assert.True(ms.EndInMemoryTransaction(true).Executed);

				AlfaExportHeader header = AlfaExportImport.ReadHeaderFromFile(file);
				header.InstImportType = AlfaInstImportType.eMerge;
				new AlfaExportImport(ms).ImportInstancesFromFile(header, file);
				AlfaDataSet ds = ReadMandate(ms, name);
				// One row means the import found the existing mandate by its GUID instead of
				// adding a second one.
				Assert.Equal(1, ds.Count);
				Assert.Equal(9, ds.GetInt(0, "ID"));

				header.InstImportType = AlfaInstImportType.eSubstitute;
				new AlfaExportImport(ms).ImportInstancesFromFile(header, file);
				ds = ReadMandate(ms, name);
				Assert.Equal(1, ds.Count);
				Assert.Equal(7, ds.GetInt(0, "ID"));
				Assert.Equal("changed after the export", ds.GetString(0, "DESCRIPTION"));
			}
			finally
			{
				if (!mandate.IsEmpty)
				{
					ms.StartInMemoryTransaction(true);
					ms.DeleteInstance(mandate);
					ms.EndInMemoryTransaction(true);
				}
				ms.Clear();
				File.Delete(file);
			}
		}

		private static AlfaDataSet ReadMandate(AlfaModelSource ms, string aName)
		{
			AlfaSql sql = new AlfaSql("ALFA_MANDATE", "NAME,ID,DESCRIPTION", "ID");
			sql.Where = "NAME = '" + aName + "'";
			return ms.GetDataSet(sql);
		}
	}
}
