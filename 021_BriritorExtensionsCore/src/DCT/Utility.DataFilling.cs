/*
 * Builds the rows of two data sets for a data capture template: a property-detail list of the role
 * types and indicator types that can be captured, and the export data with one row per selected
 * instance. FillRollType adds one Role row per role type for each Person or OrgaUnit stereotype,
 * and FillIndicatorTypes adds one Indicator row per indicator type. Both can drop customer-defined
 * entries, and both keep the list sorted by Name. FillData picks instance references from a sample
 * or class filter and narrows them. It switches the context culture to the template's primary
 * language, writes each template detail into its column, and restores the original culture in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using System.Globalization;
using Briritor.Extensions.Helpers;
using FlexCel.Core;

namespace Briritor.Extensions.Core.DCT
{
    public partial class Utility
    {
        private static void FillRollType(DCTCntx dctCntx, AlfaDataSet dsPropertyDetails)
        {
            // Looks up the role type configuration for the template's class. It returns without
            // adding rows when no configuration or no role types are found.
            ClassConfigurationManager classConfigurationManager = new ClassConfigurationManager(dctCntx.Cntx);
            // The configuration key is the class name, with the class stereotype appended after a
            // colon when one is set. For example, class "Asset" with stereotype "Server" gives
            // "Asset:Server".
            string classStereotype = dctCntx.DataCaptureTemplate.Class;

            if (!string.IsNullOrWhiteSpace(dctCntx.DataCaptureTemplate.ClassStereotype))
            {
                classStereotype = classStereotype + ":" + dctCntx.DataCaptureTemplate.ClassStereotype;
            }

            AlfaReference refDCTC = classConfigurationManager.GetConfigurationObject(classStereotype);

            if (AlfaReference.IsNullOrEmpty(refDCTC))
            {
                return;
            }

            List<RoleTypeConfig> ld = DBQuery.GetRoleTypeConfig(dctCntx.Cntx, refDCTC.ToString());

            if (ld == null || ld.Count == 0)
            {
                return;
            }

            // In fast lane mode, role types whose design info cannot be read from the model source
            // are marked as customer entries. This has to happen before the customer filter below,
            // so that these entries are removed when the template excludes customer role types.
            if (dctCntx.IsFastLane)
            {
                foreach (RoleTypeConfig rd in ld)
                {
                    ObjectDesignInfo objectDesignInfo = ObjectDesignInfoManager.ReadObjectInfo(dctCntx.Cntx.ModelSource, rd.RoleTypeRef);
                    if (objectDesignInfo == null)
                    {
                        rd.Customer = true;
                    }
                }
            }

            // Customer role types stay in the list only when the template enables them.
            if (!dctCntx.DataCaptureTemplate.CustomerRoleType)
            {
                ld.RemoveAll(rc => rc.Customer);
            }

            AlfaClass personClass = dctCntx.Cntx.FindClassByName("Person");
            // The flag defaults to true, so every Person stereotype is used unless a Contact
            // stereotype exists and its class settings disable it for data capture templates.
            bool contactSettingFlag = true;
            AlfaStereotype contactSetting = personClass.Stereotypes.Find("Contact");
            if (contactSetting != null)
            {
                contactSettingFlag = dctCntx.Cntx.GetClassSettings("Person:"+contactSetting.Name).EnableForDataCaptureTemplate;
            }

            foreach (RoleTypeConfig rd in ld)
            {
                // The role type instance's Name is the suffix in every generated property key,
                // such as "Person:Owner".
                string rt = dctCntx.Cntx.GetInstance(new AlfaReference(rd.RoleType)).GetStrValue("Name").ToString();
                
                if (rd.PersonAvailable)
                {
                    AlfaStereotypeArray currentPersonStereotypes;
                    // When Person has no stereotypes, a new default stereotype is added to the
                    // class's own collection so that the loop below still emits one row per role
                    // type.
                    if (personClass.Stereotypes.Count == 0)
                    {
                        AlfaStereotype alfaStereotype = new AlfaStereotype();
                        personClass.Stereotypes.Add(alfaStereotype);
                    }
                    // A separate array is filled so that removing the Contact stereotype affects
                    // only these rows and not the class's stereotype collection.
                    currentPersonStereotypes = new AlfaStereotypeArray();
                    currentPersonStereotypes.AddRange(personClass.Stereotypes);

                    if (!contactSettingFlag)
                    {
                        currentPersonStereotypes.RemoveObject(contactSetting);
                    }

                    foreach (AlfaStereotype personClassStereotype in currentPersonStereotypes)
                    {
                        AlfaDataSetRow rp = dsPropertyDetails.AddEmptyRow();
                        string personRoleproperty = "Person:" + rt;

                        // Columns 0, 1 and 6 start with the plain "Person:" key. Only columns 0
                        // and 1 are replaced when the stereotype has a name, so column 6 always
                        // keeps the unstereotyped key.
                        rp.Values[0].Set(personRoleproperty);
                        rp.Values[1].Set(personRoleproperty);
                        rp.Values[6].Set(personRoleproperty);
                        rp.Values[dsPropertyDetails.GetColIndex("CustomerProperty")].Set(rd.Customer);
                        rp.CreateCellInfo(1);
                        rp.Values[3].Set("RoleTypeAvailable");
                        rp.Values[5].Set(SupportedPropertyType.Role);
                        rp.Values[dsPropertyDetails.GetColIndex("PropertyGroup")].Set(PropertyGroup.Role);
                        rp.CreateCellInfo(11);
                        rp.Values[11].Set(true);

                        // A named stereotype is inserted between the class and the role. For
                        // example, stereotype "Employee" and role "Owner" give
                        // "Person:Employee:Owner" in columns 0 and 1, and column 9 holds the
                        // stereotype name.
                        if (!string.IsNullOrWhiteSpace(personClassStereotype.Name))
                        {
                            rp.Values[0].Set($"Person:{personClassStereotype.Name}:{rt}");
                            rp.Values[1].Set($"Person:{personClassStereotype.Name}:{rt}");

                            rp.Values[9].Set(personClassStereotype.Name);
                        }

                        // Cell info for column 8 is linked to the report data set only when the
                        // context has one.
                        if (dctCntx.ReportDataSet != null)
                        {
                            rp.CreateCellInfo(8, dctCntx.ReportDataSet);
                        }
                    }
                }

                // Org unit rows work like the person rows, but with no Contact filtering, and they
                // iterate the class's stereotype collection directly.
                if (rd.OrgaUnitAvailable)
                {
                    AlfaClass orgaUnitClass = dctCntx.Cntx.FindClassByName("OrgaUnit");
                    // As with Person, an OrgaUnit class without stereotypes gets a default
                    // stereotype added so that one row is still produced.
                    if (orgaUnitClass.Stereotypes.Count == 0)
                    {
                        AlfaStereotype alfaStereotype = new AlfaStereotype();
                        orgaUnitClass.Stereotypes.Add(alfaStereotype);
                    }

                    foreach (AlfaStereotype orgaUnitStereotype in orgaUnitClass.Stereotypes)
                    {
                        AlfaDataSetRow ro = dsPropertyDetails.AddEmptyRow();
                        string orgaUnitRoleProperty = "OrgaUnit:" + rt;

                        ro.Values[0].Set(orgaUnitRoleProperty);
                        // Column 1 uses the "Organization:" prefix, while columns 0 and 6 use
                        // "OrgaUnit:". For example, role "Owner" gives "OrgaUnit:Owner" in column
                        // 0 and "Organization:Owner" in column 1.
                        ro.Values[1].Set("Organization:" + rt);
                        ro.CreateCellInfo(1);
                        ro.Values[3].Set("RoleTypeAvailable");
                        ro.Values[5].Set(SupportedPropertyType.Role);
                        ro.Values[6].Set(orgaUnitRoleProperty);
                        ro.Values[dsPropertyDetails.GetColIndex("CustomerProperty")].Set(rd.Customer);

                        ro.Values[dsPropertyDetails.GetColIndex("PropertyGroup")].Set(PropertyGroup.Role);
                        ro.CreateCellInfo(11);
                        ro.Values[11].Set(true);

                        if (!string.IsNullOrWhiteSpace(orgaUnitStereotype.Name))
                        {
                            ro.Values[9].Set(orgaUnitStereotype.Name);

                            // With a named stereotype, columns 0 and 1 both gain the stereotype
                            // segment, each with its own prefix.
                            ro.Values[0].Set($"OrgaUnit:{orgaUnitStereotype.Name}:{rt}");
                            ro.Values[1].Set("Organization:" + orgaUnitStereotype.Name + ":" + rt);
                        }

                        if (dctCntx.ReportDataSet != null)
                        {
                            ro.CreateCellInfo(8, dctCntx.ReportDataSet);
                        }
                    }
                }

                // The sort runs after each role type's rows are added, so the list stays ordered
                // by Name as it grows.
                dsPropertyDetails.SortByColumn("Name");
            }
        }

        private static void FillIndicatorTypes(DCTCntx dctCntx, AlfaDataSet dsPropertyDetails, AlfaClass alfaClass, string stereotype)
        {
            // The primary language's LCID is used below to build each indicator's caption column
            // name.
            CultureInfo langCCInfo = GetPrimaryLanguageCulture(dctCntx.Cntx, dctCntx.DataCaptureTemplate.PrimaryLanguage);

            string classCaption = alfaClass.Name;

            // Indicators are fetched by the class name together with the given stereotype.
            List<DCTIndicatorType> list = GetIndicators(dctCntx.Cntx, classCaption, stereotype);

            // In fast lane mode, indicators whose evaluation type has no readable design info are
            // marked as customer entries before the customer filter runs.
            if (dctCntx.IsFastLane)
            {
                foreach (DCTIndicatorType indicator in list)
                {
                    ObjectDesignInfo objectDesignInfo = ObjectDesignInfoManager.ReadObjectInfo(dctCntx.Cntx.ModelSource, indicator.EvaluationType);
                    if (objectDesignInfo == null)
                    {
                        indicator.Customer = true;
                    }
                }
            }

            // Customer indicators are kept only when the template enables them.
            if (!dctCntx.DataCaptureTemplate.CustomerIndicator)
            {
                list.RemoveAll(ic => ic.Customer);
            }

            foreach (DCTIndicatorType indicator in list)
            {
                AlfaDataSetRow dr = dsPropertyDetails.AddEmptyRow();

                // Column 0 holds the indicator's unique key. FillData writes indicator values into
                // export columns named by the unique key of each indicator value.
                dr.Values[0].Set(indicator.GetUniqueKey());
                dr.Values[4].Set(false);
                dr.CreateCellInfo(1);
                dr.Values[1].Set(DataCaptureTemplateDetails.GenerateIndicatorCaptionColumnName(indicator, langCCInfo.LCID));
                dr.Values[3].Set("IndicatorTypeAvailable");
                dr.Values[5].Set(SupportedPropertyType.Indicator);
                dr.Values[dsPropertyDetails.GetColIndex("CustomerProperty")].Set(indicator.Customer);
                dr.Values[dsPropertyDetails.GetColIndex("PropertyGroup")].Set(PropertyGroup.Indicator);
            }
            // This sorts the whole property list by Name, including any rows added before this
            // call.
            dsPropertyDetails.SortByColumn("Name");
        }

        private static void FillData(IAlfaContext aCntx, RuntimeDataCaptureTemplate rtTemplate, AlfaDataSet dsExcel, bool sample = false)
        {
            // The current culture name is saved so that the finally block can restore it after the
            // culture is switched to the primary language.
            string cultureName = aCntx.ModelSource.CurrentCulture.Name;
            // This stays empty unless a report selects the instances, and only then is the
            // authorisation check below applied.
            AlfaReference rpf = AlfaReference.Empty;
            AlfaDataSet dsPersonRole = null;
            AlfaDataSet dsOrgaRole = null;

            CultureInfo primaryLanguageInfo = GetPrimaryLanguageCulture(aCntx, rtTemplate.PrimaryLanguage);
            AlfaRefArray refArray = new AlfaRefArray();
            // A class filter reference with no filter type is treated as a report filter. This
            // writes the type back onto the template object.
            if (string.IsNullOrWhiteSpace(rtTemplate.ClassFilterType)
                && !AlfaReference.IsNullOrEmpty(rtTemplate.ClassFilter))
            {
                rtTemplate.ClassFilterType = "Report";
            }
            // The same defaulting applies to the sample record: a set record with no sample filter
            // type means "Report".
            if (string.IsNullOrWhiteSpace(rtTemplate.SampleFilterType)
                && !AlfaReference.IsNullOrEmpty(rtTemplate.SampleRecord))
            {
                rtTemplate.SampleFilterType = "Report";
            }

            // The attribute manager is created only when generic attributes are captured. It is
            // used later under the same condition.
            GenericAttributeManager gm = null;
            if (rtTemplate.CaptureGenericAttribute)
            {
                gm = new GenericAttributeManager(aCntx);
            }

            if (sample)
            {
                // Sample mode reads instances from the sample report, or from all instances of the
                // class. Any other filter type leaves the array empty, so the method returns
                // without adding rows.
                switch (rtTemplate.SampleFilterType)
                {
                    case "Report":
                        // The references are taken from the rows of the report's value data set.
                        // An empty result keeps the empty array.
                        AlfaDataSet ds = aCntx.GetReportValueDataSet(rtTemplate.SampleRecord, 60000);
                        rpf = rtTemplate.SampleRecord;
                        if (ds.Rows.Count > 0)
                        {
                            refArray = ds.GetRowsReferences();
                        }
                        break;
                    case "All":
                        refArray = DBQuery.GetClassInstRef(aCntx, rtTemplate.Class, null);
                        break;
                }
            }
            else
            {
                // Without a sample, the class filter type selects instances: by class stereotype,
                // through the filter report and its parameters, or all instances of the class. A
                // blank or unknown type yields no instances.
                if (!string.IsNullOrWhiteSpace(rtTemplate.ClassFilterType))
                {
                    switch (rtTemplate.ClassFilterType)
                    {
                        case "Stereotype":
                            refArray = DBQuery.GetClassInstRef(aCntx, rtTemplate.Class, rtTemplate.ClassStereotype);
                            break;
                        case "Report":
                            rpf = rtTemplate.ClassFilter;
                            refArray = ReadReportDataWithParam(aCntx, rtTemplate);
                            break;
                        case "All":
                            refArray = DBQuery.GetClassInstRef(aCntx, rtTemplate.Class, null);
                            break;
                    }
                }
            }

            // This return happens before the culture is changed, so nothing needs to be restored.
            if (refArray.Count == 0)
            {
                return;
            }

            // Filter the instance based on the filter parmeters
            FilterDataByTypeInfo(aCntx, refArray, rtTemplate);
            // Instances are then narrowed by type info and by their Stereotype value against the
            // template's class stereotype. If the filters remove every instance, no rows are
            // written.
            FilterDataByValue(aCntx, refArray, "Stereotype", rtTemplate.ClassStereotype);
            if (refArray.Count == 0)
            {
                return;
            }

            if (!AlfaReference.IsNullOrEmpty(rpf))
            {
                // if any reference in the instance list is empty, the user is not authorised to view the report instances. Hence throwing the appropriate exception to notify the user.
                if (refArray.Any(s => AlfaReference.IsNullOrEmpty(s)))
                {
                    // The report is loaded only to put its caption into the translated message.
                    // The message is logged as an error and then thrown, still before the culture
                    // switch.
                    AlfaReport report = GetReport(aCntx, rpf);
                    string exceptionMessage = string.Format(ExtensionsTr.Tr(DCTErrorMsg.NoREFSTR), report.Caption);
                    FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(exceptionMessage, AlfaExtensions.CORE), aCntx.LogWriter, AlfaLogEntryType.ERROR, null);
                    throw new Exception(exceptionMessage);
                }
            }

            // The class's properties are looked up once. They are matched by name against each
            // detail's Property for every instance.
            List<AlfaProperty> alfaObjProps = GetBriritorProperties(aCntx, rtTemplate.Class);
            AlfaClass alfaClassInfo = aCntx.FindClassByName(rtTemplate.Class);

            try
            {
                // From here on, the context reads values in the primary language. The finally
                // block switches back even when an exception is thrown.
                DCTUtility.ChangeCulture(aCntx, primaryLanguageInfo.LCID);
                // These image properties are used to build the text in column 2 when the template
                // stereotype is "Reference".
                string imageProperties = GetImageProperties(aCntx, rtTemplate.Class, rtTemplate.ClassStereotype);

                // All person and org unit roles are loaded once, and only when some detail is a
                // Role. Otherwise both data sets stay null, and the Role case below is never
                // reached.
                if (rtTemplate.RuntimeDataCaptureTemplateDetails.Any(p => p.PropertyType == SupportedPropertyType.Role))
                {
                    dsPersonRole = DBQuery.GetAllPersonRole(aCntx);
                    dsOrgaRole = DBQuery.GetAllOrgaRole(aCntx);
                }

                List<EnumProperty> enumDataSets = new List<EnumProperty>();

                // A translated enum data set is built once per detail whose property uses an enum
                // marked for translation. It is keyed by the detail name, so values can be
                // translated per row without rebuilding it.
                foreach (RuntimeDataCaptureTemplateDetails rtDCTD in rtTemplate.RuntimeDataCaptureTemplateDetails)
                {
                    AlfaProperty alfaProp = alfaObjProps.FirstOrDefault(s => s.Name.Equals(rtDCTD.Property));
                    if (alfaProp != null)
                    {
                        if (!string.IsNullOrWhiteSpace(alfaProp.EnumInfo))
                        {
                            var enumInfo = aCntx.ModelSource.EnumManager.FindEnum(alfaProp.EnumInfo);
                            if (enumInfo != null && enumInfo.ExtractForTranslation)
                            {
                                AlfaDataSet enumDataSet = aCntx.CreateTranslatedEnumDataSet(alfaProp.EnumInfo, primaryLanguageInfo.LCID, true, false);

                                EnumProperty enumProperty = new EnumProperty();
                                enumProperty.Name = rtDCTD.Name;
                                enumProperty.EnumDataSet = enumDataSet;
                                enumDataSets.Add(enumProperty);
                            }
                        }
                    }
                }

                foreach (AlfaReference r in refArray)
                {
                    AlfaInstance ai = aCntx.GetInstance(r);

                    // Each instance starts with one row that carries its reference and has the
                    // reference string in column 1.
                    AlfaDataSetRow dr = dsExcel.AddEmptyRow();
                    dr.Reference = r;
                    dr.Values[1].Set(r.ToString());

                    if (rtTemplate.Stereotype.Equals("Reference"))
                    {
                        string objImage = aCntx.GetInstanceImage(r, imageProperties, " ");
                        dr.Values[2].Set(objImage);
                    }

                    // Generic attribute values are fetched per instance, and their details are
                    // kept apart so that they are written after the typed details. When capture is
                    // off, the list stays empty and the dictionary stays null.
                    GenericAttributeDictionary genericAttributes = null;
                    List<RuntimeDataCaptureTemplateDetails> genericAttProps = new List<RuntimeDataCaptureTemplateDetails>();
                    if (rtTemplate.CaptureGenericAttribute)
                    {
                        genericAttributes = gm.GetAttributesForEdit(ai.Reference);
                        genericAttProps = rtTemplate.RuntimeDataCaptureTemplateDetails.Where(p => PropertyGroup.GenericAttribute.Equals(p.PropertyGroup)).ToList<RuntimeDataCaptureTemplateDetails>();
                    }

                    // Details that are not generic attributes are dispatched by property type.
                    // Each writes into the column named after the detail.
                    foreach (RuntimeDataCaptureTemplateDetails rtDCTD in rtTemplate.RuntimeDataCaptureTemplateDetails.Where(p => !(PropertyGroup.GenericAttribute.Equals(p.PropertyGroup))).ToList<RuntimeDataCaptureTemplateDetails>())
                    {
                        int colIndex = dsExcel.GetColIndex(rtDCTD.Name);

                        switch (rtDCTD.PropertyType)
                        {
                            case SupportedPropertyType.Boolean:
                            case SupportedPropertyType.Integer:
                            case SupportedPropertyType.Real:
                            case SupportedPropertyType.String:
                            case SupportedPropertyType.Text:
                            case SupportedPropertyType.Time:
                            case SupportedPropertyType.Url:
                            case SupportedPropertyType.Email:
                                AlfaProperty alfaProp = alfaObjProps.FirstOrDefault(s => s.Name.Equals(rtDCTD.Property));
                                if (alfaProp != null)
                                {
                                    // Translatable properties get the primary-language value in
                                    // the main column, plus one extra column per supported
                                    // language.
                                    if (alfaProp.IsSupportDataTranslation(alfaClassInfo))
                                    {
                                        string val = ai.GetValueByCulture(aCntx, rtDCTD.Property, primaryLanguageInfo.LCID);
                                        dr.Values[colIndex].Set(val);
                                        foreach (string suppLang in rtTemplate.SuportedLanguages)
                                        {
                                            CultureInfo suppLangCCInfo = GetCultureInfoByName(suppLang);
                                            // Unknown culture names are logged at INFO level and
                                            // skipped, so their columns stay unfilled and the
                                            // other languages are still written.
                                            if (suppLangCCInfo == null)
                                            {
                                                FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ExtensionsTr.Translate($"CultureInfo '{suppLang}' doesn't exist", true), AlfaExtensions.CORE), aCntx.LogWriter, AlfaLogEntryType.INFO, null);
                                                continue;
                                            }

                                            string tVal = ai.GetValueByCulture(aCntx, rtDCTD.Property, suppLangCCInfo.LCID);
                                            int supportedColumnIndex = dsExcel.GetColIndex(DataCaptureTemplateDetails.GenerateSupportedLanguageColumnName(rtDCTD.Name, suppLang));
                                            dr.Values[supportedColumnIndex].Set(tVal);
                                        }
                                    }
                                    else
                                    {
                                        // Other scalar values are written as strings. For enum
                                        // properties with a prepared translation set, the stored
                                        // value is replaced by its translation, and the raw value
                                        // is kept when no translation is found.
                                        string cVal = ai.GetValue(alfaProp.Name)?.ToString();

                                        if (!string.IsNullOrWhiteSpace(alfaProp.EnumInfo) && enumDataSets.Any(p => p.Name.Equals(rtDCTD.Name)))
                                        {
                                            cVal = enumDataSets.FirstOrDefault(p => p.Name.Equals(rtDCTD.Name)).EnumDataSet.GetTranslatedValue(cVal) ?? cVal;
                                        }
                                        dr.Values[colIndex].Set(cVal);
                                    }
                                }
                                break;
                            case SupportedPropertyType.Date:
                            case SupportedPropertyType.DateTime:
                                AlfaProperty alfaCurrProp = alfaObjProps.FirstOrDefault(s => s.Name.Equals(rtDCTD.Property));
                                if (alfaCurrProp != null)
                                {
                                    // Date values are written as the raw stored object, not as a
                                    // string.
                                    dr.Values[colIndex].Set(ai.GetValue(alfaCurrProp.Name));
                                }
                                break;
                            case SupportedPropertyType.DateArray:
                            case SupportedPropertyType.DateTimeArray:
                            case SupportedPropertyType.IntegerArray:
                            case SupportedPropertyType.TimeArray:
                            case SupportedPropertyType.RealArray:
                            case SupportedPropertyType.StringArray:
                            case SupportedPropertyType.UrlArray:
                                // Array values depend on the template stereotype. For "Class",
                                // only the first value goes into the main row. For any other
                                // stereotype, each value gets a copy of the row so far.
                                AlfaStrArray arrayValues = aCntx.GetStrArrayValue(r, rtDCTD.Property);
                                if (!arrayValues.IsNullOrEmpty() && arrayValues.Count > 0)
                                {
                                    foreach (string v in arrayValues)
                                    {
                                        if (rtTemplate.Stereotype.Equals("Class"))
                                        {
                                            dr.Values[colIndex].Set(v);
                                            break;
                                        }
                                        else
                                        {
                                            AlfaDataSetRow tdr = dr.CreateCopy(true);
                                            tdr.Values[colIndex].Set(v);
                                            dsExcel.AddRow(tdr, false);
                                        }
                                    }

                                    // For "Reference", the main row is then given the temporary
                                    // reference and removed, so that only the per-value copies
                                    // remain. For example, three values leave three rows for the
                                    // instance.
                                    if (rtTemplate.Stereotype.Equals("Reference"))
                                    {
                                        dr.Reference = DCTConstants.tempRef;
                                        dsExcel.RemoveRow(DCTConstants.tempRef);
                                    }
                                }

                                break;
                            case SupportedPropertyType.Reference:
                                // A single reference shows the image of the first referenced
                                // object only.
                                AlfaRefArray refarray = aCntx.GetRefArrayValue(ai, rtDCTD.Property);
                                if (refarray != null && refarray.Count > 0)
                                {
                                    string objImage = string.Empty;
                                    objImage = aCntx.ModelSource.GetRefImage(refarray[0])?.Image;
                                    dr.Values[colIndex].Set(objImage);
                                }
                                break;
                            case SupportedPropertyType.ReferenceArray:
                                AlfaRefArray refs = aCntx.GetRefArrayValue(ai, rtDCTD.Property);

                                // Under the "Reference" stereotype, referenced objects of the
                                // class named in PropertyDetails are removed from the array before
                                // any filtering.
                                if (refs != null && rtTemplate.Stereotype.Equals("Reference"))
                                {
                                    AlfaClass referClass = aCntx.FindClassByName(rtDCTD.PropertyDetails);

                                    refs.RemoveIfClass(referClass.Id);
                                }

                                // With a reference class stereotype, the array is filtered first.
                                // If nothing is left, the row is marked "R" (unless it already has
                                // a category) and the detail is skipped. Otherwise "E" is set,
                                // which overwrites an "R" set by an earlier detail.
                                if (!rtDCTD.ReferenceClassStereotype.IsNullOrEmpty())
                                {
                                    FilterRefArrayDataByTypeInfo(aCntx, rtDCTD, ai.Reference, refs);
                                    if (refs == null || refs.Count == 0)
                                    {
                                        dr.Category = string.IsNullOrWhiteSpace(dr.Category) ? "R" : dr.Category;
                                        break;
                                    }
                                    else
                                    {
                                        dr.Category = "E";
                                    }
                                }

                                if (refs != null && refs.Count != 0)
                                {
                                    // Display text comes from column 1 of the image data set row
                                    // that matches each reference. References without a row or
                                    // with blank text are skipped.
                                    AlfaDataSet ads = GetReferenceArrayImagePropertyDataSet(aCntx, primaryLanguageInfo, rtDCTD);

                                    foreach (AlfaReference rrs in refs)
                                    {
                                        string val = ads.Rows.FindRowByReference(rrs)?.GetString(1);
                                        if (!string.IsNullOrWhiteSpace(val))
                                        {
                                            // As with value arrays, "Class" keeps only the first
                                            // non-blank text, while other stereotypes add one copy
                                            // per reference. "Reference" then removes the main row
                                            // through the temporary reference.
                                            if (rtTemplate.Stereotype.Equals("Class"))
                                            {
                                                dr.Values[colIndex].Set(val);
                                                break;
                                            }
                                            else
                                            {
                                                AlfaDataSetRow tdr = dr.CreateCopy(true);
                                                tdr.Values[colIndex].Set(val);
                                                dsExcel.AddRow(tdr, false);
                                            }
                                        }
                                    }

                                    if (rtTemplate.Stereotype.Equals("Reference"))
                                    {
                                        dr.Reference = DCTConstants.tempRef;
                                        dsExcel.RemoveRow(DCTConstants.tempRef);
                                    }
                                }
                                break;
                            case SupportedPropertyType.Role:
                                // The detail name is parsed back into the referenced class, the
                                // role type and the stereotype. These are the parts FillRollType
                                // encoded into the property key.
                                RoleInfo roleDetails = DataCaptureTemplateDetails.ParseRoleTypeFromName(rtDCTD.Name);
                                string roleValue = string.Empty;

                                // Only the first matching role is shown: person roles use the
                                // instance image and org unit roles use the model's reference
                                // image. Any other class, or no match, writes an empty string.
                                if (roleDetails.RefClass.Equals("Person"))
                                {
                                    AlfaRefArray roles = DBQuery.GetPersonRoleFromDataSet(dsPersonRole, r, roleDetails.RoleType, roleDetails.RefClassSterteotype);
                                    if (roles.Count > 0)
                                    {
                                        roleValue = aCntx.GetInstanceImage(roles[0]);
                                    }
                                }
                                else if (roleDetails.RefClass.Equals("OrgaUnit"))
                                {
                                    AlfaRefArray roles = DBQuery.GetOrgaRoleFromDataSet(dsOrgaRole, r, roleDetails.RoleType, roleDetails.RefClassSterteotype);
                                    if (roles.Count > 0)
                                    {
                                        roleValue = aCntx.ModelSource.GetRefImage(roles[0])?.Image;
                                    }
                                }
                                dr.Values[colIndex].Set(roleValue);
                                break;
                            case SupportedPropertyType.Indicator:
                                // All indicator values of the instance are written at once, each
                                // into the column named by its unique key. Values without such a
                                // column (index below zero) are skipped.
                                List<AlfaIndicator> indArray = DBQuery.GetIndicatorValues(aCntx, r);
                                foreach (AlfaIndicator indicator in indArray)
                                {
                                    int columnIndex = dsExcel.GetColIndex(indicator.GetUniqueKey());
                                    if (columnIndex >= 0)
                                    {
                                        dr.Values[columnIndex].Set(indicator?.SemanticValue);
                                    }
                                }

                                break;
                            case SupportedPropertyType.TimeStatus:
                                ObjectPhaseArray status = ObjectLifeCycleManager.GetObjectLifeCycle(aCntx, r);
                                if (status.Count != 0)
                                {
                                    // "LifeCycle_EndDate" takes the end of the last phase. Any
                                    // other detail takes the start of the phase named by its
                                    // Property, or null when that phase is missing.
                                    if (rtDCTD.Name.Equals("LifeCycle_EndDate"))
                                    {
                                        dr.Values[colIndex].Set(status[status.Count - 1].End);
                                    }
                                    else
                                    {
                                        ObjectPhase statu = status.Find(rtDCTD.Property);
                                        dr.Values[colIndex].Set(statu?.Start);
                                    }
                                }
                                break;
                        }
                    }

                    //genericattribute
                    foreach (RuntimeDataCaptureTemplateDetails rtDCTD in genericAttProps)
                    {
                        int colIndex = dsExcel.GetColIndex(rtDCTD.Name);
                        if (rtDCTD.PropertyGroup == PropertyGroup.GenericAttribute)
                        {
                            // When no attribute matches, FirstOrDefault returns a default pair
                            // whose Value is null, so the cell is left unset.
                            GenericAttribute ga = genericAttributes.Where(k => k.Key.Equals(rtDCTD.Name)).FirstOrDefault().Value;
                            if (ga != null)
                            {
                                dr.Values[colIndex].Set(ga.Value);
                            }
                        }
                    }

                    // reference array with filter returns zero values. In that case no row is added to the dataset. Hence removing the temp. reference
                    if (!string.IsNullOrWhiteSpace(dr.Category) && dr.Category.Equals("R"))
                    {
                        dr.Reference = DCTConstants.tempRef;
                        dsExcel.RemoveRow(DCTConstants.tempRef);
                    }
                }
                // The finally block still runs on this return, so the culture is always restored.
                return;
            }
            finally
            {
                DCTUtility.ChangeCulture(aCntx, cultureName);
            }
        }
    }
}
