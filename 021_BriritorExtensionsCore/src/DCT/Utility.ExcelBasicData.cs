/*
 * Builds the column layout of an Excel capture template as an "Export" data set and records each
 * data column in a second data set. A fixed Operation column comes first, then a hidden Reference
 * column, then one column per template detail; generic attribute details are added last. The
 * column type and drop-down range depend on the detail's property type. Reference, reference-array
 * and role details also get a hidden lookup data set, which is appended to the caller's array. A
 * shared column index keeps each column's info position in step with the columns added.
 */
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using FlexCel.Core;
using FenmeTo;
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
        /// Fills three outputs: the returned export layout, hidden lookup data sets appended to
        /// excelDataSetArray, and one row in dsDCTD for every data column added. dsDCTD gets no row
        /// for the Operation and Reference columns. The culture resolved from the template's
        /// primary language is also stored on dctCntx.
        /// </summary>
        public static AlfaDataSet FillExcelBasicData(DCTCntx dctCntx, ref ExcelDataSetArray excelDataSetArray, ref AlfaDataSet dsDCTD)
        {
            var cntx = dctCntx.Cntx;
            var rtDCT = dctCntx.rtDCT;

            // This culture translates the Operation caption and its value list, and it is passed
            // to the reference and role lookups below.
            CultureInfo cultureInfo = GetPrimaryLanguageCulture(cntx, rtDCT.PrimaryLanguage);
            CultureInfo cltModel = AlfaUtils.GetPrimaryLanguage(cntx.ModelSource);

            var lcid = cultureInfo.LCID;
            var lcidModel = cltModel.LCID;

            // The resolved culture is stored on the shared context, so any code holding dctCntx
            // sees the same language this layout was built with.
            dctCntx.pCultureInfo = cultureInfo;

            AlfaDataSet exportDataSet = cntx.CreateDataSet();

            exportDataSet.Name = "Export";

            exportDataSet.AddColumn(DCTConstantsTr.ColHeaderOperation, AlfaValueType.String);
            exportDataSet.Info = new AlfaDataSetInfo();
            AlfaDataSetColInfo alfaDataSetColInfo = exportDataSet.Info.CreateColInfo(ExtensionsTr.Tr(DCTConstantsTr.ColHeaderOperation, cultureInfo.LCID), 0);
            var enumOperation = GetEnum(cntx, "DCTOperations", cultureInfo.LCID);
            // The drop-down holds the translated values of the "DCTOperations" enum, restricted to
            // the operations the template allows.
            alfaDataSetColInfo.Range = enumOperation.GetTranslatedDataSet(rtDCT.Operations);
            alfaDataSetColInfo.Range.Name = DCTConstantsTr.ColHeaderOperation;

            // The Reference column sits at index 1 and is hidden. It has no dsDCTD row.
            exportDataSet.AddColumn("Reference", AlfaValueType.String);
            exportDataSet.Info.CreateColInfo("Reference", 1).IsVisible = false;

            // colNum is the column-info position of the next column. It starts at 2 because
            // positions 0 and 1 are taken by Operation and Reference.
            int colNum = 2;
            var properties = GetBriritorProperties(cntx, rtDCT.Class);
            var cls = cntx.FindClassByName(rtDCT.Class);

            // Indicator details are matched against this list by unique key in the Indicator case.
            var indicators = GetIndicators(cntx, rtDCT.Class, rtDCT.ClassStereotype);

            TypeInfo mapping = new TypeInfo();

            // OrderProperties runs before the details are enumerated, so the detail order it
            // leaves behind is the column order.
            OrderProperties(rtDCT);

            GenericAttributeDictionary attributes = null;
            GenericAttributeManager mgr = null;
            List<RuntimeDataCaptureTemplateDetails> rtdGA = new List<RuntimeDataCaptureTemplateDetails>();
            // When generic attributes are not captured, rtdGA stays empty, so the final loop does
            // nothing and the null attributes and mgr are never touched.
            if (rtDCT.CaptureGenericAttribute)
            {
                string clsname = rtDCT.Class;
                if (!string.IsNullOrWhiteSpace(rtDCT.ClassStereotype))
                {
                    // The configuration key is the class name, plus the stereotype after a colon
                    // when one is set. For example, class "Asset" with stereotype "Main" gives
                    // "Asset:Main".
                    clsname += ":" + rtDCT.ClassStereotype;
                }
                mgr = new GenericAttributeManager(dctCntx.Cntx);
                var cltconfObject = new ClassConfigurationManager(dctCntx.Cntx).GetConfigurationObject(clsname);
                attributes = mgr.GetAttributes(cltconfObject);
                rtdGA = rtDCT.RuntimeDataCaptureTemplateDetails.Where(p => PropertyGroup.GenericAttribute.Equals(p.PropertyGroup)).ToList();
            }

            // Only non-generic details are handled here. Generic attribute details are deferred to
            // the loop at the end, so their columns always come after these.
            foreach (var dataCaptureTemplateDetail in rtDCT.RuntimeDataCaptureTemplateDetails.Where(p => !PropertyGroup.GenericAttribute.Equals(p.PropertyGroup)).ToList())
            {
                if (dataCaptureTemplateDetail.DontFill)
                {
                    exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.String);
                    AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                    exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);
                    colNum++;
                    continue;
                }

                switch (dataCaptureTemplateDetail.PropertyType)
                {
                    case SupportedPropertyType.Integer:
                    case SupportedPropertyType.String:
                    case SupportedPropertyType.Text:

                        // Integer values get a String column. String and Text take their column
                        // type from the map.
                        AlfaValueType valueType2 = dataCaptureTemplateDetail.PropertyType == SupportedPropertyType.Integer ? AlfaValueType.String : mapping.Map[dataCaptureTemplateDetail.PropertyType];

                        exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, valueType2);
                        AlfaDataSetColInfo stranis = exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);
                        AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                        // Type is the property matched by name and can be null when no property
                        // matches; the column is then added without a range or translations.
                        var Type = properties.FirstOrDefault(s => s.Name.Equals(dataCaptureTemplateDetail.Property));

                        // For the "Type" property of class "ITPolicyArch", the drop-down is a
                        // fixed two-value list.
                        if (rtDCT.Class.Equals("ITPolicyArch") && Type != null && Type.Name.Equals("Type"))
                        {
                            AlfaStrArray strArray = new AlfaStrArray();
                            strArray.Add("Implements");
                            strArray.Add("IsAffected");
                            stranis.Range = strArray.GetStringDataSet(true);
                            stranis.Range.Name = dataCaptureTemplateDetail.Name.GetExcelRangeName();
                        }
                        // When the matched property has range values, they replace any range
                        // already set, including the fixed list above.
                        AlfaStrArray arr = Type == null ? null : GetPropertyRangeValues(dctCntx, Type);
                        if (arr.IsNullOrEmpty() == false)
                        {
                            stranis.Range = arr.GetStringDataSet(true);
                            stranis.Range.Name = dataCaptureTemplateDetail.Name.GetExcelRangeName();
                        }

                        if (Type != null && DCTExtension.IsSupportDataTranslation(Type, cls))
                        {
                            foreach (var lang in rtDCT.SuportedLanguages)
                            {
                                colNum++;
                                string strsupPropertyName = DataCaptureTemplateDetails.GenerateSupportedLanguageColumnName(dataCaptureTemplateDetail.Name, lang);
                                string sypportPropCaption = DataCaptureTemplateDetails.GenerateSupportedLanguageColumnCaption(dataCaptureTemplateDetail.Caption, lang);
                                exportDataSet.AddColumn(strsupPropertyName, AlfaValueType.String);
                                exportDataSet.Info.CreateColInfo(sypportPropCaption, colNum);
                                AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, strsupPropertyName, sypportPropCaption);
                            }
                        }
                        break;

                    case SupportedPropertyType.Date:
                        exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.Date);
                        exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);
                        AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                        break;

                    case SupportedPropertyType.DateTime:
                        exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.DateTime);
                        exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);
                        AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                        break;

                    case SupportedPropertyType.Url:
                        exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.String);
                        exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);
                        AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                        break;

                    case SupportedPropertyType.Email:
                        exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.String);
                        exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);
                        AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                        break;

                    case SupportedPropertyType.Boolean:
                        exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.String);
                        AlfaDataSetColInfo boolean = exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);
                        AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                        // Boolean columns hold strings restricted to the shared boolean value
                        // list.
                        boolean.Range = AlfaDataSetExtensions.GetBoolDataSet();
                        boolean.Range.Name = dataCaptureTemplateDetail.Name.GetExcelRangeName();
                        break;

                    // Real and Time values are stored as strings with no range.
                    case SupportedPropertyType.Real:
                        exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.String);
                        exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);
                        AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                        break;

                    case SupportedPropertyType.Time:
                        exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.String);
                        exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);
                        AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                        break;

                    // Every array type becomes a single string column with no range.
                    case SupportedPropertyType.StringArray:
                    case SupportedPropertyType.UrlArray:
                    case SupportedPropertyType.IntegerArray:
                    case SupportedPropertyType.RealArray:
                    case SupportedPropertyType.DateArray:
                    case SupportedPropertyType.TimeArray:
                    case SupportedPropertyType.DateTimeArray:
                        exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.String);
                        exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);
                        AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                        break;

                    case SupportedPropertyType.Reference:
                        // A hidden, unvalidated lookup sheet holds the reference rows for this
                        // detail. It is named after RefStr and added to excelDataSetArray even
                        // when the lookup returned no rows.
                        var dataSetRef = new ExcelDataSet();
                        dataSetRef.DataValidation = false;
                        dataSetRef.Visible = false;
                        var allValRef = new AlfaStrArray();
                        var propReference = GetReferenceImagePropertyDataSet(cntx, cultureInfo, dataCaptureTemplateDetail);
                        if (propReference != null && propReference.Count > 0)
                        {
                            dataSetRef.ds.Rows.AddRange(propReference.Rows);
                        }

                        exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.String);
                        AlfaDataSetColInfo referenceColumn = exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);

                        // The drop-down values are the lookup's "ImageProperty" column, so the
                        // range and the hidden sheet come from the same rows.
                        allValRef.AddRange(dataSetRef.ds.GetColumnStrArray("ImageProperty"));
                        dataSetRef.ds.Name = dataCaptureTemplateDetail.RefStr;
                        excelDataSetArray.Add(dataSetRef);

                        if (!allValRef.IsNullOrEmpty())
                        {
                            allValRef.Sort();
                            referenceColumn.Range = allValRef.GetStringDataSet(true);
                            referenceColumn.Range.Name = dataCaptureTemplateDetail.Name.GetExcelRangeName();
                            // When ad hoc creation is not allowed, the range is marked to throw on
                            // values outside the list. Otherwise, values not in the list are
                            // accepted.
                            referenceColumn.Range.ThrowValueException = !dataCaptureTemplateDetail.AllowAdhocCreation;
                        }

                        AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                        break;

                    case SupportedPropertyType.ReferenceArray:
                        var dataSetRefArray = new ExcelDataSet();
                        dataSetRefArray.DataValidation = false;
                        dataSetRefArray.Visible = false;
                        var allValRefArray = new AlfaStrArray();
                        var propReferenceArray = GetReferenceArrayImagePropertyDataSet(cntx, cultureInfo, dataCaptureTemplateDetail);
                        if (propReferenceArray != null && propReferenceArray.Count > 0)
                        {
                            dataSetRefArray.ds.Rows.AddRange(propReferenceArray.Rows);
                        }

                        exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.String);
                        AlfaDataSetColInfo referenceArrayColumn = exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);

                        allValRefArray.AddRange(dataSetRefArray.ds.GetColumnStrArray("ImageProperty"));
                        dataSetRefArray.ds.Name = dataCaptureTemplateDetail.RefStr;
                        excelDataSetArray.Add(dataSetRefArray);

                        if (!allValRefArray.IsNullOrEmpty())
                        {
                            // The values are sorted only when no reference class filter is set.
                            // With a filter, the lookup's own order is kept.
                            if (AlfaReference.IsNullOrEmpty(dataCaptureTemplateDetail.ReferenceClassFilter))
                            {
                                allValRefArray.Sort();
                            }
                            referenceArrayColumn.Range = allValRefArray.GetStringDataSet(true);
                            referenceArrayColumn.Range.Name = dataCaptureTemplateDetail.Name.GetExcelRangeName();
                            referenceArrayColumn.Range.ThrowValueException = !dataCaptureTemplateDetail.AllowAdhocCreation;
                        }

                        AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                        break;

                    case SupportedPropertyType.Role:
                        var allValRole = new AlfaStrArray();

                        var dataSetRole = new ExcelDataSet();
                        dataSetRole.DataValidation = false;
                        dataSetRole.Visible = false;
                        var propRole = GetRoleImagePropertyDataSet(cntx, cultureInfo, dataCaptureTemplateDetail);
                        if (propRole != null && propRole.Count > 0)
                        {
                            dataSetRole.ds.Rows.AddRange(propRole.Rows);
                        }

                        exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.String);
                        AlfaDataSetColInfo roleColumn = exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);

                        allValRole.AddRange(dataSetRole.ds.GetColumnStrArray("ImageProperty"));
                        dataSetRole.ds.Name = dataCaptureTemplateDetail.RefStr;
                        excelDataSetArray.Add(dataSetRole);

                        // The role range follows the same sort rule as reference arrays, but
                        // ThrowValueException is not set on it.
                        if (!allValRole.IsNullOrEmpty())
                        {
                            if (AlfaReference.IsNullOrEmpty(dataCaptureTemplateDetail.ReferenceClassFilter))
                            {
                                allValRole.Sort();
                            }
                            roleColumn.Range = allValRole.GetStringDataSet(true);
                            roleColumn.Range.Name = dataCaptureTemplateDetail.Name.GetExcelRangeName();
                        }

                        AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                        break;

                    case SupportedPropertyType.Indicator:
                        // The detail Name is compared with each indicator's unique key. The first
                        // match wins.
                        DCTIndicatorType dctIndicator = indicators.FirstOrDefault(s => s.GetUniqueKey().Equals(dataCaptureTemplateDetail.Name));

                        if (dctIndicator == null)
                        {
                            FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage($"Selected indicator '{dataCaptureTemplateDetail.Name}' doesn't exist", AlfaExtensions.CORE), cntx.LogWriter, AlfaLogEntryType.WARNING, null);
                            colNum--;
                        }
                        else
                        {
                            exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.String);
                            AlfaDataSetColInfo locIndicator = exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);
                            // The range is attached only when the indicator defines range values.
                            // Otherwise, the column accepts free text.
                            if ((dctIndicator.RangeArray != null) && (dctIndicator.RangeArray.IsNullOrEmpty() == false))
                            {
                                locIndicator.Range = dctIndicator.RangeDataSet;
                                locIndicator.Range.Name = dataCaptureTemplateDetail.Name.GetExcelRangeName();
                            }

                            AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                        }
                        break;

                    case SupportedPropertyType.TimeStatus:
                        // TimeStatus details get a Date column, like Date details.
                        exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.Date);
                        exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);
                        AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                        break;
                }

                // This is the shared advance for every case except DontFill, which continued
                // earlier. It also runs when the property type matches no case, which leaves an
                // unused position.
                colNum++;
            }

            //Generic attribute properties
            foreach (var dataCaptureTemplateDetail in rtdGA)
            {
                // These columns follow every non-generic column and continue the same position
                // sequence.
                if (dataCaptureTemplateDetail.PropertyGroup == PropertyGroup.GenericAttribute)
                {
                    exportDataSet.AddColumn(dataCaptureTemplateDetail.Name, AlfaValueType.String);
                    AlfaDataSetColInfo generic = exportDataSet.Info.CreateColInfo(dataCaptureTemplateDetail.Caption, colNum);

                    // The attribute is looked up by detail name in the class configuration's
                    // attribute set. A name with no match yields a null attribute, and the column
                    // is then added without a range.
                    GenericAttribute genibute = attributes.FirstOrDefault(k => k.Key.Equals(dataCaptureTemplateDetail.Name)).Value;
                    switch (genibute?.Type)
                    {
                        case AttributeType.Boolean:
                            generic.Range = AlfaDataSetExtensions.GetBoolDataSet();
                            generic.Range.Name = dataCaptureTemplateDetail.Name.GetExcelRangeName();
                            break;

                        case AttributeType.DateTime:
                        case AttributeType.Date:
                            // The control info is built first. Its result becomes the range only
                            // when it is an AlfaDataSet; otherwise, the Date or DateTime column
                            // has no range.
                            mgr.CreateControlInfo(genibute, true, false);
                            if (genibute.ControlInfo != null && genibute.ControlInfo is AlfaDataSet)
                            {
                                generic.Range = genibute.ControlInfo as AlfaDataSet;
                                generic.Range.Name = dataCaptureTemplateDetail.Name.GetExcelRangeName();
                            }

                            break;
                    }

                    AddDCTDRow(dsDCTD, dataCaptureTemplateDetail.RefStr, dataCaptureTemplateDetail.Name, dataCaptureTemplateDetail.Caption);
                }
                // colNum advances once per generic detail. No generic detail carries translation
                // columns.
                colNum++;
            }
            // The hidden lookup data sets are not part of this result. They reach the caller only
            // through excelDataSetArray.
            return exportDataSet;
        }
    }
}
