/*
 * Runs the ARIS data getter when an import asks for its data. It reads the ARIS connection
 * settings and the extension configuration, then hands both to an ARISAPIFetch bound to the import
 * set and target directory. It logs the elapsed time whatever the outcome. It raises
 * AlfaDataGetterException when the fetch reports no success.
 */
using AlfaCore;
using PrideRen.Services;
using ITPlan;
using System;
using AlfaCommunication;
using ITPlanSolution;
using AlfaCommunication.ARIS;
using QuanoLix;
using QuanoLix.ComponentModel;
using Briritor.Extensions.Helpers;
using AlfaCore.AdifServices;
using Briritor.Extensions.ARISAPICommunication;

namespace Briritor.Extensions.ARISDataGetter
{
    [AlfaClass("ADIF_ImportHandler")]
    public class ARISAPIConfigInvoker : AlfaExecutable
    {
        [AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
        public void ImportARISData(ADIF_Import anImport, ADIF_XmlImportSet anImportSet, string aDir)
        {
            var startTime = DateTime.UtcNow;
            bool dataReceived = false;
            try
            {
                var apiManager = new ArisApiManager(Cntx);
                var apiConfig = new ArisExtensionConfig();
                apiConfig.ReadXml(Cntx);
                // A null anImport gives a null log writer here rather than an exception.
                ARISAPIFetch apiFetch = new ARISAPIFetch(Cntx, anImportSet, aDir, ((ADIF_Process)anImport)?.LogWriter);
                var dataGetterSuccessful = apiFetch.ExecuteARISDataGetter(apiManager.Config, apiConfig);
                if (dataGetterSuccessful)
                {
                    dataReceived = true;
                }
            }
            catch (Exception ex)
            {
                // The check is on the exact type, so only AlfaDataGetterException itself passes
                // through unchanged; subclasses are logged and wrapped like any other error.
                if (ex.GetType() == typeof(AlfaDataGetterException))
                    throw;

                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), ((ADIF_Process)anImport)?.LogWriter, AlfaLogEntryType.ERROR, ex:null);
                throw new Exception("Process execution error.", ex);
            }
            finally
            {
                // This also runs when an exception is propagating, so the timing entry is written
                // on failure as well as success.
                var diff = DateTime.UtcNow.Subtract(startTime);
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Time of execution: {0} seconds"), diff.TotalSeconds), ((ADIF_Process)anImport)?.LogWriter);
            }

            // execution completed
            if (!dataReceived)
            {
                // This sits outside the try, so this exception is not wrapped. It is reached only
                // when ExecuteARISDataGetter returned false without throwing.
                throw new AlfaDataGetterException(ExtensionsTr.Translate("No records received from ARIS after data getter execution."));
            }
        }



    }
}
