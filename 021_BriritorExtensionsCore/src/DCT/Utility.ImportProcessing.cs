/*
 * Imports spreadsheet rows into the model through a runtime data capture template and builds the
 * lookup datasets and records around that import. GetExcelInfo reads every sheet of a workbook,
 * picks out the "Export" and "DCTDReference" sheets and takes the runtime template reference from
 * a custom document property. The class, cost and reference import methods then load that
 * template, add validation columns to the export sheet and group its rows by operation. Each group
 * goes through validation and an ImportManager call, and rows whose operation is not recognised
 * are marked invalid. UpdateImportStatus and UpdateImportStatusDetails write the outcome as status
 * instances, and the remaining helpers turn enums, references, roles and stereotypes into datasets
 * or string lists.
 */
using FlexCel.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml;
using System.Globalization;
using Briritor.Extensions.Helpers;

using AlfaCore;
using QuanoLix;
using PrideRen;
using ITPlan;
using ZendeLin;

namespace Briritor.Extensions.Core.DCT
{
    public partial class Utility
    {
        /// <summary>
        /// Builds a two-column dataset (Name, Hint) with one row per item of the named enum,
        /// translated into the given culture, and throws a translated "does not exist" error if the
        /// enum is missing. Rows hold only display text, so callers can match a chosen row back to
        /// an item only by that text. bSort is passed to both AddColumn calls and also triggers the
        /// sort by Name.
        /// </summary>
        public static AlfaDataSet CreateEnumDataSet(IAlfaContext aCntx, string anEnumName, int culture, bool bSort, bool bEmptyLine)
        {
            AlfaEnum _enum = aCntx.ModelSource.EnumManager.FindEnum(anEnumName);
            if (_enum == null)
                throw new Exception(Tr.Translate("The enum does not exist: ") + anEnumName);
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.String, bSort);
            ds.AddColumn("Hint", AlfaValueType.String, bSort);
            bool emptyLineBool = false;
            for (int i = 0; i < _enum.Items.Count; ++i)
            {
                AlfaEnumItem item = _enum.Items[i];
                AlfaDataSetRow row = ds.AddEmptyRow();
                // Caption falls back to the native value before translating. If the translation
                // comes back blank, the native value is used rather than the caption. Example:
                // caption "" and native "X" gives "X" to translate, and a blank result still shows
                // "X".
                string translated = item.Caption;
                if (string.IsNullOrEmpty(translated))
                    translated = item.NativeValue;
                translated = Tr.TranslateMM(translated, culture);
                if (string.IsNullOrWhiteSpace(translated))
                    translated = item.NativeValue;
                row[0].Set(translated);
                // The hint falls back to its untranslated text when translation yields blank or
                // whitespace.
                string hint = Tr.TranslateMM(item.Hint, culture);
                if (string.IsNullOrWhiteSpace(hint))
                    hint = item.Hint;
                row[1].Set(hint);
                // Records whether the enum already has an item with an empty native value, which
                // already acts as the blank choice.
                if (item.NativeValue == "")
                    emptyLineBool = true;
            }
            // Sorting happens before the blank row is inserted, so the inserted row stays at index
            // 0 and is not sorted into the list.
            if (bSort)
                ds.SortByColumn("Name");
            // A blank row is added only when the caller asks for one and no item already has an
            // empty native value. This keeps the list from showing two empty choices.
            if (bEmptyLine == true && emptyLineBool == false)
            {
                ds.InsertRow(0);
            }

            return ds;
        }

        /// <summary>
        /// Collects what an import needs from an open workbook: the FlexCel file object, the
        /// runtime template reference, every sheet read as a dataset, and the export and reference
        /// sheets picked out by name.
        /// </summary>
        public static ExcelInfo GetExcelInfo(AlfaDataSetExcelReaderEx excelReader)
        {
            ExcelInfo excelInfo = new ExcelInfo();

            //set the excelSheets
            excelInfo.xls = excelReader.xls;

            //set the runtime template
            excelInfo.RuntimeTemplateReference = excelReader.xls.DocumentProperties.GetCustomProperty("ALFA_RUNTIME_DCT").Value;
            // A blank or whitespace property value gives an empty AlfaReference instead of one
            // parsed from text. Later lookups of the runtime template therefore get an empty
            // reference.
            AlfaReference RTTreference = String.IsNullOrWhiteSpace(excelInfo.RuntimeTemplateReference) ? new AlfaReference() : new AlfaReference(excelInfo.RuntimeTemplateReference);
            excelInfo.RTTReference = RTTreference;

            //process excel all sheets
            excelInfo.ExcelSheets = excelReader.ReadAllXls();

            //get the export sheet and DCTD sheet reference
            for (int i = 0; i < excelInfo.ExcelSheets.Count; i++)
            {
                // Sheet names are compared exactly and case-sensitively. If two sheets share a
                // name, the later one in the list wins, because every match overwrites the field.
                if (excelInfo.ExcelSheets[i].Name.Equals("Export"))
                {
                    excelInfo.dsExport = excelInfo.ExcelSheets[i];
                }
                if (excelInfo.ExcelSheets[i].Name.Equals("DCTDReference"))
                {
                    excelInfo.dsDCTDRef = excelInfo.ExcelSheets[i];
                }
            }

            // Row IDs are generated only when an Export sheet was found. The import methods throw
            // when dsExport is null.
            if (excelInfo.dsExport != null)
            {
                excelInfo.dsExport.GenerateRowID();
            }

            return excelInfo;
        }

        /// <summary>
        /// Returns the enum's items as native/translated pairs for one culture. Passing -1, the
        /// default, means the model's current culture. As in CreateEnumDataSet, a caption or
        /// translation that comes out empty falls back to the native value. Hints are not copied.
        /// </summary>
        public static AlfaCustomEnum GetEnum(IAlfaContext aCntx, string anEnumName, int culture = -1)
        {
            if (culture == -1)
                culture = aCntx.ModelSource.CurrentCulture.LCID;

            AlfaCustomEnum customEnum = new AlfaCustomEnum();
            customEnum.Culture = culture;

            AlfaEnum _enum = aCntx.ModelSource.EnumManager.FindEnum(anEnumName);
            if (_enum == null)
                throw new Exception(Tr.Translate("The enum does not exist: ") + anEnumName);
            for (int i = 0; i < _enum.Items.Count; ++i)
            {
                AlfaCustomEnumItem cItem = new AlfaCustomEnumItem();
                AlfaEnumItem item = _enum.Items[i];
                cItem.NativeValue = item.NativeValue;
                string translated = item.Caption;
                if (string.IsNullOrEmpty(translated))
                    translated = item.NativeValue;
                cItem.TranslatedValue = Tr.TranslateMM(translated, culture);
                if (string.IsNullOrWhiteSpace(cItem.TranslatedValue))
                    cItem.TranslatedValue = cItem.NativeValue;
                customEnum.Items.Add(cItem);
            }

            return customEnum;
        }

        /// <summary>
        /// Imports class instances from the export sheet. The steps run in this order: load the
        /// runtime template and its primary language, build the processing context, add the
        /// IsValid/ErrorMsg columns, group rows by operation, then create, update and delete, each
        /// behind validation. An empty export sheet still gets the validation columns before the
        /// method returns.
        /// </summary>
        public static void ProcessClassImportData(IAlfaContext aCntx, ExcelInfo excelInfo)
        {
            //get the runtime DCT and CultureInfo
            RuntimeDataCaptureTemplate rtDCT = DBQuery.GetRTDCT(aCntx, excelInfo.RTTReference);
            // Operation names in the sheet are matched against enum values translated into this
            // culture through its LCID. A sheet filled in under another language may therefore
            // classify its rows as having no operation.
            CultureInfo primaryLangCulutre = GetPrimaryLanguageCulture(aCntx, rtDCT.PrimaryLanguage);

            //get the DCT Lines
            AlfaDataSet dsData = excelInfo.dsExport;

            //DCT process context
            DCTCntx dctCntx = GetDCTCntx(aCntx, rtDCT, excelInfo);

            // A workbook without an Export sheet is rejected with the NoValidRecords message. This
            // happens after the template and context have already been loaded.
            if (dsData == null)
            {
                throw new Exception(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.NoValidRecords));
            }
            //adding new columns
            DataSetManager.AddValidationColumn(dsData);

            // Nothing to classify or import, so the validation columns are the only change.
            if (dsData.Count == 0) return;

            // Indexes are looked up after AddValidationColumn so that the IsValid and ErrorMsg
            // columns exist.
            int iValidColIndex = dsData.GetColIndex("IsValid");
            int iErrorColIndex = dsData.GetColIndex("ErrorMsg");

            // opInfo holds the operation column index, the accepted operation strings and the rows
            // split into create, update, delete and no-operation lists, all resolved in the
            // primary language's culture.
            DataSetOpeartionInfo opInfo = GetDataSetOperationInfo(aCntx, dsData, primaryLangCulutre.LCID);

            AlfaDataSetRowArray lsRowsWithNoOperation = opInfo.lsRowsWithNoOperation;
            AlfaDataSetRowArray lsRowsToCreate = opInfo.lsRowsToCreate;
            AlfaDataSetRowArray lsRowsToUpdate = opInfo.lsRowsToUpdate;
            AlfaDataSetRowArray lsRowsToDelete = opInfo.lsRowsToDelete;
            List<string> lsOpeartions = opInfo.lsOpeartions;
            // Any row whose operation cell is not one of the accepted strings is marked invalid
            // here, whichever list it landed in.
            foreach (var row in dsData.Rows)
            {
                string sOpValue = row.GetString(opInfo.opColIndex);
                if (!lsOpeartions.Contains(sOpValue))
                {
                    row.Values[iValidColIndex].Set(false);
                    row.Values[iErrorColIndex].Set(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.NoOperation));
                }
            }

            //process create operations
            if (rtDCT.Operations.Contains(opInfo.opCreate.NativeValue) && lsRowsToCreate.Count > 0)
            {
                // Create runs first, and only when the template's Operations contains the create
                // value's native text and there are rows to create. Validation runs before
                // insertion so that ImportManager can see rows already marked invalid.
                ValidateBeforInsert(dctCntx, dsData, lsRowsToCreate);
                ImportManager.InserObjects(dctCntx, excelInfo, lsRowsToCreate);
            }
            //process update operations
            if (rtDCT.Operations.Contains(opInfo.opUpdate.NativeValue) && lsRowsToUpdate.Count > 0)
            {
                // Updates follow the same gate as creates, using the update operation's native
                // value, and are validated before UpdateObjects.
                ValidateBeforUpdate(dctCntx, dsData, lsRowsToUpdate);
                ImportManager.UpdateObjects(dctCntx, excelInfo, lsRowsToUpdate);
            }
            //process delete operations
            if (rtDCT.Operations.Contains(opInfo.opDelete.NativeValue) && lsRowsToDelete.Count > 0)
            {
                // Deleted rows are checked only by ValidateReference, with no insert or update
                // validation, before DeleteObjects.
                DataValidation.ValidateReference(dctCntx, dsData, lsRowsToDelete);
                ImportManager.DeleteObjects(dctCntx, excelInfo, lsRowsToDelete);
            }

            //setting the status with no operation if any
            if (lsRowsWithNoOperation.Count > 0)
            {
                // Column indexes are looked up again after the import steps before the
                // no-operation rows are flagged with the same NoOperation message as above.
                iValidColIndex = dsData.GetColIndex("IsValid");
                iErrorColIndex = dsData.GetColIndex("ErrorMsg");
                foreach (var row in lsRowsWithNoOperation)
                {
                    row.Values[iValidColIndex].Set(false);
                    row.Values[iErrorColIndex].Set(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.NoOperation));
                }
            }
        }

        /// <summary>
        /// Imports cost or budget values. It follows the class import's skeleton but adds a budget
        /// context that swaps in budget-specific properties. It also reads the Excel values of all
        /// create and update rows before validating either group. Create and update rows both end
        /// in UpdateBudgetValues rather than in insert or update calls.
        /// </summary>
        public static void ProcessCostImportData(IAlfaContext aCntx, ExcelInfo excelInfo)
        {
            //get the runtime DCT and CultureInfo
            RuntimeDataCaptureTemplate rtDCT = DBQuery.GetRTDCT(aCntx, excelInfo.RTTReference);
            CultureInfo primaryLangCulutre = GetPrimaryLanguageCulture(aCntx, rtDCT.PrimaryLanguage);

            //get the DCT Lines
            AlfaDataSet dsData = excelInfo.dsExport;

            //DCT process context
            DCTCntx dctCntx = GetDCTCntx(aCntx, rtDCT, excelInfo);
            // The budget context is filled from the runtime template: the stereotype stored on the
            // template's reference, its budget arguments, project cost type and fiscal year.
            BudgetCntx budgetCntx = new BudgetCntx();
            budgetCntx.DCTStereotype = aCntx.GetStrValue(rtDCT.Reference, "Stereotype");
            budgetCntx.BudgetInfo = rtDCT.DCTARGS.Budget;
            budgetCntx.ProjectCostDefType = rtDCT.ProjectCostType;
            budgetCntx.FiscalYear = rtDCT.FiscalYear;
            // Each custom budget property replaces every property of the same exact name in the
            // context list and is then appended. A template property named like a budget property
            // is therefore overridden, not duplicated.
            foreach (AlfaProperty customProp in DCTUtility.GetCustomAlfaPropForBudget(aCntx, budgetCntx))
            {
                dctCntx.oPropArray.RemoveAll(s => s.Name.Equals(customProp.Name));
                dctCntx.oPropArray.Add(customProp);
            }

            // Unlike the class import, this null check comes after the budget properties have been
            // built. A missing Export sheet still throws NoValidRecords.
            if (dsData == null)
            {
                throw new Exception(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.NoValidRecords));
            }
            //adding new columns
            DataSetManager.AddValidationColumn(dsData);

            if (dsData.Count == 0) return;

            int iValidColIndex = dsData.GetColIndex("IsValid");
            int iErrorColIndex = dsData.GetColIndex("ErrorMsg");

            DataSetOpeartionInfo opInfo = GetDataSetOperationInfo(aCntx, dsData, primaryLangCulutre.LCID);

            AlfaDataSetRowArray lsRowsWithNoOperation = opInfo.lsRowsWithNoOperation;
            AlfaDataSetRowArray lsRowsToCreate = opInfo.lsRowsToCreate;
            AlfaDataSetRowArray lsRowsToUpdate = opInfo.lsRowsToUpdate;
            AlfaDataSetRowArray lsRowsToDelete = opInfo.lsRowsToDelete;
            List<string> lsOpeartions = opInfo.lsOpeartions;
            foreach (var row in dsData.Rows)
            {
                string sOpValue = row.GetString(opInfo.opColIndex);
                if (!lsOpeartions.Contains(sOpValue))
                {
                    row.Values[iValidColIndex].Set(false);
                    row.Values[iErrorColIndex].Set(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.NoOperation));
                }
            }

            //get the excel data
            ExcelData lsCreateExcelData = null, lsUpdateExcelData = null;
            // Create rows and then update rows are read into one combined ExcelData, with their
            // empty cell counts summed. For example, 3 empty cells in create rows and 2 in update
            // rows give 5. It is stored as AllExcelData before either validation runs, so each
            // pass can see both groups.
            ExcelData oExelData = new ExcelData();
            if (rtDCT.Operations.Contains(opInfo.opCreate.NativeValue) && lsRowsToCreate.Count > 0)
            {
                // The per-group ExcelData is kept separately so it can be swapped into the context
                // just before that group is validated.
                lsCreateExcelData = DCTUtility.ReadExcel(dctCntx, excelInfo, lsRowsToCreate);
                oExelData.Rows.AddRange(lsCreateExcelData.Rows);
                oExelData.EmptyCellsCount += lsCreateExcelData.EmptyCellsCount;
            }
            if (rtDCT.Operations.Contains(opInfo.opUpdate.NativeValue) && lsRowsToUpdate.Count > 0)
            {
                lsUpdateExcelData = DCTUtility.ReadExcel(dctCntx, excelInfo, lsRowsToUpdate);
                oExelData.Rows.AddRange(lsUpdateExcelData.Rows);
                oExelData.EmptyCellsCount += lsUpdateExcelData.EmptyCellsCount;
            }
            dctCntx.ExcelInfo.AllExcelData = oExelData;

            if (rtDCT.Operations.Contains(opInfo.opCreate.NativeValue) && lsRowsToCreate.Count > 0)
            {
                // ExcelData is switched to the group being processed, while AllExcelData keeps the
                // combined rows.
                dctCntx.ExcelInfo.ExcelData = lsCreateExcelData;
                ValidateBeforInsert(dctCntx, dsData, lsRowsToCreate);
                ImportManager.UpdateBudgetValues(dctCntx, excelInfo, lsRowsToCreate);
            }
            //process update operations
            if (rtDCT.Operations.Contains(opInfo.opUpdate.NativeValue) && lsRowsToUpdate.Count > 0)
            {
                dctCntx.ExcelInfo.ExcelData = lsUpdateExcelData;
                // Update rows skip the DataSize and Mandatory checks. All other validation types
                // still apply, so a partial row can update existing budget values.
                List<ValidationType> excludeValidations = new List<ValidationType>
                {
                    ValidationType.DataSize,
                    ValidationType.Mandatory
                };
                ValidateBeforUpdate(dctCntx, dsData, lsRowsToUpdate, excludeValidations);
                ImportManager.UpdateBudgetValues(dctCntx, excelInfo, lsRowsToUpdate);
            }

            //process delete operations
            if (rtDCT.Operations.Contains(opInfo.opDelete.NativeValue) && lsRowsToDelete.Count > 0)
            {
                // Deletes are handled as in the class import: reference validation, then
                // DeleteObjects.
                DataValidation.ValidateReference(dctCntx, dsData, lsRowsToDelete);
                ImportManager.DeleteObjects(dctCntx, excelInfo, lsRowsToDelete);
            }

            //setting the status with no operation if any
            if (lsRowsWithNoOperation.Count > 0)
            {
                // Indexes are looked up again after the import calls, and each no-operation row
                // gets the NoOperation error.
                iValidColIndex = dsData.GetColIndex("IsValid");
                iErrorColIndex = dsData.GetColIndex("ErrorMsg");
                foreach (var row in lsRowsWithNoOperation)
                {
                    row.Values[iValidColIndex].Set(false);
                    row.Values[iErrorColIndex].Set(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.NoOperation));
                }
            }
        }

        //reference class import
        public static void ProcessReferenceImportData(IAlfaContext aCntx, ExcelInfo excelInfo)
        {
            //get the runtime DCT and culture
            RuntimeDataCaptureTemplate rtDCT = DBQuery.GetRTDCT(aCntx, excelInfo.RTTReference);
            // Used to resolve operation names. The context below resolves its own culture from the
            // same primary language.
            CultureInfo primaryLangCulutre = GetPrimaryLanguageCulture(aCntx, rtDCT.PrimaryLanguage);

            //get the DCT Lines
            AlfaDataSet dsData = excelInfo.dsExport;

            //DCT process context
            DCTCntx dctCntx = new DCTCntx();
            dctCntx.Cntx = aCntx;
            dctCntx.rtDCT = rtDCT;
            dctCntx.oPropArray = GetBriritorProperties(aCntx, rtDCT.Class);
            dctCntx.pCultureInfo = GetPrimaryLanguageCulture(aCntx, rtDCT.PrimaryLanguage);

            // A missing Export sheet throws an exception with no message, unlike the class and
            // cost imports.
            if (dsData == null)
            {
                throw new Exception();
            }

            //adding new columns
            DataSetManager.AddValidationColumn(dsData);

            if (dsData.Count == 0) return;

            int iValidColIndex = dsData.GetColIndex("IsValid");
            // dsData is the same object as excelInfo.dsExport, so both indexes refer to one
            // dataset.
            int iErrorColIndex = excelInfo.dsExport.GetColIndex("ErrorMsg");

            // Create rows are classified but never read here. Reference imports only update and
            // delete, and neither step is preceded by a validation call.
            DataSetOpeartionInfo opInfo = GetDataSetOperationInfo(aCntx, dsData, primaryLangCulutre.LCID);

            AlfaDataSetRowArray lsRowsWithNoOperation = opInfo.lsRowsWithNoOperation;
            AlfaDataSetRowArray lsRowsToUpdate = opInfo.lsRowsToUpdate;
            AlfaDataSetRowArray lsRowsToDelete = opInfo.lsRowsToDelete;
            List<string> lsOpeartions = opInfo.lsOpeartions;
            foreach (var row in dsData.Rows)
            {
                string sOpValue = row.GetString(opInfo.opColIndex);
                if (!lsOpeartions.Contains(sOpValue))
                {
                    row.Values[iValidColIndex].Set(false);
                    row.Values[iErrorColIndex].Set(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.NoOperation));
                }
            }

            //process update operations
            if (rtDCT.Operations.Contains(opInfo.opUpdate.NativeValue) && lsRowsToUpdate.Count > 0)
            {
                // Update is gated by the template's Operations list, as in the other imports.
                ImportManager.UpdateReferenceObjects(dctCntx, excelInfo, lsRowsToUpdate);
            }
            //process delete operaion
            if (rtDCT.Operations.Contains(opInfo.opDelete.NativeValue) && lsRowsToDelete.Count > 0)
            {
                ImportManager.DeleteReferenceObjects(dctCntx, excelInfo, lsRowsToDelete);
            }

            //setting the status with no operation if any
            if (lsRowsWithNoOperation.Count > 0)
            {
                // The indexes found before the import calls are reused here without a second
                // lookup.
                foreach (var row in lsRowsWithNoOperation)
                {
                    row.Values[iValidColIndex].Set(false);
                    row.Values[iErrorColIndex].Set(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.NoOperation));
                }
            }

        }

        /***************************************** Commands ***********************************************************/
        //add the DCT import status
        public static AlfaReference UpdateImportStatus(IAlfaContext aCntx, ExcelInfo excelInfo, string sLicMessage, DCTExecStatus status = DCTExecStatus.SUCCESS)
        {
            // Creates one ALFA_DCT_STATUS instance describing an import run and returns its
            // reference. The record counts use the null-conditional operator, so a missing iStatus
            // writes null for all three counts. STATUS holds the enum member's name, with SUCCESS
            // as the default.
            AlfaInstance oStatusObject = aCntx.CreateInstance("ALFA_DCT_STATUS");

            oStatusObject.PutValue("DCT", excelInfo.DCTReference);
            oStatusObject.PutValue("DISCARDED_RECORDS", excelInfo.iStatus?.DiscardedRecords);
            oStatusObject.PutValue("RUNTIME_DCT", excelInfo.RTTReference);
            oStatusObject.PutValue("TOTAL_RECORDS", excelInfo.iStatus?.TotalRecords);
            oStatusObject.PutValue("UPLOADED_RECORDS", excelInfo.iStatus?.ProcessedRecords);
            // IDOC, DCTUploadFile and EVENT are written only when their references are not null or
            // empty, so these links are left unset for runs without them.
            if (!AlfaReference.IsNullOrEmpty(excelInfo.IDOCReference))
            {
                oStatusObject.PutValue("IDOC", excelInfo.IDOCReference);
            }
            if (!AlfaReference.IsNullOrEmpty(excelInfo.DCTUploadFile))
            {
                oStatusObject.PutValue("DCTUploadFile", excelInfo.DCTUploadFile);
            }
            oStatusObject.PutValue("MESSAGE", sLicMessage);
            oStatusObject.PutValue("STATUS", status.GetEnumName());

            if (!AlfaReference.IsNullOrEmpty(excelInfo.Event))
            {
                oStatusObject.PutValue("EVENT", excelInfo.Event);
            }

            return oStatusObject.Reference;
        }

        //add the DCT import status details
        public static void UpdateImportStatusDetails(IAlfaContext aCntx, ExcelInfo excelInfo)
        {
            // Writes one ALFA_DCT_STATUS_DETAILS instance per status detail, linked to the status
            // through DCT_STATUS and to each affected object through an OBJECTS relation. Details
            // with no objects are skipped, so no empty detail records are created.
            foreach (var detail in excelInfo.StatusDetails)
            {
                if (detail.Objects.Count == 0)
                    continue;
                AlfaInstance oDetail = aCntx.CreateInstance("ALFA_DCT_STATUS_DETAILS");
                oDetail.PutValue("DCT_STATUS", detail.DCTStatusReference);
                oDetail.PutValue("OPERATION", detail.Operation);
                foreach (AlfaReference reference in detail.Objects)
                {
                    aCntx.ModelSource.AddRelation(oDetail.Reference, "OBJECTS", reference);
                }
            }
        }

        /// <summary>
        /// Returns the global properties of the class found by name as a new List. Removing or
        /// adding entries, as the cost import does, changes only this list.
        /// </summary>
        public static List<AlfaProperty> GetBriritorProperties(IAlfaContext aCntx, string className)
        {
            return ((AlfaProperty[])(aCntx.FindClassByName(className).GlobalProperties).ToArray()).Select(s => s).ToList();
        }

        /// <summary>
        /// Builds the selectable reference rows for a reference property of a template detail. The
        /// source is chosen by ReferenceClassFilterType: blank or "All", "Stereotype", "Report" (or
        /// any filter reference set), or "LeafCostType". A null detail, or an empty class list
        /// where one is needed, returns an empty reference dataset.
        /// </summary>
        public static AlfaDataSet GetReferenceImagePropertyDataSet(IAlfaContext aCntx, CultureInfo pCulture, RuntimeDataCaptureTemplateDetails dataCaptureTemplateDetail)
        {
            AlfaDataSet oReferenceDataSet = DataSetManager.CreateAlfaReferenceDataSet();

            if (dataCaptureTemplateDetail == null)
                return oReferenceDataSet;

            // PropertyDetails holds comma-separated class names, for example "A,B" gives the two
            // classes "A" and "B".
            string[] propDetails = dataCaptureTemplateDetail.PropertyDetails.Split(',');

            if (string.IsNullOrWhiteSpace(dataCaptureTemplateDetail.ReferenceClassFilterType) || dataCaptureTemplateDetail.ReferenceClassFilterType.Equals("All"))
            {
                if (propDetails.IsNullOrEmpty())
                {
                    return oReferenceDataSet;
                }

                foreach (string refClass in propDetails)
                {
                    // Column 0 of the class's stereotype dataset lists its stereotypes. With none,
                    // the class is queried once without a stereotype. Otherwise it is queried once
                    // per stereotype, so a class with stereotypes S1 and S2 contributes two result
                    // sets appended in order.
                    List<string> lStereotypeInfo = aCntx.GetStereotypeDateSet(refClass, false).GetColumnStrArray(0)?.ToList();
                    if (lStereotypeInfo == null || lStereotypeInfo.Count == 0) //when the class has no stereotype
                    {
                        string refClassNew = refClass;
                        AlfaDataSet dsResult = GetImagePropertyDataSet(aCntx, refClassNew, null, pCulture.LCID);
                        oReferenceDataSet.Rows.AddRange(dsResult.Rows);
                    }
                    else
                    {
                        foreach (var stereotype in lStereotypeInfo)
                        {
                            string refClassNew = refClass;
                            AlfaDataSet dsResult = GetImagePropertyDataSet(aCntx, refClassNew, stereotype, pCulture.LCID);
                            oReferenceDataSet.Rows.AddRange(dsResult.Rows);
                        }
                    }
                }
            }
            else if (dataCaptureTemplateDetail.ReferenceClassFilterType.Equals("Stereotype"))
            {
                // In this mode the classes and stereotypes come from the parsed
                // ReferenceClassStereotype pairs. PropertyDetails is only checked for being
                // non-empty.
                List<RefClassStereotypeInfo> lRefClassStereotype = DataCaptureTemplateDetails.ParseReferenceClassStereotype(dataCaptureTemplateDetail.ReferenceClassStereotype);
                if (propDetails.IsNullOrEmpty())
                {
                    return oReferenceDataSet;
                }
                oReferenceDataSet = DataSetManager.CreateAlfaReferenceDataSet();
                foreach (RefClassStereotypeInfo stereoInfo in lRefClassStereotype)
                {
                    AlfaDataSet dsResult = GetImagePropertyDataSet(aCntx, stereoInfo.RefClass, stereoInfo.RefClassSterteotype, pCulture.LCID);
                    oReferenceDataSet.Rows.AddRange(dsResult.Rows);
                }
            }
            else if (dataCaptureTemplateDetail.ReferenceClassFilterType.Equals("Report") || !AlfaReference.IsNullOrEmpty(dataCaptureTemplateDetail.ReferenceClassFilter))
            {
                if (!AlfaReference.IsNullOrEmpty(dataCaptureTemplateDetail.ReferenceClassFilter))
                {
                    AlfaDataSet dsReport = aCntx.GetReportValueDataSet(dataCaptureTemplateDetail.ReferenceClassFilter, 60000);
                    if (dsReport.Rows.Count > 0)
                    {
                        oReferenceDataSet = GetImagePropertyDataSetFromReport(aCntx, dsReport, null, pCulture.LCID);
                    }
                }
            }
            else if (dataCaptureTemplateDetail.ReferenceClassFilterType.Equals("LeafCostType"))
            {
                if (propDetails.IsNullOrEmpty())
                {
                    return oReferenceDataSet;
                }
                foreach (string refClass in propDetails) //alowing single reference class
                {
                    AlfaDataSet dsLeafCostType = DCTUtility.GetLeafCostTypes(aCntx);
                    oReferenceDataSet = GetImagePropertyDataSetFromReport(aCntx, dsLeafCostType, null, pCulture.LCID);
                }
            }

            return oReferenceDataSet;
        }

        /// <summary>
        /// Builds selectable rows for a reference-array property. The stereotype branch is used
        /// when the type is "Stereotype" or stereotype text is present. The report branch is used
        /// when the type is "Report" or a filter is set. Otherwise the class in PropertyDetails is
        /// queried without a stereotype. Unlike GetReferenceImagePropertyDataSet, a null detail is
        /// not handled.
        /// </summary>
        public static AlfaDataSet GetReferenceArrayImagePropertyDataSet(IAlfaContext aCntx, CultureInfo pCulture, RuntimeDataCaptureTemplateDetails dataCaptureTemplateDetail)
        {
            AlfaDataSet oReferenceDataSet = DataSetManager.CreateAlfaReferenceDataSet();
            string propDetail = dataCaptureTemplateDetail.PropertyDetails;

            if ("Stereotype".Equals(dataCaptureTemplateDetail.ReferenceClassFilterType) || !(dataCaptureTemplateDetail.ReferenceClassStereotype.IsNullOrEmpty()))
            {
                if (dataCaptureTemplateDetail.ReferenceClassStereotype.IsNullOrEmpty())
                {
                    return oReferenceDataSet;
                }
                // Only parsed entries with a non-blank stereotype are used, and each is queried
                // against the single class in PropertyDetails rather than the class parsed with
                // it.
                List<string> lStereotypes = DataCaptureTemplateDetails.ParseReferenceClassStereotype(dataCaptureTemplateDetail.ReferenceClassStereotype).Where(cs => !string.IsNullOrWhiteSpace(cs.RefClassSterteotype)).Select(s => s.RefClassSterteotype).ToList();
                foreach (string stereotype in lStereotypes)
                {
                    string refClassNew = propDetail;
                    AlfaDataSet dsResult = GetImagePropertyDataSet(aCntx, refClassNew, stereotype, pCulture.LCID);
                    if (dsResult.Count > 0)
                    {
                        // When a filter report is set and returns columns, rows whose reference is
                        // not found in the report are removed. For example, stereotype rows r1,
                        // r2, r3 with a report holding only r2 leave just r2.
                        if (!AlfaReference.IsNullOrEmpty(dataCaptureTemplateDetail.ReferenceClassFilter))
                        {
                            AlfaDataSet dsReport = aCntx.GetReportValueDataSet(dataCaptureTemplateDetail.ReferenceClassFilter, 60000);
                            if (dsReport.Columns.Count > 0)
                            {
                                AlfaRefArray refArray = new AlfaRefArray();
                                foreach (AlfaReference reference in dsResult.GetRowsReferences())
                                {
                                    if (dsReport.Rows.FindRowByReference(reference) == null)
                                    {
                                        refArray.Add(reference);
                                    }
                                }
                                dsResult.RemoveRows(refArray);
                            }
                        }
                        oReferenceDataSet.Rows.AddRange(dsResult.Rows);
                    }
                }
            }
            else if ("Report".Equals(dataCaptureTemplateDetail.ReferenceClassFilterType) || !AlfaReference.IsNullOrEmpty(dataCaptureTemplateDetail.ReferenceClassFilter))
            {
                // The report replaces the result only if it has columns. Otherwise the empty
                // reference dataset is returned.
                AlfaDataSet dsReport = aCntx.GetReportValueDataSet(dataCaptureTemplateDetail.ReferenceClassFilter, 60000);
                if (dsReport.Columns.Count > 0)
                {
                    oReferenceDataSet = GetImagePropertyDataSetFromReport(aCntx, dsReport, null, pCulture.LCID);
                }
            }
            else
            {
                string propDetails = propDetail;
                oReferenceDataSet = GetImagePropertyDataSet(aCntx, propDetails, null, pCulture.LCID);
            }

            return oReferenceDataSet;
        }

        /// <summary>
        /// Builds selectable rows for a role, using the class and stereotype parsed from the
        /// detail's Name. With a report filter or type "Report", the report rows are used and the
        /// parsed stereotype is passed along. Otherwise the parsed class and stereotype are queried
        /// directly.
        /// </summary>
        public static AlfaDataSet GetRoleImagePropertyDataSet(IAlfaContext aCntx, CultureInfo pCulture, RuntimeDataCaptureTemplateDetails dataCaptureTemplateDetail)
        {
            AlfaDataSet oReferenceDataSet = DataSetManager.CreateAlfaReferenceDataSet();

            RoleInfo roleInfo = DataCaptureTemplateDetails.ParseRoleTypeFromName(dataCaptureTemplateDetail.Name);

            if ("Report".Equals(dataCaptureTemplateDetail.ReferenceClassFilterType) || !AlfaReference.IsNullOrEmpty(dataCaptureTemplateDetail.ReferenceClassFilter))
            {
                AlfaDataSet dsReport = aCntx.GetReportValueDataSet(dataCaptureTemplateDetail.ReferenceClassFilter, 60000);
                // A report with no columns returns the empty reference dataset instead of calling
                // the report helper.
                if (dsReport.Columns.Count == 0)
                {
                    return oReferenceDataSet;
                }
                oReferenceDataSet = GetImagePropertyDataSetFromReport(aCntx, dsReport, roleInfo.RefClassSterteotype, pCulture.LCID);
            }
            else
            {
                oReferenceDataSet = GetImagePropertyDataSet(aCntx, roleInfo.RefClass, roleInfo.RefClassSterteotype, pCulture.LCID);
            }

            return oReferenceDataSet;
        }

        /// <summary>
        /// Collects column 0 of every selected row, read with GetString(0, false). Rows keep their
        /// dataset order, and a null dataset gives an empty array.
        /// </summary>
        public static AlfaStrArray GetNonTransalatedSelectedValues(AlfaDataSet ds)
        {
            AlfaStrArray alfaStrArray = new AlfaStrArray();

            if (ds == null)
                return alfaStrArray;

            for (int i = 0; i < ds.Count; i++)
            {
                if (ds[i].IsSelected)
                    alfaStrArray.Add(ds[i].GetString(0, false));
            }

            return alfaStrArray;
        }

        /// <summary>
        /// true calls StartTransaction and false calls EndTransaction(true), so callers must pair a
        /// start call with a later end call.
        /// </summary>
        public static void UpdateInMemoryTransaction(IAlfaContext aCntx, bool bStart)
        {
            if (bStart)
            {
                aCntx.StartTransaction();
            }
            else
            {
                aCntx.EndTransaction(true);
            }
        }

        /// <summary>
        /// Lists stereotypes of a reference property as "key:stereotype" strings, using the keys
        /// and lists returned by GetPropertyStereotypeInfo. Keys whose list is null are skipped.
        /// With no filter array every key is included, otherwise only keys the array contains.
        /// </summary>
        public static AlfaStrArray GetAllRefPropertyStereotypes(IAlfaContext aCntx, AlfaProperty property, AlfaStrArray alfaTypeInfoArray = null)
        {
            Dictionary<string, List<string>> retVal = GetPropertyStereotypeInfo(aCntx, property, false);
            AlfaStrArray stereoTypesNew = new AlfaStrArray();


            foreach (string keyType in retVal.Keys)
            {
                //filtering based on alfaTypeInfoArray
                if (retVal[keyType] is not null)
                {
                    if (alfaTypeInfoArray is null)
                    {
                        // Example: key "K" with stereotypes ["A", "B"] adds "K:A" and "K:B".
                        stereoTypesNew.AddRange(retVal[keyType].Select(s => $"{keyType}:{s}").ToArray());
                    }
                    else if (alfaTypeInfoArray.Contains(keyType))
                    {
                        stereoTypesNew.AddRange(retVal[keyType].Select(s => $"{keyType}:{s}").ToArray());
                    }
                }
            }

            return stereoTypesNew;
        }
    }

}
