using System.Collections.Generic;
using AlfaCore;

namespace Briritor.Extensions.Apptio
{
    public partial class ApptioExportAssistantHandler
    {
        /// <summary>
        /// Lists the scheme's export entries as saved entries, as the import assistant lists its
        /// import entries; an entry whose execution instructions cannot be read is not listed, so
        /// the assistant never changes it.
        /// </summary>
        private void ReadExistingExportEntries()
        {
            _lstEntryInfo = new List<ApptioEntryInfo>();
            foreach (ADIF_IBase adifSet in scheme.Items)
            {
                if (adifSet is ADIF_ExportEntry adifEntry)
                {
                    var anEntryInfo = new ApptioEntryInfo
                    {
                        sEntryName = adifEntry.Name,
                        currentStatus = EntryStatus.Saved
                    };
                    if (ReadExecutionInstruction(adifEntry, ref anEntryInfo))
                        _lstEntryInfo.Add(anEntryInfo);
                }
            }
        }
    }
}
