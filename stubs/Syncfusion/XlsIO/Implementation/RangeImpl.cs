// Stand-in for Syncfusion XlsIO's RangeImpl (not served by NuGet): one cell held by ClosedXML.
using System;
using System.Globalization;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    public class RangeImpl : IRange
    {
        private readonly IXLCell cell;

        private readonly IXLRange range;

        internal RangeImpl(IXLCell cell)
        {
            this.cell = cell;
        }

        /// <summary>A block of cells; the single-cell members act on its top-left cell.</summary>
        internal RangeImpl(IXLRange range)
            : this(range.FirstCell())
        {
            this.range = range;
        }

        public void Merge(bool clearCells)
        {
            IXLRange target = range ?? cell.AsRange();
            if (clearCells)
            {
                foreach (IXLCell c in target.Cells())
                {
                    if (c.Address.RowNumber != Row || c.Address.ColumnNumber != Column)
                        c.Clear(XLClearOptions.Contents);
                }
            }
            target.Merge();
        }

        public int Row => cell.Address.RowNumber;

        public int Column => cell.Address.ColumnNumber;

        public string Text
        {
            get => cell.GetFormattedString();
            set => cell.SetValue(value ?? string.Empty);
        }

        public object Value2
        {
            get => ValueOf(cell);
            set
            {
                switch (value)
                {
                    case null:
                        cell.Clear(XLClearOptions.Contents);
                        break;
                    case string s when double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out double d):
                        cell.SetValue(d);
                        break;
                    case string s:
                        cell.SetValue(s);
                        break;
                    case DateTime dt:
                        cell.SetValue(dt);
                        break;
                    case bool b:
                        cell.SetValue(b);
                        break;
                    case IConvertible c when IsNumber(value):
                        cell.SetValue(c.ToDouble(CultureInfo.InvariantCulture));
                        break;
                    default:
                        cell.SetValue(value.ToString());
                        break;
                }
            }
        }

        internal static object ValueOf(IXLCell cell)
        {
            XLCellValue v = cell.Value;
            switch (v.Type)
            {
                case XLDataType.Blank: return null;
                case XLDataType.Boolean: return v.GetBoolean();
                case XLDataType.Number: return v.GetNumber();
                case XLDataType.DateTime: return v.GetDateTime();
                case XLDataType.TimeSpan: return v.GetTimeSpan();
                case XLDataType.Error: return v.GetError().ToString();
                default: return v.GetText();
            }
        }

        private static bool IsNumber(object o)
        {
            return o is byte || o is short || o is int || o is long || o is float || o is double || o is decimal || o is sbyte || o is ushort || o is uint || o is ulong;
        }
    }
}
