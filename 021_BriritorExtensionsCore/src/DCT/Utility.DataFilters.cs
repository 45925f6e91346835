/*
 * Turns budget and reference report data into rows of a data capture dataset, and supplies the
 * filters and lookups that export step relies on. FillBudgetData drives the flow: it reads report
 * rows, narrows each row's reference list with FilterDataByTypeInfo and FilterDataByValue, and
 * writes property values, currency, project and per-period budget amounts into dsExcel. The other
 * helpers build property-type maps, image strings, value ranges for properties, operation-column
 * info and report reference lists. GetImagePropertyDataSetFromReport changes the context's current
 * culture and restores it in a finally block.
 */
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using ITPlanSolution;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Briritor.Extensions.Core.DCT
{
    public partial class Utility
    {
        /// <summary>
        /// Fills dsExcel with one row per report row that still has references after filtering. The
        /// first remaining reference is the object whose properties fill the template columns;
        /// every reference in the list is also read as a budget entry whose Value lands in a year
        /// or date column. If the report returns null or no rows, dsExcel is left unchanged.
        /// </summary>
        private static void FillBudgetData(IAlfaContext aCntx, RuntimeDataCaptureTemplate rtTemplate, AlfaDataSet dsExcel, bool sample = false)
        {
            // The primary-language culture supplies the LCID used to read the default value of
            // translatable properties.
            var lcid = GetPrimaryLanguageCulture(aCntx, rtTemplate.PrimaryLanguage);
            var dsReportData = GetBudgetReportDataWithParam(aCntx, rtTemplate, sample);
            if (dsReportData == null)
            {
                return;
            }
            if (dsReportData.GetRowsReferences().Count == 0)
            {
                return;
            }
            // Template currency list: budget values whose currency is outside this list are
            // converted into a single base currency below.
            var currencyRef = rtTemplate.DCTARGS.Budget.CurrencyList;
            CurrencyManager currencyManager = new CurrencyManager(aCntx);
            // Each report row carries its references as a comma-separated string in this column.
            var iRefStrArryIndex = dsReportData.GetColIndex("REFSTRLIST");
            // The Currency column is found by detail name, and stays at -1 when the template has
            // no such detail.
            var budgetCurrencyTemp = rtTemplate.RuntimeDataCaptureTemplateDetails.FirstOrDefault(s => s.Name.Equals("Currency"));
            var iBudgetCurrencyInDsExcel = -1;
            if (budgetCurrencyTemp != null)
            {
                iBudgetCurrencyInDsExcel = dsExcel.GetColIndex(budgetCurrencyTemp.Name);
            }
            //ds已经有了project  就不取refstrlist中的了
            var projectRefIndex = dsReportData.GetColIndex("Project");
            var projectColumnIndex = dsExcel.GetColIndex("Project");
            AlfaDataSet projectRange = null;
            Boolean bProjectRangeExits = false;
            // The Project column's range maps project references to display strings;
            // bProjectRangeExits is true only when that range has rows.
            if (projectColumnIndex > -1)
            {
                projectRange = dsExcel.GetColInfo("Project")?.Range;
                bProjectRangeExits = projectRange != null && projectRange.Count > 0;
            }
           
            // Cash-out planning keys budget columns by full date; every other cost type keys them
            // by an integer year.
            bool isCashOut = "CashoutPlanning".Equals(rtTemplate.ProjectCostType);
            List<AlfaProperty> alfaProperties = GetBriritorProperties(aCntx, rtTemplate.Class);
            AlfaClass rdctClass = aCntx.FindClassByName(rtTemplate.Class);
            foreach (AlfaDataSetRow row in dsReportData.Rows)
            {
                // Parses this row's reference string and filters it in place, first by the
                // referenced-class and stereotype rules of Reference details, then by the
                // template's class stereotype; rows with nothing left produce no output.
                var refArray = new AlfaRefArray(AlfaStrArray.FromCommaString(row.GetString(iRefStrArryIndex, true)));
                FilterDataByTypeInfo(aCntx, refArray, rtTemplate);
                FilterDataByValue(aCntx, refArray, DCTConstants.PropertyStereotype, rtTemplate.ClassStereotype);
                if (refArray.Count == 0)
                {
                    continue;
                }
                var instref = refArray.First();
                var inst = aCntx.GetInstance(instref);
                var newRow = dsExcel.AddEmptyRow();
                newRow.Reference = instref;
                // Column 1 stores the filtered reference list as a comma string, so the row keeps
                // every budget entry it was built from.
                newRow.Values[1].Set(refArray.ToCommaString());
                foreach (var dctDetails in rtTemplate.RuntimeDataCaptureTemplateDetails)
                {
                    // col is the dsExcel column for this detail, found by the detail's name rather
                    // than its property name.
                    var col = dsExcel.GetColIndex(dctDetails.Name);
                    switch (dctDetails.PropertyType)
                    {
                        case SupportedPropertyType.Boolean:
                        case SupportedPropertyType.Integer:
                        case SupportedPropertyType.Real:
                        case SupportedPropertyType.String:
                        case SupportedPropertyType.Text:
                        case SupportedPropertyType.Time:
                        case SupportedPropertyType.Url:
                        case SupportedPropertyType.Email:
                            // Scalar types are written only when the property exists on the
                            // template class, as resolved by GetBriritorProperties.
                            var alfaProperty = alfaProperties.FirstOrDefault(s => s.Name.Equals(dctDetails.Property));
                            if (alfaProperty != null)
                            {
                                var isSupportsTranslation = alfaProperty.IsSupportDataTranslation(rdctClass);
                                if (isSupportsTranslation)
                                {
                                    // For translatable properties the main column gets the
                                    // primary-language value, and each supported language gets its
                                    // own column named by GenerateSupportedLanguageColumnName. A
                                    // language with no matching CultureInfo is logged and skipped,
                                    // so that column stays empty.
                                    string defaultValue = inst.GetValueByCulture(aCntx, dctDetails.Property, lcid.LCID);
                                    newRow.Values[col].Set(defaultValue);
                                    foreach (string language in rtTemplate.SuportedLanguages)
                                    {
                                        var tempCulture = GetCultureInfoByName(language);
                                        if (tempCulture == null)
                                        {
                                            FileHelper.WriteLogs($"{CommonUtils.GetCurrentMethodName()}{APIExManager.GetExceptionMessage(ExtensionsTr.Translate(string.Format("CultureInfo '{0}' doesn't exist", language), true), AlfaExtensions.CORE)}", aCntx.LogWriter, AlfaLogEntryType.ERROR);
                                            continue;
                                        }
                                        string languageValue = inst.GetValueByCulture(aCntx, dctDetails.Property, tempCulture.LCID);
                                        var languageIndex = dsExcel.GetColIndex(DataCaptureTemplateDetails.GenerateSupportedLanguageColumnName(dctDetails.Name, language));
                                        newRow.Values[languageIndex].Set(languageValue);
                                    }
                                }
                                else
                                {
                                    // Non-translatable values are written as their string form; a
                                    // null value leaves a null string.
                                    var dataValue = inst.GetValue(alfaProperty.Name)?.ToString();
                                    newRow.Values[col].Set(dataValue);
                                }
                            }
                            break;
                        case SupportedPropertyType.Date:
                        case SupportedPropertyType.DateTime:
                            var alfaDateTypeProperty = alfaProperties.FirstOrDefault(s => s.Name.Equals(dctDetails.Property));
                            if (alfaDateTypeProperty != null)
                            {
                                // Date values are set as the raw value rather than text, which
                                // keeps the cell typed as a date.
                                newRow.Values[col].Set(inst.GetValue(alfaDateTypeProperty.Name));
                            }
                            break;
                        case SupportedPropertyType.DateArray:
                        case SupportedPropertyType.DateTimeArray:
                        case SupportedPropertyType.IntegerArray:
                        case SupportedPropertyType.TimeArray:
                        case SupportedPropertyType.RealArray:
                        case SupportedPropertyType.StringArray:
                        case SupportedPropertyType.UrlArray:
                            // Array properties may multiply rows. For a Class-stereotype template
                            // only the first value goes into this row. Otherwise each value
                            // produces a copy of the row as it stands now, holding that value,
                            // appended to dsExcel.
                            var arryValues = aCntx.GetStrArrayValue(instref, dctDetails.Property);
                            if (arryValues.IsNullOrEmpty() || arryValues.Count <= 0)
                            {
                                break;
                            }
                            foreach (var arryValue in arryValues)
                            {
                                if (rtTemplate.Stereotype.Equals(DCTStereotype.Class))
                                {
                                    newRow.Values[col].Set(arryValue);
                                    break;
                                }
                                var tempDataSetRow = newRow.CreateCopy(true);
                                tempDataSetRow.Values[col].Set(arryValue);
                                dsExcel.AddRow(tempDataSetRow, false);
                            }
                            // For Reference-stereotype templates the original row is retagged with
                            // tempRef and then removed by that reference, leaving only the
                            // per-value copies. Example: values "a" and "b" give two rows holding
                            // "a" and "b" and no row holding neither. Templates of other
                            // stereotypes keep the original row next to the copies.
                            if (rtTemplate.Stereotype.Equals(DCTStereotype.Reference))
                            {
                                newRow.Reference = DCTConstants.tempRef;
                                dsExcel.RemoveRow(DCTConstants.tempRef);
                            }
                            break;
                        case SupportedPropertyType.Reference:
                            // Only the first referenced object is shown. Its display text is the
                            // first column of the matching row in this column's range, or else the
                            // model's reference image when the range has no match or the text is
                            // blank.
                            AlfaDataSet refColInfo = dsExcel.GetColInfo(dctDetails.Name).Range;
                            var refValue = aCntx.GetRefArrayValue(inst, dctDetails.Property);
                            if (refValue != null && refValue.Count > 0)
                            {
                                string refDisplayStr = string.Empty;
                                if (refColInfo != null && refColInfo.Count > 0)
                                {
                                    AlfaDataSetRow unitRow = refColInfo.Rows.FindRowByReference(refValue[0]);
                                    if (unitRow != null)
                                    {
                                        refDisplayStr = unitRow.GetString(0, true);
                                    }
                                }
                                refDisplayStr = string.IsNullOrWhiteSpace(refDisplayStr) ? aCntx.ModelSource.GetRefImage(refValue[0])?.Image : refDisplayStr;
                                newRow.Values[col].Set(refDisplayStr);
                            }

                            break;
                        // PropertySet and ReferenceArray cells are left empty here, and so are
                        // types with no case, such as Role and Indicator.
                        case SupportedPropertyType.PropertySet:
                            break;
                        case SupportedPropertyType.ReferenceArray:
                            break;
                    }
                }
                var currency = aCntx.GetRefValue(instref, "Currency");
                var baseCurrencyRef = currency;
                // baseCurrencyRef stays the object's currency when it is already in the template's
                // list; budget values are then converted into it only if their own currency is
                // outside the list.
                if (!currencyRef.Contains(currency))
                {
                    // When the object's currency is not in the template list, the base currency is
                    // the system base currency if the list contains it, and otherwise the first
                    // entry in the list.
                    baseCurrencyRef = currencyRef.Contains(currencyManager.BaseCurrency.Reference) ? currencyManager.BaseCurrency.Reference : currencyRef.First();
                    // With more than one allowed currency, the row's Currency cell shows the
                    // chosen base currency. Example: list {EUR, USD}, object currency GBP, system
                    // base USD gives base USD, and the Currency cell shows USD's image.
                    if (currencyRef.Count > 1 && !currencyRef.Contains(currency))
                    {
                        string currencyDisplayStr = aCntx.ModelSource.GetRefImage(baseCurrencyRef)?.Image;
                        newRow.Values[iBudgetCurrencyInDsExcel].Set(currencyDisplayStr);
                    }
                }
                // Business-case templates take the project from the report row's own Project
                // column and show it through the Project range, falling back to the reference
                // image.
                if (rtTemplate.ProjectCostType == ProjectCostDefType.BusinessCase)
                {
                    AlfaReference projectRefForRow = row.GetReference(projectRefIndex);
                    string projectDisplayString = string.Empty;
                    if (bProjectRangeExits)
                    {
                        AlfaDataSetRow projectRow = projectRange.Rows.FindRowByReference(projectRefForRow);
                        if (projectRow != null)
                        {
                            projectDisplayString = projectRow.GetString(0, true);
                        }
                    }
                    projectDisplayString = string.IsNullOrWhiteSpace(projectDisplayString) ? aCntx.ModelSource.GetRefImage(projectRefForRow)?.Image : projectDisplayString;
                    newRow.Values[projectColumnIndex].Set(projectDisplayString);
                }         
                // Each reference is read as a budget entry. Its period selects the target column,
                // and entries whose column does not exist in dsExcel are dropped. When two entries
                // map to the same column, the later one overwrites the earlier.
                foreach (AlfaReference budgetInst in refArray)
                {
                    var budgetYearCol = -1;
                    int budgetYear = 0;
                    double budgetValue = 0;
                    AlfaReference budgetCurrency = AlfaReference.Empty;
                    if (isCashOut)
                    {
                        DateTime dtDate = aCntx.GetDateTimeValue(budgetInst, "Date");
                        // Cash-out entries go to the column named by their Date formatted as
                        // yyyy-MM-dd. The date's year is kept for currency conversion.
                        budgetYearCol = dsExcel.GetColIndex(dtDate.ToString("yyyy-MM-dd"));
                        budgetYear = dtDate.Year;
                        budgetValue = aCntx.GetRealValue(budgetInst, "Value");
                        budgetCurrency = aCntx.GetRefValue(budgetInst, "Currency");
                    }
                    else
                    {
                        budgetYear = aCntx.GetIntValue(budgetInst, "Year");
                        // Yearly entries go to the column whose name is the Year's digits, so a
                        // Year of N lands in the column named N.
                        budgetYearCol = dsExcel.GetColIndex(budgetYear.ToString());
                        budgetValue = aCntx.GetRealValue(budgetInst, "Value");
                        budgetCurrency = aCntx.GetRefValue(budgetInst, "Currency");
                    }
                    if (budgetYearCol >= 0)
                    {
                        // Only amounts in currencies outside the template list are converted, into
                        // baseCurrencyRef at the entry's year. Example: list {EUR, USD}, base USD:
                        // a GBP amount is converted to USD, while a EUR amount is written
                        // unchanged.
                        if (!currencyRef.Contains(budgetCurrency))
                        {
                            budgetValue = currencyManager.ConvertCurrency(budgetCurrency, baseCurrencyRef, budgetValue, budgetYear);
                        }
                        newRow.Values[budgetYearCol].Set(budgetValue);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a name-keyed map of the detail types the import side needs. Scalar, Reference,
        /// ReferenceArray, Role and Indicator details each get an entry with name and type; array
        /// types and PropertySet are left out.
        /// </summary>
        private static RDCTPropertyInfoList ParseAlfaPropertyInfo(List<RuntimeDataCaptureTemplateDetails> dctProperties)
        {
            RDCTPropertyInfoList rdctPropTypeList = new RDCTPropertyInfoList();
            foreach (var dctDetails in dctProperties)
            {

                switch (dctDetails.PropertyType)
                {
                    case SupportedPropertyType.Boolean:
                    case SupportedPropertyType.Date:
                    case SupportedPropertyType.DateTime:
                    case SupportedPropertyType.Integer:
                    case SupportedPropertyType.Real:
                    case SupportedPropertyType.String:
                    case SupportedPropertyType.Text:
                    case SupportedPropertyType.Time:
                    case SupportedPropertyType.Url:
                    case SupportedPropertyType.Email:
                        RDCTPropertyInfo propInfo = new RDCTPropertyInfo();
                        propInfo.Name = dctDetails.Name;
                        propInfo.PropertyType = dctDetails.PropertyType;
                        rdctPropTypeList.PropertyInfo.Add(dctDetails.Name, propInfo);
                        break;
                    case SupportedPropertyType.Reference:
                        RDCTPropertyInfo propInfo1 = new RDCTPropertyInfo();
                        propInfo1.Name = dctDetails.Name;
                        propInfo1.PropertyType = dctDetails.PropertyType;
                        rdctPropTypeList.PropertyInfo.Add(dctDetails.Name, propInfo1);
                        break;
                    case SupportedPropertyType.ReferenceArray:
                        RDCTPropertyInfo propInfo2 = new RDCTPropertyInfo();
                        propInfo2.Name = dctDetails.Name;
                        propInfo2.PropertyType = dctDetails.PropertyType;
                        rdctPropTypeList.PropertyInfo.Add(dctDetails.Name, propInfo2);
                        break;
                    case SupportedPropertyType.Role:
                        RDCTPropertyInfo propInfo3 = new RDCTPropertyInfo();
                        propInfo3.Name = dctDetails.Name;
                        propInfo3.PropertyType = dctDetails.PropertyType;
                        // Role details carry the referenced class, its stereotype and the role
                        // type encoded in the detail name, and ParseRoleTypeFromName decodes them.
                        RoleInfo roleInfo = DataCaptureTemplateDetails.ParseRoleTypeFromName(dctDetails.Name);
                        propInfo3.RefClass = roleInfo.RefClass;
                        propInfo3.RefClassSterteotype = roleInfo.RefClassSterteotype;
                        propInfo3.RoleType = roleInfo.RoleType;
                        rdctPropTypeList.PropertyInfo.Add(dctDetails.Name, propInfo3);
                        break;
                    case SupportedPropertyType.Indicator:
                        RDCTPropertyInfo propInfo4 = new RDCTPropertyInfo();
                        propInfo4.Name = dctDetails.Name;
                        propInfo4.PropertyType = dctDetails.PropertyType;
                        rdctPropTypeList.PropertyInfo.Add(dctDetails.Name, propInfo4);
                        break;
                }
            }
            return rdctPropTypeList;
        }

        /// <summary>
        /// Image properties are the class settings' comma-separated list, split without trimming.
        /// When the settings give none, the single property Name is used.
        /// </summary>
        private static AlfaStrArray GetImageProperties(IAlfaContext aCntx, AlfaReference refObj, string stereotype)
        {
            AlfaStrArray imageProperties = new AlfaStrArray();
            var classSettings = aCntx.GetClassSettings(refObj, stereotype);
            if (classSettings != null && !string.IsNullOrWhiteSpace(classSettings.ImageProperties))
            {
                imageProperties.AddRange(classSettings.ImageProperties.Split(','));
            }
            if (imageProperties.Count == 0)
            {
                imageProperties.Add("Name");
            }
            return imageProperties;
        }

        /// <summary>
        /// Builds a reference-to-text dataset for every row reference of the report. Column 0 holds
        /// the reference string, column 1 holds the image text in the requested culture, and each
        /// row is tagged with its reference.
        /// </summary>
        private static AlfaDataSet GetImagePropertyDataSetFromReport(IAlfaContext aCntx, AlfaDataSet reportDataSet, string stereotype, int culture)
        {
            var oldCulture = aCntx.ModelSource.CurrentCulture.Name;
            var imageDs = new AlfaDataSet();
            try
            {
                // Switching the context culture makes the image values come out in the requested
                // language; the finally block restores the previous culture even when building
                // fails.
                DCTUtility.ChangeCulture(aCntx, culture);
                imageDs = DataSetManager.CreateAlfaReferenceDataSet();
                // Grouping by class id means image properties are looked up once per class instead
                // of once per reference.
                var refGrps = reportDataSet.GetRowsReferences().GroupBy(x => x.ClassId);
                foreach (var refGrp in refGrps)
                {
                    var refClassName = aCntx.FindClassById(refGrp.Key).Name;
                    var imageProps = GetImageProperties(aCntx, refClassName, stereotype);
                    var refs = refGrp.ToList();
                    foreach (var objRef in refs)
                    {
                        // The image is the values of the class's image properties joined with
                        // single spaces.
                        var imageString = aCntx.GetInstanceImage(objRef, imageProps, " ");
                        var imageRow = imageDs.AddEmptyRow();
                        imageRow.Values[0].Set(objRef.ToString());
                        imageRow.Values[1].Set(imageString);
                        imageRow.Reference = objRef;
                    }
                }
            }
            finally
            {
                DCTUtility.ChangeCulture(aCntx, oldCulture);
            }
            return imageDs;
        }

        /// <summary>
        /// Appends one row to the details dataset, with the reference string, name and caption in
        /// columns 0 to 2.
        /// </summary>
        private static void AddDCTDRow(AlfaDataSet dsDCTD, string refStr, string name, string caption)
        {
            var newRow = dsDCTD.AddEmptyRow();
            newRow[0].Set(refStr);
            newRow[1].Set(name);
            newRow[2].Set(caption);
        }

        /// <summary>
        /// Returns the allowed values for a property. Which source is used depends on the property:
        /// stereotype, status, state, enum, business relevance, or none, in which case the result
        /// is an empty array.
        /// </summary>
        private static AlfaStrArray GetPropertyRangeValues(DCTCntx dctCntx, AlfaProperty alfaProperty)
        {
            IAlfaContext aCntx = dctCntx.Cntx;
            RuntimeDataCaptureTemplate rtTemplate = dctCntx.rtDCT;
            var alfaClass = aCntx.FindClassByName(rtTemplate.Class);
            AlfaStrArray alfaProps = new AlfaStrArray();
            if (alfaProperty.Name.Equals(DCTConstants.PropertyStereotype))
            {
                // Stereotype range: all stereotypes of the template class, narrowed to the
                // template's own class stereotype when one is set. A class without stereotypes
                // gives an empty range.
                if (alfaClass.Stereotypes.Count > 0)
                {
                    alfaProps.AddRange(alfaClass.Stereotypes.GetNames());
                    if (!string.IsNullOrWhiteSpace(rtTemplate.ClassStereotype))
                    {
                        alfaProps.Clear();
                        alfaProps.Add(rtTemplate.ClassStereotype);
                    }
                }
            }
            else if (alfaProperty.Name.Equals(DCTConstants.PropertyStatus))
            {
                var classNameWithStereotype = alfaClass.Name;
                if (!string.IsNullOrWhiteSpace(rtTemplate.ClassStereotype))
                {
                    // Status sets are looked up by class name, with ":" and the stereotype
                    // appended when the template has one. Example: class Risk with stereotype
                    // Major is looked up as "Risk:Major".
                    classNameWithStereotype += ":" + rtTemplate.ClassStereotype;
                }
                alfaProps = aCntx.ReleaseStatusManager.GetObjectStatusSet(classNameWithStereotype);
            }
            else if (alfaProperty.Name.Equals(DCTConstants.PropertyState))
            {
                alfaProps = AlfaCore.ObjectStateManager.GetStateNames(aCntx);
            }
            else if ((!string.IsNullOrWhiteSpace(alfaProperty.EnumInfo)))
            {
                AlfaEnum alfaEnum = aCntx.ModelSource.EnumManager.FindEnum(alfaProperty.EnumInfo);
                if (alfaEnum == null)
                {
                    // An unknown enum name yields an empty range.
                    return alfaProps;
                }
                AlfaDataSet enumDS;
                // Enums marked for translation are built in the template's culture by the local
                // CreateEnumDataSet; other enums come from the context. Either way only the first
                // column, the display values, becomes the range.
                if (alfaEnum.ExtractForTranslation)
                {
                    enumDS = CreateEnumDataSet(aCntx, alfaProperty.EnumInfo, dctCntx.pCultureInfo.LCID, false, false);
                }
                else
                {
                    enumDS = aCntx.CreateEnumDataSet(alfaProperty.EnumInfo, false, false);
                }               
                var enumColumn = enumDS.GetColumnStrArray(0, false);
                alfaProps.AddRange(enumColumn);
            }
            else if (DCTUtility.IsBusinessSupportedClassProperty(alfaClass.Name, alfaProperty.Name))
            {
                AlfaStrArray relevance = DCTUtility.GetRelevance(aCntx);
                alfaProps.AddRange(relevance);
            }
            return alfaProps;
        }

        /// <summary>
        /// Narrows instRefs in place to objects whose fProperty value exactly equals fValue. A
        /// blank fValue disables the filter. When no values can be read at all, every reference is
        /// removed.
        /// </summary>
        private static void FilterDataByValue(IAlfaContext aCntx, AlfaRefArray instRefs, string fProperty, string fValue)
        {
            if (string.IsNullOrWhiteSpace(fValue))
            {
                return;
            }
            AlfaDataSet instClassStereotype = aCntx.GetDataSet(instRefs, fProperty, null);
            if (instClassStereotype.Count == 0)
            {
                instRefs.Clear();
                return;
            }
            // Iterating backwards keeps RemoveAt from shifting entries that have not been checked
            // yet.
            for (int i = instRefs.Count - 1; i > -1; i--)
            {
                AlfaDataSetRow row = instClassStereotype.Rows.FindRowByReference(instRefs[i]);
                if (row == null)
                {
                    instRefs.RemoveAt(i);
                }
                else
                {
                    string refInstValue = row.GetString(0, false);
                    // References with no row, a blank value, or a value that is not an exact,
                    // case-sensitive match are removed. Example: with fValue "Major", values
                    // "Major", "major" and "" keep only the first.
                    if (string.IsNullOrWhiteSpace(refInstValue) || !fValue.Equals(refInstValue))
                    {
                        instRefs.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Applies each Reference detail's filter to instRefs in place. Instances are dropped when
        /// the object in that property is of a class, stereotype or report result that the detail
        /// does not allow. Instances whose property is null or empty are always kept.
        /// </summary>
        private static void FilterDataByTypeInfo(IAlfaContext aCntx, AlfaRefArray instRefs, RuntimeDataCaptureTemplate rtTemplate)
        {
            var rdctClass = aCntx.FindClassByName(rtTemplate.Class);
            foreach (var dctDetails in rtTemplate.RuntimeDataCaptureTemplateDetails)
            {
                if (dctDetails.PropertyType == SupportedPropertyType.Reference)
                {
                    var alfaProperty = rdctClass.GetProperty(dctDetails.Property);
                    List<AlfaClassInfo> validClassStereotypes = new List<AlfaClassInfo>();
                    List<int> validTypeInfoClassRefs = new List<int>();
                    // PropertyDetails lists the allowed referenced class names, separated by
                    // commas; a detail with none applies no filter.
                    var refClasses = dctDetails.PropertyDetails?.Split(',').ToList();
                    if (refClasses != null && refClasses.Count() != 0)
                    {
                        // The artifact marker is replaced by the concrete classes named in
                        // ReferenceClassStereotype entries.
                        if (refClasses.Contains(DCTConstants.ArtifactClass))
                        {
                            //remove artifact
                            refClasses.Remove(DCTConstants.ArtifactClass);
                            var classStereo = DataCaptureTemplateDetails.ParseReferenceClassStereotype(dctDetails.ReferenceClassStereotype);
                            foreach (var item in classStereo)
                            {
                                if (!string.IsNullOrWhiteSpace(item.RefClass))
                                {
                                    refClasses.Add(item.RefClass);
                                }
                            }
                        }
                        foreach (var refClass in refClasses)
                        {
                            var refRdclss = aCntx.FindClassByName(refClass);
                            if (refRdclss != null)
                            {
                                // Every resolvable class is allowed by id. A stereotype rule is
                                // built only for classes that have stereotypes while the detail
                                // configures some.
                                validTypeInfoClassRefs.Add(refRdclss.Id);
                            }
                            if (refRdclss == null || !refRdclss.HasStereotypes || dctDetails.ReferenceClassStereotype.IsNullOrEmpty())
                            {

                                continue;
                            }
                            var classStereo = DataCaptureTemplateDetails.ParseReferenceClassStereotype(dctDetails.ReferenceClassStereotype);
                            foreach (var item in classStereo)
                            {
                                // Stereotype entries without a class apply to the class being
                                // processed. Only stereotypes that the class really defines are
                                // kept as allowed.
                                if (string.IsNullOrWhiteSpace(item.RefClass))
                                {
                                    item.RefClass = refClass;
                                }
                            }
                            AlfaClassInfo validClassStereo = new AlfaClassInfo();
                            validClassStereo.ClassId = refRdclss.Id;
                            validClassStereo.ClassName = refRdclss.Name;
                            var validStereos = classStereo.Where(s => s.RefClass.Equals(validClassStereo.ClassName)).Select(x => x.RefClassSterteotype).ToList();
                            foreach (AlfaStereotype stereo in refRdclss.Stereotypes)
                            {
                                if (validStereos.Contains(stereo.Name))
                                {
                                    validClassStereo.Stereotypes.Add(stereo.Name);
                                }
                            }
                            validClassStereotypes.Add(validClassStereo);
                        }
                        // The class-id check runs only when the property can point to more than
                        // one class and at least one allowed class was resolved.
                        if (alfaProperty != null && alfaProperty.TypeInfo != null && alfaProperty.TypeInfo.Count > 1 && validTypeInfoClassRefs.Count > 0)
                        {
                            for (int i = instRefs.Count - 1; i >= 0; i--)
                            {
                                AlfaReference propRefValue = aCntx.GetRefValue(instRefs[i], dctDetails.Property);
                                if (!AlfaReference.IsNullOrEmpty(propRefValue) && !validTypeInfoClassRefs.Contains(propRefValue.ClassId))
                                {
                                    instRefs.RemoveAt(i);
                                }
                            }
                        }
                        // The stereotype filter runs when the filter type is Stereotype or any
                        // stereotype is configured; otherwise a Report filter type applies. The
                        // two never both run for one detail.
                        if (DCTReferenceFilterType.Stereotype.ToString().Equals(dctDetails.ReferenceClassFilterType) || !dctDetails.ReferenceClassStereotype.IsNullOrEmpty())
                        {
                            if (validClassStereotypes.Count > 0)
                            {
                                for (int i = instRefs.Count - 1; i >= 0; i--)
                                {
                                    AlfaReference tempRef = aCntx.GetRefValue(instRefs[i], dctDetails.Property);
                                    if (!AlfaReference.IsNullOrEmpty(tempRef))
                                    {
                                        var hasClassStereotypes = validClassStereotypes.FirstOrDefault(s => s.ClassId == tempRef.ClassId);
                                        var classStereo = aCntx.GetStrValue(tempRef, DCTConstants.PropertyStereotype, false);
                                        // A referenced object is removed when its class has no
                                        // stereotype rule. It is kept when the rule lists no
                                        // stereotypes or the object's stereotype is blank.
                                        // Otherwise its stereotype must be one of the allowed
                                        // names.
                                        if (hasClassStereotypes == null || hasClassStereotypes.Stereotypes.Count == 0 || string.IsNullOrWhiteSpace(classStereo))
                                        {
                                            if (hasClassStereotypes == null)
                                            {
                                                instRefs.RemoveAt(i);
                                            }
                                        }
                                        else
                                        {
                                            if (!hasClassStereotypes.Stereotypes.Contains(classStereo))
                                            {
                                                instRefs.RemoveAt(i);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (DCTReferenceFilterType.Report.ToString().Equals(dctDetails.ReferenceClassFilterType))
                        {
                            if (!AlfaReference.IsNullOrEmpty(dctDetails.ReferenceClassFilter))
                            {
                                // Report filter: the referenced object must be among the
                                // references returned by the filter report.
                                var refFilterRepoerts = aCntx.GetReportRefData(dctDetails.ReferenceClassFilter);
                                for (int i = instRefs.Count - 1; i >= 0; i--)
                                {
                                    AlfaReference tempRef = aCntx.GetRefValue(instRefs[i], dctDetails.Property);
                                    if (!AlfaReference.IsNullOrEmpty(tempRef) && !refFilterRepoerts.Contains(tempRef))
                                    {
                                        instRefs.RemoveAt(i);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes entries of typeRefs in place whose stereotype is not contained in the detail's
        /// configured stereotypes. Null or empty entries are kept, and nothing is filtered when the
        /// list is empty or no stereotype is configured.
        /// </summary>
        private static void FilterRefArrayDataByTypeInfo(IAlfaContext aCntx,RuntimeDataCaptureTemplateDetails dctDetails, AlfaReference instRef, AlfaRefArray typeRefs)
        {
            if (typeRefs == null || typeRefs.Count == 0)
            {
                return;
            }
            if (dctDetails.ReferenceClassStereotype.IsNullOrEmpty())
            {
                return;
            }
            for (int i = typeRefs.Count - 1; i >= 0; i--)
            {
                AlfaReference tempRef = typeRefs[i];
                if (!AlfaReference.IsNullOrEmpty(tempRef))
                {
                    var classStereo = aCntx.GetStrValue(tempRef, DCTConstants.PropertyStereotype, false);
                    if (!dctDetails.ReferenceClassStereotype.Contains(classStereo))
                    {
                        typeRefs.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Gathers what import needs about the operation column. It finds the column by its header
        /// caption translated into cultureID. It reads the DCTOperations enum in that culture and
        /// collects the rows marked Create, Update or Delete, plus rows with an empty operation
        /// cell.
        /// </summary>
        private static DataSetOpeartionInfo GetDataSetOperationInfo(IAlfaContext aCntx, AlfaDataSet dsExport, int cultureID)
        {
            DataSetOpeartionInfo dsOperationInfo = new DataSetOpeartionInfo();
            var opHeaderCaption = ExtensionsTr.Tr(DCTConstantsTr.ColHeaderOperation, cultureID);
            var col = dsExport.GetColIndex(opHeaderCaption);
            AlfaCustomEnum customEnum = GetEnum(aCntx, "DCTOperations", cultureID);
            // Items are matched by native value, while rows are matched by translated value, so
            // the search follows the language the sheet was written in.
            var opCreate = customEnum.Items.FirstOrDefault(s => s.NativeValue.Equals("Create"));
            var opUpdate = customEnum.Items.FirstOrDefault(s => s.NativeValue.Equals("Update"));
            var opDelete = customEnum.Items.FirstOrDefault(s => s.NativeValue.Equals("Delete"));
            var opNoChange = customEnum.Items.FirstOrDefault(s => s.NativeValue.Equals("No Change"));

            var rowsWithNoOP = dsExport.FindRowsByValue(opHeaderCaption, string.Empty);
            var rowsToCreate = dsExport.FindRowsByValue(opHeaderCaption, opCreate.TranslatedValue);
            var rowsToUpdate = dsExport.FindRowsByValue(opHeaderCaption, opUpdate.TranslatedValue);
            var rowsToDelete = dsExport.FindRowsByValue(opHeaderCaption, opDelete.TranslatedValue);
            // The operation list is ordered No Change, Create, Update, Delete. Rows marked No
            // Change are not collected into any row list.
            var ops = new List<string>() { opNoChange.TranslatedValue, opCreate.TranslatedValue, opUpdate.TranslatedValue, opDelete.TranslatedValue };
            dsOperationInfo.lsOpeartions = ops;
            dsOperationInfo.lsRowsToCreate = rowsToCreate;
            dsOperationInfo.lsRowsToDelete = rowsToDelete;
            dsOperationInfo.lsRowsToUpdate = rowsToUpdate;
            dsOperationInfo.lsRowsWithNoOperation = rowsWithNoOP;
            dsOperationInfo.opCreate = opCreate;
            dsOperationInfo.opDelete = opDelete;
            dsOperationInfo.opNoChange = opNoChange;
            dsOperationInfo.opUpdate = opUpdate;
            dsOperationInfo.opColIndex = col;
            return dsOperationInfo;
        }

        /// <summary>
        /// Returns the references selected by the template's class filter report. Without a filter
        /// the result is an empty array. Without parameters the report's reference data is returned
        /// directly; with parameters the result is the row references of the parameterised report,
        /// or empty when it returns no rows.
        /// </summary>
        private static AlfaRefArray ReadReportDataWithParam(IAlfaContext aCntx, RuntimeDataCaptureTemplate rtTemplate)
        {
            AlfaRefArray ret = new AlfaRefArray();
            if (!AlfaReference.IsNullOrEmpty(rtTemplate.ClassFilter))
            {
                AlfaDataSet reportDataset = new AlfaDataSet();
                if (string.IsNullOrWhiteSpace(rtTemplate.ClassFilterParams))
                {
                    return aCntx.GetReportRefData(rtTemplate.ClassFilter);
                }
                else
                {
                    reportDataset = GetReportDataSetWithParam(aCntx, rtTemplate);
                    if(reportDataset.Rows.Count > 0)
                    {
                        ret = reportDataset.GetRowsReferences();
                    }
                }
            }
            return ret;
        }
    }
}
