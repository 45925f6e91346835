/*
 * Entry point the platform calls for an import handler's OnGetImportData event; it hands the
 * import, entry and target directory to APIFetch, which fetches and writes the data.
 */
using System;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.CumulocityDataGetter.Invoker
{
    [AlfaClass("ADIF_ImportHandler")]
    public class CumulocityInvoker : AlfaExecutable
    {
        [AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
        public void ImportData(ADIF_Import anImport, ADIF_XmlImportSet anImportEntry, string aDir)
        {
            try
            {
                APIFetch API_Obj = new APIFetch(Cntx,anImport, anImportEntry, aDir);
                API_Obj.FetchData();
            }
            catch (Exception ex)
            {
                // An error from APIFetch, already logged there, is logged again here to the
                // import's log writer and wrapped once more.
                FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + ex.GetCombinedMessageFromAllExceptions(), anImport.LogWriter, AlfaLogEntryType.ERROR);
                throw new AlfaDataGetterException(CommonUtils.GetCurrentMethodName() + ex.GetCombinedMessageFromAllExceptions());
            }
        }
    }
}
