/*
 * The test stores an assembly instance with real DLL bytes in the test repository, archives the
 * repository to a temporary file, and restores that file into a database named after the shipped
 * alias's database plus "_restore". The first finally deletes the instance and clears the model
 * source before the restore starts, so the restored copy can only come from the archive. The
 * second part opens the new database directly and gives it a bare model source with its
 * compatibility and version checks turned off.
 */
using System;
using System.IO;
using AlfaCore;
using AlfaCore.ArchiveRestore;
using AlfaCore.Design;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// 006's db_archive and db_restore of a repository that holds an uploaded assembly (ALFA_ASSEMBLY,
	/// its BUFFER a ByteArray): the restore creates the class's table and the assembly comes back
	/// byte for byte.
	/// </summary>
	public class AssemblyArchiveTests
	{
		[Fact]
		public void AnUploadedAssemblyIsRestoredByteForByte()
		{
			// The xUnit assembly gives real DLL content that exists wherever the tests run.
			byte[] content = File.ReadAllBytes(typeof(Assert).Assembly.Location);
			string name = "archived_" + Guid.NewGuid().ToString("N") + ".dll";
			string file = Path.Combine(Path.GetTempPath(), "Repository.Tests_" + Guid.NewGuid().ToString("N") + ".adbz");
			AlfaMSAlias target = ModelSourceTests.ReadShippedAlias().Clone();
			target.DatabaseName += "_restore";
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			AlfaInstance assembly = null;
			try
			{
				ms.StartInMemoryTransaction();
				assembly = ms.CreateInstance(AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY);
				assembly.PutValue("NAME", name);
				assembly.PutValue("BUFFER", content);
				Assert.True(ms.EndInMemoryTransaction(true).Executed, "the insert was not committed");
				// User settings, internal documents and audit data are left out of the archive,
				// leaving less to restore.
				Assert.True(new AlfaDBArchiveManager(ms.DB) { UserSettings = false, InternalDocuments = false, Audit = false, SqueezeAudit = false }.Run(file));
				// FORCE ends other sessions on the old database, so one left by an earlier run is
				// replaced.
				ms.DB.ExecuteSql("DROP DATABASE IF EXISTS " + target.DatabaseName + " WITH (FORCE)");
				ms.DB.ExecuteSql("CREATE DATABASE " + target.DatabaseName);
			}
			finally
			{
				if (assembly != null)
					ms.DeleteInstances(new AlfaRefArray { assembly.Reference });
				ms.Clear();
			}

			AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(target, "");
			try
			{
				// The empty new database has no data for these checks to find.
				db.IsDatabaseCompatibilityCheckRequired = false;
				db.IsDatabaseLockCheckRequired = false;
				db.ModelSource = new AlfaModelSource(true) { CheckDbCompatibility = false, CheckProductVersion = false, AlfaProduct = AlfaProducts.BatchJob, ServiceProvider = ModelSourceTests.CreateServices(), DB = db };
				db.OpenBriritorConnection(true);
				db.BeforeRestoreDatabase();
				Assert.True(new AlfaDBRestoreManager(db, DeveloperMode.Expand) { Audit = false, SqueezeAudit = false, IgnoreCaseSensitivity = false }.Run(file));
				// Assemblies are keyed by name, and Assert.Equal compares the two arrays element
				// by element.
				Assert.Equal(content, (byte[])db.ReadAssemblies()[name]);
			}
			finally
			{
				db.Close();
				File.Delete(file);
			}
		}
	}
}
