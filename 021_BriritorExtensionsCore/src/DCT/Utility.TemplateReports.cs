/*
 * Builds the Excel workbook content for budget data capture templates and provides the report,
 * help-text, template-copy and culture helpers it depends on. CreateBudgetExcelDataSet assembles
 * an ordered list of data sets: whatever FillExcelBasicDataNew adds, a hidden currency lookup
 * limited to the budget's currency list, the main sheet filled by FillBudgetData, an optional
 * sample sheet, the help sheet from GetHelpDataSet, an optional parameter sheet, and finally the
 * hidden metadata set. The two GetReportDataSetWithParam overloads run a class-filter report with
 * or without deserialized parameters and throw when execution returns null. CreateRuntimeTemplate
 * and CreateDCTCopy create new instances and copy non-empty property values into them by property
 * name, then link each copied detail to its new parent.
 */
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FenmeTo;
using System.Data;
using Newtonsoft.Json.Linq;

namespace Briritor.Extensions.Core.DCT
{
    public partial class Utility
    {
#region InternalDCTUtilities
        /// <summary>
        /// Returns the sheets in a fixed order, and later steps rely on earlier ones: the Currency
        /// flag must be set before FillExcelBasicDataNew runs, that call must produce the main data
        /// set before its column info gets a drop-down range, and FillBudgetData fills that same
        /// data set afterwards. The metadata set is created first so FillExcelBasicDataNew can add
        /// to it by ref, but it is appended last. Sheets hidden from the user (currency lookup,
        /// metadata) have Visible false; only the main and sample sheets turn on DataValidation.
        /// </summary>
        public static ExcelDataSetArray CreateBudgetExcelDataSet(DCTCntx dctCntx)
        {
            var aCntx = dctCntx.Cntx;
            var rtDCT = dctCntx.rtDCT;
            var datasetList = new ExcelDataSetArray();
            // Created here because FillExcelBasicDataNew fills it by ref; it is appended to the
            // list only at the very end.
            var metadataDataSet = DataSetManager.CreateDCTDDataSet(aCntx);
            // Falls back to the model's primary language when the template's PrimaryLanguage is
            // blank or not a known culture; the result sets the language of the currency lookup
            // below.
            var lang = GetPrimaryLanguageCulture(aCntx, rtDCT.PrimaryLanguage);
            AlfaCore.AlfaDataSetColInfo categoryInfo;
            // Only the first detail whose name is exactly "Currency" is flagged. If no detail has
            // that name, the loop below adds no lookup set and the currency column gets no
            // drop-down range.
            var rtCur = rtDCT.RuntimeDataCaptureTemplateDetails
                    .FirstOrDefault(t => t.Name.Equals("Currency"));
            if (rtCur != null)
                rtCur.DontFill = true;
            // Receives the detail flags set above and returns the main data set whose column info
            // is edited in the loop and filled by FillBudgetData later.
            var aDataSet = Utility.FillExcelBasicDataNew(dctCntx, ref datasetList, ref metadataDataSet);
            foreach (var rtDctd in rtDCT.RuntimeDataCaptureTemplateDetails)
            {
                // The flag set above selects the Currency detail for this loop; every other detail
                // is left as FillExcelBasicDataNew built it.
                if (rtDctd.DontFill && rtDctd.Name == "Currency")
                {
                    var comboboxDataSet = new ExcelDataSet();
                    comboboxDataSet.DataValidation = false;
                    comboboxDataSet.Visible = false;
                    var comboboxData = new AlfaStrArray();
                    // Reference rows for the detail, with their ImageProperty text in the chosen
                    // language; the null and count checks below cover an empty or missing result.
                    var comboboxDs1 = GetReferenceImagePropertyDataSet(aCntx, lang, rtDctd);

                    // If the template arguments, the budget or its currency list is null, curBudg
                    // is null and no row is filtered out, so every reference row is offered.
                    var curBudg = dctCntx.rtDCT.DCTARGS?.Budget?.CurrencyList;
                    if (curBudg != null && comboboxDs1 != null && comboboxDs1.Count > 0)
                    {
                        // References to drop are gathered first and removed in a second loop, so
                        // the row collection is not changed while the foreach is enumerating it.
                        // Example: rows for A, B and C with a budget currency list of A and C
                        // leaves A and C in the lookup.
                        List<AlfaReference> toRemove = new List<AlfaReference>();
                        foreach (var item in comboboxDs1.Rows)
                        {
                            if (!curBudg.Contains(item.Reference))
                            {
                                toRemove.Add(item.Reference);
                            }
                        }
                        foreach (var item in toRemove)
                        {
                            comboboxDs1.RemoveRow(item);
                        }
                    }

                    // If filtering removed every row, nothing is copied, comboboxData stays empty
                    // and the currency column gets no range.
                    if (comboboxDs1 != null && comboboxDs1.Count > 0)
                    {
                        comboboxDataSet.ds.Rows.AddRange(comboboxDs1.Rows);
                    }

                    categoryInfo = aDataSet.Info.GetColInfo(rtDctd.Name);
                    // The ImageProperty text of each remaining row becomes one drop-down entry.
                    comboboxData.AddRange(comboboxDataSet.ds.GetColumnStrArray("ImageProperty"));

                    // The lookup set is named after the detail's RefStr and is added to the list
                    // even when it holds no rows.
                    comboboxDataSet.ds.Name = rtDctd.RefStr;
                    datasetList.Add(comboboxDataSet);
                    // The range is replaced only when there is at least one entry; entries are
                    // sorted before they become the range, so the drop-down is alphabetical rather
                    // than in row order.
                    if (!comboboxData.IsNullOrEmpty())
                    {
                        comboboxData.Sort();
                        categoryInfo.Range = comboboxData.GetStringDataSet(true);
                        categoryInfo.Range.Name = rtDctd.Name.GetExcelRangeName();
                        // A detail that allows adhoc creation gets false here; one that does not
                        // gets true.
                        categoryInfo.Range.ThrowValueException = !rtDctd.AllowAdhocCreation;
                    }
                }
            }

            // false fills the main sheet; the call at the sample step passes true. An empty result
            // still gets one blank row, so the sheet always has at least one row.
            FillBudgetData(aCntx, rtDCT, aDataSet, false);
            if (aDataSet.Count == 0)
            {
                aDataSet.AddEmptyRow();
            }

            var excelDataSet = new ExcelDataSet();
            excelDataSet.ds = aDataSet;
            excelDataSet.Visible = true;
            excelDataSet.DataValidation = true;
            datasetList.Add(excelDataSet);

            if(!AlfaReference.IsNullOrEmpty(rtDCT.SampleRecord))
            {
                // An empty copy keeps the main sheet's columns so FillBudgetData can fill it the
                // same way; the first column is removed only after filling, so the fill still sees
                // every column.
                var adata = aDataSet.CreateEmptyCopy(true);
                FillBudgetData(aCntx, rtDCT, adata, true);
                if (adata.Count == 0)
                {
                    adata.AddEmptyRow();
                }
                
                adata.RemoveColumn(0);
                adata.Name = "Sample Data";
                var excelDataSetSample = new ExcelDataSet();
                excelDataSetSample.ds = adata;
                excelDataSetSample.Visible = true;
                excelDataSetSample.DataValidation = true;
                datasetList.Add(excelDataSetSample);
            }

            // The help sheet is always added, whatever the template's stereotype or details.
            var helpDataSet = GetHelpDataSet(aCntx, rtDCT);
            var excelHelpDataSet = new ExcelDataSet();
            excelHelpDataSet.ds = helpDataSet; excelHelpDataSet.Visible = true; excelHelpDataSet.DataValidation = false;
            datasetList.Add(excelHelpDataSet);

            // The parameter sheet appears only when the template stores class-filter parameters;
            // they are held as XML and deserialized into DCTReportParameters first.
            if (!string.IsNullOrWhiteSpace(rtDCT.ClassFilterParams))
            {
                var repPara = rtDCT.ClassFilterParams.XmlDeserialize<DCTReportParameters>();
                var reportParamDataSet = DCTUtility.GetReportParamDataSet(aCntx, repPara);
                reportParamDataSet.Name = "Parameter Settings";
                var excelReportParamDataSet = new ExcelDataSet();
                excelReportParamDataSet.ds = reportParamDataSet; excelReportParamDataSet.Visible = true; excelReportParamDataSet.DataValidation = false;
                datasetList.Add(excelReportParamDataSet);
            }

            // Added last and hidden, so it follows every visible sheet in the returned list.
            var excelMetadataDatasSet = new ExcelDataSet();
            excelMetadataDatasSet.ds = metadataDataSet;
            excelMetadataDatasSet.Visible = false;
            excelMetadataDatasSet.DataValidation = false;
            datasetList.Add(excelMetadataDatasSet);
            return datasetList;

        }

        // Overload method to be able to access this by passing AlfaCntx
        public static AlfaDataSet GetReportDataSetWithParam(IAlfaContext aCntx, RuntimeDataCaptureTemplate rtTemplate)
        {
            // Looks up the report named by the template's ClassFilter and runs it through the
            // context with a fixed 60000 ms (60 second) limit; a mismatch between the stored
            // parameters and the report returns an empty, named data set instead of running it.
            AlfaDataSet reportParamDataSet = null;

            AlfaReport report = aCntx.ModelSource.ReportManager.GetReport(rtTemplate.ClassFilter);
            CustomReportExecutor_WithTimeout aExec = new CustomReportExecutor_WithTimeout();
            //Execute Report without parameters
            if (string.IsNullOrWhiteSpace(rtTemplate.ClassFilterParams))
            {
                // No stored parameters: the report runs with a null parameter collection.
                reportParamDataSet = aCntx.GetReportValueDataSet(report, null, 60000);
            }
            //Execute report with set parameters
            else
            {
                var repPara = rtTemplate.ClassFilterParams.XmlDeserialize<DCTReportParameters>();
                // The stored parameters name a different report than the one being run, so they
                // are not applied. The method logs at INFO level and returns an empty data set
                // carrying the report's name; this path returns before the null check, so it never
                // throws.
                if (!report.Name.Equals(repPara.ReportName))
                {
                    reportParamDataSet = new AlfaDataSet();
                    reportParamDataSet.Name = report.Name;
                    string strLog = DCTErrorMsg.InvalidReportParams;
                    strLog = CommonUtils.GetCurrentMethodName() + strLog.GetExceptionMessage(AlfaExtensions.None);
                    FileHelper.WriteLogs(strLog, aCntx.LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                    return reportParamDataSet;
                }
                else
                {
                    // Parameters stored in the XML are converted to the collection the report call
                    // expects.
                    var col = DCTUtility.GetReportParams(repPara.Parameters);
                    reportParamDataSet = aCntx.GetReportValueDataSet(report, col, 60000);
                }
            }
            // A null result from execution is reported as a timeout, with the report caption
            // translated into the message.
            if(reportParamDataSet == null)
            {
                throw new Exception(string.Format(DCTErrorMsg.ReportTimeOut, Tr.TranslateMM(report.Caption)));
            }
            // The name is set on both the empty and the filled result, so callers always get a
            // data set named after the report.
            reportParamDataSet.Name = report.Name;
            return reportParamDataSet;
        }

        // Overload method to be able to access this by passing AlfaReport, this is for the report execution in DCT screen
        public static AlfaDataSet GetReportDataSetWithParam(
               IAlfaContext aCntx, AlfaReference report, string classFilterParams, int timeinMilliseconds = 60000)
        {
            // Works like the template overload, but takes the report reference and parameter XML
            // directly and runs the report through CustomReportExecutor_WithTimeout against the
            // model source, with a caller-supplied limit that defaults to 60000 ms.
            AlfaDataSet reportParamDataSet = null;
            var alfaReport = aCntx.ModelSource.ReportManager.GetReport(report);
            CustomReportExecutor_WithTimeout aExec = new CustomReportExecutor_WithTimeout();
            //Execute Report without parameters
            if (string.IsNullOrWhiteSpace(classFilterParams))
            {
                // No parameter XML: the report runs with a null parameter collection and the given
                // time limit.
                reportParamDataSet = aExec.ExecuteWithTimeout(aCntx.ModelSource, alfaReport, null, timeinMilliseconds);
            }
            //Execute report with set parameters
            else
            {
                var repPara = classFilterParams.XmlDeserialize<DCTReportParameters>();
                // The XML names a different report, so it is not applied: the mismatch is logged
                // at INFO level and an empty data set named after the report is returned, without
                // the timeout check below.
                if (!alfaReport.Name.Equals(repPara.ReportName))
                {
                    reportParamDataSet = new AlfaDataSet();
                    reportParamDataSet.Name = alfaReport.Name;
                    string strLog = DCTErrorMsg.InvalidReportParams;
                    strLog = CommonUtils.GetCurrentMethodName() + strLog.GetExceptionMessage(AlfaExtensions.None);
                    FileHelper.WriteLogs(strLog, aCntx.LogWriter, QuanoLix.AlfaLogEntryType.INFO, null);
                    return reportParamDataSet;
                }
                else
                {
                    var col = DCTUtility.GetReportParams(repPara.Parameters);
                    // Runs with the converted parameters under the same time limit as the
                    // no-parameter path.
                    reportParamDataSet = aExec.ExecuteWithTimeout(aCntx.ModelSource, alfaReport, col, timeinMilliseconds);
                }
            }
            // A null result from ExecuteWithTimeout is turned into an exception carrying the
            // translated report caption.
            if (reportParamDataSet == null)
            {
                throw new Exception(string.Format(DCTErrorMsg.ReportTimeOut, Tr.TranslateMM(alfaReport.Caption)));
            }
            reportParamDataSet.Name = alfaReport.Name;
            return reportParamDataSet;
        }

        /// <summary>
        /// Returns the report for the given reference from the model's report manager, with no
        /// extra checks.
        /// </summary>
        public static AlfaReport GetReport(IAlfaContext aCntx, AlfaReference report)
        {
            var alfaReport = aCntx.ModelSource.ReportManager.GetReport(report);
            return alfaReport;
        }

        /// <summary>
        /// Builds one help row per template detail: column 0 holds the caption, column 1 the help
        /// text and column 2 the mandatory flag. A template with the "Reference" stereotype gets an
        /// extra first row for itself. In every case a non-blank EditHint on the detail wins;
        /// otherwise the text comes from the class property, release statuses, enum values, role
        /// type, indicator or lifecycle status, depending on the detail's property type, and stays
        /// empty when none is found.
        /// </summary>
        public static AlfaDataSet GetHelpDataSet(IAlfaContext aCntx, RuntimeDataCaptureTemplate dataCaptureTemplate)
        {
            var lang = GetPrimaryLanguageCulture(aCntx, dataCaptureTemplate.PrimaryLanguage);

            var dataSetHelp = DataSetManager.CreateHelpDataSet(aCntx, lang);
            // Parsed property info is used only by the Role case below.
            RDCTPropertyInfoList pInfo = ParseAlfaPropertyInfo(dataCaptureTemplate.RuntimeDataCaptureTemplateDetails);
            List<AlfaProperty> properties = GetBriritorProperties(aCntx, dataCaptureTemplate.Class);
            // Indicator definitions are read once here and searched by the Indicator case for each
            // detail.
            List<DCTIndicatorType> listIndicatorsDefinitions = GetIndicators(aCntx, dataCaptureTemplate.Class, dataCaptureTemplate.ClassStereotype);
            // Lifecycle lookup is done once for the class; the TimeStatus case tolerates a null
            // result.
            var objLCycle = ObjectLifeCycleManager.GetClassLifeCycle(aCntx, dataCaptureTemplate.Class);
            // The template row is added before the detail loop, so it is the first row of the help
            // sheet and is always marked mandatory.
            if (dataCaptureTemplate.Stereotype.Equals("Reference"))
            {
                bool bTrue = true;
                var rowNew = dataSetHelp.AddEmptyRow();
                rowNew.Values[0].Set(dataCaptureTemplate.Caption);
                rowNew.Values[1].Set(dataCaptureTemplate.EditHint);
                rowNew.Values[2].Set(bTrue);
            }
            foreach (RuntimeDataCaptureTemplateDetails dataCaptureTemplateDetail in dataCaptureTemplate.RuntimeDataCaptureTemplateDetails)
            {
                var rowNew = dataSetHelp.AddEmptyRow();
                switch (dataCaptureTemplateDetail.PropertyType)
                {
                    case SupportedPropertyType.String:
                    case SupportedPropertyType.Url:
                        {
                            string strValue = string.Empty;
                            // The property is matched by exact name; if none matches and there is
                            // no EditHint, the help text stays empty.
                            var property = properties.FirstOrDefault(s=>s.Name.Equals(dataCaptureTemplateDetail.Name));
                            if (!string.IsNullOrWhiteSpace(dataCaptureTemplateDetail.EditHint))
                            {
                                strValue = dataCaptureTemplateDetail.EditHint;
                            }
                            else if (property != null)
                            {
                                // The Status property lists its release statuses under its own
                                // hint, one per line. The status definition key is the class name,
                                // plus ":" and the stereotype when one is set, for example
                                // "Project:Internal". With hint "Current state" and statuses Draft
                                // and Released, the text becomes "Current state", "Draft -
                                // <hint>", "Released - <hint>" joined by CRLF.
                                if (property.Name.Equals("Status"))
                                {
                                    strValue = property.Hint?.TrMM(lang.LCID);
                                    var classDef = aCntx.FindClassByName(dataCaptureTemplate.Class).Name;
                                    if (!string.IsNullOrWhiteSpace(dataCaptureTemplate.ClassStereotype))
                                    {
                                        classDef = classDef + ":" + dataCaptureTemplate.ClassStereotype;
                                    }
                                    var releaseStatusDef = aCntx.ReleaseStatusManager.GetReleaseStatusDef(classDef);
                                    List<string> lstValue = new List<string>();
                                    lstValue.Add(strValue);
                                    if (releaseStatusDef != null)
                                    {
                                        foreach (AlfaReleaseStatus item in releaseStatusDef.Statuses)
                                        {
                                            lstValue.Add(item.Name + " - " + item.Hint);
                                        }
                                    }
                                    // If no release status definition is found, the text is just
                                    // the hint on its own line.
                                    strValue = string.Join("\r\n", lstValue);
                                }
                                else if (!string.IsNullOrWhiteSpace(property.EnumInfo))
                                {
                                    List<string> lstValue = new List<string>();
                                    strValue = property.Hint?.TrMM(lang.LCID);
                                    lstValue.Add(strValue);
                                    // Each enum row contributes "value - text" from its first two
                                    // columns, after the property's translated hint.
                                    foreach (var item in CreateEnumDataSet(aCntx, property.EnumInfo, lang.LCID, true, false).Rows)
                                    {
                                        lstValue.Add(item.GetString(0) + " - " + item.GetString(1));
                                    }
                                    strValue = string.Join("\r\n", lstValue);
                                }
                                else if (property.Size > 0)
                                {
                                    strValue = string.Format(ExtensionsTr.Translate("{0} The '{1}' is a {2}  of up to {3} characters.", true), 
                                        property.Hint?.TrMM(lang.LCID), dataCaptureTemplateDetail.Name, property.Type.ToString(),property.Size);
                                }
                                else
                                {
                                    // Same sentence as above without the length clause; the type
                                    // part is the name of the property's value type.
                                    strValue = string.Format(ExtensionsTr.Translate("{0} The {1} is a {2}.", true),
                                        property.Hint?.TrMM(lang.LCID), dataCaptureTemplateDetail.Name, property.Type.ToString());
                                }
                            }
                            rowNew.Values[0].Set(dataCaptureTemplateDetail.Caption);
                            rowNew.Values[1].Set(strValue);
                            rowNew.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                            break;
                        }

                    //Boolean, Integer, Text, StringArray Property
                    case SupportedPropertyType.Boolean:
                    case SupportedPropertyType.Integer:
                    case SupportedPropertyType.Text:
                    case SupportedPropertyType.StringArray:
                        {
                            string strValue = string.Empty;
                            // For these types, unlike String and Url, there is no Status handling
                            // and no size sentence: the text is either the enum list or the
                            // translated hint.
                            var property = properties.FirstOrDefault(s => s.Name.Equals(dataCaptureTemplateDetail.Name));
                            if (!string.IsNullOrWhiteSpace(dataCaptureTemplateDetail.EditHint))
                            {
                                strValue = dataCaptureTemplateDetail.EditHint;
                            }
                            else if (property != null)
                            {
                                if (!string.IsNullOrWhiteSpace(property.EnumInfo))
                                {
                                    List<string> lstValue = new List<string>();
                                    strValue = property.Hint?.TrMM(lang.LCID);
                                    lstValue.Add(strValue);
                                    foreach (var item in CreateEnumDataSet(aCntx, property.EnumInfo, lang.LCID, true, false).Rows)
                                    {
                                        lstValue.Add(item.GetString(0) + " - " + item.GetString(1));
                                    }
                                    strValue = string.Join("\r\n", lstValue);
                                }
                                else
                                {
                                    strValue = property.Hint?.TrMM(lang.LCID);
                                }
                            }
                            rowNew.Values[0].Set(dataCaptureTemplateDetail.Caption);
                            rowNew.Values[1].Set(strValue);
                            rowNew.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                            break;
                        }
                    //Date, DateTime, Real, Time, Email Property
                    case SupportedPropertyType.Date:
                    case SupportedPropertyType.DateTime:
                    case SupportedPropertyType.Real:
                    case SupportedPropertyType.Time:
                    case SupportedPropertyType.Email:
                        {
                            // These types use only the EditHint or the property's translated hint,
                            // with no extra detail.
                            string strValue = string.Empty;
                            var property = properties.FirstOrDefault(s => s.Name.Equals(dataCaptureTemplateDetail.Name));
                            if (!string.IsNullOrWhiteSpace(dataCaptureTemplateDetail.EditHint))
                            {
                                strValue = dataCaptureTemplateDetail.EditHint;
                            }
                            else if (property != null)
                            {
                                strValue = property.Hint?.TrMM(lang.LCID);
                            }
                            rowNew.Values[0].Set(dataCaptureTemplateDetail.Caption);
                            rowNew.Values[1].Set(strValue);
                            rowNew.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                            break;
                        }
                    //Reference Property
                    case SupportedPropertyType.Reference:
                        {
                            string strValue = string.Empty;
                            if (!string.IsNullOrWhiteSpace(dataCaptureTemplateDetail.EditHint))
                            {
                                strValue = dataCaptureTemplateDetail.EditHint;
                            }
                            else
                            {
                                // Here the property is looked up only when there is no EditHint.
                                var property = properties.FirstOrDefault(s => s.Name.Equals(dataCaptureTemplateDetail.Name));
                                if (property != null)
                                {
                                    // Reference properties with the owner or ME default icon get a
                                    // fixed format naming the detail instead of the property hint:
                                    // the owner icon takes the owner format, ME takes the
                                    // own-access format.
                                    if ((property.DefaultIcon == DefaultImageTypes.INT_BRIRITOR_IMAGETYPE_OWNER)
                                        || (property.DefaultIcon == DefaultImageTypes.INT_BRIRITOR_IMAGETYPE_ME))
                                    {
                                        strValue = (property.DefaultIcon == DefaultImageTypes.INT_BRIRITOR_IMAGETYPE_OWNER) ?
                                            string.Format(ExtensionsTr.Translate(DCTConstantsTr.DCTHelpColumnOwnerFormat, true),
                                            dataCaptureTemplateDetail.Name) : string.Format(ExtensionsTr.Translate(DCTConstantsTr.DCTHelpColumnOwnAccessFormat, true),
                                            dataCaptureTemplateDetail.Name);
                                    }
                                    else
                                    {
                                        strValue = property.Hint?.TrMM(lang.LCID);
                                    }
                                }
                            }
                            rowNew.Values[0].Set(dataCaptureTemplateDetail.Caption);
                            rowNew.Values[1].Set(strValue);
                            rowNew.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                            break;
                        }
                    //ReferenceArray Property
                    case SupportedPropertyType.ReferenceArray:
                        {
                            string strValue = string.Empty;
                            if (!string.IsNullOrWhiteSpace(dataCaptureTemplateDetail.EditHint))
                            {
                                strValue = dataCaptureTemplateDetail.EditHint;
                            }
                            else
                            {
                                //get the property name
                                var info = DataCaptureTemplateDetails.ParseReferenceArrayFromName(dataCaptureTemplateDetail.Name);
                                // The property is matched by the name parsed out of the detail
                                // name, while the help text below still uses the full detail name.
                                var property = properties.FirstOrDefault(s => s.Name.Equals(info.PropertyName));
                                if (property != null)
                                {
                                    // OWNERS maps to the owner format and OWNED to the own-access
                                    // format; any other icon falls back to the property hint.
                                    if ((property.DefaultIcon == DefaultImageTypes.INT_BRIRITOR_IMAGETYPE_OWNERS)
                                        || (property.DefaultIcon == DefaultImageTypes.INT_BRIRITOR_IMAGETYPE_OWNED))
                                    {
                                        strValue = (property.DefaultIcon == DefaultImageTypes.INT_BRIRITOR_IMAGETYPE_OWNERS) ?
                                            string.Format(ExtensionsTr.Translate(DCTConstantsTr.DCTHelpColumnOwnerFormat, true),
                                            dataCaptureTemplateDetail.Name) : string.Format(ExtensionsTr.Translate(DCTConstantsTr.DCTHelpColumnOwnAccessFormat, true),
                                            dataCaptureTemplateDetail.Name);
                                    }
                                    else
                                    {
                                        strValue = property.Hint?.TrMM(lang.LCID);
                                    }
                                }
                            }
                            rowNew.Values[0].Set(dataCaptureTemplateDetail.Caption);
                            rowNew.Values[1].Set(strValue);
                            rowNew.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                            break;
                        }
                    case SupportedPropertyType.Role:
                        {
                            string strValue = string.Empty;
                            if (!string.IsNullOrWhiteSpace(dataCaptureTemplateDetail.EditHint))
                            {
                                strValue = dataCaptureTemplateDetail.EditHint;
                            }
                            else
                            {
                                //get the property name
                                var info = pInfo.PropertyInfo[dataCaptureTemplateDetail.Name];
                                // The role type from the parsed property info is resolved to a
                                // class definition, and that instance's Description in the help
                                // language becomes the text.
                                var anoRefClassDef = DBQuery.GetRoleType(aCntx, info.RoleType);
                                strValue = aCntx.GetInstance(anoRefClassDef).GetValueByCulture(aCntx, "Description", lang.LCID);
                            }
                            rowNew.Values[0].Set(dataCaptureTemplateDetail.Caption);
                            rowNew.Values[1].Set(strValue);
                            rowNew.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                            break;
                        }
                    //Indicator Property
                    case SupportedPropertyType.Indicator:
                        {
                            var strValue = string.Empty;
                            if (!string.IsNullOrWhiteSpace(dataCaptureTemplateDetail.EditHint))
                            {
                                strValue = dataCaptureTemplateDetail.EditHint;
                            }
                            else
                            {
                                // Indicators are matched by unique key against the detail name; if
                                // none matches, the text stays empty.
                                var itemIndicator = listIndicatorsDefinitions.FirstOrDefault(s => s.GetUniqueKey().Equals(dataCaptureTemplateDetail.Name));
                                if (itemIndicator != null)
                                {
                                    strValue = aCntx.GetInstance(itemIndicator.Reference).GetValueByCulture(aCntx, "Description", lang.LCID);
                                    // The indicator's Description and its Range value are combined
                                    // through the translated indicator help format.
                                    strValue = string.Format(ExtensionsTr.Translate(DCTConstantsTr.DCTHelpColumnIndicator, true), strValue,
                                        aCntx.GetStrValue(itemIndicator.Reference, "Range"));
                                }
                            }
                            rowNew.Values[0].Set(dataCaptureTemplateDetail.Caption);
                            rowNew.Values[1].Set(strValue);
                            rowNew.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                            break;
                        }
                    case SupportedPropertyType.TimeStatus:
                        {
                            string strValue = string.Empty;
                            if (!string.IsNullOrWhiteSpace(dataCaptureTemplateDetail.EditHint))
                            {
                                strValue = dataCaptureTemplateDetail.EditHint;
                            }
                            else
                            {
                                // The hint of the lifecycle status named by the detail's Property;
                                // a missing lifecycle or status definition gives null. A
                                // LifeCycle_EndDate detail always takes the fixed end-date hint
                                // instead.
                                strValue = objLCycle?.GetObjectStatusDef(dataCaptureTemplateDetail.Property)?.Hint;
                                if (dataCaptureTemplateDetail.Name.Equals("LifeCycle_EndDate"))
                                {
                                    strValue = ExtensionsTr.Tr(DCTConstantsTr.DCTLifeCycleColumnEndDateHint);
                                }
                            }
                            rowNew.Values[0].Set(dataCaptureTemplateDetail.Caption);
                            rowNew.Values[1].Set(strValue);
                            rowNew.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                            break;
                        }
                    default:
                        {
                            // Types without their own case use the EditHint or the property's
                            // translated hint, as the Date group does.
                            string strValue = string.Empty;
                            var property = properties.FirstOrDefault(s => s.Name.Equals(dataCaptureTemplateDetail.Name));
                            if (!string.IsNullOrWhiteSpace(dataCaptureTemplateDetail.EditHint))
                            {
                                strValue = dataCaptureTemplateDetail.EditHint;
                            }
                            else if (property != null)
                            {
                                strValue = property.Hint?.TrMM(lang.LCID);
                            }
                            rowNew.Values[0].Set(dataCaptureTemplateDetail.Caption);
                            rowNew.Values[1].Set(strValue);
                            rowNew.Values[2].Set(dataCaptureTemplateDetail.Mandatory);
                            break;
                        }
                }
            }
            return dataSetHelp;
        }

        /// <summary>
        /// Creates an ALFA_RUNTIME_DCT instance from a design-time template and one
        /// ALFA_RUNTIME_DCT_DETAILS instance per template detail. Values are copied by property
        /// name, using the property list of the runtime class, so only names defined there are read
        /// from the source; null or empty values are skipped. The returned RDCTReference holds the
        /// new runtime template and the detail references in source order.
        /// </summary>
        public static RDCTReference CreateRuntimeTemplate(IAlfaContext aCntx, DataCaptureTemplate dataCaptureTemplate)
        {
            var returnInstance = new RDCTReference();
            AlfaInstance owInstDCT = aCntx.GetInstance(new AlfaReference(dataCaptureTemplate.RefStr));
            AlfaInstance neInst = aCntx.CreateInstance("ALFA_RUNTIME_DCT");
            returnInstance.RDCT = neInst.Reference;
            //Copy the New DCT
            var properties = GetBriritorProperties(aCntx, "ALFA_RUNTIME_DCT");
            // Properties removed here are never copied, even when the source has a value for them.
            RemoveInvalidCopyProperties(properties);
            foreach (var item in properties)
            {
                AlfaValue value = owInstDCT.GetValue(item.Name);
                //If Value is Null/Empty no need to evaluate
                if (AlfaValue.IsNullOrEmpty(value))
                    continue;
                // Reference-array values are added as relations on the new instance; all other
                // types are written with PutValue.
                if (item.Type == AlfaValueType.ReferenceArray)
                {
                    var references = value.GetReferences();
                    aCntx.AddRelations(neInst.Reference, item.Name, references);
                }
                else
                {
                    neInst.PutValue(item.Name, value);
                }
            }            
            // Written after the copy loop, so it overrides any value copied under this name; the
            // runtime template points back to its source template.
            neInst.PutValue("DataCaptureTemplate", owInstDCT.Reference);
            //Copy DCT Details
            foreach (var dataCaptureTemplateDetails in dataCaptureTemplate.DataCaptureTemplateDetails)
            {
                AlfaInstance owInst = aCntx.GetInstance(new AlfaReference(dataCaptureTemplateDetails.RefStr));
                AlfaInstance neInstDetails = aCntx.CreateInstance("ALFA_RUNTIME_DCT_DETAILS");
                //Copy the New DCT
                var nProperties = GetBriritorProperties(aCntx, "ALFA_RUNTIME_DCT_DETAILS");
                // The property list is fetched again for each detail. Unlike the parent copy,
                // detail values of every type, reference arrays included, are written with
                // PutValue.
                RemoveInvalidCopyProperties(nProperties);
                foreach (var item in nProperties)
                {
                    AlfaValue value = owInst.GetValue(item.Name);
                    //If Value is Null/Empty no need to evaluate
                    if (AlfaValue.IsNullOrEmpty(value))
                        continue;
                    neInstDetails.PutValue(item.Name, value);
                }
                // Each runtime detail is linked to the new runtime template, not to the
                // design-time one it was copied from.
                neInstDetails.PutValue("RuntimeDataCaptureTemplate", neInst.Reference);
                returnInstance.RDCTD.Add(neInstDetails.Reference);
            }
            return returnInstance;
        }

        /// <summary>
        /// Copies a template's values and details into the caller's instNDCT and returns that same
        /// instance. If DBQuery.GetDCT finds no template for refDCT, null is returned before
        /// anything is written. The copy gets a unique name from DBQuery, and each source detail
        /// becomes a new ALFA_DCT_DETAILS instance linked to the copy.
        /// </summary>
        public static AlfaInstance CreateDCTCopy(IAlfaContext aCntx, AlfaInstance instNDCT, AlfaReference refDCT)
        {
            AlfaInstance owInstDCT = aCntx.GetInstance(refDCT);
            var orgDCT = DBQuery.GetDCT(aCntx, refDCT);
            if (orgDCT == null)
            {
                return null;
            }
            // The unique name is computed before the copy loop but written after it, so the Name
            // copied from the source is always replaced.
            AlfaStrValue name = DBQuery.GetUniqueDCTName(aCntx, owInstDCT.Reference);
            var DCTProp = GetBriritorProperties(aCntx, "ALFA_DATACAPTURETEMPLATE");
            RemoveInvalidCopyProperties(DCTProp);
            foreach (var item in DCTProp)
            {
                AlfaValue value = owInstDCT.GetValue(item.Name);
                //If Value is Null/Empty no need to evaluate
                if (AlfaValue.IsNullOrEmpty(value))
                    continue;
                instNDCT.PutValue(item.Name, value);
            }

            instNDCT.PutValue("Name", name);

            // Details are enumerated from the template loaded by DBQuery, while their values are
            // read from each detail's own instance.
            foreach (var item in orgDCT.DataCaptureTemplateDetails)
            {
                AlfaInstance owInstDetails = aCntx.GetInstance(new AlfaReference(item.RefStr));
                AlfaInstance neInstDetails = aCntx.CreateInstance("ALFA_DCT_DETAILS");
                //Copy the New DCT
                var detailsProperties = GetBriritorProperties(aCntx, "ALFA_DCT_DETAILS");
                RemoveInvalidCopyProperties(detailsProperties);
                // Properties removed above are never copied. Of the rest, only null or empty
                // values are skipped.
                foreach (var detailItem in detailsProperties)
                {
                    AlfaValue value = owInstDetails.GetValue(detailItem.Name);
                    //If Value is Null/Empty no need to evaluate
                    if (AlfaValue.IsNullOrEmpty(value))
                        continue;
                    neInstDetails.PutValue(detailItem.Name, value);
                }

                // Each copied detail points at the new template, so the source template keeps its
                // own detail set.
                neInstDetails.PutValue("DataCaptureTemplate", instNDCT.Reference);
            }

            return instNDCT;
        }

        /// <summary>
        /// A blank or unknown culture name falls back to the model's primary language, so this
        /// never returns null for bad input. Example: "de-DE" returns that culture; "" returns the
        /// primary language.
        /// </summary>
        public static CultureInfo GetPrimaryLanguageCulture(IAlfaContext aCntx, string cultureName)
        {
            if (string.IsNullOrWhiteSpace(cultureName) || !AlfaUtils.DoesCultureExist(cultureName))
            {
                return AlfaUtils.GetPrimaryLanguage(aCntx.ModelSource);
            }
            return CultureInfo.GetCultureInfo(cultureName);
        }

        /// <summary>
        /// Same check as GetPrimaryLanguageCulture, but returns null instead of a fallback, so
        /// callers must handle null.
        /// </summary>
        public static CultureInfo GetCultureInfoByName(string cultureName)
        {
            if (string.IsNullOrWhiteSpace(cultureName) || !AlfaUtils.DoesCultureExist(cultureName))
            {
                return null;
            }
            return CultureInfo.GetCultureInfo(cultureName);
        }

        /// <summary>
        /// Each culture becomes its Windows three-letter code followed by its native name, in list
        /// order; for example en-US gives "ENU English (United States)".
        /// </summary>
        public static AlfaStrArray GetCultureInfoUIDisplayNames(List<CultureInfo> dataLanguguages)
        {
            return new AlfaStrArray(dataLanguguages.Select(s => s.ThreeLetterWindowsLanguageName + " " + s.NativeName).ToArray());
        }


        #endregion
    }
}
