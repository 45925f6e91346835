using System;
using AlfaCore;
using AlfaCore.Infrastructure;
using QuanoLix;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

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

		internal static AlfaModelSource OpenModelSource()
		{
			AlfaMSAlias alias = ReadShippedAlias();
			var ms = new AlfaModelSource(true) { AlfaProduct = AlfaProducts.BatchJob, ServiceProvider = CreateServices() };
			ms.Alias = alias;
			AlfaRunTimeEnv.AlfaMode = AlfaMode.Service;
			ms.Start(AlfaLoginInfo.CreateSysAdminLoginInfo(alias), true, true, false);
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
