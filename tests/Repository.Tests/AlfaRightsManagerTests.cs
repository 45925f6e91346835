using AlfaCore;
using MibeNor.Factories;
using PrideRen.Infrastructure;
using QuanoLix;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// The preparation of the local rights rules for batch execution (AlfaRightsManager.PrepareLocalRulesForBatchExecution,
	/// which a saved rights manager definition and the migration start) on the local repository.
	/// </summary>
	public class AlfaRightsManagerTests
	{
		/// <summary>
		/// The repository holds no rule records class: the model source gets one, with a table of
		/// the session, and the logger factory that the web client's host registers (the rule
		/// converter asks for it).
		/// </summary>
		[Fact]
		public void PreparingTheLocalRulesLeavesAUserModeConnectionInUserMode()
		{
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			try
			{
				ms.ServiceProvider = new ServiceCollection().AddOptions().AddSingleton<IBriritorLoggerFactory, LogHelperLoggerFactoryImpl>().BuildServiceProvider();
				ms.DB.ExecuteSql("CREATE TEMP TABLE alfa_mm_rightslocalrules_info (refstr character varying(20), instguid character varying(33), content text, ordinalnumber integer, mandatemask integer, alfa_instid integer)");
				AlfaClass rulesInfoClass = new AlfaClass("ALFA_MM_RIGHTSLOCALRULES_INFO", 9901);
				rulesInfoClass.AddProperty(new AlfaProperty("Content", AlfaValueType.String, false) { TechName = "CONTENT" });
				rulesInfoClass.AddProperty(new AlfaProperty("OrdinalNumber", AlfaValueType.Integer, false) { TechName = "ORDINALNUMBER" });
				rulesInfoClass.CreateGlobalProperties();
				ms.Classes.Add(rulesInfoClass);
				ms.SourceManager.AddClassInHash(rulesInfoClass);
				Assert.Equal(AlfaDatabase.UsageModes.User, ms.DB.UsageMode);

				ms.RightsManager.PrepareLocalRulesForBatchExecution();

				Assert.Equal(AlfaDatabase.UsageModes.User, ms.DB.UsageMode);
			}
			finally
			{
				ms.Clear();
			}
		}
	}
}
