/*
 * Imports spreadsheet rows, already split into rows to create, update or delete, into the model
 * reachable through a data capture template context. Each entry point walks its rows and skips any
 * whose IsValid cell is false. It maps each template column to a property by its
 * SupportedPropertyType, and on failure writes false to IsValid and a message to ErrorMsg on that
 * row, so later passes and the returned sheet both see the outcome. New and changed instances live
 * in the context's in-memory transaction, and rows that cannot be saved have their instance
 * deleted from it. The create, update and delete paths append a DCTStatusDetails record naming the
 * operation and the references touched; InserObjects must run before AddHocCreation, which reads
 * the instances InserObjects leaves in each row's Tag.
 */
using Briritor.Extensions.Core.DCT;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataQualityRules;
using PrideRen;
using FlexCel.Core;
using ITPlan;
using ITPlanSolution;
using Microsoft.ML.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// Holds only static methods and no fields, so nothing is shared between calls; every method
    /// resolves column indexes, cultures and managers again from the context and the ExcelInfo it
    /// is given.
    /// </summary>
    public class ImportManager
    {
        /// <summary>
        /// Creates one instance of the template's class per valid row and fills it from the row's
        /// cells. Setup runs once: cultures, level-ID checking, stereotype mode, generic attribute
        /// definitions and translated enum datasets. The per-row loop then creates the instance,
        /// maps the ordinary columns, then the generic-attribute columns, and finally keeps or
        /// deletes the instance. Ad hoc reference columns are left to AddHocCreation, which runs
        /// after the loop. Unique-key checks that ask for a retry are made again once that pass is
        /// done.
        /// </summary>
        public static void InserObjects(DCTCntx dctCntx, ExcelInfo excelInfo, AlfaDataSetRowArray lsRowsToCreate)
        {
            IAlfaContext aCntx = dctCntx.Cntx;
            // Collects the references of rows that end valid; it is added to
            // excelInfo.StatusDetails before AddHocCreation runs, so that pass can find it as the
            // last "Create" record and remove references of instances it deletes.
            var statusDetails = new DCTStatusDetails();
            statusDetails.Operation = "Create";
            AlfaDataSet dsCurrentUserDependantValue = null;

            // Indexes of the bookkeeping columns in the export dataset; every failure path below
            // writes false into IsValid and a message into ErrorMsg through these two indexes.
            int isValidIndex = excelInfo.dsExport.GetColIndex("IsValid");
            int isErrorMsgIndex = excelInfo.dsExport.GetColIndex("ErrorMsg");

            RuntimeDataCaptureTemplate rtDCT = dctCntx.rtDCT;
            // pCultureInfo is the culture of the template's chosen primary language;
            // isPrimaryCultureInstalled is true when its LCID equals the model's primary language.
            // In that case string cells become the datum directly; otherwise translatable strings
            // are stored as translations keyed by LCID and the datum comes from a separate
            // primary-language column.
            var pCultureInfo = Utility.GetPrimaryLanguageCulture(aCntx, rtDCT.PrimaryLanguage);
            var primaryLang = AlfaUtils.GetPrimaryLanguage(aCntx.ModelSource);
            var isPrimaryCultureInstalled = pCultureInfo.LCID == primaryLang.LCID;

            var evalSrv = new EvaluationManager(aCntx);
            var authMgr = new AuthorizationManager(aCntx);
            var timeStatusManager = ObjectLifeCycleManager.GetClassLifeCycle(aCntx, rtDCT.Class);

            List<DCTIndicatorType> indicatorTypes = dctCntx.IndicatorTypes;
            List<AlfaProperty> alfaProperties = dctCntx.oPropArray;
            AlfaDataSet imagePropertyDS = new AlfaDataSet();
            // levelIdColTemp is used twice: here to decide whether level IDs can be validated, and
            // after each save to recompute the numeric level ID when the template has a LevelID
            // column.
            bool validateLevelID = rtDCT.ValidateLevelID;
            var levelIdColTemp = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(s => s.Name.Equals("LevelID"));
            // Level-ID validation stays on only if the template has both LevelID and BelongsTo
            // columns and the BelongsTo image dataset has rows; otherwise it is switched off for
            // the whole import rather than failing every row.
            if (validateLevelID)
            {
                //Valiadate the reference object
                var belongsToCol = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(s => s.Name.Equals("BelongsTo"));
                if (levelIdColTemp == null || belongsToCol == null)
                {
                    validateLevelID = false;
                }
                else
                {
                    imagePropertyDS = Utility.GetReferenceImagePropertyDataSet(dctCntx.Cntx, pCultureInfo, belongsToCol);
                    if (imagePropertyDS == null || imagePropertyDS.Count == 0)
                    {
                        validateLevelID = false;
                    }
                }
            }

            // For the InformationFlow class the from/to column indexes are found once here, so
            // reference columns can update the flow's owner ends row by row; for other classes
            // both stay -1 and are never read.
            var isClassInformationFlow = dctCntx.rtDCT.Class.Equals("InformationFlow");
            var informationFlowFromIndex = -1;
            var informationFlowToIndex = -1;

            if (isClassInformationFlow)
            {
                informationFlowFromIndex = DCTUtility.GetInformationFlowFromIndex(dctCntx.rtDCT, excelInfo.dsExport);
                informationFlowToIndex = DCTUtility.GetInformationFlowToIndex(dctCntx.rtDCT, excelInfo.dsExport);
            }

            // Role types are loaded only when some template column is a Role; the Role case looks
            // a role type up by name in this dataset.
            if (dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.Any(p => p.PropertyType == SupportedPropertyType.Role))
            {
                dsCurrentUserDependantValue = DBQuery.GetAllRoleType(aCntx);
            }
            // Caches, per column name, the image-property dataset fetched for an ad hoc role
            // column, so the lookup query runs once per column instead of once per row.
            Dictionary<string, ImagePropertyInfo> allImagePropertyForRefDtaset = new Dictionary<string, ImagePropertyInfo>();
            // Instances whose first unique-key check answered TryAgain; they are checked again,
            // with the retry flag off, after AddHocCreation.
            List<AlfaInstance> delayCheckInst = new List<AlfaInstance>();

            // Three stereotype modes follow. A stereotype fixed by the template is used for every
            // instance (isDynamicStereotype true, canUpdateStereotype false). With none fixed and
            // a Stereotype column in the sheet, each row's cell supplies it (both true). Otherwise
            // instances are created by class name alone.
            String classStereotype = rtDCT.ClassStereotype;
            bool isDynamicStereotype = false;
            bool canUpdateStereotype = false;
            int classStereotypeColIndex = -1;
            // Example: ClassStereotype empty and the Stereotype caption found at column 5 give
            // classStereotypeColIndex 5 and a per-row stereotype; a caption missing from the sheet
            // leaves the index at -1 and both flags false.
            if (String.IsNullOrWhiteSpace(classStereotype))
            {
                var stereotypeColdef = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(p => p.Name.Equals("Stereotype"));
                if (stereotypeColdef != null)
                {
                    classStereotypeColIndex = excelInfo.dsExport.GetColIndex(stereotypeColdef.Caption);
                    if (classStereotypeColIndex > -1)
                    {
                        isDynamicStereotype = true;
                        canUpdateStereotype = true;
                    }
                }
            }
            else
            {
                isDynamicStereotype = true;
            }

            // Both stay null unless generic attributes are captured; gaRtdcts is then left empty
            // in the row loop, so neither is read.
            GenericAttributeManager gaManager = null;
            GenericAttributeDictionary allGAsForClassStereotype = null;
            var classCons = aCntx.FindClassByName(rtDCT.Class);
            // Generic attribute definitions come from the class configuration keyed by the class
            // name, or by "Class:Stereotype" when the template fixes a stereotype;
            // allGAsForClassStereotype maps attribute names to these definitions.
            if (rtDCT.CaptureGenericAttribute)
            {
                // Captrue GA
                var classConfigRefStr = rtDCT.Class;
                if (!String.IsNullOrWhiteSpace(rtDCT.ClassStereotype))
                {
                    classConfigRefStr += ":" + rtDCT.ClassStereotype;
                }
                gaManager = new GenericAttributeManager(aCntx);
                var ccofigMgr = new ClassConfigurationManager(aCntx);
                var classConfigRef = ccofigMgr.GetConfigurationObject(classConfigRefStr);
                allGAsForClassStereotype = gaManager.GetAttributes(classConfigRef);
            }

            // For every column whose property has an enum flagged ExtractForTranslation, builds a
            // translated enum dataset in the primary culture. The String and Integer cases use it
            // to turn the translated text a user typed back into the enum's native value.
            List<EnumProperty> enumProps = new List<EnumProperty>();
            foreach (RuntimeDataCaptureTemplateDetails rtDCTD in rtDCT.RuntimeDataCaptureTemplateDetails)
            {
                AlfaProperty alfaProp = alfaProperties.FirstOrDefault(s => s.Name.Equals(rtDCTD.Property));
                if (alfaProp != null && !string.IsNullOrWhiteSpace(alfaProp.EnumInfo))
                {
                    var enm = aCntx.ModelSource.EnumManager.FindEnum(alfaProp.EnumInfo);
                    if (enm != null && enm.ExtractForTranslation)
                    {
                        var enmDs = aCntx.CreateTranslatedEnumDataSet(alfaProp.EnumInfo, pCultureInfo.LCID, true, false);
                        var enumProp = new EnumProperty();
                        enumProp.Name = rtDCTD.Name;
                        enumProp.EnumDataSet = enmDs;
                        enumProps.Add(enumProp);
                    }
                }
            }

            // Every row is processed inside its own try, so a failure deletes only that row's
            // instance and the import continues with the next row.
            foreach (AlfaDataSetRow row in lsRowsToCreate)
            {
                AlfaInstance ai = null;
                // ai is declared outside the try so the catch can delete whatever instance was
                // created before the failure.
                try
                {
                    // canSave decides at the end of the row whether the instance is kept; hasError
                    // ends the column loop at the first failing column and stops IsValid from
                    // being set back to true.
                    var canSave = true;
                    var hasError = false;
                    // Rows already marked invalid by earlier validation are skipped before
                    // anything is created.
                    if (!row.GetBool(isValidIndex))
                    {
                        continue;
                    }

                    // A row failing the level-ID check is marked invalid with InvalidLevelId
                    // before any instance exists, so there is nothing to delete for it.
                    if (validateLevelID)
                    {
                        //Validate whether correctly indented
                        if (!DataValidation.ValidateLevelId(dctCntx, excelInfo.dsExport, imagePropertyDS, row, pCultureInfo))
                        {
                            row.Values[isValidIndex].Set(false);
                            row.Values[isErrorMsgIndex].Set(ExtensionsTr.Tr(DCTErrorMsg.InvalidLevelId, dctCntx.pCultureInfo.LCID));
                            continue;
                        }
                    }

                    // Chooses the creation call by stereotype mode; in the per-row mode the shared
                    // classStereotype variable is overwritten with each row's Stereotype cell
                    // before the instance is created.
                    if (isDynamicStereotype && !canUpdateStereotype)
                    {
                        ai = dctCntx.Cntx.ModelSource.CreateInstance(classCons, classStereotype);
                    }
                    else if (isDynamicStereotype & canUpdateStereotype)
                    {
                        classStereotype = row.GetString(classStereotypeColIndex, true);
                        ai = dctCntx.Cntx.ModelSource.CreateInstance(classCons, classStereotype);
                    }
                    else
                    {
                        ai = aCntx.CreateInstance(rtDCT.Class);
                    }
                    // The new instance is kept in row.Tag; AddHocCreation reads it back from
                    // there, and rows whose Tag holds no instance are ignored by that pass.
                    row.Tag = ai;

                    // A template-fixed stereotype is also written explicitly to the instance's
                    // Stereotype property.
                    if (!String.IsNullOrWhiteSpace(rtDCT.ClassStereotype))
                    {
                        ai.PutValue("Stereotype", rtDCT.ClassStereotype);
                    }

                    // When the template lists supported languages, extra per-language columns are
                    // read for translatable strings.
                    var hasSupportedLanguages = dctCntx.rtDCT.SuportedLanguages.Count() > 0;

                    // Ordinary columns and generic-attribute columns are handled separately;
                    // generic-attribute columns are processed after the main switch and only when
                    // the template captures them.
                    var rtdcts = rtDCT.RuntimeDataCaptureTemplateDetails.Where(p => !PropertyGroup.GenericAttribute.Equals(p.PropertyGroup)).ToList<RuntimeDataCaptureTemplateDetails>();
                    List<RuntimeDataCaptureTemplateDetails> gaRtdcts = new List<RuntimeDataCaptureTemplateDetails>();
                    if (rtDCT.CaptureGenericAttribute)
                    {
                        gaRtdcts = rtDCT.RuntimeDataCaptureTemplateDetails.Where(p => PropertyGroup.GenericAttribute.Equals(p.PropertyGroup)).ToList<RuntimeDataCaptureTemplateDetails>();
                    }

                    foreach (RuntimeDataCaptureTemplateDetails rtDCTD in rtdcts)
                    {

                        AlfaProperty alfaProp = alfaProperties.FirstOrDefault(s => s.Name.Equals(rtDCTD.Property));

                        // Columns are matched by caption in the export dataset; a template column
                        // missing from the sheet is skipped and its property keeps its default.
                        int colIndex = excelInfo.dsExport.GetColIndex(rtDCTD.Caption);
                        if (colIndex < 0)
                        {
                            //column doesnot exist continue
                            continue;
                        }

                        switch (rtDCTD.PropertyType)
                        {
                            // String/Text builds an AlfaStrValue: Datum holds the main text and
                            // TranslatedDatum, when set, holds texts keyed by LCID for properties
                            // that support data translation.
                            case SupportedPropertyType.String:
                            case SupportedPropertyType.Text:
                                AlfaStrValue strVal = new AlfaStrValue();
                                AlfaTrValueArray strValTrValArray = new AlfaTrValueArray();
                                bool supportDataTranslation = DCTExtension.IsSupportDataTranslation(alfaProp, classCons);
                                string validDatum = string.Empty;
                                // Direct path: when the chosen culture is the model's primary one,
                                // or the property is not translatable, the cell text is the datum.
                                // For a translated enum column the text is mapped back to the
                                // native enum value, and kept as typed when GetNativeValue returns
                                // null.
                                if (isPrimaryCultureInstalled || !(supportDataTranslation))
                                {
                                    validDatum = row.GetString(colIndex, true);
                                    strVal.Datum = validDatum;
                                    //Check whether this is an enum property
                                    if (!string.IsNullOrWhiteSpace(alfaProp.EnumInfo) && enumProps.Any(p => p.Name.Equals(rtDCTD.Name)))
                                    {
                                        var enm = dctCntx.Cntx.ModelSource.EnumManager.FindEnum(alfaProp.EnumInfo);
                                        if (enm != null && enm.ExtractForTranslation)
                                        {
                                            var enumDataSet = enumProps.FirstOrDefault(p => p.Name.Equals(rtDCTD.Name)).EnumDataSet;
                                            strVal.Datum = enumDataSet.GetNativeValue(validDatum) ?? validDatum;
                                        }
                                    }
                                }
                                else
                                {
                                    // Translation path: the main cell is stored as the translation
                                    // for the chosen culture, and the datum must come from the
                                    // column generated for the model's primary language.
                                    string enumColValue = row.GetString(colIndex, true);
                                    strValTrValArray.Add(enumColValue, pCultureInfo.LCID);
                                    // The primary-language column exists only if that language is
                                    // among the supported ones; if it is not, a mandatory column
                                    // fails the row with NoPrimaryLangData, while an optional one
                                    // continues with an empty datum.
                                    if (hasSupportedLanguages && dctCntx.rtDCT.SuportedLanguages.Contains(primaryLang.Name))
                                    {
                                        string colHeader = DataCaptureTemplateDetails.GenerateSupportedLanguageColumnCaption(rtDCTD.Caption, primaryLang.Name);
                                        int lenColIndex = excelInfo.dsExport.GetColIndex(colHeader);
                                        if (lenColIndex >= 0)
                                        {
                                            validDatum = row.GetString(lenColIndex, true);
                                            strVal.Datum = validDatum;
                                        }

                                    }
                                    else if (rtDCTD.Mandatory)
                                    {
                                        //Mandatory column value not specified. so retuning.
                                        hasError = true;
                                        // Marks the row invalid; the break leaves the switch and
                                        // the hasError check after it ends the column loop.
                                        canSave = false;
                                        row.Values[isValidIndex].Set(false);
                                        row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.NoPrimaryLangData, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                        // Leaves the switch without putting the value, so the
                                        // half-built string value is never written.
                                        break;
                                    }
                                    validDatum = row.GetString(colIndex, true);
                                    strValTrValArray.Add(validDatum, pCultureInfo.LCID);
                                }
                                // For translatable properties each supported language that has its
                                // own column and a resolvable culture adds one translation; with
                                // two such languages present, two entries keyed by their LCIDs are
                                // added.
                                if (hasSupportedLanguages && supportDataTranslation)
                                {
                                    foreach (string lang in dctCntx.rtDCT.SuportedLanguages)
                                    {
                                        string colHeader = DataCaptureTemplateDetails.GenerateSupportedLanguageColumnCaption(rtDCTD.Caption, lang);
                                        int lenColIndex = excelInfo.dsExport.GetColIndex(colHeader);
                                        if (lenColIndex >= 0)
                                        {
                                            CultureInfo culture = Utility.GetCultureInfoByName(lang);
                                            if (culture != null)
                                            {
                                                string validDatum1 = row.GetString(lenColIndex, true);
                                                strValTrValArray.Add(validDatum1, culture.LCID);
                                            }
                                        }
                                    }
                                }
                                // TranslatedDatum is set only when at least one translation was
                                // gathered, so non-translatable values carry only Datum.
                                if (strValTrValArray.Count > 0)
                                {
                                    strVal.TranslatedDatum = strValTrValArray;
                                }
                                ai.PutValue(rtDCTD.Name, strVal);
                                break;
                            // Empty cells leave the property unset. Other text goes through
                            // bool.Parse, which accepts only "true" or "false" in any letter case;
                            // anything else throws and the row's catch deletes the instance.
                            case SupportedPropertyType.Boolean:
                                var boolValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(boolValString))
                                {
                                    var boolVal = bool.Parse(boolValString);
                                    ai.PutValue(rtDCTD.Name, boolVal);
                                }
                                break;
                            // Date and DateTime share one parse chain: the primary culture first,
                            // then a DateTime found in the cell info's Tag, and last the current
                            // thread culture. If all three fail, DateTime.TryParse leaves
                            // DateTime.MinValue, and that value is still written.
                            case SupportedPropertyType.Date:
                            case SupportedPropertyType.DateTime:
                                var dtValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(dtValString))
                                {
                                    DateTime dtVal;
                                    bool success = DateTime.TryParse(dtValString, pCultureInfo, DateTimeStyles.None, out dtVal);
                                    if (!success)
                                    {
                                        // The cell info's Tag is used only when it actually holds
                                        // a DateTime; any other Tag is ignored.
                                        AlfaDataSetCellInfo cellInfo = row.GetCellInfo(colIndex);
                                        if (cellInfo != null && cellInfo.Tag is DateTime)
                                        {
                                            success = true;
                                            dtVal = (DateTime)cellInfo.Tag;
                                        }
                                    }
                                    // Second-chance parse in the current thread culture; its
                                    // result is not checked, so a failure writes
                                    // DateTime.MinValue.
                                    if (!success)
                                    {
                                        DateTime.TryParse(dtValString, out dtVal); //if fail then paas the default date
                                    }
                                    ai.PutValue(rtDCTD.Name, dtVal);
                                }
                                break;
                            // Url and Email cells are stored exactly as read, empty text included;
                            // no format check is made here.
                            case SupportedPropertyType.Url:
                                var linkVal = row.GetString(colIndex, true);
                                ai.PutValue(rtDCTD.Name, linkVal);
                                break;
                            case SupportedPropertyType.Email:
                                var emailVal = row.GetString(colIndex, true);
                                ai.PutValue(rtDCTD.Name, emailVal);
                                break;
                            // For a translated enum column the text is mapped to its native value
                            // by GetEnumValue and stored as a string; otherwise non-empty text
                            // goes through int.Parse, which throws on text such as "3.5" and fails
                            // the row through the catch.
                            case SupportedPropertyType.Integer:
                                //if enumInfo has value then convert the value to native value

                                if (!string.IsNullOrWhiteSpace(alfaProp.EnumInfo) && enumProps.Any(p => p.Name.Equals(rtDCTD.Name)))
                                {
                                    var intValString = row.GetString(colIndex, true);
                                    intValString = ImportManager.GetEnumValue(dctCntx.Cntx.ModelSource.EnumManager.FindEnum(alfaProp.EnumInfo), enumProps, rtDCTD.Name, intValString);
                                    ai.PutValue(rtDCTD.Name, intValString);
                                }
                                else
                                {
                                    var intValString = row.GetString(colIndex, true);
                                    if (!String.IsNullOrWhiteSpace(intValString))
                                    {
                                        int intVal = int.Parse(intValString);
                                        ai.PutValue(rtDCTD.Name, intVal);
                                    }
                                }
                                break;
                            // double.Parse uses the current thread culture, not pCultureInfo, so
                            // the expected decimal separator follows the server's culture;
                            // unreadable text throws and fails the row.
                            case SupportedPropertyType.Real:
                                var realValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(realValString))
                                {
                                    var realVal = double.Parse(realValString);
                                    ai.PutValue(rtDCTD.Name, realVal);
                                }
                                break;
                            // Time uses the same culture-then-current-culture parse as Date, but
                            // without the cell Tag fallback.
                            case SupportedPropertyType.Time:
                                var timeValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(timeValString))
                                {
                                    DateTime dtVal;
                                    bool success = DateTime.TryParse(timeValString, pCultureInfo, DateTimeStyles.None, out dtVal);
                                    if (!success)
                                    {
                                        DateTime.TryParse(timeValString, out dtVal); //if fail then paas the default date
                                    }
                                    ai.PutValue(rtDCTD.Name, dtVal);
                                }
                                break;
                            // StringArray and UrlArray build the array from the whole cell text
                            // through the AlfaStrArray constructor and replace the property value.
                            case SupportedPropertyType.StringArray:
                                AlfaStrArray alfaStrArr = new AlfaStrArray(row.GetString(colIndex, true));
                                ai.PutValue(rtDCTD.Name, alfaStrArr);
                                break;
                            // The scalar array types read one value per cell and store a
                            // one-element array, replacing any earlier elements; an empty cell
                            // leaves the property unset.
                            case SupportedPropertyType.TimeArray:
                                var timeArrValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(timeArrValString))
                                {
                                    DateTime dtVal;
                                    bool success = DateTime.TryParse(timeArrValString, pCultureInfo, DateTimeStyles.None, out dtVal);
                                    if (!success)
                                    {
                                        DateTime.TryParse(timeArrValString, out dtVal); //if fail then paas the default date
                                    }
                                    // A fresh array is built per row, so the stored array holds
                                    // exactly the one parsed value.
                                    AlfaDTArray dtArr = new AlfaDTArray();
                                    dtArr.Add(dtVal);
                                    ai.PutValue(rtDCTD.Name, dtArr);
                                }
                                break;
                            case SupportedPropertyType.UrlArray:
                                AlfaStrArray alfaLinksArr = new AlfaStrArray(row.GetString(colIndex, true));
                                ai.PutValue(rtDCTD.Name, alfaLinksArr);
                                break;
                            case SupportedPropertyType.IntegerArray:
                                var intArrValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(intArrValString))
                                {
                                    int intArrVal = int.Parse(intArrValString);
                                    AlfaIntArray arr = new AlfaIntArray();
                                    arr.Add(intArrVal);
                                    ai.PutValue(rtDCTD.Name, arr);
                                }
                                break;
                            case SupportedPropertyType.DateArray:
                                var dtArrValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(dtArrValString))
                                {
                                    DateTime dtVal;
                                    bool success = DateTime.TryParse(dtArrValString, pCultureInfo, DateTimeStyles.None, out dtVal);
                                    if (!success)
                                    {
                                        DateTime.TryParse(dtArrValString, out dtVal); //if fail then paas the default date
                                    }
                                    AlfaDTArray dtArr = new AlfaDTArray();
                                    dtArr.Add(dtVal);
                                    ai.PutValue(rtDCTD.Name, dtArr);
                                }
                                break;
                            case SupportedPropertyType.DateTimeArray:
                                var dtTimeValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(dtTimeValString))
                                {
                                    DateTime dtVal;
                                    bool success = DateTime.TryParse(dtTimeValString, pCultureInfo, DateTimeStyles.None, out dtVal);
                                    if (!success)
                                    {
                                        DateTime.TryParse(dtTimeValString, out dtVal); //if fail then paas the default date
                                    }
                                    AlfaDTArray dtArr = new AlfaDTArray();
                                    dtArr.Add(dtVal);
                                    ai.PutValue(rtDCTD.Name, dtArr);
                                }
                                break;
                            case SupportedPropertyType.RealArray:
                                var realArrValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(realArrValString))
                                {
                                    var realArrVal = double.Parse(realArrValString);
                                    AlfaRealArray arr = new AlfaRealArray();
                                    arr.Add(realArrVal);
                                    ai.PutValue(rtDCTD.Name, arr);
                                }
                                break;
                            // Reference columns without ad hoc creation are resolved here; ad hoc
                            // ones only keep an empty reference in this pass and are filled by
                            // AddHocCreation.
                            case SupportedPropertyType.Reference:
                                AlfaReference refVal = AlfaReference.Empty;
                                if (!rtDCTD.AllowAdhocCreation)
                                {
                                    AlfaDataSet imageValDataset = null;
                                    // The lookup sheet is the ExcelInfo sheet whose name equals
                                    // the column's RefStr; the first match wins.
                                    foreach (AlfaDataSet alds in excelInfo.ExcelSheets)
                                    {
                                        if (alds.Name.Equals(rtDCTD.RefStr))
                                        {
                                            imageValDataset = alds;
                                            break;
                                        }
                                    }
                                    if ((imageValDataset) != null)
                                    {
                                        // An empty cell hits continue, which moves to the next
                                        // column of the foreach and skips the back-reference step
                                        // as well.
                                        var imagePropVal = row.GetString(colIndex, true);
                                        if (string.IsNullOrWhiteSpace(imagePropVal))
                                        {
                                            continue;
                                        }
                                        // The cell holds display text; the matching row of the
                                        // lookup sheet is found through its ImageProperty column
                                        // and its column 0 holds the reference text.
                                        AlfaDataSetRow imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", imagePropVal);
                                        if (imagePropValRow == null)
                                        {
                                            hasError = true;
                                            canSave = false;
                                            row.Values[isValidIndex].Set(false);
                                            row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                            break;
                                        }
                                        // The reference is still put when IsReferenceExist fails,
                                        // but canSave is then false, so the instance is deleted at
                                        // the end of the row.
                                        refVal = new AlfaReference(imagePropValRow.GetString(0, true));
                                        // IsReferenceExist has already written the error into the
                                        // row on failure, so only the flags are set here.
                                        if (!IsReferenceExist(aCntx, refVal, row, isValidIndex, isErrorMsgIndex, dctCntx.pCultureInfo.LCID, rtDCTD.Caption))
                                        {
                                            hasError = true;
                                            canSave = false;
                                        }
                                        ai.PutValue(rtDCTD.Property, refVal);
                                    }

                                    // Runs even when no lookup sheet was found, then with an empty
                                    // reference. A false result marks the row invalid with
                                    // InvalidRefValue; a true one also updates the from/to owner
                                    // of an InformationFlow.
                                    if (!DCTUtility.InsertBackReference(aCntx, alfaProp, refVal, ai.Reference))
                                    {
                                        hasError = true;
                                        row.Values[isValidIndex].Set(false);
                                        canSave = false;
                                        row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                    }
                                    else
                                    {
                                        // Only InformationFlow instances carry from/to owners; the
                                        // indexes computed during setup say which sheet columns
                                        // hold them.
                                        if (isClassInformationFlow)
                                        {
                                            DCTUtility.UpdateInformationFlowToFromOwner(row, alfaProp, informationFlowFromIndex, informationFlowToIndex, ai, refVal);
                                        }
                                    }
                                }
                                break;
                            // ReferenceArray follows the same lookup as Reference but adds one
                            // relation instead of setting a value, so one row contributes one
                            // element.
                            case SupportedPropertyType.ReferenceArray:
                                AlfaReference refArrVal = AlfaReference.Empty;
                                if (!rtDCTD.AllowAdhocCreation)
                                {
                                    //Because there is relationship to accept more than one relationship value , this won't be much useful.
                                    AlfaDataSet imageValDataset = null;
                                    foreach (AlfaDataSet alds in excelInfo.ExcelSheets)
                                    {
                                        if (alds.Name.Equals(rtDCTD.RefStr))
                                        {
                                            imageValDataset = alds;
                                            break;
                                        }
                                    }
                                    if ((imageValDataset) != null)
                                    {
                                        var imagePropVal = row.GetString(colIndex, true);
                                        if (string.IsNullOrWhiteSpace(imagePropVal))
                                        {
                                            continue;
                                        }

                                        AlfaDataSetRow imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", imagePropVal);
                                        if (imagePropValRow == null)
                                        {
                                            hasError = true;
                                            canSave = false;
                                            row.Values[isValidIndex].Set(false);
                                            row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                            break;
                                        }
                                        refArrVal = new AlfaReference(imagePropValRow.GetString(0, true));
                                        if (!IsReferenceExist(aCntx, refArrVal, row, isValidIndex, isErrorMsgIndex, dctCntx.pCultureInfo.LCID, rtDCTD.Caption))
                                        {
                                            hasError = true;
                                            canSave = false;
                                        }
                                        // Adds the relation on the new instance; IsReferenceExist
                                        // failing above still leads to the instance being deleted
                                        // through canSave.
                                        aCntx.ModelSource.AddRelation(ai.Reference, rtDCTD.Property, refArrVal);
                                    }

                                    if (!DCTUtility.InsertBackReference(aCntx, alfaProp, refArrVal, ai.Reference))
                                    {
                                        hasError = true;
                                        row.Values[isValidIndex].Set(false);
                                        canSave = false;
                                        row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                    }
                                }
                                break;
                            // The column name encodes the role type and referenced class,
                            // recovered by ParseRoleTypeFromName. Roles need no back reference
                            // because CreateRole links both sides.
                            case SupportedPropertyType.Role:
                                RoleInfo roleInfo = DataCaptureTemplateDetails.ParseRoleTypeFromName(rtDCTD.Name);
                                // no need for backreferece as it is self handled.
                                AlfaReference refRoleVal = AlfaReference.Empty;
                                AlfaReference roleTypeRef = AlfaReference.Empty;
                                // Ad hoc role columns resolve the cell against a cached dataset
                                // from GetRoleImagePropertyDataSet; other role columns use the
                                // sheet named by RefStr.
                                if (rtDCTD.AllowAdhocCreation)
                                {
                                    var roleVal = row.GetString(colIndex, true);
                                    if (!string.IsNullOrWhiteSpace(roleVal))
                                    {
                                        //Adhoc creatiuon allowed so no need to fetch the rows form the dataset
                                        AlfaDataSet imageValDataset = null;
                                        // The dataset is fetched once per column name and reused
                                        // by later rows through allImagePropertyForRefDtaset.
                                        if (allImagePropertyForRefDtaset.ContainsKey(rtDCTD.Name))
                                        {
                                            imageValDataset = allImagePropertyForRefDtaset[rtDCTD.Name].ds;
                                        }
                                        else
                                        {
                                            imageValDataset = Utility.GetRoleImagePropertyDataSet(aCntx, pCultureInfo, rtDCTD);
                                            var roleProperty = new ImagePropertyInfo();
                                            roleProperty.PopertyName = rtDCTD.Name;
                                            roleProperty.ds = imageValDataset;
                                            allImagePropertyForRefDtaset.Add(rtDCTD.Name, roleProperty);
                                        }

                                        // A null or empty role dataset means the cell is ignored
                                        // without an error and no role is created.
                                        if ((imageValDataset != null && imageValDataset.Count > 0))
                                        {
                                            AlfaDataSetRow imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", roleVal);
                                            if (imagePropValRow == null)
                                            {
                                                hasError = true;
                                                canSave = false;
                                                row.Values[isValidIndex].Set(false);
                                                row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                            }
                                            else
                                            {
                                                refRoleVal = new AlfaReference(imagePropValRow.GetString(0, true));
                                                // The role type reference is found by name in the
                                                // dataset loaded during setup; when no row matches,
                                                // the ?. operator yields null and CreateRole
                                                // receives null.
                                                roleTypeRef = dsCurrentUserDependantValue.FindRowByValue("Name", roleInfo.RoleType)?.Reference;
                                                authMgr.CreateRole(ai.Reference, refRoleVal, roleTypeRef);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //Create and set roles

                                    AlfaDataSet imageValDataset = null;
                                    // Non-ad hoc role values must appear in the lookup sheet named
                                    // by RefStr; without such a sheet the cell is ignored.
                                    foreach (AlfaDataSet alds in excelInfo.ExcelSheets)
                                    {
                                        if (alds.Name.Equals(rtDCTD.RefStr))
                                        {
                                            imageValDataset = alds;
                                            break;
                                        }
                                    }
                                    if ((imageValDataset != null))
                                    {
                                        var roleVal = row.GetString(colIndex, true);
                                        if (!string.IsNullOrWhiteSpace(roleVal))
                                        {
                                            AlfaDataSetRow imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", roleVal);
                                            if (imagePropValRow == null)
                                            {
                                                hasError = true;
                                                canSave = false;
                                                row.Values[isValidIndex].Set(false);
                                                row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                            }
                                            else
                                            {
                                                refRoleVal = new AlfaReference(imagePropValRow.GetString(0, true));

                                                roleTypeRef = dsCurrentUserDependantValue.FindRowByValue("Name", roleInfo.RoleType)?.Reference;
                                                authMgr.CreateRole(ai.Reference, refRoleVal, roleTypeRef);
                                            }
                                        }
                                    }
                                }

                                break;
                            // Indicator columns create a new Indicator instance linked to the
                            // object; an empty cell creates nothing.
                            case SupportedPropertyType.Indicator:
                                var indiVal = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(indiVal))
                                {
                                    // The column name equals the unique key of one of the
                                    // context's indicator types, as built by
                                    // DCTExtension.GetUniqueKey.
                                    var dctIndType = indicatorTypes.FirstOrDefault(s => DCTExtension.GetUniqueKey(s).Equals(rtDCTD.Name));

                                    // The cell holds a semantic value such as a level name; the
                                    // indicator type of the evaluation type converts it to a
                                    // number, and both forms are stored.
                                    double val = evalSrv.GetEvaluationType(dctIndType.EvaluationType).IndicatorTypes.Find(dctIndType.Reference).GetNumericValue(indiVal);

                                    // The Indicator is a separate instance; it is created after
                                    // the object so it can point to it through Object.
                                    var indicator = aCntx.CreateInstance("Indicator");
                                    indicator.PutValue("Name", dctIndType.Name);
                                    indicator.PutValue("EvaluationType", dctIndType.EvaluationType);
                                    indicator.PutValue("Object", ai.Reference);
                                    indicator.PutValue("Value", val);
                                    indicator.PutValue("SemanticValue", indiVal);
                                    indicator.PutValue("IndicatorType", dctIndType.Reference);
                                }
                                break;
                        }
                        // The first failing column ends the column loop; the generic-attribute
                        // loop below still runs for the row.
                        if (hasError)
                        {
                            break;
                        }
                    }
                    // Only attributes known in allGAsForClassStereotype are written, each as a
                    // GenericAttribute instance owned by the new object; a non-empty cell must
                    // convert to the attribute's type, while an empty cell takes the definition's
                    // Value.
                    foreach (RuntimeDataCaptureTemplateDetails rtDCTD in gaRtdcts)
                    {
                        //GenericAttribute
                        //Check whether RefAttr has value

                        var colIndex = excelInfo.dsExport.GetColIndex(rtDCTD.Caption);
                        // A generic attribute without a sheet column is skipped and gets no
                        // instance.
                        if (colIndex < 0)
                        {
                            //Value not specified in excel
                            continue;
                        }
                        GenericAttribute gaRef;
                        // TryGetValue leaves gaRef null for names the class configuration does not
                        // define; such columns are skipped.
                        allGAsForClassStereotype.TryGetValue(rtDCTD.Name, out gaRef);

                        if (gaRef == null)
                        {
                            continue;
                        }

                        // Only fully empty text counts as missing here; whitespace goes through
                        // GetGenericValue.
                        var gaValue = row.GetString(colIndex, true);
                        if (!(string.IsNullOrEmpty(gaValue)))
                        {
                            // GetGenericValue converts the text to the attribute's type using the
                            // primary culture; null means it could not be converted.
                            var validValue = DCTUtility.GetGenericValue(pCultureInfo, gaRef.Type, gaValue);
                            if (validValue == null)
                            {
                                canSave = false;
                                hasError = true;
                                row.Values[isValidIndex].Set(false);
                                row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                break;
                            }
                            // The converted value is set on the definition object and read back as
                            // text through Value, which is what the GenericAttribute instance
                            // stores.
                            gaRef.SetAlfaValue(validValue);
                            gaValue = gaRef.Value;

                        }
                        else
                        {
                            // An empty cell takes the definition's Value, so the attribute
                            // instance is created with it.
                            gaValue = gaRef.Value;
                        }

                        //Insert new value

                        var genAttr = aCntx.CreateInstance("GenericAttribute");
                        // SetInstanceValues copies the definition's own fields; Base, Owner, Value
                        // and PropertyGroup are then set here.
                        gaManager.SetInstanceValues(genAttr, gaRef);
                        genAttr.PutValue("Base", gaRef.Reference);
                        genAttr.PutValue("Owner", ai.Reference);
                        genAttr.PutValue("Value", gaValue);
                        genAttr.PutValue("PropertyGroup", gaRef.Group);
                    }
                    // A row that cannot be saved has its instance deleted from the in-memory
                    // transaction and is not counted.
                    if (!canSave)
                    {
                        aCntx.ModelSource.MemTransaction.DeleteInstance(ai);

                        continue;
                    }
                    else
                    {
                        // First unique-key check, with the retry flag true. A TryAgain result
                        // defers the instance and stores its reference on the row so the second
                        // pass can find the row again; any other error is thrown and the catch
                        // deletes the instance and marks the row.
                        var ec = DataValidation.CheckUniqueKey(aCntx, ai, true);
                        if (ec != null && ec.TryAgain)
                        {
                            //Skip now, Try to update this later
                            delayCheckInst.Add(ai);
                            row.Reference = ai.Reference;
                        }
                        else if (ec != null && !ec.TryAgain)
                        {
                            // The error message becomes the ErrorMsg cell through the catch below.
                            throw new Exception(ec.Msg);
                        }
                    }

                    // Lifecycle periods are written only for classes that have a lifecycle;
                    // CreateTimeStatus can throw, which fails the row through the catch.
                    if (timeStatusManager != null)
                    {
                        // Creates TimeStatus Instance for each Class's LifeCycle
                        CreateTimeStatus(dctCntx, timeStatusManager, excelInfo, row, ai);
                    }

                    //If all row checks are passed then save the object
                    //Creation of Platform for Application Class
                    if (rtDCT.Class.Equals("Application"))
                    {
                        // Application instances get a default platform created through
                        // PlatformManager.
                        CreatePlatform(dctCntx.Cntx, ai);
                    }

                    //Set default project Type
                    if (rtDCT.Class.Equals("Project"))
                    {
                        // Project instances always get the Type "Project", whatever the sheet
                        // holds.
                        ai.PutValue("Type", "Project");
                    }
                    // When the template asks, the loading user becomes the responsible user; a
                    // null current user stores null.
                    if (rtDCT.DataLoadingUserAsRespUser)
                    {
                        ai.PutValue("ResponsibleUser", aCntx.GetCurrentUser()?.Reference);
                    }

                    // With a LevelID column, the numeric form of the level ID is recomputed for
                    // the new instance.
                    if (levelIdColTemp != null)
                    {
                        CommonUtil.UpdateLevelIDNum(dctCntx.Cntx, ai.Reference);
                    }

                    // Only rows reaching here without error are re-marked valid and counted;
                    // deferred rows are counted too and removed again if their second check fails.
                    if (!hasError)
                    {
                        row.Values[isValidIndex].Set(true);
                        statusDetails.Objects.Add(ai.Reference);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the row deletes the instance, writes the exception message
                    // into ErrorMsg and logs it under the method's name.
                    aCntx.ModelSource.MemTransaction.DeleteInstance(ai);
                    row.Values[isValidIndex].Set(false);
                    row.Values[isErrorMsgIndex].Set(ex.Message);
                    FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ex, AlfaExtensions.CORE), aCntx.LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                    continue;
                }
            }
            // Added before AddHocCreation so that pass can remove references of instances it
            // deletes.
            excelInfo.StatusDetails.Add(statusDetails);

            // Must run after the loop: it works only on rows whose Tag holds the instance created
            // above and which are still valid.
            AddHocCreation(dctCntx, excelInfo, lsRowsToCreate, pCultureInfo);

            //Delete the instance which throw exception in the last second
            foreach (AlfaInstance ai in delayCheckInst)
            {
                // Second unique-key check with the retry flag false, so any error is final. The
                // row is found again by the reference stored at deferral, the instance is deleted,
                // its reference leaves statusDetails, and the row is marked invalid.
                try
                {
                    ErrorInfo ec = DataValidation.CheckUniqueKey(aCntx, ai, false);
                    if (ec != null)
                    {
                        throw new Exception(ec.Msg);
                    }
                }
                catch (Exception ex)
                {
                    // FindRowByReference relies on row.Reference having been set when the instance
                    // was deferred.
                    AlfaDataSetRow row = lsRowsToCreate.FindRowByReference(ai.Reference);
                    aCntx.ModelSource.MemTransaction.DeleteInstance(ai);
                    statusDetails.Objects.Remove(ai.Reference);
                    row.Values[isValidIndex].Set(false);
                    row.Values[isErrorMsgIndex].Set(ex.Message);
                    FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ex, AlfaExtensions.CORE), aCntx.LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }

            // markup instances to request instant dqr events in case Data Quality Rules are chosen for execution
            if (dctCntx.rtDCT.ExecuteDQR)
            {
                // Raises a rescan event for every reference left in statusDetails, so rows deleted
                // in either pass are not rescanned.
                DataQualityRulesManager.GenerateRescanDataQualityRulesEvent(aCntx.ModelSource, statusDetails.Objects, false);
            }

        }

        /// <summary>
        /// Maps a translated enum display text back to its native value, using the EnumProperty
        /// whose Name matches ignoring case. Returns empty text when the enum or the list is null,
        /// and the input unchanged when no entry or native value is found. Example: name "status"
        /// with value "Aktiv" finds entry "Status" and returns its native value if GetNativeValue
        /// knows "Aktiv", otherwise "Aktiv".
        /// </summary>
        public static string GetEnumValue(AlfaEnum alfaEnum, List<EnumProperty> enumProps, string name, string value)
        {
            // Callers pass the result of FindEnum; an enum not found yields empty text rather than
            // the cell value.
            if (alfaEnum == null || enumProps == null)
            {
                return string.Empty;
            }
            // Each ?. step yields null on a miss, and ?? then falls back to the input value.
            return enumProps.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.EnumDataSet?.GetNativeValue(value) ?? value;
        }


        /// <summary>
        /// Creates budget value instances one at a time through the context, without reserved IDs
        /// or bulk insert. "CashoutPlanning" templates go to ProcessCashout, all others to
        /// ProcessBudget; BusinessCase templates then get their summary refreshed.
        /// </summary>
        public static void InsertBudgetValues(DCTCntx dctCntx, ExcelInfo excelInfo, AlfaDataSetRowArray lsRowsToCreate)
        {
            var budgetColInfo = ImportManager.GetBudgetColInfo(dctCntx, excelInfo);
            // The cost type decides whether columns are month dates or bucket years.
            bool isCashout = "CashoutPlanning".Equals(dctCntx.rtDCT.ProjectCostType);
            bool insertCurrency = false;
            // A currency is written to each value only when the template has no Currency column
            // and the budget arguments list at least one currency; the first listed currency is
            // used.
            if (!dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.Any(s => s.Name.Equals("Currency")))
            {
                if (dctCntx.rtDCT.DCTARGS?.Budget?.CurrencyList != null)
                {
                    if (dctCntx.rtDCT.DCTARGS?.Budget?.CurrencyList.Count > 0)
                    {
                        insertCurrency = true;
                    }
                }
            }

            // null and 0 tell the process methods to create instances through the context instead
            // of into a reserved ID block.
            if (isCashout)
            {
                ProcessCashout(dctCntx, lsRowsToCreate, excelInfo, budgetColInfo, null, 0, insertCurrency, false);
            }
            else
            {
                ProcessBudget(dctCntx, lsRowsToCreate, excelInfo, budgetColInfo, null, 0, insertCurrency, false);
            }


            //Update Budget Summary if project cost type is BusinessCase
            if (dctCntx.rtDCT.ProjectCostType == "BusinessCase")
            {
                // Runs after all rows, so the summary reflects every value created in this import.
                DCTUtility.UpdateProjectBusinessCaseSummary(dctCntx.Cntx, dctCntx.rtDCT.ProjectReport);
            }
        }

        /// <summary>
        /// Bulk variant: reserves a block of instance IDs, lets ProcessBudget or ProcessCashout
        /// build instances with consecutive IDs into insts, and writes them with one
        /// InsertBulkInstances call. It does not look for existing values; UpdateBudgetValues
        /// deletes those first.
        /// </summary>
        public static void InsertBudgetValuesBulk(DCTCntx dctCntx, ExcelInfo excelInfo, AlfaDataSetRowArray lsRowsToUpdate)
        {
            //This method will work for a new IT portfolio model . (because we are not validating whether a budget value already exists)
            IAlfaContext aCntx = dctCntx.Cntx;
            // xldata supplies EmptyCellsCount, used to size the ID reservation.
            var xldata = dctCntx.ExcelInfo.ExcelData;
            var rtDCT = dctCntx.rtDCT;
            // Cashout uses monthly columns, other cost types one column per bucket year.
            bool isCashout = "CashoutPlanning".Equals(rtDCT.ProjectCostType);

            //First computer how many buckets are there
            List<int> buckets = DCTUtility.GetBuckets(dctCntx.Cntx, rtDCT.DCTARGS.Budget);

            // Column descriptors for the bucket or month columns present in both template and
            // sheet.
            List<BudgetValueColInfo> budgetColInfo = ImportManager.GetBudgetColInfo(dctCntx, excelInfo);
            bool insertCurrency = false;
            if (!dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.Any(s => s.Name.Equals("Currency")))
            {
                if (dctCntx.rtDCT.DCTARGS?.Budget?.CurrencyList != null)
                {
                    if (dctCntx.rtDCT.DCTARGS?.Budget?.CurrencyList.Count > 0)
                    {
                        insertCurrency = true;
                    }
                }
            }

            // insts receives every instance accepted by the process method; only these reach the
            // database.
            var insts = new AlfaInstArray();
            var cls = aCntx.FindClassByName(rtDCT.Class);

            if (isCashout)
            {
                // One ID per value cell: 12 months per row, less the empty cells. Example: 10 rows
                // and 7 empty cells reserve 10 * 12 - 7 = 113 IDs starting at startId.
                var numInstToCreate = lsRowsToUpdate.Count * 12 - xldata.EmptyCellsCount;//No of instances to be created
                int startId = aCntx.ModelSource.ReserveInstanceId(cls, numInstToCreate);
                ProcessCashout(dctCntx, lsRowsToUpdate, excelInfo, budgetColInfo, insts, startId, insertCurrency, true);
            }
            else
            {
                // Same reservation with one column per bucket: 10 rows, 5 buckets and 7 empty
                // cells reserve 10 * 5 - 7 = 43 IDs.
                var numInstToCreate = lsRowsToUpdate.Count * buckets.Count - xldata.EmptyCellsCount;//No of instances to be created
                int startId = aCntx.ModelSource.ReserveInstanceId(cls, numInstToCreate);
                ProcessBudget(dctCntx, lsRowsToUpdate, excelInfo, budgetColInfo, insts, startId, insertCurrency, true);
            }

            // Writes all accepted instances in one call; instances rejected with canSave false
            // were deleted from the transaction and are not in insts.
            DCTDBQuery.InsertBulkInstances(aCntx, insts);

            //Update Budget Summary if project cost type is BusinessCase
            if (rtDCT.ProjectCostType == "BusinessCase")
            {
                // Refreshes the BusinessCase summary once all values are written.
                DCTUtility.UpdateProjectBusinessCaseSummary(aCntx, rtDCT.ProjectReport);
            }
        }

        /// <summary>
        /// Second pass over created rows that fills Reference and ReferenceArray columns allowing
        /// ad hoc creation. A cell is looked up first in the sheet named by RefStr, then in a
        /// per-column cached image dataset, then in GetActiveTransImagePropertyDataSet for the
        /// template class; no match fails the row, and a failed row's instance is deleted and
        /// removed from the latest "Create" record.
        /// </summary>
        public static void AddHocCreation(DCTCntx dctCntx, ExcelInfo excelInfo, AlfaDataSetRowArray lsRowsToCreate, CultureInfo pCulture)
        {
            IAlfaContext aCntx = dctCntx.Cntx;
            RuntimeDataCaptureTemplate rtDCT = dctCntx.rtDCT;
            // Cache of image datasets per column name, local to this pass.
            Dictionary<string, ImagePropertyInfo> allImagePropertyForRefDtaset = new Dictionary<string, ImagePropertyInfo>();
            List<AlfaProperty> alfaProperties = dctCntx.oPropArray;
            int isValidIndex = excelInfo.dsExport.GetColIndex("IsValid");
            int isErrorMsgIndex = excelInfo.dsExport.GetColIndex("ErrorMsg");

            var isClassInformationFlow = dctCntx.rtDCT.Class.Equals("InformationFlow");
            var informationFlowFromIndex = -1;
            var informationFlowToIndex = -1;

            if (isClassInformationFlow)
            {
                informationFlowFromIndex = DCTUtility.GetInformationFlowFromIndex(dctCntx.rtDCT, excelInfo.dsExport);
                informationFlowToIndex = DCTUtility.GetInformationFlowToIndex(dctCntx.rtDCT, excelInfo.dsExport);
            }

            // Runs over the same row array InserObjects used, relying on the instances it left in
            // each row's Tag.
            foreach (AlfaDataSetRow row in lsRowsToCreate)
            {
                // Rows whose Tag holds no instance, or that InserObjects marked invalid, are left
                // alone.
                AlfaInstance ai = row.Tag as AlfaInstance;
                if (ai != null && row.GetBool(isValidIndex))
                {
                    var canSave = true;
                    var hasError = false;

                    // Template columns are taken in order; only the two reference cases below do
                    // anything.
                    foreach (RuntimeDataCaptureTemplateDetails rtDCTD in rtDCT.RuntimeDataCaptureTemplateDetails)
                    {

                        AlfaProperty alfaProp = alfaProperties.FirstOrDefault(s => s.Name.Equals(rtDCTD.Property));

                        int colIndex = excelInfo.dsExport.GetColIndex(rtDCTD.Caption);
                        if (colIndex < 0)
                        {
                            //column doesnot exist continue
                            continue;
                        }

                        switch (rtDCTD.PropertyType)
                        {
                            case SupportedPropertyType.Reference:
                                AlfaReference refVal = AlfaReference.Empty;
                                // Non-ad hoc references were handled by InserObjects; continue
                                // moves to the next column.
                                if (!rtDCTD.AllowAdhocCreation)
                                {
                                    continue;
                                }
                                //Create and set adhoc references

                                var datavalue = row.GetString(colIndex, true);

                                // An empty ad hoc cell is skipped and the property stays unset.
                                if (String.IsNullOrWhiteSpace(datavalue))
                                {
                                    continue;
                                }

                                AlfaDataSet imageValDataset = null;
                                AlfaDataSetRow imagePropValRow = null;

                                // The RefStr sheet is searched first; the first sheet with that
                                // name decides the lookup even on a miss.
                                foreach (AlfaDataSet alds in excelInfo.ExcelSheets)
                                {
                                    if (alds.Name.Equals(rtDCTD.RefStr))
                                    {
                                        imageValDataset = alds;
                                        imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", datavalue);
                                        break;
                                    }
                                }

                                // On a sheet miss, the image dataset is fetched once per column
                                // name and cached for later rows.
                                if (imagePropValRow == null)
                                {
                                    if (allImagePropertyForRefDtaset.ContainsKey(rtDCTD.Name))
                                    {
                                        imageValDataset = allImagePropertyForRefDtaset[rtDCTD.Name].ds;
                                    }
                                    else
                                    {
                                        imageValDataset = Utility.GetReferenceImagePropertyDataSet(aCntx, pCulture, rtDCTD);
                                        var refProperty = new ImagePropertyInfo();
                                        refProperty.PopertyName = rtDCTD.Name;
                                        refProperty.ds = imageValDataset;
                                        allImagePropertyForRefDtaset.Add(rtDCTD.Name, refProperty);
                                    }
                                    // A null or empty dataset leaves imagePropValRow null, so the
                                    // fallback below is tried.
                                    if ((imageValDataset != null && imageValDataset.Count > 0))
                                    {
                                        imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", datavalue);
                                    }
                                }
                                // Last fallback: the image-property dataset of the template class
                                // itself, in the primary culture's LCID.
                                if (imagePropValRow == null)
                                {
                                    //Reference Dataset not captured while doing adhoc creation wrong data
                                    AlfaDataSet imagevaltransdataset = Utility.GetActiveTransImagePropertyDataSet(aCntx, rtDCT.Class, null, pCulture.LCID);
                                    // Not null-checked; a null dataset from the fallback would
                                    // throw into InserObjects' caller, as this pass has no try.
                                    imagePropValRow = imagevaltransdataset.FindRowByValue("ImageProperty", datavalue);
                                }

                                // With no match anywhere the row fails; continue goes to the next
                                // column but the hasError check after the switch is skipped for
                                // this column.
                                if (imagePropValRow == null)
                                {
                                    hasError = true;
                                    canSave = false;
                                    row.Values[isValidIndex].Set(false);
                                    row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                    continue;
                                }

                                // A found row may carry its own Reference; if not, column 0 holds
                                // the reference text, as in the sheet lookups.
                                if (AlfaReference.IsNullOrEmpty(imagePropValRow.Reference))
                                {
                                    refVal = new AlfaReference(imagePropValRow.GetString(0, true));
                                    if (!IsReferenceExist(aCntx, refVal, row, isValidIndex, isErrorMsgIndex, dctCntx.pCultureInfo.LCID, rtDCTD.Caption))
                                    {
                                        hasError = true;
                                        canSave = false;
                                    }
                                    ai.PutValue(rtDCTD.Property, refVal);
                                }
                                else
                                {
                                    refVal = imagePropValRow.Reference;
                                    if (!IsReferenceExist(aCntx, refVal, row, isValidIndex, isErrorMsgIndex, dctCntx.pCultureInfo.LCID, rtDCTD.Caption))
                                    {
                                        hasError = true;
                                        canSave = false;
                                    }
                                    ai.PutValue(rtDCTD.Property, imagePropValRow.Reference);

                                }
                                // Adds the reverse link on the referenced object; failure marks
                                // the row invalid and moves to the next column.
                                if (!DCTUtility.InsertBackReference(aCntx, alfaProp, refVal, ai.Reference))
                                {
                                    hasError = true;
                                    row.Values[isValidIndex].Set(false);
                                    canSave = false;
                                    row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                    continue;
                                }
                                // Only InformationFlow instances update their from/to owner; other
                                // classes go to the next column.
                                if (!isClassInformationFlow)
                                {
                                    continue;
                                }
                                DCTUtility.UpdateInformationFlowToFromOwner(row, alfaProp, informationFlowFromIndex, informationFlowToIndex, ai, refVal);
                                break;
                            case SupportedPropertyType.ReferenceArray:
                                AlfaReference refArrVal = AlfaReference.Empty;
                                // Ad hoc ReferenceArray columns use the same lookup chain, with
                                // GetReferenceArrayImagePropertyDataSet for the cache; each row
                                // adds one relation.
                                if (rtDCTD.AllowAdhocCreation)
                                {
                                    var datavalue1 = row.GetString(colIndex, true);

                                    if (String.IsNullOrWhiteSpace(datavalue1))
                                    {
                                        continue;
                                    }
                                    //Because there is relationship to accept more than one relationship value , this won't be much useful.
                                    AlfaDataSet imageValDataset1 = null;
                                    AlfaDataSetRow imagePropValRow1 = null;

                                    foreach (AlfaDataSet alds in excelInfo.ExcelSheets)
                                    {
                                        if (alds.Name.Equals(rtDCTD.RefStr))
                                        {
                                            imageValDataset1 = alds;
                                            imagePropValRow1 = imageValDataset1.FindRowByValue("ImageProperty", datavalue1);
                                            break;
                                        }
                                    }
                                    // A sheet miss falls back to the cached or freshly fetched
                                    // dataset for this column.
                                    if (imagePropValRow1 == null)
                                    {
                                        if (allImagePropertyForRefDtaset.ContainsKey(rtDCTD.Name))
                                        {
                                            imageValDataset1 = allImagePropertyForRefDtaset[rtDCTD.Name].ds;
                                        }
                                        else
                                        {
                                            imageValDataset1 = Utility.GetReferenceArrayImagePropertyDataSet(aCntx, pCulture, rtDCTD);
                                            var refProperty = new ImagePropertyInfo();
                                            refProperty.PopertyName = rtDCTD.Name;
                                            refProperty.ds = imageValDataset1;
                                            allImagePropertyForRefDtaset.Add(rtDCTD.Name, refProperty);
                                        }
                                        // The dataset returned for the column is searched without
                                        // a null check.
                                        imagePropValRow1 = imageValDataset1.FindRowByValue("ImageProperty", datavalue1);
                                    }

                                    //Reference Dataset not captured while doing adhoc creation wrong data
                                    if (imagePropValRow1 == null)
                                    {
                                        // Last fallback, as in the Reference case: the active
                                        // image-property dataset of the template class.
                                        AlfaDataSet imagePropValRowTrans = Utility.GetActiveTransImagePropertyDataSet(aCntx, rtDCT.Class, null, pCulture.LCID);
                                        imagePropValRow1 = imagePropValRowTrans.FindRowByValue("ImageProperty", datavalue1);
                                    }

                                    // No match anywhere marks the row invalid and, through
                                    // hasError, ends the column loop after the switch.
                                    if (imagePropValRow1 == null)
                                    {
                                        hasError = true;
                                        canSave = false;
                                        row.Values[isValidIndex].Set(false);
                                        row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                    }
                                    else
                                    {
                                        // Reference text comes from the row's own Reference or,
                                        // when empty, from column 0.
                                        if (AlfaReference.IsNullOrEmpty(imagePropValRow1.Reference))
                                        {
                                            refArrVal = new AlfaReference(imagePropValRow1.GetString(0, true));
                                            if (!IsReferenceExist(aCntx, refArrVal, row, isValidIndex, isErrorMsgIndex, dctCntx.pCultureInfo.LCID, rtDCTD.Caption))
                                            {
                                                hasError = true;
                                                canSave = false;
                                            }
                                            aCntx.ModelSource.AddRelation(ai.Reference, rtDCTD.Property, refArrVal);
                                        }
                                        else
                                        {
                                            refArrVal = imagePropValRow1.Reference;
                                            if (!IsReferenceExist(aCntx, refArrVal, row, isValidIndex, isErrorMsgIndex, dctCntx.pCultureInfo.LCID, rtDCTD.Caption))
                                            {
                                                hasError = true;
                                                canSave = false;
                                            }
                                            aCntx.ModelSource.AddRelation(ai.Reference, rtDCTD.Property, imagePropValRow1.Reference);
                                        }
                                        // The back reference is inserted even when
                                        // IsReferenceExist failed; the instance is then deleted
                                        // through canSave anyway.
                                        if (!DCTUtility.InsertBackReference(aCntx, alfaProp, refArrVal, ai.Reference))
                                        {
                                            hasError = true;
                                            row.Values[isValidIndex].Set(false);
                                            canSave = false;
                                            row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                        }
                                    }
                                }
                                break;
                        }
                        // The first error ends this row's column loop.
                        if (hasError)
                        {
                            break;
                        }
                    }
                    // A failed row's instance is deleted and its reference removed from the last
                    // "Create" status record, which is the one InserObjects just added.
                    if (!canSave)
                    {
                        aCntx.ModelSource.MemTransaction.DeleteInstance(ai);
                        // LastOrDefault picks the record added most recently, so records from
                        // earlier operations are left untouched.
                        var removeDeletedObject = excelInfo.StatusDetails.LastOrDefault(s => s.Operation.Equals("Create"));
                        removeDeletedObject?.Objects.Remove(ai.Reference);
                    }
                    else if (hasError)
                    {
                        // Sets the row valid again and removes the reference from the first
                        // "Create" record.
                        row.Values[isValidIndex].Set(true);
                        var removeRowObject = excelInfo.StatusDetails.FirstOrDefault(s => s.Operation.Equals("Create"));
                        removeRowObject?.Objects.Remove(ai.Reference);
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to PlatformManager to create a default platform for the given instance's
        /// reference.
        /// </summary>
        public static void CreatePlatform(IAlfaContext aCntx, AlfaInstance alfaInstance)
        {
            PlatformManager.CreateDefaultPlatform(aCntx, alfaInstance.Reference);
        }

        /// <summary>
        /// Creates one TimeStatus per lifecycle status that has a non-empty date cell. The period
        /// starts on that date and ends one day before the next dated status in lifecycle order;
        /// the last dated status ends on the EndDate column or, without one, on its own date.
        /// Example: statuses A, B, C dated D1, D2 and empty gives A from D1 to D2 minus one day,
        /// and B from D2 to the EndDate cell.
        /// </summary>
        public static void CreateTimeStatus(DCTCntx dctCntx, ObjectLifeCycle objLifeCycle, ExcelInfo excelInfo, AlfaDataSetRow row, AlfaInstance alfaInstance)
        {
            // Creates TimeStatus Instance for each Class's LifeCycle
            if (objLifeCycle == null)
            {
                // Classes without a lifecycle get no periods.
                return;
            }

            // Add TimeStatus
            var tsColDefs = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.Where(s => s.PropertyType.Equals(SupportedPropertyType.TimeStatus)).ToList();
            // Periods are created only when the template has TimeStatus columns at all.
            if (tsColDefs.Count > 0)
            {
                //Not necessary to create Time status unless there is columns in the excel

                AlfaStrArray statusNames = objLifeCycle.GetStatusNames();
                // Statuses are taken in the lifecycle's own order, which defines which status
                // follows which.
                for (int j = 0; j < statusNames.Count; j++)
                {
                    // 1st Time Status
                    var status = statusNames[j];
                    // A TimeStatus column's Property names the status it dates; statuses without a
                    // column are skipped.
                    var tsColDef = tsColDefs.FirstOrDefault(s => s.Property.Equals(status));
                    if (tsColDef == null)
                    {
                        continue;
                    }
                    // A template column missing from the sheet is skipped like a missing
                    // definition.
                    var colIndex = excelInfo.dsExport.GetColIndex(tsColDef.Caption);
                    if (colIndex < 0)
                    {
                        continue;
                    }

                    // An empty date creates no period for that status.
                    var statusDateTime = row.GetString(colIndex, true);
                    if (String.IsNullOrWhiteSpace(statusDateTime))
                    {
                        continue;
                    }
                    DateTime startDate;
                    // Parses in the context culture and falls back to DateTime.Parse in the
                    // current culture, which throws on unreadable text and fails the row in
                    // InserObjects.
                    bool success = DateTime.TryParse(statusDateTime, dctCntx.pCultureInfo, DateTimeStyles.None, out startDate);
                    if (!success)
                    {
                        startDate = DateTime.Parse(statusDateTime);
                    }

                    // endDate is first read from the same cell but is always replaced below,
                    // either by the next status's date or by the fallback end date.
                    DateTime endDate;
                    success = DateTime.TryParse(statusDateTime, dctCntx.pCultureInfo, DateTimeStyles.None, out endDate);
                    if (!success)
                    {
                        endDate = DateTime.Parse(statusDateTime);
                    }

                    // A new TimeStatus instance is created for each dated status; existing periods
                    // are not looked at here.
                    var timeStatInst = dctCntx.Cntx.CreateInstance("TimeStatus");
                    timeStatInst.PutValue("StartDate", startDate);

                    // Stays empty until a later status with a date is found.
                    string endDateString = string.Empty;
                    //2nd time status
                    for (int i = j + 1; i < statusNames.Count; i++)
                    {
                        // Later statuses without a template column, sheet column or value are
                        // skipped; the first dated one ends the current period.
                        var nextStatus = statusNames[i];
                        var nextTsColDef = tsColDefs.FirstOrDefault(s => s.Property.Equals(nextStatus));
                        if (nextTsColDef == null)
                        {
                            continue;
                        }
                        var nextColIndex = excelInfo.dsExport.GetColIndex(nextTsColDef.Caption);
                        if (nextColIndex < 0)
                        {
                            continue;
                        }

                        // Only non-empty text stops the search.
                        endDateString = row.GetString(nextColIndex, true);
                        if (String.IsNullOrWhiteSpace(endDateString))
                        {
                            continue;
                        }

                        success = DateTime.TryParse(endDateString, dctCntx.pCultureInfo, DateTimeStyles.None, out endDate);
                        if (!success)
                        {
                            endDate = DateTime.Parse(endDateString);
                        }
                        // Subtracting one day keeps periods from overlapping: a status starting on
                        // day D ends the previous one on day D - 1.
                        endDate = endDate.AddDays(-1);
                        break;
                    }
                    //If we are there that means all the 2nd column are null
                    if (String.IsNullOrWhiteSpace(endDateString))
                    {
                        //There is no value for the next status , So setting the end date from last status or default.
                        var endTsColDef = tsColDefs.FirstOrDefault(s => s.Property.Equals("EndDate"));
                        // No later dated status: the end comes from the EndDate column when the
                        // template and sheet have one, otherwise from this status's own date.
                        if (endTsColDef == null)
                        {
                            endDateString = statusDateTime;
                        }
                        else
                        {
                            var endcolIndex = excelInfo.dsExport.GetColIndex(endTsColDef.Caption);
                            if (endcolIndex < 0)
                            {
                                endDateString = statusDateTime;
                            }
                            else
                            {
                                endDateString = row.GetString(endcolIndex, true);
                            }
                        }
                        // Reached empty only when an EndDate column exists but its cell is empty;
                        // the row then fails with LifeCycleEndDate.
                        if (String.IsNullOrWhiteSpace(endDateString))
                        {
                            throw new Exception(ExtensionsTr.Tr(DCTErrorMsg.LifeCycleEndDate));
                        }
                        else
                        {
                            success = DateTime.TryParse(endDateString, dctCntx.pCultureInfo, DateTimeStyles.None, out endDate);
                            if (!success)
                            {
                                endDate = DateTime.Parse(endDateString);
                            }
                        }
                    }
                    // Owner links the period to the imported object; Status names the lifecycle
                    // status.
                    timeStatInst.PutValue("EndDate", endDate);
                    timeStatInst.PutValue("Status", status);
                    timeStatInst.PutValue("Owner", alfaInstance.Reference);

                }
            }
        }

        /// <summary>
        /// Replaces stored budget values: finds those matching the sheet's rows according to the
        /// template stereotype, bulk deletes them, then inserts the sheet's values through
        /// InsertBudgetValuesBulk.
        /// </summary>
        public static void UpdateBudgetValues(DCTCntx dctCntx, ExcelInfo excelInfo, AlfaDataSetRowArray lsRowsToUpdate)
        {
            //First delete existing budget values
            List<AlfaReference> btIntsToDelete = null;
            // Only "Cost" and "ProjectCost" stereotypes look up existing values; any other
            // stereotype deletes nothing and only inserts.
            switch (dctCntx.rtDCT.Stereotype)
            {
                case "Cost":
                    btIntsToDelete = FindExistingBudgetValues(dctCntx);
                    break;
                case "ProjectCost":
                    btIntsToDelete = FindExistingProjectBudgetValues(dctCntx);
                    break;
            }

            // Deleting comes first so the bulk insert does not leave old and new values side by
            // side.
            if (btIntsToDelete != null && btIntsToDelete.Count > 0)
            {
                // The delete is a bulk database call on the references found.
                DCTDBQuery.DeleteBulkInstances(dctCntx.Cntx, new AlfaRefArray(btIntsToDelete));
                var deleteStatusDetails = new DCTStatusDetails();
                deleteStatusDetails.Operation = "Delete";
                // The delete record carries no object references; it only tells the caller a
                // delete happened.
                excelInfo.StatusDetails.Add(deleteStatusDetails);

            }

            // Inserts every valid row through the reserved-ID bulk path.
            InsertBudgetValuesBulk(dctCntx, excelInfo, lsRowsToUpdate);
        }

        /// <summary>
        /// Updates existing instances named by the Reference column, with the same per-type mapping
        /// as InserObjects plus update rules. An empty Reference cell clears value and back
        /// reference; roles replace or update holders according to the role type's plurality;
        /// indicators and generic attributes are updated in place or created.
        /// </summary>
        public static void UpdateObjects(DCTCntx dctCntx, ExcelInfo excelInfo, AlfaDataSetRowArray lsRowsToUpdate)
        {
            // Paired with the call passing false after the row loop.
            Utility.UpdateInMemoryTransaction(dctCntx.Cntx, true);
            var allInstancesToUpdate = new AlfaInstArray();
            AlfaDataSet dsCurrentUserDependantValue = null;
            AlfaDataSet orgaRoles = null;
            AlfaDataSet allRoleTypes = null;
            var statusDetails = new DCTStatusDetails();
            // Each instance is counted once, when it is first fetched for update.
            statusDetails.Operation = "Update";
            IAlfaContext aCntx = dctCntx.Cntx;

            int isValidIndex = excelInfo.dsExport.GetColIndex("IsValid");
            int isErrorMsgIndex = excelInfo.dsExport.GetColIndex("ErrorMsg");
            // refIndex locates the Reference column whose text names the instance each row
            // updates.
            int refIndex = excelInfo.dsExport.GetColIndex("Reference");

            RuntimeDataCaptureTemplate rtDCT = dctCntx.rtDCT;
            // Same culture rules as InserObjects: isPrimaryCultureInstalled decides between direct
            // text and translations.
            var pCultureInfo = Utility.GetPrimaryLanguageCulture(aCntx, rtDCT.PrimaryLanguage);
            var primaryLang = AlfaUtils.GetPrimaryLanguage(aCntx.ModelSource);
            var isPrimaryCultureInstalled = pCultureInfo.LCID == primaryLang.LCID;

            var evalSrv = new EvaluationManager(aCntx);
            var authMgr = new AuthorizationManager(aCntx);
            var timeStatusManager = ObjectLifeCycleManager.GetClassLifeCycle(aCntx, rtDCT.Class);
            var classConfigMgr = new ClassConfigurationManager(aCntx);
            var classCons = aCntx.FindClassByName(rtDCT.Class);

            var classConfigRefStr = rtDCT.Class;
            if (!String.IsNullOrWhiteSpace(rtDCT.ClassStereotype))
            {
                classConfigRefStr += ":" + rtDCT.ClassStereotype;
            }

            var classConfig = classConfigMgr.GetConfigurationObject(classConfigRefStr);
            // Role type configurations of the class supply PersonPlurality and OrgaUnitPlurality,
            // which decide whether an incoming role replaces the current holders.
            var roleTypecfgs = DBQuery.GetRoleTypeConfig(aCntx, classConfig.ToString());
            List<DCTIndicatorType> indicatorTypes = dctCntx.IndicatorTypes;
            List<AlfaProperty> alfaProperties = dctCntx.oPropArray;
            AlfaDataSet imagePropertyDS = new AlfaDataSet();
            // Level-ID validation follows the same rules as in InserObjects.
            bool validateLevelID = rtDCT.ValidateLevelID;
            var levelIdColDef = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(s => s.Name.Equals("LevelID"));
            if (validateLevelID)
            {
                //Valiadate the reference object
                var belongsToCol = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(s => s.Name.Equals("BelongsTo"));
                if (levelIdColDef == null || belongsToCol == null)
                {
                    validateLevelID = false;
                }
                else
                {
                    imagePropertyDS = Utility.GetReferenceImagePropertyDataSet(dctCntx.Cntx, pCultureInfo, belongsToCol);
                    if (imagePropertyDS == null || imagePropertyDS.Count == 0)
                    {
                        validateLevelID = false;
                    }
                }
            }

            // Person roles, organisation unit roles and role types are loaded once when any Role
            // column exists; the Role case reads all three.
            if (rtDCT.RuntimeDataCaptureTemplateDetails.Any(p => p.PropertyType == SupportedPropertyType.Role))
            {
                dsCurrentUserDependantValue = DBQuery.GetAllPersonRole(aCntx);
                orgaRoles = DBQuery.GetAllOrgaRole(aCntx);
                allRoleTypes = DBQuery.GetAllRoleType(aCntx);
            }

            // Generic attribute definitions, as in InserObjects, are used when an instance lacks
            // an attribute.
            GenericAttributeManager gaManager = null;
            GenericAttributeDictionary allGAsForClassStereotype = null;
            if (rtDCT.CaptureGenericAttribute)
            {
                gaManager = new GenericAttributeManager(aCntx);
                var classConfig1 = new ClassConfigurationManager(aCntx);
                var classConfigRef = classConfig1.GetConfigurationObject(classConfigRefStr);
                allGAsForClassStereotype = gaManager.GetAttributes(classConfigRef);
            }

            // Per-column image dataset cache shared by reference, reference array and role columns
            // across rows.
            Dictionary<string, ImagePropertyInfo> allImagePropertyForRefDtaset = new Dictionary<string, ImagePropertyInfo>();
            List<EnumProperty> enumProps = new List<EnumProperty>();
            foreach (RuntimeDataCaptureTemplateDetails rtDCTD in rtDCT.RuntimeDataCaptureTemplateDetails)
            {
                AlfaProperty alfaProp = alfaProperties.FirstOrDefault(s => s.Name.Equals(rtDCTD.Property));
                if (alfaProp != null && !string.IsNullOrWhiteSpace(alfaProp.EnumInfo))
                {
                    var enm = aCntx.ModelSource.EnumManager.FindEnum(alfaProp.EnumInfo);
                    if (enm != null && enm.ExtractForTranslation)
                    {
                        var enmDs = aCntx.CreateTranslatedEnumDataSet(alfaProp.EnumInfo, pCultureInfo.LCID, true, false);
                        var enumProp = new EnumProperty();
                        enumProp.Name = rtDCTD.Name;
                        enumProp.EnumDataSet = enmDs;
                        enumProps.Add(enumProp);
                    }
                }
            }

            // Each row runs in its own try; a failure marks only that row, and changes already
            // made to its instance are not undone.
            foreach (AlfaDataSetRow row in lsRowsToUpdate)
            {
                try
                {
                    var hasError = false;
                    // Rows already invalid are skipped.
                    if (!row.GetBool(isValidIndex))
                    {
                        continue;
                    }

                    //Validate try to indent properly

                    if (validateLevelID)
                    {
                        // A failed level-ID check marks the row before anything is fetched.
                        if (!DataValidation.ValidateLevelId(dctCntx, excelInfo.dsExport, imagePropertyDS, row, pCultureInfo))
                        {
                            row.Values[isValidIndex].Set(false);
                            row.Values[isErrorMsgIndex].Set(ExtensionsTr.Tr(DCTErrorMsg.InvalidLevelId, dctCntx.pCultureInfo.LCID));
                            continue;
                        }
                    }

                    // Empty or unusable reference text marks the row InvalidReference and skips
                    // it.
                    var instRef = row.GetString(refIndex, true);
                    var alfaInstanceRef = new AlfaReference(instRef);
                    if (String.IsNullOrWhiteSpace(instRef) || AlfaReference.IsNullOrEmpty(alfaInstanceRef))
                    {
                        hasError = true;
                        row.Values[isValidIndex].Set(false);
                        row.Values[isErrorMsgIndex].Set(ExtensionsTr.Tr(DCTErrorMsg.InvalidReference, dctCntx.pCultureInfo.LCID));
                        continue;
                    }

                    // The case of updating already imported objects
                    AlfaInstance ai = allInstancesToUpdate.Find(alfaInstanceRef);
                    // Several rows may name the same instance; the first fetched instance is
                    // reused so later rows change the same object, and its reference enters
                    // statusDetails once.
                    if (ai == null)
                    {
                        ai = aCntx.GetInstanceForUpdate(alfaInstanceRef);
                        allInstancesToUpdate.Add(ai);
                        statusDetails.Objects.Add(ai.Reference);
                    }

                    // When the template lists supported languages, the per-language columns are
                    // read below.
                    var hasSupportedLanguages = dctCntx.rtDCT.SuportedLanguages.Count() > 0;

                    var rtdcts = rtDCT.RuntimeDataCaptureTemplateDetails.Where(p => !PropertyGroup.GenericAttribute.Equals(p.PropertyGroup)).ToList<RuntimeDataCaptureTemplateDetails>();
                    List<RuntimeDataCaptureTemplateDetails> gaRtdcts = new List<RuntimeDataCaptureTemplateDetails>();
                    GenericAttributeDictionary instanceGAs = null;
                    // When capturing generic attributes, the instance's current attributes are
                    // loaded so existing ones are updated rather than duplicated.
                    if (rtDCT.CaptureGenericAttribute)
                    {
                        gaRtdcts = rtDCT.RuntimeDataCaptureTemplateDetails.Where(p => PropertyGroup.GenericAttribute.Equals(p.PropertyGroup)).ToList<RuntimeDataCaptureTemplateDetails>();
                        // instanceGAs maps names to the attributes already attached to this
                        // instance.
                        instanceGAs = gaManager.GetAttributes(ai.Reference);
                    }

                    foreach (RuntimeDataCaptureTemplateDetails rtDCTD in rtdcts)
                    {

                        AlfaProperty alfaProp = alfaProperties.FirstOrDefault(s => s.Name.Equals(rtDCTD.Property));

                        int colIndex = excelInfo.dsExport.GetColIndex(rtDCTD.Caption);
                        if (colIndex < 0)
                        {
                            //column doesnot exist continue
                            continue;
                        }

                        switch (rtDCTD.PropertyType)
                        {
                            case SupportedPropertyType.String:
                            case SupportedPropertyType.Text:
                                AlfaStrValue strVal = new AlfaStrValue();
                                AlfaTrValueArray strValTrValArray = new AlfaTrValueArray();
                                bool supportDataTranslation = DCTExtension.IsSupportDataTranslation(alfaProp, classCons);
                                string validDatum = string.Empty;
                                // Unlike InserObjects, the datum is set after both branches, and a
                                // missing primary-language column takes the main cell as datum
                                // instead of failing mandatory columns.
                                if (isPrimaryCultureInstalled || !(supportDataTranslation))
                                {
                                    validDatum = row.GetString(colIndex, true);
                                    //Check whether this is an enum property
                                    if (!string.IsNullOrWhiteSpace(alfaProp.EnumInfo) && enumProps.Any(p => p.Name.Equals(rtDCTD.Name)))
                                    {
                                        var enm = dctCntx.Cntx.ModelSource.EnumManager.FindEnum(alfaProp.EnumInfo);
                                        if (enm != null && enm.ExtractForTranslation)
                                        {
                                            var enumDataSet = enumProps.FirstOrDefault(p => p.Name.Equals(rtDCTD.Name)).EnumDataSet;
                                            validDatum = enumDataSet.GetNativeValue(validDatum) ?? validDatum;
                                        }
                                    }
                                }
                                else
                                {
                                    // The main cell is kept as the translation for the chosen
                                    // culture.
                                    string enumColValue = row.GetString(colIndex, true);
                                    strValTrValArray.Add(enumColValue, pCultureInfo.LCID);
                                    // The datum comes from the primary-language column when one
                                    // exists.
                                    if (hasSupportedLanguages && dctCntx.rtDCT.SuportedLanguages.Contains(primaryLang.Name))
                                    {
                                        string colHeader = DataCaptureTemplateDetails.GenerateSupportedLanguageColumnCaption(rtDCTD.Caption, primaryLang.Name);
                                        int lenColIndex = excelInfo.dsExport.GetColIndex(colHeader);
                                        if (lenColIndex >= 0)
                                        {
                                            validDatum = row.GetString(lenColIndex, true);
                                        }
                                    }
                                    else
                                    {
                                        validDatum = row.GetString(colIndex, true);
                                    }

                                }
                                // Always writes a datum, possibly empty text when the
                                // primary-language column exists but is blank.
                                strVal.Datum = validDatum;
                                // Each supported language with its own column adds one
                                // translation, as on insert.
                                if (hasSupportedLanguages && supportDataTranslation)
                                {
                                    foreach (string lang in dctCntx.rtDCT.SuportedLanguages)
                                    {
                                        string colHeader = DataCaptureTemplateDetails.GenerateSupportedLanguageColumnCaption(rtDCTD.Caption, lang);
                                        int lenColIndex = excelInfo.dsExport.GetColIndex(colHeader);
                                        if (lenColIndex >= 0)
                                        {
                                            CultureInfo culture = Utility.GetCultureInfoByName(lang);
                                            if (culture != null)
                                            {
                                                string validDatum1 = row.GetString(lenColIndex, true);
                                                strValTrValArray.Add(validDatum1, culture.LCID);
                                            }
                                        }
                                    }
                                }

                                if (strValTrValArray.Count > 0)
                                {
                                    strVal.TranslatedDatum = strValTrValArray;
                                }

                                ai.PutValue(rtDCTD.Name, strVal);

                                break;
                            case SupportedPropertyType.Boolean:
                                var boolValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(boolValString))
                                {
                                    var boolVal = bool.Parse(boolValString);
                                    ai.PutValue(rtDCTD.Name, boolVal);
                                }
                                break;
                            // DateTime here has the cell Tag fallback; Date, handled below, does
                            // not, unlike InserObjects where both share one case.
                            case SupportedPropertyType.DateTime:
                                var dtValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(dtValString))
                                {
                                    DateTime dtVal;
                                    bool success = DateTime.TryParse(dtValString, pCultureInfo, DateTimeStyles.None, out dtVal);
                                    if (!success)
                                    {
                                        AlfaDataSetCellInfo cellInfo = row.GetCellInfo(colIndex);
                                        if (cellInfo != null && cellInfo.Tag is DateTime)
                                        {
                                            success = true;
                                            dtVal = (DateTime)cellInfo.Tag;
                                        }
                                    }
                                    if (!success)
                                    {
                                        DateTime.TryParse(dtValString, out dtVal); //if fail then paas the default date
                                    }
                                    ai.PutValue(rtDCTD.Name, dtVal);
                                }
                                break;
                            case SupportedPropertyType.Url:
                                var linkVal = row.GetString(colIndex, true);
                                ai.PutValue(rtDCTD.Name, linkVal);
                                break;
                            case SupportedPropertyType.Email:
                                var emailVal = row.GetString(colIndex, true);
                                ai.PutValue(rtDCTD.Name, emailVal);
                                break;
                            // Date parses in the primary culture, then in the current culture,
                            // writing DateTime.MinValue if both fail.
                            case SupportedPropertyType.Date:
                                var dateVal = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(dateVal))
                                {
                                    DateTime dtVal;
                                    bool success = DateTime.TryParse(dateVal, pCultureInfo, DateTimeStyles.None, out dtVal);
                                    if (!success)
                                    {
                                        DateTime.TryParse(dateVal, out dtVal); //if fail then paas the default date
                                    }
                                    ai.PutValue(rtDCTD.Name, dtVal);
                                }
                                break;
                            // Enum-backed integer columns store the native value as a string;
                            // others go through int.Parse, which throws on non-integer text.
                            case SupportedPropertyType.Integer:
                                if (!String.IsNullOrWhiteSpace(alfaProp.EnumInfo) && enumProps.Any(p => p.Name.Equals(rtDCTD.Name)))
                                {
                                    //if enumInfo has value then convert the value to native value
                                    var intValString = row.GetString(colIndex, true);
                                    intValString = ImportManager.GetEnumValue(dctCntx.Cntx.ModelSource.EnumManager.FindEnum(alfaProp.EnumInfo), enumProps, rtDCTD.Name, intValString);
                                    ai.PutValue(rtDCTD.Name, intValString);
                                }
                                else
                                {
                                    var intValString = row.GetString(colIndex, true);
                                    if (!String.IsNullOrWhiteSpace(intValString))
                                    {
                                        int intVal = int.Parse(intValString);
                                        ai.PutValue(rtDCTD.Name, intVal);
                                    }
                                }
                                break;
                            case SupportedPropertyType.Real:
                                var realValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(realValString))
                                {
                                    var realVal = double.Parse(realValString);
                                    ai.PutValue(rtDCTD.Name, realVal);
                                }
                                break;
                            case SupportedPropertyType.Time:
                                var timeValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(timeValString))
                                {
                                    DateTime dtVal;
                                    bool success = DateTime.TryParse(timeValString, pCultureInfo, DateTimeStyles.None, out dtVal);
                                    if (!success)
                                    {
                                        DateTime.TryParse(timeValString, out dtVal); //if fail then paas the default date
                                    }
                                    ai.PutValue(rtDCTD.Name, dtVal);
                                }
                                break;
                            case SupportedPropertyType.StringArray:
                                AlfaStrArray alfaStrArr = new AlfaStrArray(row.GetString(colIndex, true));
                                ai.PutValue(rtDCTD.Name, alfaStrArr);
                                break;
                            case SupportedPropertyType.TimeArray:
                                var timeArrValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(timeArrValString))
                                {
                                    DateTime dtVal;
                                    bool success = DateTime.TryParse(timeArrValString, pCultureInfo, DateTimeStyles.None, out dtVal);
                                    if (!success)
                                    {
                                        DateTime.TryParse(timeArrValString, out dtVal); //if fail then paas the default date
                                    }
                                    AlfaDTArray dtArr = new AlfaDTArray();
                                    dtArr.Add(dtVal);
                                    ai.PutValue(rtDCTD.Name, dtArr);
                                }
                                break;
                            case SupportedPropertyType.UrlArray:
                                AlfaStrArray alfaLinksArr = new AlfaStrArray(row.GetString(colIndex, true));
                                ai.PutValue(rtDCTD.Name, alfaLinksArr);
                                break;
                            case SupportedPropertyType.IntegerArray:
                                var intArrValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(intArrValString))
                                {
                                    int intArrVal = int.Parse(intArrValString);
                                    AlfaIntArray arr = new AlfaIntArray();
                                    arr.Add(intArrVal);
                                    ai.PutValue(rtDCTD.Name, arr);
                                }
                                break;
                            case SupportedPropertyType.DateArray:
                                var dtArrValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(dtArrValString))
                                {
                                    DateTime dtVal;
                                    bool success = DateTime.TryParse(dtArrValString, pCultureInfo, DateTimeStyles.None, out dtVal);
                                    if (!success)
                                    {
                                        DateTime.TryParse(dtArrValString, out dtVal); //if fail then paas the default date
                                    }
                                    AlfaDTArray dtArr = new AlfaDTArray();
                                    dtArr.Add(dtVal);
                                    ai.PutValue(rtDCTD.Name, dtArr);
                                }
                                break;
                            case SupportedPropertyType.DateTimeArray:
                                var dtTimeValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(dtTimeValString))
                                {
                                    DateTime dtVal;
                                    bool success = DateTime.TryParse(dtTimeValString, pCultureInfo, DateTimeStyles.None, out dtVal);
                                    if (!success)
                                    {
                                        DateTime.TryParse(dtTimeValString, out dtVal); //if fail then paas the default date
                                    }
                                    AlfaDTArray dtArr = new AlfaDTArray();
                                    dtArr.Add(dtVal);
                                    ai.PutValue(rtDCTD.Name, dtArr);
                                }
                                break;
                            case SupportedPropertyType.RealArray:
                                var realArrValString = row.GetString(colIndex, true);
                                if (!String.IsNullOrWhiteSpace(realArrValString))
                                {
                                    var realArrVal = double.Parse(realArrValString);
                                    AlfaRealArray arr = new AlfaRealArray();
                                    arr.Add(realArrVal);
                                    ai.PutValue(rtDCTD.Name, arr);
                                }
                                break;
                            // An empty cell clears the property and updates the back reference
                            // with an empty reference; otherwise the display text is resolved and
                            // the back reference updated before the new value is written.
                            case SupportedPropertyType.Reference:
                                AlfaReference refVal = AlfaReference.Empty;
                                var imagePropVal = row.GetString(colIndex, true);
                                // Clearing goes through ClearValue rather than writing an empty
                                // reference.
                                if (String.IsNullOrWhiteSpace(imagePropVal))
                                {
                                    //There is no ref value in excel cell
                                    DCTUtility.UpdateBackReference(aCntx, alfaProp, refVal, ai.Reference);
                                    // UpdateBackReference with an empty reference runs before the
                                    // property is cleared.
                                    ai.ClearValue(alfaProp.Name, false);

                                }
                                else
                                {
                                    // Ad hoc columns resolve through the cached image dataset;
                                    // others through the sheet named by RefStr.
                                    if (rtDCTD.AllowAdhocCreation)
                                    {
                                        //Adhoc creatiuon allowed so no need to fetch the rows form the dataset
                                        AlfaDataSet imageValDataset = null;
                                        if (allImagePropertyForRefDtaset.ContainsKey(rtDCTD.Name))
                                        {
                                            imageValDataset = allImagePropertyForRefDtaset[rtDCTD.Name].ds;
                                        }
                                        else
                                        {
                                            imageValDataset = Utility.GetReferenceImagePropertyDataSet(aCntx, pCultureInfo, rtDCTD);
                                            var refProperty = new ImagePropertyInfo();
                                            refProperty.PopertyName = rtDCTD.Name;
                                            refProperty.ds = imageValDataset;
                                            allImagePropertyForRefDtaset.Add(rtDCTD.Name, refProperty);
                                        }

                                        // A null or empty dataset leaves refVal empty and no error
                                        // is raised.
                                        if ((imageValDataset != null && imageValDataset.Count > 0))
                                        {
                                            AlfaDataSetRow imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", imagePropVal);
                                            if (imagePropValRow == null)
                                            {
                                                hasError = true;
                                                row.Values[isValidIndex].Set(false);
                                                row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                                break;
                                            }
                                            refVal = new AlfaReference(imagePropValRow.GetString(0, true));
                                        }
                                    }
                                    else
                                    {
                                        // Check if the data value throws null exception
                                        AlfaDataSet imageValDataset = null;
                                        // The first sheet whose name equals RefStr is used;
                                        // without one refVal stays empty.
                                        foreach (AlfaDataSet alds in excelInfo.ExcelSheets)
                                        {
                                            if (alds.Name.Equals(rtDCTD.RefStr))
                                            {
                                                imageValDataset = alds;
                                                break;
                                            }
                                        }
                                        if ((imageValDataset) != null)
                                        {
                                            AlfaDataSetRow imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", imagePropVal);
                                            if (imagePropValRow == null)
                                            {
                                                hasError = true;
                                                row.Values[isValidIndex].Set(false);
                                                row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                                break;
                                            }
                                            refVal = new AlfaReference(imagePropValRow.GetString(0, true));
                                        }
                                    }


                                    // if backreference fails skip and continue
                                    if (!DCTUtility.UpdateBackReference(aCntx, alfaProp, refVal, ai.Reference))
                                    {
                                        // A failed back-reference update marks the row and ends
                                        // the column loop through hasError.
                                        hasError = true;
                                        row.Values[isValidIndex].Set(false);
                                        row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                        break;
                                    }
                                    // An unresolved reference leaves the property as it was
                                    // instead of clearing it.
                                    if (!AlfaReference.IsNullOrEmpty(refVal))
                                    {
                                        ai.PutValue(rtDCTD.Property, refVal);
                                    }

                                }
                                break;
                            // Empty cells leave the relation untouched. A resolved reference not
                            // yet related is added; with ReplaceOnLoad every current relation is
                            // removed first. Example: current {A, B} and a cell resolving to C
                            // gives {C} with ReplaceOnLoad and {A, B, C} without; a cell resolving
                            // to A changes nothing.
                            case SupportedPropertyType.ReferenceArray:
                                //Create and set adhoc references
                                AlfaReference refArrVal = AlfaReference.Empty;
                                // Ad hoc columns use the cached dataset from
                                // GetReferenceArrayImagePropertyDataSet; others the RefStr sheet.
                                if (rtDCTD.AllowAdhocCreation)
                                {
                                    var imagePropVal1 = row.GetString(colIndex, true);
                                    //There is no ref value in excel cell
                                    if (String.IsNullOrWhiteSpace(imagePropVal1))
                                    {
                                        // continue moves to the next column, leaving the relation
                                        // unchanged.
                                        continue;
                                    }

                                    //Adhoc creatiuon allowed so no need to fetch the rows form the dataset
                                    AlfaDataSet imageValDataset = null;
                                    // The dataset is fetched once per column name and reused by
                                    // later rows.
                                    if (allImagePropertyForRefDtaset.ContainsKey(rtDCTD.Name))
                                    {
                                        imageValDataset = allImagePropertyForRefDtaset[rtDCTD.Name].ds;
                                    }
                                    else
                                    {
                                        imageValDataset = Utility.GetReferenceArrayImagePropertyDataSet(aCntx, pCultureInfo, rtDCTD);
                                        var refProperty = new ImagePropertyInfo();
                                        refProperty.PopertyName = rtDCTD.Name;
                                        refProperty.ds = imageValDataset;
                                        allImagePropertyForRefDtaset.Add(rtDCTD.Name, refProperty);
                                    }

                                    if ((imageValDataset != null && imageValDataset.Count > 0))
                                    {
                                        AlfaDataSetRow imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", imagePropVal1);
                                        if (imagePropValRow == null)
                                        {
                                            hasError = true;
                                            row.Values[isValidIndex].Set(false);
                                            row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                            break;
                                        }

                                        refArrVal = new AlfaReference(imagePropValRow.GetString(0, true));
                                    }
                                }
                                else
                                {
                                    //Check if the data value throws null exception

                                    AlfaDataSet imageValDataset = null;
                                    foreach (AlfaDataSet alds in excelInfo.ExcelSheets)
                                    {
                                        if (alds.Name.Equals(rtDCTD.RefStr))
                                        {
                                            imageValDataset = alds;
                                            break;
                                        }
                                    }
                                    if ((imageValDataset) != null)
                                    {
                                        var imagePropVal1 = row.GetString(colIndex, true);
                                        if (string.IsNullOrWhiteSpace(imagePropVal1))
                                        {
                                            continue;
                                        }
                                        AlfaDataSetRow imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", imagePropVal1);
                                        if (imagePropValRow == null)
                                        {
                                            hasError = true;
                                            row.Values[isValidIndex].Set(false);
                                            row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                            break;
                                        }
                                        refArrVal = new AlfaReference(imagePropValRow.GetString(0, true));
                                    }
                                }
                                // Only a resolved reference changes relations.
                                if (!AlfaReference.IsNullOrEmpty(refArrVal))
                                {
                                    // The current related references decide whether anything needs
                                    // adding.
                                    AlfaRefArray refArr = aCntx.GetRefArrayValue(ai, rtDCTD.Property);
                                    if (!refArr.Contains(refArrVal))
                                    {
                                        // ReplaceOnLoad removes all current relations before
                                        // adding, so the sheet's value becomes the only one.
                                        if (rtDCTD.ReplaceOnLoad)
                                        {
                                            aCntx.RemoveRelations(ai.Reference, rtDCTD.Property, refArr);
                                        }
                                        aCntx.ModelSource.AddRelation(ai.Reference, rtDCTD.Property, refArrVal);
                                    }
                                   
                                }
                                // Runs with whatever refArrVal holds, empty when nothing was
                                // resolved; a false result fails the row.
                                if (!DCTUtility.InsertBackReference(aCntx, alfaProp, refArrVal, ai.Reference))
                                {
                                    hasError = true;
                                    row.Values[isValidIndex].Set(false);
                                    row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                    break;
                                }
                                break;
                            // Role columns are matched to holders of the parsed role type and
                            // referenced class. An empty cell removes current holders when
                            // plurality is off or ReplaceOnLoad is set, and keeps them otherwise.
                            // A value replaces holders in those same cases, updates them when
                            // plurality allows several, and creates a role when nobody holds it.
                            case SupportedPropertyType.Role:
                                RoleInfo roleInfo = DataCaptureTemplateDetails.ParseRoleTypeFromName(rtDCTD.Name);
                                // rtCfg is the configuration for this role type, found by the
                                // parsed RoleType.
                                RoleTypeConfig rtCfg = roleTypecfgs.FirstOrDefault(s => s.Role.Equals(roleInfo.RoleType));
                                // no need for backreferece as it is self handled.
                                AlfaReference refRoleVal = AlfaReference.Empty;
                                AlfaReference roleTypeRef = AlfaReference.Empty;
                                // The cell holds the display text of the person or organisation
                                // unit.
                                var roleVal = row.GetString(colIndex, true);
                                // An empty cell only ever removes roles and never creates one.
                                if (String.IsNullOrWhiteSpace(roleVal))
                                {
                                    //There is no ref value in excel cell
                                    if (roleInfo.RefClass.Equals("Person"))
                                    {
                                        // Holders are looked up in the person-role dataset loaded
                                        // once during setup, filtered by instance, role type and
                                        // referenced stereotype.
                                        List<PersonRoleInfo> paList = DBQuery.GetPersonRoleInfoFromDataSet(dsCurrentUserDependantValue, alfaInstanceRef, roleInfo.RoleType, roleInfo.RefClassSterteotype);
                                        if (paList.Count > 0)//If there is a person whi is currenrly holding the role
                                        {
                                            // With PersonPlurality false at most one person holds
                                            // the role, so an empty cell removes that holder; with
                                            // plurality on, removal needs ReplaceOnLoad.
                                            if (rtCfg.PersonPlurality == false)//Can't have more then 1 instance
                                            {
                                                DCTUtility.DeletePersonRole(aCntx, paList);
                                            }
                                            else if (rtDCTD.ReplaceOnLoad)
                                            {
                                                DCTUtility.DeletePersonRole(aCntx, paList);
                                            }

                                        }
                                    }
                                    else if (roleInfo.RefClass.Equals("OrgaUnit"))
                                    {
                                        List<OrgRoleInfo> paList = DBQuery.GetOrgaRoleRefFromDataSet(orgaRoles, alfaInstanceRef, roleInfo.RoleType, roleInfo.RefClassSterteotype);
                                        if (paList.Count > 0)
                                        {
                                            if (rtCfg.OrgaUnitPlurality == false)
                                            {
                                                DCTUtility.DeleteOrgaRole(aCntx, paList);
                                            }
                                            else if (rtDCTD.ReplaceOnLoad)
                                            {
                                                DCTUtility.DeleteOrgaRole(aCntx, paList);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Resolves the cell to a person or organisation unit and the
                                    // role type reference, as in the Reference case.
                                    if (rtDCTD.AllowAdhocCreation)
                                    {
                                        //Adhoc creatiuon allowed so no need to fetch the rows form the dataset
                                        AlfaDataSet imageValDataset = null;
                                        if (allImagePropertyForRefDtaset.ContainsKey(rtDCTD.Name))
                                        {
                                            imageValDataset = allImagePropertyForRefDtaset[rtDCTD.Name].ds;
                                        }
                                        else
                                        {
                                            imageValDataset = Utility.GetRoleImagePropertyDataSet(aCntx, pCultureInfo, rtDCTD);
                                            var roleProperty = new ImagePropertyInfo();
                                            roleProperty.PopertyName = rtDCTD.Name;
                                            roleProperty.ds = imageValDataset;
                                            allImagePropertyForRefDtaset.Add(rtDCTD.Name, roleProperty);
                                        }

                                        if ((imageValDataset != null && imageValDataset.Count > 0))
                                        {
                                            AlfaDataSetRow imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", roleVal);
                                            if (imagePropValRow == null)
                                            {
                                                hasError = true;
                                                row.Values[isValidIndex].Set(false);
                                                row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                                break;
                                            }
                                            refRoleVal = new AlfaReference(imagePropValRow.GetString(0, true));
                                            // Role type looked up by name; no matching row yields
                                            // null.
                                            roleTypeRef = allRoleTypes.FindRowByValue("Name", roleInfo.RoleType)?.Reference;
                                        }
                                    }
                                    else
                                    {
                                        //Check if the data value throws null exception

                                        AlfaDataSet imageValDataset = null;
                                        foreach (AlfaDataSet alds in excelInfo.ExcelSheets)
                                        {
                                            if (alds.Name.Equals(rtDCTD.RefStr))
                                            {
                                                imageValDataset = alds;
                                                break;
                                            }
                                        }
                                        if ((imageValDataset != null))
                                        {
                                            AlfaDataSetRow imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", roleVal);
                                            if (imagePropValRow == null)
                                            {
                                                hasError = true;
                                                row.Values[isValidIndex].Set(false);
                                                row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                                break;
                                            }
                                            refRoleVal = new AlfaReference(imagePropValRow.GetString(0, true));
                                            roleTypeRef = allRoleTypes.FindRowByValue("Name", roleInfo.RoleType)?.Reference;
                                        }

                                    }

                                    //Do the roles
                                    if (roleInfo.RefClass.Equals("Person"))
                                    {
                                        // The role type's plurality and ReplaceOnLoad decide
                                        // between replacing and updating the current holders.
                                        List<PersonRoleInfo> paList = DBQuery.GetPersonRoleInfoFromDataSet(dsCurrentUserDependantValue, alfaInstanceRef, roleInfo.RoleType, roleInfo.RefClassSterteotype);
                                        if (paList.Count > 0)//If there is a person whi is currenrly holding the role
                                        {
                                            // Replacing removes every current holder of the role
                                            // and creates the new one.
                                            if (rtCfg.PersonPlurality == false)//Can't have more then 1 instance
                                            {
                                                Utility.RemovePersonRoleAndCreate(aCntx, authMgr, paList, refRoleVal, ai, roleTypeRef);
                                            }
                                            else if (rtDCTD.ReplaceOnLoad)
                                            {
                                                Utility.RemovePersonRoleAndCreate(aCntx, authMgr, paList, refRoleVal, ai, roleTypeRef);
                                            }
                                            else
                                            {
                                                // Plurality allowed and no ReplaceOnLoad: existing
                                                // holders are handed to UpdatePersonRole together
                                                // with the new one.
                                                Utility.UpdatePersonRole(authMgr, paList, refRoleVal, ai, roleTypeRef);
                                            }
                                        }
                                        else
                                        {
                                            // Nobody holds the role yet, so one is created.
                                            authMgr.CreateRole(ai.Reference, refRoleVal, roleTypeRef);
                                        }
                                    }
                                    else if (roleInfo.RefClass.Equals("OrgaUnit"))
                                    {
                                        List<OrgRoleInfo> paList = DBQuery.GetOrgaRoleRefFromDataSet(orgaRoles, alfaInstanceRef, roleInfo.RoleType, roleInfo.RefClassSterteotype);
                                        if (paList.Count > 0)
                                        {
                                            if (rtCfg.OrgaUnitPlurality == false)
                                            {
                                                Utility.RemoveOrgaRoleAndCreate(aCntx, authMgr, paList, refRoleVal, ai, roleTypeRef);
                                            }
                                            else if (rtDCTD.ReplaceOnLoad)
                                            {
                                                Utility.RemoveOrgaRoleAndCreate(aCntx, authMgr, paList, refRoleVal, ai, roleTypeRef);
                                            }
                                            else
                                            {
                                                Utility.UpdateOrgaRole(authMgr, paList, refRoleVal, ai, roleTypeRef);
                                            }
                                        }
                                        else
                                        {
                                            authMgr.CreateRole(ai.Reference, refRoleVal, roleTypeRef);
                                        }
                                    }
                                }
                                break;
                            // Updates the object's indicator of this type, or creates one linked
                            // to the object; unlike insert, an empty cell is not skipped and its
                            // text is converted too.
                            case SupportedPropertyType.Indicator:
                                var indiVal = row.GetString(colIndex, true);

                                // The column name equals the unique key of one of the context's
                                // indicator types.
                                var dctIndType = indicatorTypes.FirstOrDefault(s => DCTExtension.GetUniqueKey(s).Equals(rtDCTD.Name));

                                // The object's current indicators are searched by IndicatorType to
                                // find one to update.
                                AlfaDataSet indiDs = evalSrv.GetObjectIndicatorsDataSet(ai.Reference);
                                AlfaInstance indiInst = null;
                                // A missing indicator gives a null reference, which leads to
                                // creation.
                                var alfaRef = indiDs.FindRowByValue("IndicatorType", dctIndType.Reference)?.Reference;
                                if (!AlfaReference.IsNullOrEmpty(alfaRef))
                                {
                                    indiInst = aCntx.GetInstanceForUpdate(alfaRef);
                                }
                                else
                                {
                                    indiInst = aCntx.CreateInstance("Indicator");
                                    indiInst.PutValue("Name", dctIndType.Name);
                                    indiInst.PutValue("EvaluationType", dctIndType.EvaluationType);
                                    indiInst.PutValue("Object", ai.Reference);
                                    indiInst.PutValue("IndicatorType", dctIndType.Reference);
                                }

                                // Converts the semantic text to a number through the indicator
                                // type, then stores both.
                                double val = evalSrv.GetEvaluationType(dctIndType.EvaluationType).IndicatorTypes.Find(dctIndType.Reference).GetNumericValue(indiVal);
                                indiInst.PutValue("Value", val);
                                indiInst.PutValue("SemanticValue", indiVal);
                                break;

                        }

                        // The first error ends the column loop; generic attributes below still
                        // run.
                        if (hasError)
                        {
                            break;
                        }
                    }

                    // if generic attribute
                    foreach (RuntimeDataCaptureTemplateDetails rtDCTD in gaRtdcts)
                    {
                        // Only generic-attribute columns present in the sheet are processed.
                        var colIndex = excelInfo.dsExport.GetColIndex(rtDCTD.Caption);
                        if (colIndex >= 0 && rtDCTD.PropertyGroup == PropertyGroup.GenericAttribute)
                        {
                            var gaValue = row.GetString(colIndex, true);
                            // The instance's own attribute is preferred; FirstOrDefault yields
                            // null Value when none has this name.
                            GenericAttribute gaRef = instanceGAs.FirstOrDefault(k => k.Key.Equals(rtDCTD.Name)).Value;

                            AlfaInstance instGA = null;
                            // No attribute on the instance: one is created from the class
                            // definition, and an empty cell takes the definition's default value.
                            if (gaRef == null)
                            {
                                //Also if there is a gaValue , then this should be created
                                allGAsForClassStereotype.TryGetValue(rtDCTD.Name, out gaRef);
                                // A name unknown to the class configuration cannot create
                                // anything, so the column is skipped.
                                if (gaRef == null)
                                {
                                    //Attribute Name doesn't even exist, can't create instances
                                    continue;
                                }
                                // The new attribute links to its definition through Base and to
                                // the object through Owner.
                                instGA = aCntx.CreateInstance("GenericAttribute");
                                gaManager.SetInstanceValues(instGA, gaRef);
                                instGA.PutValue("Base", gaRef.Reference);
                                instGA.PutValue("Owner", ai.Reference);
                                instGA.PutValue("PropertyGroup", gaRef.Group);
                                //For all cases assign the default value and update only if cell value is not null

                                if (string.IsNullOrEmpty(gaValue))
                                {
                                    gaValue = gaRef.Value;
                                }
                            }
                            else
                            {
                                // An existing attribute is fetched for update and keeps its links.
                                instGA = aCntx.GetInstanceForUpdate(gaRef.Reference);
                            }
                            // A blank value writes empty text.
                            if (String.IsNullOrWhiteSpace(gaValue))
                            {
                                //right now assign it to default instance
                                instGA.PutValue("Value", "");
                            }
                            else
                            {
                                // Converts the text to the attribute's type in the primary
                                // culture; a null result marks the row invalid but the other
                                // attributes are still processed.
                                AlfaValue validValue = DCTUtility.GetGenericValue(pCultureInfo, gaRef.Type, gaValue);
                                gaRef.SetAlfaValue(validValue);
                                if (validValue == null)
                                {
                                    hasError = true;
                                    row.Values[isValidIndex].Set(false);
                                    row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                }
                                else
                                {
                                    instGA.PutValue("Value", gaRef.Value);
                                }
                            }
                        }
                    }

                    // An error ends the row before lifecycle and level-ID updates; values already
                    // put on the instance are not undone here.
                    if (hasError)
                    {
                        continue;
                    }

                    // TimeStatus Instance Creation for each Class's LifeCycle
                    if (timeStatusManager != null)
                    {
                        // Creates TimeStatus Instance for each Class's LifeCycle
                        UpdateTimeStatus(dctCntx, timeStatusManager, excelInfo, row, ai);
                    }

                    // With a LevelID column, the numeric form of the level ID is recomputed.
                    if (levelIdColDef != null)
                    {
                        //update level id numeric values
                        CommonUtil.UpdateLevelIDNum(aCntx, ai.Reference);
                    }

                    // A row reaching here is re-marked valid.
                    if (!hasError)
                    {
                        row.Values[isValidIndex].Set(true);
                    }
                }
                catch (Exception ex)
                {
                    // A failure marks the row and logs it; the instance stays in
                    // allInstancesToUpdate for later rows naming it.
                    row.Values[isValidIndex].Set(false);
                    row.Values[isErrorMsgIndex].Set(ex.Message);
                    FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ex, AlfaExtensions.CORE), aCntx.LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                    continue;
                }
            }
            // Added once after the loop, listing each instance fetched for update, including those
            // of rows that later failed.
            excelInfo.StatusDetails.Add(statusDetails);

            // Closes the in-memory transaction mode opened at the start.
            Utility.UpdateInMemoryTransaction(dctCntx.Cntx, false);
            // markup instances to request instant dqr events in case Data Quality Rules are chosen for execution
            if (dctCntx.rtDCT.ExecuteDQR)
            {
                // Raises a Data Quality Rules rescan for every updated reference when the template
                // asks.
                DataQualityRulesManager.GenerateRescanDataQualityRulesEvent(aCntx.ModelSource, statusDetails.Objects, false);
            }
        }

        /// <summary>
        /// Like CreateTimeStatus but reconciles with the object's stored periods: a status whose
        /// date cell is empty has its period deleted, others are updated in place or created. Dates
        /// also fall back to a DateTime in the cell Tag, and a missing end date does not throw; the
        /// end then defaults to the status's own date.
        /// </summary>
        public static void UpdateTimeStatus(DCTCntx dctCntx, ObjectLifeCycle objLifeCycle, ExcelInfo excelInfo, AlfaDataSetRow row, AlfaInstance alfaInstance)
        {
            if (objLifeCycle == null)
            {
                return;
            }

            // Only templates with TimeStatus columns touch lifecycle periods.
            var tsColDefs = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.Where(s => s.PropertyType.Equals(SupportedPropertyType.TimeStatus)).ToList();
            if (tsColDefs.Count > 0)
            {
                // allTimeStatus holds the object's current periods, searched by status name.
                var allTimeStatus = ObjectLifeCycleManager.GetObjectLifeCycle(dctCntx.Cntx, alfaInstance.Reference);

                AlfaStrArray statusNames = objLifeCycle.GetStatusNames();

                for (int j = 0; j < statusNames.Count; j++)
                {
                    // 1st Time Status
                    var status = statusNames[j];
                    // objPhase is the stored period for this status, or null.
                    var objPhase = allTimeStatus.Find(status);

                    var tsColDef = tsColDefs.FirstOrDefault(s => s.Property.Equals(status));
                    if (tsColDef == null)
                    {
                        continue;
                    }
                    var colIndex = excelInfo.dsExport.GetColIndex(tsColDef.Caption);
                    if (colIndex < 0)
                    {
                        continue;
                    }

                    var statusDateTime = row.GetString(colIndex, true);
                    // An empty cell deletes that status's stored period, so clearing a date in the
                    // sheet removes the period.
                    if (String.IsNullOrWhiteSpace(statusDateTime))
                    {
                        if (objPhase != null)//If there is timePhase deleted while update delete it
                        {
                            dctCntx.Cntx.DeleteInstance(objPhase.Reference);
                        }
                        continue;
                    }
                    DateTime startDate;
                    // Parse chain: context culture, then a DateTime in the cell Tag, then the
                    // current culture, leaving DateTime.MinValue if all fail.
                    bool success = DateTime.TryParse(statusDateTime, dctCntx.pCultureInfo, DateTimeStyles.None, out startDate);
                    if (!success)
                    {
                        AlfaDataSetCellInfo cellInfo = row.GetCellInfo(colIndex);
                        if (cellInfo != null && cellInfo.Tag is DateTime)
                        {
                            success = true;
                            startDate = (DateTime)cellInfo.Tag;
                        }
                    }
                    if (!success)
                    {
                        DateTime.TryParse(statusDateTime, out startDate); //if fail then paas the default date
                    }

                    // endDate starts as the status's own date and is kept when no later status and
                    // no EndDate value replaces it.
                    DateTime endDate;
                    success = DateTime.TryParse(statusDateTime, dctCntx.pCultureInfo, DateTimeStyles.None, out endDate);
                    if (!success)
                    {
                        AlfaDataSetCellInfo cellInfo = row.GetCellInfo(colIndex);
                        if (cellInfo != null && cellInfo.Tag is DateTime)
                        {
                            success = true;
                            endDate = (DateTime)cellInfo.Tag;
                        }
                    }
                    if (!success)
                    {
                        DateTime.TryParse(statusDateTime, out endDate); //if fail then paas the default date
                    }

                    // Existing periods are updated, new ones created.
                    AlfaInstance statusInst = null;
                    if (objPhase == null)
                    {
                        statusInst = dctCntx.Cntx.CreateInstance("TimeStatus");
                    }
                    else
                    {
                        statusInst = dctCntx.Cntx.GetInstanceForUpdate(objPhase.Reference);
                    }

                    // StartDate is written before the end date is searched for.
                    statusInst.PutValue("StartDate", startDate);

                    string endDateString = string.Empty;
                    //2nd time status
                    for (int i = j + 1; i < statusNames.Count; i++)
                    {
                        var nextStatus = statusNames[i];
                        var nextTsColDef = tsColDefs.FirstOrDefault(s => s.Property.Equals(nextStatus));
                        if (nextTsColDef == null)
                        {
                            continue;
                        }
                        var nextColIndex = excelInfo.dsExport.GetColIndex(nextTsColDef.Caption);
                        if (nextColIndex < 0)
                        {
                            continue;
                        }

                        endDateString = row.GetString(nextColIndex, true);
                        if (String.IsNullOrWhiteSpace(endDateString))
                        {
                            continue;
                        }
                        success = DateTime.TryParse(endDateString, dctCntx.pCultureInfo, DateTimeStyles.None, out endDate);
                        if (!success)
                        {
                            AlfaDataSetCellInfo cellInfo = row.GetCellInfo(nextColIndex);
                            if (cellInfo != null && cellInfo.Tag is DateTime)
                            {
                                success = true;
                                endDate = (DateTime)cellInfo.Tag;
                            }
                        }
                        if (!success)
                        {
                            endDate = DateTime.Parse(endDateString);
                        }
                        // One day is subtracted, as in CreateTimeStatus, so periods do not
                        // overlap.
                        endDate = endDate.AddDays(-1);
                        break;
                    }
                    //If we are there that means all the 2nd column are null
                    if (String.IsNullOrWhiteSpace(endDateString))
                    {
                        //There is no value for the next status , So setting the end date from last status or default.
                        var endTsColDef = tsColDefs.FirstOrDefault(s => s.Property.Equals("EndDate"));
                        if (endTsColDef == null)
                        {
                            endDateString = statusDateTime;
                        }
                        else
                        {
                            var endcolIndex = excelInfo.dsExport.GetColIndex(endTsColDef.Caption);
                            if (endcolIndex < 0)
                            {
                                endDateString = statusDateTime;
                            }
                            else
                            {
                                endDateString = row.GetString(endcolIndex, true);
                            }
                        }
                        // An empty end text keeps endDate at the status's own date instead of
                        // throwing.
                        if (!String.IsNullOrWhiteSpace(endDateString))
                        {
                            success = DateTime.TryParse(endDateString, dctCntx.pCultureInfo, DateTimeStyles.None, out endDate);
                            // The EndDate column index is looked up again so its cell Tag can be
                            // used when the text does not parse.
                            var endcolIndex = endTsColDef == null ? -1 : excelInfo.dsExport.GetColIndex(endTsColDef.Caption);
                            if (!success && endcolIndex >= 0)
                            {
                                //Try to read the value from the timestamp form the cell , as the view is formatted.
                                AlfaDataSetCellInfo cellInfo = row.GetCellInfo(endcolIndex);
                                if (cellInfo != null && cellInfo.Tag is DateTime)
                                {
                                    success = true;
                                    endDate = (DateTime)cellInfo.Tag;
                                }
                            }
                            if (!success)
                            {
                                endDate = DateTime.Parse(endDateString);
                            }
                        }
                    }
                    // The same period instance receives end date, status and owner, whether new or
                    // existing.
                    statusInst.PutValue("EndDate", endDate);
                    statusInst.PutValue("Status", status);
                    statusInst.PutValue("Owner", alfaInstance.Reference);
                }
            }
        }

        /// <summary>
        /// Deletes the instance named by each valid row's Reference property, which is set on the
        /// row and not read from a cell, and records it; failures mark the row but are not logged.
        /// </summary>
        public static void DeleteObjects(DCTCntx dctCntx, ExcelInfo excelInfo, AlfaDataSetRowArray lsRowsToUpdate)
        {
            IAlfaContext aCntx = dctCntx.Cntx;
            var statusDetails = new DCTStatusDetails();
            statusDetails.Operation = "Delete";

            int isValidIndex = excelInfo.dsExport.GetColIndex("IsValid");
            int isErrorMsgIndex = excelInfo.dsExport.GetColIndex("ErrorMsg");

            // Each row has its own try, so one failed delete does not stop the rest.
            foreach (AlfaDataSetRow row in lsRowsToUpdate)
            {
                try
                {
                    if (!row.GetBool(isValidIndex))
                    {
                        continue;
                    }
                    // Deletes through the context; the reference is counted only after the delete
                    // call returns.
                    aCntx.DeleteInstance(row.Reference);
                    statusDetails.Objects.Add(row.Reference);
                }
                catch (Exception ex)
                {
                    // The exception message becomes the row's ErrorMsg.
                    row.Values[isValidIndex].Set(false);
                    row.Values[isErrorMsgIndex].Set(ex.Message);
                }
            }

            excelInfo.StatusDetails.Add(statusDetails);
        }

        /// <summary>
        /// Update Reference Objects
        /// </summary>
        /// <param name="dctCntx"></param>
        /// <param name="excelInfo"></param>
        /// <param name="lsRowsToUpdate"></param>
        public static void UpdateReferenceObjects(DCTCntx dctCntx, ExcelInfo excelInfo, AlfaDataSetRowArray lsRowsToUpdate)
        {
            // Adds values to array properties and relations of existing instances; scalar
            // properties are not touched. Each array column replaces the property with a
            // one-element array, and ReferenceArray adds a relation plus a relation from the
            // referenced object back to this one when the property defines a back reference.
            var allInstancesToUpdate = new AlfaInstArray();
            IAlfaContext aCntx = dctCntx.Cntx;
            var statusDetails = new DCTStatusDetails();
            statusDetails.Operation = "Update";


            // Column indexes for IsValid, ErrorMsg and the Reference column that names the
            // instance.
            int isValidIndex = excelInfo.dsExport.GetColIndex("IsValid");
            int isErrorMsgIndex = excelInfo.dsExport.GetColIndex("ErrorMsg");
            int refIndex = excelInfo.dsExport.GetColIndex("Reference");


            RuntimeDataCaptureTemplate rtDCT = dctCntx.rtDCT;
            var pCultureInfo = Utility.GetPrimaryLanguageCulture(aCntx, rtDCT.PrimaryLanguage);
            // The culture is also written back to dctCntx.pCultureInfo, which other code reads
            // from the context.
            dctCntx.pCultureInfo = pCultureInfo;
            CultureInfo primaryLang = AlfaUtils.GetPrimaryLanguage(aCntx.ModelSource);
            var pCultureInfoLcid = pCultureInfo.LCID;
            var primaryLangLcid = primaryLang.LCID;
            List<AlfaProperty> alfaProperties = dctCntx.oPropArray;

            // Base class filter values let a row without a Reference cell find its instance by the
            // text in the template's caption column.
            AlfaDataSet baseClassFilters = Utility.GetBaseClassFilterValues(dctCntx);
            // Index of the column whose caption equals the template's own caption; read only when
            // the Reference cell is empty.
            var colDefIndex = excelInfo.dsExport.GetColIndex(rtDCT.Caption);
            foreach (AlfaDataSetRow row in lsRowsToUpdate)
            {
                try
                {
                    // Invalid rows are skipped.
                    if (!row.GetBool(isValidIndex))
                    {
                        continue;
                    }
                    AlfaReference alfaInstanceRef = AlfaReference.Empty;
                    alfaInstanceRef = new AlfaReference(row.GetString(refIndex, true));
                    // Fallback: an empty reference with filter values present is resolved by
                    // matching the caption column's text against ImageProperty, taking the
                    // reference from column 0.
                    if (AlfaReference.IsNullOrEmpty(alfaInstanceRef) && baseClassFilters != null && baseClassFilters.Count > 0)
                    {
                        var val = row.GetString(colDefIndex, true);
                        AlfaDataSetRow r = baseClassFilters.FindRowByValue("ImageProperty", val);
                        if (r != null)
                        {
                            alfaInstanceRef = new AlfaReference(r.GetString(0, true));
                        }
                    }
                    // Neither source gave a reference; the row is marked invalid.
                    if (AlfaReference.IsNullOrEmpty(alfaInstanceRef))
                    {
                        row.Values[isValidIndex].Set(false);
                        row.Values[isErrorMsgIndex].Set(DCTErrorMsg.InvalidReference);
                        continue;
                    }

                    // The case of updating already imported objects
                    AlfaInstance ai = allInstancesToUpdate.Find(alfaInstanceRef);
                    // Instances are fetched once and reused for later rows naming them.
                    if (ai == null)
                    {
                        ai = aCntx.GetInstanceForUpdate(alfaInstanceRef);
                        allInstancesToUpdate.Add(ai);
                        statusDetails.Objects.Add(ai.Reference);
                    }

                    var hasSupportedLanguages = dctCntx.rtDCT.SuportedLanguages.Count() > 0;

                    // Every template column is visited; only the cases in the switch act.
                    foreach (RuntimeDataCaptureTemplateDetails rtDCTD in rtDCT.RuntimeDataCaptureTemplateDetails)
                    {

                        AlfaProperty alfaProp = alfaProperties.FirstOrDefault(s => s.Name.Equals(rtDCTD.Property));

                        int colIndex = excelInfo.dsExport.GetColIndex(rtDCTD.Caption);
                        if (colIndex < 0)
                        {
                            //column doesnot exist continue
                            continue;
                        }

                        // Types without a case, including plain Reference, are ignored.
                        switch (rtDCTD.PropertyType)
                        {
                            //Only Refernce and Array Types need to be delt
                            // Other types are not allowed to update based upon the rows, update needs access to proper datatypes.


                            case SupportedPropertyType.StringArray:
                                // StringArray and UrlArray replace the property with an array
                                // built from the cell text.
                                AlfaStrArray alfaStrArr = new AlfaStrArray(row.GetString(colIndex, true));
                                ai.PutValue(rtDCTD.Name, alfaStrArr);
                                break;
                            case SupportedPropertyType.TimeArray:
                                // DateTime.Parse throws on empty or unreadable text; the row then
                                // fails through the catch, as there is no empty-cell check here.
                                DateTime dtVal = DateTime.Parse(row.GetString(colIndex, true));
                                AlfaDTArray dtArr = new AlfaDTArray();
                                dtArr.Add(dtVal);
                                ai.PutValue(rtDCTD.Name, dtArr);
                                break;
                            case SupportedPropertyType.UrlArray:
                                AlfaStrArray alfaLinksArr = new AlfaStrArray(row.GetString(colIndex, true));
                                ai.PutValue(rtDCTD.Name, alfaLinksArr);
                                break;
                            case SupportedPropertyType.IntegerArray:
                                int intArrVal = int.Parse(row.GetString(colIndex, true));
                                AlfaIntArray arr = new AlfaIntArray();
                                arr.Add(intArrVal);
                                ai.PutValue(rtDCTD.Name, arr);
                                break;
                            case SupportedPropertyType.DateArray:
                                dtVal = DateTime.Parse(row.GetString(colIndex, true));
                                dtArr = new AlfaDTArray();
                                dtArr.Add(dtVal);
                                ai.PutValue(rtDCTD.Name, dtArr);
                                break;
                            case SupportedPropertyType.DateTimeArray:
                                dtVal = DateTime.Parse(row.GetString(colIndex, true));
                                dtArr = new AlfaDTArray();
                                dtArr.Add(dtVal);
                                ai.PutValue(rtDCTD.Name, dtArr);
                                break;
                            case SupportedPropertyType.RealArray:
                                var realArrVal = double.Parse(row.GetString(colIndex, true));
                                AlfaRealArray arr1 = new AlfaRealArray();
                                arr1.Add(realArrVal);
                                ai.PutValue(rtDCTD.Name, arr1);
                                break;
                            case SupportedPropertyType.ReferenceArray:
                                //Create and set adhoc references
                                AlfaReference refArrVal = AlfaReference.Empty;
                                // Ad hoc columns fetch their dataset on every row, without a
                                // cache.
                                if (rtDCTD.AllowAdhocCreation)
                                {
                                    // The dataset is fetched for the column each time a row
                                    // reaches it.
                                    AlfaDataSet imageValDataset = Utility.GetReferenceArrayImagePropertyDataSet(aCntx, pCultureInfo, rtDCTD);
                                    var imagePropVal1 = row.GetString(colIndex, true);
                                    if ((imageValDataset != null && imageValDataset.Count > 0))
                                    {

                                        AlfaDataSetRow imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", imagePropVal1);
                                        // No match marks the row invalid; continue moves to the
                                        // next column, which may still change the instance.
                                        if (imagePropValRow == null)
                                        {
                                            row.Values[isValidIndex].Set(false);
                                            row.Values[isErrorMsgIndex].Set(DCTErrorMsg.InvalidReference);
                                            // Invalid marking uses the untranslated
                                            // InvalidReference message.
                                            continue;
                                        }
                                        refArrVal = new AlfaReference(imagePropValRow.GetString(0, true));
                                    }
                                }
                                else
                                {
                                    //Check if the data value throws null exception

                                    AlfaDataSet imageValDataset = null;
                                    foreach (AlfaDataSet alds in excelInfo.ExcelSheets)
                                    {
                                        if (alds.Name.Equals(rtDCTD.RefStr))
                                        {
                                            imageValDataset = alds;
                                            break;
                                        }
                                    }
                                    if ((imageValDataset) != null)
                                    {
                                        var imagePropVal1 = row.GetString(colIndex, true);
                                        AlfaDataSetRow imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", imagePropVal1);
                                        if (imagePropValRow == null)
                                        {
                                            row.Values[isValidIndex].Set(false);
                                            row.Values[isErrorMsgIndex].Set(DCTErrorMsg.InvalidReference);
                                            continue;
                                        }
                                        refArrVal = new AlfaReference(imagePropValRow.GetString(0, true));
                                    }
                                }
                                // Only a resolved reference adds a relation.
                                if (!AlfaReference.IsNullOrEmpty(refArrVal))
                                {
                                    aCntx.ModelSource.AddRelation(ai.Reference, rtDCTD.Property, refArrVal);
                                }

                                // When the property names a back reference, the reverse relation
                                // is added on the referenced object too.
                                if (!String.IsNullOrWhiteSpace(alfaProp.BackReference) && !AlfaReference.IsNullOrEmpty(refArrVal))
                                {
                                    aCntx.AddRelation(refArrVal, alfaProp.BackReference, ai.Reference);
                                }
                                break;
                        }

                    }
                }
                catch (Exception ex)
                {
                    // A failure marks the row; earlier changes to the instance stay.
                    row.Values[isValidIndex].Set(false);
                    row.Values[isErrorMsgIndex].Set(ex.Message);
                    continue;
                }
            }
            excelInfo.StatusDetails.Add(statusDetails);
        }

        /// <summary>
        /// Delete Reference Objects
        /// </summary>
        /// <param name="dctCntx"></param>
        /// <param name="excelInfo"></param>
        /// <param name="lsRowsToUpdate"></param>
        public static void DeleteReferenceObjects(DCTCntx dctCntx, ExcelInfo excelInfo, AlfaDataSetRowArray lsRowsToUpdate)
        {
            // Removes values from existing instances: for each array column the current array is
            // read, the cell's value removed, and the array written back; ReferenceArray removes
            // one relation. Instances themselves are not deleted; the "Delete" record lists the
            // instances that were changed.
            IAlfaContext aCntx = dctCntx.Cntx;
            var statusDetails = new DCTStatusDetails();
            statusDetails.Operation = "Delete";
            // Instances are fetched once and reused for later rows naming them.
            var allInstancesToUpdate = new AlfaInstArray();

            int isValidIndex = excelInfo.dsExport.GetColIndex("IsValid");
            int isErrorMsgIndex = excelInfo.dsExport.GetColIndex("ErrorMsg");
            int refIndex = excelInfo.dsExport.GetColIndex("Reference");


            RuntimeDataCaptureTemplate rtDCT = dctCntx.rtDCT;
            var pCultureInfo = Utility.GetPrimaryLanguageCulture(aCntx, rtDCT.PrimaryLanguage);


            foreach (AlfaDataSetRow row in lsRowsToUpdate)
            {
                try
                {
                    // Invalid rows are skipped.
                    if (!row.GetBool(isValidIndex))
                    {
                        continue;
                    }

                    // Empty or unusable reference text marks the row invalid.
                    var instRef = row.GetString(refIndex, true);
                    var alfaInstanceRef = new AlfaReference(instRef);
                    if (String.IsNullOrWhiteSpace(instRef) || AlfaReference.IsNullOrEmpty(alfaInstanceRef))
                    {
                        row.Values[isValidIndex].Set(false);
                        row.Values[isErrorMsgIndex].Set(DCTErrorMsg.InvalidReference);
                        continue;
                    }

                    // The case of updating already imported objects
                    AlfaInstance ai = allInstancesToUpdate.Find(alfaInstanceRef);
                    if (ai == null)
                    {
                        ai = aCntx.GetInstanceForUpdate(alfaInstanceRef);
                        allInstancesToUpdate.Add(ai);
                        statusDetails.Objects.Add(ai.Reference);
                    }

                    // Every template column found in the sheet is visited; only array types act.
                    var hasSupportedLanguages = dctCntx.rtDCT.SuportedLanguages.Count() > 0;

                    foreach (RuntimeDataCaptureTemplateDetails rtDCTD in rtDCT.RuntimeDataCaptureTemplateDetails)
                    {
                        int colIndex = excelInfo.dsExport.GetColIndex(rtDCTD.Caption);
                        if (colIndex < 0)
                        {
                            //column doesnot exist continue
                            continue;
                        }

                        // Types without a case are ignored.
                        switch (rtDCTD.PropertyType)
                        {
                            //Only Refernce and Array Types need to be delt
                            // Other types are not allowed to update based upon the rows, update needs access to proper datatypes.

                            case SupportedPropertyType.StringArray:
                                // Removes the cell's text from the current string array; text not
                                // present leaves the array as it was.
                                var testVal = row.GetString(colIndex, true);
                                var alfaStrArr = aCntx.GetStrArrayValue(ai, rtDCTD.Name);
                                alfaStrArr.Remove(testVal);
                                ai.PutValue(rtDCTD.Name, alfaStrArr);
                                break;
                            case SupportedPropertyType.TimeArray:
                                DateTime dtVal = DateTime.Parse(row.GetString(colIndex, true));
                                // Date-type arrays are read through a cast to AlfaDateTimeCValue;
                                // a value of another type throws InvalidCastException and fails
                                // the row.
                                var dtArr = ((AlfaDateTimeCValue)aCntx.GetValue(ai, rtDCTD.Name)).Datum;
                                dtArr.Remove(dtVal);
                                ai.PutValue(rtDCTD.Name, dtArr);
                                break;
                            case SupportedPropertyType.UrlArray:
                                var rowUrl = row.GetString(colIndex, true);
                                var inst = ai;
                                var alfaUrlArr = aCntx.GetStrArrayValue(inst, rtDCTD.Name);
                                alfaUrlArr.Remove(rowUrl);
                                inst.PutValue(rtDCTD.Name, alfaUrlArr);
                                break;
                            case SupportedPropertyType.IntegerArray:
                                // int.Parse throws on non-integer text, which fails the row
                                // through the catch.
                                var intVal = int.Parse(row.GetString(colIndex, true));
                                var intArrVal = aCntx.GetIntArrayValue(ai, rtDCTD.Name);
                                intArrVal.Remove(intVal);
                                ai.PutValue(rtDCTD.Name, intArrVal);
                                break;
                            case SupportedPropertyType.DateArray:
                                dtVal = DateTime.Parse(row.GetString(colIndex, true));
                                dtArr = ((AlfaDateTimeCValue)aCntx.GetValue(ai, rtDCTD.Name)).Datum;
                                dtArr.Remove(dtVal);
                                ai.PutValue(rtDCTD.Name, dtArr);
                                break;
                            case SupportedPropertyType.DateTimeArray:
                                dtVal = DateTime.Parse(row.GetString(colIndex, true));
                                dtArr = ((AlfaDateTimeCValue)aCntx.GetValue(ai, rtDCTD.Name)).Datum;
                                dtArr.Remove(dtVal);
                                ai.PutValue(rtDCTD.Name, dtArr);
                                break;
                            case SupportedPropertyType.RealArray:
                                var realArrValue = double.Parse(row.GetString(colIndex, true));
                                AlfaRealArray realArrVal = aCntx.GetRealArrayValue(ai, rtDCTD.Name);
                                realArrVal.Remove(realArrValue);
                                ai.PutValue(rtDCTD.Name, realArrVal);
                                break;
                            case SupportedPropertyType.ReferenceArray:
                                //Create and set adhoc references
                                AlfaReference refArrVal = AlfaReference.Empty;
                                // The referenced object is resolved like in
                                // UpdateReferenceObjects: ad hoc columns fetch their dataset each
                                // row, others use the RefStr sheet.
                                if (rtDCTD.AllowAdhocCreation)
                                {
                                    AlfaDataSet imageValDataset = Utility.GetReferenceArrayImagePropertyDataSet(aCntx, pCultureInfo, rtDCTD);
                                    var imagePropVal1 = row.GetString(colIndex, true);
                                    if ((imageValDataset != null && imageValDataset.Count > 0))
                                    {

                                        AlfaDataSetRow imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", imagePropVal1);
                                        if (imagePropValRow == null)
                                        {
                                            row.Values[isValidIndex].Set(false);
                                            row.Values[isErrorMsgIndex].Set(DCTErrorMsg.InvalidReference);
                                            continue;
                                        }
                                        refArrVal = new AlfaReference(imagePropValRow.GetString(0, true));
                                    }
                                }
                                else
                                {
                                    //Check if the data value throws null exception

                                    AlfaDataSet imageValDataset = null;
                                    foreach (AlfaDataSet alds in excelInfo.ExcelSheets)
                                    {
                                        if (alds.Name.Equals(rtDCTD.RefStr))
                                        {
                                            imageValDataset = alds;
                                            break;
                                        }
                                    }
                                    if ((imageValDataset) != null)
                                    {
                                        var imagePropVal1 = row.GetString(colIndex, true);
                                        AlfaDataSetRow imagePropValRow = imageValDataset.FindRowByValue("ImageProperty", imagePropVal1);
                                        if (imagePropValRow == null)
                                        {
                                            row.Values[isValidIndex].Set(false);
                                            row.Values[isErrorMsgIndex].Set(DCTErrorMsg.InvalidReference);
                                            continue;
                                        }
                                        refArrVal = new AlfaReference(imagePropValRow.GetString(0, true));
                                    }
                                }
                                // Only a resolved reference removes a relation; unlike the update
                                // path, no back reference is removed.
                                if (!AlfaReference.IsNullOrEmpty(refArrVal))
                                {
                                    aCntx.ModelSource.RemoveRelation(ai.Reference, rtDCTD.Property, refArrVal);
                                }
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure marks the row with the exception message and moves on.
                    row.Values[isValidIndex].Set(false);
                    row.Values[isErrorMsgIndex].Set(ex.Message);
                    continue;
                }
            }
            excelInfo.StatusDetails.Add(statusDetails);
        }

        /// <summary>
        /// Returns references of stored budget values that match the sheet's rows. All owners and
        /// monetary types in the sheet are queried at once, then each row is matched by a UNIQUEID
        /// key "owner|monetaryType|currency|monetaryCodeId". Example: owner O, type T, currency C
        /// and code M give "O|T|C|M".
        /// </summary>
        public static List<AlfaReference> FindExistingBudgetValues(DCTCntx dctCntx)
        {
            // The budget arguments supply the monetary code, currency list and buckets used as
            // query filters.
            Budget budget = dctCntx.rtDCT.DCTARGS.Budget;
            ExcelData excelData = dctCntx.ExcelInfo.ExcelData;

            // Owner and MonetaryType references are gathered from all rows to narrow the database
            // query.
            List<AlfaReference> owners = excelData.Rows.SelectMany(s => s.RowValues).Where(s => s.PropertyName == "Owner").Select(s => s.REFSTR).ToList();
            List<AlfaReference> monetaryTypes = excelData.Rows.SelectMany(s => s.RowValues).Where(s => s.PropertyName == "MonetaryType").Select(s => s.REFSTR).ToList();

            // Candidate values are narrowed by code, owners, types, currencies and buckets before
            // matching keys.
            AlfaDataSet existingValues = DCTDBQuery.GetBudgetValuesByFilter(dctCntx.Cntx, budget.MonetaryCodeId, owners, monetaryTypes, budget.CurrencyList, budget.Buckets);

            AlfaReference currency = AlfaReference.Empty;
            // With a single currency it is used for every row; with several each row's Currency
            // cell supplies it.
            if (budget.CurrencyList.Count == 1)
            {
                currency = budget.CurrencyList.First();
            }
            string monetaryCodeId = budget.MonetaryCodeId;

            List<AlfaReference> result = new List<AlfaReference>();
            foreach (ExcelDataRow excelRow in excelData.Rows)
            {
                var owner = excelRow.RowValues.FirstOrDefault(s => s.PropertyName == "Owner");
                var monetaryType = excelRow.RowValues.FirstOrDefault(s => s.PropertyName == "MonetaryType");
                // Several currencies: the row's Currency cell decides the key.
                if (budget.CurrencyList.Count > 1)
                {
                    currency = excelRow.RowValues.FirstOrDefault(s => s.PropertyName == "Currency").REFSTR;
                }

                // Key built in the same order as the UNIQUEID column.
                string uniqueId = owner.REFSTR?.ToString() + "|" + monetaryType.REFSTR?.ToString() + "|" + currency?.ToString() + "|" + monetaryCodeId;
                // Every stored value with this key is collected; a row matching several buckets
                // adds several references.
                foreach (AlfaDataSetRow valueRow in existingValues.FindRowsByValue("UNIQUEID", uniqueId))
                {
                    result.Add(valueRow.Reference);
                }
            }
            return result;
        }

        /// <summary>
        /// Finds stored values to replace for project costs, by ProjectCostType. BusinessCase
        /// owners are the business cases of the sheet's projects and keys leave out the monetary
        /// code; CostAccrual and CashoutPlanning use the Owner column and a four-part key. Active
        /// values reported by DCTUtility are appended to the result.
        /// </summary>
        public static List<AlfaReference> FindExistingProjectBudgetValues(DCTCntx dctCntx)
        {
            RuntimeDataCaptureTemplate rtDCT = dctCntx.rtDCT;
            Budget budget = rtDCT.DCTARGS.Budget;
            ExcelData excelData = dctCntx.ExcelInfo.ExcelData;
            string monetaryCodeId = budget.MonetaryCodeId;
            List<AlfaReference> owners = new List<AlfaReference>();
            List<AlfaReference> monetaryTypes = new List<AlfaReference>();
            AlfaDataSet businessCases = null;
            AlfaDataSet existingValues = null;
            List<AlfaReference> activeValues = new List<AlfaReference>();

            // Each cost type gathers owners and types, queries stored values and asks DCTUtility
            // for active values.
            switch (rtDCT.ProjectCostType)
            {
                // Projects in the sheet are turned into their BusinessCase references, which are
                // the owners of the values.
                case "BusinessCase":
                    var projects = new AlfaRefArray();
                    projects.AddRange(excelData.Rows.SelectMany(s => s.RowValues).Where(s => s.PropertyName.Equals("Project")).Select(s => s.REFSTR).ToList());
                    // businessCases pairs each project with its BusinessCase; column 0 holds the
                    // business case.
                    businessCases = dctCntx.Cntx.GetDataSetFromReferences(projects, new AlfaStrArray("BusinessCase"));
                    // Owners for the query are the business cases, not the projects.
                    owners = businessCases.GetColumnRefArray(0).ToList();
                    monetaryTypes = excelData.Rows.SelectMany(s => s.RowValues).Where(s => s.PropertyName == "MonetaryType").Select(s => s.REFSTR).ToList();
                    existingValues = DCTDBQuery.GetBudgetValuesByFilter(dctCntx.Cntx, monetaryCodeId, owners, monetaryTypes, budget.CurrencyList, budget.Buckets);
                    // Active values are asked for with the same filters.
                    activeValues = DCTUtility.GetActiveBudgetValue(dctCntx.Cntx, rtDCT.ProjectCostType, monetaryCodeId, owners, monetaryTypes, budget.CurrencyList, budget.Buckets);
                    break;
                case "CostAccrual":
                    owners = excelData.Rows.SelectMany(s => s.RowValues).Where(s => s.PropertyName.Equals("Owner")).Select(s => s.REFSTR).ToList();
                    monetaryTypes = excelData.Rows.SelectMany(s => s.RowValues).Where(s => s.PropertyName == "MonetaryType").Select(s => s.REFSTR).ToList();
                    existingValues = DCTDBQuery.GetBudgetValuesByFilter(dctCntx.Cntx, monetaryCodeId, owners, monetaryTypes, budget.CurrencyList, budget.Buckets);
                    activeValues = DCTUtility.GetActiveBudgetValue(dctCntx.Cntx, rtDCT.ProjectCostType, monetaryCodeId, owners, monetaryTypes, budget.CurrencyList, budget.Buckets);
                    break;
                case "CashoutPlanning":
                    owners = excelData.Rows.SelectMany(s => s.RowValues).Where(s => s.PropertyName.Equals("Owner")).Select(s => s.REFSTR).ToList();
                    monetaryTypes = excelData.Rows.SelectMany(s => s.RowValues).Where(s => s.PropertyName == "MonetaryType").Select(s => s.REFSTR).ToList();
                    // Cashout values are searched from the first of January to the first of
                    // December of the fiscal year.
                    DateTime startDate = new DateTime(rtDCT.FiscalYear, 1, 1);
                    DateTime endDate = new DateTime(rtDCT.FiscalYear, 12, 1);
                    existingValues = DCTDBQuery.GetCashoutValuesByFilter(dctCntx.Cntx, monetaryCodeId, owners, monetaryTypes, budget.CurrencyList, startDate, endDate);
                    activeValues = DCTUtility.GetActiveCashoutValue(dctCntx.Cntx, rtDCT.ProjectCostType, monetaryCodeId, owners, monetaryTypes, budget.CurrencyList, startDate, endDate);
                    break;
            }

            AlfaReference currency = AlfaReference.Empty;
            // One listed currency is used for all rows; several mean each row's Currency cell.
            if (budget.CurrencyList.Count == 1)
            {
                currency = budget.CurrencyList.First();
            }

            List<AlfaReference> result = new List<AlfaReference>();
            foreach (ExcelDataRow excelRow in excelData.Rows)
            {
                string uniqueId = null;
                var monetaryType = excelRow.RowValues.FirstOrDefault(s => s.PropertyName == "MonetaryType");
                AlfaReference owner = null;

                if (budget.CurrencyList.Count > 1)
                {
                    currency = excelRow.RowValues.FirstOrDefault(s => s.PropertyName == "Currency").REFSTR;
                }

                // The key shape follows the cost type used in the query above.
                switch (rtDCT.ProjectCostType)
                {
                    case "BusinessCase":
                        var project = excelRow.RowValues.FirstOrDefault(s => s.PropertyName == "Project");
                        // The project is mapped to its business case through businessCases; an
                        // unknown project gives a null owner.
                        owner = businessCases.Rows.FindRowByReference(project.REFSTR)?.GetReference(0);
                        // BusinessCase keys have three parts, owner|type|currency, without the
                        // monetary code; the other types add it as a fourth part.
                        uniqueId = owner?.ToString() + "|" + monetaryType.REFSTR?.ToString() + "|" + currency?.ToString();
                        break;
                    case "CostAccrual":
                    case "CashoutPlanning":
                        owner = excelRow.RowValues.FirstOrDefault(s => s.PropertyName == "Owner").REFSTR;
                        uniqueId = owner?.ToString() + "|" + monetaryType.REFSTR?.ToString() + "|" + currency?.ToString() + "|" + monetaryCodeId;
                        break;
                }

                // Every stored value with this key is collected.
                foreach (AlfaDataSetRow valueRow in existingValues.FindRowsByValue("UNIQUEID", uniqueId))
                {
                    result.Add(valueRow.Reference);
                }
            }
            // Active values are appended as returned.
            if (activeValues != null)
            {
                result.AddRange(activeValues);
            }
            return result;
        }

        /// <summary>
        /// Creates one budget value per non-empty bucket cell of each valid row. References come
        /// already resolved in the ExcelDataRow values. With isUpdate, instances take consecutive
        /// reserved IDs and are collected in insts for bulk insert; otherwise they are created
        /// through the context. A BusinessCase template sets Owner to the project's business case.
        /// </summary>
        private static void ProcessBudget(DCTCntx dctCntx, AlfaDataSetRowArray lsRows, ExcelInfo excelInfo, List<BudgetValueColInfo> colInfo, AlfaInstArray insts, int iStartId, bool insertCurrency, bool isUpdate)
        {
            // This method records its own "Create" entry.
            var statusDetails = new DCTStatusDetails();
            statusDetails.Operation = "Create";
            IAlfaContext aCntx = dctCntx.Cntx;
            var cls = aCntx.FindClassByName(dctCntx.rtDCT.Class);
            List<AlfaProperty> alfaProperties = dctCntx.oPropArray;
            int isValidIndex = excelInfo.dsExport.GetColIndex("IsValid");
            int isErrorMsgIndex = excelInfo.dsExport.GetColIndex("ErrorMsg");
            ExcelData excelData = excelInfo.ExcelData;

            // Rows are processed in order; each has its own try.
            foreach (AlfaDataSetRow row in lsRows)
            {
                AlfaInstance ai = null;
                // The parsed row with the same RowId carries the resolved reference values.
                ExcelDataRow excelRow = excelData.Rows.FirstOrDefault(s => s.RowId == row.RowID);
                try
                {
                    var hasError = false;
                    if (!row.GetBool(isValidIndex))
                    {
                        continue;
                    }

                    // One instance per bucket column with a non-empty cell.
                    foreach (BudgetValueColInfo bucketCol in colInfo)
                    {
                        var canSave = true;
                        // GetBudgetColInfo returns only columns with both flags set, so this check
                        // skips nothing for its lists.
                        if (!bucketCol.hasDCTColumn || !bucketCol.hasExcelColumn)
                        {
                            continue;
                        }
                        string cellValue = row.GetString(bucketCol.excelColIndex, false);
                        if (string.IsNullOrWhiteSpace(cellValue))
                        {
                            continue;
                        }

                        // In update mode each instance takes the next reserved ID; the reservation
                        // counted one ID per non-empty cell.
                        if (isUpdate)
                        {
                            ai = cls.CreateInstance(iStartId);
                            iStartId++;
                        }
                        else
                        {
                            ai = aCntx.CreateInstance(dctCntx.rtDCT.Class);
                        }

                        // Reference columns are copied to every bucket instance of the row, each
                        // with its back reference.
                        foreach (RuntimeDataCaptureTemplateDetails rtDCTD in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails)
                        {
                            AlfaProperty alfaProp = alfaProperties.FirstOrDefault(s => s.Name.Equals(rtDCTD.Property));
                            ExcelDataRowValue rowValue = excelRow.RowValues.FirstOrDefault(s => s.PropertyName == rtDCTD.Name);
                            // Only Reference-typed columns found in the sheet are applied.
                            if (rowValue.ColIndex >= 0 && rtDCTD.PropertyType == SupportedPropertyType.Reference)
                            {
                                AlfaReference refVal = AlfaReference.Empty;
                                if (!string.IsNullOrWhiteSpace(rowValue.ColumnValue))
                                {
                                    // Text present but no resolved reference marks the row invalid
                                    // and the instance unsaveable.
                                    if (AlfaReference.IsNullOrEmpty(rowValue.REFSTR))
                                    {
                                        hasError = true;
                                        canSave = false;
                                        row.Values[isValidIndex].Set(false);
                                        row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                    }
                                    else
                                    {
                                        refVal = rowValue.REFSTR;
                                        ai.PutValue(rtDCTD.Property, refVal);
                                        if (!DCTUtility.InsertBackReference(aCntx, alfaProp, refVal, ai.Reference))
                                        {
                                            hasError = true;
                                            row.Values[isValidIndex].Set(false);
                                            canSave = false;
                                            row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                        }
                                    }
                                }
                            }
                        }

                        // Fixed currency from the budget arguments when the sheet has no Currency
                        // column.
                        if (insertCurrency)
                        {
                            ai.PutValue("Currency", dctCntx.rtDCT.DCTARGS.Budget.CurrencyList.First());
                        }
                        // Every value carries the template's monetary code.
                        ai.PutValue("MonetaryCodeId", dctCntx.rtDCT.DCTARGS.Budget.MonetaryCodeId);

                        // Text that parses as a number is stored with the bucket's Year.
                        double value;
                        if (double.TryParse(cellValue, out value))
                        {
                            ai.PutValue("Year", bucketCol.Year);
                            ai.PutValue("Value", value);
                        }
                        else if (isUpdate)
                        {
                            //Read the raw cell value, as the view may be formatted
                            object rawValue = excelInfo.xls.GetCellValue(row.RowID + 2, bucketCol.excelColIndex + 1);
                            if (rawValue != null)
                            {
                                cellValue = rawValue.ToString();
                                double rawNumber;
                                if (double.TryParse(cellValue, out rawNumber))
                                {
                                    ai.PutValue("Year", bucketCol.Year);
                                    ai.PutValue("Value", rawNumber);
                                }
                                else
                                {
                                    canSave = false;
                                }
                            }
                            else
                            {
                                canSave = false;
                            }
                        }
                        else
                        {
                            canSave = false;
                        }

                        // BusinessCase values are owned by the project's business case rather than
                        // the project.
                        if (dctCntx.rtDCT.ProjectCostType == "BusinessCase")
                        {
                            ExcelDataRowValue projectValue = excelRow.RowValues.FirstOrDefault(s => s.PropertyName.Equals("Project"));
                            AlfaReference projectRef = AlfaReference.Empty;
                            if (!string.IsNullOrWhiteSpace(projectValue.ColumnValue))
                            {
                                if (AlfaReference.IsNullOrEmpty(projectValue.REFSTR))
                                {
                                    var projectColDef = dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(d => d.Name.Equals("Project"));
                                    hasError = true;
                                    canSave = false;
                                    row.Values[isValidIndex].Set(false);
                                    row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), projectColDef.Caption));
                                }
                                else
                                {
                                    projectRef = projectValue.REFSTR;
                                    // An existing business case is used; when the project has
                                    // none, BusinessCaseManager supplies one.
                                    AlfaReference businessCaseRef = aCntx.GetRefValue(projectRef, "BusinessCase");
                                    if (businessCaseRef.IsEmpty)
                                    {
                                        // The reference BusinessCaseManager returns for the
                                        // project becomes the owner.
                                        AlfaReference newBusinessCaseRef = BusinessCaseManager.GetBusinessCaseObject(dctCntx.Cntx, projectRef);
                                        ai.PutValue("Owner", newBusinessCaseRef);
                                    }
                                    else
                                    {
                                        ai.PutValue("Owner", businessCaseRef);
                                    }
                                }
                            }
                        }

                        // An unsaveable instance is removed from the transaction and the next
                        // bucket is tried.
                        if (!canSave)
                        {
                            aCntx.ModelSource.MemTransaction.DeleteInstance(ai);
                        }
                        else
                        {
                            // A saved instance after an error stops the row's remaining buckets.
                            if (hasError)
                            {
                                break;
                            }
                            if (isUpdate)
                            {
                                insts.Add(ai);
                            }
                            statusDetails.Objects.Add(ai.Reference);
                        }
                    }

                    // Rows without reference errors are re-marked valid, even if some cells failed
                    // to parse.
                    if (!hasError)
                    {
                        row.Values[isValidIndex].Set(true);
                    }
                }
                catch (Exception ex)
                {
                    // A failure deletes the instance being built and marks the row.
                    aCntx.ModelSource.MemTransaction.DeleteInstance(ai);
                    row.Values[isValidIndex].Set(false);
                    row.Values[isErrorMsgIndex].Set(ex.Message);
                    FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ex, AlfaExtensions.CORE), aCntx.LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }
            // Added after all rows so it lists every accepted value.
            excelInfo.StatusDetails.Add(statusDetails);
        }

        /// <summary>
        /// Same as ProcessBudget but per month column: each value gets the column's Date instead of
        /// a Year, and there is no BusinessCase owner step.
        /// </summary>
        private static void ProcessCashout(DCTCntx dctCntx, AlfaDataSetRowArray lsRows, ExcelInfo excelInfo, List<BudgetValueColInfo> colInfo, AlfaInstArray insts, int iStartId, bool insertCurrency, bool isUpdate)
        {
            var statusDetails = new DCTStatusDetails();
            statusDetails.Operation = "Create";
            IAlfaContext aCntx = dctCntx.Cntx;
            var cls = aCntx.FindClassByName(dctCntx.rtDCT.Class);
            List<AlfaProperty> alfaProperties = dctCntx.oPropArray;
            int isValidIndex = excelInfo.dsExport.GetColIndex("IsValid");
            int isErrorMsgIndex = excelInfo.dsExport.GetColIndex("ErrorMsg");
            ExcelData excelData = excelInfo.ExcelData;

            foreach (AlfaDataSetRow row in lsRows)
            {
                AlfaInstance ai = null;
                ExcelDataRow excelRow = excelData.Rows.FirstOrDefault(s => s.RowId == row.RowID);
                try
                {
                    var hasError = false;
                    if (!row.GetBool(isValidIndex))
                    {
                        continue;
                    }

                    // One instance per month column with a non-empty cell.
                    foreach (BudgetValueColInfo monthCol in colInfo)
                    {
                        var canSave = true;
                        if (!monthCol.hasDCTColumn || !monthCol.hasExcelColumn)
                        {
                            continue;
                        }
                        string cellValue = row.GetString(monthCol.excelColIndex, false);
                        if (string.IsNullOrWhiteSpace(cellValue))
                        {
                            continue;
                        }

                        // In update mode IDs come from the reserved block, one per cell.
                        if (isUpdate)
                        {
                            ai = cls.CreateInstance(iStartId);
                            iStartId++;
                        }
                        else
                        {
                            ai = aCntx.CreateInstance(dctCntx.rtDCT.Class);
                        }

                        foreach (RuntimeDataCaptureTemplateDetails rtDCTD in dctCntx.rtDCT.RuntimeDataCaptureTemplateDetails)
                        {
                            AlfaProperty alfaProp = alfaProperties.FirstOrDefault(s => s.Name.Equals(rtDCTD.Property));
                            ExcelDataRowValue rowValue = excelRow.RowValues.FirstOrDefault(s => s.PropertyName == rtDCTD.Name);
                            if (rowValue.ColIndex >= 0 && rtDCTD.PropertyType == SupportedPropertyType.Reference)
                            {
                                AlfaReference refVal = AlfaReference.Empty;
                                if (!string.IsNullOrWhiteSpace(rowValue.ColumnValue))
                                {
                                    if (AlfaReference.IsNullOrEmpty(rowValue.REFSTR))
                                    {
                                        hasError = true;
                                        canSave = false;
                                        row.Values[isValidIndex].Set(false);
                                        row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                    }
                                    else
                                    {
                                        refVal = rowValue.REFSTR;
                                        ai.PutValue(rtDCTD.Property, refVal);
                                        if (!DCTUtility.InsertBackReference(aCntx, alfaProp, refVal, ai.Reference))
                                        {
                                            hasError = true;
                                            row.Values[isValidIndex].Set(false);
                                            canSave = false;
                                            row.Values[isErrorMsgIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, dctCntx.pCultureInfo.LCID), rtDCTD.Caption));
                                        }
                                    }
                                }
                            }
                        }

                        if (insertCurrency)
                        {
                            ai.PutValue("Currency", dctCntx.rtDCT.DCTARGS.Budget.CurrencyList.First());
                        }
                        ai.PutValue("MonetaryCodeId", dctCntx.rtDCT.DCTARGS.Budget.MonetaryCodeId);

                        // Numeric text is stored with the month's date.
                        double value;
                        if (double.TryParse(cellValue, out value))
                        {
                            ai.PutValue("Date", monthCol.DateValue);
                            ai.PutValue("Value", value);
                        }
                        else if (isUpdate)
                        {
                            //Read the raw cell value, as the view may be formatted
                            object rawValue = excelInfo.xls.GetCellValue(row.RowID + 2, monthCol.excelColIndex + 1);
                            if (rawValue != null)
                            {
                                cellValue = rawValue.ToString();
                                double rawNumber;
                                if (double.TryParse(cellValue, out rawNumber))
                                {
                                    ai.PutValue("Date", monthCol.DateValue);
                                    ai.PutValue("Value", rawNumber);
                                }
                                else
                                {
                                    canSave = false;
                                }
                            }
                            else
                            {
                                canSave = false;
                            }
                        }
                        else
                        {
                            canSave = false;
                        }

                        // Unsaveable instances are removed; saved ones are counted and queued for
                        // bulk insert in update mode.
                        if (!canSave)
                        {
                            aCntx.ModelSource.MemTransaction.DeleteInstance(ai);
                        }
                        else
                        {
                            if (hasError)
                            {
                                break;
                            }
                            if (isUpdate)
                            {
                                insts.Add(ai);
                            }
                            statusDetails.Objects.Add(ai.Reference);
                        }
                    }

                    // Rows without reference errors are re-marked valid.
                    if (!hasError)
                    {
                        row.Values[isValidIndex].Set(true);
                    }
                }
                catch (Exception ex)
                {
                    aCntx.ModelSource.MemTransaction.DeleteInstance(ai);
                    row.Values[isValidIndex].Set(false);
                    row.Values[isErrorMsgIndex].Set(ex.Message);
                    FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ex, AlfaExtensions.CORE), aCntx.LogWriter, QuanoLix.AlfaLogEntryType.ERROR, null);
                }
            }
            excelInfo.StatusDetails.Add(statusDetails);
        }

        /// <summary>
        /// Builds the list of value columns. Non-cashout templates get one entry per bucket year
        /// from GetBuckets, matched to the template column named by that year; cashout templates
        /// get one entry per monthly bucket key of the fiscal year, parsed to a date and matched to
        /// the column named by the key. Only entries with both a template column and a sheet column
        /// are returned.
        /// </summary>
        private static List<BudgetValueColInfo> GetBudgetColInfo(DCTCntx dctCntx, ExcelInfo excelInfo)
        {
            List<BudgetValueColInfo> colInfos = new List<BudgetValueColInfo>();
            RuntimeDataCaptureTemplate rtDCT = dctCntx.rtDCT;
            bool isCashout = "CashoutPlanning".Equals(rtDCT.ProjectCostType);

            // Bucket years: a year N matches the template column whose Name equals N.ToString().
            if (!isCashout)
            {
                // Buckets come from the budget arguments through DCTUtility.
                foreach (int bucket in DCTUtility.GetBuckets(dctCntx.Cntx, rtDCT.DCTARGS.Budget))
                {
                    var colInfo = new BudgetValueColInfo();
                    colInfo.Year = bucket;
                    // Column names are the year as text.
                    var colDef = rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(s => s.Name.Equals(bucket.ToString()));
                    if (colDef != null)
                    {
                        colInfo.hasDCTColumn = true;
                        int colIndex = excelInfo.dsExport.GetColIndex(colDef.Caption);
                        if (colIndex >= 0)
                        {
                            colInfo.excelColIndex = colIndex;
                            colInfo.hasExcelColumn = true;
                            colInfo.ColumnName = colDef.Caption;
                            colInfos.Add(colInfo);
                        }
                    }
                }
            }

            // Monthly buckets follow the fiscal year start from the monetary definition.
            if (isCashout)
            {
                MonetaryManagerDef monetaryDef = MonetaryManagerDef.GetDefinition(dctCntx.Cntx);
                // The keys are date strings naming the monthly bucket columns.
                foreach (string bucket in Budget.GetMonthlyBucketProperties(rtDCT.FiscalYear, monetaryDef.FiscalYearDef.Month, monetaryDef.FiscalYearDef.Day).Keys)
                {
                    var colInfo = new BudgetValueColInfo();
                    // DateTime.Parse turns the key into the month's date, and its year is stored
                    // too.
                    colInfo.DateValue = DateTime.Parse(bucket);
                    colInfo.Year = colInfo.DateValue.Year;
                    var colDef = rtDCT.RuntimeDataCaptureTemplateDetails.FirstOrDefault(s => s.Name.Equals(bucket.ToString()));
                    if (colDef != null)
                    {
                        colInfo.hasDCTColumn = true;
                        int colIndex = excelInfo.dsExport.GetColIndex(colDef.Caption);
                        if (colIndex >= 0)
                        {
                            colInfo.excelColIndex = colIndex;
                            colInfo.hasExcelColumn = true;
                            colInfo.ColumnName = colDef.Caption;
                            colInfos.Add(colInfo);
                        }
                    }
                }
            }
            // Every returned entry has hasDCTColumn and hasExcelColumn true and a valid column
            // index.
            return colInfos;
        }

        /// <summary>
        /// Returns true when the reference is loaded in the context or stored in the database;
        /// otherwise marks the row invalid with InvalidRefValue formatted with the column caption
        /// and returns false.
        /// </summary>
        private static bool IsReferenceExist(IAlfaContext aCntx, AlfaReference alfaReference, AlfaDataSetRow row, int valColIndex, int msgColIndex, int langId, string caption)
        {
            // The in-memory check comes first, so instances created earlier in the same import
            // count as existing.
            if (aCntx.GetInstance(alfaReference) == null && !aCntx.ModelSource.IsInstanceInDatabase(alfaReference, null))
            {
                row.Values[valColIndex].Set(false);
                row.Values[msgColIndex].Set(String.Format(ExtensionsTr.Tr(DCTErrorMsg.InvalidRefValue, langId), caption));
                return false;
            }
            return true;
        }
    }
}
