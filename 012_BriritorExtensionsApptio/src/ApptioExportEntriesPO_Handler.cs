/*
 * Feeds the entry list view from the list shared in the activator's globals and handles its delete
 * button. OnGetData builds a three-column dataset of entry name, status and DB connection name.
 * Each row carries the entry's reference, so row actions can find their entry. Delete only marks
 * entries with the Delete status; the scheme is changed when the editor exits with a positive
 * result.
 */
#region Namespaces

using System;
using System.Collections.Generic;

using PrideRen;

using AlfaCore;
using QuanoLix;
using Briritor.Extensions.Helpers;

#endregion

namespace Briritor.Extensions.Apptio
{
    [AlfaClass("PresentationObjectHandler")]
    public class ApptioExportEntriesPO_Handler : AlfaExecutable
    {
        #region Event Handlers

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void GetExportEntries(AlfaPresentationDataSet presentationObject)
        {
            AlfaDataSet dsImportEntries = new AlfaDataSet();

            var lstDatEntries = (List<ApptioEntryInfo>)presentationObject.Activator.Globals[ApptioConstants.glob_ApptioListofEntries];
            // With a null or empty list the caption shows a no-data message and no dataset is
            // assigned.
            if (lstDatEntries == null || lstDatEntries.Count <= 0)
            {
                presentationObject.CaptionBarString = ExtensionsTr.Tr(ApptioCommon.msgDataNotAvailable);
                return;
            }
            else
            {
                // Clearing the caption removes a no-data message left from an earlier call.
                presentationObject.CaptionBarString = string.Empty;

            }

            dsImportEntries.AddColumn(ApptioConstants.anColName_EntryName.Datum, AlfaValueType.String, false);
            dsImportEntries.AddColumn(ApptioConstants.anColName_EntryStatus.Datum, AlfaValueType.String, false);
            dsImportEntries.AddColumn(ApptioConstants.anColName_DBConnectionName.Datum, AlfaValueType.String, false);

            dsImportEntries.Info = new AlfaDataSetInfo();
            // Column info gives positions 0, 1 and 2 with widths 250, 30 and 30.
            dsImportEntries.Info.CreateColInfo(ApptioConstants.anColName_EntryName.TranslatedDatum.ToString(), 0, 250);
            dsImportEntries.Info.CreateColInfo(ApptioConstants.anColName_EntryStatus.TranslatedDatum.ToString(), 1, 30);
            dsImportEntries.Info.CreateColInfo(ApptioConstants.anColName_DBConnectionName.TranslatedDatum.ToString(), 2, 30);
            

            // Entries marked Delete are still listed, showing their status rather than
            // disappearing.
            lstDatEntries.ForEach(item =>
            {
                var datarow = dsImportEntries.AddEmptyRow();
                datarow.Values[0].Set(item.sEntryName);
                datarow.Values[1].Set(item.currentStatus);
                datarow.Reference = item.EntryReference;
                // The connection name is read from the model using each entry's dbConRef, not
                // taken from the list.
                string Name = Cntx.ModelSource.GetStrValue(item.EntryApptioTable.dbConRef, ApptioConstants.ApptioDBCon_Property_Name.Datum).Datum;
                datarow.Values[2].Set(Name);
            });

            presentationObject.DataSet = dsImportEntries;
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Only the delete button is handled; any other action returns with no change.
            if (!string.Equals(anInfo.Name, "btnDelete", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            AlfaReference anRef = anInfo.Reference;
            var lstDatEntries = (List<ApptioEntryInfo>)anObject.Activator.Globals[ApptioConstants.glob_ApptioListofEntries];
            // Matching entries are marked and not removed, and the same list instance is written
            // back to the globals.
            lstDatEntries.ForEach(item =>
            {
                if (item.EntryReference.Equals(anRef))
                {
                    item.currentStatus = EntryStatus.Delete;
                }
            });
            anObject.Activator.Globals[ApptioConstants.glob_ApptioListofEntries] = lstDatEntries;
        }

        #endregion
    }
}
