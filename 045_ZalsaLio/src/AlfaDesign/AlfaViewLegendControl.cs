/*
 * Draws a legend of coloured swatches, each followed by a text label. On every paint the
 * definition's Range string is parsed again: the first comma-separated token chooses a layout,
 * where "line" gives a single row and anything else gives a column. Each later token of the form
 * "text|colour" adds an entry. Sizes come from a unit equal to 70% of the font height, and each
 * entry is a swatch 2 units wide plus its measured text.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using AlfaCore;
using QuanoLix;
using BellaTra;

namespace AlfaDesign
{
    public class AlfaViewLegendControl : UserControl
    {
        private System.ComponentModel.Container components = null;
        private AlfaControlDef controlDef;
        /// <summary>
        /// Recomputed from the font on each paint, so the starting value of 8 is replaced before
        /// any drawing.
        /// </summary>
        private int unit = 8;
        private bool bColumnPaint = true;
        /// <summary>
        /// Cleared and refilled by GetContents on every paint, so entries added from outside do not
        /// survive a repaint.
        /// </summary>
        private ColorStringPairArray contents = new ColorStringPairArray();

        public AlfaViewLegendControl(AlfaControlDef aControlDef)
        {
            this.InitializeComponent();
            this.controlDef = aControlDef;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            this.GetContents();

            // For example, a font height of 20 gives a unit of 14, so swatches are 28x14 and
            // labels start 35 pixels after the swatch.
            this.unit = (int)(this.Font.Height * 0.7f);
            if(this.bColumnPaint)
            {
                this.DrawAsColumn(e);
            }
            else
            {
                this.DrawAsLine(e);
            }
        }
        /// <summary>
        /// Given "line, Sales|#ff0000, Cost|#00ff00", the layout becomes a row with two entries. A
        /// token without exactly one '|' is skipped. The text comes before the bar and the colour
        /// after it, and the colour goes through ColorTranslator.FromHtml.
        /// </summary>
        public void GetContents()
        {
            this.contents.Clear();
            char[] charArray = new char[] { ',' };
            string[] arr1 = this.controlDef.Range.Split(charArray);
            // The same one-element array is reused as the separator for the inner split, now
            // holding '|'.
            charArray[0] = '|';
            for(int x = 0; x < arr1.Length; x++)
            {
                string strTemp = arr1[x].Trim();
                // The first token is always taken as the layout flag, even when it looks like an
                // entry, so an entry there is never drawn.
                if(x == 0)
                {
                    this.bColumnPaint = true;
                    if(strTemp == "line")
                    {
                        this.bColumnPaint = false;
                    }
                    continue;
                }
                string[] arr2 = strTemp.Split(charArray);
                if(arr2.Length == 2)
                {
                    ColorStringPair item = new ColorStringPair(arr2[1], arr2[0]);
                    this.contents.Add(item);
                }
            }
        }
        /// <summary>
        /// Entries stack downward from (2, 2), and each one moves the next by its text height.
        /// </summary>
        protected void DrawAsColumn(PaintEventArgs e)
        {
            int nTop = 2;
            int nLeft = 2;
            for(int x = 0; x < this.contents.Count; x++)
            {
                ColorStringPair item = this.contents[x];
                Size sizeItem = this.GetItemSize(e, item);
                this.DrawItem(e, item, nLeft, nTop);
                nTop += sizeItem.Height;
            }
        }
        /// <summary>
        /// Entries run rightward from (unit, unit), with a 2-unit gap after each entry's width.
        /// </summary>
        protected void DrawAsLine(PaintEventArgs e)
        {
            int nTop = this.unit;
            int nLeft = this.unit;
            for(int x = 0; x < this.contents.Count; x++)
            {
                ColorStringPair item = this.contents[x];
                Size sizeItem = this.GetItemSize(e, item);
                this.DrawItem(e, item, nLeft, nTop);
                nLeft += sizeItem.Width + this.unit * 2;
            }
        }
        protected void DrawItem(PaintEventArgs e, ColorStringPair pair, int offsetLeft, int offsetTop)
        {
            Rectangle rect = new Rectangle(offsetLeft, offsetTop, this.unit * 2, this.unit);
            // Moves the swatch down by a third of a unit so that it sits closer to the middle of
            // the text line.
            rect.Y += this.unit / 3;
            SolidBrush brush = new SolidBrush(pair.ColorMember);
            e.Graphics.FillRectangle(brush, rect);
            Pen pen = new Pen(this.ForeColor, 1.0f);
            e.Graphics.DrawRectangle(pen, rect);
            pen.Dispose();

            offsetLeft += (int)(this.unit * 2.5f);
            Size sizeText = this.GetItemTextSize(e, pair);
            Rectangle rectText = new Rectangle(offsetLeft, offsetTop, sizeText.Width, sizeText.Height);
            // The fill brush is reused in the text colour for the label, then disposed.
            brush.Color = this.ForeColor;
            e.Graphics.DrawString(pair.StringMember, this.Font, brush, new Point(offsetLeft, offsetTop));
            brush.Dispose();
        }
        protected Size GetItemSize(PaintEventArgs e, ColorStringPair pair)
        {
            Size size = this.GetItemTextSize(e, pair);
            // Adds the swatch and its gap, 2.5 units, to the text width, which matches where
            // DrawItem starts the label.
            size.Width += (int)(this.unit * 2.5f);
            return size;
        }
        protected Size GetItemTextSize(PaintEventArgs e, ColorStringPair pair)
        {
            SizeF szf = e.Graphics.MeasureString(pair.StringMember, this.Font);
            // Adding 0.5 before truncating to int rounds each dimension to the nearest pixel.
            szf.Height += 0.5f;
            szf.Width += 0.5f;
            return new Size((int)szf.Width, (int)szf.Height);
        }
    }
    public class ColorStringPairArray : ArrayList
    {
        public ColorStringPairArray()
        {
        }
        /// <summary>
        /// The indexer casts each element to ColorStringPair, so anything else added through
        /// ArrayList.Add fails with InvalidCastException when it is read.
        /// </summary>
        public new ColorStringPair this[int index]
        {
            get { return (ColorStringPair)base[index]; }
            set { base[index] = value; }
        }
    }
    public class ColorStringPair
    {
        private Color color = Color.White;
        private string text = "";

        public ColorStringPair(Color aColor, string aText)
        {
            this.color = aColor;
            this.text = aText;
        }
        /// <summary>
        /// The colour string is parsed by ColorTranslator.FromHtml, and a string it cannot parse
        /// throws here.
        /// </summary>
        public ColorStringPair(string aHtmlColor, string aText)
        {
            this.color = ColorTranslator.FromHtml(aHtmlColor);
            this.text = aText;
        }
        public Color ColorMember
        {
            get { return this.color; }
            set { this.color = value; }
        }
        public string StringMember
        {
            get { return this.text; }
            set { this.text = value; }
        }
    }
}
