using System;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace AlfaCore
{
    /// <summary>
    /// One phase (state) of an object's lifecycle: its definition read from XML (name, short name,
    /// hint, colour, default length, warning time, UI style) and, for a stored phase, its dates
    /// and the reference of the TimeStatus instance that holds them.
    /// </summary>
    public class ObjectPhase
    {
        /// <summary>
        /// Element name of a phase in the ObjectStateManager definition.
        /// </summary>
        public static string XMLTAG = "ObjectStateDef";

        /// <summary>
        /// Colour of a phase whose definition names none.
        /// </summary>
        public static readonly Color DefaultColor = Color.Gray;

        private string name = "";
        private string nameTr = "";
        private string shortName = "";
        private string hint = "";
        private string uiStyle = "";
        private Color color = DefaultColor;
        private int defaultLength;
        private int warningTime;
        private DateTime start = DateTime.MinValue;
        private DateTime end = DateTime.MinValue;
        private QuanoLix.AlfaReference reference = QuanoLix.AlfaReference.Empty;
        private bool isActive;

        #region public member functions

        public ObjectPhase()
        {
        }

        /// <summary>
        /// Copies the definition and the dates; the reference object is shared.
        /// </summary>
        public ObjectPhase(ObjectPhase aPhase)
        {
            name = aPhase.name;
            nameTr = aPhase.nameTr;
            shortName = aPhase.shortName;
            hint = aPhase.hint;
            uiStyle = aPhase.uiStyle;
            color = aPhase.color;
            defaultLength = aPhase.defaultLength;
            warningTime = aPhase.warningTime;
            start = aPhase.start;
            end = aPhase.end;
            reference = aPhase.reference;
            isActive = aPhase.isActive;
            IsActivePeriodStart = aPhase.IsActivePeriodStart;
            IsActivePeriodEnd = aPhase.IsActivePeriodEnd;
            Selected = aPhase.Selected;
        }

        /// <summary>
        /// Untranslated phase name, as stored in the Status property.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value ?? ""; }
        }

        /// <summary>
        /// Translated phase name for display.
        /// </summary>
        public string NameTr
        {
            get { return this.nameTr; }
            set { this.nameTr = value ?? ""; }
        }

        /// <summary>
        /// Abbreviation of the phase; the name when none is defined.
        /// </summary>
        public string ShortName
        {
            get { return this.shortName != "" ? this.shortName : this.name; }
            set { this.shortName = value ?? ""; }
        }

        public string Hint
        {
            get { return this.hint; }
            set { this.hint = value ?? ""; }
        }

        /// <summary>
        /// UI style in the form [ClassName]:[UI Style Key]; the theme's background colour of that
        /// style replaces Color.
        /// </summary>
        public string UIStyle
        {
            get { return this.uiStyle; }
            set { this.uiStyle = value ?? ""; }
        }

        public Color Color
        {
            get { return this.color; }
            set { this.color = value; }
        }

        /// <summary>
        /// Default length of the phase in months.
        /// </summary>
        public int DefaultLength
        {
            get { return this.defaultLength; }
            set { this.defaultLength = value; }
        }

        /// <summary>
        /// Days before the phase end from which a warning is given.
        /// </summary>
        public int WarningTime
        {
            get { return this.warningTime; }
            set { this.warningTime = value; }
        }

        public DateTime Start
        {
            get { return this.start; }
            set { this.start = value; }
        }

        public DateTime End
        {
            get { return this.end; }
            set { this.end = value; }
        }

        /// <summary>
        /// Reference of the TimeStatus instance that stores the phase; empty when none.
        /// </summary>
        public QuanoLix.AlfaReference Reference
        {
            get { return this.reference; }
            set { this.reference = value ?? QuanoLix.AlfaReference.Empty; }
        }

        public bool IsActive
        {
            get { return this.isActive; }
            set { this.isActive = value; }
        }

        /// <summary>
        /// True for the phase where the object's active period starts or ends (the lifecycle editor
        /// marks them; the retire handler stops at the period's end).
        /// </summary>
        public bool IsActivePeriodStart { get; set; }
        public bool IsActivePeriodEnd { get; set; }

        /// <summary>
        /// True for the phase selected in the lifecycle editor.
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Reads the phase from the attributes of the current element and leaves the reader on
        /// the element's end (or on the element itself when it is empty), so the caller's loop
        /// goes on with the next sibling.
        /// </summary>
        public void ReadXml(XmlTextReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                string value = reader.Value;
                switch (reader.Name.ToLowerInvariant())
                {
                    case "name":
                        this.Name = value;
                        break;
                    case "shortname":
                        this.ShortName = value;
                        break;
                    case "hint":
                        this.Hint = value;
                        break;
                    case "uistyle":
                        this.UIStyle = value;
                        break;
                    case "color":
                        if (value != "")
                            this.color = AlfaColorTranslator.FromHtml(value);
                        break;
                    case "defaultlength":
                    case "deflength":
                        int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out this.defaultLength);
                        break;
                    case "warningtime":
                        int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out this.warningTime);
                        break;
                    default:
                        break;
                }
            }
            reader.MoveToElement();
            if (this.nameTr == "")
                this.nameTr = this.name;
            if (reader.IsEmptyElement)
                return;
            // Child content is not used; it is read through up to the element's own end tag.
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    return;
            }
        }

        public override string ToString()
        {
            return this.nameTr != "" ? this.nameTr : this.name;
        }
        #endregion
    }
}
