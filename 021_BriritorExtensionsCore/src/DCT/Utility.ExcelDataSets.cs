/*
 * Builds the workbook sheets for exporting a data capture template to Excel, as an
 * ExcelDataSetArray of data sets, each marked visible or hidden and with or without data
 * validation. FillExcelBasicDataNew builds the main "Export" sheet's columns: an operation column,
 * a hidden Reference column, then one column per template detail, with dropdown ranges where
 * values are known. While doing so it appends hidden lookup sets to the array and records each
 * column in the DCTD data set. CreateExcelDataSet runs a column filler, fills rows, then appends
 * the Export, optional sample, help and parameter sheets, with the hidden DCTD sheet last.
 * CreateRefExcelDataSet builds a narrower sheet around the template's class column and its
 * array-typed details.
 */
namespace Briritor.Extensions.Core.DCT;

#region import std namespaces

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Collections.Concurrent;
#endregion

#region import it namespaces

using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using Briritor.Extensions.Helpers;
using FlexCel.Core;
using ITPlan;
using FenmeTo;
using Microsoft.ML.Data;
using static Briritor.Extensions.Helpers.AlfaDataSetExtensions;
using static Briritor.Extensions.Helpers.CommonExtensions;
using static Briritor.Extensions.Helpers.ExtensionsTr;
using static DCT.DCTConstants;
using static DCT.DCTConstantsTr;
#endregion import it namespaces

#region import 3p namespaces

using static DCT.DCTExtension;
using static DCT.DCTUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Microsoft.ML;
using Microsoft.ML.Transforms;
using Microsoft.ML.Transforms.Text;

#endregion


/// <summary>
/// The Utility class for DCT
/// </summary>
public partial class Utility
{
    /// <summary>
    /// Fills the excel basic data new.
    /// </summary>
    /// <param name="dctCntx">The dct CNTX.</param>
    /// <param name="excelDataSetArray">The excel data set array.</param>
    /// <param name="dsDCTD">The ds dctd.</param>
    /// <returns>AlfaCore.AlfaDataSet.</returns>
    public static AlfaDataSet FillExcelBasicDataNew(DCTCntx dctCntx, ref ExcelDataSetArray excelDataSetArray, ref AlfaDataSet dsDCTD)
    {
        // The template's primary language picks the culture used to translate captions and enum
        // ranges; it is stored on dctCntx so later calls on the same context see the same culture.
        var cntx = dctCntx.Cntx;
        var rt = dctCntx.rtDCT;

        var pci = GetPrimaryLanguageCulture(cntx, rt.PrimaryLanguage);
        var epi = Briritor.Extensions.Helpers.AlfaUtils.GetPrimaryLanguage(cntx.ModelSource);

        dctCntx.pCultureInfo = pci;

        // Column 0 keeps the untranslated ColHeaderOperation as its data column name and range
        // name, while only the visible caption is translated to the culture's LCID.
        var ds1 = cntx.CreateDataSet();
        ds1.Name = "Export";
        ds1.AddColumn(ColHeaderOperation, AlfaValueType.@String, false);
        ds1.Info = new AlfaDataSetInfo();
        var col1 = ds1.Info.CreateColInfo(ColHeaderOperation.Tr(pci.LCID), 0);

        var enum1 = GetEnum(cntx, "DCTOperations", pci.LCID);
        // The dropdown for the operation column is the DCTOperations enum translated to the chosen
        // culture and built against rt.Operations.
        col1.Range = enum1.GetTranslatedDataSet(rt.Operations);
        col1.Range.Name = ColHeaderOperation;
        ds1.AddColumn("Reference", AlfaValueType.@String, false);
        // Column 1 carries the record reference and is hidden, so user-facing detail columns start
        // at index 2.
        ds1.Info.CreateColInfo("Reference", 1).IsVisible = false;

        // iCol is the ColInfo index for the next column; every pass of the main loop advances it
        // once at the end, and translation columns advance it further inside the loop.
        var iCol = 2;

        var lplist = GetBriritorProperties(cntx, rt.Class);

        AlfaClass class1 = cntx.FindClassByName(rt.Class);

        var dctiList = GetIndicators(cntx, rt.Class, rt.ClassStereotype);

        var typeInfo = new TypeInfo();

        // Runs before any column is generated from rt's details, so the columns follow whatever
        // state it leaves them in.
        OrderProperties(rt);



        // When CaptureGenericAttribute is false, dic1 and gam stay null and ga1 stays empty, so
        // the generic-attribute loop at the end adds nothing and never touches them.
        GenericAttributeDictionary dic1 = null;
        GenericAttributeManager gam = null;
        var ga1 = new List<RuntimeDataCaptureTemplateDetails>();
        if (rt.CaptureGenericAttribute)
        {
            var className = rt.Class;
            // A stereotype is appended after a colon to form the configuration key, e.g. class
            // "Asset" with stereotype "IT" gives "Asset:IT".
            if (!string.IsNullOrWhiteSpace(rt.ClassStereotype))
            {
                className = className + ":" + rt.ClassStereotype;
            }
            gam = new GenericAttributeManager(dctCntx.Cntx);
            var classConfigurationManager = new ClassConfigurationManager(dctCntx.Cntx);
            var classConfig = classConfigurationManager.GetConfigurationObject(className);
            dic1 = gam.GetAttributes(classConfig);

            // Generic-attribute details are kept aside and excluded from the main loop, so their
            // columns always come after all other detail columns.
            ga1 = rt.RuntimeDataCaptureTemplateDetails.Where(p => PropertyGroup.GenericAttribute.Equals(p.PropertyGroup)).ToList();
        }

        foreach (RuntimeDataCaptureTemplateDetails dctd in rt.RuntimeDataCaptureTemplateDetails.Where(p => !PropertyGroup.GenericAttribute.Equals(p.PropertyGroup)).ToList())
        {
            // A DontFill detail always becomes a plain string column with no dropdown, whatever
            // its property type, and skips the switch.
            if (dctd.DontFill)
            {
                ds1.AddColumn(dctd.Name, AlfaValueType.@String, false);

                AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);
                ds1.Info.CreateColInfo(dctd.Caption, iCol);
                iCol++;
                continue;
            }

            switch (dctd.PropertyType)
            {
                case SupportedPropertyType.String:
                case SupportedPropertyType.Text:
                    // String and Text columns take their value type from the TypeInfo map rather
                    // than a fixed string type.
                    ds1.AddColumn(dctd.Name, typeInfo.Map[dctd.PropertyType], false);
                    var col = ds1.Info.CreateColInfo(dctd.Caption, iCol);

                    AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);

                    // The model property is matched by its Name equal to the detail's Property.
                    var alfaProperty = lplist.FirstOrDefault(s => s.Name.Equals(dctd.Property));

                    var propRef = GetPropertyRangeValues(dctCntx, alfaProperty);
                    // A dropdown is attached only when the property has range values; its range
                    // name is derived from the column name by GetExcelRangeName.
                    if (!propRef.IsNullOrEmpty())
                    {
                        col.Range = propRef.GetStringDataSet<string>();
                        col.Range.Name = dctd.Name.GetExcelRangeName();
                    }

                    // For properties with data translation, one extra string column per supported
                    // language follows the base column. With the base at index 5 and two
                    // languages, the extras take 6 and 7 and the loop's final increment moves iCol
                    // to 8.
                    if (alfaProperty.IsSupportDataTranslation(class1))
                    {
                        foreach (var lang in rt.SuportedLanguages)
                        {
                            iCol++;
                            var supportedLangColName = DataCaptureTemplateDetails.GenerateSupportedLanguageColumnName(dctd.Name, lang);
                            var supportedLangColCaption = DataCaptureTemplateDetails.GenerateSupportedLanguageColumnCaption(dctd.Caption, lang);
                            ds1.AddColumn(supportedLangColName, AlfaValueType.@String, false);
                            ds1.Info.CreateColInfo(supportedLangColCaption, iCol);
                            AddDCTDRow(dsDCTD, dctd.RefStr, supportedLangColName, supportedLangColCaption);
                        }
                    }

                    break;

                case SupportedPropertyType.Date:
                    // Date and DateTime details get typed columns; Url, Email, Integer, Real and
                    // Time below are all exported as string columns.
                    ds1.AddColumn(dctd.Name, AlfaValueType.Date, false);

                    ds1.Info.CreateColInfo(dctd.Caption, iCol);
                    AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);
                    break;

                case SupportedPropertyType.DateTime:
                    ds1.AddColumn(dctd.Name, AlfaValueType.DateTime, false);

                    ds1.Info.CreateColInfo(dctd.Caption, iCol);
                    AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);
                    break;

                case SupportedPropertyType.Url:
                case SupportedPropertyType.Email:
                    ds1.AddColumn(dctd.Name, AlfaValueType.@String, false);
                    ds1.Info.CreateColInfo(dctd.Caption, iCol);

                    AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);
                    break;

                case SupportedPropertyType.Boolean:
                    ds1.AddColumn(dctd.Name, AlfaValueType.@String, false);
                    var col2 = ds1.Info.CreateColInfo(dctd.Caption, iCol);

                    AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);
                    // Boolean columns are strings restricted to the values of GetBoolDataSet.
                    col2.Range = GetBoolDataSet();
                    col2.Range.Name = dctd.Name.GetExcelRangeName();
                    break;

                case SupportedPropertyType.Integer:
                    ds1.AddColumn(dctd.Name, AlfaValueType.@String, false);
                    ds1.Info.CreateColInfo(dctd.Caption, iCol);

                    AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);
                    break;

                case SupportedPropertyType.Real:
                    ds1.AddColumn(dctd.Name, AlfaValueType.@String, false);
                    ds1.Info.CreateColInfo(dctd.Caption, iCol);

                    AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);
                    break;

                case SupportedPropertyType.Time:
                    ds1.AddColumn(dctd.Name, AlfaValueType.@String, false);
                    ds1.Info.CreateColInfo(dctd.Caption, iCol);

                    AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);
                    break;

                case SupportedPropertyType.UrlArray:
                case SupportedPropertyType.StringArray:
                case SupportedPropertyType.TimeArray:
                case SupportedPropertyType.IntegerArray:
                case SupportedPropertyType.DateTimeArray:
                case SupportedPropertyType.DateArray:
                case SupportedPropertyType.RealArray:
                    ds1.AddColumn(dctd.Name, AlfaValueType.@String, false);
                    ds1.Info.CreateColInfo(dctd.Caption, iCol);

                    AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);
                    break;

                case SupportedPropertyType.Reference:
                    // The hidden, unvalidated set holds the referenced rows for lookup and is
                    // named by RefStr; it is added to the array only when rows were found.
                    var refDS1 = new ExcelDataSet();

                    refDS1.DataValidation = false;
                    refDS1.Visible = false;

                    var dsTemp = GetReferenceImagePropertyDataSet(cntx, pci, dctd);

                    ds1.AddColumn(dctd.Name, AlfaValueType.@String, false);
                    var col1Ref = ds1.Info.CreateColInfo(dctd.Caption, iCol);

                    AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);

                    if (dsTemp != null && dsTemp.Count != 0)
                    {
                        refDS1.ds.Rows.AddRange(dsTemp.Rows);
                        refDS1.ds.Name = dctd.RefStr;
                        excelDataSetArray.Add(refDS1);

                        // The visible column's dropdown comes from the image property values of
                        // the same rows. ThrowValueException is set exactly when
                        // AllowAdhocCreation is false.
                        var dsTemp1 = DCTDBQuery.GetImagePropertyDataSet(dsTemp);
                        col1Ref.Range = dsTemp1;
                        col1Ref.Range.Name = dctd.Name.GetExcelRangeName();
                        col1Ref.Range.ThrowValueException = dctd.AllowAdhocCreation == false;
                    }
                    break;

                case SupportedPropertyType.ReferenceArray:

                    // Unlike the single Reference case, the hidden set is added to the array even
                    // when no rows were found, with the empty list then leaving the column without
                    // a dropdown.
                    var refArrayDS = new ExcelDataSet();
                    refArrayDS.DataValidation = false;
                    refArrayDS.Visible = false;

                    AlfaStrArray sa = [];

                    var dsTemp2 = GetReferenceArrayImagePropertyDataSet(cntx, pci, dctd);

                    if (dsTemp2 != null && dsTemp2.Count > 0)
                    {
                        refArrayDS.ds.Rows.AddRange(dsTemp2.Rows);
                    }

                    ds1.AddColumn(dctd.Name, AlfaValueType.@String, false);
                    var col2Ref = ds1.Info.CreateColInfo(dctd.Caption, iCol);

                    sa.AddRange(refArrayDS.ds.GetColumnStrArray("ImageProperty", false));

                    refArrayDS.ds.Name = dctd.RefStr;
                    excelDataSetArray.Add(refArrayDS);

                    // The dropdown values are sorted only when no ReferenceClassFilter is set;
                    // with a filter, the order from the data set is kept.
                    if (!sa.IsNullOrEmpty())
                    {
                        if (AlfaReference.IsNullOrEmpty(dctd.ReferenceClassFilter))
                        {
                            sa.Sort();
                        }
                        col2Ref.Range = sa.GetStringDataSet<string>();
                        col2Ref.Range.Name = dctd.Name.GetExcelRangeName();
                        col2Ref.Range.ThrowValueException = dctd.AllowAdhocCreation == false;
                    }
                    // Here the DCTD row is recorded after the range is set, whereas most other
                    // cases record it right after creating the column.
                    AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);
                    break;

                case SupportedPropertyType.Role:
                    // Roles follow the ReferenceArray pattern (hidden RefStr-named set always
                    // added, sort only without a class filter) but never set ThrowValueException.
                    AlfaStrArray saRole = [];

                    var roleDSRef = new ExcelDataSet();
                    roleDSRef.DataValidation = false;
                    roleDSRef.Visible = false;

                    var roleDS = GetRoleImagePropertyDataSet(cntx, pci, dctd);

                    if (roleDS != null && roleDS.Count > 0)
                    {
                        roleDSRef.ds.Rows.AddRange(roleDS.Rows);
                    }

                    ds1.AddColumn(dctd.Name, AlfaValueType.@String, false);
                    var col3Ref = ds1.Info.CreateColInfo(dctd.Caption, iCol);

                    saRole.AddRange(roleDSRef.ds.GetColumnStrArray("ImageProperty", false));

                    roleDSRef.ds.Name = dctd.RefStr;
                    excelDataSetArray.Add(roleDSRef);

                    if (!saRole.IsNullOrEmpty())
                    {
                        if (AlfaReference.IsNullOrEmpty(dctd.ReferenceClassFilter))
                        {
                            saRole.Sort();
                        }
                        col3Ref.Range = saRole.GetStringDataSet<string>();
                        col3Ref.Range.Name = dctd.Name.GetExcelRangeName();
                    }
                    AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);
                    break;

                case SupportedPropertyType.Indicator:
                    // The indicator is matched by its unique key equal to the detail's Name.
                    var dcti = dctiList.FirstOrDefault(s => s.GetUniqueKey().Equals(dctd.Name));

                    if (dcti == null)
                    {
                        FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage($"Selected indicator '{dctd.Name}' doesn't exist", AlfaExtensions.CORE), cntx.LogWriter);
                        // A missing indicator is logged and gets no column; decrementing here
                        // cancels the increment after the switch, so no index is consumed (5 → 4 →
                        // 5).
                        iCol--;
                        break;
                    }

                    ds1.AddColumn(dctd.Name, AlfaValueType.@String, false);
                    var col4 = ds1.Info.CreateColInfo(dctd.Caption, iCol);

                    // A dropdown is attached only when the indicator defines range values, taken
                    // from its RangeDataSet.
                    if (dcti.RangeArray != null && !dcti.RangeArray.IsNullOrEmpty())
                    {
                        col4.Range = dcti.RangeDataSet;
                        col4.Range.Name = dctd.Name.GetExcelRangeName();
                    }
                    AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);
                    break;

                case SupportedPropertyType.TimeStatus:
                    // TimeStatus is exported as a Date column.
                    ds1.AddColumn(dctd.Name, AlfaValueType.Date, false);
                    ds1.Info.CreateColInfo(dctd.Caption, iCol);
                    AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);
                    break;

                case SupportedPropertyType.PropertySet:
                    // PropertySet adds no column and no DCTD row, yet iCol still advances after
                    // the switch; the same holds for any property type not listed here.
                    break;
            }

            iCol++;
        }

        foreach (var dctd in ga1)
        {
            if (dctd.PropertyGroup == PropertyGroup.GenericAttribute)
            {
                ds1.AddColumn(dctd.Name, AlfaValueType.@String, false);
                var col2 = ds1.Info.CreateColInfo(dctd.Caption, iCol);

                // The attribute is looked up by its key equal to the detail's Name; only
                // String-typed attributes can get a dropdown, and only when the control info built
                // by CreateControlInfo is an AlfaDataSet.
                var attribute1 = dic1.FirstOrDefault(k => k.Key.Equals(dctd.Name)).Value;
                if (attribute1 != null && attribute1.Type == AttributeType.String)
                {
                    gam.CreateControlInfo(attribute1, true, false);
                    if (attribute1.ControlInfo != null && attribute1.ControlInfo is AlfaDataSet)
                    {
                        col2.Range = (attribute1.ControlInfo as AlfaDataSet);
                        col2.Range.Name = dctd.Name.GetExcelRangeName();
                    }
                }

                AddDCTDRow(dsDCTD, dctd.RefStr, dctd.Name, dctd.Caption);
            }
            iCol++;
        }

        // Besides the returned Export set, the caller's dsDCTD has gained one row per created
        // column and excelDataSetArray holds the hidden lookup sets.
        return ds1;
    }

    /// <summary>
    /// Creates the excel data set.
    /// </summary>
    /// <param name="dctCntx">The dct CNTX.</param>
    /// <returns>ExcelDataSetArray.</returns>
    public static ExcelDataSetArray CreateExcelDataSet(DCTCntx dctCntx)
    {
        var cntx = dctCntx.Cntx;
        var rt = dctCntx.rtDCT;

        var array = new ExcelDataSetArray();

        // ds2 collects the mapping rows for each column while the filler runs; it is appended last
        // as the hidden sheet.
        var ds2 = DataSetManager.CreateDCTDDataSet(cntx);

        // Whatever the filler appends to the array (such as hidden lookup sets) lands before the
        // Export sheet, which is added only afterwards.
        var ds1 = FillExcelBasicData(dctCntx, ref array, ref ds2);
        FillData(cntx, rt, ds1);

        // An empty export still gets one blank row, so the sheet has a data row.
        if (ds1.Count == 0)
        {
            ds1.AddEmptyRow();
        }

        // The Export sheet is visible and is the one with data validation, so its column dropdowns
        // apply.
        var eds = new ExcelDataSet();
        eds.ds = ds1;
        eds.Visible = true;
        eds.DataValidation = true;
        array.Add(eds);

        // A sample sheet is produced when either a sample record or a sample filter type is set.
        if (!AlfaReference.IsNullOrEmpty(rt.SampleRecord) || !string.IsNullOrWhiteSpace(rt.SampleFilterType))
        {
            // The sample sheet copies the Export structure and is filled in sample mode; dropping
            // column 0 removes the operation column, since sample rows are not meant to be acted
            // on.
            var ds3 = ds1.CreateEmptyCopy(true);
            FillData(cntx, rt, ds3, true);

            if (ds3.Count == 0)
            {
                ds3.AddEmptyRow();
            }
            ds3.RemoveColumn(0);
            ds3.Name = "Sample Data";

            var sampleDataEDS = new ExcelDataSet
            {
                ds = ds3,
                Visible = true,
                DataValidation = true
            };

            array.Add(sampleDataEDS);

        }

        // The help sheet is visible but carries no validation.
        var ds = GetHelpDataSet(cntx, rt);

        var edshelp = new ExcelDataSet();
        edshelp.ds = ds;
        edshelp.Visible = true;
        edshelp.DataValidation = false;

        array.Add(edshelp);

        // Filter parameters are stored as XML and deserialized into DCTReportParameters to list
        // them on a "Parameter Settings" sheet.
        if (!string.IsNullOrWhiteSpace(rt.ClassFilterParams))
        {
            var rp = rt.ClassFilterParams.XmlDeserialize<DCTReportParameters>();
            var ds4 = GetReportParamDataSet(cntx, rp);
            ds4.Name = "Parameter Settings";

            var edsreportparams = new ExcelDataSet();
            edsreportparams.ds = ds4;
            edsreportparams.Visible = true;
            edsreportparams.DataValidation = false;

            array.Add(edsreportparams);
        }

        // With every optional sheet present, the array ends: lookup sets, Export, Sample Data,
        // help, Parameter Settings, hidden DCTD.
        var ds_hidden = new ExcelDataSet();
        ds_hidden.ds = ds2;
        ds_hidden.Visible = false;
        ds_hidden.DataValidation = false;

        array.Add(ds_hidden);
        return array;
    }

    /// <summary>
    /// Creates the reference excel data set.
    /// </summary>
    /// <param name="dctCntx">The dct CNTX.</param>
    /// <returns>ExcelDataSetArray.</returns>
    public static ExcelDataSetArray CreateRefExcelDataSet(DCTCntx dctCntx)
    {
        var cntx = dctCntx.Cntx;
        var rt = dctCntx.rtDCT;
        // The same culture selection and context update as in the basic export.
        var pci = GetPrimaryLanguageCulture(cntx, rt.PrimaryLanguage);
        dctCntx.pCultureInfo = pci;
        var array = new ExcelDataSetArray();

        // The first two columns (operation and hidden Reference) are built exactly as in
        // FillExcelBasicDataNew.
        var ds1 = cntx.CreateDataSet();
        ds1.Name = "Export";
        ds1.AddColumn(ColHeaderOperation, AlfaValueType.@String, false);
        ds1.Info = new AlfaDataSetInfo();
        var col1 = ds1.Info.CreateColInfo(ColHeaderOperation.Tr(pci.LCID), 0);

        var enum1 = GetEnum(cntx, "DCTOperations", pci.LCID);
        col1.Range = enum1.GetTranslatedDataSet(rt.Operations);
        col1.Range.Name = ColHeaderOperation;
        ds1.AddColumn("Reference", AlfaValueType.@String, false);
        ds1.Info.CreateColInfo("Reference", 1).IsVisible = false;

        var bd1 = new ExcelDataSet();

        bd1.DataValidation = false;
        bd1.Visible = false;

        // The base-class lookup set, named "BaseClassReference", joins the array only when it has
        // rows.
        var ds3 = GetBaseClassFilterValues(dctCntx);

        if (ds3.Count > 0)
        {
            bd1.ds = ds3;
            bd1.ds.Name = "BaseClassReference";
            array.Add(bd1);
        }

        // Column 2 is named after the template's class, captioned with the template caption, and
        // its dropdown is the ImageProperty column of bd1's data set, with both range and data set
        // named after the class.
        ds1.AddColumn(rt.Class, AlfaValueType.@String, false);
        var colz = ds1.Info.CreateColInfo(rt.Caption, 2);

        var dsb = bd1.ds.GetColumnStrArray("ImageProperty", false).GetStringDataSet<string>();

        dsb.Name = rt.Class;

        colz.Range = dsb;
        colz.Range.Name = rt.Class;
        // Detail columns start at 3, after the class column.
        var iCol = 3;

        // Only array-typed and ReferenceArray details get columns here; every other type adds
        // nothing, but iCol still advances, and no DCTD rows are recorded.
        foreach (var dctd in rt.RuntimeDataCaptureTemplateDetails)
        {
            switch (dctd.PropertyType)
            {
                case SupportedPropertyType.UrlArray:
                case SupportedPropertyType.StringArray:
                case SupportedPropertyType.TimeArray:
                case SupportedPropertyType.IntegerArray:
                case SupportedPropertyType.DateTimeArray:
                case SupportedPropertyType.DateArray:
                case SupportedPropertyType.RealArray:
                    ds1.AddColumn(dctd.Name, AlfaValueType.@String, false);
                    ds1.Info.CreateColInfo(dctd.Caption, iCol);
                    break;

                // As in FillExcelBasicDataNew, the hidden RefStr-named lookup set is always added;
                // here the dropdown values are never sorted.
                case SupportedPropertyType.ReferenceArray:

                    var refArrayDS = new ExcelDataSet();
                    refArrayDS.DataValidation = false;
                    refArrayDS.Visible = false;

                    AlfaStrArray sa = [];

                    var ds2 = GetReferenceArrayImagePropertyDataSet(cntx, pci, dctd);

                    if (ds2 != null && ds2.Count > 0)
                    {
                        refArrayDS.ds.Rows.AddRange(ds2.Rows);
                    }

                    ds1.AddColumn(dctd.Name, AlfaValueType.@String, false);
                    var col2Ref = ds1.Info.CreateColInfo(dctd.Caption, iCol);

                    sa.AddRange(refArrayDS.ds.GetColumnStrArray("ImageProperty", false));

                    refArrayDS.ds.Name = dctd.RefStr;
                    array.Add(refArrayDS);

                    if (!sa.IsNullOrEmpty())
                    {
                        col2Ref.Range = sa.GetStringDataSet<string>();
                        col2Ref.Range.Name = dctd.Name.GetExcelRangeName();
                        col2Ref.Range.ThrowValueException = dctd.AllowAdhocCreation == false;
                    }
                    break;
            }

            iCol++;
        }

        // The Export set is added to the array before its rows are filled; FillData then fills the
        // same ds1 object the array holds.
        var eds = new ExcelDataSet();
        eds.ds = ds1;
        eds.Visible = true;
        eds.DataValidation = true;
        array.Add(eds);

        FillData(cntx, rt, ds1);

        if (ds1.Count == 0)
        {
            ds1.AddEmptyRow();
        }

        // Unlike CreateExcelDataSet, only a sample record triggers the sample sheet here, not a
        // sample filter type.
        if (!AlfaReference.IsNullOrEmpty(rt.SampleRecord))
        {
            var ds5 = ds1.CreateEmptyCopy(true);
            FillData(cntx, rt, ds5, true);

            if (ds5.Count == 0)
            {
                ds5.AddEmptyRow();
            }
            ds5.RemoveColumn(0);
            ds5.Name = "Sample Data";

            var sampleDataEDS = new ExcelDataSet
            {
                ds = ds5,
                Visible = true,
                DataValidation = true
            };

            array.Add(sampleDataEDS);

        }

        // Here ordering runs after all columns are built, just before the help data set is
        // generated.
        OrderProperties(rt);


        var ds = GetHelpDataSet(cntx, rt);

        var edshelp = new ExcelDataSet();
        edshelp.ds = ds;
        edshelp.Visible = true;
        edshelp.DataValidation = false;

        // No parameter sheet and no hidden DCTD sheet are produced; the help sheet is the last
        // entry.
        array.Add(edshelp);

        return array;
    }
}
