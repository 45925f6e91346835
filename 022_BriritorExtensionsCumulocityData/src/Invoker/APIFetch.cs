/*
 * Runs one import by building an InventoryFetcher from the platform context, import and entry,
 * getting the managed-object inventory, and serializing it as XML to a file named by the import
 * entry. If fetching fails, nothing is written; the failure is logged to the context's log writer
 * and rethrown as an AlfaDataGetterException.
 */
using System;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.CumulocityDataGetter.Model;

namespace Briritor.Extensions.CumulocityDataGetter.Invoker
{
    public class APIFetch
    {
        ADIF_Import anImport;
        ADIF_XmlImportSet anImportEntry;
        string aDir;
        IAlfaContext aCntx;

        public APIFetch(IAlfaContext cntx, ADIF_Import anImport, ADIF_XmlImportSet anImportEntry, string aDir)
        {
            this.aDir = aDir;
            this.anImport = anImport;
            this.anImportEntry = anImportEntry;

            aCntx = cntx;
        }

        public void FetchData()
        {
            c8yInventoryXML data = new c8yInventoryXML();

            try
            {
                InventoryFetcher aConn = new InventoryFetcher(aCntx,anImport, anImportEntry, aDir);
                c8yInventoryXML invData = aConn.GetInventory();

                // This is plain concatenation, so aDir must already end with a path separator,
                // e.g. a directory ending in a slash plus inv.xml.
                string filePath = aDir + anImportEntry.ImportFile;
                XmlHelper.SerializeObjectToXmlAndSave(invData, filePath);                
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + ex.GetCombinedMessageFromAllExceptions(), aCntx?.LogWriter, AlfaLogEntryType.ERROR);
                throw new AlfaDataGetterException(CommonUtils.GetCurrentMethodName() + ex.GetCombinedMessageFromAllExceptions());
            }
        }
    }
}
