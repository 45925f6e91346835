/*
 * Runs the import's SQL instructions through ADOManager, wraps the returned DataSet in a
 * DataContainer and saves it as JSON to the entry's file under the given directory.
 */
using System.Data;

using AlfaCore;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.AzureDevOpsInterface;

namespace AzureDevOpsInterface {
  [AlfaClass("ADIF_ImportHandler")]
  public class ADO_ADIF_ImportHandler : AlfaExecutable {
    [AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
    public void OnImportData(ADIF_Import anImport, ADIF_XmlImportSet anImportEntry, string aDir) {
      string sql = anImport.BaseScheme.ExecutionInstructions;
      DataContainer<DataSet> snapshot = new DataContainer<DataSet>(ADOManager.ImportData(Cntx, sql, anImport).Data);
      // Plain concatenation adds no separator, so aDir must already end with one.
      string f = aDir + anImportEntry.ImportFile;
      JsonHelper.SerializeObjectToJSONAndSave(snapshot, f);
    }
  }
}
