using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlfaCore;
using AlfaCore.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuanoLix;
using QuanoLix.Utilities;
using Xunit;
using ZalraNo;

namespace DesktopParts.Tests
{
	/// <summary>
	/// 005's Assemblies panel on the local repository: an assembly stored as its upload stores it
	/// is read back byte for byte and listed, and Upload is enabled with no row selected. The panel
	/// is a window: Mono's WinForms needs an X display, so the tests start an Xvfb where none is set.
	/// </summary>
	public class AssembliesPanelTests
	{
		// held while the tests run: its input closes when it is collected
		private static Process xvfb;

		private static AlfaAdminAssembliesDataSetPanel CreatePanel(AlfaModelSource ms)
		{
			EnsureDisplay();
			return new AlfaAdminAssembliesDataSetPanel(ms, true);
		}

		internal static void EnsureDisplay()
		{
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
			{
				// a display of this process's number (a server of an earlier run may still be going), which
				// goes when its shell's input closes, with this process
				string display = ":" + Process.GetCurrentProcess().Id;
				xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"Xvfb " + display + " -displayfd 1 -nolisten tcp & read _; kill $!\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true });
				Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
			}
		}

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
			var ms = new AlfaModelSource(true) { AlfaProduct = AlfaProducts.Admin, ServiceProvider = provider, Alias = alias };
			ms.Start(AlfaLoginInfo.CreateSysAdminLoginInfo(alias), true, false, false);
			return ms;
		}

		[Fact]
		public void AnUploadedAssemblyIsStoredByteForByteAndListed()
		{
			AlfaModelSource ms = OpenModelSource();
			byte[] file = File.ReadAllBytes(typeof(FactAttribute).Assembly.Location);
			string name = "upload_" + Guid.NewGuid().ToString("N") + ".dll";
			AlfaInstance assembly = null;
			try
			{
				// as OnUploadDbAssemblies stores a file
				ms.StartInMemoryTransaction(true);
				assembly = ms.CreateInstance(ms.FindClassByName(AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY));
				assembly.PutValue("NAME", name);
				assembly.PutValue("DATE", DateTime.Today.ToShortDateString());
				assembly.PutValue("BUFFER", file);
				ms.RemoveInstanceFromMemory(assembly);
				ms.EndInMemoryTransaction(true, false);

				Assert.Equal(file, (byte[])ms.DB.ReadAssemblies()[name]);
				AlfaDataSet listed = CreatePanel(ms).DataSet;
				int row = Enumerable.Range(0, listed.Count).Single(i => listed.GetString(i, "NAME") == name);
				Assert.Equal(typeof(FactAttribute).Assembly.GetProductVersion(), listed.GetString(row, "Version"));
			}
			finally
			{
				if (assembly != null)
					ms.DeleteInstances(new AlfaRefArray { assembly.Reference });
				ms.Clear();
			}
		}

		[Fact]
		public void UploadIsEnabledWithNoRowSelected()
		{
			AlfaModelSource ms = OpenModelSource();
			try
			{
				var panel = CreatePanel(ms);
				ToolStripItem upload = panel.Controls.OfType<AlfaDesign.AlfaDataSetActionBar>().Single()
					.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(b => (ButtonOperation)b.Tag == ButtonOperation.Create);
				Assert.Equal(0, panel.DataSet.Selection.Count);
				Assert.True(upload.Enabled);
			}
			finally
			{
				ms.Clear();
			}
		}
	}
}
