using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Security.Cryptography;
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;

namespace AlfaCore
{
    public partial class AlfaDataSetRow
    {
        /// <summary>
        /// The row as text: the texts of its cells in column order, separated by ", "
        /// (translated when bGetTranslated is set); a one-column row gives its cell's text.
        /// </summary>
        public string ToString(bool bGetTranslated)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < values.Count; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                sb.Append(GetString(i, bGetTranslated));
            }
            return sb.ToString();
        }

        /// <summary>The number of direct child rows; 0 when the row has none.</summary>
        public int ChildRowsCount
        {
            get { return rows == null ? 0 : rows.Count; }
        }

        /// <summary>The cell as a boolean; false for an undefined cell.</summary>
        public bool GetBool(int iCol)
        {
            return GetNullableBool(iCol) ?? false;
        }

        /// <summary>
        /// The text of cell iCol, translated when bGetTranslated is set; an empty string when the
        /// column is out of range. With autoCorrectRefValue a cell that holds a reference yields
        /// the image (the display text) of the referenced object instead of the reference string;
        /// the image is read through the run-time model source, and without one the reference
        /// string is kept.
        /// </summary>
        public string GetString(int iCol, bool bGetTranslated = false, bool autoCorrectRefValue = false)
        {
            AlfaValue v = ValueAt(iCol);
            if (v == null)
                return "";
            if (autoCorrectRefValue && v.Defined() && v is AlfaRefValue rv && rv.Datum != null && !rv.Datum.IsEmpty)
            {
                AlfaRefImage img = AlfaRunTimeEnv.ModelSource?.GetRefImage(rv.Datum);
                if (img != null && !string.IsNullOrEmpty(img.Image))
                    return img.Image;
            }
            return bGetTranslated ? v.ToTranslatedString() : v.ToString();
        }

        #region Class names and stereotypes

        /// <summary>Puts aText into cell iCol, as a string value unless the cell already holds one.</summary>
        void PutString(int iCol, string aText)
        {
            if (iCol < 0 || iCol >= values.Count)
                return;
            if (values[iCol] is AlfaStrValue sv)
                sv.Datum = aText;
            else
                values[iCol] = new AlfaStrValue { Datum = aText };
        }

        /// <summary>Writes the class name of the row's object into cell iTargetCol, in this row and its children.</summary>
        public void SetClassNameByRowRef(AlfaModelSource ms, int iTargetCol)
        {
            AlfaClass cls = AlfaReference.IsNullOrEmpty(reference) ? null : ms.FindClassById(reference.ClassId);
            if (cls != null)
                PutString(iTargetCol, cls.Name);

            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].SetClassNameByRowRef(ms, iTargetCol);
            }
        }

        /// <summary>Writes the translated class caption of the row's object into cell iTargetCol, in this row and its children.</summary>
        public void SetClassCaptionByRowRef(AlfaModelSource ms, int iTargetCol)
        {
            AlfaClass cls = AlfaReference.IsNullOrEmpty(reference) ? null : ms.FindClassById(reference.ClassId);
            if (cls != null)
                PutString(iTargetCol, Tr.TranslateMM(cls.Caption));

            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].SetClassCaptionByRowRef(ms, iTargetCol);
            }
        }

        /// <summary>
        /// Writes the class name of the object referenced in cell iRefCol into cell iClassCol, in
        /// this row and its children.
        /// </summary>
        public void SetClassName(AlfaModelSource ms, int iRefCol, int iClassCol)
        {
            AlfaReference aRef = GetReference(iRefCol);
            AlfaClass cls = AlfaReference.IsNullOrEmpty(aRef) ? null : ms.FindClassById(aRef.ClassId);
            if (cls != null)
                PutString(iClassCol, cls.Name);

            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].SetClassName(ms, iRefCol, iClassCol);
            }
        }

        /// <summary>
        /// Writes the translated class caption of the object referenced in cell iRefCol into cell
        /// iClassCol, in this row and its children.
        /// </summary>
        public void SetClassCaption(AlfaModelSource ms, int iRefCol, int iClassCol)
        {
            AlfaReference aRef = GetReference(iRefCol);
            AlfaClass cls = AlfaReference.IsNullOrEmpty(aRef) ? null : ms.FindClassById(aRef.ClassId);
            if (cls != null)
                PutString(iClassCol, Tr.TranslateMM(cls.Caption));

            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].SetClassCaption(ms, iRefCol, iClassCol);
            }
        }

        /// <summary>
        /// Sets Stereotype to the index, in the class of the row's object, of the stereotype named
        /// in cell aStereotypeCol (-1 when there is none), in this row and its children.
        /// </summary>
        public void SetRowStereotypeIndex(IAlfaClassesService clsService, int aStereotypeCol)
        {
            AlfaClass cls = AlfaReference.IsNullOrEmpty(reference) ? null : clsService.FindClassById(reference.ClassId);
            if (cls != null)
            {
                AlfaValue v = ValueAt(aStereotypeCol);
                Stereotype = (v != null && v.Defined()) ? cls.GetStereotypeIndex(v.ToString()) : -1;
            }

            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].SetRowStereotypeIndex(clsService, aStereotypeCol);
            }
        }

        #endregion

        #region Cell formatting

        /// <summary>
        /// Shows the enumeration item of cell iCol: its colours (through the model's enum
        /// manager, so the theme applies) and/or its icon with the item's caption as text.
        /// </summary>
        public void ApplyShowEnumeration(int iCol, bool bApplyColor, bool bApplyIcon, AlfaEnumItem enumItem, AlfaModelSource ms)
        {
            if (enumItem == null || iCol < 0)
                return;

            AlfaDataSetCellInfo cell = GetOrCreateCellInfo(iCol);

            if (bApplyColor)
            {
                AlfaEnumManager enumManager = ms?.EnumManager;
                Color bgColor = enumManager != null ? enumManager.GetBackgroundColor(enumItem) : enumItem.BackgroundColor;
                Color fgColor = enumManager != null ? enumManager.GetForegroundColor(enumItem) : Color.Empty;
                Color borderColor = enumManager != null ? enumManager.GetBorderColor(enumItem) : Color.Empty;

                if (!bgColor.IsEmpty)
                    cell.BgColor = bgColor;
                if (!fgColor.IsEmpty)
                    cell.FgColor = fgColor;
                if (!borderColor.IsEmpty)
                    cell.BorderColor = borderColor;
            }

            if (bApplyIcon && !string.IsNullOrEmpty(enumItem.Icon))
            {
                if (cell.IconNames == null)
                    cell.IconNames = new AlfaStrArray();
                if (cell.IconNames.IndexOf(enumItem.Icon) < 0)
                    cell.IconNames.Add(enumItem.Icon);
                cell.IconAltText = enumItem.Caption;
            }
        }

        /// <summary>
        /// Colours cell iCol with the chart colour of its enumeration item (theme first, then the
        /// item's own colour).
        /// </summary>
        public void ApplyEnumerationChartColor(int iCol, AlfaEnumItem enumItem, AlfaModelSource ms)
        {
            if (enumItem == null || iCol < 0)
                return;

            Color chartColor = ms?.EnumManager != null ? ms.EnumManager.GetCharColor(enumItem) : enumItem.ChartColor;
            if (chartColor.IsEmpty)
                return;

            GetOrCreateCellInfo(iCol).BgColor = chartColor;
        }

        /// <summary>
        /// Makes cell iCol a link to the resolution view of a data quality finding; the cell holds
        /// the object the finding is about, which the navigation opens.
        /// </summary>
        public void ApplyNavigateToResolution(AlfaDsFilter aFilter, int iCol, AlfaReference objectRef)
        {
            if (aFilter == null || iCol < 0)
                return;

            AlfaDataSetCellInfo cell = GetOrCreateCellInfo(iCol);
            cell.LinkFilter = aFilter;
            if (!AlfaReference.IsNullOrEmpty(objectRef))
                cell.Reference = objectRef;
            if (!string.IsNullOrEmpty(aFilter.LegendText))
                cell.LegendText = aFilter.LegendText;
            aFilter.IsApplied = true;
        }

        /// <summary>
        /// Makes cell iCol a link that opens an editor or wizard (LINKASSIGNMENT_EDIT) or a
        /// dynamic link target on the row's object.
        /// </summary>
        public void ApplyEditLinkFilter(AlfaDsFilter aFilter, int iCol)
        {
            if (aFilter == null || iCol < 0)
                return;

            AlfaDataSetCellInfo cell = GetOrCreateCellInfo(iCol);
            cell.LinkFilter = aFilter;
            if (!string.IsNullOrEmpty(aFilter.LegendText))
                cell.LegendText = aFilter.LegendText;
            aFilter.IsApplied = true;
        }

        /// <summary>
        /// Makes cell iCol a link (LINKASSIGNMENT). iRefCol is the column holding the object to
        /// navigate to; -1 means the row's own object.
        /// </summary>
        public void ApplyLinkFilter(AlfaDsFilter aFilter, int iCol, int iRefCol)
        {
            if (aFilter == null || iCol < 0)
                return;

            AlfaDataSetCellInfo cell = GetOrCreateCellInfo(iCol);
            cell.LinkFilter = aFilter;
            AlfaReference aRef = iRefCol >= 0 ? GetReference(iRefCol) : reference;
            if (!AlfaReference.IsNullOrEmpty(aRef))
                cell.Reference = aRef;
            if (!string.IsNullOrEmpty(aFilter.LegendText))
                cell.LegendText = aFilter.LegendText;
            aFilter.IsApplied = true;
        }

        /// <summary>
        /// Makes cell iCol show a reference value (MAKEREFERENCEVALUE): the reference comes from
        /// column iRefCol, or from the row when it is -1.
        /// </summary>
        public void ApplyMakeReferenceValueFilter(AlfaDsFilter aFilter, int iCol, int iRefCol)
        {
            if (aFilter == null || iCol < 0)
                return;

            AlfaReference aRef = iRefCol >= 0 ? GetReference(iRefCol) : reference;
            if (AlfaReference.IsNullOrEmpty(aRef))
                return;

            AlfaDataSetCellInfo cell = GetOrCreateCellInfo(iCol);
            cell.MakeRefValueFilter = aFilter;
            cell.Reference = aRef;
            aFilter.IsApplied = true;
        }

        /// <summary>
        /// COLORASSIGNMENT: colours cell iCol with the filter's colours when its value meets the
        /// filter's condition.
        /// </summary>
        public void ApplyColorFilter(AlfaDsFilter aFilter, int iCol)
        {
            if (aFilter == null || iCol < 0 || !aFilter.Evaluate(ValueAt(iCol)))
                return;

            AlfaDataSetCellInfo cell = GetOrCreateCellInfo(iCol);
            if (!aFilter.FgColor.IsEmpty)
                cell.FgColor = aFilter.FgColor;
            if (!aFilter.BgColor.IsEmpty)
                cell.BgColor = aFilter.BgColor;
            aFilter.IsApplied = true;
        }

        /// <summary>
        /// Row colour assignment: colours the whole row with the filter's colours when cell iCol
        /// meets the filter's condition.
        /// </summary>
        public void ApplyRowColorFilter(AlfaDsFilter aFilter, int iCol)
        {
            if (aFilter == null || iCol < 0 || !aFilter.Evaluate(ValueAt(iCol)))
                return;

            if (RowInfo == null)
                RowInfo = new AlfaDataSetRowInfo();
            if (!aFilter.FgColor.IsEmpty)
                RowInfo.FgColor = aFilter.FgColor;
            if (!aFilter.BgColor.IsEmpty)
                RowInfo.BgColor = aFilter.BgColor;
            aFilter.IsApplied = true;
        }

        /// <summary>
        /// PICTUREASSIGNMENT: shows the filter's picture (its Data) in the cell of the column when
        /// the cell value meets the filter's condition.
        /// </summary>
        public void ApplyPictureFilter(AlfaDsFilter aFilter, AlfaDataSetColInfo aColInfo)
        {
            if (aFilter == null || aColInfo == null || aColInfo.ColIndex < 0 || string.IsNullOrEmpty(aFilter.Data))
                return;
            int iCol = aColInfo.ColIndex;
            if (!aFilter.Evaluate(ValueAt(iCol)))
                return;

            AlfaDataSetCellInfo cell = GetOrCreateCellInfo(iCol);
            if (cell.IconNames == null)
                cell.IconNames = new AlfaStrArray();
            if (cell.IconNames.IndexOf(aFilter.Data) < 0)
                cell.IconNames.Add(aFilter.Data);
            if (!string.IsNullOrEmpty(aFilter.IconAltText))
                cell.IconAltText = aFilter.IconAltText;
            aFilter.IsApplied = true;
        }

        /// <summary>
        /// FONTSTYLEASSIGNMENT: gives cell iCol the filter's font style when its value meets the
        /// filter's condition.
        /// </summary>
        public void ApplyFontStyleFilter(AlfaDsFilter aFilter, int iCol)
        {
            if (aFilter == null || iCol < 0 || !aFilter.Evaluate(ValueAt(iCol)))
                return;

            GetOrCreateCellInfo(iCol).FontStyle.Set(aFilter.FontStyle);
            aFilter.IsApplied = true;
        }

        /// <summary>
        /// FONTSTYLECOLORASSIGNMENT: gives cell iCol the filter's font style and colours when its
        /// value meets the filter's condition.
        /// </summary>
        public void ApplyFontStyleColorFilter(AlfaDsFilter aFilter, int iCol)
        {
            if (aFilter == null || iCol < 0 || !aFilter.Evaluate(ValueAt(iCol)))
                return;

            AlfaDataSetCellInfo cell = GetOrCreateCellInfo(iCol);
            if (!aFilter.FontStyle.IsEmpty)
                cell.FontStyle.Set(aFilter.FontStyle);
            if (!aFilter.FgColor.IsEmpty)
                cell.FgColor = aFilter.FgColor;
            if (!aFilter.BgColor.IsEmpty)
                cell.BgColor = aFilter.BgColor;
            aFilter.IsApplied = true;
        }

        public void SetCellAlignment(HorizontalAlignment anAlignment, int iCol)
        {
            if (iCol < 0)
                return;
            GetOrCreateCellInfo(iCol).Alignment = anAlignment;
        }

        #endregion

        #region Values

        /// <summary>
        /// Gives the date of column iCol the sub type aSubType (date, time or date and time), in
        /// this row and all its child rows.
        /// </summary>
        public void SetColDateSubType(int iCol, AlfaValueType aSubType)
        {
            if (ValueAt(iCol) is AlfaDateTimeValue dv)
                dv.SetDateSubType(aSubType);

            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].SetColDateSubType(iCol, aSubType);
            }
        }

        /// <summary>
        /// Replaces the text of cell iCol by aNewValues[k] where it equals aValues[k], in this row
        /// and all its child rows.
        /// </summary>
        public void ReplaceValue(int iCol, AlfaStrArray aValues, AlfaStrArray aNewValues)
        {
            AlfaValue v = ValueAt(iCol);
            if (v != null && aValues != null && aNewValues != null)
            {
                int k = aValues.IndexOf(v.ToString());
                if (k >= 0 && k < aNewValues.Count)
                    values[iCol] = new AlfaStrValue { Datum = aNewValues[k] };
            }

            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].ReplaceValue(iCol, aValues, aNewValues);
            }
        }

        /// <summary>
        /// Fills an undefined cell iCol with a copy of cell iRepCol, in this row and all its child
        /// rows.
        /// </summary>
        public void ReplaceUndefinedValue(int iCol, int iRepCol)
        {
            AlfaValue v = ValueAt(iCol);
            AlfaValue rep = ValueAt(iRepCol);
            if (v != null && (!v.Defined()) && rep != null && rep.Defined())
                values[iCol] = rep.GetCopy();

            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].ReplaceUndefinedValue(iCol, iRepCol);
            }
        }

        #endregion

        #region Translations and conversions

        /// <summary>Calls anAction on each child row (deep: each child handles its own children).</summary>
        void ForEachChild(Action<AlfaDataSetRow> anAction)
        {
            if (rows == null)
                return;
            for (int i = 0; i < rows.Count; i++)
                anAction(rows[i]);
        }

        /// <summary>
        /// Replaces the text of cell iCol by its translation; aHash caches the translation of each
        /// distinct text, so every text is translated once.
        /// </summary>
        void TranslateCell(int iCol, Hashtable aHash, Func<string, string> aTranslate)
        {
            AlfaValue v = ValueAt(iCol);
            if (v == null || !v.Defined())
                return;
            string text = v.ToString();
            if (string.IsNullOrEmpty(text))
                return;
            string translated = aHash[text] as string;
            if (translated == null)
            {
                translated = aTranslate(text) ?? text;
                aHash[text] = translated;
            }
            PutString(iCol, translated);
        }

        /// <summary>
        /// Stores the translation of cell iTranslationCol (the column of the data culture) into the
        /// original value column iValueCol, where the translation is defined and not empty; in this
        /// row and its children.
        /// </summary>
        public void JoinTranslation(int iValueCol, int iTranslationCol)
        {
            AlfaValue tr = ValueAt(iTranslationCol);
            if (ValueAt(iValueCol) != null && tr != null && tr.Defined())
            {
                string text = tr.ToString();
                if (!string.IsNullOrEmpty(text))
                    PutString(iValueCol, text);
            }
            ForEachChild(r => r.JoinTranslation(iValueCol, iTranslationCol));
        }

        /// <summary>
        /// Replaces the encrypted text of cell iCol by its plain text (default key), in this row and
        /// its children; a text that is not in encrypted form stays as it is.
        /// </summary>
        public void DecryptColumn(int iCol)
        {
            AlfaValue v = ValueAt(iCol);
            if (v != null && v.Defined())
            {
                string text = v.ToString();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    try
                    {
                        PutString(iCol, QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.DecryptDataFromString(text));
                    }
                    catch (CryptographicException)
                    {
                    }
                    catch (FormatException)
                    {
                    }
                }
            }
            ForEachChild(r => r.DecryptColumn(iCol));
        }

        /// <summary>Translates the lifecycle state names of cell iCol (meta-model texts), in this row and its children.</summary>
        public void TranslateLifecycle(int iCol, Hashtable aHash)
        {
            TranslateCell(iCol, aHash, Tr.TranslateMM);
            ForEachChild(r => r.TranslateLifecycle(iCol, aHash));
        }

        /// <summary>Translates the indicator values of cell iCol (meta-model texts), in this row and its children.</summary>
        public void TranslateIndicator(int iCol, Hashtable aHash)
        {
            TranslateCell(iCol, aHash, Tr.TranslateMM);
            ForEachChild(r => r.TranslateIndicator(iCol, aHash));
        }

        /// <summary>Translates the enumeration items of cell iCol (meta-model texts), in this row and its children.</summary>
        public void TranslateEnum(int iCol, Hashtable aHash)
        {
            TranslateCell(iCol, aHash, Tr.TranslateMM);
            ForEachChild(r => r.TranslateEnum(iCol, aHash));
        }

        /// <summary>
        /// Translates cell iCol where its text is one of aValues (the texts the instruction names
        /// for translation), in this row and its children.
        /// </summary>
        public void TranslateColumnContent(int iCol, AlfaStrArray aValues, Hashtable aHash)
        {
            AlfaValue v = ValueAt(iCol);
            if (v != null && aValues != null && aValues.IndexOf(v.ToString()) >= 0)
                TranslateCell(iCol, aHash, Tr.TranslateMM);
            ForEachChild(r => r.TranslateColumnContent(iCol, aValues, aHash));
        }

        /// <summary>
        /// Replaces the property group name of cell iCol by its caption from aHash (group name to
        /// translated caption); names not in aHash stay. In this row and its children.
        /// </summary>
        public void TranslateGenericAttributeGroup(int iCol, Hashtable aHash)
        {
            AlfaValue v = ValueAt(iCol);
            if (v != null && v.Defined() && aHash != null && aHash[v.ToString()] is string caption)
                PutString(iCol, caption);
            ForEachChild(r => r.TranslateGenericAttributeGroup(iCol, aHash));
        }

        /// <summary>
        /// The translated caption of the stereotype aName of the class of aRef; null when the class
        /// or the stereotype is not found. aHash (optional) caches it by class and name.
        /// </summary>
        static string GetStereotypeCaption(AlfaModelSource aMS, AlfaReference aRef, string aName, Hashtable aHash)
        {
            if (aMS == null || AlfaReference.IsNullOrEmpty(aRef) || string.IsNullOrEmpty(aName))
                return null;
            string key = aRef.ClassId.ToString(CultureInfo.InvariantCulture) + ":" + aName;
            if (aHash != null && aHash.ContainsKey(key))
                return aHash[key] as string;

            string caption = null;
            AlfaClass cls = aMS.FindClassById(aRef.ClassId);
            if (cls != null)
            {
                int index = cls.GetStereotypeIndex(aName);
                if (index >= 0)
                {
                    AlfaStereotype st = cls.Stereotypes[index];
                    caption = Tr.TranslateMM(string.IsNullOrEmpty(st.Caption) ? st.Name : st.Caption);
                }
            }
            if (aHash != null)
                aHash[key] = caption;
            return caption;
        }

        /// <summary>
        /// Replaces the stereotype name of cell iStereotypeCol by its translated caption; the class
        /// is that of the object in cell iRefCol, or of the row when iRefCol is -1. In this row and
        /// its children.
        /// </summary>
        public void TranslateStereotype(AlfaModelSource aMS, int iRefCol, int iStereotypeCol, Hashtable aHash)
        {
            AlfaValue v = ValueAt(iStereotypeCol);
            if (v != null && v.Defined())
            {
                string caption = GetStereotypeCaption(aMS, iRefCol >= 0 ? GetReference(iRefCol) : reference, v.ToString(), aHash);
                if (caption != null)
                    PutString(iStereotypeCol, caption);
            }
            ForEachChild(r => r.TranslateStereotype(aMS, iRefCol, iStereotypeCol, aHash));
        }

        /// <summary>
        /// Writes the translated caption of the stereotype named in cell iStereotypeCol into cell
        /// iTargetCol; the class is that of the object in cell iRefCol, or of the row when iRefCol
        /// is -1. In this row and its children.
        /// </summary>
        public void SetStereotypeCaption(AlfaModelSource aMS, int iRefCol, int iStereotypeCol, int iTargetCol)
        {
            AlfaValue v = ValueAt(iStereotypeCol);
            if (v != null && v.Defined())
            {
                string caption = GetStereotypeCaption(aMS, iRefCol >= 0 ? GetReference(iRefCol) : reference, v.ToString(), null);
                if (caption != null)
                    PutString(iTargetCol, caption);
            }
            ForEachChild(r => r.SetStereotypeCaption(aMS, iRefCol, iStereotypeCol, iTargetCol));
        }

        /// <summary>
        /// SetStereotypeCaption instruction: writes the translated caption of the stereotype named
        /// in the filter's stereotype column into its target column (the class is that of the
        /// object in its reference column, or of the row). The filter counts as applied once a
        /// caption is written. In this row and its children.
        /// </summary>
        public void SetStereotypeCaption(AlfaModelSource aMS, AlfaDsFilter aFilter)
        {
            AlfaDsFilter.SetStereotypeCaptionData data = aFilter?.StereotypeCaptionData;
            if (data == null || data.TargetCol < 0)
                return;

            AlfaValue v = ValueAt(data.StereotypeCol);
            if (v != null && v.Defined())
            {
                string caption = GetStereotypeCaption(aMS, data.ReferenceCol >= 0 ? GetReference(data.ReferenceCol) : reference, v.ToString(), null);
                if (caption != null)
                {
                    PutString(data.TargetCol, caption);
                    aFilter.IsApplied = true;
                }
            }
            ForEachChild(r => r.SetStereotypeCaption(aMS, aFilter));
        }

        /// <summary>
        /// JoinUrlLink instruction: makes cell iUrlCol a link whose address is the cell's URL and
        /// whose shown text is the text of cell iTextCol (where that is not empty). In this row and
        /// its children.
        /// </summary>
        public void JoinUrlLink(AlfaModelSource aMS, int iUrlCol, int iTextCol)
        {
            AlfaValue urlValue = ValueAt(iUrlCol);
            AlfaValue textValue = ValueAt(iTextCol);
            if (urlValue != null && urlValue.Defined() && textValue != null && textValue.Defined())
            {
                string link = urlValue is AlfaUrlValue uv && uv.Datum != null ? uv.Datum.Link : urlValue.ToString();
                string text = textValue.ToString();
                if (!string.IsNullOrEmpty(link) && !string.IsNullOrEmpty(text))
                    values[iUrlCol] = new AlfaUrlValue(text, link);
            }
            ForEachChild(r => r.JoinUrlLink(aMS, iUrlCol, iTextCol));
        }

        /// <summary>A colour written in a cell ("#RRGGBB", a colour name or an ARGB number); Empty when there is none.</summary>
        Color GetCellColor(int iCol)
        {
            AlfaValue v = ValueAt(iCol);
            if (v == null || !v.Defined())
                return Color.Empty;
            if (v is AlfaIntValue iv)
                return Color.FromArgb(iv.Datum);
            string text = v.ToString().Trim();
            if (text.Length == 0)
                return Color.Empty;
            try
            {
                return ColorTranslator.FromHtml(text);
            }
            catch (Exception)
            {
                return Color.Empty;
            }
        }

        /// <summary>
        /// DYNAMICCOLORASSIGNMENT: colours cell iCol with the colours written in the row's own
        /// colour columns (background, optional foreground) and takes the legend text from the
        /// optional legend column. In this row and its children.
        /// </summary>
        public void ApplyDynamicColorFilter(AlfaDsFilter aFilter, int iCol)
        {
            AlfaDsFilter.DynamicCellColorData data = aFilter?.DynamicCellColor;
            if (data == null || iCol < 0)
                return;

            Color bgColor = GetCellColor(data.BackColorCol);
            Color fgColor = GetCellColor(data.ForeColorCol);
            if (!bgColor.IsEmpty || !fgColor.IsEmpty)
            {
                AlfaDataSetCellInfo cell = GetOrCreateCellInfo(iCol);
                if (!bgColor.IsEmpty)
                    cell.BgColor = bgColor;
                if (!fgColor.IsEmpty)
                    cell.FgColor = fgColor;
                string legend = GetString(data.LegendCol);
                if (!string.IsNullOrEmpty(legend))
                    cell.LegendText = legend;
                aFilter.IsApplied = true;
            }
            ForEachChild(r => r.ApplyDynamicColorFilter(aFilter, iCol));
        }

        /// <summary>
        /// DYNAMICPICTUREASSIGNMENT: shows in the cell of the column the icon named in the row's
        /// icon column, with the optional legend text, render style (Icon, IconText, TextIcon ...),
        /// alignment and alternative text from their columns. In this row and its children.
        /// </summary>
        public void ApplyDynamicPictureFilter(AlfaDsFilter aFilter, AlfaDataSetColInfo aColInfo)
        {
            AlfaDsFilter.DynamicCellPictureData data = aFilter?.DynamicCellPicture;
            if (data == null || aColInfo == null || aColInfo.ColIndex < 0)
                return;

            string icon = GetString(data.PictureCol).Trim();
            if (icon.Length > 0)
            {
                AlfaDataSetCellInfo cell = GetOrCreateCellInfo(aColInfo.ColIndex);
                if (cell.IconNames == null)
                    cell.IconNames = new AlfaStrArray();
                if (cell.IconNames.IndexOf(icon) < 0)
                    cell.IconNames.Add(icon);

                string legend = GetString(data.LegendCol);
                if (!string.IsNullOrEmpty(legend))
                    cell.LegendText = legend;
                string altText = GetString(data.AltTextCol);
                if (!string.IsNullOrEmpty(altText))
                    cell.IconAltText = altText;
                if (Enum.TryParse(GetString(data.RenderStyle).Trim(), true, out AlfaDataSetColSubType subType))
                    cell.SubType = subType;
                if (Enum.TryParse(GetString(data.AlignemtCol).Trim(), true, out HorizontalAlignment alignment))
                    cell.Alignment = alignment;
                aFilter.IsApplied = true;
            }
            ForEachChild(r => r.ApplyDynamicPictureFilter(aFilter, aColInfo));
        }

        /// <summary>
        /// SetObjectIcon instruction: shows in the filter's target column the icon of the row's
        /// object (its Icon property, which getIconAndStereotype reads for a reference), with the
        /// caption of its class (of its stereotype, where it has one) as legend and alternative
        /// text; with the IconText and TextIcon layouts the caption is also the cell's text. The
        /// icons shown are collected in the filter for the legend. In this row and its children.
        /// </summary>
        public void SetObjectIcon(AlfaModelSource aMS, AlfaDsFilter aFilter, Func<AlfaReference, (string Icon, string Stereotype)> getIconAndStereotype)
        {
            AlfaDsFilter.SetObjectIconData data = aFilter?.ObjectIconData;
            if (data == null || data.TargetCol < 0 || getIconAndStereotype == null)
                return;

            if (!AlfaReference.IsNullOrEmpty(reference))
            {
                (string icon, string stereotype) = getIconAndStereotype(reference);
                if (!string.IsNullOrEmpty(icon))
                {
                    string caption = GetStereotypeCaption(aMS, reference, stereotype, null);
                    if (caption == null)
                    {
                        AlfaClass cls = aMS?.FindClassById(reference.ClassId);
                        caption = cls != null ? Tr.TranslateMM(string.IsNullOrEmpty(cls.Caption) ? cls.Name : cls.Caption) : "";
                    }

                    AlfaDataSetCellInfo cell = GetOrCreateCellInfo(data.TargetCol);
                    cell.IconNames = new AlfaStrArray();
                    cell.IconNames.Add(icon);
                    cell.IconAltText = caption;
                    cell.SubType = aFilter.SubType;
                    if (aFilter.SubType == AlfaDataSetColSubType.IconText || aFilter.SubType == AlfaDataSetColSubType.TextIcon)
                        PutString(data.TargetCol, caption);
                    data.AddIcon(icon, caption);
                    aFilter.IsApplied = true;
                }
            }
            ForEachChild(r => r.SetObjectIcon(aMS, aFilter, getIconAndStereotype));
        }

        /// <summary>
        /// GroupByEx below the top level: groups the descendant rows of level aLevel the way the
        /// data set groups its top-level rows. Consecutive rows with the same text in the group
        /// column are gathered under the first of them; each grouped row then stands for the
        /// object of its child reference column (the first row gets a copy of itself for that
        /// object) and loses its group columns, while the group row loses its child columns. Rows
        /// with an empty group column stay as they are.
        /// </summary>
        public void GroupSubRows(int groupColIndex, int childRefColIndex, int aLevel, string aGroupClass, int[] groupColumns, int[] childColumns)
        {
            if (rows == null || rows.Count == 0 || Level + 1 > aLevel)
                return;

            if (Level + 1 < aLevel)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].GroupSubRows(groupColIndex, childRefColIndex, aLevel, aGroupClass, groupColumns, childColumns);
                return;
            }

            AlfaDataSetRowArray resultRows = new AlfaDataSetRowArray(rows.Count);
            AlfaDataSetRow curMainRow = null;
            string strGroupCell = "";
            for (int i = 0; i < rows.Count; i++)
            {
                AlfaDataSetRow row = rows[i];
                string groupCell = row.ValueAt(groupColIndex)?.ToString().Trim() ?? "";
                if (groupCell == "")
                {
                    resultRows.Add(row);
                    continue;
                }

                AlfaReference childRef = row.GetReference(childRefColIndex);
                if (!strGroupCell.Equals(groupCell))
                {
                    strGroupCell = groupCell;
                    curMainRow = row;
                    resultRows.Add(row);
                    if (!AlfaReference.IsNullOrEmpty(childRef))
                    {
                        AlfaDataSetRow subRow = row.CreateCopy(false);
                        row.IsExpanded = false;
                        subRow.Reference = childRef;
                        row.AddRow(subRow, false);
                        foreach (int iCol in groupColumns)
                            subRow.ValueAt(iCol)?.Clear();
                    }
                    foreach (int iCol in childColumns)
                        row.ValueAt(iCol)?.Clear();
                }
                else if (curMainRow != null && !AlfaReference.IsNullOrEmpty(childRef))
                {
                    curMainRow.AddRow(row, false);
                    row.Reference = childRef;
                    foreach (int iCol in groupColumns)
                        row.ValueAt(iCol)?.Clear();
                }
                // As at the top level, a further row of the same group without a child object
                // is dropped.
            }
            rows = resultRows;
        }

        /// <summary>
        /// Makes cell iCol a boolean: true where its text equals aTrueValue (case ignored), false
        /// for any other text, undefined where the cell is undefined. In this row and its children.
        /// </summary>
        public void ConvertValueToBoolean(int iCol, string aTrueValue)
        {
            AlfaValue v = ValueAt(iCol);
            if (v != null && !(v is AlfaBoolValue))
            {
                values[iCol] = v.Defined()
                    ? new AlfaBoolValue(string.Equals(v.ToString().Trim(), aTrueValue, StringComparison.OrdinalIgnoreCase))
                    : new AlfaBoolValue();
            }
            ForEachChild(r => r.ConvertValueToBoolean(iCol, aTrueValue));
        }

        /// <summary>
        /// Makes the boolean cell iCol a string: aTrueValue, aFalseValue, or anUndefinedValue for
        /// an undefined cell. In this row and its children.
        /// </summary>
        public void ConvertBooleanValueToString(int iCol, string aTrueValue, string aFalseValue, string anUndefinedValue)
        {
            if (ValueAt(iCol) is AlfaBoolValue bv)
            {
                string text = !bv.Defined() ? anUndefinedValue : (bv.Datum ? aTrueValue : aFalseValue);
                values[iCol] = new AlfaStrValue { Datum = text ?? "" };
            }
            ForEachChild(r => r.ConvertBooleanValueToString(iCol, aTrueValue, aFalseValue, anUndefinedValue));
        }

        #endregion

        #region Class settings and posix time

        /// <summary>
        /// Looks up the class settings of the class named in cell iClassCol (with the stereotype
        /// named in cell iStereotypeCol, when that column is given and filled) and writes the
        /// settings' picture into cell iIconCol and its fore and back colours, in HTML notation,
        /// into cells iForeCol and iBackCol, in this row and its children. A column index of -1
        /// is skipped; a row without a class name or without settings is left as it is.
        /// </summary>
        public void GetClassSettingInfo(AlfaModelSource ms, int iClassCol, int iStereotypeCol, int iIconCol, int iForeCol, int iBackCol)
        {
            string className = GetString(iClassCol);
            if (!string.IsNullOrEmpty(className))
            {
                string stereotype = GetString(iStereotypeCol);
                QuanoLix.AlfaClassSettings cs = string.IsNullOrEmpty(stereotype)
                    ? ms.Solution.GetClassSettings(className)
                    : ms.Solution.GetClassSettings(className, stereotype);
                if (cs != null)
                {
                    PutString(iIconCol, cs.Picture);
                    PutString(iForeCol, cs.ForeColor.IsEmpty ? "" : ColorTranslator.ToHtml(cs.ForeColor));
                    PutString(iBackCol, cs.BackColor.IsEmpty ? "" : ColorTranslator.ToHtml(cs.BackColor));
                }
            }

            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].GetClassSettingInfo(ms, iClassCol, iStereotypeCol, iIconCol, iForeCol, iBackCol);
            }
        }

        /// <summary>
        /// Replaces a defined date cell iCol by its POSIX time: the whole seconds since
        /// 1970-01-01, as text. With aKind "UTC" the date is taken as local time and converted to
        /// UTC first; otherwise it is counted as it stands. Cells that hold no date are left as
        /// they are. Child rows are converted too.
        /// </summary>
        public void ConvertValueToPosix(int iCol, string aKind)
        {
            AlfaValue v = ValueAt(iCol);
            if (v != null && v.Defined() && v.Datum is DateTime dt)
            {
                if (string.Equals((aKind ?? "").Trim(), "UTC", StringComparison.OrdinalIgnoreCase))
                    dt = dt.ToUniversalTime();
                long seconds = (long)Math.Floor(dt.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
                values[iCol] = new AlfaStrValue { Datum = seconds.ToString(CultureInfo.InvariantCulture) };
            }

            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].ConvertValueToPosix(iCol, aKind);
            }
        }

        #endregion

        #region Instructions on texts

        /// <summary>
        /// Replaces the document reference in cell iCol by the full IDOC path of the document
        /// ("IDOC:\folder\name", see AlfaDocMan.RefToPath), here and in the child rows. The
        /// references are resolved through the document manager of aDataSet's model source;
        /// empty cells stay as they are.
        /// </summary>
        public void RetrieveIDOCPath(AlfaDataSet aDataSet, int iCol)
        {
            AlfaReference docRef = GetReference(iCol);
            if (docRef != null && !docRef.IsEmpty)
            {
                AlfaModelSource ms = aDataSet.ModelSource;
                if (ms == null)
                    throw new AlfaCoreException(Tr.Translate("Retrieve IDOC Path: the data set has no model source."));
                values[iCol] = new AlfaStrValue { Datum = ms.DocManager.RefToPath(docRef) };
            }

            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].RetrieveIDOCPath(aDataSet, iCol);
            }
        }

        /// <summary>
        /// Replaces in the text of cell iCol the placeholder in braces that stands for the virtual
        /// directory ("{&lt;name of virtual dir&gt;}", see the REPLACESERVERVARIABLE instruction)
        /// with aServerVariable, here and in the child rows. Every braced token of the text counts
        /// as that placeholder: the instruction names no other form. Cells that are not texts stay
        /// as they are.
        /// </summary>
        public void ReplaceServerVariable(AlfaModelSource aMS, int iCol, string aServerVariable)
        {
            AlfaValue v = ValueAt(iCol);
            if (v is AlfaStrValue && v.Defined())
            {
                string text = v.ToString();
                string replaced = System.Text.RegularExpressions.Regex.Replace(text, @"\{[^{}]+\}", (aServerVariable ?? "").Replace("$", "$$"));
                if (replaced != text)
                    values[iCol] = new AlfaStrValue { Datum = replaced };
            }

            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].ReplaceServerVariable(aMS, iCol, aServerVariable);
            }
        }

        #endregion

    }
}
