/*
 * Holds the configuration for a slider-style item control: the attached control, value range and
 * step, widths, heights, spacing, colours, border styles, image size and the names of the name and
 * value columns. Every member only stores and returns a value, except the Mode setter, which also
 * sets the lockable flag from the chosen mode. Nothing here lays out or draws anything, so
 * whatever reads these values has to apply them itself. Init has an empty body, so constructing
 * the manager and setting properties is all that is needed before its values are read.
 */
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using BellaTra;
using PrideRen;

namespace AlfaDesign
{
    public class AlfaSliderControlManager
    {
        /// <summary>
        /// Control this manager is attached to; null after the parameterless constructor until the
        /// Control property is set.
        /// </summary>
        private AlfaControl control;
        private AlfaDataSet dataSet;
        /// <summary>
        /// Default enum value until Mode is assigned; only assignments through the Mode property
        /// also update bLockable.
        /// </summary>
        private AlfaSliderSetType mode;
        /// <summary>
        /// Starts false and can be set through IsLockable, but every later Mode assignment
        /// overwrites it.
        /// </summary>
        private bool bLockable = false;
        private bool bReadOnly = false;
        /// <summary>
        /// Range defaults are 0 to 100 in steps of 1, and compareValue also starts at 100; none of
        /// the setters checks that min stays below max or that the step is positive.
        /// </summary>
        private double rangeMaxValue = 100;
        private double rangeMinValue = 0;
        private double rangeStep = 1;
        private double compareValue = 100;
        /// <summary>
        /// Stored as a plain percentage with no clamping, and this class never derives
        /// itemNameWidth from it, so the two values can disagree.
        /// </summary>
        private int itemNameWidthInPercent = 50; 
        private int itemNameWidth = 0;
        /// <summary>
        /// Public field that the ItemValueWidth property also wraps, so writing through either path
        /// changes the same storage.
        /// </summary>
        public int itemValueWidth = 0;
        private int itemValueTextWidth = 40; 

        /// <summary>
        /// These colour and border fields are public and are also wrapped by properties; both paths
        /// read and write the same values.
        /// </summary>
        public Color itemNameBackColor = Color.Transparent;
        public Color itemNameForeColor = Color.Black;
        public BorderStyle itemNameBorderStyle = BorderStyle.Fixed3D;
        public Color itemValueBackColor = Color.Transparent;
        public Color itemValueForeColor = Color.Black;
        public BorderStyle itemValueBorderStyle = BorderStyle.Fixed3D;
        private Color itemValueTextBackColor = Color.Transparent;
        private Color itemValueTextForeColor = Color.Black;

        private BorderStyle itemValueTextBorderStyle = BorderStyle.Fixed3D;
        private string itemValueTextValue = "";
        /// <summary>
        /// Default item height of 17 pixels, reachable both directly and through ItemHeight.
        /// </summary>
        public int itemHeight = 17;
        private Color itemBarColor = Color.Transparent;
        /// <summary>
        /// Zero means no bar width or knob width has been configured yet; no code here swaps in
        /// another value for zero.
        /// </summary>
        private int itemBarWidth = 0;
        private int itemBarKnobWidth = 0;
        private BorderStyle itemBarBorderStyle = BorderStyle.Fixed3D;
        private Color itemBarUsedColor = Color.LightSlateGray;
        /// <summary>
        /// Spacing in pixels between stacked items and between the image and the bar; both default
        /// to 1.
        /// </summary>
        private int heightBetweenItems = 1;
        private int wdthBetweenImgAndBar = 1;
        /// <summary>
        /// Default column names looked up in the data; change them when the source uses other
        /// column names.
        /// </summary>
        private string nameColumn = "Name";
        private string valueColumn = "Value";
        /// <summary>
        /// imageWidth and imageSize are kept separately, so setting one does not update the other.
        /// </summary>
        private int imageWidth = 16;
        private Size imageSize = new Size(16, 16);
        private BorderStyle imageBorderStyle = BorderStyle.Fixed3D;
        public AlfaControl Control
        {
            get { return this.control; }
            set { this.control = value; }
        }
        /// <summary>
        /// Read-only: the property has no setter, and no constructor here takes a data set.
        /// </summary>
        public AlfaDataSet DataSet
        {
            get { return this.dataSet; }
        }
        public int ItemBarKnobWidth
        {
            get { return this.itemBarKnobWidth; }
            set { this.itemBarKnobWidth = value; }
        }
        public int ItemBarWidth
        {
            get { return this.itemBarWidth; }
            set { this.itemBarWidth = value; }
        }
        public int HeightBetweenItems
        {
            get { return this.heightBetweenItems; }
            set { this.heightBetweenItems = value; }
        }
        public int ItemNameWidth
        {
            get { return this.itemNameWidth; }
            set { this.itemNameWidth = value; }
        }
        public int WidthBetweenImgAndBar
        {
            get { return this.wdthBetweenImgAndBar; }
            set { this.wdthBetweenImgAndBar = value; }
        }
        public Color ItemBarColor
        {
            get { return this.itemBarColor; }
            set { this.itemBarColor = value; }
        }
        public int ImageWidth
        {
            get { return this.imageWidth; }
            set { this.imageWidth = value; }
        }
        public BorderStyle ItemBarBorderStyle
        {
            get { return this.itemBarBorderStyle; }
            set { this.itemBarBorderStyle = value; }
        }
        public BorderStyle ImageBorderStyle
        {
            get { return this.imageBorderStyle; }
            set { this.imageBorderStyle = value; }
        }
        public Size ImageSize
        {
            get { return this.imageSize; }
            set { this.imageSize = value; }
        }
        public int ItemHeight
        {
            get
            {
                return itemHeight;
            }
            set
            {
                this.itemHeight = value;
            }
        }
        public Color ItemBarUsedColor
        {
            get
            {
                return itemBarUsedColor;
            }
            set
            {
                this.itemBarUsedColor = value;
            }
        }
        public string NameColumn
        {
            get
            {
                return nameColumn;
            }
            set
            {
                this.nameColumn = value;
            }
        }
        public string ValueColumn
        {
            get
            {
                return valueColumn;
            }
            set
            {
                this.valueColumn = value;
            }
        }
        /// <summary>
        /// A direct assignment lasts only until the next Mode assignment, so set Mode first when
        /// both are needed.
        /// </summary>
        public bool IsLockable
        {
            get { return this.bLockable; }
            set { this.bLockable = value; }
        }
        public AlfaSliderSetType Mode
        {
            get { return this.mode; }
            // The mode fixes lockability: SumEqual gives true and any other value gives false. For
            // example, setting Mode to SumEqual and then to another mode leaves IsLockable false,
            // even if it had been set to true in between.
            set 
            { 
                this.mode = value;
                if(this.mode == AlfaSliderSetType.SumEqual)
                {
                    this.bLockable = true;
                }
                else
                {
                    this.bLockable = false;
                }
            }
        }
        public bool ReadOnly
        {
            get { return this.bReadOnly; }
            set { this.bReadOnly = value; }
        }
        public double RangeMinValue
        {
            get { return this.rangeMinValue; }
            set { this.rangeMinValue = value; }
        }
        public double RangeMaxValue
        {
            get { return this.rangeMaxValue; }
            set { this.rangeMaxValue = value; }
        }
        public double RangeStep
        {
            get { return this.rangeStep; }
            set { this.rangeStep = value; }
        }
        public double CompareValue
        {
            get { return this.compareValue; }
            set { this.compareValue = value; }
        }
        /// <summary>
        /// The value is stored as given, so 150 or -10 is kept unchanged.
        /// </summary>
        public int ItemNameWidthInPercent
        {
            get { return this.itemNameWidthInPercent; }
            set
            {
                this.itemNameWidthInPercent = value;
            }
        }
        public Color ItemNameBackColor
        {
            get { return this.itemNameBackColor; }
            set { this.itemNameBackColor = value; }
        }
        public Color ItemNameForeColor
        {
            get { return this.itemNameForeColor; }
            set { this.itemNameForeColor = value; }
        }
        public Color ItemValueBackColor
        {
            get { return this.itemValueBackColor; }
            set { this.itemValueBackColor = value; }
        }
        public Color ItemValueForeColor
        {
            get { return this.itemValueForeColor; }
            set { this.itemValueForeColor = value; }
        }
        public int ItemValueWidth
        {
            get { return this.itemValueWidth; }
            set { this.itemValueWidth = value; }
        }
        public BorderStyle ItemNameBorderStyle
        {
            get { return this.itemNameBorderStyle; }
            set { this.itemNameBorderStyle = value; }
        }
        public BorderStyle ItemValueBorderStyle
        {
            get { return this.itemValueBorderStyle; }
            set { this.itemValueBorderStyle = value; }
        }
        public Color ItemValueTextBackColor
        {
            get { return this.itemValueTextBackColor; }
            set { this.itemValueTextBackColor = value; }
        }
        public Color ItemValueTextForeColor
        {
            get { return this.itemValueTextForeColor; }
            set { this.itemValueTextForeColor = value; }
        }
        public int ItemValueTextWidth
        {
            get { return this.itemValueTextWidth; }
            set { this.itemValueTextWidth = value; }
        }
        public BorderStyle ItemValueTextBorderStyle
        {
            get { return this.itemValueTextBorderStyle; }
            set { this.itemValueTextBorderStyle = value; }
        }
        public string ItemValueTextValue
        {
            get { return this.itemValueTextValue; }
            set { this.itemValueTextValue = value; }
        }
        
        /// <summary>
        /// Attaches the manager to a control right away; the other settings keep their field
        /// defaults.
        /// </summary>
        public AlfaSliderControlManager(AlfaControl aControl)
        {
            this.control = aControl;
        }
        /// <summary>
        /// Leaves control null; assign Control before anything reads it.
        /// </summary>
        public AlfaSliderControlManager()
        {
        }
        /// <summary>
        /// Empty body, so calling it changes no state and needs no particular order.
        /// </summary>
        public void Init()
        {
        }
    }
}
