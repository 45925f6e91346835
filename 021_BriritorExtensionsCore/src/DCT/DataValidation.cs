/*
 * Checks spreadsheet rows captured through a data capture template before import, and checks
 * template definitions and instances against the model. ValidateExcelSheet gates the whole sheet
 * and stops at the first failure. The row-level Validate methods walk an AlfaDataSet of export
 * rows and report each problem through SetValidationError. That method either marks the row
 * invalid with one message or, in validation-only mode, appends the message to a per-category
 * column and flags the Error cell. ValidateStereotypeHierarchical pairs GetStereotypeInfo with a
 * Check*StereotypeHierarchical helper chosen by solution manager type, and the Update methods
 * write results back to the workbook's Export sheet.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Briritor.Extensions.Helpers;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using ITPlanDesign;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// Holds only static methods and no fields, so state passes between them through the columns of
    /// the export data set. IsValid and ErrorMsg are written by SetValidationError outside
    /// validation-only mode, and by several methods directly. The later date checks in
    /// ValidateDateTime skip rows whose IsValid is already false, so the order in which a caller
    /// runs the validators changes which rows reach those checks.
    /// </summary>
    public class DataValidation
    {

        #region - Excel Validations -

        /// <summary>
        /// Validates the excel sheet and returns the error, if any.
        /// </summary>
        /// <param name="aCntx">A cntx.</param>
        /// <param name="excelInfo">The excel info.</param>
        /// <returns>ErrorMsg.</returns>
        public static ErrorMsg ValidateExcelSheet(IAlfaContext aCntx, ExcelInfo excelInfo)
        {
            // The checks run in a fixed order and the first failure returns at once: no RTT
            // reference, no template on that reference, too many rows, then a class not enabled
            // for data capture. An ErrorMsg with HasError left false means the sheet passed every
            // check.
            ErrorMsg errMsg = new ErrorMsg();
            if (AlfaReference.IsNullOrEmpty(excelInfo.RTTReference))
            {
                errMsg.HasError = true;
                errMsg.Msg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidFile);
                return errMsg;
            }

            // The template reference is stored back into excelInfo, so a caller sees DCTReference
            // filled even when a later check in this method fails.
            excelInfo.DCTReference = aCntx.GetRefValue(excelInfo.RTTReference, "DataCaptureTemplate");
            if (AlfaReference.IsNullOrEmpty(excelInfo.DCTReference))
            {
                errMsg.HasError = true;
                errMsg.Msg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidDCT);
                // Only this branch sets ErrorType; the other failures leave it at the value a new
                // ErrorMsg starts with.
                errMsg.ErrorType = AppError.Error;
                return errMsg;
            }

            // A MaxExcelRowCount of zero or less turns the limit off. The test is strictly
            // greater-than: with a limit of 500, 500 export rows pass and 501 fail.
            int maxRows = aCntx.GetIntValue(excelInfo.RTTReference, "MaxExcelRowCount");
            if (maxRows > 0 && excelInfo.dsExport.Count > maxRows)
            {
                errMsg.HasError = true;
                errMsg.Msg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.MaxRowsExceeded);
                return errMsg;
            }

            if (!IsEnabledForDataCapture(aCntx, excelInfo.DCTReference))
            {
                // The message is formatted with the raw Class string stored on the template, read
                // again from the template reference here.
                string classCaption = aCntx.GetStrValue(excelInfo.DCTReference, "Class");
                errMsg.HasError = true;
                errMsg.Msg = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.EnableDCT), classCaption);
                return errMsg;
            }
            return errMsg;

        }

        /// <summary>
        /// A class counts as enabled only when both EnableForDataCaptureTemplates and
        /// CanChangeDataCaptureBehavior are set; either flag alone returns false. The class is
        /// found by the name held in the template's Class property.
        /// </summary>
        public static bool IsEnabledForDataCapture(IAlfaContext aCntx, AlfaReference dctRef)
        {
            string className = aCntx.GetStrValue(dctRef, "Class");
            AlfaClass aClass = aCntx.FindClassByName(className);
            if (!(aClass.EnableForDataCaptureTemplates && aClass.CanChangeDataCaptureBehavior))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns false when the stereotype name is unknown to the domain manager. With a blank
        /// class stereotype the check asks about the class name alone; otherwise it passes the
        /// class name and class stereotype together.
        /// </summary>
        public static bool CheckArtifactAllowed(IAlfaContext aCntx, string stereotype, string className, string classStereotype)
        {
            // A new DomainManager is built from the context on each call.
            DomainManager solutionStereotypeManager = new DomainManager(aCntx);
            ArtifactStereotype rStereotype = solutionStereotypeManager.FindStereotype(stereotype);
            if (rStereotype == null)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(classStereotype))
            {
                return rStereotype.IsArtifactAllowed(className);
            }
            else
            {
                return rStereotype.IsArtifactAllowed(className, classStereotype);
            }
        }

        /// <summary>
        /// Returns true, meaning no restriction, when there is no manager or it defines no
        /// stereotypes. With a parent, the parent must exist and the stereotype must be among the
        /// names GetSubStereotypeNames gives for it. Without a parent and with checkRoot set, the
        /// stereotype must be found as a root. Example: with parent "X" unknown to the manager the
        /// result is false whatever the stereotype; with a blank parent and checkRoot false any
        /// stereotype passes.
        /// </summary>
        public static bool CheckStereotypeHierarchical(SolutionStereotypeManager solutionStereotypeManager, string stereotype, string parentStereotype, bool checkRoot = true)
        {
            if (solutionStereotypeManager == null)
            {
                return true;
            }
            if (!solutionStereotypeManager.HasStereotypes)
            {
                return true;
            }

            // A blank or whitespace parent counts as no parent and falls through to the root
            // branch.
            if (!string.IsNullOrWhiteSpace(parentStereotype))
            {
                if (solutionStereotypeManager.FindStereotype(parentStereotype) == null)
                {
                    return false;
                }
                if (solutionStereotypeManager.GetSubStereotypeNames(parentStereotype).Contains(stereotype))
                {
                    return true;
                }
                return false;
            }
            else
            {
                // ValidateStereotypeHierarchical passes false for Demand and ITPolicy rows that
                // fill in a parent column. Such a row is then not held to the root rule, even when
                // its parent stereotype resolved to blank.
                if (checkRoot)
                {
                    if (solutionStereotypeManager.FindRooStereotype(stereotype) == null)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A project manager without roots imposes no rule. With a parent, the stereotype must be
        /// found in that parent's Stereotypes collection. Without one, the stereotype only has to
        /// be returned by GetStereotype, a plain lookup rather than the root lookup used by the
        /// domain and feature checks.
        /// </summary>
        public static bool CheckProjectStereotypeHierarchical(ProjectManager projectManager, string stereotype, string parentStereotype)
        {
            if (projectManager.Roots.Count == 0)
            {
                return true;
            }
            if (!string.IsNullOrWhiteSpace(parentStereotype))
            {
                ProjectStereotype parent = projectManager.GetStereotype(parentStereotype);
                if (parent == null)
                {
                    return false;
                }
                if (parent.Stereotypes.Find(stereotype) != null)
                {
                    return true;
                }
                return false;

            }
            else
            {
                if (projectManager.GetStereotype(stereotype) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rules as CheckStereotypeHierarchical with checkRoot fixed to true. No manager or an
        /// empty stereotype list allows everything, a named parent must exist and list the
        /// stereotype among its sub-stereotype names, and a parentless stereotype must be a root.
        /// </summary>
        public static bool CheckFeatureStereotypeHierarchical(FeatureManager featureManager, string stereotype, string parentStereotype)
        {
            if (featureManager == null)
            {
                return true;
            }
            if (featureManager.Stereotypes.Count == 0)
            {
                return true;
            }

            if (!string.IsNullOrWhiteSpace(parentStereotype))
            {
                if (featureManager.FindStereotype(parentStereotype) == null)
                {
                    return false;
                }
                if (featureManager.GetSubStereotypeNames(parentStereotype).Contains(stereotype))
                {
                    return true;
                }
                return false;
            }
            else
            {

                // There is no checkRoot switch here, so in this branch a row without a parent
                // stereotype is always held to the root rule.
                if (featureManager.FindRooStereotype(stereotype) == null)
                {
                    return false;
                }


            }
            return true;
        }

        /// <summary>
        /// Checks a value arc in several steps. The head and tail cells of the row must both be
        /// filled, and both must be found by ImageProperty in their lookup sheets. The head's
        /// stereotype, read from the model through the found row's Reference, must be known to the
        /// value manager. The tail's stereotype must be one of that stereotype's child stereotypes.
        /// A value manager with no stereotype definitions accepts every row.
        /// </summary>
        public static bool CheckValueNodeStereotypeHierarchical(IAlfaContext aCntx, ValueManager valueManager, AlfaDataSet ds, AlfaDataSet dsHead, AlfaDataSet dsTail, int colHeadIndex, int colTailIndex, AlfaDataSetRow row)
        {
            if (valueManager.StereotypeDefinitions.Count == 0)
            {
                return true;
            }

            string headImageProperty = row.GetString(colHeadIndex, true);
            string tailImageProperty = row.GetString(colTailIndex, true);

            // An empty head or tail fails the check instead of being skipped, so arcs need both
            // ends filled whenever stereotype definitions exist.
            if (string.IsNullOrWhiteSpace(headImageProperty) || string.IsNullOrWhiteSpace(tailImageProperty))
            {
                return false;
            }

            // A head or tail value missing from its lookup sheet fails the check.
            AlfaDataSetRow headRow = dsHead.FindRowByValue("ImageProperty", headImageProperty);
            AlfaDataSetRow tailRow = dsTail.FindRowByValue("ImageProperty", tailImageProperty);
            if (headRow == null || tailRow == null)
            {
                return false;
            }
            AlfaReference headRef = headRow.Reference;
            AlfaReference tailRef = tailRow.Reference;
            string headStereotype = aCntx.GetStrValue(headRef, "Stereotype");
            // The head's stereotype is taken from the model object, not from any text in the
            // sheet, so the stereotype stored on the referenced object decides.
            ValueStereotype rStereotype = valueManager.GetStereotype(headStereotype);

            if (rStereotype == null)
            {
                return false;
            }
            string tailStereotype = aCntx.GetStrValue(tailRef, "Stereotype");
            // Names are compared ignoring case, so a tail stereotype stored as "Child" matches a
            // child stereotype defined as "child".
            if (rStereotype.ChildStereotypes.Find(item => string.Equals(item.Name, tailStereotype, StringComparison.OrdinalIgnoreCase)) == null)
            {
                return false;
            }

            return true;

        }

        #endregion - Excel Validations -



        /// <summary>
        /// Validates the mandatory.
        /// </summary>
        /// <param name="dctCntx">The DCT CNTX.</param>
        /// <param name="ds">The ds.</param>
        /// <param name="lsRows">The ls rows.</param>
        public static void ValidateMandatory(DCTCntx dctCntx, AlfaDataSet ds, AlfaDataSetRowArray lsRows)
        {
            // Each detail flagged Mandatory is checked against every row in lsRows. A column
            // absent from the data set is treated like an empty cell, so every row gets the error
            // for it, and whitespace-only cells count as empty. A row with two empty mandatory
            // columns is reported twice. In validation-only mode both messages pile up in
            // ValMandatory; otherwise the second overwrites the first in ErrorMsg.
            IEnumerable<RuntimeDataCaptureTemplateDetails> mandatoryColumns = from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                                              where s.Mandatory == true
                                                                              select s;

            int colValid = ds.GetColIndex("IsValid");
            int colErrorMsg = ds.GetColIndex("ErrorMsg");
            int colMandatoryIndex = ds.GetColIndex("ValMandatory");

            foreach (RuntimeDataCaptureTemplateDetails rtDCTD in mandatoryColumns)
            {
                int colIndex = ds.GetColIndex(rtDCTD.Caption);
                // The message is built once per column, from the column caption and the template's
                // culture, and reused for every failing row.
                string msg = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.Mandatory, dctCntx.pCultureInfo.LCID), rtDCTD.Caption);
                foreach (AlfaDataSetRow row in lsRows)
                {
                    if (colIndex == -1)
                    {
                        SetValidationError(ds, row, ValidationType.Mandatory, msg, dctCntx.ValidationOnly);
                        continue;
                    }
                    string content = row.GetString(colIndex);
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        SetValidationError(ds, row, ValidationType.Mandatory, msg, dctCntx.ValidationOnly);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Validates the duplicate entries.
        /// </summary>
        /// <param name="dctCntx">The DCT CNTX.</param>
        /// <param name="ds">The ds.</param>
        public static void ValidateDuplicateEntries(DCTCntx dctCntx, AlfaDataSet ds)
        {
            // Builds one comparison key per row, keyed by RowID, groups rows by key and marks
            // every row but the first of each group as a duplicate. Example: RowIDs 3, 7 and 9
            // with equal keys leave 3 unmarked and report 7 and 9. Rows are compared by their
            // whole text. Cost and ProjectCost templates are the exception: their key is built
            // only from the template's non-string properties.
            int isValidIndex = ds.GetColIndex("IsValid");
            int errorMsgIndex = ds.GetColIndex("ErrorMsg");
            int valMandatoryIndex = ds.GetColIndex("ValMandatory");
            // Dictionary.Add throws on a repeated key, so the RowIDs in ds must be unique.
            Dictionary<int, string> dRowValues = new Dictionary<int, string>();

            if (dctCntx.rtDCT.Stereotype == "ProjectCost" || dctCntx.rtDCT.Stereotype == "Cost")
            {
                List<AlfaProperty> lsClassProps = dctCntx.oPropArray;
                List<AlfaProperty> lsProps = new List<AlfaProperty>();
                foreach (RuntimeDataCaptureTemplateDetails rtDCTD in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails)
                {
                    AlfaProperty ap = (from s in lsClassProps where s.Name.Equals(rtDCTD.Property) select s).FirstOrDefault();

                    // String-typed properties are left out of the cost key, so two cost rows that
                    // differ only in text columns count as duplicates. Details whose property
                    // isn't found among the class properties are also left out.
                    if (ap != null && ap.Type != AlfaValueType.String)
                    {
                        lsProps.Add(ap);
                    }
                }

                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaDataSetRow row = ds[i];
                    // A row with no matching Excel row gets no key and can never be reported as a
                    // duplicate.
                    ExcelDataRow edr = (from s in dctCntx.ExcelInfo.AllExcelData.Rows where s.RowId == row.RowID select s).FirstOrDefault();
                    if (edr != null)
                    {
                        string sValue = "";
                        foreach (AlfaProperty prob in lsProps)
                        {

                            ExcelDataRowValue dr = (from s in edr.RowValues where s.PropertyName == prob.Name select s).FirstOrDefault();
                            // Only values mapped to a sheet column (ColIndex zero or more) add to
                            // the key; properties without a column add nothing.
                            if (dr.ColIndex >= 0)
                            {
                                // Values are joined with a separator, so "1"+"23" and "12"+"3"
                                // give different keys.
                                sValue += dr.ColumnValue + "\u001F";
                            }
                        }
                        dRowValues.Add(row.RowID, sValue);
                    }
                }
            }
            else
            {
                foreach (AlfaDataSetRow row in ds.Rows)
                {
                    // Other templates compare the row's full ToString(false) text, so every column
                    // of the row takes part.
                    dRowValues.Add(row.RowID, row.ToString(false));
                }
            }

            // Grouping uses default string equality, which is ordinal and case-sensitive, so "abc"
            // and "ABC" are different keys.
            var result = (from x in dRowValues
                          group x by x.Value into k
                          where (from x in k select x).Count() > 1
                          select k).ToList();
            if (!result.Any())
            {
                return;
            }

            string msg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.DuplicateExcelRecords, dctCntx.pCultureInfo.LCID);

            foreach (var k in result)
            {
                List<int> rowIDs = (from p in k select p.Key).ToList();
                // Index 0 is skipped, so the first row of each group in enumeration order stays
                // valid and only its later copies are marked.
                for (int c = 1; c < rowIDs.Count; c++)
                {
                    AlfaDataSetRow row = ds.FindRowByRowID(rowIDs[c]);
                    SetValidationError(ds, row, ValidationType.Duplicate, msg, dctCntx.ValidationOnly);
                }
            }
        }

        #region - Business Validations -

        /// <summary>
        /// Sets the validation error.
        /// </summary>
        /// <param name="ds">The ds.</param>
        /// <param name="row">The row.</param>
        public static void SetValidationError(AlfaDataSet ds, AlfaDataSetRow row, ValidationType vType, string msg, bool validationOnly=false)
        {
            // Column indexes are looked up by name on every call, fourteen lookups per reported
            // error, so the method depends only on the data set carrying these column names.
            int isValidIndex = ds.GetColIndex("IsValid");
            int errorMsgIndex = ds.GetColIndex("ErrorMsg");
            int valMandatoryIndex = ds.GetColIndex("ValMandatory");
            int valDataSizeIndex = ds.GetColIndex("ValDataSize");
            int valRefIndex = ds.GetColIndex("ValAlfaReference");
            int valDateTimeIndex = ds.GetColIndex("ValDateTime");
            int valEnumIndex = ds.GetColIndex("ValEnum");
            int valIndicatorIndex = ds.GetColIndex("ValIndicator");
            int valIfIndex = ds.GetColIndex("ValInformationFlow");
            int valOperationIndex = ds.GetColIndex("ValOperation");
            int valPWIndex = ds.GetColIndex("ValStereotype");
            int valError = ds.GetColIndex("Error");
            int valPropertyType = ds.GetColIndex("ValPropertyType");
            int valDuplicateRecord = ds.GetColIndex("ValDuplicateRecord");

            // Outside validation-only mode the row is marked invalid and ErrorMsg is overwritten,
            // so only the last message reported for a row survives. The category columns and the
            // Error cell are left untouched.
            if(!validationOnly)
            {
                row.Values[isValidIndex].Set(false);
                row.Values[errorMsgIndex].Set(msg);
                return;
            }
            
            // In validation-only mode IsValid is not touched, and each category appends to its own
            // column while keeping earlier text. A ValEnum cell holding "A" becomes "A\r\nB" after
            // message "B". An empty cell becomes "\r\nB", since a null Datum adds an empty prefix.
            switch(vType)
            {
                case ValidationType.PropertyType:
                    msg = (row.Values[valPropertyType].Datum != null ? row.Values[valPropertyType].Datum.ToString() : "") + "\r\n" + msg;
                    row.Values[valPropertyType].Set(msg);
                    break;
                case ValidationType.DataSize:
                    msg = (row.Values[valDataSizeIndex].Datum != null ? row.Values[valDataSizeIndex].Datum.ToString() : "") + "\r\n" + msg;
                    row.Values[valDataSizeIndex].Set(msg);
                    break;  
                    case ValidationType.DateTime:
                    msg = (row.Values[valDateTimeIndex].Datum != null ? row.Values[valDateTimeIndex].Datum.ToString() : "") + "\r\n" + msg;
                    row.Values[valDateTimeIndex].Set(msg);
                    break;
                case ValidationType.Enum:
                    msg = (row.Values[valEnumIndex].Datum != null ? row.Values[valEnumIndex].Datum.ToString() : "") + "\r\n" + msg;
                    row.Values[valEnumIndex].Set(msg);
                    break;
                case ValidationType.Indicator:
                    msg = (row.Values[valIndicatorIndex].Datum != null ? row.Values[valIndicatorIndex].Datum.ToString() : "") + "\r\n" + msg;
                    row.Values[valIndicatorIndex].Set(msg);
                    break;
                case ValidationType.InformationFlow:
                    msg = (row.Values[valIfIndex].Datum != null ? row.Values[valIfIndex].Datum.ToString() : "") + "\r\n" + msg;
                    row.Values[valIfIndex].Set(msg);
                    break;
                case ValidationType.Mandatory:
                    msg = (row.Values[valMandatoryIndex].Datum != null ? row.Values[valMandatoryIndex].Datum.ToString() : "") + "\r\n" + msg;
                    row.Values[valMandatoryIndex].Set(msg);
                    break;
                case ValidationType.Stereotype:
                    msg = (row.Values[valPWIndex].Datum != null ? row.Values[valPWIndex].Datum.ToString() : "") + "\r\n" + msg;
                    row.Values[valPWIndex].Set(msg);
                    break;
                case ValidationType.AlfaReference:
                    msg = (row.Values[valRefIndex].Datum != null ? row.Values[valRefIndex].Datum.ToString() : "") + "\r\n" + msg;
                    row.Values[valRefIndex].Set(msg);
                    break;
                case ValidationType.Operation:               
                    msg = (row.Values[valOperationIndex].Datum != null ? row.Values[valOperationIndex].Datum.ToString() : "") + "\r\n" + msg;
                    row.Values[valOperationIndex].Set(msg);
                    break;
                case ValidationType.Duplicate:
                    msg = (row.Values[valDuplicateRecord].Datum != null ? row.Values[valDuplicateRecord].Datum.ToString() : "") + "\r\n" + msg;
                    row.Values[valDuplicateRecord].Set(msg);
                    break;
                // KeyViolation and Generic store no message anywhere; they only set the Error flag
                // below, as does any type without a case here.
                case ValidationType.KeyViolation:
                    break;
                case ValidationType.Generic:
                    break;
            }
            // Every validation-only call ends with "X" in the Error column, whatever the category.
            row.Values[valError].Set("X");
        }


        /// <summary>
        /// Validates the reference.
        /// </summary>
        /// <param name="dctCntx">The DCT CNTX.</param>
        /// <param name="ds">The ds.</param>
        /// <param name="lsRows">The ls rows.</param>
        public static void ValidateReference(DCTCntx dctCntx, AlfaDataSet ds, AlfaDataSetRowArray lsRows)
        {
            // The first pass turns the Reference column of each row into row.Reference. A missing
            // column, a blank cell or text that parses to an empty reference each report
            // AlfaRefMissing under the AlfaReference category. The second pass runs only for
            // InformationFlow templates. It checks each endpoint against its owner as
            // ValidateInformationFlow does, but reports under the AlfaReference category.
            int colRefIndex = ds.GetColIndex("Reference");
            int colValid = ds.GetColIndex("IsValid");
            int colErrorMsg = ds.GetColIndex("ErrorMsg");

            foreach (AlfaDataSetRow row in lsRows)
            {
                // Without a Reference column every row fails and keeps whatever Reference it
                // already had, because continue skips the assignment below.
                if (colRefIndex == -1)
                {
                    string errMsg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.AlfaRefMissing, dctCntx.pCultureInfo.LCID);
                    SetValidationError(ds, row, ValidationType.AlfaReference, errMsg, dctCntx.ValidationOnly);
                    continue;
                }
                AlfaReference refAlfaRef = AlfaReference.Empty;
                string sAlfaRef = row.GetString(colRefIndex);
                if (string.IsNullOrWhiteSpace(sAlfaRef))
                {
                    string errMsg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.AlfaRefMissing, dctCntx.pCultureInfo.LCID);
                    SetValidationError(ds, row, ValidationType.AlfaReference, errMsg, dctCntx.ValidationOnly);
                }
                else
                {
                    // Text that contains a comma is not parsed and raises no error here; such a
                    // row ends with an empty Reference.
                    if (!sAlfaRef.Contains(","))
                    {
                        refAlfaRef = new AlfaReference(sAlfaRef);
                        if (AlfaReference.IsNullOrEmpty(refAlfaRef))
                        {
                            string errMsg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.AlfaRefMissing, dctCntx.pCultureInfo.LCID);
                            SetValidationError(ds, row, ValidationType.AlfaReference, errMsg, dctCntx.ValidationOnly);
                        }
                    }
                }
                // Rows reaching this line get their Reference replaced, with Empty when the text
                // was blank, comma-separated or parsed to nothing.
                row.Reference = refAlfaRef;
            }

            if (dctCntx.rtDCT.Class.Equals("InformationFlow"))
            {
                RuntimeDataCaptureTemplateDetails rtDCTD1 = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                             where s.Name.Equals("FromOwner")
                                                             select s).FirstOrDefault();

                RuntimeDataCaptureTemplateDetails rtDCTD2 = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                             where s.Name.Equals("ToOwner")
                                                             select s).FirstOrDefault();

                RuntimeDataCaptureTemplateDetails rtDCTD3 = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                             where s.Name.Equals("From")
                                                             select s).FirstOrDefault();
                RuntimeDataCaptureTemplateDetails rtDCTD4 = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                             where s.Name.Equals("To")
                                                             select s).FirstOrDefault();

                // A detail missing from the template, or whose caption has no column, gives -1.
                // The endpoint pair it belongs to is then skipped for every row.
                int colFromOwner = rtDCTD1 == null ? -1 : ds.GetColIndex(rtDCTD1.Caption);
                int colToOwner = rtDCTD2 == null ? -1 : ds.GetColIndex(rtDCTD2.Caption);
                int colFrom = rtDCTD3 == null ? -1 : ds.GetColIndex(rtDCTD3.Caption);
                int colTo = rtDCTD4 == null ? -1 : ds.GetColIndex(rtDCTD4.Caption);
                AlfaDataSet dsFromOwner = null, dsToOwnwer = null, dsFrom = null, dsTo = null;
                if (colFromOwner > -1)
                {
                    // Each lookup sheet is the Excel sheet named by the detail's RefStr. Its rows
                    // map ImageProperty text to a reference string read from column 0.
                    dsFromOwner = DCTUtility.GetDateSet(dctCntx.ExcelInfo.ExcelSheets, rtDCTD1.RefStr);
                }
                if (colToOwner > -1)
                {
                    dsToOwnwer = DCTUtility.GetDateSet(dctCntx.ExcelInfo.ExcelSheets, rtDCTD2.RefStr);
                }
                if (colFrom > -1)
                {
                    dsFrom = DCTUtility.GetDateSet(dctCntx.ExcelInfo.ExcelSheets, rtDCTD3.RefStr);
                }
                if (colTo > -1)
                {
                    dsTo = DCTUtility.GetDateSet(dctCntx.ExcelInfo.ExcelSheets, rtDCTD4.RefStr);
                }
                foreach (AlfaDataSetRow row in lsRows)
                {
                    AlfaReference fromOwnerRef = AlfaReference.Empty;
                    AlfaReference toRef = AlfaReference.Empty;
                    AlfaReference toOwnerRef = AlfaReference.Empty;
                    AlfaReference fromRef = AlfaReference.Empty;
                    // The From pair is checked only when both the From and FromOwner columns exist
                    // and the From cell is filled; an empty From with a filled owner is not
                    // checked.
                    if (colFrom > -1 && colFromOwner > -1)
                    {
                        string sFrom = row.GetString(colFrom);
                        if (!string.IsNullOrWhiteSpace(sFrom))
                        {
                            string sFromOwner = row.GetString(colFromOwner);
                            AlfaDataSetRow foundRow1 = dsFromOwner.FindRowByValue("ImageProperty", sFromOwner);
                            // An owner missing from its lookup sheet writes IsValid and ErrorMsg
                            // directly, bypassing SetValidationError, so even in validation-only
                            // mode the row is marked invalid. The continue also skips the To check
                            // for this row.
                            if (foundRow1 == null)
                            {
                                row.Values[colValid].Set(false);
                                row.Values[colErrorMsg].Set(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD1.Caption));
                                continue;
                            }

                            // Column 0 of the lookup row is taken as the owner's reference text.
                            // It is compared as a string below, so it must match the reference's
                            // ToString form exactly.
                            string refFromOwner = foundRow1.GetString(0, true);
                            AlfaReference aFromOwner = new AlfaReference(refFromOwner);
                            AlfaDataSetRow foundRow2 = dsFrom.FindRowByValue("ImageProperty", sFrom);
                            if (foundRow2 == null)
                            {
                                row.Values[colValid].Set(false);
                                row.Values[colErrorMsg].Set(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD3.Caption));
                                continue;
                            }
                            string refFrom = foundRow2.GetString(0, true);
                            fromRef = new AlfaReference(refFrom);
                            string ownerRefFrom = dctCntx.Cntx.GetRefValue(fromRef, "Owner")?.ToString();
                            // The owner is accepted when it is the From object itself or the From
                            // object's Owner in the model. Example: From resolves to object F
                            // whose Owner is O. A FromOwner of O or of F passes, and any other
                            // owner reports InformationFlowFromOwner.
                            if (!refFromOwner.Equals(refFrom) && !refFromOwner.Equals(ownerRefFrom))
                            {
                                string sErrMsg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InformationFlowFromOwner, dctCntx.pCultureInfo.LCID);
                                SetValidationError(ds, row, ValidationType.AlfaReference, sErrMsg, dctCntx.ValidationOnly);

                            }

                        }
                    }

                    // The To pair follows the same rules against the ToOwner column and reports
                    // InformationFlowToOwner.
                    if (colTo > -1 && colToOwner > -1)
                    {
                        string sTo = row.GetString(colTo);
                        if (!string.IsNullOrWhiteSpace(sTo))
                        {
                            string sToOwner = row.GetString(colToOwner);
                            AlfaDataSetRow foundRow1 = dsToOwnwer.FindRowByValue("ImageProperty", sToOwner);
                            if (foundRow1 == null)
                            {
                                row.Values[colValid].Set(false);
                                row.Values[colErrorMsg].Set(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD2.Caption));
                                continue;
                            }

                            string refToOwner = foundRow1.GetString(0, true);
                            AlfaReference aToOwner = new AlfaReference(refToOwner);
                            AlfaDataSetRow foundRow2 = dsTo.FindRowByValue("ImageProperty", sTo);
                            if (foundRow2 == null)
                            {
                                row.Values[colValid].Set(false);
                                row.Values[colErrorMsg].Set(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD4.Caption));
                                continue;
                            }
                            string refTo = foundRow2.GetString(0, true);
                            toRef = new AlfaReference(refTo);
                            string ownerRefTo = dctCntx.Cntx.GetRefValue(toRef, "Owner")?.ToString();
                            if (!refToOwner.Equals(refTo) && !refToOwner.Equals(ownerRefTo))
                            {
                                string sErrMsg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InformationFlowToOwner, dctCntx.pCultureInfo.LCID);
                                SetValidationError(ds, row, ValidationType.AlfaReference, sErrMsg, dctCntx.ValidationOnly);

                            }

                        }
                    }




                }
            }
        }

        /// <summary>
        /// Runs only for InformationFlow templates. For each row, the FromOwner and ToOwner cells
        /// must name either the From or To object itself or that object's Owner in the model. Every
        /// cell is looked up by ImageProperty in the sheet named by its detail's RefStr. Mismatches
        /// are reported under the InformationFlow category, while owners or endpoints missing from
        /// their sheets mark the row invalid directly.
        /// </summary>
        public static void ValidateInformationFlow(DCTCntx dctCntx, AlfaDataSet ds, AlfaDataSetRowArray lsRows)
        {
            if (!dctCntx.rtDCT.Class.Equals("InformationFlow"))
            {
                return;
            }
            int colRefIndex = ds.GetColIndex("Reference");
            int colValid = ds.GetColIndex("IsValid");
            int colErrorMsg = ds.GetColIndex("ErrorMsg");

            RuntimeDataCaptureTemplateDetails rtDCTD1 = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                         where s.Name.Equals("FromOwner")
                                                         select s).FirstOrDefault();

            RuntimeDataCaptureTemplateDetails rtDCTD2 = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                         where s.Name.Equals("ToOwner")
                                                         select s).FirstOrDefault();

            RuntimeDataCaptureTemplateDetails rtDCTD3 = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                         where s.Name.Equals("From")
                                                         select s).FirstOrDefault();
            RuntimeDataCaptureTemplateDetails rtDCTD4 = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                         where s.Name.Equals("To")
                                                         select s).FirstOrDefault();

            int colFromOwner = rtDCTD1 == null ? -1 : ds.GetColIndex(rtDCTD1.Caption);
            int colToOwner = rtDCTD2 == null ? -1 : ds.GetColIndex(rtDCTD2.Caption);
            int colFrom = rtDCTD3 == null ? -1 : ds.GetColIndex(rtDCTD3.Caption);
            int colTo = rtDCTD4 == null ? -1 : ds.GetColIndex(rtDCTD4.Caption);
            AlfaDataSet dsFromOwner = null, dsToOwnwer = null, dsFrom = null, dsTo = null;
            if (colFromOwner > -1)
            {
                dsFromOwner = DCTUtility.GetDateSet(dctCntx.ExcelInfo.ExcelSheets, rtDCTD1.RefStr);
            }
            if (colToOwner > -1)
            {
                dsToOwnwer = DCTUtility.GetDateSet(dctCntx.ExcelInfo.ExcelSheets, rtDCTD2.RefStr);
            }
            if (colFrom > -1)
            {
                dsFrom = DCTUtility.GetDateSet(dctCntx.ExcelInfo.ExcelSheets, rtDCTD3.RefStr);
            }
            if (colTo > -1)
            {
                dsTo = DCTUtility.GetDateSet(dctCntx.ExcelInfo.ExcelSheets, rtDCTD4.RefStr);
            }
            // Each row is checked From pair first, then To pair. A failed lookup in the From pair
            // ends work on the row before the To pair is reached.
            foreach (AlfaDataSetRow row in lsRows)
            {

                AlfaReference fromOwnerRef = AlfaReference.Empty;
                AlfaReference toRef = AlfaReference.Empty;
                AlfaReference toOwnerRef = AlfaReference.Empty;
                AlfaReference fromRef = AlfaReference.Empty;
                if (colFrom > -1 && colFromOwner > -1)
                {
                    string sFrom = row.GetString(colFrom);
                    if (!string.IsNullOrWhiteSpace(sFrom))
                    {
                        string sFromOwner = row.GetString(colFromOwner);
                        AlfaDataSetRow foundRow1 = dsFromOwner.FindRowByValue("ImageProperty", sFromOwner);
                        if (foundRow1 == null)
                        {
                            row.Values[colValid].Set(false);
                            row.Values[colErrorMsg].Set(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD1.Caption));
                            continue;
                        }

                        string refFromOwner = foundRow1.GetString(0, true);
                        AlfaReference aFromOwner = new AlfaReference(refFromOwner);
                        AlfaDataSetRow foundRow2 = dsFrom.FindRowByValue("ImageProperty", sFrom);
                        if (foundRow2 == null)
                        {
                            row.Values[colValid].Set(false);
                            row.Values[colErrorMsg].Set(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD3.Caption));
                            continue;
                        }
                        string refFrom = foundRow2.GetString(0, true);
                        fromRef = new AlfaReference(refFrom);
                        string ownerRefFrom = dctCntx.Cntx.GetRefValue(fromRef, "Owner")?.ToString();
                        // Same owner rule as in ValidateReference, but reported under
                        // InformationFlow, so in validation-only mode the message lands in
                        // ValInformationFlow.
                        if (!refFromOwner.Equals(refFrom) && !refFromOwner.Equals(ownerRefFrom))
                        {
                            string sErrMsg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InformationFlowFromOwner, dctCntx.pCultureInfo.LCID);
                            SetValidationError(ds, row, ValidationType.InformationFlow, sErrMsg, dctCntx.ValidationOnly);

                        }

                    }
                }

                if (colTo > -1 && colToOwner > -1)
                {
                    string sTo = row.GetString(colTo);
                    if (!string.IsNullOrWhiteSpace(sTo))
                    {
                        string sToOwner = row.GetString(colToOwner);
                        AlfaDataSetRow foundRow1 = dsToOwnwer.FindRowByValue("ImageProperty", sToOwner);
                        if (foundRow1 == null)
                        {
                            row.Values[colValid].Set(false);
                            row.Values[colErrorMsg].Set(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD2.Caption));
                            continue;
                        }

                        string refToOwner = foundRow1.GetString(0, true);
                        AlfaReference aToOwner = new AlfaReference(refToOwner);
                        AlfaDataSetRow foundRow2 = dsTo.FindRowByValue("ImageProperty", sTo);
                        if (foundRow2 == null)
                        {
                            row.Values[colValid].Set(false);
                            row.Values[colErrorMsg].Set(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD4.Caption));
                            continue;
                        }
                        string refTo = foundRow2.GetString(0, true);
                        toRef = new AlfaReference(refTo);
                        string ownerRefTo = dctCntx.Cntx.GetRefValue(toRef, "Owner")?.ToString();
                        // The To object and its model Owner are the only owners accepted for the
                        // ToOwner cell.
                        if (!refToOwner.Equals(refTo) && !refToOwner.Equals(ownerRefTo))
                        {
                            string sErrMsg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InformationFlowToOwner, dctCntx.pCultureInfo.LCID);
                            SetValidationError(ds, row, ValidationType.InformationFlow, sErrMsg, dctCntx.ValidationOnly);

                        }

                    }
                }


            }

        }

        /// <summary>
        /// Validates the size of the data.
        /// </summary>
        /// <param name="dctCntx">The DCT CNTX.</param>
        /// <param name="ds">The ds.</param>
        /// <param name="lsRows">The ls rows.</param>
        public static void ValidateDataSize(DCTCntx dctCntx, AlfaDataSet ds, AlfaDataSetRowArray lsRows)
        {
            // Checks every String-typed detail against the Size of its class property. With Size
            // 40, a 41-character cell fails and a 40-character cell passes. Blank cells are not
            // checked, and details whose column is missing are skipped.
            var lsStringTypeProps = from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                    where s.PropertyType.Equals(SupportedPropertyType.String)
                                    select s;
            List<AlfaProperty> lsAlfaProperties = dctCntx.oPropArray;

            int colValid = ds.GetColIndex("IsValid");
            int colErrorMsg = ds.GetColIndex("ErrorMsg");

            foreach (RuntimeDataCaptureTemplateDetails property in lsStringTypeProps)
            {
                int colIndex = ds.GetColIndex(property.Caption);
                if (colIndex == -1)
                {
                    continue;
                }
                // The class property is matched on the detail's Name among the context's
                // oPropArray.
                AlfaProperty aProp = (from s in lsAlfaProperties where s.Name.Equals(property.Name) select s).FirstOrDefault();
                // A detail with no matching class property is written to the log and skipped, so
                // its column is never size-checked and the rows get no error for it.
                if (aProp == null)
                {
                    string sErrMsg = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidProperty), property.Name);
                    Briritor.Extensions.Helpers.FileHelper.WriteToLogHelper(Briritor.Extensions.Helpers.CommonUtils.GetCurrentMethodName() + Briritor.Extensions.Helpers.APIExManager.GetExceptionMessage(sErrMsg, AlfaExtensions.CORE), LogSubjects.General, LogHelperType.Error);
                    continue;
                }
                foreach (AlfaDataSetRow row in lsRows)
                {
                    string cellValue = row.GetString(colIndex);
                    // Length counts the UTF-16 characters of the cell text, inner and trailing
                    // whitespace included.
                    if (!string.IsNullOrWhiteSpace(cellValue) && cellValue.Length > aProp.Size)
                    {
                        string msg = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.DataSize, dctCntx.pCultureInfo.LCID), property.Caption);
                        SetValidationError(ds, row, ValidationType.DataSize, msg, dctCntx.ValidationOnly);
                    }
                }

            }
        }

        /// <summary>
        /// Validates the type of the property.
        /// </summary>
        /// <param name="dctCntx">The DCT CNTX.</param>
        /// <param name="ds">The ds.</param>
        /// <param name="lsRows">The ls rows.</param>
        public static void ValidatePropertyType(DCTCntx dctCntx, AlfaDataSet ds, AlfaDataSetRowArray lsRows)
        {
            // Only Real-typed details are checked; other numeric kinds are not parsed here.
            var lsDecimalTypeProps = from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                     where s.PropertyType.Equals(SupportedPropertyType.Real)
                                     select s;
            // With no Real details there is nothing to do, and returning early also skips the
            // oPropArray and column lookups.
            if (lsDecimalTypeProps.Count() == 0)
            {
                return;
            }

            List<AlfaProperty> lsAlfaProperties = dctCntx.oPropArray;
            int colValid = ds.GetColIndex("IsValid");
            int colErrorMsg = ds.GetColIndex("ErrorMsg");
            foreach (RuntimeDataCaptureTemplateDetails property in lsDecimalTypeProps)
            {
                int colIndex = ds.GetColIndex(property.Caption);
                if (colIndex == -1)
                {
                    continue;
                }
                foreach (AlfaDataSetRow row in lsRows)
                {
                    string cellValue = row.GetString(colIndex);
                    double value;
                    // TryParse uses the current thread culture, as the Excel reader does when it
                    // turns a cell into text and as the import does when it parses the value.
                    if (!string.IsNullOrWhiteSpace(cellValue) && !double.TryParse(cellValue, out value))
                    {
                        // Example: under a culture with "." as decimal separator, "12.5" passes
                        // and "12,5x" is reported; blank cells are never reported.
                        string msg = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidValue, dctCntx.pCultureInfo.LCID), property.Caption);

                        SetValidationError(ds, row, ValidationType.PropertyType, msg, dctCntx.ValidationOnly);
                    }
                }

            }
        }

        /// <summary>
        /// Validates the enum.
        /// </summary>
        /// <param name="dctCntx">The DCT CNTX.</param>
        /// <param name="ds">The ds.</param>
        /// <param name="lsRows">The ls rows.</param>
        public static void ValidateEnum(DCTCntx dctCntx, AlfaDataSet ds, AlfaDataSetRowArray lsRows)
        {
            // Checks cells against a closed list of allowed values. A class property takes part
            // when it has EnumInfo or is named Status, ObjectState or Relevance, and only if a
            // template detail maps to it and its column exists. The allowed list comes from the
            // enum, the release status set, the object state names or the relevance list. A value
            // not in column 0 of that list is reported under the Enum category, and blank cells
            // are skipped.
            int colValid = ds.GetColIndex("IsValid");
            int colErrorMsg = ds.GetColIndex("ErrorMsg");

            List<AlfaProperty> lsAlfaProperties = dctCntx.oPropArray;

            // The filtered list replaces lsAlfaProperties, so the lookup of ap below searches only
            // these properties.
            lsAlfaProperties = (from p in lsAlfaProperties where !string.IsNullOrWhiteSpace(p.EnumInfo) || p.Name.Equals("Status") || p.Name.Equals("ObjectState")|| p.Name.Equals("Relevance") select p).ToList();
            AlfaClass aClass = dctCntx.Cntx.FindClassByName(dctCntx.rtDCT.Class);
            foreach (AlfaProperty aProperty in lsAlfaProperties)
            {
                
                // The detail is matched on its Property name, while ap below is matched on the
                // detail's Name.
                RuntimeDataCaptureTemplateDetails rDCTD = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                           where s.Property.Equals(aProperty.Name)
                                                           select s).FirstOrDefault();
                if (rDCTD == null)
                {
                    continue;
                }
                int colIndex = ds.GetColIndex(rDCTD.Caption);
                AlfaProperty ap = (from s in lsAlfaProperties where s.Name.Equals(rDCTD.Name) select s).FirstOrDefault();

                if (colIndex == -1)
                {
                    continue;
                }
                // The enum is looked up from ap's EnumInfo; ap comes from the filtered list above.
                AlfaEnum eEnum = dctCntx.Cntx.ModelSource.EnumManager.FindEnum(ap.EnumInfo);
                AlfaStrArray asStatuses = new AlfaStrArray();
                bool isStatusAvailable = false;

                // Release statuses are per class, with the template's class stereotype appended
                // after a colon when set: class Order with stereotype Retail asks for
                // "Order:Retail".
                if (ap.Name.Equals("Status"))
                {
                    string className = aClass.Name;
                    if (!string.IsNullOrWhiteSpace(dctCntx.rtDCT.ClassStereotype))
                    {
                        className += ":" + dctCntx.rtDCT.ClassStereotype;
                    }
                    // The release status manager is initialised against the model source on first
                    // use, before any status set is read.
                    if (!dctCntx.Cntx.ReleaseStatusManager.IsInitialized)
                    {
                        dctCntx.Cntx.ReleaseStatusManager.Init(dctCntx.Cntx.ModelSource);
                    }
                    // Only the status names of this class are valid values.
                    asStatuses = dctCntx.Cntx.ReleaseStatusManager.GetObjectStatusSet(className);
                    isStatusAvailable = true;
                }
                if (ap.Name.Equals("ObjectState"))
                {
                    asStatuses = ObjectStateManager.GetStateNames(dctCntx.Cntx);
                    isStatusAvailable = true;
                }
                // These checks run in sequence, so a later match replaces an earlier list. A
                // property that is both Status and business-supported ends up with the relevance
                // list.
                if (DCTUtility.IsBusinessSupportedClassProperty(aClass.Name, ap.Name))
                {
                    asStatuses = DCTUtility.GetRelevance(dctCntx.Cntx);
                    isStatusAvailable = true;
                }
                // A property with neither an enum nor a status list is not checked at all.
                if (eEnum != null || isStatusAvailable)
                {
                    AlfaDataSet dsAlfaEnum = null;

                    // Enums marked for translation are built in the template's culture, so
                    // translated names are what the sheet must contain; other enums use the plain
                    // enum data set.
                    if (eEnum != null && eEnum.ExtractForTranslation)
                    {
                        dsAlfaEnum = Utility.CreateEnumDataSet(dctCntx.Cntx, ap.EnumInfo, dctCntx.pCultureInfo.LCID, true, false);
                    }
                    else if (eEnum != null)
                    {
                        dsAlfaEnum = dctCntx.Cntx.CreateEnumDataSet(ap.EnumInfo, true, false);
                    }

                    // A status list replaces any enum data set built above.
                    if (isStatusAvailable)
                    {
                        dsAlfaEnum = dctCntx.Cntx.CreateStringDataSet(asStatuses);
                    }
                    foreach (AlfaDataSetRow row in lsRows)
                    {
                        string colEnumValue = row.GetString(colIndex);
                        if(string.IsNullOrWhiteSpace(colEnumValue))
                        {
                            continue;
                        }
                        
                        // Membership is tested on column 0 of the allowed-values data set against
                        // the cell text.
                        if (!dsAlfaEnum.GetColumnStrArray(0).Contains(colEnumValue))
                        {
                            string msg = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidEnum, dctCntx.pCultureInfo.LCID), colEnumValue);
                            SetValidationError(ds, row, ValidationType.Enum, msg, dctCntx.ValidationOnly);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validates the indicator.
        /// </summary>
        /// <param name="dctCntx">The DCT CNTX.</param>
        /// <param name="ds">The ds.</param>
        /// <param name="lsRows">The ls rows.</param>
        public static void ValidateIndicator(DCTCntx dctCntx, AlfaDataSet ds, AlfaDataSetRowArray lsRows)
        {
            // Indicator details are matched to the context's indicator types by a unique key equal
            // to the detail Name. Each filled cell must appear in the indicator's RangeArray. An
            // unmatched indicator, a missing column or a null RangeArray lets every value through.
            int colValid = ds.GetColIndex("IsValid");
            int colErrorMsg = ds.GetColIndex("ErrorMsg");
            List<DCTIndicatorType> lsIndicators = dctCntx.IndicatorTypes;

            var lsIndicatorTypeProps = from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                       where s.PropertyType.Equals(SupportedPropertyType.Indicator)
                                       select s;

            foreach (RuntimeDataCaptureTemplateDetails indProperty in lsIndicatorTypeProps)
            {
                DCTIndicatorType dctIndicator = (from s in lsIndicators where s.GetUniqueKey().Equals(indProperty.Name) select s).FirstOrDefault();
                foreach (AlfaDataSetRow row in lsRows)
                {
                    // The column index is looked up inside the row loop, so it is resolved once
                    // per row rather than once per detail.
                    int colIndex = ds.GetColIndex(indProperty.Caption);
                    if (colIndex != -1 && dctIndicator != null)
                    {
                        string indValue = row.GetString(colIndex);

                        // Example: with RangeArray {"Low","High"}, "High" passes, "Medium" is
                        // reported with the indicator name and the value, and a blank cell is not
                        // checked.
                        if (!string.IsNullOrWhiteSpace(indValue) && dctIndicator.RangeArray != null && !dctIndicator.RangeArray.Contains(indValue))
                        {
                            string msg = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidIndicator, dctCntx.pCultureInfo.LCID), dctIndicator.Name, indValue);
                            SetValidationError(ds, row, ValidationType.Indicator, msg, dctCntx.ValidationOnly);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validates the stereotype.
        /// </summary>
        /// <param name="dctCntx">The DCT CNTX.</param>
        /// <param name="ds">The ds.</param>
        /// <param name="lsRows">The ls rows.</param>
        public static void ValidateStereotype(DCTCntx dctCntx, AlfaDataSet ds, AlfaDataSetRowArray lsRows)
        {
            // Without a Stereotype column nothing is checked.
            int stereotypeIndex = ds.GetColIndex("Stereotype");
            if (stereotypeIndex < 0)
            {
                return;
            }
            // There are two modes. A template bound to one class stereotype requires every row to
            // carry exactly that stereotype. Otherwise the row's value must be one of the class's
            // stereotype names, and a class without stereotypes accepts anything.
            bool selectedClassStereotype = !string.IsNullOrWhiteSpace(dctCntx.rtDCT.ClassStereotype);

            foreach (AlfaDataSetRow row in lsRows)
            {
                if (selectedClassStereotype)
                {
                    string sStereotype = row.GetString(stereotypeIndex);
                    // string.Equals is case-sensitive and a blank cell also fails, so a
                    // fixed-stereotype template rejects rows that leave the column empty.
                    if (!dctCntx.rtDCT.ClassStereotype.Equals(sStereotype))
                    {
                        string sErrMsg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidStereotype, dctCntx.pCultureInfo.LCID);
                        SetValidationError(ds, row, ValidationType.Stereotype, sErrMsg, dctCntx.ValidationOnly);
                    }
                }
                else
                {
                    // The class is looked up again for every row, always by the same name.
                    AlfaClass aClass = dctCntx.Cntx.FindClassByName(dctCntx.rtDCT.Class);
                    if (aClass.Stereotypes.Count > 0)
                    {
                        string sStereotype = row.GetString(stereotypeIndex);
                        if (!aClass.Stereotypes.GetNames().Contains(sStereotype))
                        {
                            string sErrMsg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidStereotype, dctCntx.pCultureInfo.LCID);
                            SetValidationError(ds, row, ValidationType.Stereotype, sErrMsg, dctCntx.ValidationOnly);
                        }
                    }
                }


            }
        }

        /// <summary>
        /// Validates the stereotype hierarchical.
        /// </summary>
        /// <param name="dctCntx">The DCT CNTX.</param>
        /// <param name="lsRows">The ls rows.</param>
        public static void ValidateStereotypeHierarchical(DCTCntx dctCntx, AlfaDataSetRowArray lsRows)
        {
            // Checks that each row's stereotype may sit under its parent's stereotype, as the
            // solution manager for the template's class defines it. For each parent-property entry
            // it finds the lookup sheets, then runs one check per row chosen by manager type.
            // Value arcs go through CheckValueNodeStereotypeHierarchical, feature and project
            // managers through their own checks, and the rest through CheckStereotypeHierarchical.
            // Failures go to the Stereotype category.
            AlfaDataSet dsCurrent = null;
            AlfaDataSet dsHead = null;
            AlfaDataSet dsTail = null;
            AlfaDataSet dsAvailableImageProperty = null;//imageproperty dataset if available.this added to export available records
            RuntimeDataCaptureTemplateDetails headProperty = null;
            RuntimeDataCaptureTemplateDetails tailProperty = null; //If Value manager has children stereotypes
            int colHeadIndex = -1;
            int colTailIndex = -1;//If Value manager has children stereotypes
            int colParentIndex = -1;
            // Column lookups and error marking use the export data set of the Excel info; lsRows
            // only says which rows to check.
            AlfaDataSet ds = dctCntx.ExcelInfo.dsExport;
            SolutionManagerInfo smInfo = SolutionManagerInfo.GetSolutionManagerInfo(dctCntx.Cntx, dctCntx.rtDCT.Class);
            if (smInfo == null)
            {
                //No Solution Manager for this class.
                return;
            }

            // Each entry pairs a template detail holding a parent value with an image-property
            // data set; value arc entries also carry head and tail details in their parent and
            // child fields.
            List<ParentPropertyInfo> ppInfo = Utility.GetParentPropertyInfo(dctCntx, smInfo);

            foreach (ParentPropertyInfo pinfo in ppInfo)
            {
                RuntimeDataCaptureTemplateDetails current = pinfo.property;
                dsAvailableImageProperty = pinfo.dsImage;
                // For value arcs the head and tail column indexes are resolved here, once per
                // entry.
                if (smInfo.ClassName.Equals("ValueArc"))
                {
                    headProperty = pinfo.parent;
                    tailProperty = pinfo.child;
                    colHeadIndex = ds.GetColIndex(headProperty.Caption);
                    colTailIndex = ds.GetColIndex(tailProperty.Caption);
                }
                // An entry with no detail at all ends the whole method, so later entries in ppInfo
                // are not checked.
                if (current == null && headProperty == null && tailProperty == null)
                {
                    return;
                }
                colParentIndex = ds.GetColIndex((current == null ? null : current.Caption));
                int colStereotypeIndex = ds.GetColIndex("Stereotype");
                bool selectedClassStereotype = !string.IsNullOrWhiteSpace(dctCntx.rtDCT.ClassStereotype);
                // The sheet loop stops at the first sheet matching the current detail's RefStr.
                // dsCurrent, dsHead and dsTail are declared outside the entry loop, so a sheet
                // found for an earlier entry stays in use when a later entry finds none.
                foreach (AlfaDataSet dsTemp in dctCntx.ExcelInfo.ExcelSheets)
                {
                    if (current != null && dsTemp.Name.Equals(current.RefStr))
                    {
                        dsCurrent = dsTemp;
                        break;
                    }
                    else if (headProperty != null && tailProperty != null)
                    {
                        if (dsTemp.Name.Equals(headProperty.RefStr))
                        {
                            dsHead = dsTemp;
                        }
                        if (dsTemp.Name.Equals(tailProperty.RefStr))
                        {
                            dsTail = dsTemp;
                        }
                    }
                }

                foreach (AlfaDataSetRow row in lsRows)
                {
                    bool isFound = true;
                    string selectedStereotype = string.Empty;
                    string parentStereotype = string.Empty;
                    switch (smInfo.SolutionManagerType)
                    {
                        case SolutionManagerType.ValueManager:
                            isFound = DataValidation.CheckValueNodeStereotypeHierarchical(dctCntx.Cntx, smInfo.ValueManager, ds, dsHead, dsTail, colHeadIndex, colTailIndex, row);
                            break;
                        case SolutionManagerType.ProjectManager:
                            // GetStereotypeInfo gives the row's stereotype and its parent's. A row
                            // without a stereotype keeps isFound true and is not reported.
                            GetStereotypeInfo(dctCntx, ds, dsCurrent, dsAvailableImageProperty, row, selectedClassStereotype, colStereotypeIndex, colParentIndex, out parentStereotype, out selectedStereotype);
                            if (!string.IsNullOrWhiteSpace(selectedStereotype))
                                isFound = DataValidation.CheckProjectStereotypeHierarchical(smInfo.ProjectManager, selectedStereotype, parentStereotype);
                            break;
                        case SolutionManagerType.DomainManager:
                            GetStereotypeInfo(dctCntx, ds, dsCurrent, dsAvailableImageProperty, row, selectedClassStereotype, colStereotypeIndex, colParentIndex, out parentStereotype, out selectedStereotype);
                            if (!string.IsNullOrWhiteSpace(selectedStereotype))
                                isFound = DataValidation.CheckStereotypeHierarchical(smInfo.SolutionStereotypeManager, selectedStereotype, parentStereotype, true);
                            break;
                        case SolutionManagerType.OrganizationManager:
                            GetStereotypeInfo(dctCntx, ds, dsCurrent, dsAvailableImageProperty, row, selectedClassStereotype, colStereotypeIndex, colParentIndex, out parentStereotype, out selectedStereotype);
                            if (!string.IsNullOrWhiteSpace(selectedStereotype))
                                isFound = DataValidation.CheckStereotypeHierarchical(smInfo.SolutionStereotypeManager, selectedStereotype, parentStereotype, true);
                            break;
                        case SolutionManagerType.ICTObjectManager:
                            GetStereotypeInfo(dctCntx, ds, dsCurrent, dsAvailableImageProperty, row, selectedClassStereotype, colStereotypeIndex, colParentIndex, out parentStereotype, out selectedStereotype);
                            if (!string.IsNullOrWhiteSpace(selectedStereotype))
                                isFound = DataValidation.CheckStereotypeHierarchical(smInfo.SolutionStereotypeManager, selectedStereotype, parentStereotype, true);
                            break;
                        case SolutionManagerType.Demand:
                        case SolutionManagerType.ITPolicy:
                            GetStereotypeInfo(dctCntx, ds, dsCurrent, dsAvailableImageProperty, row, selectedClassStereotype, colStereotypeIndex, colParentIndex, out parentStereotype, out selectedStereotype);
                            if (!string.IsNullOrWhiteSpace(selectedStereotype))
                            {
                                // For Demand and ITPolicy the root rule applies only when every
                                // parent column present in the sheet is blank. With two parent
                                // columns both empty, checkRoot is true; with either filled it is
                                // false; and with no parent column present it stays false.
                                bool checkRoot = false;
                                foreach (ParentPropertyInfo pinfo1 in ppInfo)
                                {
                                    int index= ds.GetColIndex(pinfo1.property.Caption);
                                    if (index >= 0)
                                    {
                                        string value = row.GetString(index, true);

                                        if (string.IsNullOrWhiteSpace(value))
                                        {
                                            checkRoot = true;
                                        }
                                        else
                                        {
                                            checkRoot = false;
                                            break;
                                        }
                                    }
                                }
                                isFound = DataValidation.CheckStereotypeHierarchical(smInfo.SolutionStereotypeManager,
                                     selectedStereotype,
                                     parentStereotype,
                                     checkRoot);
                            }

                            break;
                        case SolutionManagerType.ServiceProductManager:
                            GetStereotypeInfo(dctCntx, ds, dsCurrent, dsAvailableImageProperty, row, selectedClassStereotype, colStereotypeIndex, colParentIndex, out parentStereotype, out selectedStereotype);
                            if (!string.IsNullOrWhiteSpace(selectedStereotype))
                                isFound = DataValidation.CheckStereotypeHierarchical(smInfo.SolutionStereotypeManager, selectedStereotype, parentStereotype, true);
                            break;
                        case SolutionManagerType.FeatureManager:
                            GetStereotypeInfo(dctCntx, ds, dsCurrent, dsAvailableImageProperty, row, selectedClassStereotype, colStereotypeIndex, colParentIndex, out parentStereotype, out selectedStereotype);
                            if (!string.IsNullOrWhiteSpace(selectedStereotype))
                                isFound = DataValidation.CheckFeatureStereotypeHierarchical(smInfo.FeatureManager, selectedStereotype, parentStereotype);
                            break;
                    }
                    // Within one entry each row is reported at most once, but with several ppInfo
                    // entries a row can be reported once per entry.
                    if (!isFound)
                    {
                        string sErrMsg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidStereotypeHierarchical, dctCntx.pCultureInfo.LCID);
                        SetValidationError(ds, row, ValidationType.Stereotype, sErrMsg, dctCntx.ValidationOnly);

                    }


                }
            }
        }

        /// <summary>
        /// Works out a row's stereotype and its parent's stereotype. The stereotype is the
        /// template's class stereotype when one is set, otherwise the row's Stereotype cell; a
        /// blank result ends the lookup with both outputs empty. The parent cell is looked up by
        /// ImageProperty first in dsImageProperty, then in dsCurrentImageProperty. The caller
        /// passes its current sheet as dsImageProperty and the entry's image-property data set as
        /// dsCurrentImageProperty.
        /// </summary>
        private static void GetStereotypeInfo( DCTCntx dctCntx, AlfaDataSet dsExport, AlfaDataSet dsImageProperty, AlfaDataSet dsCurrentImageProperty, AlfaDataSetRow row, bool selectedClassStereotype, int colStereotypeIndex, int colIndex, out string parentStereotype, out string stereotype)
        {
            stereotype = "";
            parentStereotype = "";
            if (selectedClassStereotype)
            {
               stereotype = dctCntx.rtDCT.ClassStereotype;
            }
            else if (colStereotypeIndex > -1)
            {
                stereotype = row.GetString(colStereotypeIndex);
            }
            if (string.IsNullOrWhiteSpace(stereotype))
                return;

            string parentImageProperty = row.GetString(colIndex,true);
            AlfaDataSetRow parentRow = dsImageProperty?.FindRowByValue("ImageProperty", parentImageProperty);
            parentRow = parentRow ?? dsCurrentImageProperty?.FindRowByValue("ImageProperty", parentImageProperty);
            if (parentRow == null )
            {
                // With a fixed class stereotype an unresolved parent is given that same
                // stereotype, so the check becomes whether the stereotype may sit under itself.
                if(selectedClassStereotype)
                {
                    parentStereotype = dctCntx.rtDCT.ClassStereotype;
                    return;
                }
                //Row does not belong to the model data set. Either it is in the transaction or in the current data capture template.
                
                if(!string.IsNullOrWhiteSpace(parentImageProperty))
                {
                    // A parent found in neither lookup set can be another row of the same upload,
                    // and its Stereotype cell in the export set is used. Example: row B names
                    // parent "A", and row A is in the export with Stereotype "Group", so B's
                    // parent stereotype is "Group". A parent found nowhere leaves parentStereotype
                    // empty.
                    AlfaDataSetRow exportRow= dsExport.FindRowByValue("ImageProperty", parentImageProperty);
                    if (exportRow == null)
                        return;
                    parentStereotype = exportRow.GetString(colStereotypeIndex);
                }
            }
            else
            {
                // The parent's stereotype comes from the model object behind the found row's
                // Reference, not from sheet text.
                AlfaReference parentRef = parentRow.Reference;
                parentStereotype = dctCntx.Cntx.GetStrValue(parentRef, "Stereotype");
            }


        }

        /// <summary>
        /// Validates the cyclic relationship.
        /// </summary>
        /// <param name="dctCntx">The DCT CNTX.</param>
        /// <param name="lsRows">The ls rows.</param>
        public static void ValidateCyclicRelationship(DCTCntx dctCntx, AlfaDataSetRowArray lsRows)
        {
            // Finds BelongsTo chains that loop back within the upload. From each row it follows
            // BelongsTo to the row whose ImageProperty matches. It keeps collecting values until
            // one repeats, the chain leaves the upload, or more than 50 values pile up. Example: A
            // belongs to B, B to C and C to A. Starting at A the list grows A, B, C, then meets A
            // again, so the row is reported naming A as the repeated value.
            RuntimeDataCaptureTemplateDetails belongsTo = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                           where s.Name.Equals("BelongsTo")
                                                           select s).FirstOrDefault();
            if (belongsTo == null)
            {
                return;
            }
            AlfaDataSet dsExport = dctCntx.ExcelInfo.dsExport;
            int colBelongsTo = dsExport.GetColIndex(belongsTo.Caption);
            int colImagePropertyIndex = dsExport.GetColIndex("ImageProperty");
            // RowIDs already reported. The list is shared with RemoveRows so that no row is
            // reported twice and the recursion ends.
            List<int> lsValidatedRows = new List<int>();
            List<string> lsrefValues = new List<string>();
            foreach (AlfaDataSetRow row in lsRows)
            {
                if (lsValidatedRows.Contains(row.RowID))
                {
                    continue;
                }
                string belongsToValue = row.GetString(colBelongsTo, true);
                string imagePropertyValue = row.GetString(colImagePropertyIndex, true);

                AlfaDataSetRowArray referedRows = dsExport.FindRowsByValue("ImageProperty", belongsToValue);
                if (referedRows.Count == 0)
                {
                    // A parent not present in the upload ends the walk here: chains are not
                    // followed into existing model data, and the row is taken as acyclic.
                    continue;
                }
                // The row's own ImageProperty is in the list, so a chain that returns to the
                // starting row is caught as well as one that loops further up.
                lsrefValues.Add(imagePropertyValue);
                lsrefValues.Add(belongsToValue);
                int count = referedRows.Count;
                bool isCyclicRef = false;
                while (count > 0)
                {
                    string sRefValue = null;
                    // When several rows share the ImageProperty, only the last one's BelongsTo is
                    // followed.
                    foreach (AlfaDataSetRow rowRef in referedRows)
                    {
                        sRefValue = rowRef.GetString(colBelongsTo, true);
                    }
                    // In the example, the step from C yields A, already in the list, so the loop
                    // ends with isCyclicRef set. A is added again so that lsrefValues.Last() names
                    // it in the message.
                    if (lsrefValues.Contains(sRefValue))
                    {
                        lsrefValues.Add(sRefValue);
                        count = 0;
                        isCyclicRef = true;
                        break;
                    }
                    else
                    {
                        lsrefValues.Add(sRefValue);
                        referedRows = dsExport.FindRowsByValue("ImageProperty", sRefValue);
                        count = referedRows.Count;
                        // More than 50 collected values ends the walk without reporting, which
                        // bounds the work for long chains.
                        if (lsrefValues.Count > 50)
                        {
                            break;
                        }
                    }

                }
                if (isCyclicRef)
                {
                    // All rows sharing this row's BelongsTo value are marked through RemoveRows,
                    // together with everything below them. The row itself is already in
                    // lsValidatedRows, so RemoveRows skips it.
                    AlfaDataSetRowArray cyclicRows = dsExport.FindRowsByValue(belongsTo.Caption, belongsToValue);
                    lsValidatedRows.Add(row.RowID);
                    string msg = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), belongsTo.Caption);
                    msg += string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.CyclicRefValue, dctCntx.pCultureInfo.LCID), lsrefValues.Last());
                    SetValidationError(dsExport, row, ValidationType.AlfaReference, msg, dctCntx.ValidationOnly);
                    RemoveRows(dctCntx, lsValidatedRows, belongsTo, colImagePropertyIndex, dsExport, cyclicRows, msg);
                }
                // The list is cleared so each row starts a fresh walk.
                lsrefValues.Clear();
            }
        }

        /// <summary>
        /// Marks the referring rows as invalid, recursively.
        /// </summary>
        /// <param name="dctCntx">The DCT CNTX.</param>
        /// <param name="lsValidatedRows">The ls validated rows.</param>
        /// <param name="belongsTo">The belongs to.</param>
        /// <param name="colImagePropertyIndex">Index of the col image property.</param>
        /// <param name="dsExport">The ds export.</param>
        /// <param name="referedRows">The refered rows.</param>
        /// <param name="msg">The message.</param>
        private static void RemoveRows(DCTCntx dctCntx, List<int> lsValidatedRows, RuntimeDataCaptureTemplateDetails belongsTo, int colImagePropertyIndex, AlfaDataSet dsExport, AlfaDataSetRowArray referedRows, string msg)
        {
            // Marks each given row with the cyclic message, then, depth first, every row whose
            // BelongsTo equals that row's ImageProperty. A row already in lsValidatedRows is
            // skipped, which stops the recursion when the chain loops. Example: marking B then
            // marks C if C belongs to B, then whatever belongs to C.
            foreach (AlfaDataSetRow rowRef in referedRows)
            {
                if (lsValidatedRows.Contains(rowRef.RowID))
                {
                    continue;
                }
                lsValidatedRows.Add(rowRef.RowID);
                SetValidationError(dsExport, rowRef, ValidationType.AlfaReference, msg, dctCntx.ValidationOnly);                
                string rowRefImageProperty = rowRef.GetString(colImagePropertyIndex, true);
                AlfaDataSetRowArray referedRows1 = dsExport.FindRowsByValue(belongsTo.Caption, rowRefImageProperty);
                RemoveRows(dctCntx, lsValidatedRows, belongsTo, colImagePropertyIndex, dsExport, referedRows1, msg);
            }
        }

        /// <summary>
        /// Runs four checks in order: every date-like cell must parse; StartDate must not be after
        /// EndDate; with ValidateBSDate, the dates must fall within those of the supported Object;
        /// and with ValidateIFDate, within those of both information flow owners. Parsing uses the
        /// template culture and falls back to a DateTime kept in the cell's Tag. The last three
        /// checks skip rows whose IsValid is false.
        /// </summary>
        public static void ValidateDateTime(DCTCntx dctCntx, AlfaDataSet ds, AlfaDataSetRowArray lsRows)
        {
            int isValidIndex = ds.GetColIndex("IsValid");
            int errorMsgIndex = ds.GetColIndex("ErrorMsg");
            List<RuntimeDataCaptureTemplateDetails> lsDateTypeProps = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                                       where s.PropertyType.Equals(SupportedPropertyType.Date) ||
                                                                       s.PropertyType.Equals(SupportedPropertyType.DateTime) ||
                                                                       s.PropertyType.Equals(SupportedPropertyType.DateArray) ||
                                                                       s.PropertyType.Equals(SupportedPropertyType.DateTimeArray)
                                                                       select s).ToList();

            // TimeStatus details are added after the date types, so their cells must also parse as
            // dates. A TimeStatus detail named StartDate or EndDate also takes part in the range
            // checks.
            List<RuntimeDataCaptureTemplateDetails> lsDateTypeProps1 = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                                        where s.PropertyType.Equals(SupportedPropertyType.TimeStatus)
                                                                        select s).ToList();

            if (lsDateTypeProps1.Count > 0)
            {
                lsDateTypeProps.AddRange(lsDateTypeProps1);
            }
            if (lsDateTypeProps.Count == 0)
            {
                return;
            }
            foreach (RuntimeDataCaptureTemplateDetails property in lsDateTypeProps)
            {
                foreach (AlfaDataSetRow row in lsRows)
                {
                    int colIndex = ds.GetColIndex(property.Caption);
                    if (colIndex != -1)
                    {
                        string cellValue = row.GetString(colIndex);
                        if (!string.IsNullOrWhiteSpace(cellValue))
                        {
                            DateTime dt;
                            // A cell whose text does not parse under the template culture still
                            // passes when its Tag holds a DateTime.
                            bool isValidDate = DateTime.TryParse(cellValue, dctCntx.pCultureInfo, DateTimeStyles.None, out dt);
                            if(!isValidDate)
                            {
                                AlfaDataSetCellInfo adsCell =  row.GetCellInfo(colIndex);
                                if(adsCell != null && adsCell.Tag is DateTime)
                                {
                                    isValidDate = true;
                                    dt = (DateTime)adsCell.Tag;
                                }
                            }
                            if (!isValidDate)
                            {
                                string msg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidDate, dctCntx.pCultureInfo.LCID);
                                

                                SetValidationError(ds, row, ValidationType.DateTime, msg, dctCntx.ValidationOnly);
                            }
                        }
                    }
                }
            }
            //Validating StartDate and EndDate
            RuntimeDataCaptureTemplateDetails startPR = (from s in lsDateTypeProps
                                                         where s.Name.Equals("StartDate")
                                                         select s).FirstOrDefault();
            RuntimeDataCaptureTemplateDetails endPR = (from s in lsDateTypeProps
                                                       where s.Name.Equals("EndDate")
                                                       select s).FirstOrDefault();

            // The index is -1 when the template lacks the detail or the sheet lacks its column;
            // the range and limit checks below test these indexes.
            int startIndex = startPR == null ? -1 : ds.GetColIndex(startPR.Caption);
            int endIndex = endPR == null ? -1 : ds.GetColIndex(endPR.Caption);

            if (lsDateTypeProps.Any(s => s.Name.Equals("StartDate")))
            {
                if (lsDateTypeProps.Any(s => s.Name.Equals("EndDate")))
                {
                    foreach (AlfaDataSetRow row in lsRows)
                    {
                        if (startIndex < 0)
                        {
                            break;
                        }
                        if (endIndex < 0)
                        {
                            break;
                        }
                        // Rows already marked invalid are skipped, whether by a direct IsValid
                        // write or by SetValidationError outside validation-only mode. In
                        // validation-only mode the format errors above leave IsValid alone, so
                        // such rows are compared here too.
                        if (isValidIndex > -1)
                        {
                            if (!row.GetBool(isValidIndex))
                            {
                                continue;
                            }
                        }
                        string startValue = row.GetString(startIndex);
                        string endValue = row.GetString(endIndex);
                        if (!string.IsNullOrWhiteSpace(startValue) && !string.IsNullOrWhiteSpace(endValue))
                        {
                            DateTime startDate;
                            DateTime endDate;
                            // A value that neither parses nor has a DateTime tag stays
                            // DateTime.MinValue, as TryParse sets it on failure, so an unreadable
                            // start never exceeds the end.
                            if (!DateTime.TryParse(startValue, dctCntx.pCultureInfo, DateTimeStyles.None, out startDate))
                            {
                                AlfaDataSetCellInfo adsCell = row.GetCellInfo(startIndex);
                                if (adsCell != null && adsCell.Tag is DateTime)
                                {
                                    startDate = (DateTime)adsCell.Tag;
                                }
                            }
                            if(!DateTime.TryParse(endValue, dctCntx.pCultureInfo, DateTimeStyles.None, out endDate))
                            {
                                AlfaDataSetCellInfo adsCell = row.GetCellInfo(endIndex);
                                if (adsCell != null && adsCell.Tag is DateTime)
                                {
                                    endDate = (DateTime)adsCell.Tag;
                                }
                            }
                            // Equal dates pass; only a start strictly later than the end is
                            // reported.
                            if (startDate > endDate)
                            {
                                string msg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.StartAndEndDate, dctCntx.pCultureInfo.LCID);
                                SetValidationError(ds, row, ValidationType.DateTime, msg, dctCntx.ValidationOnly);
                            }
                        }
                    }
                }
            }

            // For the business-support limits, the supported object comes from the Object column,
            // looked up by ImageProperty in its lookup sheet. When that cell is blank, it comes
            // from the Object property of the existing record named in the Reference column.
            if (dctCntx.rtDCT.ValidateBSDate)
            {
                RuntimeDataCaptureTemplateDetails supportsPR = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                                where s.Name.Equals("Object")
                                                                select s).FirstOrDefault();

                int sIndex = -1;
                AlfaDataSet dsSupports = null;
                if (supportsPR != null)
                {
                    sIndex = ds.GetColIndex(supportsPR.Caption);
                    foreach (AlfaDataSet dsTemp in dctCntx.ExcelInfo.ExcelSheets)
                    {
                        if (dsTemp.Name.Equals(supportsPR.RefStr))
                        {
                            dsSupports = dsTemp;
                            break;
                        }
                    }
                }

                foreach (AlfaDataSetRow row in lsRows)
                {
                    // The check needs at least one of the start and end columns; with neither, the
                    // loop ends for all rows. A row with both cells blank is skipped.
                    if (startIndex < 0 && endIndex < 0)
                    {
                        break;
                    }
                    if (isValidIndex > -1)
                    {
                        if (!row.GetBool(isValidIndex))
                        {
                            continue;
                        }
                    }
                    string sStartValue = startIndex < 0 ? null : row.GetString(startIndex);
                    string sEndValue = endIndex < 0 ? null : row.GetString(endIndex);
                    if (string.IsNullOrWhiteSpace(sStartValue) && string.IsNullOrWhiteSpace(sEndValue))
                    {
                        continue;
                    }
                    DateTime startBusinessSupportDate;
                    DateTime endBusinessSupportDate;
                    // TryParse on a null string returns false, so a missing column counts as an
                    // unparsed date and its limit is only checked if the cell Tag supplies one.
                    bool isStartDateValid = DateTime.TryParse(sStartValue, dctCntx.pCultureInfo, DateTimeStyles.None, out startBusinessSupportDate);
                    bool isEndDateValid= DateTime.TryParse(sEndValue, dctCntx.pCultureInfo, DateTimeStyles.None, out endBusinessSupportDate);

                    if (!isStartDateValid && startIndex >= 0)
                    {
                        AlfaDataSetCellInfo adsCell = row.GetCellInfo(startIndex);
                        if (adsCell != null && adsCell.Tag is DateTime)
                        {
                            isStartDateValid = true;
                            startBusinessSupportDate = (DateTime)adsCell.Tag;
                        }
                    }
                    if (!isEndDateValid && endIndex >= 0)
                    {
                        AlfaDataSetCellInfo adsCell = row.GetCellInfo(endIndex);
                        if (adsCell != null && adsCell.Tag is DateTime)
                        {
                            isEndDateValid = true;
                            endBusinessSupportDate = (DateTime)adsCell.Tag;
                        }
                    }
                    string sSupports = row.GetString(sIndex, true);
                    int colRefIndex = ds.GetColIndex("Reference");
                    
                    
                    
                    AlfaReference aSupports = AlfaReference.Empty;
                    if (string.IsNullOrWhiteSpace(sSupports))
                    {
                        string sRef= row.GetString(colRefIndex, true);
                        if(!string.IsNullOrWhiteSpace(sRef))
                        {
                            AlfaReference aRef = new AlfaReference(sRef);
                            aSupports=dctCntx.Cntx.GetRefValue(aRef, "Object");
                        }
                    }
                    else
                    {
                         aSupports = new AlfaReference(dsSupports.FindRowByValue("ImageProperty", sSupports)?.GetString(0, true));
                    }
                    // An empty supported reference means no limits apply to the row.
                    if (!AlfaReference.IsNullOrEmpty(aSupports))
                    {
                        if (isStartDateValid)
                        {
                            DateTime sd = dctCntx.Cntx.GetDateTimeValue(aSupports, "StartDate");
                            // The row must not start before the object it supports, or end after
                            // it. An object without a StartDate sets no start limit.
                            if (sd != DateTime.MinValue && startBusinessSupportDate < sd)
                            {
                                string msg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.BusinessSupportStartDate, dctCntx.pCultureInfo.LCID);
                                SetValidationError(ds, row, ValidationType.DateTime, msg, dctCntx.ValidationOnly);
                                // A start violation skips the end check, so each row gets at most
                                // one business-support message.
                                continue; 
                            }
                        }
                        if (isEndDateValid)
                        {
                          DateTime ed  = dctCntx.Cntx.GetDateTimeValue(aSupports, "EndDate");
                            // An object without an EndDate sets no end limit; otherwise a row
                            // ending later than the object is reported, and an equal end passes.
                            if (ed != DateTime.MinValue)
                            {
                                if (endBusinessSupportDate > ed)
                                {
                                    string msg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.BusinessSupportEndDate, dctCntx.pCultureInfo.LCID);
                                    SetValidationError(ds, row, ValidationType.DateTime, msg, dctCntx.ValidationOnly);
                                }
                            }
                        }
                    }
                }
            }

            //Validating Information flow SD and ED

            if (dctCntx.rtDCT.ValidateIFDate)
            {
                // The information flow limits use the FromOwner and ToOwner columns. When a cell
                // is blank, they use the owner stored on the existing record named in the
                // Reference column.
                RuntimeDataCaptureTemplateDetails rtDCTD1 = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                             where s.Name.Equals("FromOwner")
                                                             select s).FirstOrDefault();

                RuntimeDataCaptureTemplateDetails rtDCTD2 = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                             where s.Name.Equals("ToOwner")
                                                             select s).FirstOrDefault();

                int colFromOwner = -1;
                int colToOwner = -1;
                AlfaDataSet dsFromOwner = null, dsToOwnwer = null;

                if (rtDCTD1 != null)
                {
                    colFromOwner = ds.GetColIndex(rtDCTD1.Caption);
                    dsFromOwner = DCTUtility.GetDateSet(dctCntx.ExcelInfo.ExcelSheets, rtDCTD1.RefStr);

                }
                if (rtDCTD2 != null)
                {
                    colToOwner = ds.GetColIndex(rtDCTD2.Caption);
                    dsToOwnwer = DCTUtility.GetDateSet(dctCntx.ExcelInfo.ExcelSheets, rtDCTD2.RefStr);

                }
                foreach (AlfaDataSetRow row in lsRows)
                {
                    // The return here ends the method, the same as breaking out, since this is the
                    // last block.
                    if (startIndex < 0 && endIndex < 0)
                    {
                        return;
                    }
                    if (isValidIndex > -1)
                    {
                        if (!row.GetBool(isValidIndex))
                        {
                            continue;
                        }
                    }

                    string sStartValue = startIndex < 0 ? null : row.GetString(startIndex);
                    string sEndValue = endIndex < 0 ? null : row.GetString(endIndex);
                    if (string.IsNullOrWhiteSpace(sStartValue) && string.IsNullOrWhiteSpace(sEndValue))
                    {
                        continue;
                    }
                    DateTime startDate;
                    DateTime endDate;
                    bool isStartDateValid = DateTime.TryParse(sStartValue, dctCntx.pCultureInfo, DateTimeStyles.None, out startDate);
                    bool isEndDateValid = DateTime.TryParse(sEndValue, dctCntx.pCultureInfo, DateTimeStyles.None, out endDate);

                    if (!isStartDateValid && startIndex >= 0)
                    {
                        AlfaDataSetCellInfo adsCell = row.GetCellInfo(startIndex);
                        if (adsCell != null && adsCell.Tag is DateTime)
                        {
                            isStartDateValid = true;
                            startDate = (DateTime)adsCell.Tag;
                        }
                    }
                    if (!isEndDateValid && endIndex >= 0)
                    {
                        AlfaDataSetCellInfo adsCell = row.GetCellInfo(endIndex);
                        if (adsCell != null && adsCell.Tag is DateTime)
                        {
                            isEndDateValid = true;
                            endDate = (DateTime)adsCell.Tag;
                        }
                    }

                    string sFromOwner = row.GetString(colFromOwner, true);
                    string sToOwner = row.GetString(colToOwner, true);

                    int colRefIndex = ds.GetColIndex("Reference");
                    AlfaReference fromOwner = AlfaReference.Empty;
                    AlfaReference toOwner = AlfaReference.Empty;
                    if (string.IsNullOrWhiteSpace(sFromOwner))
                    {
                        string sRef= row.GetString(colRefIndex, true);
                        if(!string.IsNullOrWhiteSpace(sRef))
                        {
                            AlfaReference aRef = new AlfaReference(sRef);
                            fromOwner = dctCntx.Cntx.GetRefValue(aRef, "FromOwner");
                        }
                    }
                    else
                    {
                        fromOwner = new AlfaReference(dsFromOwner.FindRowByValue("ImageProperty", sFromOwner)?.GetString(0, true));
                    }

                   if (string.IsNullOrWhiteSpace(sToOwner))
                    {
                        string sRef= row.GetString(colRefIndex, true);
                        if(!string.IsNullOrWhiteSpace(sRef))
                        {
                            AlfaReference aRef = new AlfaReference(sRef);
                            toOwner = dctCntx.Cntx.GetRefValue(aRef, "ToOwner");
                        }
                    }
                    else
                    {
                        toOwner = new AlfaReference(dsToOwnwer?.FindRowByValue("ImageProperty", sToOwner)?.GetString(0, true));
                    }


                    // The limits apply if at least one owner resolved. The start is checked
                    // against the From owner first, then the To owner; each failure reports its
                    // own message and skips the end check.
                    if (!AlfaReference.IsNullOrEmpty(fromOwner) || !AlfaReference.IsNullOrEmpty(toOwner))
                    {
                        if (isStartDateValid)
                        {
                            DateTime fromStartDate = dctCntx.Cntx.GetDateTimeValue(fromOwner, "StartDate");
                            DateTime toStartDate = dctCntx.Cntx.GetDateTimeValue(toOwner, "StartDate");
                            if (fromStartDate != DateTime.MinValue && startDate < fromStartDate)
                            {
                                string msg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InformationFlowFromStartDate, dctCntx.pCultureInfo.LCID);
                                SetValidationError(ds, row, ValidationType.InformationFlow, msg, dctCntx.ValidationOnly);
                                continue;
                            }
                            if (toStartDate != DateTime.MinValue && startDate < toStartDate) 
                            {
                                string msg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InformationFlowToStartDate, dctCntx.pCultureInfo.LCID);
                                SetValidationError(ds, row, ValidationType.InformationFlow, msg, dctCntx.ValidationOnly);
                                continue;
                            }


                        }
                        if (isEndDateValid)
                        {
                            DateTime fromEndDate = dctCntx.Cntx.GetDateTimeValue(fromOwner, "EndDate");
                            DateTime toEndDate = dctCntx.Cntx.GetDateTimeValue(toOwner, "EndDate");
                            // When neither owner has an EndDate, the end is not checked.
                            if (fromEndDate == DateTime.MinValue && toEndDate == DateTime.MinValue)
                            {
                                continue;
                            }
                            // The From owner's end is tested first. A row is reported for the To
                            // owner's end only when the From owner's end passes or is undefined.
                            if (fromEndDate != DateTime.MinValue && endDate > fromEndDate)
                            {
                                string msg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InformationFlowFromEndDate, dctCntx.pCultureInfo.LCID);
                                SetValidationError(ds, row, ValidationType.InformationFlow, msg, dctCntx.ValidationOnly);
                                continue;
                            }
                            else if (toEndDate != DateTime.MinValue && endDate > toEndDate)
                            {
                                string msg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InformationFlowToEndDate, dctCntx.pCultureInfo.LCID);
                                SetValidationError(ds, row, ValidationType.InformationFlow, msg, dctCntx.ValidationOnly);
                                continue;
                            }


                        }
                    }

                }
            }
        }

        #endregion - Business Validations -

        #region - Status Export -

        /// <summary>
        /// Updates the status in excel.
        /// </summary>
        /// <param name="aCntx">A cntx.</param>
        /// <param name="xls">The workbook.</param>
        /// <param name="dsExport">The ds export.</param>
        /// <param name="statusReportScope">The status report scope.</param>
        public static void UpdateStatusInExcel(IAlfaContext aCntx, XlsFile xls, AlfaDataSet dsExport, string statusReportScope = "Discarded Records")
        {
            // Adds IsValid and ErrorMsg headers to the Export sheet and writes the rows, then
            // removes sheet rows according to statusReportScope. A blank scope or "Discarded
            // Records" keeps only invalid rows, "Processed Records" keeps only valid rows, and
            // "Total Records" keeps all of them. Any other value removes nothing, as both flags
            // stay false.
            xls.ActiveSheetByName = "Export";
            AlfaDataSetColInfoArray lsColinfos = new AlfaDataSetColInfoArray();
            AlfaDataSetExcelWriterEx writer = new AlfaDataSetExcelWriterEx(aCntx.ModelSource);
            lsColinfos.Add(dsExport.GetColInfo("IsValid"));
            lsColinfos.Add(dsExport.GetColInfo("ErrorMsg"));
            writer.AppendColumnHeaders(xls, lsColinfos);
            int isValidIndex = dsExport.GetColIndex("IsValid");
            int dsExIsValidIndex = isValidIndex;

            writer.AppendXlsRows(ref xls, dsExport, dsExport.Rows, dsExIsValidIndex, 2, false);
            bool isValid = false, isInvalid = false;
            if (string.IsNullOrWhiteSpace(statusReportScope))
            {
                isInvalid = true;
            }
            else
            {
                if (string.Equals(statusReportScope, "Total Records"))
                {
                    return;
                }
                else if (string.Equals(statusReportScope, "Discarded Records"))
                {
                    isInvalid = true;
                }
                else if (string.Equals(statusReportScope, "Processed Records"))
                {
                    isValid = true;
                }
            }
            
            // Each removal shifts the rows below it up by one, so the offset decreases after every
            // removal. Example: removing RowIDs 5 and 8 first deletes sheet row 7 (5 + 2 + 0). It
            // then deletes row 9 (8 + 2 − 1), which held RowID 8 before the first deletion.
            int removednRows = 0;
            foreach (AlfaDataSetRow row in dsExport.Rows)
            {
                // At most one of isInvalid and isValid is set, so a row is removed at most once.
                if (row.GetBool(isValidIndex) && isInvalid)
                {
                    int rownum = row.RowID + 2 + removednRows;
                    writer.RemoveXlsRows(ref xls, new int[]{ rownum });
                    removednRows--;
                }
                if (!row.GetBool(isValidIndex) && isValid)
                {
                    int rownum = row.RowID + 2 + removednRows;
                    writer.RemoveXlsRows(ref xls, new int[]{ rownum });
                    removednRows--;
                }
            }
        }
        /// <summary>
        /// Writes a header made of an empty column info followed by every data set column, then
        /// writes all rows. The index passed for the IsValid column is the first column's ColIndex
        /// plus one, in line with the leading empty entry that shifts the columns by one.
        /// </summary>
        public static void UpdateValidationStatusInExcel(IAlfaContext aCntx, XlsFile xls, AlfaDataSet dsExport)
        {
            xls.ActiveSheetByName = "Export";
            AlfaDataSetColInfoArray lsColinfos = new AlfaDataSetColInfoArray();
            AlfaDataSetExcelWriterEx writer = new AlfaDataSetExcelWriterEx(aCntx.ModelSource);
            lsColinfos.Add(new AlfaDataSetColInfo());
            lsColinfos.AddRange(dsExport.Info.Columns);
            writer.AppendColumnHeaders(xls, lsColinfos);
            int isValidIndex = dsExport.Info.Columns[0].ColIndex + 1;
            writer.AppendXlsRows(ref xls, dsExport, dsExport.Rows, isValidIndex, 2, false);
        }


        #endregion - Status Export -

       

        /// <summary>
        /// Checks an instance's unique class keys for duplicates; keys with no content or not
        /// marked Unique are skipped. For each remaining key the values are collected. Duplicates
        /// are looked for first among instances created in the memory transaction, then in stored
        /// data through a query. Returns null when no violation was found, or an ErrorInfo of type
        /// KeyViolation carrying a message.
        /// </summary>
        public static ErrorInfo CheckUniqueKey(IAlfaContext aCntx, AlfaInstance anInst, bool tryAgain = true)
        {
            ErrorInfo errorInfo = new ErrorInfo();
            errorInfo.ValidationType = ValidationType.KeyViolation;
            string errorMsg = null;
            AlfaClass aClass = anInst.Class;
            for (int i = 0; i < aClass.Keys.Count; i++)
            {
                AlfaClassKey akey = aClass.Keys[i];

                if (akey.Content.Count == 0 || !akey.Unique)
                {
                    continue;
                }

                AlfaValArray aValArray = new AlfaValArray();
                bool searchKeyUniqueness = true;
                for (int j = 0; j < akey.Content.Count; j++)
                {
                    AlfaValue aValue = anInst.GetValue(akey.Content[j]);
                    // A binary value marks the result for retrying when tryAgain is set; the value
                    // still takes part in the key.
                    if (aValue.Type == AlfaValueType.Bindata)
                    {
                        if (tryAgain)
                        {
                            errorInfo.TryAgain = true;
                        }
                    }

                    // With AllowNulls, an empty key value returns at once with an error naming
                    // that property. Without AllowNulls, an empty value skips the duplicate search
                    // for this key, so a key with an empty part is never counted as violated.
                    if (akey.AllowNulls && AlfaValue.IsNullOrEmpty(aValue))
                    {
                        errorMsg = string.Format(AlfaCore.Tr.Translate("The {0} property must be defined for the unique key."), akey.Content[j]);

                        errorInfo.Msg = errorMsg;
                        return errorInfo;
                    }
                    else if (!akey.AllowNulls && AlfaValue.IsNullOrEmpty(aValue))
                    {
                        // Null values are not allowed, but we have found one.
                        searchKeyUniqueness = false;
                        break;
                    }

                    aValArray.Add(aValue);
                }

                if (searchKeyUniqueness && aValArray.Count != 0)
                {
                    // Check for duplicates.
                    if (aCntx.ModelSource.GetActiveTransaction() == null)
                    {
                        // Without an active transaction the method returns null at once, leaving
                        // later keys unchecked.
                        return null;
                    }
                    foreach (AlfaInstance obj in aCntx.ModelSource.MemTransaction.CreatedInstances)
                    {
                        // Instances of another class and the instance itself are skipped.
                        if (obj.ClassId != anInst.ClassId || anInst.Reference.Equals(obj.Reference) || anInst.ClassId != obj.ClassId)
                        {
                            continue;
                        }
                        // Check for duplicates.
                        bool matchingValues = true;
                        // Values are compared in key order with Equals, and every part must match
                        // for a duplicate.
                        for (int j = 0; j < aValArray.Count; j++)
                        {
                            if (!obj.GetValue(akey.Content[j]).Equals(aValArray[j]))
                            {
                                matchingValues = false;
                                break;
                            }
                        }

                        if (matchingValues)
                        {
                            // Duplicate detected.
                            errorMsg = AlfaCore.Tr.Translate("Unique key violation: ") + akey.Content.ToCommaString();
                            errorInfo.Msg = errorMsg;
                            return errorInfo;
                        }
                    }


                    // The query has the form "(AND item item ...)", with one search item per
                    // defined value. Example: a key of Name and Code with both defined produces
                    // two items joined under AND.
                    AlfaSql aSql = new AlfaSql(aClass.Name, "");
                    aSql.Where = "(AND";
                    for (int j = 0; j < aValArray.Count; j++)
                    {
                        if (aValArray[j].Defined())
                        {
                            string sWhere = aSql.CreateSearchItem(akey.Content[j], aValArray[j], true);
                            aSql.Where += " " + sWhere;
                        }
                    }
                    aSql.Where += ")";
                    // The match is case-sensitive unless the key is marked case-insensitive.
                    aSql.MatchCase = !akey.IsCaseIns;

                    // Any stored row matching all the values counts as a duplicate.
                    if (aCntx.ModelSource.GetDataSet(aSql).Count > 0)
                    {
                        // A duplicate found.                   
                        errorMsg = DCTErrorMsg.DuplicateRecords;
                        errorInfo.Msg = errorMsg;
                        return errorInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Checks a template definition against the model before it is enabled, with a rule for
        /// each property type. The class property must exist, and any enum it names must exist. A
        /// role type must be configured for the class, and an indicator must exist with an
        /// evaluation type that lists it. A time status other than EndDate must be a status of the
        /// class life cycle. Each failing detail's Name goes into Columns and the detail into
        /// DCTDetails, and the problems are combined into one message.
        /// </summary>
        public static DCTEnableErrorMsg ValidateDCTEnable(IAlfaContext aCntx, DataCaptureTemplate exDCT)
        {
            DCTEnableErrorMsg errorMsg = new DCTEnableErrorMsg();

            AlfaCore.EvaluationManager eManager = new AlfaCore.EvaluationManager(aCntx);
            ObjectLifeCycle lifeCycle = ObjectLifeCycleManager.GetClassLifeCycle(aCntx, exDCT.Class);
            var classConfigManager = new ClassConfigurationManager(aCntx);
            // The class key is the class name, followed by ":" and the class stereotype when one
            // is set: class Order with stereotype Retail gives "Order:Retail".
            string classkey = exDCT.Class;
            if(!string.IsNullOrWhiteSpace(exDCT.ClassStereotype))
            {
                classkey += ":" + exDCT.ClassStereotype;
            }
            AlfaReference aRef = classConfigManager.GetConfigurationObject(classkey);
            // Role type configurations are read for the class configuration object found under
            // that key; Role details are checked against them below.
            var lsRoleConfigs = DBQuery.GetRoleTypeConfig(aCntx, aRef.ToString());
            List<AlfaProperty> lsAlfaProperties = Utility.GetValidDCTProperties(aCntx, exDCT.Class, exDCT.ClassStereotype);
            List<DCTIndicatorType> indicators = Utility.GetIndicators(aCntx, exDCT.Class, exDCT.ClassStereotype);
            List<string> lsMissingPropertNames = new List<string>();
            List<string> lsMissingRoleNames = new List<string>();
            List<string> lsMissingIndicatorNames = new List<string>();
            List<string> lsMissingStatusFlagNames = new List<string>();
            List<string> lsMissingEnumValues = new List<string>();            
            foreach (DataCaptureTemplateDetails rtDCTD in exDCT.DataCaptureTemplateDetails)
            {
                // Custom properties and generic attributes are skipped here; generic attributes
                // are checked further down.
                if (rtDCTD.CustomProperty)
                {
                    continue;
                }
                if (PropertyGroup.GenericAttribute.Equals(rtDCTD.PropertyGroup))
                {
                    continue;
                }
                // The class property is matched on the detail's Property name among the valid
                // properties for the class and stereotype.
                AlfaProperty aProperty = (from s in lsAlfaProperties where s.Name.Equals(rtDCTD.Property) select s).FirstOrDefault();
                switch (rtDCTD.PropertyType)
                {
                    // PropertySet details are not checked.
                    case SupportedPropertyType.PropertySet:
                        break;
                    case SupportedPropertyType.Boolean:
                    case SupportedPropertyType.Date:
                    case SupportedPropertyType.DateTime:
                    case SupportedPropertyType.Integer:
                    case SupportedPropertyType.Real:                    
                    case SupportedPropertyType.Reference:
                    case SupportedPropertyType.String:
                    case SupportedPropertyType.Text:
                    case SupportedPropertyType.Time:
                    case SupportedPropertyType.Url:
                    case SupportedPropertyType.Email:
                    case SupportedPropertyType.DateArray:
                    case SupportedPropertyType.DateTimeArray:
                    case SupportedPropertyType.IntegerArray:
                    case SupportedPropertyType.TimeArray:
                    case SupportedPropertyType.RealArray:             
                    case SupportedPropertyType.ReferenceArray:
                    case SupportedPropertyType.StringArray:
                    case SupportedPropertyType.UrlArray:
                        // A missing property is reported by caption, and continue moves on to the
                        // next detail, so the enum test never runs for it.
                        if (aProperty == null)
                        {
                            lsMissingPropertNames.Add(rtDCTD.Caption);
                            errorMsg.Columns.Add(rtDCTD.Name);
                            errorMsg.DCTDetails.Add(rtDCTD);
                            continue;
                        }

                        // A property without EnumInfo, or whose enum the enum manager finds,
                        // passes.
                        if (string.IsNullOrWhiteSpace(aProperty.EnumInfo) || aCntx.ModelSource.EnumManager.FindEnum(aProperty.EnumInfo) != null)
                        {
                            continue;
                        }
                        lsMissingEnumValues.Add(aProperty.Caption);
                        errorMsg.Columns.Add(rtDCTD.Name);
                        errorMsg.DCTDetails.Add(rtDCTD);
                        break;
                    case SupportedPropertyType.Role:
                        // The role type is parsed from the detail's Name and passes when some role
                        // configuration carries that role.
                        RoleInfo roleInfo = DataCaptureTemplateDetails.ParseRoleTypeFromName(rtDCTD.Name);
                        if (lsRoleConfigs.FirstOrDefault(s => s.Role.Equals(roleInfo.RoleType)) != null)
                        {
                            continue;
                        }
                        lsMissingRoleNames.Add(roleInfo.RoleType);
                        errorMsg.Columns.Add(rtDCTD.Name);
                        errorMsg.DCTDetails.Add(rtDCTD);
                        break;
                    case SupportedPropertyType.Indicator:
                        DCTIndicatorType indicator = (from s in indicators where s.GetUniqueKey().Equals(rtDCTD.Name) select s).FirstOrDefault();
                        if (indicator == null)
                        {
                            lsMissingIndicatorNames.Add(rtDCTD.Name);
                            errorMsg.Columns.Add(rtDCTD.Name);
                            errorMsg.DCTDetails.Add(rtDCTD);
                            continue;
                        }
                        // An indicator that exists but whose evaluation type is not found is
                        // reported in the same list as a missing indicator.
                        AlfaCore.EvaluationType eType = eManager.GetEvaluationType(indicator.EvaluationType);
                        if (eType == null)
                        {
                            lsMissingIndicatorNames.Add(rtDCTD.Name);
                            errorMsg.Columns.Add(rtDCTD.Name);
                            errorMsg.DCTDetails.Add(rtDCTD);
                            continue;
                        }
                        // The indicator must also be listed among its evaluation type's indicator
                        // types, found by its reference.
                        if (eType.IndicatorTypes.Find(indicator.Reference) != null)
                        {
                            continue;
                        }
                        lsMissingIndicatorNames.Add(rtDCTD.Name);
                        errorMsg.Columns.Add(rtDCTD.Name);
                        errorMsg.DCTDetails.Add(rtDCTD);
                        break;

                    //added to validate status and life cycle is supported or not.    
                    case SupportedPropertyType.TimeStatus:
                        if (!rtDCTD.Property.Equals("EndDate"))
                        {
                            // Without a life cycle for the class no status is checked, and EndDate
                            // is never checked against the statuses.
                            AlfaStrArray asStatusNames = lifeCycle?.GetStatusNames();
                            if (asStatusNames != null)
                            {
                                if (!asStatusNames.Contains(rtDCTD.Property))
                                {
                                    lsMissingStatusFlagNames.Add(rtDCTD.Property);
                                    errorMsg.Columns.Add(rtDCTD.Name);
                                    errorMsg.DCTDetails.Add(rtDCTD);
                                    continue;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }

            }

            // With generic attribute capture on, each generic-attribute detail must name an
            // attribute of the class configuration object; missing ones join the missing property
            // names.
            if (exDCT.CaptureGenericAttribute)
            {
                AlfaCore.GenericAttributeManager gaManager = new GenericAttributeManager(aCntx);
                AlfaReference aClassConfigObject = new ClassConfigurationManager(aCntx).GetConfigurationObject(classkey);
                var lsGAs = gaManager.GetAttributes(aClassConfigObject);
                foreach (DataCaptureTemplateDetails rttDetails in exDCT.DataCaptureTemplateDetails)
                {
                    if (!rttDetails.PropertyGroup.Equals(PropertyGroup.GenericAttribute))
                    {
                        continue;
                    }
                    GenericAttribute ga;
                    if (!lsGAs.TryGetValue(rttDetails.Name, out ga))
                    {
                        lsMissingPropertNames.Add(rttDetails.Caption);
                        errorMsg.Columns.Add(rttDetails.Name);
                        errorMsg.DCTDetails.Add(rttDetails);
                    }                    
                }
            }

            // Collects one message per kind of problem found.
            List<string> sErrorMsgs = new List<string>();
            AlfaClass aClass = aCntx.FindClassByName(exDCT.Class);
            if (lsMissingPropertNames.Count > 0)
            {
                sErrorMsgs.Add(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.PropertyDCTFalse), string.Join(",", lsMissingPropertNames)));
            }
            if (lsMissingRoleNames.Count > 0)
            {
                // Role messages name the class, or the stereotype caption when the template has a
                // class stereotype.
                if (string.IsNullOrWhiteSpace(exDCT.ClassStereotype))
                {
                    sErrorMsgs.Add(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.RoleDCTFalse),"class", aClass.Caption, string.Join(",", lsMissingRoleNames)));
                }
                else
                {
                    AlfaStereotype aStereotype = aClass.Stereotypes.Find(exDCT.ClassStereotype);
                    sErrorMsgs.Add(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.RoleDCTFalse), "stereotype", aStereotype.Caption, string.Join(",", lsMissingRoleNames)));
                }
            }
            if (lsMissingIndicatorNames.Count > 0)
            {
                if (string.IsNullOrWhiteSpace(exDCT.ClassStereotype))
                {
                    sErrorMsgs.Add(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.IndicatorDCTFalse),"class", aClass.Caption, string.Join(",", lsMissingIndicatorNames)));
                }
                else
                {
                    AlfaStereotype aStereotype = aClass.Stereotypes.Find(exDCT.ClassStereotype);
                    sErrorMsgs.Add(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.IndicatorDCTFalse), "stereotype", aStereotype.Caption, string.Join(",", lsMissingIndicatorNames)));
                }
            }

            if(lsMissingStatusFlagNames.Count > 0)
            {
                sErrorMsgs.Add(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.LifeCycleDCTFalse), string.Join(",", lsMissingStatusFlagNames)));
            }

            if(lsMissingEnumValues.Count > 0)
            {
                sErrorMsgs.Add(string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.EnumDCTFalse), string.Join(",", lsMissingEnumValues)));
            }

            if (sErrorMsgs.Count > 0)
            {
                // A single kind of problem uses its own message. Several kinds are listed one per
                // line under a common heading.
                if (sErrorMsgs.Count == 1)
                {
                    errorMsg.HasError = true;
                    errorMsg.Msg = sErrorMsgs[0];
                }
                else
                {
                    // The specific messages are dropped and rebuilt as short labelled lists, one
                    // per line, after a common heading. Example: missing properties P1 and P2 and
                    // a missing role R give the heading followed by "Properties: P1,P2." and "Role
                    // Types: R." on separate lines.
                    sErrorMsgs.Clear();
                    if (lsMissingPropertNames.Count > 0)
                    {
                        sErrorMsgs.Add(Briritor.Extensions.Helpers.ExtensionsTr.Translate("Properties: ", true) + string.Join(",", lsMissingPropertNames) + ".");
                    }
                    if (lsMissingRoleNames.Count > 0)
                    {
                        sErrorMsgs.Add(Briritor.Extensions.Helpers.ExtensionsTr.Translate("Role Types: ", true) + string.Join(",", lsMissingRoleNames) + ".");
                    }
                    if (lsMissingIndicatorNames.Count > 0)
                    {
                        sErrorMsgs.Add(Briritor.Extensions.Helpers.ExtensionsTr.Translate("Indicator Types: ", true) + string.Join(",", lsMissingIndicatorNames) + ".");
                    }

                    if (lsMissingStatusFlagNames.Count > 0)
                    {
                        sErrorMsgs.Add(Briritor.Extensions.Helpers.ExtensionsTr.Translate("Life Cycle Statuses: ", true) + string.Join(",", lsMissingStatusFlagNames) + ".");
                    }

                    if(lsMissingEnumValues.Count > 0)
                    {
                        sErrorMsgs.Add(Briritor.Extensions.Helpers.ExtensionsTr.Translate("Properties with Invalid Enumeration:", true) + string.Join(",", lsMissingEnumValues) + ".");
                    }
                    errorMsg.HasError = true;
                    if (string.IsNullOrWhiteSpace(exDCT.ClassStereotype))
                    {
                        errorMsg.Msg = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.CommonDCTFalse),"class",aClass.Caption)+ string.Join("\r\n", sErrorMsgs);
                    }
                    else
                    {
                        AlfaStereotype aStereotype = aClass.Stereotypes.Find(exDCT.ClassStereotype);
                        errorMsg.Msg = string.Format(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.CommonDCTFalse), "stereotype", aStereotype.Caption) + string.Join("\r\n", sErrorMsgs);
                    }
                }
            }
            return errorMsg;
        }

        /// <summary>
        /// Checks each row's LevelID against its BelongsTo parent: the row's LevelID, with its last
        /// "." segment removed, must equal the parent's LevelID in the model. Example: with parent
        /// LevelID "1.2", row "1.2.3" passes and "1.3.1" fails; a row LevelID without a dot is
        /// compared whole. Failures write IsValid and ErrorMsg directly, so validation-only mode
        /// does not change how they are reported.
        /// </summary>
        public static void ValidateLevelId(DCTCntx dctCntx, AlfaDataSet ds, AlfaDataSetRowArray lsRows)
        {
            AlfaClass aClass = dctCntx.Cntx.FindClassByName(dctCntx.rtDCT.Class);
            RuntimeDataCaptureTemplateDetails levelIdPr = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                           where s.Name.Equals("LevelID")
                                                           select s).FirstOrDefault();

            RuntimeDataCaptureTemplateDetails belongsToPr = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                             where s.Name.Equals("BelongsTo")
                                                             select s).FirstOrDefault();
            // Without both a LevelID and a BelongsTo detail there is nothing to compare.
            if (levelIdPr == null || belongsToPr == null)
            {
                return;
            }

            int isValidIndex = ds.GetColIndex("IsValid");
            int errIndex = ds.GetColIndex("ErrorMsg");
            // The parent lookup uses the template's primary language culture, which can differ
            // from pCultureInfo used for the messages.
            CultureInfo pCulture = Utility.GetPrimaryLanguageCulture(dctCntx.Cntx, dctCntx.rtDCT.PrimaryLanguage);
            AlfaDataSet dsImageProperty = Utility.GetReferenceImagePropertyDataSet(dctCntx.Cntx, pCulture, belongsToPr);

            int levelIdIndex = ds.GetColIndex(levelIdPr.Caption);
            int belongsToIndex = ds.GetColIndex(belongsToPr.Caption);

            if (levelIdIndex == -1 || belongsToIndex == -1)
            {
                return;
            }
            foreach (AlfaDataSetRow row in lsRows)
            {
                string sLevelId = row.GetString(levelIdIndex);
                string sBelongsTo = row.GetString(belongsToIndex);
                if (string.IsNullOrWhiteSpace(sBelongsTo) || string.IsNullOrWhiteSpace(sLevelId))
                {
                    continue;
                }
                // The parent is looked up by image property first among model objects, then in the
                // active transaction's data set for the template class. A parent found in neither
                // is not checked.
                AlfaDataSetRow fRow = dsImageProperty.FindRowByValue("ImageProperty", sBelongsTo);
                if (fRow == null)
                {
                    fRow = Utility.GetActiveTransImagePropertyDataSet(dctCntx.Cntx, dctCntx.rtDCT.Class, null, pCulture.LCID).FindRowByValue("ImageProperty", sBelongsTo);
                }
                if (fRow == null)
                {
                    continue;
                }

                // Column 0 of the found row holds the parent's reference text; a blank one skips
                // the row.
                string sRef = fRow.GetString(0, true);
                if (string.IsNullOrWhiteSpace(sRef))
                {
                    continue;
                }
                AlfaReference aRef = new AlfaReference(sRef);
                string levelID = dctCntx.Cntx.GetStrValue(aRef, "LevelID");
                // LastIndexOf cuts at the last dot only, so "1.2.3" becomes "1.2".
                int endIndex = sLevelId.LastIndexOf(".");
                if (endIndex > -1)
                {
                    sLevelId = sLevelId.Remove(endIndex, sLevelId.Length - endIndex);
                }
                if (!levelID.Equals(sLevelId))
                {
                    row.Values[isValidIndex].Set(false);
                    row.Values[errIndex].Set(Briritor.Extensions.Helpers.ExtensionsTr.Tr(DCTErrorMsg.InvalidLevelId, dctCntx.pCultureInfo.LCID));
                }
            }
        }

        /// <summary>
        /// Single-row form of the LevelID check, returning the verdict instead of marking the row.
        /// It returns true whenever the check cannot run: no image-property data, missing details
        /// or columns, blank cells, or a parent that can't be found. It returns false only when the
        /// LevelIDs differ.
        /// </summary>
        public static bool ValidateLevelId(DCTCntx dctCntx, AlfaDataSet ds, AlfaDataSet dsImageProperty, AlfaDataSetRow row, CultureInfo pCulture)
        {
            if (dsImageProperty == null || dsImageProperty.Count == 0)
            {
                return true;
            }
            RuntimeDataCaptureTemplateDetails levelIdPr = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                           where s.Name.Equals("LevelID")
                                                           select s).FirstOrDefault();

            RuntimeDataCaptureTemplateDetails belongsToPr = (from s in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails
                                                             where s.Name.Equals("BelongsTo")
                                                             select s).FirstOrDefault();
            if (levelIdPr == null || belongsToPr == null)
            {
                return true;
            }

            int levelIdIndex = ds.GetColIndex(levelIdPr.Caption);
            int belongsToIndex = ds.GetColIndex(belongsToPr.Caption);
            if (levelIdIndex == -1 || belongsToIndex == -1)
            {
                return true;
            }

            string sLevelId = row.GetString(levelIdIndex);
            string sBelongsTo = row.GetString(belongsToIndex);
            if (string.IsNullOrWhiteSpace(sBelongsTo) || string.IsNullOrWhiteSpace(sLevelId))
            {
                return true;
            }
            AlfaDataSetRow fRow = dsImageProperty.FindRowByValue("ImageProperty", sBelongsTo);
            if (fRow == null)
            {
                fRow = Utility.GetActiveTransImagePropertyDataSet(dctCntx.Cntx, dctCntx.rtDCT.Class, null, pCulture.LCID).FindRowByValue("ImageProperty", sBelongsTo);
            }

            if (fRow == null)
            {
                return true;
            }

            string sRef = fRow.GetString(0, true);
            if (string.IsNullOrWhiteSpace(sRef))
            {
                return true;
            }
            AlfaReference aRef = new AlfaReference(sRef);
            // The parent instance is taken from the context, or failing that from the instances
            // created in the memory transaction, so a parent created earlier in the same run is
            // also compared.
            AlfaInstance inst = dctCntx.Cntx.GetInstance(aRef);
            if (inst == null)
            {
                inst = dctCntx.Cntx.ModelSource.MemTransaction.CreatedInstances.Find(aRef);
            }
            string levelID = inst.GetStrValue("LevelID").Datum;
            int endIndex = sLevelId.LastIndexOf(".");
            if (endIndex > -1)
            {
                sLevelId = sLevelId.Remove(endIndex, sLevelId.Length - endIndex);
            }
            if (!levelID.Equals(sLevelId))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps only the type names that can be used. "Artifact" is kept without a lookup, while a
        /// name with no class, or with a class that has no table, is logged and dropped. Example:
        /// {"Artifact","A","B"}, where A is unknown and B has a table, gives {"Artifact","B"}.
        /// </summary>
        public static AlfaStrArray GetValidTypeInfo(IAlfaContext aCntx, string property, AlfaStrArray typeInfo)
        {
            AlfaStrArray validTI = new AlfaStrArray();

            foreach (string type in typeInfo)
            {
                if (type.Equals("Artifact"))
                {
                    validTI.Add(type);
                    continue;
                }
                AlfaClass aClass = aCntx.ModelSource.FindClassByName(type);
                if (aClass == null)
                {
                    string sErrMsg = string.Format(DCTErrorMsg.InvalidTypeInfo, property, type);
                    sErrMsg = Briritor.Extensions.Helpers.CommonUtils.GetCurrentMethodName() + Briritor.Extensions.Helpers.APIExManager.GetExceptionMessage(sErrMsg, AlfaExtensions.CORE);
                    FileHelper.WriteLogs(sErrMsg, aCntx.LogWriter, AlfaLogEntryType.ERROR);
                    continue;
                }
                else if (!aClass.HasTable)
                {
                    string sErrMsg = string.Format(DCTErrorMsg.InvalidTypeInfoTable, property, type);
                    sErrMsg = Briritor.Extensions.Helpers.CommonUtils.GetCurrentMethodName() + Briritor.Extensions.Helpers.APIExManager.GetExceptionMessage(sErrMsg, AlfaExtensions.CORE);
                    FileHelper.WriteLogs(sErrMsg, aCntx.LogWriter, AlfaLogEntryType.ERROR);
                    continue;
                }
                validTI.Add(type);
            }
            return validTI;

        }

        /// <summary>
        /// Checks that every Reference or ReferenceArray detail keeps at least one usable type in
        /// its comma-separated PropertyDetails, through GetValidTypeInfo. The first detail left
        /// with none returns an error naming the class and detail. Otherwise the returned ErrorMsg
        /// has HasError false.
        /// </summary>
        public static ErrorMsg ValidateTypeInfo(IAlfaContext aCntx, DataCaptureTemplate dct)
        {
            List<AlfaProperty> lsAlfaProperties = Utility.GetBriritorProperties(aCntx, dct.Class);
            ErrorMsg error = new ErrorMsg();
            foreach (DataCaptureTemplateDetails rtDCTD in dct.DataCaptureTemplateDetails)
            {
                AlfaProperty aProperty = (from s in lsAlfaProperties where s.Name.Equals(rtDCTD.Property) select s).FirstOrDefault();
                if (SupportedPropertyType.Reference == rtDCTD.PropertyType || SupportedPropertyType.ReferenceArray == rtDCTD.PropertyType)
                {
                    // Split on ',' does not trim, so "A, B" gives "A" and " B", and the second
                    // name is looked up with its leading space.
                    AlfaStrArray ads = new AlfaStrArray(rtDCTD.PropertyDetails.Split(','));
                    // The property name passed here is used only in the logged messages, so a
                    // detail whose Property is not on the class is still checked.
                    if (GetValidTypeInfo(aCntx, aProperty?.Name, ads).Count == 0)
                    {
                        error.HasError = true;
                        error.Msg = string.Format(DCTErrorMsg.InvalidTypeInfoProperty, dct.Class, rtDCTD.Name);
                        return error;
                    }
                }
            }
            return error;
        }
    }
}
