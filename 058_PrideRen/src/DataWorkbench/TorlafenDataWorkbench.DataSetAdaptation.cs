/*
 * Turns a flat input data set, where several rows can share one object reference and carry
 * parallel multi-value lists for roles, generic attributes and indicators, into the workbench grid
 * data set. The result has one row per distinct reference and one string-typed column per visible
 * column property, with the real value type kept as a column subtype. AdaptDataSetToDWB builds the
 * column header first, then folds the input rows into output rows through a reference-to-row map.
 * Helper methods resolve the main class and sub-entry class names and store or clear the visible
 * columns in the configuration, either for the main class or per class. CreateTableDataSet then
 * sets display flags and cell info through the edition manager, sets up editing, and only at the
 * end attaches the data set to the presentation object.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation.DataTableObjects;

using Newtonsoft.Json;
using System.IO.Compression;
using System.Security.Cryptography;
using MibeNor.Model.Configuration;

namespace PrideRen.DataWorkbench
{
    public partial class AlfaDataWorkbench
    {
        /// <summary>
        /// Builds the output in two passes over the same visible column list. The first pass
        /// creates one column per property, keyed "ClassName.Name" or, for workbench config
        /// properties, "ClassAlias.Name". The second pass walks the input rows. Input rows are
        /// grouped by the reference in the "REFSTR"+refColSuffix column, so rows that repeat a
        /// reference add cells to the same output row. Rows without a reference add nothing. The
        /// returned set gets MS as its ModelSource.
        /// </summary>
        public AlfaDataSet AdaptDataSetToDWB(AlfaDataSet dsInput, string classStereotypeName = "")
        {
            // An empty name falls back to the main class name. The name picks which role and
            // indicator entries supply display names for RoleType and Indicator columns.
            if (string.IsNullOrEmpty(classStereotypeName))
            {
                classStereotypeName = Def.ClassName;
            }
            // These three suffixes are appended to a property's TechName (or to fixed names such
            // as GA_NAME) to form the input column names for translated text, rich text and
            // reference strings.
            string sRefParamSep = DataTableObjects.trColSuffix;
            string sRichTextSuffix = DataTableObjects.richTextColSuffix;
            string sRefCSuffix = DataTableObjects.refColSuffix;
            AlfaQueryPropArray colProps = GetVisibleColumnsByCurrentPerspective();
            AlfaClass aClass = GetClass();
            string aStereotype = GetStereotype();
            // Can be null. The generic attribute lookup below checks for that before using it.
            var genericAttributes = GetAvailableGenericAttributes();
            // Class lookups by ClassId are cached for the whole call, so MS.FindClassById runs
            // once per distinct class id, even when it returns null.
            var cachedClasses = new Dictionary<int, AlfaClass>();

            Dictionary<string, int> colMap;
            // Maps each object reference to the output row made for it. A later input row with the
            // same reference finds that row here instead of creating a second one.
            var refLoadedRows = new Dictionary<AlfaReference, AlfaDataSetRow>();
            AlfaDataSet ds = new AlfaDataSet();

            // Rich text is written under the server default culture and the client data culture.
            // If the client culture is not among the known cultures, the server default is used
            // for both.
            AlfaMMCulture srvCult = MS.MultiCultureManager.DefaultCulture;
            AlfaMMCulture clientAlfaCulture = MS.MultiCultureManager.MMCultures.Find(MS.DataCulture);
            if (clientAlfaCulture == null) { clientAlfaCulture = srvCult; }
            double qualityPerfMeasureNetTime;

            var tempTime = DateTime.UtcNow;
            //show the columns of the grid with its correct names and set her ids properly:

            Dictionary<string, int> colFilledWithEmpty;
            qualityPerfMeasureNetTime = (DateTime.UtcNow - tempTime).TotalSeconds;
            colMap = new Dictionary<string, int>();
            // Records which optional translation columns exist in the input. The stored value is
            // always 1, and only the key's presence is tested later, through TryGetValue and a >
            // -1 check.
            colFilledWithEmpty = new Dictionary<string, int>();
            ds.Info = new AlfaDataSetInfo();
            // Every property adds exactly one column, so idx ends up equal to i. If two properties
            // produce the same key, colMap keeps the later index.
            int idx = -1;
            for (int i = 0; i < colProps.Count; i++)
            {
                AlfaQueryProperty prop = colProps[i];
                string key = prop.ClassName + "." + prop.Name;
                var wbProp = prop as AlfaDataWorkbencConfigProperty;

                // Config properties use the class alias so that the same property shown for two
                // aliased classes gets two distinct keys.
                if (wbProp != null)//GenericAttribute
                {
                    key = wbProp.ClassAlias + "." + wbProp.Name;
                }

                // Every column is created as String. Its real type is recorded separately through
                // SetDWBColSubType, and the row pass stores typed AlfaValue objects in the cells.
                ds.AddColumn(key, AlfaValueType.String, false);
                idx++;

                colMap[key] = idx;
                // Starts with the property's own show name. The RoleType, GenericAttribute and
                // Indicator branches may replace it.
                AlfaDataSetColInfo colInfo = ds.Info.CreateColInfo(prop.ShowName, idx);
                AlfaValueType defaultDataSetColType = AlfaValueType.String;
                // Any prop.Type value other than these four leaves the column string-typed with
                // its default caption. Such a column also gets no cell values in the row pass.
                switch (prop.Type)
                {
                    case "Property":
                        AlfaProperty prp = prop.GetProperty(MS);
                        if (prp != null)
                        {
                            // For String and Text properties, the translation column
                            // TechName+trColSuffix is marked only if the input actually has it.
                            // The row pass reads a translated value only for marked columns.
                            if (prp.Type == AlfaValueType.String || prp.Type == AlfaValueType.Text)
                            {
                                string valriableColSUffixName = prp.TechName + sRefParamSep;
                                if (dsInput.GetColIndex(valriableColSUffixName) > -1)
                                {
                                    colFilledWithEmpty[valriableColSUffixName] = 1;
                                }
                                // The rich-text translation column is checked only when the class
                                // reports rich text for this property. This matches the row pass,
                                // which reads rich text under the same condition.
                                if (prp.Type == AlfaValueType.Text &&
                                    aClass.GetEffectiveHasRichText(prp))
                                {
                                    valriableColSUffixName = prp.TechName + sRichTextSuffix + sRefParamSep;

                                    if (dsInput.GetColIndex(valriableColSUffixName) > -1)
                                    {
                                        colFilledWithEmpty[valriableColSUffixName] = 1;
                                    }
                                }
                            }

                            // Boolean columns carry the Integer subtype. Any other non-string type
                            // is recorded as itself, and String needs no subtype call.
                            if (prp.Type == AlfaValueType.Boolean)
                            {
                                ds.SetDWBColSubType(key, AlfaValueType.Integer);
                            }
                            else if (prp.Type != defaultDataSetColType)
                            {
                                ds.SetDWBColSubType(key, prp.Type);
                            }
                        }
                        break;

                    case "RoleType":
                        // Role columns hold reference-image values, which the row pass fills from
                        // the responsible lists.
                        ds.SetDWBColSubType(key, AlfaValueType.RefImageArray);
                        // The caption comes from the role entries registered for
                        // classStereotypeName, matched by property name. If there is no entry or
                        // no match, prop.ShowName stays.
                        if (_rolesAndIndicatorsEntries.Value.TryGetValue(classStereotypeName, out var colRoleTypeProps))
                        {
                            AlfaQueryProperty colProp = colRoleTypeProps.FindByName(prop.Name);
                            if (colProp != null)
                            {
                                colInfo.ShowName = colProp.ShowName;
                            }
                        }

                        break;

                    case "GenericAttribute":
                        string sRefParamSepRows = "GA_NAME" + sRefParamSep;
                        if (dsInput.GetColIndex(sRefParamSepRows) > -1)
                        {
                            colFilledWithEmpty[sRefParamSepRows] = 1;
                        }
                        // This is a hard cast, so a GenericAttribute column whose property is not
                        // an AlfaDataWorkbencConfigProperty throws InvalidCastException here.
                        var wbProp1 = (AlfaDataWorkbencConfigProperty)prop;
                        // Lookup chain: attribute name, then per-stereotype entries, then the
                        // entry for the workbench's own stereotype. If any level is missing, the
                        // column keeps the String type.
                        if (genericAttributes != null && genericAttributes.TryGetValue(wbProp1.GenericAttributeName, out var genericAttribute) && genericAttribute != null && genericAttribute.TryGetValue(aStereotype, out var gaByStereotype))
                        {
                            AttributeType type = gaByStereotype.Type;
                            // Maps AttributeType to AlfaValueType by enum name through ToString
                            // and TryParse. Only names that exist in both enums take effect.
                            // String and the zero value are skipped because String is already the
                            // column's base type.
                            if (Enum.TryParse(type.ToString(), out AlfaValueType aType) && aType != AlfaValueType.String && aType != 0)
                            {
                                ds.SetDWBColSubType(key, aType);
                            }
                            // An Indicator attribute marks the column info subtype, whether or not
                            // its name also parsed as a value type above.
                            if (gaByStereotype.Type == AttributeType.Indicator)
                            {                               
                                colInfo.SubType = AlfaDataSetColSubType.Indicator;
                            }
                        }
                        var wbProp2 = (AlfaDataWorkbencConfigProperty)prop;
                        string code = wbProp2.GenericAttributeName;
                        // The caption is always replaced with the current name for the attribute
                        // code, even when the type lookup above found nothing.
                        string realName = GetCurrentGenericAttributeName(code);
                        colInfo.ShowName = realName;
                        break;

                    case "Indicator":
                        if (_rolesAndIndicatorsEntries.Value.TryGetValue(classStereotypeName, out var colIndicatorProps))
                        {
                            AlfaQueryProperty colProp = colIndicatorProps.FindByName(prop.Name);
                            if (colProp != null)
                            {
                                string colShowName = colProp.ShowName;
                                // The registered caption is split on "/". For "A/B/C" the column
                                // shows "B", for "A" it shows "A". The full unsplit text becomes
                                // the hint in both cases.
                                AlfaStrArray ar = new AlfaStrArray(colShowName, "/");
                                if (ar.Count > 1)
                                {
                                    colInfo.ShowName = ar[1];
                                }
                                else
                                {
                                    colInfo.ShowName = ar[0];
                                }
                                colInfo.Hint = colShowName;
                            }
                        }
                        break;
                }
            }

            qualityPerfMeasureNetTime = (DateTime.UtcNow - tempTime).TotalSeconds;
            tempTime = DateTime.UtcNow;

            //Completeness process:
            var refParamSepColCell = new Dictionary<string, int>();

            // When dsInput is null, the null-conditional Count makes the comparison false, and the
            // loop runs zero times.
            for (int rowIndex = 0; rowIndex < dsInput?.Count; rowIndex++)
            {
                // True only for the input row that created the output row. Property columns are
                // filled only from that row, so later rows with the same reference never overwrite
                // them.
                bool bCreatedByDataloss = false;
                AlfaDataSetRow row = dsInput[rowIndex];
                // If the column is missing or the reference is empty, destRow stays null. That
                // input row then sets neither the stereotype nor any cell.
                int iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, "REFSTR" + sRefCSuffix);
                AlfaReference objRef = null;
                if (iMainClassIdCol >= 0)
                {
                    objRef = row.GetReference(iMainClassIdCol);
                }

                AlfaDataSetRow destRow = null;
                // On a hit, TryGetValue places the existing output row in destRow, so the row is
                // reused without being created again.
                if (!AlfaReference.IsNullOrEmpty(objRef) && !refLoadedRows.TryGetValue(objRef, out destRow))
                {
                    destRow = ds.AddEmptyRow();
                    destRow.Reference = objRef;
                    bCreatedByDataloss = true;
                    refLoadedRows.Add(objRef, destRow);

                }

                //Only apply stereotype to main row:
                string sStereotype = "";
                // iMainClassIdCol is reused from here on as a temporary holder for whatever input
                // column index was just looked up.
                iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, "INST_STEREOTYPE");
                if (iMainClassIdCol >= 0)
                {
                    sStereotype = row.GetString(iMainClassIdCol, true);
                }
                // The stereotype index comes from the instance's own class, found through the
                // reference's ClassId, not from the workbench class. Any input row for the
                // reference with a non-empty INST_STEREOTYPE sets it, so the last such row wins.
                if (!string.IsNullOrEmpty(sStereotype) && (!AlfaReference.IsNullOrEmpty(objRef)))
                {
                    if (!cachedClasses.TryGetValue(objRef.ClassId, out var instanceClass))
                    {
                        instanceClass = MS.FindClassById(objRef.ClassId);
                        cachedClasses[objRef.ClassId] = instanceClass;
                    }
                    if (instanceClass != null)
                    {
                        destRow.Stereotype = instanceClass.GetStereotypeIndex(sStereotype);
                    }
                }
                // Rebuilds the keys from the same property list, in the same order as the header
                // loop, so every key is found in colMap.
                for (int colIndex = 0; colIndex < colProps.Count; colIndex++)
                {
                    AlfaQueryProperty prop = colProps[colIndex];
                    string key = prop.ClassName + "." + prop.Name;
                    var wbProp = prop as AlfaDataWorkbencConfigProperty;
                    if (wbProp != null)//GenericAttribute
                    {
                        key = wbProp.ClassAlias + "." + wbProp.Name;
                    }

                    // A null destRow means the input row had no reference, so none of its columns
                    // are written.
                    if (colMap[key] >= 0 && destRow != null)
                    {
                        switch (prop.Type)
                        {
                            case "Property":
                                if (bCreatedByDataloss)
                                {
                                    AlfaProperty prp = prop.GetProperty(MS);
                                    if (prp != null)
                                    {
                                        // Email and Url values come from the column named exactly
                                        // TechName. An empty or missing value leaves the cell
                                        // unset.
                                        if (prp.Type == AlfaValueType.Email)
                                        {
                                            string emailData = "";
                                            iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, prp.TechName);
                                            if (iMainClassIdCol >= 0)
                                            {
                                                emailData = row.GetString(iMainClassIdCol, true);
                                            }
                                            if (!string.IsNullOrEmpty(emailData))
                                            {
                                                AlfaEmailValue emaV = new AlfaEmailValue();

                                                emaV.Datum = emailData;
                                                destRow.Values[colMap[key]] = emaV;
                                            }
                                        }
                                        else if (prp.Type == AlfaValueType.Url)
                                        {
                                            string urlData = "";
                                            iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, prp.TechName);
                                            if (iMainClassIdCol >= 0)
                                            {
                                                urlData = row.GetString(iMainClassIdCol, true);
                                            }
                                            if (!string.IsNullOrEmpty(urlData))
                                            {
                                                AlfaStrArray arrUrlData = null;
                                                // Lines are split on "\r\n" when present, otherwise
                                                // on "\n". With two lines, they become the two
                                                // AlfaUri arguments in order. With one line, the
                                                // first argument is empty. With three or more lines,
                                                // Datum is not set, but the empty AlfaUrlValue is
                                                // still stored.
                                                if (urlData.Contains("\r\n"))
                                                {
                                                    arrUrlData = new AlfaStrArray(urlData, "\r\n");
                                                }
                                                else
                                                {
                                                    arrUrlData = new AlfaStrArray(urlData, "\n");
                                                }

                                                AlfaUrlValue urlV = new AlfaUrlValue();

                                                if (arrUrlData.Count == 2)
                                                {
                                                    urlV.Datum = new AlfaUri(arrUrlData[0], arrUrlData[1]);
                                                }
                                                else if (arrUrlData.Count == 1)
                                                {
                                                    urlV.Datum = new AlfaUri("", arrUrlData[0]);
                                                }
                                                destRow.Values[colMap[key]] = urlV;
                                            }
                                        }
                                        else if (prp.Type == AlfaValueType.String)
                                        {
                                            AlfaStrValue strV = null;
                                            string strData = "";
                                            iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, prp.TechName);
                                            if (iMainClassIdCol >= 0)
                                            {
                                                strData = row.GetString(iMainClassIdCol, true);
                                            }
                                            int isTranslated = -1;
                                            string strTrColTName = prp.TechName + sRefParamSep;

                                            // On a miss, TryGetValue writes 0, which would pass
                                            // the > -1 test. The reset to -1 is what keeps a
                                            // missing translation column from being read.
                                            if (!colFilledWithEmpty.TryGetValue(strTrColTName, out isTranslated))
                                            {
                                                isTranslated = -1;
                                            }
                                            string strTrData = "";
                                            if (isTranslated > -1)
                                            {
                                                iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, strTrColTName);
                                                if (iMainClassIdCol >= 0)
                                                {
                                                    strTrData = row.GetString(iMainClassIdCol, true);
                                                }

                                                // With a translation column, the string value
                                                // carries both the base and translated text. Without
                                                // one, it carries the base text only.
                                                strV = new AlfaStrValue(strData, strTrData);
                                            }
                                            else
                                            {
                                                strV = new AlfaStrValue(strData);
                                            }
                                            destRow.Values[colMap[key]] = strV;
                                        }
                                        else if (prp.Type == AlfaValueType.Text)
                                        {
                                            // For Text properties, a cell is written only inside
                                            // the rich-text branch. If the class reports no rich
                                            // text for the property, or the rich-text column is
                                            // empty, the cell stays unset even when plain text was
                                            // read.
                                            string strData = "";
                                            iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, prp.TechName);
                                            if (iMainClassIdCol >= 0)
                                            {
                                                strData = row.GetString(iMainClassIdCol, true);
                                            }

                                            int isTranslated = -1;
                                            string strTrColTName = prp.TechName + sRefParamSep;
                                            if (!colFilledWithEmpty.TryGetValue(strTrColTName, out isTranslated))
                                            {
                                                isTranslated = -1;
                                            }
                                            string strTrData = "";
                                            if (isTranslated > -1)
                                            {
                                                iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, strTrColTName);
                                                if (iMainClassIdCol >= 0)
                                                {
                                                    strTrData = row.GetString(iMainClassIdCol, true);
                                                }
                                            }
                                            // Rich text is read from TechName+richTextColSuffix,
                                            // and its translation from
                                            // TechName+richTextColSuffix+trColSuffix, if that
                                            // column was marked in the header loop.
                                            if (aClass.GetEffectiveHasRichText(prp))
                                            {

                                                string richTextColName = prp.TechName + sRichTextSuffix;
                                                string richTextData = "";
                                                iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, richTextColName);
                                                if (iMainClassIdCol >= 0)
                                                {
                                                    richTextData = row.GetString(iMainClassIdCol, true);
                                                }
                                                string richTextTrData = "";
                                                isTranslated = -1;
                                                strTrColTName = prp.TechName + sRichTextSuffix + sRefParamSep;
                                                if (!colFilledWithEmpty.TryGetValue(strTrColTName, out isTranslated))
                                                {
                                                    isTranslated = -1;
                                                }
                                                if (isTranslated > -1)
                                                {
                                                    iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, strTrColTName);
                                                    if (iMainClassIdCol >= 0)
                                                    {
                                                        richTextTrData = row.GetString(iMainClassIdCol, true);
                                                    }

                                                    if (!string.IsNullOrEmpty(richTextData))
                                                    {
                                                        // Base rich text is stored under the server base
                                                        // culture, and translated rich text under the client
                                                        // base culture. Both calls pass the server base
                                                        // culture as the last argument.
                                                        AlfaTextValue theRszStrV = new AlfaTextValue(strData, strTrData);
                                                        theRszStrV.PutRichTextTrValue(richTextData, srvCult.BaseCulture, srvCult.BaseCulture);
                                                        theRszStrV.PutRichTextTrValue(richTextTrData, clientAlfaCulture.BaseCulture, srvCult.BaseCulture);
                                                        destRow.Values[colMap[key]] = theRszStrV;
                                                    }
                                                }
                                                else
                                                {
                                                    if (!string.IsNullOrEmpty(richTextData))
                                                    {
                                                        // Without a translation column, the single rich-text
                                                        // value is stored under the client base culture.
                                                        AlfaTextValue theRszStrV = new AlfaTextValue(strData);
                                                        theRszStrV.PutRichTextTrValue(richTextData, clientAlfaCulture.BaseCulture, srvCult.BaseCulture);
                                                        destRow.Values[colMap[key]] = theRszStrV;
                                                    }
                                                }
                                            }
                                        }
                                        else if (prp.Type == AlfaValueType.ReferenceArray)
                                        {
                                            string sRelatedReferencesColName = prp.TechName + sRefCSuffix;
                                            string sRelatedReferencesPropName = prp.TechName;
                                            string sRelatedReference = "";
                                            iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, sRelatedReferencesColName);
                                            if (iMainClassIdCol >= 0)
                                            {
                                                sRelatedReference = row.GetString(iMainClassIdCol, true);
                                            }
                                            if (!string.IsNullOrEmpty(sRelatedReference))
                                            {
                                                AlfaRefCValue objTAAV = new AlfaRefCValue();
                                                // The reference column holds one reference per
                                                // "\r\n" line, and blank lines are skipped. For
                                                // example, three lines with an empty middle line
                                                // produce a value with two references.
                                                AlfaStrArray pdList = new AlfaStrArray(sRelatedReference, "\r\n");
                                                for (int pdListIdx = 0; pdListIdx < pdList.Count; pdListIdx++)
                                                {
                                                    string sRelatedObjSSId = pdList[pdListIdx];

                                                    if (!string.IsNullOrEmpty(sRelatedObjSSId))
                                                    {
                                                        AlfaReference objAReference = new AlfaReference(sRelatedObjSSId);
                                                        objTAAV.Add(objAReference);
                                                    }
                                                }
                                                destRow.Values[colMap[key]] = objTAAV;
                                            }

                                        }
                                        else if (prp.Type == AlfaValueType.Reference)
                                        {
                                            string sRelatedReferenceColName = prp.TechName + sRefCSuffix;
                                            string sRelatedReferencePropName = prp.TechName;
                                            string sRelatedReference = "";
                                            iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, sRelatedReferenceColName);
                                            if (iMainClassIdCol >= 0)
                                            {
                                                sRelatedReference = row.GetString(iMainClassIdCol, true);
                                            }

                                            if (!string.IsNullOrEmpty(sRelatedReference))
                                            {
                                                // A single reference is built from the whole column
                                                // string, without splitting it into lines.
                                                AlfaReference aRelatedReference = new AlfaReference(sRelatedReference);

                                                AlfaRefValue aRef = new AlfaRefValue();
                                                aRef.Datum = aRelatedReference;
                                                destRow.Values[colMap[key]] = aRef;
                                            }
                                        }
                                        else
                                        {
                                            // For any other type, the input AlfaValue object is
                                            // stored as it is. If the TechName column is missing,
                                            // null is stored.
                                            AlfaValue val = null;
                                            iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, prp.TechName);
                                            if (iMainClassIdCol >= 0)
                                            {
                                                val = row.Values[iMainClassIdCol];
                                            }
                                            destRow.Values[colMap[key]] = val;
                                        }
                                    }
                                }
                                break;

                            case "RoleType":
                                // An input row can carry several role assignments as parallel
                                // lists separated by MULTIVALUESEP: role names in ROLENAME,
                                // reference strings in RESPONSIBLE+refColSuffix, and display texts
                                // in RESPONSIBLE. Position j in each list belongs to the same
                                // role.
                                string sRefRoleRelNameColName = "ROLENAME";
                                string sRefRoleRelValuesColName = "RESPONSIBLE" + sRefCSuffix;
                                string sInstNameColName = "RESPONSIBLE";

                                string sRestrRoleNames = "";
                                iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, sRefRoleRelNameColName);
                                if (iMainClassIdCol >= 0)
                                {
                                    sRestrRoleNames = row.GetString(iMainClassIdCol, true);
                                }
                                AlfaStrArray arrRRRealNames = new AlfaStrArray(sRestrRoleNames, DataTableObjects.MULTIVALUESEP);
                                for (int j = 0; j < arrRRRealNames.Count; j++)
                                {
                                    sRestrRoleNames = arrRRRealNames[j];
                                    // Only the entry whose role name equals this column's property
                                    // name is used. For example, if ROLENAME holds two entries and
                                    // the second matches, entry 1 of the other two lists is read.
                                    if (sRestrRoleNames == prop.Name)
                                    {
                                        string sRelResponsibles = "";
                                        iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, sRefRoleRelValuesColName);
                                        if (iMainClassIdCol >= 0)
                                        {
                                            sRelResponsibles = row.GetString(iMainClassIdCol, true);
                                        }

                                        string sRolInstByRelNames = "";
                                        iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, sInstNameColName);
                                        if (iMainClassIdCol >= 0)
                                        {
                                            sRolInstByRelNames = row.GetString(iMainClassIdCol, true);
                                        }

                                        if (!string.IsNullOrEmpty(sRelResponsibles))
                                        {
                                            AlfaStrArray arrRelResponsibles = new AlfaStrArray(sRelResponsibles, DataTableObjects.MULTIVALUESEP);

                                            // If the responsible list has no entry at position j,
                                            // the cell is left untouched. A missing name entry
                                            // only leaves the image text empty.
                                            if (arrRelResponsibles.Count > j)
                                            {
                                                sRelResponsibles = arrRelResponsibles[j];
                                                AlfaStrArray arrRolInstByRelNames = new AlfaStrArray(sRolInstByRelNames, DataTableObjects.MULTIVALUESEP);
                                                if (arrRolInstByRelNames.Count > j)
                                                {
                                                    sRolInstByRelNames = arrRolInstByRelNames[j];
                                                }
                                                else
                                                {
                                                    sRolInstByRelNames = "";
                                                }

                                                AlfaRefImageValue traiv = new AlfaRefImageValue();
                                                List<AlfaRefImage> objList = new List<AlfaRefImage>();
                                                // Each "\r\n" line of the responsible entry is one
                                                // reference. It is paired with the line at the same
                                                // position of the name entry, or with an empty text
                                                // if that line is missing.
                                                AlfaStrArray arr1 = new AlfaStrArray(sRelResponsibles, "\r\n");
                                                for (int i = 0; i < arr1.Count; i++)
                                                {
                                                    AlfaStrArray arr2 = new AlfaStrArray(sRolInstByRelNames, "\r\n");
                                                    if (!string.IsNullOrEmpty(arr1[i]))
                                                    {
                                                        AlfaReference arrReference = new AlfaReference(arr1[i]);
                                                        string sRolInstByRelName = "";
                                                        if (arr2.Count > i)
                                                        {
                                                            sRolInstByRelName = arr2[i];
                                                        }

                                                        AlfaRefImage refImg = new AlfaRefImage(arrReference);

                                                        refImg.Image = sRolInstByRelName;
                                                        objList.Add(refImg);
                                                        // Datum is overwritten on every line, so the cell
                                                        // value ends up holding the last reference image.
                                                        // The full list goes to the cell info Tag.
                                                        traiv.Datum = refImg;
                                                    }
                                                }
                                                // A later match, whether from a repeated role name
                                                // or from another input row with the same reference,
                                                // overwrites both the value and the Tag.
                                                destRow.Values[colMap[key]] = traiv;
                                                destRow.GetOrCreateCellInfo(colMap[key]).Tag = objList;
                                            }
                                        }
                                    }
                                }
                                break;

                            case "GenericAttribute":
                                // GA_NAME lists the attribute names of this input row. The entry
                                // at position i selects entry i of GA_REFSTR+refColSuffix, whose
                                // reference goes into the cell info, and entry i of GA_A_VALUE,
                                // whose text becomes the cell value.
                                string sRefParamSepColName = "GA_NAME";
                                string sRefParamSepPropName = "";
                                iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, sRefParamSepColName);
                                if (iMainClassIdCol >= 0)
                                {
                                    sRefParamSepPropName = row.GetString(iMainClassIdCol, true);
                                }
                                AlfaStrArray arrGAName = new AlfaStrArray(sRefParamSepPropName, DataTableObjects.MULTIVALUESEP);
                                for (int i = 0; i < arrGAName.Count; i++)
                                {
                                    sRefParamSepPropName = arrGAName[i];

                                    var wbProp1 = (AlfaDataWorkbencConfigProperty)prop;
                                    if (wbProp1 != null && sRefParamSepPropName == wbProp1.GenericAttributeName)
                                    {
                                        string sColName = "GA_REFSTR" + sRefCSuffix;
                                        string sEnumValues = "";
                                        iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, sColName);
                                        if (iMainClassIdCol >= 0)
                                        {
                                            sEnumValues = row.GetString(iMainClassIdCol, true);
                                        }

                                        // A missing or empty reference entry at position i skips
                                        // the cell entirely, so no value is stored without a
                                        // reference.
                                        AlfaStrArray arrSV = new AlfaStrArray(sEnumValues, DataTableObjects.MULTIVALUESEP);
                                        if (arrSV.Count > i)
                                        {
                                            sEnumValues = arrSV[i];
                                        }
                                        else
                                        {
                                            sEnumValues = "";
                                        }

                                        if (!string.IsNullOrEmpty(sEnumValues))
                                        {
                                            destRow.GetOrCreateCellInfo(colMap[key]).Reference = new AlfaReference(sEnumValues);
                                            string strValue = "";
                                            iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, "GA_A_VALUE");
                                            if (iMainClassIdCol >= 0)
                                            {
                                                strValue = row.GetString(iMainClassIdCol, true);
                                            }
                                            // A missing value entry at position i stores an empty
                                            // string value, while the reference is still set.
                                            AlfaStrArray values = new AlfaStrArray(strValue, DataTableObjects.MULTIVALUESEP);
                                            if (values.Count > i)
                                            {
                                                strValue = values[i];
                                            }
                                            else
                                            {
                                                strValue = "";
                                            }
                                            AlfaStrValue strV = new AlfaStrValue(strValue);
                                            destRow.Values[colMap[key]] = strV;
                                        }
                                    }
                                }
                                break;

                            case "Indicator":
                                {
                                    // I_REFSTR+refColSuffix lists indicator references. Entry i is
                                    // used only if it is a non-empty reference and entry i of
                                    // I_COMBINED_IT_NAME equals this column's property name.
                                    AlfaReference objectGAReference = AlfaReference.Empty;
                                    string sObjectColName = "I_REFSTR" + sRefCSuffix;
                                    string sObjectGARefParamNamesValue = "";
                                    iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, sObjectColName);
                                    if (iMainClassIdCol >= 0)
                                    {
                                        sObjectGARefParamNamesValue = row.GetString(iMainClassIdCol, true);
                                    }

                                    AlfaStrArray objectValuesList = new AlfaStrArray(sObjectGARefParamNamesValue, DataTableObjects.MULTIVALUESEP);
                                    for (int i = 0; i < objectValuesList.Count; i++)
                                    {
                                        sObjectGARefParamNamesValue = objectValuesList[i];
                                        objectGAReference = new AlfaReference(sObjectGARefParamNamesValue);
                                        if (!AlfaReference.IsNullOrEmpty(objectGAReference))
                                        {
                                            string sObjectGARefParamNames = "";
                                            // If the name list is shorter than the reference list,
                                            // the name counts as empty and never matches a column.
                                            iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, "I_COMBINED_IT_NAME");
                                            if (iMainClassIdCol >= 0)
                                            {
                                                sObjectGARefParamNames = row.GetString(iMainClassIdCol, true);
                                            }

                                            AlfaStrArray objNames = new AlfaStrArray(sObjectGARefParamNames, DataTableObjects.MULTIVALUESEP);
                                            if (objNames.Count > i)
                                            {
                                                sObjectGARefParamNames = objNames[i];
                                            }
                                            else
                                            {
                                                sObjectGARefParamNames = "";
                                            }
                                            if (sObjectGARefParamNames == prop.Name)
                                            {
                                                destRow.GetOrCreateCellInfo(colMap[key]).Reference = new AlfaReference(objectGAReference);
                                                string objectGAReferenceValue = "";
                                                // The semantic value and its translation are taken
                                                // from entry i of I_SEMANTICVALUE and
                                                // I_SEMANTICVALUE_TR. A missing entry becomes an
                                                // empty string.
                                                iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, "I_SEMANTICVALUE");
                                                if (iMainClassIdCol >= 0)
                                                {
                                                    objectGAReferenceValue = row.GetString(iMainClassIdCol, true);
                                                }
                                                AlfaStrArray objectGAReferenceValueList = new AlfaStrArray(objectGAReferenceValue, DataTableObjects.MULTIVALUESEP);
                                                if (objectGAReferenceValueList.Count > i)
                                                {
                                                    objectGAReferenceValue = objectGAReferenceValueList[i];
                                                }
                                                else
                                                {
                                                    objectGAReferenceValue = "";
                                                }
                                                string objectGAReferenceTrValue = "";
                                                iMainClassIdCol = GetColIndex(refParamSepColCell, dsInput, "I_SEMANTICVALUE_TR");
                                                if (iMainClassIdCol >= 0)
                                                {
                                                    objectGAReferenceTrValue = row.GetString(iMainClassIdCol, true);
                                                }
                                                AlfaStrArray objectGAReferenceTrValueList = new AlfaStrArray(objectGAReferenceTrValue, DataTableObjects.MULTIVALUESEP);
                                                if (objectGAReferenceTrValueList.Count > i)
                                                {
                                                    objectGAReferenceTrValue = objectGAReferenceTrValueList[i];
                                                }
                                                else
                                                {
                                                    objectGAReferenceTrValue = "";
                                                }

                                                // The value is stored as a string with translation,
                                                // so the column's Indicator subtype only affects how
                                                // the column info is marked.
                                                AlfaStrValue objectGAReferenceStrValue = new AlfaStrValue(objectGAReferenceValue, objectGAReferenceTrValue);
                                                destRow.Values[colMap[key]] = objectGAReferenceStrValue;
                                            }
                                        }
                                    }

                                    break;
                                }
                        }
                    }
                }
            }
            qualityPerfMeasureNetTime = (DateTime.UtcNow - tempTime).TotalSeconds;
            tempTime = DateTime.UtcNow;
            // ModelSource is set only after all rows are filled.
            ds.ModelSource = MS;

            return ds;
        }

        /// <summary>
        /// Delegates to the sub-entry definitions. The flag limits the result to visible
        /// sub-entries.
        /// </summary>
        public AlfaStrArray GetSubEntriesClasses(bool bOnlyVisible = false)
        {
            return Def.SubEntries.GetSubEntriesClasses(bOnlyVisible);
        }
        public AlfaStrArray GetAllClassStereotypeNames(bool bOnlyVisible = false)
        {
            // The main class name is added first, then the sub-entry class names. Duplicates and
            // empty entries are removed before returning.
            var subEntryClasses = GetSubEntriesClasses(bOnlyVisible);
            var result = new AlfaStrArray();
            result.Add(Def.ClassName);
            result.AddRange(subEntryClasses);
            result.RemoveDuplications();
            result.RemoveAllEmptyLines();
            return result;
        }
        /// <summary>
        /// Checks is class stereotype name partOf table name(DWBGrid_ClassName[_StereotypeName]_oid)
        /// Example1 : DWBGrid_Course_oid -> name: Course, stereotype: Unspecified
        /// Example2 : DWBGrid_Course_Mandatory_oid -> name: Course, stereotype: Mandatory
        /// </summary>
        public bool IsMainDWBClassStereotype(string classStereotypeName)
        {
            // The test is an exact comparison with Def.ClassName, or an empty name. No table name
            // is parsed here, so any other string counts as a sub-entry name.
            if (string.IsNullOrEmpty(classStereotypeName)
                || Def.ClassName == classStereotypeName)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The main class replaces Cnfg.VisibleColumns. Any other name sets its own entry in
        /// VisibleColumnsPerClass, adding the entry if it is absent.
        /// </summary>
        public void SaveVisibleColumns(string classStereotypeName, AlfaQueryPropArray props)
        {
            if (IsMainDWBClassStereotype(classStereotypeName))
            {
                Cnfg.VisibleColumns = props;
            }
            else
            {
                Cnfg.VisibleColumnsPerClass[classStereotypeName] = props;
            }
        }

        /// <summary>
        /// The main class clears the existing array in place. Other names get a fresh empty array,
        /// which creates the entry if it did not exist.
        /// </summary>
        public void ClearVisibleColumns(string classStereotypeName)
        {
            if (IsMainDWBClassStereotype(classStereotypeName))
            {
                Cnfg.VisibleColumns.Clear();
            }
            else
            {
                Cnfg.VisibleColumnsPerClass[classStereotypeName] = new AlfaQueryPropArray();
            }
        }

        /// <summary>
        /// The object image column is offered only when settings exist for the main class and name
        /// a non-empty ImageProperties. Missing settings give false through the null-conditional.
        /// </summary>
        private bool CanShowRowObjectImage()
        {
            var classSettings = MS.Context.GetClassSettings(Def.ClassName);
            return !string.IsNullOrEmpty(classSettings?.ImageProperties);
        }

        /// <summary>
        /// The order matters. Display flags and the image column are set first, then instance
        /// rights for new references are loaded before cell info is built. Registered column values
        /// are saved after that, then editing is set up, and the data set is attached to anObject
        /// last.
        /// </summary>
        internal void CreateTableDataSet(AlfaDataSet ds, AlfaPresentationDataSet anObject, DataWorkbenchEditionManager editManager, bool bReadOnly, AlfaClass aClass, string selectedRowFullClassName, bool bDefaultDataProvidingModeImmediate = false, bool bSaveInPO = true)
        {
            var tempTime = DateTime.UtcNow;

            //Generacion de la cellinfo
            AlfaDataSetInfo info = ds.Info;
            if (info != null)
            {
                // Widget-hosted views show the row number column. All other views start with it
                // hidden, while ShowRowNumbers is true in both cases.
                if (info != null && anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.Widget)
                {
                    info.ShowRowNumbers = true;
                    info.IsRowNumberColVisible = true;
                }
                else
                {
                    info.ShowRowNumbers = true;
                    info.IsRowNumberColVisible =
                        false; //Por defecto oculto la columna,, hasta que el service worker me devuelva cual es el estado de (objectsConfig.rowImageColVisibility)
                }
            }

            // ds.Info may still be null at this point. It is created here only when the image
            // column is needed.
            bool showObjectImageCol = CanShowRowObjectImage();
            if (showObjectImageCol)
            {
                if (info == null)
                {
                    ds.Info = new AlfaDataSetInfo();
                    info = ds.Info;
                }

                info.ShowObjectImageColumn = showObjectImageCol;
                // The caption is computed from the data set itself, and only when the image column
                // is shown.
                info.ObjectImageColumnCaption = GetObjectColumnCaption(ds, false, true);
            }

            // Rights for newly added references are loaded before CreateCellInfo, so the cell info
            // built next can use them.
            if (anObject.NewReferences.Count > 0)
            {
                editManager.LoadDeltaInstanceRights(anObject.NewReferences);
            }
            editManager.CreateCellInfo(ds, bReadOnly, selectedRowFullClassName);//For edition and RO

            double qualityPerfMeasureNetTime = (DateTime.UtcNow.Subtract(tempTime)).TotalSeconds;
            LogHelper.WriteDebug(LogSubjects.Performance, $"Time to generate dataset cell info - {aClass.Name}: {qualityPerfMeasureNetTime} seconds");
            tempTime = DateTime.UtcNow;
            // Registered column values are saved after cell info exists and before any editing
            // setup.
            editManager.SaveDataSetRegisteredColumnValues(ds);
            ds.SelectionMode = DataSetSelMode.Multiple;

            // Read-only grids skip all editing setup, which leaves PrepareRowsChunkForEditing as
            // it was.
            if (!bReadOnly)
            {
                // In immediate mode, or when the caller forces it, editing cell info is built for
                // all rows now, and the default chunk preparer is installed.
                if ((bDefaultDataProvidingModeImmediate || anObject.DataProvidingMode == MibeNor.Model.Configuration.DataSetConfiguration.DataFeedMode.Immediate))
                {
                    editManager.CreateCellInfoForEditing(ds, selectedRowFullClassName, aClass);
                    qualityPerfMeasureNetTime = (DateTime.UtcNow.Subtract(tempTime)).TotalSeconds;
                    LogHelper.WriteDebug(LogSubjects.Performance, $"Time to generate DWB editable cell info - {aClass.Name}: {qualityPerfMeasureNetTime} seconds");
                    //Preparation(Editing set cell info && setup of sing color) is not called for each individual object, because all are already editable; so DataProvidingMode can be set as Immediate to prevent preparation
                    anObject.PrepareRowsChunkForEditing = AlfaPresentationDataSet.DefaultPrepareRowsChunkForEditing;
                }
                else
                {
                    //Preparation(Editing set cell info && setup of sing color), will be made each time is required to edit a feeded object
                    anObject.PrepareRowsChunkForEditing = (rows) =>
                    {
                        // The closure holds ds and selectedRowFullClassName, so each chunk of rows
                        // is prepared later against this same data set.
                        editManager.PrepareRowsChunkForEditing(ds, rows, selectedRowFullClassName);
                    };
                }
                tempTime = DateTime.UtcNow;
            } //FIN HABILITAR COSAS PARA EDICION

            // With bSaveInPO false, the caller gets a fully prepared data set that is not yet
            // attached to anObject.
            if (bSaveInPO)
            {
                //Lo pongo al final para asegurar que la grid se crea sincronicamente despues de existir ya las columnas :
                anObject.DataSet = ds;
            }
        }
    }
}
