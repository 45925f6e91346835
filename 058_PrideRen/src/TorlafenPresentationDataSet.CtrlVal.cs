using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace PrideRen
{
    public partial class AlfaPresentationDataSet
    {
        /// <summary>
        /// Reads one cell edit of the classic web client: a CtrlVal element whose id is the cell's id
        /// ("&lt;dataset id&gt;_Cell_&lt;row id&gt;_&lt;column&gt;", as the dataset control renders it) and whose
        /// value is the new value as the client's controls post it: the range row index of a combobox
        /// (space-separated indices for a multiple selection), the reference of an edit search,
        /// "true"/"false" of a check box, a date day-first, else the text. Returns null when the id
        /// names no cell of the data set.
        /// </summary>
        public CellUpdateInfo GetCellUpdateInfo(XmlElement aCtrlVal)
        {
            if (AlfaDataSet.IsNullOrEmpty(dataSet) || dataSet.Info == null)
                return null;

            string id = aCtrlVal.GetAttribute("id");
            int pos = id.LastIndexOf("_Cell_", StringComparison.Ordinal);
            if (pos < 0)
                return null;
            string[] parts = id.Substring(pos + "_Cell_".Length).Split('_');
            int rid, col;
            if (parts.Length != 2 || !int.TryParse(parts[0], out rid) || !int.TryParse(parts[1], out col))
                return null;

            AlfaDataSetColInfo colInfo = dataSet.Info.GetColInfo(col);
            AlfaDataSetRow row = dataSet.FindRowByRowID(rid);
            if (colInfo == null || row == null)
                return null;

            AlfaDataSetCellInfo cellInfo = GetWebCellInfo(dataSet.Info, row, colInfo);
            AlfaValue aValue = row[colInfo.ColIndex];
            AlfaValue newValue = AlfaValue.MakeValue(aValue.Type);
            string value = aCtrlVal.GetAttribute("value");
            List<int> selected = null;

            if (!AlfaDataSet.IsNullOrEmpty(cellInfo.Range))
            {
                selected = new List<int>();
                foreach (string s in value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int index;
                    if (int.TryParse(s, out index) && index >= 0 && index < cellInfo.Range.Count)
                        selected.Add(index);
                }
                SetValueFromRange(newValue, cellInfo.Range, selected,
                    cellInfo.ChoicePresentationStyle == InplaceEditChoicePresentationStyle.MultiselectFixedList);
            }
            else if (string.IsNullOrEmpty(value))
            {
                newValue.Clear();
            }
            else
            {
                switch (aValue.Type)
                {
                    case AlfaValueType.Boolean:
                        newValue.Set(value.Equals("true", StringComparison.InvariantCultureIgnoreCase));
                        break;
                    case AlfaValueType.Date:
                    case AlfaValueType.DateTime:
                        newValue.Set(DateTime.Parse(value, new CultureInfo("en-GB")));
                        break;
                    case AlfaValueType.Reference:
                        newValue.Set(new AlfaReference(value));
                        break;
                    case AlfaValueType.RefImage:
                        newValue.Set(new AlfaRefImage(new AlfaReference(value), aCtrlVal.GetAttribute("image")));
                        break;
                    default:
                        newValue.Set(value.TrimEnd());
                        break;
                }
            }

            return new CellUpdateInfo(row, cellInfo, newValue, selected, null, false);
        }

        /// <summary>
        /// Sets aNewVal from the selected rows of a cell's range (the classic client's form of
        /// GenericInlineEditHelper.SetValueFromRange): a reference or picture reference takes the
        /// first selected row; a multiple selection joins the rows' first values (a string array, or
        /// lines of a text); otherwise the first column of the selected row. No selection clears it.
        /// </summary>
        public static void SetValueFromRange(AlfaValue aNewVal, AlfaDataSet aRange, List<int> aSelectedIndices, bool isMultiSelect)
        {
            aNewVal.Clear();
            if (aSelectedIndices == null || aSelectedIndices.Count == 0)
                return;

            AlfaDataSetRow row = aRange[aSelectedIndices[0]];
            AlfaValue value = row[0];

            if (aNewVal.Type == AlfaValueType.Reference)
            {
                aNewVal.Set(row.Reference);
            }
            else if (aNewVal.Type == AlfaValueType.RefImage)
            {
                aNewVal.Set(new AlfaRefImage(row.Reference, value.ToString()));
            }
            else if (isMultiSelect)
            {
                IEnumerable<string> datums = aSelectedIndices.Select(anIndex => aRange[anIndex][0].ToString());
                if (aNewVal.Type == AlfaValueType.StringArray)
                {
                    AlfaStrArray strArr = new AlfaStrArray();
                    foreach (string datum in datums)
                        strArr.Add(datum);
                    aNewVal.Set(strArr);
                }
                else
                {
                    aNewVal.Set(string.Join("\r\n", datums));
                }
            }
            else
            {
                aNewVal.Set(value);
            }
        }
    }
}
