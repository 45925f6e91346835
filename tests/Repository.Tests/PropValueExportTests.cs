using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// The designer's export and import of one property's values (PropValueExport): a value exported
	/// and then changed is set back by importing the file.
	/// </summary>
	public class PropValueExportTests
	{
		[Fact]
		public void ImportOfAnExportedFileSetsTheValuesBack()
		{
			string name = "Exported value " + Guid.NewGuid().ToString("N");
			string file = Path.Combine(Path.GetTempPath(), "Repository.Tests_" + Guid.NewGuid().ToString("N") + ".xml");
			AlfaModelSource ms = ModelSourceTests.OpenModelSource();
			AlfaReference mandate = AlfaReference.Empty;
			try
			{
				ms.StartInMemoryTransaction(true);
				AlfaInstance inst = ms.CreateInstance("ALFA_MANDATE");
				inst.PutValue("NAME", name);
				inst.PutValue("DESCRIPTION", "as exported");
				mandate = inst.Reference;
				Assert.True(ms.EndInMemoryTransaction(true).Executed);

				new PropValueExport().Export(file, ms, "ALFA_MANDATE", "DESCRIPTION");
				// only this test's mandate stays in the file, so no other row is written back
				XDocument doc = XDocument.Load(file);
				doc.Root.Elements("Instance").Where(e => (string)e.Attribute("ID") != mandate.ToString()).Remove();
				doc.Save(file);

				ms.StartInMemoryTransaction(true);
				AlfaInstRef iRef = new AlfaInstRef(mandate);
				ms.GetInstanceForUpdate(iRef);
				iRef.Instance.PutValue("DESCRIPTION", "changed after the export");
				Assert.True(ms.EndInMemoryTransaction(true).Executed);

				new PropValueExport().Import(file, ms);

				AlfaSql sql = new AlfaSql("ALFA_MANDATE", "NAME,DESCRIPTION", "");
				sql.Where = "NAME = '" + name + "'";
				AlfaDataSet ds = ms.GetDataSet(sql);
				Assert.Equal(1, ds.Count);
				Assert.Equal("as exported", ds.GetString(0, "DESCRIPTION"));
			}
			finally
			{
				if (!mandate.IsEmpty)
					DocumentsAndJobArgumentsTests.DeleteInstances(ms, mandate);
				ms.Clear();
				File.Delete(file);
			}
		}
	}
}
