using System;
using System.Drawing;
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;

namespace AlfaCore
{
    public partial class AlfaDataSetRow
    {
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
        /// column is out of range.
        /// </summary>
        public string GetString(int iCol, bool bGetTranslated)
        {
            AlfaValue v = ValueAt(iCol);
            if (v == null)
                return "";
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
    }
}
