using AlfaCore;
using AlfaCore.Infrastructure;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Options;

namespace TelbeVo.Tests
{
	/// <summary>
	/// Sets the runtime paths the way the web host does at its start (the default path manager on
	/// the presentation and runtime options), which the controls read their icon and image folders from.
	/// </summary>
	internal static class RuntimePaths
	{
		public static void Init()
		{
			BriritorPresentationSessionServiceOptions presentation = new BriritorPresentationSessionServiceOptions();
			presentation.runtimeFilesVirtualRoot = "runtime";
			AlfaRunTimeEnv.InitFromRuntimeConfiguration(
				new DefaultRuntimePathManager(Options.Create(presentation), Options.Create(new BriritorRuntimeOptions())), null);
		}
	}
}
