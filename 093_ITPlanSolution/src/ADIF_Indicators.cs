/*
 * Hooks two import events. OnInterceptProcess wraps the import in an indicator import, redirects
 * the context to it, and returns the wrapper's result text through the ref parameter.
 * OnGetImportData uploads one entry's tables through a database import set built from the import's
 * scheme, connection string and driver type.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	[AlfaClass("ADIF_ImportHandler")]
	public class ADIF_Indicators : AlfaExecutable
	{
		[AlfaMethod("ADIF_ImportHandler", "OnInterceptProcess")]
		public void OnInterceptProcess(ADIF_Import anImport, ref string alfaTr)
		{
			ADIF_IndicatorImport imp = new ADIF_IndicatorImport(anImport);
			anImport.RedirectContext(imp);

			string result = imp.DoInterceptedProcess();
			alfaTr = result;
		}

		[AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
		public void GetImportData(ADIF_Import anImport, ADIF_ImportEntry anEntry, string anImportDir)
		{
			ADIF_DatabaseImportSet imp = new ADIF_DatabaseImportSet(anImport.BaseScheme as ADIF_ImportScheme);
			imp.ConnectionString = anImport.Database.GetConnectionString(Cntx.ModelSource.Alias);
			imp.DriverType = anImport.Database.DriverType;

			// Local DML commands of type OnActivate are retyped as DataUpload and switched active
			// before the entry is uploaded.
			var sqlCmds = anEntry.SqlCommands.GetByType("OnActivate", ADIF_SqlCommandType.DMLStatement, ADIF_SqlCommandObject.local);
			foreach (ADIF_SqlCommand cmd in sqlCmds)
			{
				cmd.Type = "DataUpload";
				cmd.IsActive = true;
			}

			imp.Entries.Add(anEntry);
			imp.UploadTables(Cntx.ModelSource);
		}
	}
}
