using System;
using AlfaCore;
using AlfaCore.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DatabaseDrivers.Tests;

/// <summary>
/// The PostgreSQL driver runs the LIKE conditions the core writes as SQL Server runs them, on the
/// local repository (the shipped alias file beside the tests).
/// </summary>
public class PostgreSqlLikeTests
{
	internal static AlfaModelSource OpenModelSource()
	{
		var aliasManager = new AlfaMSAliasManager();
		aliasManager.ReadXml();
		AlfaMSAlias alias = aliasManager.Aliases.FindByName("LocalPostgreSQL");
		var services = new ServiceCollection();
		new AlfaCoreConfigurator().Build(services, new ConfigurationBuilder().Build());
		services.AddOptions();
		var provider = services.BuildServiceProvider();
		AlfaRunTimeEnv.InitFromRuntimeConfiguration(provider.GetRequiredService<IRuntimePathManager>(), provider);
		var ms = new AlfaModelSource(true) { ServiceProvider = provider, Alias = alias };
		ms.Start(AlfaLoginInfo.CreateSysAdminLoginInfo(alias), true, true, false);
		return ms;
	}

	/// <summary>007's job: the core writes (PATH) LIKE ('...\%'), whose backslashes are no escape.</summary>
	[Fact]
	public void APathPatternWithBackslashesFindsItsPaths()
	{
		AlfaModelSource ms = OpenModelSource();
		string path = "IDOC:\\LIKE_TEST\\" + Guid.NewGuid().ToString("N") + "\\";
		AlfaInstance folder = null;
		try
		{
			ms.StartInMemoryTransaction(true);
			folder = ms.CreateInstance(ms.FindClassByName("ALFA_IDOC_FOLDER"));
			folder.PutValue("PATH", path + "A");
			ms.EndInMemoryTransaction(true, false);

			AlfaSql sql = new AlfaSql("ALFA_IDOC_FOLDER", "PATH", "");
			sql.Where = "PATH LIKE '" + AlfaSql.GetSqlString(path + "%") + "'";
			Assert.Equal(1, ms.Context.GetDataSet(sql).Count);
		}
		finally
		{
			if (folder != null)
				ms.DeleteInstances(new AlfaRefArray { folder.Reference });
			ms.Clear();
		}
	}

	/// <summary>005's Users search: a LIKE on a Boolean (smallint) column matches its text, as in SQL Server.</summary>
	[Fact]
	public void ALikeOnANumberColumnMatchesItsText()
	{
		AlfaModelSource ms = OpenModelSource();
		try
		{
			AlfaSql sql = new AlfaSql("Person", "USER_NAME", "");
			sql.Where = "(OR USER_NAME Like 'ADM%' DeletionRequested Like 'ADM%' )";
			AlfaDataSet users = ms.Context.GetDataSet(sql);
			Assert.Equal("ADMIN", users.GetString(0, "USER_NAME"));
			Assert.Equal(1, users.Count);
		}
		finally
		{
			ms.Clear();
		}
	}
}
