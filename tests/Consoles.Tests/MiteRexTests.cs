using System.IO;
using AlfaCore;
using PrideRen;
using Xunit;

namespace Consoles.Tests
{
	/// <summary>
	/// 039_MiteRex, the instance export/import console: its positional form (-e alias definition
	/// file, -i alias file) names the alias without a login, and an import reads the export file's
	/// header before it takes any instance.
	/// </summary>
	public class MiteRexTests
	{
		[Fact]
		public void PositionalExportAndImportNeedNoLogin_AndStopAtUnknownAlias()
		{
			using ConsoleRun run = new ConsoleRun();
			string file = Path.Combine(run.Folder, "export.xml");

			Assert.Equal(1, run.Main("MiteRex", "-e", ConsoleRun.UnknownAlias, "Persons", file, "-msaliasesfile", run.AliasFile, "-logpath", run.Folder));
			Assert.Contains("The model source alias " + ConsoleRun.UnknownAlias + " has not been found", run.Log);
			Assert.DoesNotContain("is mandatory", run.Output);

			Assert.Equal(1, run.Main("MiteRex", "-i", ConsoleRun.UnknownAlias, file, "-msaliasesfile", run.AliasFile, "-logpath", run.Folder));
			Assert.DoesNotContain("is mandatory", run.Output);
		}

		[Fact]
		public void ImportReadsTheHeaderOfAnExportFileOnly()
		{
			using ConsoleRun run = new ConsoleRun();
			string file = Path.Combine(run.Folder, "export.xml");
			File.WriteAllText(file, "<AlfaXMLExport FileType=\"AlfaInstanceExport\"><ExportHeader FullDatabase=\"true\" InstImportType=\"eMerge\" /><AlfaInstance ClassName=\"Person\" /></AlfaXMLExport>");

			AlfaExportHeader header = AlfaExportImport.ReadHeaderFromFile(file);
			Assert.True(header.FullDatabase);
			Assert.Equal(AlfaInstImportType.eMerge, header.InstImportType);

			// a publication or any other XML is no instance export
			File.WriteAllText(file, "<AlfaXMLExport><AlfaInstance ClassName=\"Person\" /></AlfaXMLExport>");
			Assert.Throws<AlfaCoreException>(() => AlfaExportImport.ReadHeaderFromFile(file));
		}
	}
}
