using System;
using System.Collections.Generic;
using System.IO;
using AlfaCore;
using AlfaCore.ArchiveRestore;
using AlfaCore.Design;
using AlfaCore.Infrastructure;
using QuanoLix;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// the tests share one repository: an archive must not see another test's rows come and go
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Repository.Tests
{
	/// <summary>
	/// The repository on the local PostgreSQL (README: install and setup), opened through the shipped
	/// alias file as the console jobs open it (AlfaInterface.OpenMS).
	/// </summary>
	public class ModelSourceTests
	{
		internal const string AliasName = "LocalPostgreSQL";

		internal static AlfaMSAlias ReadShippedAlias()
		{
			var aliasManager = new AlfaMSAliasManager();
			aliasManager.ReadXml();
			return aliasManager.Aliases.FindByName(AliasName);
		}

		internal static IServiceProvider CreateServices()
		{
			var services = new ServiceCollection();
			new AlfaCoreConfigurator().Build(services, new ConfigurationBuilder().Build());
			services.AddOptions();
			IServiceProvider serviceProvider = services.BuildServiceProvider();
			// what a host does before it opens a model source (DefaultSharedModelSourceAccessor)
			AlfaRunTimeEnv.InitFromRuntimeConfiguration(serviceProvider.GetRequiredService<IRuntimePathManager>(), serviceProvider);
			return serviceProvider;
		}

		/// <summary>Opens the repository as the system administrator, or as the named user (no password check) where one is given.</summary>
		internal static AlfaModelSource OpenModelSource(string anUserName = null)
		{
			AlfaMSAlias alias = ReadShippedAlias();
			var ms = new AlfaModelSource(true) { AlfaProduct = AlfaProducts.BatchJob, ServiceProvider = CreateServices() };
			ms.Alias = alias;
			AlfaRunTimeEnv.AlfaMode = AlfaMode.Service;
			ms.Start(anUserName == null ? AlfaLoginInfo.CreateSysAdminLoginInfo(alias) : new AlfaLoginInfo(anUserName, false, false) { Alias = alias }, true, true, false);
			return ms;
		}

		[Fact]
		public void ShippedAliasNamesThePostgreSqlDriverOnThisMachine()
		{
			AlfaMSAlias alias = ReadShippedAlias();
			Assert.NotNull(alias);
			Assert.Equal(AlfaDbDriverType.PostgreSQL, alias.DatabaseDriver);
			Assert.Equal("localhost", alias.DatabaseHost);
		}

		/// <summary>
		/// A LIKE pattern with backslashes (the document paths IDOC:\SYSTEM\..., 007's expired-report
		/// job) matches as on SQL Server, where LIKE has no escape character.
		/// </summary>
		[Fact]
		public void LikePatternTakesBackslashesAsTheyAre()
		{
			AlfaModelSource ms = OpenModelSource();
			try
			{
				Assert.Equal(1, ms.DB.GetDataSet(@"SELECT 1 AS N WHERE 'IDOC:\SYSTEM\X' LIKE 'IDOC:\SYSTEM\%'").GetRowsCount());
			}
			finally
			{
				ms.Clear();
			}
		}

		/// <summary>
		/// The job: a mandate created through the model source's transaction is read back through a
		/// query (AlfaSql, as the user manager reads the mandates) and deleted again.
		/// </summary>
		[Fact]
		public void InstanceIsCreatedReadBackThroughAQueryAndDeleted()
		{
			AlfaModelSource ms = OpenModelSource();
			try
			{
				string name = "Test mandate " + Guid.NewGuid().ToString("N");

				ms.StartInMemoryTransaction();
				AlfaInstance mandate = ms.CreateInstance("ALFA_MANDATE");
				mandate.PutValue("NAME", name);
				mandate.PutValue("ID", 42);
				mandate.PutValue("DESCRIPTION", "created by Repository.Tests");
				Assert.True(ms.EndInMemoryTransaction(true).Executed, "the insert was not committed");

				AlfaDataSet ds = ms.GetDataSet(new AlfaSql("ALFA_MANDATE", "NAME,ID,DESCRIPTION", "ID"));
				int row = FindRow(ds, name);
				Assert.True(row >= 0, "the new mandate is not read back");
				Assert.Equal(42, ds.GetInt(row, "ID"));
				Assert.Equal(mandate.Reference, ds[row].Reference);

				ms.StartInMemoryTransaction();
				ms.DeleteInstance(mandate.Reference);
				Assert.True(ms.EndInMemoryTransaction(true).Executed, "the delete was not committed");

				ds = ms.GetDataSet(new AlfaSql("ALFA_MANDATE", "NAME,ID,DESCRIPTION", "ID"));
				Assert.Equal(-1, FindRow(ds, name));
			}
			finally
			{
				ms.Clear();
			}
		}

		/// <summary>
		/// The jobs db_archive and db_restore of 006 (DatabaseAdmin, EntryPoint): the repository is
		/// archived through its model source, and the archive restores into an empty database beside
		/// it (the same alias, database name + "_restore", made anew) through a database object opened
		/// as 006 opens it; the restored repository then holds the same mandates. The archive is a
		/// compressed one (.adbz), so the compression on both sides is on the way.
		/// </summary>
		[Fact]
		public void ArchiveOfTheRepositoryRestoresIntoAnEmptyDatabaseWithTheSameRows()
		{
			string file = Path.Combine(Path.GetTempPath(), "Repository.Tests_" + Guid.NewGuid().ToString("N") + ".adbz");
			List<string> archivedRows;
			AlfaMSAlias target = ReadShippedAlias().Clone();
			target.DatabaseName += "_restore";
			AlfaModelSource ms = OpenModelSource();
			try
			{
				ms.StartInMemoryTransaction();
				AlfaInstance mandate = ms.CreateInstance("ALFA_MANDATE");
				mandate.PutValue("NAME", "Archived mandate " + Guid.NewGuid().ToString("N"));
				mandate.PutValue("ID", 7);
				Assert.True(ms.EndInMemoryTransaction(true).Executed, "the insert was not committed");
				archivedRows = ReadMandates(ms);

				// as 006's db_archive sets it without its Include... arguments
				AlfaDBArchiveManager archive = new AlfaDBArchiveManager(ms.DB) { UserSettings = false, InternalDocuments = false, Audit = false, SqueezeAudit = false };
				Assert.True(archive.Run(file), "the archive was not written");

				ms.StartInMemoryTransaction();
				ms.DeleteInstance(mandate.Reference);
				ms.EndInMemoryTransaction(true);

				ms.DB.ExecuteSql("DROP DATABASE IF EXISTS " + target.DatabaseName + " WITH (FORCE)");
				ms.DB.ExecuteSql("CREATE DATABASE " + target.DatabaseName);
			}
			finally
			{
				ms.Clear();
			}

			AlfaModelSource restoreMs = new AlfaModelSource(true) { CheckDbCompatibility = false, CheckProductVersion = false, AlfaProduct = AlfaProducts.BatchJob, ServiceProvider = CreateServices() };
			AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(target, "");
			try
			{
				db.IsDatabaseCompatibilityCheckRequired = false;
				db.IsDatabaseLockCheckRequired = false;
				restoreMs.DB = db;
				db.ModelSource = restoreMs;
				db.OpenBriritorConnection(true);
				db.BeforeRestoreDatabase();
				ManagerBase restore = new AlfaDBRestoreManager(db, DeveloperMode.Expand) { Audit = false, SqueezeAudit = false, IgnoreCaseSensitivity = false };
				Assert.True(restore.Run(file), "the archive was not restored");
			}
			finally
			{
				db.Close();
				File.Delete(file);
			}

			AlfaModelSource restored = new AlfaModelSource(true) { AlfaProduct = AlfaProducts.BatchJob, ServiceProvider = CreateServices() };
			restored.Alias = target;
			restored.Start(AlfaLoginInfo.CreateSysAdminLoginInfo(target), true, true, false);
			try
			{
				Assert.Equal(archivedRows, ReadMandates(restored));
			}
			finally
			{
				restored.Clear();
			}
		}

		/// <summary>Reference and values of every mandate, in text order.</summary>
		private static List<string> ReadMandates(AlfaModelSource ms)
		{
			AlfaDataSet ds = ms.GetDataSet(new AlfaSql("ALFA_MANDATE", "NAME,ID,DESCRIPTION", "NAME"));
			List<string> rows = new List<string>();
			for (int i = 0; i < ds.Count; i++)
				rows.Add(ds[i].Reference + " " + ds.GetString(i, "NAME") + " " + ds.GetInt(i, "ID") + " " + ds.GetString(i, "DESCRIPTION"));
			rows.Sort(StringComparer.Ordinal);
			return rows;
		}

		private static int FindRow(AlfaDataSet ds, string aName)
		{
			for (int i = 0; i < ds.Count; i++)
			{
				if (ds.GetString(i, "NAME") == aName)
					return i;
			}
			return -1;
		}

		[Fact]
		public void ModelSourceOpensTheRepository()
		{
			AlfaModelSource ms = OpenModelSource();
			try
			{
				Assert.True(ms.DB.IsOpen());
				Assert.Equal("AlfaPostgreSqlDriver.AlfaPostgreSqlDatabase", ms.DB.GetType().FullName);
			}
			finally
			{
				ms.Clear();
			}
		}
	}
}
