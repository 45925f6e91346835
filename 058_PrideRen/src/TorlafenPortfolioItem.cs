/*
 * Defines a portfolio chart item with X, Y and power values, each held twice: as given, and as a
 * render value that starts equal but can be set on its own. The item also carries display settings
 * such as shape source, icon, border color, CSS class, category and the symbol drawn inside it. A
 * typed list of items adds sorting by power, numbering of the inside symbols by position, and a
 * power range calculation that skips unset values. A comparer gives the power order for that sort.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class AlfaPortfolioItem : AlfaSvgBusinessGraphicItem
    {
        public enum ItemShapeSource
        {
            Enumeration,
            Icon
        }

        /// <summary>
        /// The default is a single space, not an empty string, and SetAutoNumber overwrites it with
        /// the item's position.
        /// </summary>
        private string symbolInside = " ";
        private bool bShowInLegend = true;

        private string cssClass = "";
        private string category = "";
        private AlfaMilestoneShape shape = AlfaMilestoneShape.Circle;
        private Color borderColor = Color.Empty;
        private double xValue = 0;
        private double yValue = 0;
        private double power = 0;

        private double xRenderValue = 0;
        private double yRenderValue = 0;
        private double powerRenderValue = 0;

        public ItemShapeSource ShapeSource { get; set; } = ItemShapeSource.Enumeration;
        public DSIconInfo ItemIcon { get; set; }

        public AlfaPortfolioItem() : base()
        {
        }

        /// <summary>
        /// The render values start as copies of the given values, and the text doubles as the
        /// tooltip.
        /// </summary>
        public AlfaPortfolioItem(double anXValue, double anYValue, double aPower, string aText) : this()
        {
            xValue = anXValue;
            yValue = anYValue;
            power = aPower;

            xRenderValue = anXValue;
            yRenderValue = anYValue;
            powerRenderValue = aPower;

            text = aText;
            toolTip = aText;
        }

        public AlfaPortfolioItem(double anXValue, double anYValue, double aPower, string aText, AlfaReference aRef) : this(anXValue, anYValue, aPower, aText)
        {
            reference = aRef;
        }

        /// <summary>
        /// Duplicates every field set here, including reference and ItemIcon, which are assigned
        /// directly rather than through any copy call.
        /// </summary>
        public AlfaPortfolioItem(AlfaPortfolioItem anItem) : this()
        {
            xValue = anItem.xValue;
            yValue = anItem.yValue;
            power = anItem.power;

            xRenderValue = anItem.xRenderValue;
            yRenderValue = anItem.yRenderValue;
            powerRenderValue = anItem.powerRenderValue;

            text = anItem.text;
            toolTip = anItem.toolTip;
            symbolInside = anItem.symbolInside;
            bShowInLegend = anItem.bShowInLegend;

            category = anItem.category;
            shape = anItem.shape;
            borderColor = anItem.borderColor;
            cssClass = anItem.cssClass;
            color = anItem.color;
            reference = anItem.reference;
            ShapeSource = anItem.ShapeSource;
            ItemIcon = anItem.ItemIcon;
        }

        public AlfaMilestoneShape Shape
        {
            get { return shape; }
            set { shape = value; }
        }

        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        public string CssClass
        {
            get { return cssClass; }
            set { cssClass = value; }
        }

        public bool ShowInLegend
        {
            get { return bShowInLegend; }
            set { bShowInLegend = value; }
        }

        public string SymbolInside
        {
            get { return symbolInside; }
            set { symbolInside = value; }
        }

        public double XValue
        {
            get { return xValue; }
            set { xValue = value; }
        }

        public double YValue
        {
            get { return yValue; }
            set { yValue = value; }
        }

        public double XRenderValue
        {
            get { return xRenderValue; }
            set { xRenderValue = value; }
        }
        
        public double YRenderValue
        {
            get { return yRenderValue; }
            set { yRenderValue = value; }
        }

        public double Power
        {
            get { return power; }
            set { power = value; }
        }

        public double PowerRenderValue
        {
            get { return powerRenderValue; }
            set { powerRenderValue = value; }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }

        /// <summary>
        /// Returns a new item built by the copy constructor with the same field values.
        /// </summary>
        public AlfaPortfolioItem Copy()
        {
            return new AlfaPortfolioItem(this);
        }
    }

    public class AlfaPortfolioItemArray : AlfaSvgBusinessGraphicItemArray
    {
        public AlfaPortfolioItemArray() : base()
        {
        }

        /// <summary>
        /// Adds the same item objects as the source, so both arrays share their items; call Copy on
        /// each item to get independent ones.
        /// </summary>
        public AlfaPortfolioItemArray(AlfaPortfolioItemArray anArray) : this()
        {
            for (int i = 0; i < anArray.Count; i++)
                Add(anArray[i]);
        }

        public AlfaPortfolioItem this[int index]
        {
            get
            {
                return (AlfaPortfolioItem)((ArrayList)this)[index];
            }
            set
            {
                ((ArrayList)this)[index] = value;
            }
        }

        /// <summary>
        /// Defaults to descending order, with the largest power first.
        /// </summary>
        public void SortByPower()
        {
            SortByPower(true);
        }

        public void SortByPower(bool bDescending)
        {
            AlfaPortfolioItemPowerComparer aComparer = new AlfaPortfolioItemPowerComparer(bDescending);
            Sort(aComparer);
        }

        /// <summary>
        /// Numbers the items from 1 in their current order, so after SortByPower the strongest item
        /// gets 1.
        /// </summary>
        public void SetAutoNumber()
        {
            for (int i = 0; i < Count; i++)
            {
                AlfaPortfolioItem anItem = this[i];
                string s = (i + 1).ToString(CultureInfo.InvariantCulture);
                anItem.SymbolInside = s;
            }
        }

        /// <summary>
        /// Double.MinValue marks an item with no power, and such items are skipped. If no item has
        /// a power the range becomes 0 to 1. If all powers are equal the range is widened by one,
        /// so powers 5 and 5 give 5 to 6 and the span is never zero.
        /// </summary>
        public void CalculateMinMaxPower(out double minPower, out double maxPower)
        {
            minPower = Double.MaxValue;
            maxPower = Double.MinValue;
            for (int i = 0; i < Count; i++)
            {
                AlfaPortfolioItem anItem = this[i];
                if (anItem.Power != Double.MinValue)
                {
                    if (maxPower < anItem.Power)
                        maxPower = anItem.Power;
                    if (minPower > anItem.Power)
                        minPower = anItem.Power;
                }
            }
            if ((minPower == Double.MaxValue) || (maxPower == Double.MinValue))
            {
                minPower = 0;
                maxPower = 1;
            }
            if (minPower == maxPower)
            {
                maxPower = minPower + 1;
            }
        }
    }

    public class AlfaPortfolioItemPowerComparer : IComparer
    {
        private bool bDescending = true;

        public AlfaPortfolioItemPowerComparer() : base()
        {
        }

        public AlfaPortfolioItemPowerComparer(bool aDescending) : this()
        {
            bDescending = aDescending;
        }

        /// <summary>
        /// The same reference, including two nulls, compares equal. Otherwise a null first item
        /// sorts before and a null second item sorts after, and a non-item object makes the cast
        /// throw.
        /// </summary>
        public int Compare(object obj1, object obj2)
        {
            if (obj1 == obj2)
                return 0;

            AlfaPortfolioItem aDimItem1 = (AlfaPortfolioItem)obj1;
            AlfaPortfolioItem aDimItem2 = (AlfaPortfolioItem)obj2;
            if (aDimItem1 == null)
                return -1;
            if (aDimItem2 == null)
                return 1;

            if (bDescending)
            { 
                double aValue2 = aDimItem2.Power;
                // Comparing the second power to the first reverses the order: powers 2 and 7
                // return 1, so the item with 7 comes first.
                return aValue2.CompareTo(aDimItem1.Power);
            }
            else
            {
                double aValue1 = aDimItem1.Power;
                return aValue1.CompareTo(aDimItem2.Power);
            }
        }
    }
}
