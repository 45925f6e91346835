/*
 * Prepares the runtime template and its DCT context before data is captured, validated and
 * exported. GetDCTCntx builds the shared DCTCntx that the other steps read: the template, its
 * filtered class properties, the culture, the indicators and the Excel sheets with row references
 * set. OrderProperties fixes the column order of the template details. The Remove* helpers cut a
 * property list down in place. FillTypeInfo, the Add* helpers and FillReplaceOnDataLoad fill rows
 * of property-detail datasets with type, reference, life-cycle and flag cells. ValidateBeforUpdate
 * runs the DataValidation checks on export rows and then strips the image columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaCore;
using ITPlan;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.DCT
{
    public partial class Utility
    {
        /// <summary>
        /// Runs DataValidation checks over the given rows. A null list runs all eight checks in a
        /// fixed order. A list runs its entries in list order, so a repeated entry runs twice. An
        /// empty list runs no check at all, but the image columns are still removed afterwards.
        /// </summary>
        private static void ValidateBeforUpdate(DCTCntx dctCntx, AlfaDataSet dsExport, AlfaDataSetRowArray lsRowsToUpdate, List<ValidationType> validationTypes = null)
        {
            if (validationTypes == null)
            {
                // Mandatory comes first here. When a list is given, the order is taken from the
                // list instead.
                DataValidation.ValidateMandatory(dctCntx, dsExport, lsRowsToUpdate);
                DataValidation.ValidateReference(dctCntx, dsExport, lsRowsToUpdate);
                DataValidation.ValidateDataSize(dctCntx, dsExport, lsRowsToUpdate);
                DataValidation.ValidateDateTime(dctCntx, dsExport, lsRowsToUpdate);
                DataValidation.ValidateStereotype(dctCntx, dsExport, lsRowsToUpdate);
                DataValidation.ValidateEnum(dctCntx, dsExport, lsRowsToUpdate);
                DataValidation.ValidateIndicator(dctCntx, dsExport, lsRowsToUpdate);
                DataValidation.ValidateInformationFlow(dctCntx, dsExport, lsRowsToUpdate);
            }
            else
            {
                // Each entry maps to exactly one validator. The Operation and Generic entries, and
                // any value not named in a case, fall through with no effect.
                foreach (ValidationType validationItem in validationTypes)
                {
                    switch (validationItem)
                    {
                        case ValidationType.AlfaReference:
                            DataValidation.ValidateReference(dctCntx, dsExport, lsRowsToUpdate);
                            break;
                        case ValidationType.DataSize:
                            DataValidation.ValidateDataSize(dctCntx, dsExport, lsRowsToUpdate);
                            break;
                        case ValidationType.DateTime:
                            DataValidation.ValidateDateTime(dctCntx, dsExport, lsRowsToUpdate);
                            break;
                        case ValidationType.Enum:
                            DataValidation.ValidateEnum(dctCntx, dsExport, lsRowsToUpdate);
                            break;
                        case ValidationType.Indicator:
                            DataValidation.ValidateIndicator(dctCntx, dsExport, lsRowsToUpdate);
                            break;
                        case ValidationType.InformationFlow:
                            DataValidation.ValidateInformationFlow(dctCntx, dsExport, lsRowsToUpdate);
                            break;
                        case ValidationType.Mandatory:
                            DataValidation.ValidateMandatory(dctCntx, dsExport, lsRowsToUpdate);
                            break;
                        case ValidationType.Stereotype:
                            DataValidation.ValidateStereotype(dctCntx, dsExport, lsRowsToUpdate);
                            break;
                        case ValidationType.Operation:
                            break;
                        case ValidationType.Generic:
                            break;
                        default:
                            break;
                    }
                }
            }
            // Remove Image property related data (i.e *$Image, *$HasImage) column & data from the export
            DataSetManager.RemoveImagePropertyColumn(dctCntx.ExcelInfo.dsExport);
        }

        /// <summary>
        /// Builds the DCTCntx from the context, the template and the workbook data. It loads the
        /// template class's properties, resolves the primary-language culture, and loads indicators
        /// only for class-stereotyped references. It then fills the image property columns. Last,
        /// for each sheet whose name matches a template detail's RefStr, it turns the first cell of
        /// every row into that row's AlfaReference.
        /// </summary>
        private static DCTCntx GetDCTCntx(IAlfaContext aCntx, RuntimeDataCaptureTemplate rDCT, ExcelInfo excelInfo)
        {
            DCTCntx dctCntx = new DCTCntx();
            dctCntx.Cntx = aCntx;
            dctCntx.rtDCT = rDCT;
            dctCntx.oPropArray = GetBriritorProperties(aCntx, rDCT.Class);
            dctCntx.pCultureInfo = GetPrimaryLanguageCulture(aCntx, rDCT.PrimaryLanguage);
            dctCntx.ExcelInfo = excelInfo;
            // The comparison is an exact, case-sensitive match on "Class". For any other
            // stereotype, IndicatorTypes is left unset.
            if (aCntx.GetStrValue(excelInfo.DCTReference, "Stereotype").Equals("Class"))
            {
                dctCntx.IndicatorTypes = GetIndicators(aCntx, rDCT.Class, rDCT.ClassStereotype);
            }
            DCTUtility.FillImagePropertyColumn(dctCntx); // Fill <Prop>$Image properties

            // Sheets that match no detail keep their rows unchanged.
            foreach (RuntimeDataCaptureTemplateDetails details in rDCT.RuntimeDataCaptureTemplateDetails)
            {
                foreach (AlfaDataSet ds in dctCntx.ExcelInfo.ExcelSheets)
                {
                    if (ds.Name.Equals(details.RefStr))
                    {
                        foreach (AlfaDataSetRow row in ds.Rows)
                        {
                            // The value in column 0 becomes the row's reference, so the first
                            // column must hold the row's reference string.
                            string rowRef = row.GetString(0, true);
                            row.Reference = new AlfaReference(rowRef);
                        }
                        // Only the first sheet with a matching name is processed for each detail.
                        break;
                    }
                }
            }
            return dctCntx;
        }

        /// <summary>
        /// Rebuilds the detail list in five groups, following the comments below. Regular, Role and
        /// Indicator entries are sorted by ColumnOrder within their group. TimeStatus and
        /// generic-attribute entries keep their original order. For example, regular C(2), regular
        /// A(1), Role B(0) and TimeStatus D give A, C, B, D.
        /// </summary>
        private static void OrderProperties(RuntimeDataCaptureTemplate rtDCT)
        {
            // First generic properties
            // then singlevalued aggregation (Role)
            // then indicators
            // then timestatus properties
            // then generic attribute properties
            List<RuntimeDataCaptureTemplateDetails> dctDetails =
                new List<RuntimeDataCaptureTemplateDetails>();
            List<RuntimeDataCaptureTemplateDetails> normalProp =
                new List<RuntimeDataCaptureTemplateDetails>();
            List<RuntimeDataCaptureTemplateDetails> spropA =
                new List<RuntimeDataCaptureTemplateDetails>();
            List<RuntimeDataCaptureTemplateDetails> indcProp =
                new List<RuntimeDataCaptureTemplateDetails>();
            List<RuntimeDataCaptureTemplateDetails> tmsProp =
                new List<RuntimeDataCaptureTemplateDetails>();
            List<RuntimeDataCaptureTemplateDetails> genericProps =
                new List<RuntimeDataCaptureTemplateDetails>();
            // Regular means no Role, TimeStatus or Indicator type and no GenericAttribute group.
            // The later groups test only their own type or group condition.
            normalProp.AddRange(rtDCT.RuntimeDataCaptureTemplateDetails.Where(s => !s.PropertyType.Equals(SupportedPropertyType.Role)
                                                                                && !s.PropertyType.Equals(SupportedPropertyType.TimeStatus)
                                                                                && !s.PropertyType.Equals(SupportedPropertyType.Indicator)
                                                                                && !s.PropertyGroup.Equals(PropertyGroup.GenericAttribute)).ToList());
            // Regular properties
            dctDetails.AddRange(normalProp.OrderBy(s => s.ColumnOrder).ToList());

            // Role Properties
            spropA.AddRange(rtDCT.RuntimeDataCaptureTemplateDetails.Where(s => s.PropertyType.Equals(SupportedPropertyType.Role)).ToList());
            dctDetails.AddRange(spropA.OrderBy(s => s.ColumnOrder).ToList());

            // Indicator Properties
            indcProp.AddRange(rtDCT.RuntimeDataCaptureTemplateDetails.Where(s => s.PropertyType.Equals(SupportedPropertyType.Indicator)).ToList());
            dctDetails.AddRange(indcProp.OrderBy(s => s.ColumnOrder).ToList());

            // TimeStatus Properties
            tmsProp.AddRange(rtDCT.RuntimeDataCaptureTemplateDetails.Where(s => s.PropertyType.Equals(SupportedPropertyType.TimeStatus)).ToList());
            dctDetails.AddRange(tmsProp);

            // Generic Attribute Properties
            genericProps.AddRange(rtDCT.RuntimeDataCaptureTemplateDetails.Where(s => s.PropertyGroup.Equals(PropertyGroup.GenericAttribute)).ToList());
            dctDetails.AddRange(genericProps);

            // The template's list is replaced as a whole, so this must run before anything reads
            // the details in their final column order.
            rtDCT.RuntimeDataCaptureTemplateDetails = dctDetails;
        }

        /// <summary>
        /// Filters the property list in place, in two passes. The first pass drops the listed value
        /// types and the property named "ID". The second pass drops properties that fail the
        /// workspace match. It then decides by class settings: a named entry wins, with its flag
        /// falling back to the property's own flag. Without an entry, the property's own flag keeps
        /// it. Otherwise only a class-local setting whose flag is true keeps it.
        /// </summary>
        private static void RemoveInvalidProperties(IAlfaContext aCntx, string aClassName, string aClassStero, List<AlfaProperty> oPropArray)
        {
            AlfaClass aClass = aCntx.FindClassByName(aClassName);
            oPropArray.RemoveAll(s => s.Type == AlfaValueType.Unknown ||
                                        s.Type == AlfaValueType.Path ||
                                        s.Type == AlfaValueType.Picture ||
                                        s.Type == AlfaValueType.String ||
                                        s.Type == AlfaValueType.Bindata ||
                                        s.Type == AlfaValueType.Memo ||
                                        s.Type == AlfaValueType.File ||
                                        s.Type == AlfaValueType.Boolean ||
                                        s.Name.Equals("ID"));
            string fullClassName;
            // The settings key is the class name alone, or "Name:Stereotype" when a non-blank
            // stereotype is given; for example "Server" with "Virtual" gives "Server:Virtual".
            if (!String.IsNullOrWhiteSpace(aClassStero))
                fullClassName = aClassName + ":" + aClassStero;
            else
                fullClassName = aClassName;
            AlfaClassSettings classSettings = aCntx.GetClassSettings(fullClassName);
            oPropArray.RemoveAll(p =>
            {
                if (!aCntx.ModelSource.Solution.IsMatchWorkspaces(p))
                {
                    return true;
                }

                // A missing settings object or a missing property list yields null, so the
                // decision falls through to the property's own flag.
                var propSettings = classSettings?.Properties?.FirstOrDefault(fClassSettings =>
                    fClassSettings.PropName.Equals(p.Name));
                if (propSettings != null)
                {
                    // A null flag in the class settings defers to the property's flag. A false
                    // result from either source removes the property.
                    return !(propSettings.EnableForDataCaptureTemplates ??
                             p.EnableForDataCaptureTemplates);
                }

                if (!p.EnableForDataCaptureTemplates)
                {
                    // The class-local settings are consulted only when the property's own flag is
                    // off. A missing entry or a null flag removes the property.
                    var setting = aClass.PropertyLocalSettings.FirstOrDefault(f =>
                        f.Name.Equals(p.Name));
                    if (setting == null) return true;
                    return !(setting.EnableForDataCaptureTemplates ?? false);
                }

                return false;
            });
        }

        /// <summary>
        /// Removes properties whose EnumInfo names an enum that the EnumManager cannot find, and
        /// returns the removed ones. Properties with blank EnumInfo are never removed.
        /// </summary>
        private static List<AlfaProperty> RemoveInvalidEnumProperties(IAlfaContext aCntx, List<AlfaProperty> oPropArray)
        {
            List<AlfaProperty> invalidEnumProperties = new List<AlfaProperty>();
            var pNames = new List<string>();

            foreach (var p in oPropArray)
            {
                if (!string.IsNullOrWhiteSpace(p.EnumInfo) && aCntx.ModelSource.EnumManager.FindEnum(p.EnumInfo) == null)
                {
                    pNames.Add(p.Name);
                    invalidEnumProperties.Add(p);
                }
            }

            if (pNames.Count > 0)
            {
                // Removal goes by name, so every list entry sharing a failing property's name is
                // removed with it.
                oPropArray.RemoveAll(s => pNames.Contains(s.Name));
            }
            return invalidEnumProperties;
        }

        /// <summary>
        /// Drops the five fixed system names from the list by exact, case-sensitive match. A null
        /// list is ignored.
        /// </summary>
        private static void RemoveInvalidCopyProperties(List<AlfaProperty> oPropArray)
        {
            if (oPropArray == null)
                return;

            List<string> properties = new List<string>();
            properties.Add("CREATION_DATE");
            properties.Add("LAST_UPDATE");
            properties.Add("CREATION_USER");
            properties.Add("LAST_UPDATE_USER");
            properties.Add("CREATION_USER_REF");
            oPropArray.RemoveAll(s => properties.Contains(s.Name));
        }

        #region Type info

        /// <summary>
        /// Returns a dictionary. Key: subclass name and Value: list of Stereotypes in the subclass.
        /// </summary>
        private static Dictionary<string, List<string>> GetPropertyStereotypeInfo(IAlfaContext aCntx, AlfaProperty property, bool removeTypeWithoutTable = false)
        {
            // Keys are the resolved class names. A value is null when the class has no named
            // stereotype, which FillTypeInfo reads as a class without stereotypes.
            Dictionary<string, List<string>> typeInfo = new Dictionary<string, List<string>>();
            AlfaStrArray sa = new AlfaStrArray(property.TypeInfo);
            // For example, TypeInfo "Artifact" with subclasses X and Y becomes X, Y. The base name
            // itself is removed and the duplicates are dropped.
            if (sa.Contains("Artifact")) // for Strong typed with "Artifact" --> return all the subclasses of 'Artifact'
            {
                sa.AddRange(aCntx.ModelSource.GetAllSubClassesNames("Artifact"));
                sa.Remove("Artifact");
                sa.RemoveDuplications();
            }
            foreach (string tr in sa)
            {
                AlfaClass aClass = aCntx.ModelSource.FindClassByName(tr);
                // Unknown class names are logged as warnings and skipped rather than failing the
                // whole lookup.
                if (aClass == null)
                {
                    string msg = String.Format(DCTErrorMsg.InvalidTypeInfo, property, tr);
                    msg = CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(msg, AlfaExtensions.CORE);
                    FileHelper.WriteLogs(msg, aCntx.LogWriter, AlfaLogEntryType.WARNING);
                    continue;
                }
                if (removeTypeWithoutTable)
                {
                    // When the flag is set, classes without a table are left out entirely.
                    if (!aClass.HasTable)
                    {
                        continue;
                    }
                }
                // Dictionary.Add needs each class name once. Duplicates are removed only in the
                // Artifact branch above.
                typeInfo.Add(tr, null);
                List<string> stereotypes = new List<string>();
                foreach (AlfaStereotype stereotype in aClass.Stereotypes)
                {
                    // Blank stereotype names are ignored. A class whose stereotypes are all blank
                    // keeps a null value.
                    if (String.IsNullOrWhiteSpace(stereotype.Name))
                    {
                        continue;
                    }
                    stereotypes.Add(stereotype.Name);
                }
                if (stereotypes.Count > 0)
                {
                    typeInfo[tr] = stereotypes;
                }
            }
            return typeInfo;
        }

        /// <summary>
        /// Fills the type cells of a property-detail row. A Reference row gets a class choice, an
        /// empty stereotype list in cell 9 and the REFERENCE flag. A ReferenceArray row is replaced
        /// by one row per class, or one per class and stereotype, unless it resolves to a single
        /// class without stereotypes. Other value types are left unchanged.
        /// </summary>
        private static void FillTypeInfo(DCTCntx dctCntx, AlfaDataSet dsPropertyDetails, AlfaDataSetRow oARow,
            AlfaProperty property)
        {
            CultureInfo pCultureInfo = GetPrimaryLanguageCulture(dctCntx.Cntx, dctCntx.DataCaptureTemplate.PrimaryLanguage);
            // Passing true excludes classes without a table, so those never become a choice or an
            // expanded row.
            Dictionary<string, List<string>> typeInfo = GetPropertyStereotypeInfo(dctCntx.Cntx, property, true);
            var strValues =
                AlfaClassUtils.GetAllAlfaClassNamesWithTr(dctCntx.Cntx, typeInfo.Keys.ToList());
            switch (property.Type)
            {
                case AlfaValueType.Reference:
                    AlfaStrArray names = new AlfaStrArray(typeInfo.Keys);
                    // With several classes, cell 6 gets a list of the translated names.
                    // DEFAULT_TYPE holds the raw names joined by CRLF; for example, keys A and B
                    // give "A\r\nB".
                    if (names.Count > 1)
                    {
                        AlfaDataSet childSet = strValues.GetStringDataSet(false);
                        oARow.CreateCellInfo(6, childSet);
                        string val = names.BuildString<string>("\r\n");
                        oARow.Values[(int)DCTColumnNo.DEFAULT_TYPE].Set(val);
                    }
                    else if (names.Count > 0)
                    {
                        oARow.CreateCellInfo(6, true);
                        // This picks the translated entry whose Datum equals the single class
                        // name. If none matches, the value is null.
                        var val = strValues.FirstOrDefault(s => s.Datum.Equals(typeInfo.First().Key));
                        oARow.Values[6].Set(val);
                    }
                    AlfaDataSet set = AlfaDataSetExtensions.GetStringDataSet();
                    oARow.CreateCellInfo(9, set);
                    oARow.CreateCellInfo((int)DCTColumnNo.REFERENCE, false);
                    oARow.Values[(int)DCTColumnNo.REFERENCE].Set(true);
                    break;
                case AlfaValueType.ReferenceArray:
                    // A single class without stereotypes is handled on the original row, as for
                    // Reference, and no rows are added or removed.
                    if (typeInfo.Count == 1 && typeInfo.First().Value == null)
                    {
                        oARow.CreateCellInfo(6, true);
                        var val = strValues.FirstOrDefault(s => s.Datum.Equals(typeInfo.First().Key));
                        oARow.Values[6].Set(val);
                        oARow.CreateCellInfo((int) DCTColumnNo.REFERENCE, false);
                        oARow.Values[(int) DCTColumnNo.REFERENCE].Set(true);
                        break;
                    }
                    // The loop variable holds the class name, which is a key of typeInfo, not a
                    // stereotype.
                    foreach (var stereorypeName in typeInfo.Keys)
                    {
                        string refStr =
                            DataCaptureTemplateDetails.GenerateReferenceArrayPropertyName(
                                property.Name,
                                stereorypeName, null);
                        string caption =
                            DataCaptureTemplateDetails.GenerateReferenceArrayPropertyName(
                                property.Caption.Tr(pCultureInfo.LCID), stereorypeName, null);

                        // for no Stereotype class
                        if (typeInfo[stereorypeName] == null)
                        {
                            // Each expansion starts from a copy of the original row, so it
                            // inherits the row's other cells before the type-specific ones are
                            // overwritten.
                            AlfaDataSetRow newRow = oARow.CreateCopy(true);
                            newRow.CreateCellInfo(6, true);
                            newRow.Values[(int)DCTColumnNo.DEFAULT_TYPE].Set(stereorypeName);
                            newRow.Values[(int)DCTColumnNo.REF_STR].Set(refStr);
                            newRow.Values[(int)DCTColumnNo.CAPTION].Set(caption);
                            newRow.CreateCellInfo((int)DCTColumnNo.REFERENCE, false);
                            newRow.Values[(int)DCTColumnNo.REFERENCE].Set(true);
                            dsPropertyDetails.AddRow(newRow, false);

                            // add the valid values as the DSReport
                            string className = newRow.GetString((int)DCTColumnNo.DEFAULT_TYPE);
                            // The allowed values come from the REFSTR column of that class's
                            // report data, with no condition. They are attached as cell 8 of the
                            // new row.
                            Dictionary<string, List<string>> paramList = new Dictionary<string, List<string>>();
                            paramList.Add(className, new List<string> { "REFSTR" });
                            AlfaDataSet ds = DCTUtility.GetDCTReportDataSet(dctCntx.DCTReportArray,
                                paramList, Condition.None);
                            newRow.CreateCellInfo(8, ds);
                        }
                        else
                        {
                            // For a class with stereotypes, refStr and the caption are rebuilt to
                            // include the stereotype, replacing the class-level values computed
                            // above.
                            foreach (string stereotypeName in typeInfo[stereorypeName])
                            {
                                refStr =
                                    DataCaptureTemplateDetails.GenerateReferenceArrayPropertyName(
                                        property.Name,
                                        stereorypeName, stereotypeName);
                                caption =
                                    DataCaptureTemplateDetails.GenerateReferenceArrayPropertyName(
                                        property.Caption.Tr(pCultureInfo.LCID), stereorypeName, stereotypeName);

                                {
                                    AlfaDataSetRow newRow = oARow.CreateCopy(true);
                                    newRow.CreateCellInfo(6, true);
                                    newRow.Values[(int)DCTColumnNo.DEFAULT_TYPE].Set(stereorypeName);
                                    newRow.Values[(int)DCTColumnNo.REF_STR].Set(refStr);
                                    newRow.Values[(int)DCTColumnNo.CAPTION].Set(caption);
                                    // Cell 9 carries the stereotype name for this expanded row.
                                    newRow.Values[9].Set(stereotypeName);
                                    newRow.CreateCellInfo((int)DCTColumnNo.REFERENCE, false);
                                    newRow.Values[(int)DCTColumnNo.REFERENCE].Set(true);
                                    dsPropertyDetails.AddRow(newRow, false);

                                    // add the valid values as the DSReport
                                    string className = newRow.GetString((int)DCTColumnNo.DEFAULT_TYPE);
                                    Dictionary<string, List<string>> paramList = new Dictionary<string, List<string>>();
                                    paramList.Add(className, new List<string> { "REFSTR" });
                                    AlfaDataSet ds = DCTUtility.GetDCTReportDataSet(dctCntx.DCTReportArray,
                                        paramList, Condition.None);
                                    newRow.CreateCellInfo(8, ds);
                                }
                            }
                        }
                    }
                    // delete the first column data as it was used to create the above for statement
                    oARow.Reference = DCTConstants.tempRef;
                    dsPropertyDetails.RemoveRow(oARow.Reference);
                    break;
            }
        }

        #endregion Type info

        #region Extra Columns

        /// <summary>
        /// For every row, a value change in cell 7, when that cell has info, submits the dataset.
        /// Cell 10 is also created with false.
        /// </summary>
        private static void AddCommonColumns(AlfaDataSet dsPropertyDetails)
        {
            foreach (AlfaDataSetRow oARow in dsPropertyDetails.Rows)
            {
                var cellInfo = oARow.GetCellInfo(7);
                if (cellInfo != null)
                    cellInfo.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                oARow.CreateCellInfo(10, false);
            }
        }

        /// <summary>
        /// Adds one row per generic attribute. The attribute key serves as reference, caption and
        /// property name. Each row is tagged with the GenericAttribute group, which OrderProperties
        /// uses to put these entries last.
        /// </summary>
        private static void AddGenericAttributeRows(DCTCntx dctCntx, AlfaCore.GenericAttributeDictionary attrs, AlfaCore.AlfaDataSet dsGenericAttributes)
        {
            foreach (string sGAttrs in attrs.Keys)
            {
                GenericAttribute gAttr = attrs[sGAttrs];
                AlfaDataSetRow emptyRow = dsGenericAttributes.AddEmptyRow();
                string refStr = sGAttrs;
                string caption = sGAttrs;
                emptyRow.Values[0].Set(refStr);
                emptyRow.CreateCellInfo(1, false);
                emptyRow.Values[(int)DCTColumnNo.CAPTION].Set(caption);
                emptyRow.Values[(int)DCTColumnNo.PROPERTY_NAME].Set(refStr);
                emptyRow.Values[(int)DCTColumnNo.PROPERTY_TYPE].Set(gAttr.Type);
                emptyRow.Values[dsGenericAttributes.GetColIndex("PropertyGroup")].Set(PropertyGroup.GenericAttribute);

                if (gAttr.Type == AttributeType.StringEnum)
                {
                    // RawType is split on ':' and the second part is taken as the enum name; for
                    // example, "X:Y" looks up "Y". With no second part, or no such enum,
                    // DEFAULT_TYPE stays empty.
                    AlfaStrArray sa = new AlfaStrArray(gAttr.RawType, ':');
                    if (sa.Count > 1)
                    {
                        AlfaEnum e = dctCntx.Cntx.ModelSource.EnumManager.FindEnum(sa[1]);
                        if (e != null)
                        {
                            string translation = AlfaCore.Tr.TranslateMM(e.Caption);
                            // An empty translation falls back to the enum's name.
                            if (string.IsNullOrEmpty(translation))
                                translation = e.Name;
                            emptyRow.Values[(int)DCTColumnNo.DEFAULT_TYPE].Set(e.Name).TranslatedDatum = translation;
                        }
                    }
                }
                else
                {
                    // For types other than StringEnum, DEFAULT_TYPE holds the type itself, shown
                    // as its translated name.
                    string val = AlfaCore.Tr.TranslateMM(gAttr.Type.ToString());
                    emptyRow.Values[(int)DCTColumnNo.DEFAULT_TYPE].Set(gAttr.Type).TranslatedDatum = val;
                }
            }
        }

        /// <summary>
        /// Adds one TimeStatus row per status of the template class's life cycle, with generated
        /// column names and captions. It then appends a closing end-date row. A class without a
        /// life cycle adds nothing.
        /// </summary>
        private static void AddObjectLifeCycleRows(DCTCntx dctCntx, AlfaDataSet dsLifeCycles)
        {
            ObjectLifeCycle lifeCycle = ObjectLifeCycleManager.GetClassLifeCycle(dctCntx.Cntx, dctCntx.DataCaptureTemplate.Class);
            if (lifeCycle != null)
            {
                foreach (string status in lifeCycle.GetStatusNames())
                {
                    AlfaDataSetRow emptyRow = dsLifeCycles.AddEmptyRow();
                    string refStr = DataCaptureTemplateDetails.GenerateTimeStatusColumnName(status);
                    string caption = DataCaptureTemplateDetails.GenerateTimeStatusColumnCaption(status);
                    emptyRow.Values[0].Set(refStr);
                    emptyRow.CreateCellInfo(1, false);
                    emptyRow.Values[(int)DCTColumnNo.CAPTION].Set(caption);
                    emptyRow.Values[(int)DCTColumnNo.PROPERTY_NAME].Set(status);
                    emptyRow.Values[(int)DCTColumnNo.PROPERTY_TYPE].Set(SupportedPropertyType.TimeStatus);
                    emptyRow.Values[dsLifeCycles.GetColIndex("PropertyGroup")].Set(PropertyGroup.TimeStatus);
                }
                // The test counts every row in the dataset, so rows present before the call also
                // cause the end-date row to be added. That row sets no PropertyGroup.
                if (dsLifeCycles.Rows.Count > 0)
                {
                    AlfaDataSetRow emptyRow = dsLifeCycles.AddEmptyRow();
                    emptyRow.Values[0].Set("LifeCycle_EndDate");
                    emptyRow.CreateCellInfo(1, false);
                    emptyRow.Values[(int)DCTColumnNo.CAPTION].Set("Lifecycle End Date");
                    emptyRow.Values[(int)DCTColumnNo.PROPERTY_NAME].Set("EndDate");
                    emptyRow.Values[(int)DCTColumnNo.PROPERTY_TYPE].Set(SupportedPropertyType.TimeStatus);
                }
            }
        }

        /// <summary>
        /// For the listed value types, cell 12 is created and set to false. Unknown, Memo and any
        /// type not listed leave the row unchanged. The default case returns, with the same effect
        /// as break.
        /// </summary>
        private static void FillReplaceOnDataLoad(AlfaProperty property, AlfaDataSetRow oARow)
        {
            // handle if the column needs replacing on the DCT data load ...
            switch (property.Type)
            {
                case AlfaValueType.Text:
                case AlfaValueType.Enum:
                case AlfaValueType.EnumSet:
                case AlfaValueType.Integer:
                case AlfaValueType.Real:
                case AlfaValueType.ReferenceArray:
                case AlfaValueType.Date:
                case AlfaValueType.String:
                    oARow.CreateCellInfo(12, false);
                    oARow.Values[12].Set(false);
                    break;
                case AlfaValueType.Unknown:
                    break;
                case AlfaValueType.Memo:
                    break;
                default:
                    return;
            }
        }
        #endregion Extra Columns
    }
}
