/*
 * Backs the assistant's list of import entries. It renders the entry list that the editor handler
 * keeps in the activator's globals, and it marks entries for deletion. Each row carries the
 * entry's reference, which the delete action here and the editor's OnBeforePOEdit use to find the
 * entry again. Deleting only sets the Delete status; the entry leaves the scheme when the editor
 * view is confirmed and its entries are synchronized.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;
using Helpers = Briritor.Extensions.Helpers;



namespace Briritor.Extensions.Apptio
{
    [AlfaClass("PresentationObjectHandler")]
    public class ApptioImportEntriesPO_Handler : AlfaExecutable
    {
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void GetImportEntries(AlfaPresentationDataSet presentationObject)
        {
            var dsImportEntries = new AlfaDataSet();
            var anArrList = (List<ApptioEntryInfo>)presentationObject.Activator.Globals[ApptioConstants.glob_ApptioListofEntries];
            // With no entries the caption shows a message, and the method returns without
            // assigning a data set.
            if (anArrList == null || anArrList.Count <= 0)
            {
                presentationObject.CaptionBarString = Briritor.Extensions.Helpers.ExtensionsTr.Tr(ApptioCommon.msgDataNotAvailable);
                return;
            }
            presentationObject.CaptionBarString = string.Empty;

            dsImportEntries.AddColumn(ApptioConstants.anColName_EntryName.Datum, AlfaValueType.String, false);
            dsImportEntries.AddColumn(ApptioConstants.anColName_EntryStatus.Datum, AlfaValueType.String, false);
            dsImportEntries.AddColumn(ApptioConstants.anColName_EntryType.Datum, AlfaValueType.String, false);
            dsImportEntries.AddColumn(ApptioConstants.anColName_DBConnectionName.Datum, AlfaValueType.String, false);
            // Create the header infos for the created columns
            dsImportEntries.Info = new AlfaDataSetInfo();
            // Header positions 0 to 3 follow the column order above, with width 250 for the name
            // and 30 for the others.
            dsImportEntries.Info.CreateColInfo(ApptioConstants.anColName_EntryName.TranslatedDatum.ToString(), 0, 250);
            dsImportEntries.Info.CreateColInfo(ApptioConstants.anColName_EntryStatus.TranslatedDatum.ToString(), 1, 30);
            dsImportEntries.Info.CreateColInfo(ApptioConstants.anColName_EntryType.TranslatedDatum.ToString(), 2, 30);
            dsImportEntries.Info.CreateColInfo(ApptioConstants.anColName_DBConnectionName.TranslatedDatum.ToString(), 3, 30);

            var anTypeEnum = Cntx.ModelSource.EnumManager.Enums.Find("ApptioElementTypes").Items;

            anArrList.ForEach(item =>
            {
                var anRow = dsImportEntries.AddEmptyRow();
                anRow.Values[0].Set(item.sEntryName);
                anRow.Values[1].Set(item.currentStatus);
                // Relies on enum order: item 1 labels reports and item 0 labels tables.
                var sTableColInfo = item.EntryApptioTable.IsReport ? anTypeEnum[1].TranslatedValue : anTypeEnum[0].TranslatedValue;
                anRow.Values[2].Set(sTableColInfo);
                // The connection name is read from the model property of the entry's connection
                // reference.
                var sDbConName = Cntx.ModelSource.GetStrValue(item.EntryApptioTable.dbConRef, ApptioConstants.ApptioDBCon_Property_Name.Datum).Datum;
                anRow.Values[3].Set(sDbConName);
                // The row reference lets actions on this row find its entry by EntryReference.
                anRow.Reference = item.EntryReference;
            });
            presentationObject.DataSet = dsImportEntries;
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject,
           AlfaActionInfo anInfo)
        {
            // Only the btnDelete action is handled; other actions are ignored.
            if (!string.Equals(anInfo.Name, "btnDelete", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var anRef = anInfo.Reference;
            var anArrList = (List<ApptioEntryInfo>)anObject.Activator.Globals[ApptioConstants.glob_ApptioListofEntries];
            // Every matching entry is marked Delete. It stays in the list and is shown with status
            // Delete until synchronization.
            anArrList.ForEach(item =>
            {
                if (item.EntryReference.Equals(anRef))
                {
                    item.currentStatus = EntryStatus.Delete;
                }
            });
            // The same list object is written back, so the editor handler keeps seeing these
            // changes.
            anObject.Activator.Globals[ApptioConstants.glob_ApptioListofEntries] = anArrList;
        }
    }
}
