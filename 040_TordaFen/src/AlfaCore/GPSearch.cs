using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The search field of a guide page or view: an application link (the business function,
    /// report or view that runs the search, with its arguments) with its placeholder text,
    /// tooltip and auto-fill settings.
    /// </summary>
    public class GPSearch : GPAppLink
    {
        private GPStartPageBase page;
        private bool bUseLookAhead;
        private bool bVisible = true;
        private string lookAheadColumsStr = "";

        public GPSearch(GPStartPageBase aPage) : base(aPage.Project)
        {
            page = aPage;
        }

        public override GPDesignerNodeType Type
        {
            get { return GPDesignerNodeType.Search; }
        }

        public override string DisplayName
        {
            get { return Tr.Translate("Search field"); }
        }

        /// <summary>
        /// The page or view the search field belongs to.
        /// </summary>
        public GPStartPageBase Page
        {
            get { return page; }
        }

        /// <summary>
        /// When set, results are proposed while the user types.
        /// </summary>
        public bool UseLookAhead
        {
            get { return bUseLookAhead; }
            set { bUseLookAhead = value; }
        }

        /// <summary>
        /// Whether the page shows the search field.
        /// </summary>
        public bool Visible
        {
            get { return bVisible; }
            set { bVisible = value; }
        }

        /// <summary>
        /// The zero-based columns of the search result shown in the auto-fill drop-down, comma
        /// separated; empty for the whole row.
        /// </summary>
        public string LookAheadColumsStr
        {
            get { return lookAheadColumsStr; }
            set { lookAheadColumsStr = value ?? ""; }
        }

        /// <summary>
        /// The auto-fill columns as numbers (empty for the whole row).
        /// </summary>
        public List<int> GetLookAheaadColumns()
        {
            List<int> columns = new List<int>();
            CheckLookAheadColumnsString(lookAheadColumsStr, columns);
            return columns;
        }

        /// <summary>
        /// True when aString is empty or a comma-separated list of non-negative integers; the
        /// numbers are added to aColumns when it is not null.
        /// </summary>
        public static bool CheckLookAheadColumnsString(string aString, List<int> aColumns)
        {
            if (string.IsNullOrWhiteSpace(aString))
                return true;
            List<int> parsed = new List<int>();
            foreach (string part in aString.Split(','))
            {
                int column;
                if (!Int32.TryParse(part.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out column))
                    return false;
                parsed.Add(column);
            }
            if (aColumns != null)
                aColumns.AddRange(parsed);
            return true;
        }

    #region Xml methods

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            base.WriteStartElement(xmlWriter);
            xmlWriter.WriteAttributeString("tooltip", Tooltip);
            xmlWriter.WriteAttributeString("useLookAhead", bUseLookAhead.ToString());
            xmlWriter.WriteAttributeString("visible", bVisible.ToString());
            xmlWriter.WriteAttributeString("lookAheadColumns", lookAheadColumsStr);
        }

        protected override void ReadXmlAttributes(XmlTextReader xmlReader)
        {
            base.ReadXmlAttributes(xmlReader);
            Tooltip = GetXmlAttributeString(xmlReader, "tooltip");
            bool aFlag;
            bUseLookAhead = Boolean.TryParse(GetXmlAttributeString(xmlReader, "useLookAhead"), out aFlag) && aFlag;
            bVisible = !Boolean.TryParse(GetXmlAttributeString(xmlReader, "visible"), out aFlag) || aFlag;
            lookAheadColumsStr = GetXmlAttributeString(xmlReader, "lookAheadColumns");
        }

    #endregion
    }
}
