/*
 * Holds one bar, line or milestone of a gantt diagram, with its begin and end dates, colors, font,
 * caption, label and milestone settings, and its row. The constructors that take dates run
 * CheckBeginEnd, which records which dates were given and fills one missing date from the other
 * using a span of years. Hint reads those flags to show the given dates and "..." for missing
 * ones. SetDefaultTimeLineColor colors start-end lines from class settings, Dispose releases the
 * font, and WriteXml writes the main fields as one element.
 */
namespace PrideRen {
    using System.Drawing;
    using QuanoLix;
    using AlfaCore;
    using System.Xml;

    public class AlfaGanttItem : AlfaGanttItemBase {
        AlfaGanttDiagramRow row = null;
        Color backColor = Color.Transparent;
        Color foreColor = Color.Transparent;
        Color textColor = Color.Empty;
        Font font = null;
        System.DateTime begin = System.DateTime.Now;
        /// <summary>
        /// Set only by CheckBeginEnd and never cleared; the Begin and End setters leave these flags
        /// alone.
        /// </summary>
        bool bBeginDefined = false;
        System.DateTime end = System.DateTime.Now;
        bool bEndDefined = false;
        AlfaGanttItemType itemType = AlfaGanttItemType.Rectangle;
        string caption = "";
        string legentText = "";
        string groupValue = "";
        AlfaMilestoneGroup group;
        string icon = "";
        AlfaMilestoneVAlignment vAlignment;
        AlfaMilestoneShape shape;
        string labelText = "";
        string labelForeColor = "";
        string labelBackgroundColor = "";
        string labelBorderColor = "";
        string labelHeight = "";
        /// <summary>
        /// Span in years that CheckBeginEnd uses to fill a missing date.
        /// </summary>
        int years = 5;

        /// <summary>
        /// Takes the text color from the scheme. Begin and End start at the current time, but
        /// CheckBeginEnd is not run here, so both count as undefined and Hint shows "... - ..."
        /// until CheckBeginEnd is called.
        /// </summary>
        public AlfaGanttItem(AlfaGuiScheme aGuiScheme, AlfaRefImage aRefImage = null)
            : base(aGuiScheme, aRefImage) {
            textColor = guiScheme.AppFontColor;
        }

        public AlfaGanttItem(AlfaGuiScheme aGuiScheme,AlfaRefImage aRefImage,System.DateTime aBegin,System.DateTime anEnd)
            : this(aGuiScheme,aRefImage) {
            begin = aBegin;
            end = anEnd;
            CheckBeginEnd();
        }

        public AlfaGanttItem(AlfaGuiScheme aGuiScheme,System.DateTime aBegin,System.DateTime anEnd)
            : this(aGuiScheme,null,aBegin,anEnd) {
        }

        /// <summary>
        /// The item releases its font, so a Font assigned through the Font property is disposed
        /// along with the item.
        /// </summary>
        public override void Dispose() {
            if (font != null)
                font.Dispose();
            base.Dispose();
        }
        /// <summary>
        /// Only start-end lines are changed. The color starts at red and is replaced by the back
        /// color from the class settings, if that back color is set. The settings are looked up for
        /// aSemRef, or for the image reference when aSemRef is null or empty. Any exception during
        /// the lookup is swallowed, and red is kept.
        /// </summary>
        public void SetDefaultTimeLineColor(IAlfaContext aCntx,AlfaReference aSemRef = null)
        {
            if (ItemType == AlfaGanttItemType.StartEndLine){
                this.Color = Color.Red;
                try
                {
                    AlfaReference clsRef = aSemRef;
                    if (AlfaReference.IsNullOrEmpty(clsRef))
                    {
                        if (this.RefImage != null) clsRef = this.refImage.Reference;
                    }
                    if (!AlfaReference.IsNullOrEmpty(clsRef))
                    {
                        AlfaClassSettings classSettings = aCntx.GetClassSettings(clsRef);
                        if (classSettings != null)
                        {
                            if (classSettings.BackColor != Color.Empty)
                                this.Color = classSettings.BackColor;
                        }
                    }
                }
                catch
                {
                }
            }
        }
        public AlfaGanttDiagramRow Row { // read-write property
            get {
                return row;
            }
            set {
                row = value;
            }
        }

        /// <summary>
        /// Marks each date that is not MinValue as defined, then fills at most one missing side.
        /// Example: begin set and end at MinValue give end = begin + years (5 from the field's
        /// start), while EndUndefined stays true. With both dates at MinValue, nothing changes.
        /// </summary>
        public void CheckBeginEnd() {
            if (begin != System.DateTime.MinValue)
                bBeginDefined = true;
            if (end != System.DateTime.MinValue)
                bEndDefined = true;
            if (begin == System.DateTime.MinValue && end != System.DateTime.MinValue) {
                begin = end.AddYears(-years);
                return;
            }
            if (begin != System.DateTime.MinValue && end == System.DateTime.MinValue) {
                end = begin.AddYears(years);
                return;
            }
        }

        public int Years { // read-only property
            get {
                return years;
            }
            set {
                years = 5;
            }
        }

        public bool BeginUndefined { // read-only property
            get {
                return !bBeginDefined;
            }
        }

        public bool EndUndefined { // read-only property
            get {
                return !bEndDefined;
            }
        }

        public AlfaMilestoneGroup Group {
            get {
                return group;
            }
            set {
                group = value;
            }
        }

        public AlfaMilestoneVAlignment VAlignment {
            get {
                return vAlignment;
            }
            set {
                vAlignment = value;
            }
        }

        public AlfaMilestoneShape Shape {
            get {
                return shape;
            }
            set {
                shape = value;
            }
        }

        public string Icon {
            get {
                return icon;
            }
            set {
                icon = value;
            }
        }

        public Font Font { // read-write property
            get {
                return font;
            }
            set {
                font = value;
            }
        }

        public AlfaGanttItemType ItemType { // read-write property
            get {
                return itemType;
            }
            set {
                itemType = value;
            }
        }

        public System.DateTime Begin { // read-write property
            get {
                return begin;
            }
            set {
                begin = value;
            }
        }

        public System.DateTime End { // read-write property
            get {
                return end;
            }
            set {
                end = value;
            }
        }

        /// <summary>
        /// Color and BackColor read and write the same field.
        /// </summary>
        public Color Color { // read-write property
            get {
                return backColor;
            }
            set {
                backColor = value;
            }
        }

        public Color BackColor { // read-write property
            get {
                return backColor;
            }
            set {
                backColor = value;
            }
        }

        public Color ForeColor { // read-write property
            get {
                return foreColor;
            }
            set {
                foreColor = value;
            }
        }

        public Color TextColor { // read-write property
            get {
                return textColor;
            }
            set {
                textColor = value;
            }
        }

        public string Caption { // read-write property
            get {
                return caption;
            }
            set {
                caption = value;
            }
        }

        public string GroupValue { // read-write property
            get {
                return groupValue;
            }
            set {
                groupValue = value;
            }
        }

        public string LegendText { // read-write property
            get {
                return legentText;
            }
            set {
                legentText = value;
            }
        }
        public string LabelText { // read-write property
            get
            {
                return labelText;
            }
            set
            {
                labelText = value;
            }
        }
        public string LabelForeColor { // read-write property
            get
            {
                return labelForeColor;
            }
            set
            {
                labelForeColor = value;
            }
        }
        public string LabelBackgroundColor { // read-write property
            get
            {
                return labelBackgroundColor;
            }
            set
            {
                labelBackgroundColor = value;
            }
        }
        public string LabelBorderColor { // read-write property
            get
            {
                return labelBorderColor;
            }
            set
            {
                labelBorderColor = value;
            }
        }
        public string LabelHeight { // read-write property
            get
            {
                return labelHeight;
            }
            set
            {
                labelHeight = value;
            }
        }

        /// <summary>
        /// A hint set through the setter wins. Otherwise the result is "begin - end", with "..."
        /// for an undefined side and the image text in front when there is any.
        /// </summary>
        public override string Hint { // read-write property
            get {
                if (hint != "")
                    return hint;
                string result = "";
                if (this.refImage != null && this.refImage.Image != "")
                    result += this.refImage.Image;
                string dates = "";
                // An undefined begin shows as "...". The end is checked against MinValue as well,
                // so an end left at MinValue also shows as "...".
                if (begin != System.DateTime.MinValue && bBeginDefined)
                    dates += begin.ToShortDateString();
                else
                    dates += "...";
                dates += " - ";
                if (end != System.DateTime.MinValue && bEndDefined)
                    dates += end.ToShortDateString();
                else
                    dates += "...";
                // The separator appears only when there is image text to set apart from the dates;
                // for example, "Task : <begin> - ...".
                if (result != "")
                    result += " : ";
                result += dates;
                return result;
            }
            set {
                hint = value;
            }
        }

        /// <summary>
        /// Writes a single GanttItem element and closes it here, so calls can follow one another on
        /// the same writer. Dates use Unspecified mode so no time zone offset is added, and colors
        /// go through ColorTranslator.ToHtml. The Shape attribute holds the name of itemType, not
        /// the Shape property.
        /// </summary>
        public void WriteXml(AlfaXmlWriter wr) {
            wr.WriteStartElement("GanttItem");
            wr.WriteAttributeString("ID",XmlConvert.ToString(id));
            wr.WriteAttributeString("Reference",refImage.Reference.ToString());
            wr.WriteAttributeString("Text",refImage.Image);
            wr.WriteAttributeString("StartDate",XmlConvert.ToString(begin,XmlDateTimeSerializationMode.Unspecified));
            wr.WriteAttributeString("EndDate",XmlConvert.ToString(end,XmlDateTimeSerializationMode.Unspecified));
            wr.WriteAttributeString("BackColor",System.Drawing.ColorTranslator.ToHtml(backColor));
            wr.WriteAttributeString("TextColor",System.Drawing.ColorTranslator.ToHtml(textColor));
            wr.WriteAttributeString("Shape",System.Enum.GetName(typeof(AlfaGanttItemType),itemType));
            wr.WriteEndElement();
        }
    }
}
