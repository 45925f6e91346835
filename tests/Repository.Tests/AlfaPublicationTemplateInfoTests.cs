using System;
using System.IO;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// A publication template reloaded from a file (the publication designer's reload) keeps its
	/// content when the reload refuses the file. The runtime folders and the alias are those the
	/// tests' model sources use; no repository is opened.
	/// </summary>
	public class AlfaPublicationTemplateInfoTests
	{
		[Fact]
		public void TemplateRefusedOnReloadKeepsItsContent()
		{
			ModelSourceTests.CreateServices();
			var ms = new AlfaModelSource(true) { Alias = ModelSourceTests.ReadShippedAlias() };
			var template = new AlfaPublicationTemplateInfo("Report", new byte[] { 1, 2, 3 });
			string file = Path.Combine(Path.GetTempPath(), "Report" + Guid.NewGuid().ToString("N") + ".dotx");
			File.WriteAllText(file, "not a Word template");
			try
			{
				Assert.ThrowsAny<Exception>(() => template.ReloadFromFile(ms, file));
				Assert.Equal(new byte[] { 1, 2, 3 }, template.Content);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
