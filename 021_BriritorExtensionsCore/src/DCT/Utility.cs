/*
 * Builds the property-detail data sets that describe a template's class for a data capture
 * spreadsheet, and writes such spreadsheets to xlsx files. Each public Get…DataSet method creates
 * a named property-details data set and returns it as created when the template has no class.
 * Otherwise it fills rows and then runs AddCommonColumns, sets Name and calls GenerateRowID, in
 * that order. The class and budget variants share FillCommonRowProperties for the fixed column
 * layout, and property lists come from GetValidDCTProperties, which filters them and puts
 * mandatory ones first. CreateXlxsInThread runs CreateXlxs on its own thread under the template's
 * primary-language culture and turns an empty file name into an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using PrideRen;
using System.Threading;
using System.Text;

namespace Briritor.Extensions.Core.DCT
{
    public partial class Utility
    {
        #region Public Methods

        public static void Test(IAlfaContext aCntx)
        {
            var AppGrpClass = aCntx.FindClassByName("ApplicationGroup");
            var BucketClass = aCntx.FindClassByName("Bucket");
            var ComponentClass = aCntx.FindClassByName("Component");
            var argo = new EvaluationManager(aCntx);
            var dc = new AlfaReference("76-2518-0");
            var lc = aCntx.ModelSource.ObjectLifeCycleManager.GetObjectLifeCycle(dc);
            argo.CreateIndicatorDataSet(dc, false);
            var lcid = aCntx.ModelSource.CurrentCulture.LCID;

        }

        /// <summary>
        /// Returns the names of model classes whose EnableForDataCaptureTemplates flag is set and
        /// that match the solution's workspaces. The cast to AlfaClass assumes every entry in
        /// Classes is one.
        /// </summary>
        public static List<string> GetDataCaptureSupportedClasses(IAlfaContext aCntx)
        {
            return aCntx.ModelSource.Classes.ToArray().Select(s =>(AlfaClass)s
                                                           ).Where(s => s.EnableForDataCaptureTemplates &&
                                                                        aCntx.ModelSource.Solution.IsMatchWorkspaces(s)).Select(s => s.Name).ToList();
        }

        /// <summary>
        /// Produces one row per simple property of the template's class, so document-typed
        /// properties are excluded. The row order is the mandatory-first, then by-name order from
        /// GetValidDCTProperties.
        /// </summary>
        public static AlfaDataSet GetClassPropertyDataSet(DCTCntx dctCntx)
        {
            // Only the culture's LCID is used here, to translate each property caption into the
            // template's primary language.
            var culture = GetPrimaryLanguageCulture(dctCntx.Cntx, dctCntx.DataCaptureTemplate.PrimaryLanguage);

            var propertyDataSet = DataSetManager.CreatePropertyDetailsDataSet(dctCntx.Cntx, "pClassProperties");
            if (string.IsNullOrWhiteSpace(dctCntx.DataCaptureTemplate.Class))
                return propertyDataSet;

            var alfaClass = dctCntx.Cntx.ModelSource.FindClassByName(dctCntx.DataCaptureTemplate.Class);
            var validProperties = GetValidSimpleDCTProperties(dctCntx.Cntx, dctCntx.DataCaptureTemplate.Class,
                dctCntx.DataCaptureTemplate.ClassStereotype);
            // The captions of the returned properties are joined with commas into the translated
            // message stored on the data set's Tag, for the caller to report. When the list is
            // empty, Tag is left unset.
            var invalidEnumProperties = RemoveInvalidEnumProperties(dctCntx.Cntx, validProperties);
            if (invalidEnumProperties.Count > 0)
            {
                propertyDataSet.Tag = string.Format(ExtensionsTr.Tr(DCTErrorMsg.EnumDCTFalse),
                    string.Join(",", invalidEnumProperties.Select(s => s.Caption)));
            }

            // The reference filter set is fetched once, and each row gets its own copy (see the
            // next lines), so rows never share one data set instance as cell info.
            var dsReferenceFilterType = DCTUtility.GetEnumDCTReferenceFilterType(dctCntx.Cntx, null);

            foreach (var alfaProperty in validProperties)
            {
                var dsFilterTypeInstance = new AlfaDataSet();
                dsFilterTypeInstance.CopyFrom(dsReferenceFilterType);

                var oARow = propertyDataSet.AddEmptyRow();
                FillCommonRowProperties(dctCntx, oARow, alfaProperty, culture.LCID, dsFilterTypeInstance,
                    propertyDataSet);

                // Mandatory properties get cell info with the true flag on columns 2 and 4, and
                // column 4 is also set to true. This is on top of the create-mode handling inside
                // FillCommonRowProperties.
                if (alfaProperty.Mandatory)
                {
                    oARow.CreateCellInfo(2, true);
                    oARow.CreateCellInfo(4, true);
                    oARow.Values[4].Set(true);
                }

                FillReplaceOnDataLoad(alfaProperty ,oARow);
                // These matches are exact, case-sensitive comparisons on the property name. They
                // replace the row reference with fixed constants for the responsible-user and
                // stereotype rows.
                if (alfaProperty.Name.Equals("ResponsibleUser"))
                {
                    oARow.Reference = DCTConstants.ResUserRef;
                }
                if (alfaProperty.Name.Equals("Stereotype"))
                {
                    oARow.Reference = DCTConstants.StereotypeRef;
                }
            }

            AddCommonColumns(propertyDataSet);
            propertyDataSet.Name = "ClassProperties";
            propertyDataSet.GenerateRowID();
            return propertyDataSet;
        }

        /// <summary>
        /// Writes the fixed column layout shared by class and budget rows: the name goes in columns
        /// 0 and 3, the translated caption in 1, the value type name in 5, and PropertyGroup.Object
        /// in the column found by name. When creating (not editing), mandatory properties get
        /// column 2 set to true and a Gainsboro background. Type-info handling fills column 6.
        /// Reference properties get the filter set as cell 7, and when a report data set exists,
        /// reference and document properties also get report choices in cell 8.
        /// </summary>
        private static void FillCommonRowProperties(DCTCntx dctCntx, AlfaDataSetRow oARow, AlfaProperty property, int cultureID,AlfaDataSet dsReferenceFilterType, AlfaDataSet dsPropertyDetails)
        {
           oARow.Values[0].Set(property.Name);
            oARow.CreateCellInfo(1);
           oARow.Values[1].Set(property.Caption.Tr(cultureID));
            oARow.Values[3].Set(property.Name);
            oARow.Values[5].Set(property.Type.ToString());
            oARow.Values[dsPropertyDetails.GetColIndex("PropertyGroup")].Set(PropertyGroup.Object);
            if (property.Mandatory && !dctCntx.IsEdit)
            {
                oARow.Values[2].Set(true);
                oARow.RowInfo = new AlfaDataSetRowInfo();
                oARow.RowInfo.BgColor  = System.Drawing.Color.Gainsboro;

            }
            // Properties with type info delegate column 6 to FillTypeInfo; properties without it
            // only get column 6 cell info with the true flag.
            if (property.TypeInfo.Count !=0)
            {
                FillTypeInfo(dctCntx, dsPropertyDetails, oARow, property);
            }
            else
            {
                oARow.CreateCellInfo(6, true);
            }

            if (property.Type == AlfaValueType.Reference)
            {
                // The caller passes a per-row copy here, because this data set becomes the row's
                // own cell-7 range.
                oARow.CreateCellInfo(7, dsReferenceFilterType);
                if (dctCntx.ReportDataSet != null)
                {
                    oARow.CreateCellInfo(8, AlfaDataSetExtensions.GetStringDataSet());
                }
               
            }
            else if(property.Type == AlfaValueType.Document && dctCntx.ReportDataSet != null)
            {
                
                // Column 6 is read after the type-info step above, so it holds whatever
                // FillTypeInfo wrote for this document property. That value keys a one-entry map
                // that limits the offered report columns to the REFSTR type.
                var dctReportType = oARow.GetString(6);
                // only string data will be supported
                var typeString = new Dictionary<string, List<string>>();
                typeString.Add(dctReportType, new List<string> { "REFSTR" });

                    oARow.CreateCellInfo(8, DCTUtility.GetDCTReportDataSet(dctCntx.DCTReportArray, typeString, Condition.None));
               
            }
        }

        /// <summary>
        /// The budget variant takes its properties from GetCustomAlfaPropForBudget rather than from
        /// the class, and then adjusts rows by property name. For the ProjectCost stereotype, the
        /// first property whose first type-info entry is CostType gets a CostType-specific
        /// reference filter in cell 7.
        /// </summary>
        public static AlfaDataSet GetBudgetValueClassPropertyDataSet(DCTCntx dctCntx, BudgetCntx budgetCntx)
        {
            var culture = GetPrimaryLanguageCulture(dctCntx.Cntx, dctCntx.DataCaptureTemplate.PrimaryLanguage);

            var propertyDataSet = DataSetManager.CreatePropertyDetailsDataSet(dctCntx.Cntx, "pCostClassProperties");
            if (string.IsNullOrWhiteSpace(dctCntx.DataCaptureTemplate.Class))
                return propertyDataSet;

            var dsReferenceFilterType = DCTUtility.GetEnumDCTReferenceFilterType(dctCntx.Cntx, null);
            var alfaProperties = DCTUtility.GetCustomAlfaPropForBudget(dctCntx.Cntx, budgetCntx);


            // Both stay null unless the budget stereotype is exactly "ProjectCost", which disables
            // the cell-7 replacement further down.
            AlfaDataSet dsReferenceFilterType2 = null;
            AlfaProperty filterProperty = null;
            if ("ProjectCost".Equals(budgetCntx.DCTStereotype))
            {
                dsReferenceFilterType2 = DCTUtility.GetEnumDCTReferenceFilterType(dctCntx.Cntx, "CostType");
                filterProperty = alfaProperties.FirstOrDefault(
                    property => property.TypeInfo.Count > 0 && property.TypeInfo[0].Equals("CostType"));
                if (filterProperty != null)
                {
                    dsReferenceFilterType2 = DCTUtility.GetEnumDCTReferenceFilterType(dctCntx.Cntx, "CostType");
                }
            }
            foreach (var alfaProperty in alfaProperties)
            {
                var oARow = propertyDataSet.AddEmptyRow();

                var dsFilterTypeInstance = new AlfaDataSet();
                dsFilterTypeInstance.CopyFrom(dsReferenceFilterType);

                // When there is no second filter set, this copy stays empty and is never attached
                // to the row.
                var dsFilterTypeInstance2 = new AlfaDataSet();
                if (dsReferenceFilterType2 != null)
                {
                    dsFilterTypeInstance2.CopyFrom(dsReferenceFilterType2);
                }

                FillCommonRowProperties(dctCntx, oARow, alfaProperty, culture.LCID, dsFilterTypeInstance,
                    propertyDataSet);

                AlfaDataSetCellInfo cellinfo2 = null;
                // FillCommonRowProperties has already attached the general filter as cell 7, so it
                // is removed before the CostType filter is attached in its place.
                if (alfaProperty.Type == AlfaValueType.Reference && filterProperty != null &&
                    alfaProperty.Name.Equals(filterProperty.Name))
                {
                    oARow.RemoveCellInfo(7);
                    oARow.CreateCellInfo(7, dsFilterTypeInstance2);
                }

                switch (alfaProperty.Name)
                {
                    // Currency rows lose cells 8, 7 and 9 after the common fill, so none of those
                    // per-row choices are offered for currency.
                    case "Currency":
                        oARow.RemoveCellInfo(8);
                        oARow.RemoveCellInfo(7); // also filter is not applicable
                        oARow.RemoveCellInfo(9); // if currency no scale
                        break;
                    case "MonetaryType":
                        if (cellinfo2 != null)
                        {
                            var stereoType2Row = cellinfo2.Range.FindRowByValue("Name", "Stereotype");
                            cellinfo2.Range.Rows.Remove(stereoType2Row);
                        }
                        break;
                    // Owner is prefilled from the project report only for the CostAccrual and
                    // CashoutPlanning cost definition types, while Project is prefilled in every
                    // case.
                    case "Owner":
                        if ("CostAccrual".Equals(budgetCntx.ProjectCostDefType) ||
                            "CashoutPlanning".Equals(budgetCntx.ProjectCostDefType))
                        {
                            PreFillProjectProperty(oARow, dctCntx.ReportDataSet, budgetCntx.ProjectReport);
                        }

                        break;
                    case "Project":
                        PreFillProjectProperty(oARow, dctCntx.ReportDataSet, budgetCntx.ProjectReport);
                        break;
                }

                // Hint must equal the exact string "1"; any other value, including null, leaves
                // column 14 untouched.
                if (alfaProperty.Hint == "1") // Mandatory handling
                {
                    oARow.Values[14].Set(true);
                }
            }

            AddCommonColumns(propertyDataSet);
            propertyDataSet.Name = "ClassProperties";
            propertyDataSet.GenerateRowID();
            return propertyDataSet;
        }

        /// <summary>
        /// Role type rows come entirely from FillRollType, which is given the whole context and the
        /// target data set.
        /// </summary>
        public static AlfaDataSet GetRoleTypeDataSet(DCTCntx dctCntx)
        {
            var propertyDataSet = DataSetManager.CreatePropertyDetailsDataSet(dctCntx.Cntx, "pRoleType");
            if (string.IsNullOrWhiteSpace(dctCntx.DataCaptureTemplate.Class))
                return propertyDataSet;

            var alfaClass = dctCntx.Cntx.ModelSource.FindClassByName(dctCntx.DataCaptureTemplate.Class);
            FillRollType(dctCntx, propertyDataSet);
            AddCommonColumns(propertyDataSet);
            propertyDataSet.Name = "RoleTypes";
            propertyDataSet.GenerateRowID();
            return propertyDataSet;
        }

        public static AlfaDataSet GetIndicatorTypeDataSet(DCTCntx dctCntx)
        {
            var propertyDataSet = DataSetManager.CreatePropertyDetailsDataSet(dctCntx.Cntx, "pIndicatorType");
            if (string.IsNullOrWhiteSpace(dctCntx.DataCaptureTemplate.Class))
                return propertyDataSet;
            var alfaClass = dctCntx.Cntx.ModelSource.FindClassByName(dctCntx.DataCaptureTemplate.Class);
            // Indicator rows are added only when the database query reports indicator support for
            // the class name; otherwise the set keeps only the common columns.
            var isSupported = DBQuery.IsSupportIndicator(dctCntx.Cntx,alfaClass.Name);
            if (isSupported)
                FillIndicatorTypes(dctCntx, propertyDataSet, alfaClass, dctCntx.DataCaptureTemplate.ClassStereotype);
            AddCommonColumns(propertyDataSet);
            propertyDataSet.Name = "Indicators";
            propertyDataSet.GenerateRowID();
            return propertyDataSet;
        }

        public static AlfaDataSet GetLifeCycleDataSet(DCTCntx dctCntx)
        {
            var propertyDataSet = DataSetManager.CreatePropertyDetailsDataSet(dctCntx.Cntx, "pLifeCycle");
            if (string.IsNullOrWhiteSpace(dctCntx.DataCaptureTemplate.Class))
                return propertyDataSet;
            var alfaClass = dctCntx.Cntx.ModelSource.FindClassByName(dctCntx.DataCaptureTemplate.Class);
            // Life cycle rows are added only when the template opts in through CaptureLifeCycle.
            if (dctCntx.DataCaptureTemplate.CaptureLifeCycle)
                AddObjectLifeCycleRows(dctCntx, propertyDataSet);
            AddCommonColumns(propertyDataSet);
            propertyDataSet.Name = "LifeCycles";
            propertyDataSet.GenerateRowID();
            return propertyDataSet;
        }

        /// <summary>
        /// Generic attributes come from the class configuration object, which is keyed by the class
        /// name or by "Class:Stereotype". For example, class Project with stereotype Internal looks
        /// up "Project:Internal", while a blank stereotype looks up "Project".
        /// </summary>
        public static AlfaDataSet GetGenericAttributeDataSet(DCTCntx dctCntx)
        {
            var propertyDataSet = DataSetManager.CreatePropertyDetailsDataSet(dctCntx.Cntx, "pGenericAttr");
            if (string.IsNullOrWhiteSpace(dctCntx.DataCaptureTemplate.Class))
                return propertyDataSet;

            // Get Configuration
            var classTypeString = dctCntx.DataCaptureTemplate.Class;
            if (!string.IsNullOrWhiteSpace(dctCntx.DataCaptureTemplate.ClassStereotype))
            {
                classTypeString = classTypeString + ":" + dctCntx.DataCaptureTemplate.ClassStereotype;
            }
            var genericAttributeManager = new GenericAttributeManager(dctCntx.Cntx);
            var classConfigurationManager = new ClassConfigurationManager(dctCntx.Cntx);
            var configurationObject = classConfigurationManager.GetConfigurationObject(classTypeString);
            var attributes = genericAttributeManager.GetAttributes(configurationObject);

            // Attributes are kept only when their type name matches a SupportedPropertyType member
            // name. Offending keys are collected first and removed in a second loop, so the key
            // collection is not changed while it is being enumerated.
            var activeDCTTypes = Enum.GetNames(typeof(SupportedPropertyType)).ToList();
            var removableKeys = new List<string>();
            // Remove not supported generic attribute types
            foreach (var key in attributes.Keys)
            {
                if (!activeDCTTypes.Contains(attributes[key].Type.ToString()))
                {
                    removableKeys.Add(key);
                }
            }
            foreach (var removableKey in removableKeys)
            {
                attributes.Remove(removableKey);
            }

            AddGenericAttributeRows(dctCntx, attributes, propertyDataSet);
            AddCommonColumns(propertyDataSet);
            propertyDataSet.Name = "GenericAttributes";
            propertyDataSet.GenerateRowID();
            return propertyDataSet;
        }

        /// <summary>
        /// Sorting by Mandatory descending puts true before false, then sorts by name. For example,
        /// optional A, mandatory C and mandatory B come out as B, C, A.
        /// </summary>
        public static List<AlfaProperty> GetValidDCTProperties(IAlfaContext aCntx, string className,
            string sClassSterotype)
        {
            var alfaDCTProperties = GetBriritorProperties(aCntx, className);
            RemoveInvalidProperties(aCntx, className, sClassSterotype, alfaDCTProperties);
            alfaDCTProperties = alfaDCTProperties.OrderByDescending(s => s.Mandatory).ThenBy(s => s.Name).ToList();
            return alfaDCTProperties;
        }

        public static List<AlfaProperty> GetValidSimpleDCTProperties(IAlfaContext aCntx, string className,
            string sClassSterotype)
        {
            var alfaDCTProperties = GetValidDCTProperties(aCntx, className, sClassSterotype);
            // RemoveAll works on the fresh list returned above, so excluding document-typed
            // properties here leaves other callers of GetValidDCTProperties unaffected.
            alfaDCTProperties.RemoveAll(p => p.Type == AlfaValueType.Document);
            return alfaDCTProperties;
        }

        public static List<AlfaProperty> GetValidDCTRefProperties(IAlfaContext aCntx, string className,
            string sClassSterotype)
        {
            // This is the complement of the simple list: only document-typed properties, sorted
            // with the same mandatory-first, then by-name order.
            return GetValidDCTProperties(aCntx, className, sClassSterotype).Where(s => s.Type == AlfaValueType.Document)
                .ToList().OrderByDescending(s => s.Mandatory).ThenBy(s => s.Name).ToList();
        }
        #endregion

        #region CreateXlxs
        /// <summary>
        /// Creates xlsx is separate thread since DataExporter does not work well with injected threads.
        /// </summary>
        public static string CreateXlxsInThread(DCTCntx dctCntx, ExcelDataSetArray excelDataSetArray, Dictionary<string, string> customFileProperties)
        {

            var fileName = string.Empty;
            var aCulture = GetPrimaryLanguageCulture(dctCntx.Cntx, dctCntx.rtDCT.PrimaryLanguage);
            // The lambda writes the captured fileName, and Join blocks the caller until the thread
            // finishes, so the value is read only after CreateXlxs has returned. Both cultures
            // come from the template's primary language, so culture-dependent formatting during
            // export follows that language.
            var createXlxsThread = new Thread(() => { fileName = CreateXlxs(dctCntx, excelDataSetArray, customFileProperties); })
            {
                CurrentCulture = aCulture,
                CurrentUICulture = aCulture
            };

            createXlxsThread.Start();
            createXlxsThread.Join();
            // CreateXlxs catches and logs its own exceptions, so an empty name only appears if it
            // failed before composing the path. A failure while writing still returns the composed
            // name.
            if (string.IsNullOrWhiteSpace(fileName))
                throw new Exception(String.Format(ExtensionsTr.Tr(DCTErrorMsg.ExcelCreationFailed)));
            return fileName;
        }

        public static string CreateXlxs(DCTCntx dctCntx, ExcelDataSetArray excelDataSetArray, Dictionary<string, string> customFileProperties)
        {
            var fileName = string.Empty;
            try
            {
                // The base gets a trailing underscore, or becomes null so that the concatenation
                // adds nothing. For example, base Budget gives Budget_<guid>.xlsx, and a blank
                // base gives <guid>.xlsx.
                var fileNameBase = string.IsNullOrWhiteSpace(dctCntx.DataCaptureTemplate.FileNameBase)
                    ? null
                    : dctCntx.DataCaptureTemplate.FileNameBase + "_";
                if (string.IsNullOrWhiteSpace(dctCntx.tempDir))
                    fileName = AlfaRunTimeEnv.TmpPhysicalPath + "\\" + fileNameBase + AlfaGuid.New() + ".xlsx";
                else
                {
                    // tempDir is prefixed directly with no separator, so it must already end with
                    // one. The runtime temp path branch adds a backslash itself.
                    fileName = dctCntx.tempDir + fileNameBase + AlfaGuid.New() + ".xlsx";
                }

                var aPORenderSettings = new PORenderSettings {ExportType = AlfaExportType.Export};
                // DataValidation is turned on so that the cell-info ranges attached to rows can be
                // written as validation lists in the workbook.
                var aExcelWriter = new AlfaDataSetExcelWriterEx(AlfaRunTimeEnv.ModelSource, aPORenderSettings) {DataValidation = true};
                aExcelWriter.WriteDataSet(fileName, excelDataSetArray, customFileProperties,"Export");
            }
            catch (Exception ex)
            {
                // The message combines the current method name with the formatted exception. The
                // null-conditional lets logging proceed with a null writer when the context is
                // missing.
                FileHelper.WriteLogs(
                    CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ex, AlfaExtensions.CORE), dctCntx.Cntx?.LogWriter);
            }

            return fileName;
        }

        /// <summary>
        /// This overload writes to a fixed path with no custom file properties and no sheet name
        /// argument, does not catch exceptions, and returns that same path.
        /// </summary>
        public static string CreateXlxs(ExcelDataSetArray excelDataSetArray)
        {
            var fileName = "C:\\Temp\\temp.xlsx";
           
            var aPORenderSettings = new PORenderSettings {ExportType = AlfaExportType.Export};
            var aExcelWriter = new AlfaDataSetExcelWriterEx(AlfaRunTimeEnv.ModelSource, aPORenderSettings) {DataValidation = true};
            aExcelWriter.WriteDataSet(fileName, excelDataSetArray, new Dictionary<string, string>());
            return fileName;
        }
        #endregion
    }
}
