/*
 * Static helpers behind data capture templates, which exchange model data through spreadsheet
 * files. They turn report parameters into value strings, attribute dictionaries and UI data sets,
 * and they register import and export events with file paths, macros and table-usage lists. They
 * read uploaded sheet rows into ExcelData, resolving reference cells through the ImageProperty
 * column that FillImagePropertyColumn writes on export. Budget and cost templates get their
 * columns from GetBudgetInfo, which fills bucket years that GetCustomAlfaPropForBudget turns into
 * columns. The remaining helpers save template detail rows, filter reports by the classes and
 * properties they use, and build the tree shown in the template view. No state is kept between
 * calls, so every method depends only on its arguments and the context it is passed.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.Events;
using PrideRen;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core.JobSchedule;
using Briritor.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using ITPlanSolution;
using System.Collections.Specialized;
using System.IO;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// Holds only static members, so it has no instance state; callers pass the IAlfaContext in
    /// each call, and results depend on that context.
    /// </summary>
    public class DCTUtility
    {

        /// <summary>
        /// Matches by suffix, so any class name ending in "BusinessSupport" together with the
        /// property "Relevance" returns true, for example "TacticalBusinessSupport" and
        /// "Relevance"; the comparisons are ordinal and case-sensitive, and a null for either
        /// argument returns false.
        /// </summary>
        public static bool IsBusinessSupportedClassProperty(string className, string propertyName)
        {
            if (className == null || propertyName == null)
            {
                return false;
            }
            if (className.EndsWith("BusinessSupport") && propertyName.Equals("Relevance"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the suffix test above, only the two exact names pass; a class named
        /// "StrategicBusinessSupport" returns false here but true in
        /// IsBusinessSupportedClassProperty.
        /// </summary>
        public static bool IsBusinessSupportedClass(string className)
        {
            if (className == null)
            {
                return false;
            }
            if (className.Equals("BusinessSupport") || className.Equals("TacticalBusinessSupport"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a fresh map definition from the context on every call and returns the relevance
        /// values it lists.
        /// </summary>
        public static AlfaStrArray GetRelevance(IAlfaContext aCntx)
        {
            return ITMapDef.CreateMapDef(aCntx).GetRelevanceValues();
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name; the first data set with that name wins and
        /// null is returned when none matches, so callers must check the result.
        /// </summary>
        public static AlfaDataSet GetDateSet(AlfaDataSetArray datasets, string name)
        {
            foreach (AlfaDataSet dataSet in datasets)
            {
                if (dataSet.Name.Equals(name))
                {
                    return dataSet;
                }
            }
            return null;
        }

        /// <summary>
        /// Formats each parameter as the text a report expects: Boolean becomes "0" or "1", date,
        /// string and reference values are wrapped in single quotes, and numbers pass through
        /// unchanged.
        /// </summary>
        public static NameValueCollection GetReportParams(List<DCTReportParameter> parameters)
        {
            NameValueCollection reportParams = new NameValueCollection();
            foreach (DCTReportParameter parameter in parameters)
            {
                string value = string.Empty;
                // Types not listed fall to the default branch, keeping the empty string, so the
                // parameter is still added with no value.
                switch (parameter.Type)
                {
                    case AttributeType.Boolean:
                        // The comparison is case-sensitive, so only null, whitespace or exactly
                        // "False" give "0"; "false" or "no" give "1".
                        if (string.IsNullOrWhiteSpace(parameter.Value) || parameter.Value.Equals("False"))
                        {
                            value = "0";
                        }
                        else
                        {
                            value = "1";
                        }
                        break;
                    case AttributeType.Date:
                    case AttributeType.String:
                    case AttributeType.DateTime:
                    case AttributeType.Reference:
                        // For example a string value abc is sent as 'abc'; the value is inserted
                        // as it stands, so quotes inside it are not escaped.
                        value = $"'{parameter.Value}'";
                        break;
                    case AttributeType.Integer:
                    case AttributeType.Real:
                        value = parameter.Value;
                        break;
                    default:
                        break;
                }
                // NameValueCollection.Add keeps repeated names and joins their values with a
                // comma, so two parameters with the same name become one entry such as "1,0".
                reportParams.Add(parameter.Name, value);
            }
            return reportParams;
        }

        /// <summary>
        /// Builds one GenericAttribute per supported report parameter, keyed by the parameter name,
        /// which serves as both display name and TechName.
        /// </summary>
        public static AlfaCore.GenericAttributeDictionary GetReportParams(List<AlfaReportParamInfo> reportParams)
        {
            AlfaCore.GenericAttributeDictionary parameters = new AlfaCore.GenericAttributeDictionary();
            foreach (AlfaReportParamInfo reportParam in reportParams)
            {
                // Parameters whose type is not in DCTReportParameters.SupportedParameterTypes are
                // skipped entirely, so they appear in neither the dictionary nor the UI data set
                // built below.
                var supportedType = DCTReportParameters.SupportedParameterTypes.Contains(reportParam.ParamType);
                if (!supportedType)
                {
                    continue;
                }
                GenericAttribute property = new GenericAttribute(reportParam.ParamName)
                {
                    TechName = reportParam.ParamName,
                };
                // Both Date and DateTime report parameters map to the Date attribute type; a type
                // with no case leaves property.Type at whatever GenericAttribute sets by default.
                switch (reportParam.ParamType)
                {
                    case QuanoLix.AlfaValueType.Boolean:
                        property.Type = AlfaCore.AttributeType.Boolean;
                        break;
                    case QuanoLix.AlfaValueType.Date:
                    case QuanoLix.AlfaValueType.DateTime:
                        property.Type = AlfaCore.AttributeType.Date;
                        break;
                    case QuanoLix.AlfaValueType.Integer:
                        property.Type = AlfaCore.AttributeType.Integer;
                        break;
                    case QuanoLix.AlfaValueType.Real:
                        property.Type = AlfaCore.AttributeType.Real;
                        break;
                    case QuanoLix.AlfaValueType.Reference:
                        property.Type = AlfaCore.AttributeType.String;
                        break;
                    case QuanoLix.AlfaValueType.Unknown:
                        property.Type = AlfaCore.AttributeType.Reference;
                        break;
                    case QuanoLix.AlfaValueType.String:
                        property.Type = AlfaCore.AttributeType.DateTime;
                        break;
                    default:
                        break;
                }
                parameters.Add(property.TechName, property);
            }
            return parameters;
        }

        /// <summary>
        /// Produces the editable parameter grid: one row per supported parameter, with the name in
        /// column 0 and an initial value in column 1.
        /// </summary>
        public static AlfaDataSet GetReportParamUIDataSet(List<AlfaReportParamInfo> reportParams)
        {
            AlfaDataSet reportparameterUIdataSet = DataSetManager.CreateReportUIParamDataSet();
            foreach (AlfaReportParamInfo reportParam in reportParams)
            {
                var supportedType = DCTReportParameters.SupportedParameterTypes.Contains(reportParam.ParamType);
                if (!supportedType)
                {
                    continue;
                }
                var dataRow = reportparameterUIdataSet.AddEmptyRow();
                dataRow.Values[0].Set(reportParam.ParamName);
                switch (reportParam.ParamType)
                {
                    // Only Boolean parameters get a starting value, false, so the grid shows a
                    // checkbox state; every other type leaves column 1 empty for the user to fill.
                    case QuanoLix.AlfaValueType.Boolean:
                        AlfaValue attType = new AlfaBoolValue(false);
                        dataRow.Values[1].Set(attType);
                        break;

                    case QuanoLix.AlfaValueType.Date:
                        break;
                    case QuanoLix.AlfaValueType.DateTime:
                        break;
                    case QuanoLix.AlfaValueType.Integer:
                        break;
                    case QuanoLix.AlfaValueType.Real:
                        break;
                    case QuanoLix.AlfaValueType.Reference:
                        break;
                    case QuanoLix.AlfaValueType.Unknown:
                        break;
                    case QuanoLix.AlfaValueType.String:
                        break;
                    default:
                        break;
                }
            }
            return reportparameterUIdataSet;
        }

        /// <summary>
        /// Calls UpdateReportParamCaption first so each parameter's Hint is refreshed from the
        /// report's view before it is copied into column 2; the rows hold name, value and hint in
        /// that order.
        /// </summary>
        public static AlfaDataSet GetReportParamDataSet(IAlfaContext aCntx, DCTReportParameters dctReportParameters)
        {
            AlfaDataSet dsParams = DataSetManager.CreateReportParamDataSet();
            UpdateReportParamCaption(aCntx, dctReportParameters);
            foreach (var param in dctReportParameters.Parameters)
            {
                var dtrow = dsParams.AddEmptyRow();
                dtrow.Values[0].Set(param.Name);
                dtrow.Values[1].Set(param.Value);
                dtrow.Values[2].Set(param.Hint);
            }
            return dsParams;
        }

        /// <summary>
        /// Copies caption and hint from the report's view controls onto the parameters, matching
        /// each parameter's Name to a control name. It does nothing when there are no parameters,
        /// no report name, no such report or no view definition.
        /// </summary>
        public static void UpdateReportParamCaption(IAlfaContext aCntx, DCTReportParameters dctReportParameters)
        {
            AlfaReport report = null;
            bool isReportValid = false;
            if (dctReportParameters == null || dctReportParameters.Parameters == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(dctReportParameters.ReportName))
            {
                report = aCntx.ModelSource.ReportManager.GetReport(dctReportParameters.ReportName);
                if (report != null && report.ViewDef != null)
                {
                    isReportValid = true;
                }
            }
            if (!isReportValid)
            {
                return;
            }

            foreach (var param in dctReportParameters.Parameters)
            {
                AlfaControlDef srcControl = null;

                if (isReportValid)
                {
                    // When no control has the parameter's name, the null-conditional operators set
                    // Caption and Hint to null, overwriting any text the parameter held before.
                    srcControl = report.ViewDef.FindControl(param.Name);
                    param.Caption = srcControl?.Caption;
                    param.Hint = srcControl?.Hint;
                }
            }

        }

        /// <summary>
        /// Asynchronous execution is allowed when the alias runs jobs as events; otherwise it needs
        /// both a server alias and an application server that has RunAdif enabled.
        /// </summary>
        public static bool IsSupportedAsync(IAlfaContext aCntx)
        {

            // This flag is checked first, so it wins even when no server alias is configured.
            if (aCntx.ModelSource.Alias.ExecuteJobAsEvent)
            {
                return true;
            }

            if (aCntx.ModelSource.ServerAlias == null)
            {
                return false;
            }
            if (!aCntx.ModelSource.Alias.ApplicationServer.RunAdif)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Follows the chain template, latest runtime record, its IDOC document, and the instance
        /// behind it. The method returns Empty as soon as any link is missing, so a non-empty
        /// result refers to an instance that GetInstance could load.
        /// </summary>
        public static AlfaReference GetLatestExcelFile(IAlfaContext aCntx, AlfaReference refDCT)
        {
            AlfaReference lExcel = AlfaReference.Empty;
            AlfaReference latestRDCT = DCTDBQuery.GetLatestRDCT(aCntx, refDCT);
            if (AlfaReference.IsNullOrEmpty(latestRDCT))
            {
                return lExcel;
            }
            lExcel = aCntx.GetRefValue(latestRDCT, "IDOC");
            if (AlfaReference.IsNullOrEmpty(lExcel))
            {
                return lExcel;
            }
            AlfaInstance instance = aCntx.GetInstance(lExcel);
            if (instance == null)
            {
                return AlfaReference.Empty;
            }
            return lExcel;
        }

        /// <summary>
        /// Sends all the given templates to one query and returns the DATACAPTURETEMPLATE column of
        /// the rows found, that is, the templates whose latest runtime record carries an exported
        /// document.
        /// </summary>
        public static List<AlfaReference> GetDCTWithLatestExportedIdoc(IAlfaContext aCntx, List<AlfaReference> dctRefs)
        {
            AlfaDataSet dsDCT = DCTDBQuery.GetLatestRDCTWithIdoc(aCntx, dctRefs);
            return dsDCT.GetColumnRefArray("DATACAPTURETEMPLATE").ToList();
        }

        /// <summary>
        /// Registers a deferred import event for an uploaded file, using the "DCTImport" scheme;
        /// the event runs later through the event manager rather than in this call.
        /// </summary>
        public static void CreateDCTImportEvent(IAlfaContext aCntx, AlfaReference dct, AlfaReference rdct, string filePath)
        {
            ADIF_Scheme scheme = ADIF_SchemeManager.ReadScheme(aCntx, "DCTImport");
            var eventTemplate = new AEMF_AdifImportEventTemplate();
            eventTemplate.Scheme = scheme.Name;
            eventTemplate.Name = scheme.Name;
            eventTemplate.ConnectionType = AEMF_EventTemplate.ConnectionTypes.None;
            eventTemplate.FinishingMode = AEMF_EventTemplate.FinishingModes.FinishAfterDispatch;
            eventTemplate.SupportResulFeedback = true;
            eventTemplate.State = DefStates.Active;
            eventTemplate.ExecuteImmediately = false;
            eventTemplate.DeleteImportFile = true;

            // The file is uploaded into the IDOC temporary area first, and the event receives the
            // document node's path, not the original local filePath.
            AlfaReference refDoc = JSUtility.UploadIntoIDOCTemp(aCntx, filePath);
            string path = aCntx.ModelSource.DocManager.GetNodeInfoFromRef(refDoc).Path;
            eventTemplate.DeleteImportFile = true;
            eventTemplate.FileName = path;
            Dictionary<string, string> macros = new Dictionary<string, string>();
            // The runtime record reference is passed as a macro so that the import scheme can
            // attach its results to that record.
            macros.Add("@RDCTReference", $"{rdct}");
            List<TableUsage> tablesToBeUsed = AlfaTableUsageManager.GetTableUsage(aCntx, dct);
            // An import writes data, so only the non-read table usages of the template are
            // declared for the event; the export method below keeps the opposite subset.
            tablesToBeUsed.RemoveAll(t => t.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Read);
            DatabaseTablesUsage AlfaTableUsage = AlfaTableUsageManager.GetAlfaTableUsage(tablesToBeUsed);
            eventTemplate.TablesUsage.Add(AlfaTableUsage);
            // The trigger type DATA_CAPTURE ties the event to template processing; the template
            // reference is the event's subject, and the date and numeric arguments are left at
            // their defaults.
            aCntx.ModelSource.EventManager.RegisterEvent(eventTemplate, dct, null, null, macros, "", new DateTime(), 0, EventTriggerTypes.DATA_CAPTURE);
        }

        public static void CreateDCTExportEvent(IAlfaContext aCntx, AlfaReference dct)
        {
            ADIF_Scheme scheme = ADIF_SchemeManager.ReadScheme(aCntx, "DCTExport");
            var eventTemplate = new AEMF_AdifExportEventTemplate();
            eventTemplate.Scheme = scheme.Name;
            eventTemplate.Name = scheme.Name;
            eventTemplate.ConnectionType = AEMF_EventTemplate.ConnectionTypes.None;
            eventTemplate.FinishingMode = AEMF_EventTemplate.FinishingModes.FinishAfterDispatch;
            eventTemplate.SupportResulFeedback = true;
            eventTemplate.WithoutCommit = true;
            eventTemplate.ExecuteImmediately = false;
            eventTemplate.State = DefStates.Active;
            var dctRef = $"{dct}";

            // When the template names an IDOC location, the export folder is that location's PATH
            // value; otherwise FolderPath is not set here.
            AlfaReference idocPath = aCntx.GetRefValue(dct, "IDocLocation");
            if (!AlfaReference.IsNullOrEmpty(idocPath))
            {
                eventTemplate.FolderPath = aCntx.GetStrValue(idocPath, "PATH");
            }

            Dictionary<string, string> macros = new Dictionary<string, string>();
            macros.Add("@DCTReference", dctRef);
            List<TableUsage> tablesToBeUsed = AlfaTableUsageManager.GetTableUsage(aCntx, dct);
            // Keeps only the Read usages, the inverse of the filter in CreateDCTImportEvent, since
            // an export only reads model tables.
            tablesToBeUsed.RemoveAll(t => !(t.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Read));
            DatabaseTablesUsage AlfaTableUsage = AlfaTableUsageManager.GetAlfaTableUsage(tablesToBeUsed);
            eventTemplate.TablesUsage.Add(AlfaTableUsage);
            aCntx.ModelSource.EventManager.RegisterEvent(eventTemplate, dct, null, null, macros, "", new DateTime(), 0, EventTriggerTypes.DATA_CAPTURE);
        }

        /// <summary>
        /// Returns the download string of the status record's IDOC document, or an empty string
        /// when the status reference is empty or has no document.
        /// </summary>
        public static string DownloadStatusReportExcel(IAlfaContext Cntx, AlfaReference status)
        {
            if (AlfaReference.IsNullOrEmpty(status))
            {
                return string.Empty;
            }
            var iDocRef = Cntx.GetRefValue(status, "IDOC");
            return DownloadIDOCFile(iDocRef);
        }

        /// <summary>
        /// Returns a download string in the form "IDocument:" followed by the reference text; an
        /// empty reference gives an empty string, which callers can treat as nothing to download.
        /// </summary>
        public static string DownloadIDOCFile(AlfaReference iDocRef)
        {
            if (AlfaReference.IsNullOrEmpty(iDocRef))
            {
                return string.Empty;
            }
            return $"IDocument:{iDocRef}";
        }

        /// <summary>
        /// Turns each status detail row into a DCTStatusDetails object with its row reference,
        /// OPERATION text and OBJECTS reference array; no rows give an empty array, not null.
        /// </summary>
        public static DCTStatusDetailArray GetDCTStatusDetails(IAlfaContext aCntx, AlfaReference dctStatusRef)
        {
            DCTStatusDetailArray dctStatusDetails = new DCTStatusDetailArray();
            AlfaDataSet ds = DCTDBQuery.GetDCTStatusDetails(aCntx, dctStatusRef);
            if (ds.Count == 0)
            {
                return dctStatusDetails;
            }
            for (int i = 0; i < ds.Count; i++)
            {
                DCTStatusDetails detail = new DCTStatusDetails();
                detail.Reference = ds[i].Reference;
                detail.Operation = ds.GetString(i, "OPERATION");
                detail.Objects = ds.GetRefArray(i, "OBJECTS");
                dctStatusDetails.Add(detail);
            }
            return dctStatusDetails;
        }

        /// <summary>
        /// Flattens the status details into one UI row per affected object. A detail with three
        /// objects yields three rows sharing its Reference and Operation, and a detail with no
        /// objects yields none.
        /// </summary>
        public static AlfaDataSet GetSCTStatusDetailsUIDataSet(IAlfaContext aCntx, AlfaReference dctStatusRef)
        {
            DCTStatusDetailArray dctStatusDetails = GetDCTStatusDetails(aCntx, dctStatusRef);
            AlfaDataSet ds = DataSetManager.CreateDCTStatusDetailsDataSet();

            foreach (var statusDetails in dctStatusDetails)
            {
                var references = statusDetails.Objects;
                foreach (AlfaReference reference in references)
                {
                    var newRow = ds.AddEmptyRow();
                    newRow.Reference = statusDetails.Reference;
                    newRow.Values[0].Set(statusDetails.Operation);
                    // The image is the object's display image text; when the model source returns
                    // no image the cell is set to null.
                    string img = aCntx.ModelSource.GetRefImage(reference)?.Image;
                    newRow.Values[1].Set(img);
                }
            }

            return ds;
        }

        /// <summary>
        /// Adds the reverse relation named by the property's BackReference from `from` to `to`. It
        /// returns false only when both references are equal, so an object is never linked to
        /// itself, and returns true when nothing is done because the name or a reference is empty.
        /// </summary>
        public static bool InsertBackReference(IAlfaContext aCntx, AlfaProperty alfaProperty, AlfaReference from, AlfaReference to)
        {
            bool result = true;
            if (!string.IsNullOrWhiteSpace(alfaProperty.BackReference) && !AlfaReference.IsNullOrEmpty(from) && !AlfaReference.IsNullOrEmpty(to))
            {
                if (from.Equals(to))
                {
                    result = false;
                    return result;
                }
                aCntx.AddRelation(from, alfaProperty.BackReference, to);
            }
            return result;
        }

        /// <summary>
        /// Moves the back relation when the property value on `to` changes: if `from` already
        /// equals the current value nothing happens, otherwise the relation from the old owner is
        /// removed before the new one is added.
        /// </summary>
        public static bool UpdateBackReference(IAlfaContext aCntx, AlfaProperty alfaProperty, AlfaReference from, AlfaReference to)
        {
            //from is the actual value
            var oldValue = aCntx.GetRefValue(to, alfaProperty.Name);
            if (from.Equals(oldValue))
            {
                //To does not have to be changed the value is same
                return true;
            }

            // The removal runs before the checks below, so the old relation is dropped even when
            // the new `from` is empty and no relation is added afterwards.
            if (!AlfaReference.IsNullOrEmpty(oldValue))
            {
                aCntx.RemoveRelation(oldValue, alfaProperty.BackReference, to);
            }

            bool result = true;
            if (!string.IsNullOrWhiteSpace(alfaProperty.BackReference) && !AlfaReference.IsNullOrEmpty(from) && !AlfaReference.IsNullOrEmpty(to))
            {
                if (from.Equals(to))
                {
                    result = false;
                    return result;
                }
                aCntx.AddRelation(from, alfaProperty.BackReference, to);
            }
            return result;
        }

      

        /// <summary>
        /// Looks up the template detail named "From" and returns the export column whose header
        /// equals that detail's caption; -1 means the template has no such detail.
        /// </summary>
        public static int GetInformationFlowFromIndex(RuntimeDataCaptureTemplate rtDCT,AlfaDataSet dsExport)
        {
            RuntimeDataCaptureTemplateDetails dctExcelDetails = null;
            dctExcelDetails = rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(s=>s.Name.Equals("From"));
            if (dctExcelDetails != null)
            {
                return dsExport.GetColIndex(dctExcelDetails.Caption);
            }
            return -1;
        }

        /// <summary>
        /// Same lookup as GetInformationFlowFromIndex for the detail named "To";
        /// UpdateInformationFlowToFromOwner treats a negative result as "column absent".
        /// </summary>
        public static int GetInformationFlowToIndex(RuntimeDataCaptureTemplate rtDCT, AlfaDataSet dsExport)
        {
            RuntimeDataCaptureTemplateDetails dctExcelDetails = null;
            dctExcelDetails = rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(s => s.Name.Equals("To"));
            if (dctExcelDetails != null)
            {
                return dsExport.GetColIndex(dctExcelDetails.Caption);
            }
            return -1;
        }

        /// <summary>
        /// Fills the From or To end of an information flow with the owner reference only when the
        /// row left that end blank. For example, with the property FromOwner and an empty From
        /// cell, From is set to alfaReference; a -1 index counts as blank, so From is filled too.
        /// </summary>
        public static void UpdateInformationFlowToFromOwner(AlfaDataSetRow row, AlfaProperty alfaProperty, int fromIndex, int toIndex, AlfaInstance alfaInstance, AlfaReference alfaReference)
        {
            string strFrom = string.Empty;
            string strTo = string.Empty;
            if (fromIndex > -1)
            {
                strFrom = row.GetString(fromIndex);
            }
            if (toIndex > -1)
            {
                strTo = row.GetString(toIndex);
            }

            if (alfaProperty.Name.Equals("FromOwner") && string.IsNullOrWhiteSpace(strFrom))
            {
                alfaInstance.PutValue("From", alfaReference);
            }
            else if (alfaProperty.Name.Equals("ToOwner") && string.IsNullOrWhiteSpace(strTo))
            {
                alfaInstance.PutValue("To", alfaReference);
            }
        }

        /// <summary>
        /// CultureInfo's constructor throws CultureNotFoundException for an unknown culture id or
        /// name, in which case neither culture is changed. Otherwise the metamodel and data
        /// cultures are set to the same LCID.
        /// </summary>
        public static void ChangeCulture(IAlfaContext Cntx, int iCulture)
        {
            CultureInfo culture = new CultureInfo(iCulture);
            Cntx.ModelSource.SetMMCulture(culture.LCID);
            Cntx.ModelSource.SetDataCulture(culture.LCID);
        }

        public static void ChangeCulture(IAlfaContext Cntx, string cultureName)
        {
            CultureInfo culture = new CultureInfo(cultureName);
            Cntx.ModelSource.SetMMCulture(culture.LCID);
            Cntx.ModelSource.SetDataCulture(culture.LCID);
        }

        /// <summary>
        /// Adds the ImageProperty column to the export sheet and fills it per row with the values
        /// of the class's image properties joined by spaces. ReadExcel later looks up reference
        /// cells by this column, so its text acts as the row's lookup key.
        /// </summary>
        public static void FillImagePropertyColumn(DCTCntx dctCntx)
        {
            DataSetManager.AddImagePropertyColumn(dctCntx.ExcelInfo.dsExport);

            var dctClass = dctCntx.rtDCT.Class;
            var dctClassStereoType = dctCntx.rtDCT.ClassStereotype;

            List<AlfaProperty> lsPropertes = dctCntx.oPropArray;
            AlfaDataSet ds = dctCntx.ExcelInfo.dsExport;

            // With a fixed stereotype on the template the image property list is the same for all
            // rows and is fetched once; otherwise it is fetched per row from that row's Stereotype
            // cell.
            bool isStereoTypeSet = !string.IsNullOrWhiteSpace(dctCntx.rtDCT.ClassStereotype);
            string imageProperties = string.Empty;
            if (isStereoTypeSet)
            {
                imageProperties = Utility.GetImageProperties(dctCntx.Cntx, dctClass, dctClassStereoType);
            }

            var stereoIndex = ds.GetColIndex("Stereotype");
            var propertyIndex = ds.GetColIndex("ImageProperty");

            foreach (AlfaDataSetRow row in ds.Rows)
            {
                if (!isStereoTypeSet)
                {
                    // Without a Stereotype column the template's own blank stereotype is used for
                    // every row.
                    if (stereoIndex > -1)
                    {
                        dctClassStereoType = row.GetString(stereoIndex, false);
                    }
                    imageProperties = Utility.GetImageProperties(dctCntx.Cntx, dctClass, dctClassStereoType);
                }

                List<string> imageRule = new AlfaStrArray();
                // The image property list is comma-separated; with "Name,Version" and cells "CRM"
                // and "2.0" the row gets "CRM 2.0". Names without a template detail, or whose
                // caption is not a column, are skipped without leaving a gap.
                imageRule.AddRange(imageProperties.Split(','));
                AlfaStrArray values = new AlfaStrArray();
                foreach (var property in imageRule)
                {
                    AlfaProperty alfaProperty = lsPropertes.FirstOrDefault(s => s.Name.Equals(property));

                    var detailItem = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(s => s.Name.Equals(property));
                    if (detailItem != null)
                    {
                        var index = ds.GetColIndex(detailItem.Caption);
                        if (index >= 0)
                        {
                            string cellValue = row.GetString(index, false);
                            values.Add(cellValue);
                        }
                    }
                }
                var value = string.Join(" ", values);
                row.Values[propertyIndex].Set(value);
            }
        }

        /// <summary>
        /// Deletes the role instance of each entry; an empty list deletes nothing.
        /// </summary>
        public static void DeletePersonRole(IAlfaContext aCntx, List<PersonRoleInfo> userRoleInfo)
        {
            foreach (var role in userRoleInfo)
            {
                aCntx.DeleteInstance(role.RoleRef);
            }
        }

        /// <summary>
        /// Same as DeletePersonRole for organisation roles: one DeleteInstance call per RoleRef.
        /// </summary>
        public static void DeleteOrgaRole(IAlfaContext aCntx, List<OrgRoleInfo> orgsRols)
        {
            foreach (var orgRol in orgsRols)
            {
                aCntx.DeleteInstance(orgRol.RoleRef);
            }
        }

        /// <summary>
        /// Report categories configured for the DataCaptureTemplates use case in report scope;
        /// GetDCTReportArray loads reports from these.
        /// </summary>
        public static AlfaStrArray GetDataCaptureReportCategories(IAlfaContext aCntx)
        {
            return MMUseCaseManager.GetCategories(aCntx.ModelSource, MMUseCaseManager.UseCases.DataCaptureTemplates, MMUseCaseManager.Scopes.Report);
        }

        public static ExReportArray GetDCTReportArray(IAlfaContext aCntx)
        {
            AlfaStrArray dctCategories = GetDataCaptureReportCategories(aCntx);
            // The CLASS_PROP_USAGE_INFO extension is requested so that each report carries the
            // ClassPropertiesUsageInfo that the filtering overload of GetDCTReportArray reads.
            List<string> extensions = new List<string>() { "CLASS_PROP_USAGE_INFO" };
            return aCntx.GetReports(dctCategories, extensions);
        }

        public static AlfaDataSet GetDCTReportDataSet(IAlfaContext aCntx, ref ExReportArray dctReportArray)
        {
            // Loads the report array only when the caller has none and hands it back through ref,
            // so later calls can reuse it without loading again.
            dctReportArray = dctReportArray ?? GetDCTReportArray(aCntx);
            return dctReportArray.GetReportDataSet(true);
        }

        /// <summary>
        /// Filters the reports by class properties and condition, then adds the None and All
        /// entries that the UI offers as choices.
        /// </summary>
        public static AlfaDataSet GetDCTUIReportDataSet(IAlfaContext aCntx, ExReportArray dctReportArray, System.Collections.Generic.Dictionary<string, List<string>> class_prop, Condition condition)
        {
            AlfaDataSet dsReports = GetDCTReportArray(dctReportArray, class_prop, condition).GetReportDataSet(true);
            return GetUIReportDataSet(aCntx, dsReports);
        }

        public static AlfaDataSet GetUIReportDataSet(IAlfaContext aCntx, AlfaDataSet dsReports)
        {
            if (dsReports == null)
            {
                return dsReports;
            }
            // A blank first cell marks an empty leading row; it is removed so that it does not sit
            // beside the None row inserted below.
            if (dsReports.Rows != null && dsReports.Rows.Count > 0 && string.IsNullOrWhiteSpace(dsReports.Rows[0].GetString(0, false)))
            {
                dsReports.Rows.RemoveAt(0);
            }
            AlfaDataSetRowArray rows = new AlfaDataSetRowArray();

            // None goes to position 0 and All to position 1, so both lead the list, shown as "--
            // caption --" in the translated text.
            AlfaDataSetRow none = dsReports.InsertRow(0);
            none[0].Set(CustomReport.None).TranslatedDatum = $"-- {ExtensionsTr.Tr(CustomReport.None)} --";
            AlfaDataSetRow all = dsReports.InsertRow(1);
            all[0].Set(CustomReport.All).TranslatedDatum = $"-- {ExtensionsTr.Tr(CustomReport.All)} --";
            rows.Add(none);
            rows.Add(all);
            // Only the two inserted rows are passed, so only they receive dummy instance
            // references; the report rows keep theirs.
            aCntx.CreatePveDummyInstanceRowReference(rows);
            return dsReports;
        }


        /// <summary>
        /// Builds the column definitions of a budget template. Cost gives owner, cost type and one
        /// column per bucket year; ProjectCost gives project, cost type and either monthly or
        /// yearly columns. A currency column is added only when more than one currency exists.
        /// </summary>
        public static List<AlfaProperty> GetCustomAlfaPropForBudget(IAlfaContext aCntx, BudgetCntx budgetCntx)
        {
            List<AlfaProperty> lsProperties = new List<AlfaProperty>();
            // Without budget information no columns are built; GetBudgetInfo always returns an
            // object, so this case arises when the context was filled some other way.
            if (budgetCntx.BudgetInfo == null)
            {
                return lsProperties;
            }

            AlfaClass bValue = aCntx.ModelSource.FindClassByName("BudgetValue");
            List<int> buckets = budgetCntx.BudgetInfo.Buckets;
            List<string> supportedTypeInfo = BudgetValue.GetSupportedTypeInfo(budgetCntx.DCTStereotype);

            AlfaProperty pCostType = AlfaClassUtils.CreateAlfaPropertyCopy(bValue.GetProperty("MonetaryType"));
            pCostType.Caption = "CostType";
            pCostType.Mandatory = true;

            AlfaProperty pProperty;

            switch (budgetCntx.DCTStereotype)
            {
                case "Cost":
                    AlfaProperty pOwner = AlfaClassUtils.CreateAlfaPropertyCopy(bValue.GetProperty("Owner"));
                    pOwner.Mandatory = true;
                    // The owner column accepts only the class types supported for this stereotype;
                    // entries of the copied TypeInfo that are not in that list are removed.
                    pOwner.TypeInfo.RemoveAll(s => !supportedTypeInfo.Contains(s));
                    lsProperties.Add(pOwner);
                    pCostType.TypeInfo.RemoveAll(s => !s.Equals("CostType"));
                    lsProperties.Add(pCostType);
                    // Each bucket is a year number used as both name and caption; the columns are
                    // optional Real values.
                    foreach (var bucket in buckets)
                    {
                        pProperty = new AlfaProperty();
                        pProperty.Name = bucket.ToString();
                        pProperty.Type = QuanoLix.AlfaValueType.Real;
                        pProperty.Caption = bucket.ToString();
                        pProperty.Mandatory = false;
                        pProperty.Hint = "1";
                        lsProperties.Add(pProperty);
                    }
                    break;
                case "ProjectCost":
                    AlfaProperty pProject = AlfaClassUtils.CreateAlfaPropertyCopy(bValue.GetProperty("Owner"));
                    pProject.Mandatory = true;
                    pProject.Caption = "Project";
                    pProject.TypeInfo.RemoveAll(s => !"Project".Equals(s));
                    lsProperties.Add(pProject);
                    // The cost-type column for projects is narrowed to the single monetary type
                    // chosen in the budget context.
                    pCostType.TypeInfo.RemoveAll(s => !s.Equals(budgetCntx.MonetaryType));
                    lsProperties.Add(pCostType);

                    switch (budgetCntx.ProjectCostDefType)
                    {
                        case "BusinessCase":
                            // For business cases the project column gets the fixed name "Project";
                            // it keeps the Owner name in the other project cost types.
                            pProject.Name = "Project";
                            pProject.Hint = "1";
                            break;
                        case "CashoutPlanning":
                            MonetaryManagerDef monetaryDef = MonetaryManagerDef.GetDefinition(aCntx);
                            // Monthly columns come from the fiscal year and the fiscal-year start
                            // month and day of the monetary definition; the dictionary key is the
                            // column name and its value the caption.
                            var monthlyBucketProperties = Budget.GetMonthlyBucketProperties(budgetCntx.FiscalYear, monetaryDef.FiscalYearDef.Month, monetaryDef.FiscalYearDef.Day);
                            foreach (var prop in monthlyBucketProperties.Keys)
                            {
                                pProperty = new AlfaProperty();
                                pProperty.Name = prop;
                                pProperty.Type = QuanoLix.AlfaValueType.Real;
                                pProperty.Caption = monthlyBucketProperties[prop];
                                pProperty.Mandatory = false;
                                pProperty.Hint = "1";
                                lsProperties.Add(pProperty);
                            }
                            break;
                    }

                    // Cashout planning already has monthly columns, so yearly columns are added
                    // only for the other project cost types, with captions such as "FY" followed
                    // by the year number.
                    if (buckets != null && !"CashoutPlanning".Equals(budgetCntx.ProjectCostDefType))
                    {
                        foreach (var bucket in buckets)
                        {
                            pProperty = new AlfaProperty();
                            pProperty.Name = bucket.ToString();
                            pProperty.Type = QuanoLix.AlfaValueType.Real;
                            pProperty.Caption = "FY" + bucket.ToString();
                            pProperty.Mandatory = false;
                            pProperty.Hint = "1";
                            lsProperties.Add(pProperty);
                        }
                    }

                    break;
            }

            // Like the other columns, this property is copied, so setting Mandatory here does
            // not alter the BudgetValue class definition.
            AlfaProperty pCurrency = AlfaClassUtils.CreateAlfaPropertyCopy(bValue.GetProperty("Currency"));
            pCurrency.Mandatory = true;
            // A single currency needs no column; when CurrencyList is null or holds one entry,
            // pCurrency is built but not added.
            if (budgetCntx.BudgetInfo.CurrencyList != null && budgetCntx.BudgetInfo.CurrencyList.Count > 1)
            {
                lsProperties.Add(pCurrency);
            }

            return lsProperties;
        }

        /// <summary>
        /// Returns the bucket years of a budget: from the first column of the bucket provider
        /// report when one is set, or else from the years between BucketStart and BucketEnd.
        /// </summary>
        public static List<int> GetBuckets(IAlfaContext aCntx, Budget budgetInfo)
        {
            List<int> lsBuckets = new List<int>();
            // With no provider report, an unset start or end date (default DateTime) gives an
            // empty list, so no bucket columns are produced.
            if (AlfaReference.IsNullOrEmpty(budgetInfo.BucketProviderReport) && (budgetInfo.BucketStart == default(DateTime) || budgetInfo.BucketEnd == default(DateTime)))
            {
                return lsBuckets;
            }

            if (AlfaReference.IsNullOrEmpty(budgetInfo.BucketProviderReport))
            {
                lsBuckets = DateTimeExtensions.GetListOfYears(budgetInfo.BucketStart, budgetInfo.BucketEnd);
            }
            else
            {
                // The provider report's first column is read as int, so that column must hold year
                // numbers.
                lsBuckets = aCntx.GetReportValueDataSet(budgetInfo.BucketProviderReport)
                                    .GetAllColData<int>(0);
            }

            return lsBuckets;
        }

        /// <summary>
        /// Converts the chosen sheet rows into ExcelData: each row keeps its row id, its Operation
        /// cell and one value per template detail whose caption is a sheet column. Reference cells
        /// are also resolved to object references.
        /// </summary>
        public static ExcelData ReadExcel(DCTCntx dctCntx, ExcelInfo excelInfo, AlfaDataSetRowArray lsRows)
        {
            var Cntx = dctCntx.Cntx;
            CultureInfo pCulture = dctCntx.pCultureInfo;
            AlfaDataSet dsExport = excelInfo.dsExport;
            // The operation column header is translated into the upload's culture, so a sheet
            // exported in one language is matched by its header text in that language.
            var strMsg = ExtensionsTr.Tr(DCTConstantsTr.ColHeaderOperation, pCulture.LCID);
            int iOperationPos = dsExport.GetColIndex(strMsg);

            RuntimeDataCaptureTemplate rtDCT = dctCntx.rtDCT;

            ExcelData excelData = new ExcelData();
            int iEmptyCells = 0;
            foreach (var row in lsRows)
            {
                ExcelDataRow excelDataRow = new ExcelDataRow();
                excelDataRow.RowId = row.RowID;
                excelDataRow.Operation = row.GetString(iOperationPos);

                try
                {
                    foreach (var property in rtDCT.RuntimeDataCaptureTemplateDetails)
                    {
                        string cellValue = null;
                        int index = dsExport.GetColIndex(property.Caption);
                        if (index >= 0)
                        {
                            ExcelDataRowValue excelDataRowValue = new ExcelDataRowValue();
                            AlfaReference refstr = AlfaReference.Empty;
                            // Most types are read as plain text here and converted later; only
                            // Reference and ReferenceArray do extra work, and PropertySet reads
                            // nothing, leaving the value null.
                            switch (property.PropertyType)
                            {
                                case SupportedPropertyType.String:
                                case SupportedPropertyType.Text:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.Boolean:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.Date:
                                case SupportedPropertyType.DateTime:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.Url:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.Email:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.Integer:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.Real:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.Time:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.StringArray:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.TimeArray:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.UrlArray:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.IntegerArray:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.DateArray:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.DateTimeArray:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.RealArray:
                                    cellValue = row.GetString(index);
                                    break;
                                case SupportedPropertyType.Reference:
                                    cellValue = row.GetString(index);
                                    if (!string.IsNullOrWhiteSpace(cellValue))
                                    {
                                        AlfaDataSet refDataSet = null;
                                        // The referenced objects sit in their own sheet, named by
                                        // the detail's RefStr; the cell text is matched against
                                        // that sheet's ImageProperty column, and column 0 of the
                                        // found row holds the reference string.
                                        foreach (var sheet in excelInfo.ExcelSheets)
                                        {
                                            if (sheet.Name.Equals(property.RefStr))
                                            {
                                                refDataSet = sheet;
                                                break;
                                            }
                                        }
                                        if (refDataSet == null)
                                        {
                                            // A missing sheet or an unmatched cell marks the row
                                            // as erroneous, but the row is still added with an
                                            // empty REFSTR for that column.
                                            excelDataRow.HasError = true;
                                        }
                                        else
                                        {
                                            var refRow = refDataSet.FindRowByValue("ImageProperty", cellValue);
                                            if (refRow == default(AlfaDataSetRow))
                                            {
                                                excelDataRow.HasError = true;
                                            }
                                            else
                                            {
                                                refstr = new AlfaReference(refRow.GetString(0));

                                            }
                                        }
                                    }
                                    break;
                                case SupportedPropertyType.ReferenceArray:
                                    cellValue = row.GetString(index);
                                    if (!string.IsNullOrWhiteSpace(cellValue))
                                    {
                                        AlfaDataSet refDataSet = null;
                                        foreach (var sheet in excelInfo.ExcelSheets)
                                        {
                                            if (sheet.Name.Equals(property.RefStr))
                                            {
                                                refDataSet = sheet;
                                                break;
                                            }
                                        }
                                        // For reference arrays an unresolved value leaves REFSTR
                                        // empty without setting HasError; the whole cell text is
                                        // looked up as one ImageProperty value.
                                        if (refDataSet != null)
                                        {
                                            var refRow = refDataSet.FindRowByValue("ImageProperty", cellValue);
                                            if (refRow != null)
                                            {
                                                refstr = new AlfaReference(refRow.GetString(0));

                                            }
                                        }
                                    }
                                    break;
                                case SupportedPropertyType.PropertySet:
                                    break;
                                default:
                                    break;
                            }

                            excelDataRowValue.ColIndex = index;
                            excelDataRowValue.ColumnName = property.Caption;
                            excelDataRowValue.ColumnValue = cellValue;
                            excelDataRowValue.REFSTR = refstr;
                            excelDataRowValue.PropertyType = property.PropertyType;
                            excelDataRowValue.PropertyName = property.Name;
                            // Blank or null cells, including all PropertySet columns, count toward
                            // one total across all rows, which is stored as EmptyCellsCount at the
                            // end.
                            if (string.IsNullOrWhiteSpace(cellValue))
                            {
                                iEmptyCells++;
                            }
                            excelDataRow.RowValues.Add(excelDataRowValue);

                        }
                    }
                    // The row is added only after all its cells have been read, so a row that
                    // throws is logged and left out of the result while later rows go on.
                    excelData.Rows.Add(excelDataRow);

                }
                catch (Exception e)
                {
                    var exceptionMsg = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(e, AlfaExtensions.CORE);
                    FileHelper.WriteLogs(exceptionMsg, Cntx.LogWriter, QuanoLix.AlfaLogEntryType.ERROR);
                }
            }

            excelData.EmptyCellsCount = iEmptyCells;
            return excelData;
        }

        /// <summary>
        /// Returns the architecture cost codes whose Visible flag is set, in their stored order.
        /// </summary>
        public static MonetaryColInfoArray GetArchitectureMonetaryCode(IAlfaContext aCntx, bool visible = true)
        {
            MonetaryManagerDef monetaryManager = MonetaryManagerDef.GetDefinition(aCntx);
            MonetaryColInfoArray lsMonetaryCodes = new MonetaryColInfoArray();
            foreach (MonetaryColInfo mCode in monetaryManager.ArchitectureCosts)
            {
                if (mCode.Visible)
                {
                    lsMonetaryCodes.Add(mCode);
                }
            }
            return lsMonetaryCodes;
        }

        /// <summary>
        /// Builds a string data set whose value is each code's Name and whose display text is the
        /// translated monetary code.
        /// </summary>
        public static AlfaDataSet GetArchitectureMonetaryCodeDS(IAlfaContext aCntx)
        {
            MonetaryColInfoArray lsMonetaryCodes = GetArchitectureMonetaryCode(aCntx);
            AlfaStrArray values = new AlfaStrArray();
            AlfaStrArray trValues = new AlfaStrArray();
            foreach (MonetaryColInfo mCode in lsMonetaryCodes)
            {
                values.Add(mCode.Name);
                trValues.Add(AlfaCore.Tr.TranslateMM(mCode.MonetaryCode.ToString()));
            }
            return aCntx.CreateStringDataSet(values, trValues, false, false);
        }

        /// <summary>
        /// Collects what a budget template needs: currencies, bucket years and, for cost templates,
        /// the bucket provider and monetary code id. Failures are returned in HasError and Msg
        /// instead of being thrown.
        /// </summary>
        public static Budget GetBudgetInfo(IAlfaContext aCntx, BudgetCntx budgetCntx, AlfaReference baseReference)
        {
            Budget budgetInfo = new Budget();

            AlfaClass pClass = aCntx.FindClassByName("Project");
            // The null-conditional operator leaves CurrencyList null when the base object has no
            // Currency value; GetCustomAlfaPropForBudget then adds no currency column.
            budgetInfo.CurrencyList = aCntx.GetRefArrayValue(baseReference, "Currency")?.ToList();
            try
            {
                switch (budgetCntx.DCTStereotype)
                {
                    case "Cost":
                        budgetInfo.BucketProviderReport = aCntx.GetRefValue(baseReference, "BucketProvider");
                        // Explicit bucket dates are read only when no provider report is set,
                        // matching the choice GetBuckets makes.
                        if (AlfaReference.IsNullOrEmpty(budgetInfo.BucketProviderReport))
                        {
                            budgetInfo.BucketStart = aCntx.GetDateTimeValue(baseReference, "BucketStart");
                            budgetInfo.BucketEnd = aCntx.GetDateTimeValue(baseReference, "BucketEnd");
                        }
                        budgetInfo.MonetaryCodeId = aCntx.GetStrValue(baseReference, "MonetaryCodeId");
                        budgetInfo.Buckets = GetBuckets(aCntx, budgetInfo);
                        break;
                    case "ProjectCost":
                        AlfaReference reportRef = budgetCntx.ProjectReport;
                        // Without a project report the method returns without buckets or error, so
                        // the template gets no bucket columns.
                        if (AlfaReference.IsNullOrEmpty(reportRef))
                        {
                            break;
                        }
                        var dsProjects = GetProjects(aCntx, "Report", $"{reportRef}");
                        if (dsProjects.Count == 0)
                        {
                            budgetInfo.HasError = true;
                            budgetInfo.Msg = ExtensionsTr.Tr(DCTErrorMsg.ProvideProject);
                            return budgetInfo;
                        }

                        var refArray = dsProjects.GetRowsReferences();
                        // Only the first reference is checked against the Project class; a report
                        // whose first row is not a project is rejected with the same message as an
                        // empty one.
                        if (refArray.Count > 0 && pClass.Id != refArray[0].ClassId)
                        {
                            budgetInfo.HasError = true;
                            budgetInfo.Msg = ExtensionsTr.Tr(DCTErrorMsg.ProvideProject);
                            return budgetInfo;
                        }
                        AlfaStrArray properties = new AlfaStrArray();
                        properties.Add("StartDate");
                        properties.Add("EndDate");
                        AlfaDataSet dsProject = aCntx.GetDataSetFromReferences(refArray, properties);
                        DateTime startDate = default(DateTime);
                        DateTime endDate = default(DateTime);
                        // The date range depends on the project cost type; an unknown type leaves
                        // both dates at default, and GetBuckets then returns no years.
                        GetProjectBudgetStartAndEnd(aCntx, budgetCntx.ProjectCostDefType, dsProject, out startDate, out endDate);
                        budgetInfo.BucketStart = startDate;
                        budgetInfo.BucketEnd = endDate;
                        budgetInfo.Buckets = GetBuckets(aCntx, budgetInfo);
                        break;
                }
            }
            catch (Exception e)
            {
                budgetInfo.HasError = true;
                budgetInfo.Msg = e.GetCombinedMessageFromAllExceptions();
                return budgetInfo;
            }


            return budgetInfo;
        }

        /// <summary>
        /// Runs the export report and splits its first two columns into owners and cost types. The
        /// result maps the CostType class id to the owner array and each class id found in the
        /// cost-type array to the references of that class.
        /// </summary>
        public static Dictionary<int, AlfaRefArray> ValidateExportReport(IAlfaContext aCntx, AlfaReference report, string reportParameters)
        {
            var keyValues = new Dictionary<int, AlfaRefArray>();

            // The report runs with the given parameter string and the number 60000 as its last
            // argument.
            AlfaDataSet dsReport = Utility.GetReportDataSetWithParam(aCntx, report, reportParameters, 60000);
            AlfaClass ct = aCntx.FindClassByName("CostType");
            AlfaRefArray ctRefArray = null;
            AlfaRefArray ownerRefArray = null;
            if (dsReport.Columns.Count < 2)
            {
                throw new Exception(ExtensionsTr.Tr(DCTErrorMsg.InvalidReport));
            }

            var refCol1 = dsReport.GetColumnRefArray(1);
            var refCol2 = dsReport.GetColumnRefArray(0);

            AlfaReference ref1 = refCol1.First();
            AlfaReference ref2 = refCol2.First();
            // The class of the first reference decides the roles: when column 1 starts with a
            // CostType, column 1 is stored as ownerRefArray and column 0 as ctRefArray; otherwise
            // column 0 is tested.
            if (ref1.ClassId == ct.Id)
            {
                ownerRefArray = refCol1;
                ctRefArray = refCol2;
            }
            else if (ref2.ClassId == ct.Id)
            {
                ownerRefArray = refCol2;
                ctRefArray = refCol1;
            }
            

            // When neither first reference is a CostType both arrays stay null and the report is
            // rejected as invalid.
            if (ctRefArray == null || ownerRefArray == null)
            {
                throw new Exception(ExtensionsTr.Tr(DCTErrorMsg.InvalidReport));
            }

            keyValues.Add(ct.Id, ownerRefArray);
            
            // One empty array is created per class id before the loop below, which then appends
            // each reference to the array of its own class.
            ctRefArray.GetClassIds().ForEach((id) =>
            {
                keyValues.Add(id, new AlfaRefArray());
            });
            
            foreach (AlfaReference dr in ctRefArray)
            {
                keyValues[dr.ClassId].Add(dr);     
            }

            return keyValues;
        }

        /// <summary>
        /// Accepts a report whose first column lists projects and returns them under the Project
        /// class id; an empty column gives an empty dictionary, not an error.
        /// </summary>
        public static Dictionary<int, AlfaRefArray> ValidateProjectCostExportReport(IAlfaContext aCntx, AlfaReference report, string reportParameters)
        {
            var keyValues = new Dictionary<int, AlfaRefArray>();

            AlfaDataSet dsReport = Utility.GetReportDataSetWithParam(aCntx, report, reportParameters, 60000);
            AlfaClass pClass = aCntx.FindClassByName("Project");
            if (dsReport.Columns.Count < 1)
            {
                throw new Exception(ExtensionsTr.Tr(DCTErrorMsg.InvalidReport));
            }

            AlfaRefArray refArray = dsReport.GetColumnRefArray(0);

            if (refArray.Count == 0)
            {
                return keyValues;
            }
            
            AlfaReference reference1 = refArray.First();
            
            // Only the first reference is checked, so the whole column is accepted when its first
            // entry is a project.
            if (reference1.ClassId != pClass.Id)
            {
                throw new Exception(ExtensionsTr.Tr(DCTErrorMsg.InvalidReport));
            }
            keyValues.Add(pClass.Id, refArray);
            return keyValues;
        }

        /// <summary>
        /// Selects projects by filter type: "All" loads the whole table, "Stereotype" the projects
        /// of one stereotype, and "Report" runs the report whose reference string is filterValue.
        /// Any other filter type returns null.
        /// </summary>
        public static AlfaDataSet GetProjects(IAlfaContext aCntx, string filterType, string filterValue)
        {
            AlfaDataSet dsProject = null;
            switch (filterType)
            {
                case "All":
                    dsProject = aCntx.GetAllTableData("Project");
                    break;
                case "Stereotype":
                    dsProject = aCntx.GetAllTableData("Project", new AlfaStrArray(filterValue));
                    break;
                case "Report":
                    var report = new AlfaReference(filterValue);
                    dsProject = aCntx.GetReportValueDataSet(report);
                    break;
            }

            return dsProject;
        }

        /// <summary>
        /// Handles a change of the filter type cell in the template detail grid by reloading the
        /// choice lists of the report-filter column 8 and the stereotype column 9 for the changed
        /// row.
        /// </summary>
        public static void OnChangeFilterType(IAlfaContext aCntx, AlfaPresentationDataSet anObject, ExReportArray dctReportArray)
        {   //either onchange of budgetype for monetorycode dataset
            //Or project filter for the project dataset
            CellUpdateInfo cellUpdateInfo = anObject.LatestUpdateInfo?.First();
            AlfaValue avFiltertype = cellUpdateInfo.NewValue;

            // RowID is taken as one-based, so subtracting one gives the row's index in
            // DataSet.Rows.
            int iRow = cellUpdateInfo.Row.RowID - 1;
            var dctStereotype = aCntx.GetStrValue(anObject.BaseReference, "Stereotype");
            var className = aCntx.GetStrValue(anObject.BaseReference, "Class");

            AlfaDataSetUpdateInfo updateInfo = new AlfaDataSetUpdateInfo(anObject.DataSet);
            AlfaDataSetRow dsRow = anObject.DataSet.Rows[iRow];
            string propertyName = dsRow.GetString(3);
            List<AlfaProperty> lsProperties = null;
            // The available properties depend on the template stereotype; budget templates rebuild
            // their budget context here so that the generated columns, not class properties, are
            // searched for the row's property name.
            switch (dctStereotype)
            {
                case "Class":
                    lsProperties = Utility.GetBriritorProperties(aCntx, className);
                    break;
                case "Cost":
                    BudgetCntx budgetCntx = new BudgetCntx();
                    budgetCntx.DCTStereotype = aCntx.GetStrValue(anObject.BaseReference, "Stereotype");
                    AlfaReference cstReportRef = aCntx.GetRefValue(anObject.BaseReference, "ProjectReport");
                    budgetCntx.ProjectReport = cstReportRef;
                    budgetCntx.BudgetInfo = GetBudgetInfo(aCntx, budgetCntx, anObject.BaseReference);
                    lsProperties = GetCustomAlfaPropForBudget(aCntx, budgetCntx);
                    break;
                case "ProjectCost":
                    BudgetCntx pBudgetCntx = new BudgetCntx();
                    pBudgetCntx.DCTStereotype = aCntx.GetStrValue(anObject.BaseReference, "Stereotype");
                    AlfaReference pReportRef = aCntx.GetRefValue(anObject.BaseReference, "ProjectReport");
                    pBudgetCntx.ProjectReport = pReportRef;
                    var projectCostType = aCntx.GetStrValue(anObject.BaseReference, "ProjectCostType");
                    pBudgetCntx.ProjectCostDefType = projectCostType;
                    pBudgetCntx.BudgetInfo = GetBudgetInfo(aCntx, pBudgetCntx, anObject.BaseReference);
                    lsProperties = GetCustomAlfaPropForBudget(aCntx, pBudgetCntx);
                    break;
                default:
                    lsProperties = Utility.GetBriritorProperties(aCntx, className);
                    break;
            }
            AlfaProperty alfaproperty = lsProperties.FirstOrDefault(s => s.Name.Equals(propertyName));

            string strFilterType = avFiltertype.ToString();
            switch (strFilterType)
            {
                case "Stereotype":
                    var detailInfo = dsRow.GetCellInfo(6);
                    // Column 6 holds the property details, and its selected value limits the
                    // offered stereotypes to those of that class.
                    var alfaReferenceStereotype = detailInfo?.Range?.GetSelectedValue(0);
                    AlfaStrArray classStereotypes = null;

                    if (!string.IsNullOrWhiteSpace(alfaReferenceStereotype))
                    {
                        classStereotypes = new AlfaStrArray(alfaReferenceStereotype);
                    }

                    AlfaDataSet dsStereotype = AlfaDataSetExtensions.GetStringDataSet(Utility.GetAllRefPropertyStereotypes(aCntx, alfaproperty, classStereotypes), true);
                    cellUpdateInfo.Row.GetCellInfo(9).Range = dsStereotype;
                    AlfaDataSet dsReport = AlfaDataSetExtensions.GetStringDataSet();
                    cellUpdateInfo.Row.GetCellInfo(8).Range = dsReport;
                    // Switching to stereotype filtering empties the report list and clears any
                    // report chosen in column 8, since the two filters exclude each other.
                    cellUpdateInfo.Row.Values[8].Clear();
                    break;
                case "Report":
                    AlfaDataSet dsStr;
                    string reportRef = dsRow.GetString(6, false);
                    if (!string.IsNullOrWhiteSpace(reportRef))
                    {
                        // Each line of the details cell names a class; OR keeps reports that
                        // expose REFSTR for at least one of them, so that a report can supply the
                        // references.
                        var propertyNames = GetPropertyDetails(reportRef);
                        var propertyNamesString = propertyNames.ToCommaString();
                        var dict = new Dictionary<string, List<string>>();
                        foreach (var v in propertyNames)
                        {
                            dict.Add(v, new List<string>() { "REFSTR" });
                        }
                        dsStr = GetDCTReportDataSet(dctReportArray, dict, Condition.OR);
                    }
                    else
                    {
                        dsStr = new AlfaDataSet();
                    }

                    cellUpdateInfo.Row.GetCellInfo(8).Range = dsStr;
                    AlfaDataSet ds = AlfaDataSetExtensions.GetStringDataSet();
                    cellUpdateInfo.Row.GetCellInfo(9).Range = ds;
                    cellUpdateInfo.Row.Values[9].Clear();
                    break;
                default:
                    // Any other filter type leaves both columns with empty choice lists.
                    cellUpdateInfo.Row.GetCellInfo(9).Range = AlfaDataSetExtensions.GetStringDataSet();
                    cellUpdateInfo.Row.GetCellInfo(8).Range = AlfaDataSetExtensions.GetStringDataSet();
                    break;
            }
        }

        /// <summary>
        /// Saves the detail grid as ALFA_DCT_DETAILS instances. Column 4 marks a row as selected,
        /// and the other columns hold name, caption, mandatory, property, type, details, filter
        /// type, filter report, stereotypes, hint and flags. On edit, existing details are matched
        /// by the row reference.
        /// </summary>
        public static void InsertDetails(IAlfaContext aCntx, bool isEdit, DataCaptureTemplate exDCT, QuanoLix.AlfaReference baseReference, AlfaDataSet ds)
        {
            if (ds == null)
            {
                return;
            }
            int order = 1;
            AlfaClass pClass = aCntx.ModelSource.FindClassByName(aCntx.GetStrValue(baseReference, "Class"));

            foreach (AlfaDataSetRow row in ds.Rows)
            {
                AlfaInstance iDCTCol = null;
                // An unselected row creates nothing; when editing, its existing detail is deleted
                // so that deselecting a column removes it from the template.
                if (!(bool)row.GetBool(4))
                {
                    if (isEdit && exDCT != null)
                    {
                        var existingDetail = exDCT.DataCaptureTemplateDetails.FirstOrDefault(s => s.RefStr.Equals($"{row.Reference}"));
                        if (existingDetail != null)
                        {
                            iDCTCol = aCntx.GetInstanceForUpdate(new AlfaReference(existingDetail.RefStr));
                            aCntx.DeleteInstance(iDCTCol.Reference);
                        }
                    }
                    continue;
                }
                if (isEdit && exDCT != null)
                {
                    var existingDetail = exDCT.DataCaptureTemplateDetails.FirstOrDefault(s => s.RefStr.Equals($"{row.Reference}"));
                    if (existingDetail != null)
                    {
                        iDCTCol = aCntx.GetInstanceForUpdate(new AlfaReference(existingDetail.RefStr));
                    }
                    else
                    {
                        iDCTCol = aCntx.CreateInstance("ALFA_DCT_DETAILS");
                    }
                }
                else
                {
                    iDCTCol = aCntx.CreateInstance("ALFA_DCT_DETAILS");
                }


                iDCTCol.PutValue("Name", row.GetString(0));
                iDCTCol.PutValue("Caption", row.GetString(1));
                iDCTCol.PutValue("DataCaptureTemplate", baseReference);
                iDCTCol.PutValue("EditHint", row.GetString(10));
                iDCTCol.PutValue("Mandatory", row.GetBool(2));
                iDCTCol.PutValue("Property", row.GetString(3));
                iDCTCol.PutValue("PropertyType", row.GetString(5));
                iDCTCol.PutValue("PropertyGroup", row.GetString(ds.GetColIndex("PropertyGroup"), true));
                // Only selected rows increase the counter, so if the second of three rows is
                // unselected the two saved details get orders 1 and 2 with no gap.
                iDCTCol.PutValue("ColumnOrder", order);
                order++;

                var strRefStereotypes = row.GetString(9, false);

                if (!string.IsNullOrWhiteSpace(strRefStereotypes))
                {
                    // Stereotypes are entered one per line, and any newline style is accepted;
                    // blank lines are dropped.
                    AlfaStrArray refStereotypes = new AlfaStrArray(strRefStereotypes.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.RemoveEmptyEntries));
                    iDCTCol.PutValue("ReferenceClassStereotype", refStereotypes);
                }

                var strDetails = row.GetString(6, false);
                if (!string.IsNullOrWhiteSpace(strDetails))
                {
                    AlfaStrArray propertyDetails = GetPropertyDetails(strDetails);
                    AlfaProperty pProperty = pClass.GetProperty(row.GetString(0));

                    if (pProperty != null)
                    {
                        // An Artifact-typed property accepts at most one detail line; more stop
                        // the whole save with an exception.
                        if (pProperty.TypeInfo.Contains("Artifact") && propertyDetails.Count > 1)
                        {
                            throw new Exception(string.Format(ExtensionsTr.Translate("Please provide a valid property details for '{0}'.", true), pProperty.Name));
                        }

                        var propertyDetailsString = propertyDetails.ToCommaString();
                        iDCTCol.PutValue("PropertyDetails", propertyDetailsString);
                    }
                }

                iDCTCol.PutValue("ReferenceClassFilterType", row.GetString(7, false));
                iDCTCol.PutValue("ReplaceOnLoad", row.GetBool(12));
                // A reference filter report is stored when present and cleared otherwise, so an
                // edited detail does not keep a report that was removed in the grid.
                var typeInfoFilter = row.GetReference(8);
                if (!AlfaReference.IsNullOrEmpty(typeInfoFilter))
                {
                    iDCTCol.PutValue("ReferenceClassFilter", typeInfoFilter);
                }
                else
                {
                    iDCTCol.ClearValue("ReferenceClassFilter");
                }
                // Enum.Parse throws when column 5 does not hold a SupportedPropertyType name,
                // which aborts the save.
                var type = (SupportedPropertyType)Enum.Parse(typeof(SupportedPropertyType), row.GetString(5));
                if (type == SupportedPropertyType.Reference || type == SupportedPropertyType.ReferenceArray)
                {
                    string propName = row.GetString(3);
                    string className = aCntx.GetStrValue(baseReference, "Class");
                    AlfaStrArray classStereotypes = new AlfaStrArray(strDetails.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.RemoveEmptyEntries));
                    // For reference properties the entered class names are checked, and the stored
                    // PropertyDetails becomes the valid subset.
                    AlfaStrArray validTypeInfo = DataValidation.GetValidTypeInfo(aCntx, propName, classStereotypes);
                    //If we did not find a valid typeInfo, the provided type info for the reference property is invalid. So error should be returned.
                    if (validTypeInfo.Count == 0)
                    {
                        // The just-created or updated detail is deleted before throwing, so no
                        // detail with invalid type info remains.
                        aCntx.DeleteInstance(iDCTCol.Reference);
                        throw new Exception(string.Format(DCTErrorMsg.InvalidTypeInfoProperty, className, propName));
                    }
                    iDCTCol.PutValue("PropertyDetails", validTypeInfo.ToCommaString());
                }
                var stereoType = aCntx.GetStrValue(baseReference, "Stereotype");
                // Adhoc creation applies to class templates and the custom property flag to budget
                // templates; other stereotypes store neither.
                switch (stereoType)
                {
                    case "Class":
                        iDCTCol.PutValue("AllowAdhocCreation", row.GetString(11));
                        break;
                    case "Cost":
                        iDCTCol.PutValue("CustomProperty", row.GetBool(14));
                        break;
                    case "ProjectCost":
                        iDCTCol.PutValue("CustomProperty", row.GetBool(14));
                        break;
                    default:
                        break;
                }

            }

            // After an edit the template is checked as a whole; the details that make it fail are
            // deleted, and a null or error-free result keeps everything.
            if (isEdit)
            {
                DCTEnableErrorMsg errorMsg = DataValidation.ValidateDCTEnable(aCntx, exDCT);
                if (errorMsg == null || !errorMsg.HasError)
                {
                    return;
                }
                foreach (var dctDetail in errorMsg.DCTDetails)
                {
                    aCntx.DeleteInstance(new AlfaReference(dctDetail.RefStr));
                }
            }
        }

        /// <summary>
        /// Init must run before RecalculateBCValues because it loads the business case to
        /// recalculate; passing a manager lets a caller reuse one across several business cases.
        /// </summary>
        public static void CalculateBusinessCaseSummary(IAlfaContext aCntx, AlfaReference bcRef, BusinessCaseManager manager = null)
        {
            manager = manager ?? new BusinessCaseManager(aCntx);
            manager.Init(bcRef);
            manager.RecalculateBCValues();
        }

        /// <summary>
        /// Reads the projects listed by the report, takes each project's BusinessCase reference and
        /// recalculates every one with a single shared manager.
        /// </summary>
        public static void UpdateProjectBusinessCaseSummary(IAlfaContext aCntx, AlfaReference reportRef)
        {
            var projectRefs = aCntx.GetReportValueDataSet(reportRef).GetRowsReferences();
            var projects = aCntx.GetDataSetFromReferences(projectRefs, new AlfaStrArray("BusinessCase")).GetColumnRefArray(0).ToList();
            BusinessCaseManager bcManager = new BusinessCaseManager(aCntx);
            foreach (var project in projects)
            {
                CalculateBusinessCaseSummary(aCntx, project, bcManager);
            }
        }

        /// <summary>
        /// A cost type is a leaf when its ConsistsOf array is empty. Non-leaf rows are removed only
        /// after the scan, because removing them inside the index loop would shift the rows and
        /// skip some.
        /// </summary>
        public static AlfaDataSet GetLeafCostTypes(IAlfaContext aCntx)
        {
            AlfaDataSet ds = aCntx.GetAllTableData("CostType");
            AlfaRefArray leafCosts = new AlfaRefArray();
            AlfaRefArray nonLeafCosts = new AlfaRefArray();
            for (int j = 0; j < ds.Count; j++)
            {
                if (aCntx.GetRefArrayValue(ds[j].Reference, "ConsistsOf").Count == 0)
                {
                    leafCosts.Add(ds[j].Reference);
                }
                else
                {
                    nonLeafCosts.Add(ds[j].Reference);
                }
            }

            foreach (AlfaReference reference in nonLeafCosts)
            {
                ds.RemoveRow(reference);
            }
            return ds;
        }

        /// <summary>
        /// Loads the filter-type enum with translated captions; the LeafCostType choice is kept
        /// only when type is "CostType".
        /// </summary>
        public static AlfaDataSet GetEnumDCTReferenceFilterType(IAlfaContext aCntx, string type)
        {
            AlfaDataSet ds = aCntx.CreateEnumDataSet("DCTReferenceFilterType", false, true);
            ds.FindRowByValue("Name", ClassFilterType.StereotypeCAP).Values[0].TranslatedDatum = ExtensionsTr.Tr(ClassFilterType.StereotypeCAP);
            ds.FindRowByValue("Name", "Report").Values[0].TranslatedDatum = ExtensionsTr.Tr(ClassFilterType.ReportCAP);
            ds.FindRowByValue("Name", "All").Values[0].TranslatedDatum = ExtensionsTr.Tr(ClassFilterType.AllCAP);
            ds.FindRowByValue("Name", "LeafCostType").Values[0].TranslatedDatum = ExtensionsTr.Tr(ClassFilterType.LeafCostTypeCAP);
            if (type != "CostType")
            {
                var filterType = ds.FindRowByValue("Name", "LeafCostType");
                if (filterType != default(AlfaDataSetRow))
                {
                    ds.Rows.Remove(filterType);
                }
            }
            return ds;
        }

        /// <summary>
        /// Computes the budget period from project dates, each end moved into its fiscal year.
        /// BusinessCase uses the earliest and latest start dates and extends the end by the
        /// business case period in years; CostAccrual and CashoutPlanning use earliest start and
        /// latest end. Other types leave both at default.
        /// </summary>
        public static void GetProjectBudgetStartAndEnd(IAlfaContext aCntx, string projectCostDefType, AlfaDataSet ds, out DateTime startDate, out DateTime endDate)
        {
            startDate = default(DateTime);
            endDate = default(DateTime);
            switch (projectCostDefType)
            {
                case "BusinessCase":
                    var buckets = MonetaryManagerDef.GetDefinition(aCntx).BusinessCaseDef.Period;
                    var dates = ds.ColumnValues<DateTime>("StartDate");
                    startDate = dates.Min();
                    var fy = CashoutManager.GetFiscalYear(aCntx, startDate);
                    startDate = startDate.ChangeYear(fy);
                    endDate = dates.Max();
                    fy = CashoutManager.GetFiscalYear(aCntx, endDate);
                    endDate = endDate.ChangeYear(fy);
                    // For example with a period of 5, a latest start in fiscal year N gives an end
                    // in fiscal year N plus 5.
                    endDate = endDate.AddYears(buckets);
                    break;
                case "CostAccrual":
                    var startDates = ds.ColumnValues<DateTime>("StartDate");
                    var endDates = ds.ColumnValues<DateTime>("EndDate");
                    startDate = startDates.Min();
                    var startFy = CashoutManager.GetFiscalYear(aCntx, startDate);
                    startDate = startDate.ChangeYear(startFy);
                    endDate = endDates.Max();
                    var endFy = CashoutManager.GetFiscalYear(aCntx, endDate);
                    endDate = endDate.ChangeYear(endFy);
                    break;
                case "CashoutPlanning":
                    var dateTimes = ds.ColumnValues<DateTime>("StartDate");
                    var endDateTimes = ds.ColumnValues<DateTime>("EndDate");
                    startDate = dateTimes.Min();
                    endDate = endDateTimes.Max();
                    var startFiscalyear = CashoutManager.GetFiscalYear(aCntx, startDate);
                    startDate = startDate.ChangeYear(startFiscalyear);
                    var endFiscaYear = CashoutManager.GetFiscalYear(aCntx, endDate);
                    endDate = endDate.ChangeYear(endFiscaYear);
                    break;
            }
        }


        /// <summary>
        /// Reports true only when multi-configuration is active and the current configuration is
        /// named exactly "Customer".
        /// </summary>
        public static bool CheckFastLane(IAlfaContext aCntx)
        {
            AlfaMultiConfigManager MultiConfigManager = aCntx.ModelSource.MultiConfigManager;
            if (MultiConfigManager.Active == true && MultiConfigManager.CurrentConfig.Equals("Customer"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For BusinessCase and CostAccrual it returns the active BudgetValue transactions whose
        /// owner, monetary type and year appear in the given lists; any other cost type gives an
        /// empty list.
        /// </summary>
        public static List<AlfaReference> GetActiveBudgetValue(IAlfaContext aCntx, string costType, string monetaryCodeId, List<AlfaReference> ownerList, List<AlfaReference> costTypeList, List<AlfaReference> currencyList, List<int> buckets)
        {
            List<AlfaReference> lsBval = new List<AlfaReference>();
            switch (costType)
            {
                case "BusinessCase":
                case "CostAccrual":
                    AlfaDataSet dsBvalue = aCntx.GetActiveTransactionDS("BudgetValue");
                    int iMID = dsBvalue.GetColIndex("MonetaryCodeId");
                    int iMCT = dsBvalue.GetColIndex("MonetaryType");
                    int iCurrency = dsBvalue.GetColIndex("Currency");
                    int iYear = dsBvalue.GetColIndex("Year");
                    int iOwner = dsBvalue.GetColIndex("Owner");
                    foreach (AlfaDataSetRow row in dsBvalue.Rows)
                    {
                        var owner = row.GetReference(iOwner);
                        if (!ownerList.Contains(owner))
                        {
                            continue;
                        }
                        var monetaryType = row.GetReference(iMCT);
                        if (!costTypeList.Contains(monetaryType))
                        {
                            continue;
                        }

                        int year = row.GetInt(iYear);
                        // Years are compared with the bucket list, so a value outside the
                        // generated bucket years is not returned even when owner and cost type
                        // match.
                        if (!buckets.Contains(year))
                        {
                            continue;
                        }

                        lsBval.Add(row.Reference);
                    }
                    break;
            }
            return lsBval;
        }

        /// <summary>
        /// For CashoutPlanning it returns active CashoutValue transactions whose owner and monetary
        /// type are listed and whose date lies within the range; the other cost types return an
        /// empty list.
        /// </summary>
        public static List<AlfaReference> GetActiveCashoutValue(IAlfaContext aCntx, string costType, string monetaryCodeId, List<AlfaReference> ownerList, List<AlfaReference> costTypeList, List<AlfaReference> currencyList, DateTime startDate, DateTime endDate)
        {
            List<AlfaReference> lsCashout = new List<AlfaReference>();
            switch (costType)
            {
                case "BusinessCase":
                case "CostAccrual":
                    break;
                case "CashoutPlanning":
                    AlfaDataSet dsCashout = aCntx.GetActiveTransactionDS("CashoutValue");
                    int iMID = dsCashout.GetColIndex("MonetaryCodeId");
                    int iMCT = dsCashout.GetColIndex("MonetaryType");
                    int iCurrency = dsCashout.GetColIndex("Currency");
                    int iDate = dsCashout.GetColIndex("Date");
                    int iOwner = dsCashout.GetColIndex("Owner");
                    foreach (AlfaDataSetRow row in dsCashout.Rows)
                    {
                        var owner = row.GetReference(iOwner);
                        if (!ownerList.Contains(owner))
                        {
                            continue;
                        }
                        var monetaryType = row.GetReference(iMCT);
                        if (!costTypeList.Contains(monetaryType))
                        {
                            continue;
                        }

                        DateTime date = row.GetDate(iDate);
                        // Both range ends are inclusive: a value dated exactly on startDate or
                        // endDate is kept.
                        if (!(date >= startDate && date <= endDate))
                        {
                            continue;
                        }
                        lsCashout.Add(row.Reference);
                    }
                    break;
            }
            return lsCashout;
        }

        /// <summary>
        /// Filters the report array and turns the result into a data set in one step; the same as
        /// the filtering overload of GetDCTReportArray followed by GetReportDataSet(true).
        /// </summary>
        public static AlfaDataSet GetDCTReportDataSet(ExReportArray dctReportArray, Dictionary<string, List<string>> class_prop, Condition condition)
        {
            return GetDCTReportArray(dctReportArray, class_prop, condition).GetReportDataSet(true);
        }

        /// <summary>
        /// Keeps reports whose usage info lists the requested classes and properties. With one
        /// class the condition is ignored and that class must have all its properties; with
        /// several, AND needs every class with all properties, while OR needs one.
        /// </summary>
        public static ExReportArray GetDCTReportArray(ExReportArray dctReportArray, Dictionary<string, List<string>> class_prop, Condition condition)
        {
            ExReportArray dctFilteredReportArray = new ExReportArray();
            if (class_prop.Count == 1)
            {
                var clsName = class_prop.Keys.First();
                foreach (ExReport dctReport in dctReportArray)
                {
                    if (dctReport.ClassPropertiesUsageInfo.UsageData.Keys.Contains(clsName))
                    {
                        AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo dataItem = dctReport.ClassPropertiesUsageInfo.UsageData[clsName];
                        bool notFound = false;
                        foreach (var prop in class_prop[clsName])
                        {
                            // The properties of a class act as an AND: one missing property
                            // rejects the report for that class.
                            if (!dataItem.PropertiesInfo.Keys.Contains(prop))
                            {
                                notFound = true;
                                break;
                            }
                        }
                        if (notFound)
                        {
                            continue;
                        }
                        dctFilteredReportArray.Add(dctReport);
                    }
                }
            }
            else
            {
                foreach (ExReport dctReport in dctReportArray)
                {
                    bool notFound = false;
                    foreach (var clsName in class_prop.Keys)
                    {
                        if (!dctReport.ClassPropertiesUsageInfo.UsageData.Keys.Contains(clsName))
                        {
                            // For AND a missing class ends the check at once; for OR it is only
                            // noted, and the next class may still match.
                            if (condition == Condition.AND)
                            {
                                notFound = true;
                                break;
                            }
                            else if (condition == Condition.OR)
                            {
                                notFound = true;
                                continue;
                            }
                        }

                        notFound = false;
                        AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo dataItem = dctReport.ClassPropertiesUsageInfo.UsageData[clsName];
                        foreach (var prop in class_prop[clsName])
                        {
                            if (!dataItem.PropertiesInfo.Keys.Contains(prop))
                            {
                                notFound = true;
                                break;
                            }
                        }
                        // For OR a full match breaks out with notFound false, so the report is
                        // kept. If no class matches, notFound stays true from the last class
                        // tried, for example when a report has neither of two requested classes.
                        if (condition == Condition.AND && notFound)
                        {
                            notFound = true;
                            break;
                        }
                        else if (condition == Condition.OR && notFound)
                        {
                        }
                        else if (condition == Condition.OR && !notFound)
                        {
                            break;
                        }
                    }
                    // With an empty dictionary the loop never runs, notFound stays false and every
                    // report is kept.
                    if (notFound)
                    {
                        continue;
                    }
                    dctFilteredReportArray.Add(dctReport);
                }
            }
            return dctFilteredReportArray;
        }

        /// <summary>
        /// Picks the reports offered for a budget export or sample according to the filter: for
        /// projects, reports with projects and cost or income types; for cost types, reports
        /// pairing CostType with each supported owner type.
        /// </summary>
        public static AlfaDataSet DCTFilterReport(IAlfaContext aCntx, ExReportArray dctReportArray, DCTReportFilter filter)
        {
            var filters = new Dictionary<string, List<string>>();
            AlfaDataSet resultSet = new AlfaDataSet();
            switch (filter)
            {
                case DCTReportFilter.ProjectExport:
                // Cost-type reports make up the base set; income-type reports are appended after
                // their first row is dropped, so the list keeps a single leading row.
                case DCTReportFilter.ProjectSamle:
                    filters.Add("Project", new List<string>() { "REFSTR" });
                    filters.Add("CostType", new List<string>() { "REFSTR" });
                    resultSet = GetDCTReportDataSet(dctReportArray, filters, Condition.AND);
                    filters.Clear();
                    filters.Add("Project", new List<string>() { "REFSTR" });
                    filters.Add("IncomeType", new List<string>() { "REFSTR" });
                    var incomeSet = GetDCTReportDataSet(dctReportArray, filters, Condition.AND);
                    if (incomeSet.Count > 0)
                    {
                        incomeSet.Rows.RemoveAt(0);
                        resultSet.Rows.AddRange(incomeSet.Rows);
                    }
                    break;
                case DCTReportFilter.Project:
                    filters.Add("Project", new List<string>() { "REFSTR" });
                    // With a single class the filter ignores the condition, so None works here as
                    // well.
                    resultSet = GetDCTReportDataSet(dctReportArray, filters, Condition.None);
                    break;
                case DCTReportFilter.CostTypeExport:
                case DCTReportFilter.CostTypeSample:
                    var supportedTypeInfo = BudgetValue.GetSupportedTypeInfo("Cost");
                    foreach (var type in supportedTypeInfo)
                    {
                        filters.Clear();
                        filters.Add("CostType", new List<string>() { "REFSTR" });
                        filters.Add(type, new List<string>() { "REFSTR" });
                        var result = GetDCTReportDataSet(dctReportArray, filters, Condition.AND);
                        if (resultSet.Columns.Count == 0)
                        {
                            // The first result, whether or not it has rows, sets the column layout
                            // through an empty copy; each non-empty result then adds its rows
                            // without its first row.
                            resultSet = result.CreateEmptyCopy(true);
                        }
                        if (result.Count > 0)
                        {
                            result.Rows.RemoveAt(0);
                            resultSet.Rows.AddRange(result.Rows);
                        }
                    }
                    // A report that matches several owner types would be appended once per type,
                    // so duplicates are removed at the end.
                    resultSet.RemoveDuplications();
                    break;
            }
            return resultSet;
        }

        /// <summary>
        /// Splits multi-line text into lines, accepting \r\n, \r and \n and dropping empty lines;
        /// "A\r\n\r\nB" gives A and B, and blank input gives an empty array.
        /// </summary>
        public static AlfaStrArray GetPropertyDetails(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return new AlfaStrArray(value.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.RemoveEmptyEntries));
            }
            return new AlfaStrArray();
        }

        /// <summary>
        /// Converts cell text to a typed value; blank text gives null, and a Boolean, Integer or
        /// Real text that does not parse also gives null.
        /// </summary>
        public static AlfaValue GetGenericValue(CultureInfo pCulture, AlfaCore.AttributeType type, string value)
        {
            AlfaValue av = null;
            if (string.IsNullOrWhiteSpace(value))
            {
                return av;
            }

            switch (type)
            {
                case AlfaCore.AttributeType.Date:
                    DateTime dtResult;
                    // The upload's culture is tried first and the current culture second; when
                    // both fail, TryParse has set dtResult to DateTime.MinValue, and that value is
                    // returned.
                    if (!DateTime.TryParse(value, pCulture, DateTimeStyles.None, out dtResult))
                    {
                        DateTime.TryParse(value, out dtResult);
                    }
                    av = new AlfaDateTimeValue(dtResult);
                    break;
                case AlfaCore.AttributeType.Boolean:
                    bool bResult;
                    // bool.TryParse accepts only "True" or "False" in any case, with surrounding
                    // whitespace; "1" or "yes" give null.
                    if (bool.TryParse(value, out bResult))
                    {
                        av = new AlfaBoolValue(bResult);
                    }
                    break;
                case AlfaCore.AttributeType.Integer:
                    int iResult;
                    if (int.TryParse(value, out iResult))
                    {
                        av = new AlfaIntValue(iResult);
                    }
                    break;
                case AlfaCore.AttributeType.Real:
                    double dResult;
                    // Integer and real values are parsed with the current culture, not pCulture,
                    // which is used only for dates.
                    if (double.TryParse(value, out dResult))
                    {
                        av = new AlfaRealValue(dResult);
                    }
                    break;
                default:
                    av = new AlfaStrValue(value);
                    break;
            }
            return av;
        }

        /// <summary>
        /// Sets EXECUTEDQR to 1 on every template row with a single native statement, bypassing the
        /// model layer, and returns what ExecuteNativeSqlDirect reports.
        /// </summary>
        public static int MigrateExecuteDQR(IAlfaContext aCntx)
        {
            var query = "UPDATE ALFA_DATACAPTURETEMPLATE SET EXECUTEDQR=1";
            int result = aCntx.ModelSource.ExecuteNativeSqlDirect(query);

            return result;
        }

        /// <summary>
        /// Builds the template view as a two-level tree: a parent row per class, or class and
        /// stereotype, with a child row per template that carries its latest upload statistics. The
        /// child rows' Category lists "Template", ",Async" and ",Status".
        /// </summary>
        public static AlfaDataSet GetDCTViewDataSet(IAlfaContext Cntx)
        {
            List<DataCaptureTemplate> dctList = DBQuery.GetDCT(Cntx, false);
            AlfaDataSet ds = DataSetManager.CreateDCTPresentationDataSet(Cntx);

            var statusArray = DCTDBQuery.GetLatestDCTStatus(Cntx);

            List<AlfaReference> dctWithIDOC = GetDCTWithLatestExportedIdoc(Cntx, dctList.Where(s => s.Async).Select(s => s.Reference).ToList());
            List<string> lsClass = dctList.Select(s => s.Class).Distinct().ToList();
            // Templates with a class stereotype are grouped under "Class:Stereotype", so one class
            // can produce several parent rows.
            List<string> lsFQClasses = dctList.Select(s => string.IsNullOrWhiteSpace(s.ClassStereotype) ? s.Class : s.Class + ":" + s.ClassStereotype).Distinct().ToList();
            lsClass.RemoveAll(s => string.IsNullOrWhiteSpace(s));
            List<AlfaStrValue> classValues = AlfaClassUtils.GetAllAlfaClassNamesWithTr(Cntx, lsClass);
            List<AlfaStrValue> classStereoTypeValues = AlfaClassUtils.GetClassStereotypeNamesWithTr(Cntx, "ALFA_DATACAPTURETEMPLATE");
            foreach (var dctClass in lsFQClasses)
            {
                List<string> classStereotype = dctClass.Split(':').ToList();
                var dcRow = ds.AddEmptyRow();
                var _classValue = classValues.FirstOrDefault(s => s.Datum.Equals(classStereotype.First()));
                dcRow.Values[ds.GetColIndex("Class")].Set(_classValue);
                List<DataCaptureTemplate> lsDCT = dctList.Where(s => s.FullClassName.Equals(dctClass)).ToList();

                if (classStereotype.Count > 1)
                {
                    var _classStereotypeValue = new AlfaStrValue(classStereotype.Last(), AlfaCore.Tr.TranslateMM(classStereotype.Last()));
                    dcRow.Values[ds.GetColIndex("Class Stereotype")].Set(_classStereotypeValue);
                    // For a key "X:Y" the parent row shows "X - Y" in both raw and translated
                    // form, replacing the plain class value set just above.
                    var classDatum = _classValue.Datum.ToString() + " - " + _classStereotypeValue.Datum.ToString();
                    var classTranslated = _classValue.TranslatedDatum.ToString() + " - " + _classStereotypeValue.TranslatedDatum.ToString();
                    var withStereoClassValue = new AlfaStrValue(classDatum, classTranslated);

                    dcRow.Values[ds.GetColIndex("Class")].Set(withStereoClassValue);
                    lsDCT = lsDCT.Where(s => s.ClassStereotype.Equals(classStereotype.Last())).ToList();
                }

                var dctStereotypes = lsDCT.Select(s => s.Stereotype).Distinct().ToList();
                foreach (var tempType in dctStereotypes)
                {
                    // All templates of one template stereotype share its class settings, so the
                    // picture is looked up once per stereotype.
                    var classSettings = AlfaClassUtils.GetClassSettings(Cntx.ModelSource, "ALFA_DATACAPTURETEMPLATE", tempType);
                    foreach (DataCaptureTemplate dct in lsDCT.Where(s => s.Stereotype.Equals(tempType)))
                    {
                        var row1 = dcRow.CreateSubRow();
                        row1.Values[ds.GetColIndex("TemplateName")].Set(dct.Name);
                        AlfaDataSetCellInfo cellInfo = row1.CreateCellInfo(ds.GetColIndex("TemplateName"));
                        cellInfo.SubType = AlfaDataSetColSubType.Picture;
                        if (!string.IsNullOrWhiteSpace(classSettings.Picture))
                        {
                            string image = $"{Cntx.ModelSource.IconManager.GetIconType(classSettings.Picture)}:{classSettings.Picture}";
                            cellInfo.Data = image;
                        }
                        row1.Values[ds.GetColIndex("AsyncTemplate")].Set(dct.Async);
                        row1.Reference = dct.Reference;
                        row1.Category = "Template";
                        // ",Async" is added only when the template is asynchronous and its latest
                        // runtime record has an exported document, which is what makes a download
                        // possible.
                        if (dct.Async && dctWithIDOC != null && dctWithIDOC.Contains(dct.Reference))
                        {
                            row1.Category += ",Async";
                        }

                        // Only the latest status per template is shown; templates without one keep
                        // empty statistics and no ",Status" category.
                        var status = statusArray.FirstOrDefault(s => s.DCTRefStr.Equals(dct.RefStr));
                        if (status != null)
                        {
                            row1.Values[ds.GetColIndex("UploadedDate")].Set(status.CREATION_DATE);
                            row1.Values[ds.GetColIndex("TotalRecords")].Set(status.TOTAL_RECORDS);
                            row1.Values[ds.GetColIndex("ProcessedRecords")].Set(status.UPLOADED_RECORDS);
                            row1.Values[ds.GetColIndex("DiscardedRecords")].Set(status.DISCARDED_RECORDS);
                            row1.Values[ds.GetColIndex("DCTStatus")].Set(status.Reference);
                            row1.Category += ",Status";
                        }
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Builds a deeper tree than GetDCTViewDataSet: class, then template stereotype, then
        /// template, then every upload status of that template, newest first.
        /// </summary>
        public static AlfaDataSet GetOldDCTViewDataSet(IAlfaContext Cntx)
        {
            List<DataCaptureTemplate> dctList = DBQuery.GetDCT(Cntx, false);
            AlfaDataSet ds = DataSetManager.CreateDCTPresentationDataSet(Cntx);

            DCTStatusArray statusArray = DBQuery.GetDCTStatus(Cntx);

            List<AlfaReference> dctWithIDOC = GetDCTWithLatestExportedIdoc(Cntx, dctList.Where(s => s.Async).Select(s => s.Reference).ToList());
            List<string> lsClass = dctList.Select(s => s.Class).Distinct().ToList();

            lsClass.RemoveAll(s => string.IsNullOrWhiteSpace(s));
            List<AlfaStrValue> classValues = AlfaClassUtils.GetAllAlfaClassNamesWithTr(Cntx, lsClass);
            List<AlfaStrValue> classStereoTypeValues = AlfaClassUtils.GetClassStereotypeNamesWithTr(Cntx, "ALFA_DATACAPTURETEMPLATE");
            foreach (var dctClass in lsClass)
            {
                var dcRow = ds.AddEmptyRow();
                AlfaStrValue classValue = classValues.FirstOrDefault(s => s.Datum.Equals(dctClass));
                dcRow.Values[0].Set(classValue);
                List<DataCaptureTemplate> lsDCT = dctList.Where(s => s.Class.Equals(dctClass)).ToList();
                var dctStereotypes = lsDCT.Select(s => s.Stereotype).Distinct().ToList();
                foreach (var tempType in dctStereotypes)
                {
                    var row1 = dcRow.CreateSubRow();
                    AlfaStrValue classStereoTypeValue = classStereoTypeValues.FirstOrDefault(s => s.Datum.Equals(tempType));
                    row1.Values[2].Set(classStereoTypeValue);

                    foreach (DataCaptureTemplate dct in lsDCT.Where(s => s.Stereotype.Equals(tempType)))
                    {
                        var row2 = row1.CreateSubRow();
                        row2.Values[3].Set(dct.Name);
                        row2.Values[4].Set(dct.Async);
                        row2.Reference = new AlfaReference(dct.RefStr);
                        row2.Category = "Template";
                        if (dct.Async && dctWithIDOC != null && dctWithIDOC.Contains(dct.Reference))
                        {
                            row2.Category += ",Async";
                        }
                        // Where never yields null, so the null check always passes; a template
                        // without statuses simply gets no status rows.
                        var statusDctWise = statusArray.Where(s => s.DCTRefStr.Equals(dct.RefStr))?.ToList();
                        if (statusDctWise != null)
                        {
                            statusDctWise = statusDctWise.OrderByDescending(s => s.CREATION_DATE).ToList();
                            foreach (var status in statusDctWise)
                            {
                                var row3 = row2.CreateSubRow();
                                row3.Values[5].Set(status.CREATION_DATE);
                                row3.Values[6].Set(status.TOTAL_RECORDS);
                                row3.Values[7].Set(status.UPLOADED_RECORDS);
                                row3.Values[8].Set(status.DISCARDED_RECORDS);
                                row3.Reference = status.Reference;
                                row3.Category = "Status";
                            }
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns true when the template's class belongs to the solution's matching workspaces,
        /// checked with an empty second argument.
        /// </summary>
        public static bool ValidateLicense(IAlfaContext Cntx, AlfaReference dct)
        {
            var classname = Cntx.GetStrValue(dct, "Class");
            var aClass = Cntx.FindClassByName(classname);
            if (Cntx.ModelSource.Solution.IsMatchWorkspaces(aClass, string.Empty))
            {
                return true;
            }
            return false;
        }
    }
}
