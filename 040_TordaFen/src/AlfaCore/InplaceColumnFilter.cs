/*
 * Filters the string values of one grid column in one of two ways. In pattern mode a value must
 * start with the pattern or contain it, and case can be ignored. In preselection mode a value must
 * be a key that is marked true in a sorted list of candidate values. The state can be saved as XML
 * through attributes and a wrapper that writes each key and flag as its own element. It can also
 * be written to and read back from an AlfaBuffer in a fixed order. Apply is the single entry point
 * for matching, and IsEmpty tells whether the filter would restrict anything at all.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace AlfaCore
{
    [XmlRoot(ElementName = "InplaceColumnFilter")]
    public class InplaceColumnFilter
    {
        private string pattern = "";
        /// <summary>
        /// A lower-case copy of the pattern used for matching that ignores case. Pattern, Clear,
        /// Copy and GetFromBuffer keep it in step with the pattern.
        /// </summary>
        private string lCasePattern = "";
        private FilterPatternMode patternMode;
        private bool bCaseSensitive;
        private bool bShowPreselection;
        /// <summary>
        /// Candidate values sorted by key. A true value means the entry is selected, so its
        /// position in Keys is what the selection indices refer to.
        /// </summary>
        private SortedList<string, bool> preSelection = new SortedList<string, bool>();
        private int colIndex = -1;

        /// <summary>
        /// Only read and written by the buffer methods.
        /// </summary>
        private int[] preSelIndices;

        public InplaceColumnFilter()
            : this(-1)
        {
        }

        public InplaceColumnFilter(int aColIndex)
        {
            Clear();
            this.colIndex = aColIndex;
        }

        [XmlAttribute(AttributeName = "Pattern")]
        public string Pattern
        {
            get { return pattern; }
            // The lower-case copy is rebuilt on every set, which also happens during XML reading
            // because LCasePattern has no setter and is not serialized. A null value throws here.
            set
            {
                pattern = value;
                lCasePattern = pattern.ToLower();
            }
        }

        public string LCasePattern
        {
            get { return lCasePattern; }
        }

        [XmlAttribute(AttributeName = "PatternMode")]
        public FilterPatternMode PatternMode
        {
            get { return patternMode; }
            set { patternMode = value; }

        }

        [XmlAttribute(AttributeName = "ShowPreselection")]
        public bool ShowPreselection
        {
            get { return bShowPreselection; }
            set { bShowPreselection = value; }
        }

        [XmlIgnore]
        public SortedList<string, bool> PreSelection
        {
            get { return preSelection; }
        }

        /// <summary>
        /// The getter wraps the live list without copying it. The setter keeps the current list
        /// when the wrapper carries none.
        /// </summary>
        [XmlElement(ElementName = "PreselWrapper")]
        public PreselXMLWrapper PreselWrapper
        {
            get
            {
                PreselXMLWrapper wrapper =
                    new PreselXMLWrapper(preSelection);
                return wrapper;
            }

            set
            {
                if (value.Array != null)
                    this.preSelection = value.Array;
            }
        }

        [XmlAttribute(AttributeName = "CaseSensitive")]
        public bool CaseSensitive
        {
            get { return bCaseSensitive; }
            set { bCaseSensitive = value; }
        }

        /// <summary>
        /// The filter restricts nothing when pattern mode has an empty pattern, or when
        /// preselection mode has no entry marked true. For example, preselection mode with three
        /// candidates all false counts as empty, even if a pattern is set.
        /// </summary>
        [XmlIgnore]
        public bool IsEmpty
        {
            get
            {
                bool bSelection = HasSelection();
                return (String.IsNullOrEmpty(this.pattern) && !bShowPreselection)
                    || (bShowPreselection && !bSelection);
            }
        }

        [XmlAttribute(AttributeName = "ColIndex")]
        public int ColIndex
        {
            get { return colIndex; }
            set { colIndex = value; }
        }

        /// <summary>
        /// Resets to a case-insensitive StartsWith pattern mode with no candidates. The column
        /// index is not changed.
        /// </summary>
        public void Clear()
        {
            pattern = "";
            lCasePattern = "";
            patternMode = FilterPatternMode.StartsWith;
            bCaseSensitive = false;
            bShowPreselection = false;
            preSelection.Clear();
        }

        /// <summary>
        /// Adds a new candidate as unselected. A key already present keeps its current selection
        /// flag.
        /// </summary>
        public bool AddToPreselection(string aStr)
        {
            bool bChangedPreselection = false;

            if (!preSelection.ContainsKey(aStr))
                preSelection.Add(aStr, false);

            return bChangedPreselection;
        }

        /// <summary>
        /// Copies every setting and rebuilds the candidate list from the source entries. The column
        /// index stays as it is.
        /// </summary>
        public void Copy(InplaceColumnFilter fromFilter)
        {
            this.pattern = fromFilter.pattern;
            this.lCasePattern = fromFilter.lCasePattern;
            this.patternMode = fromFilter.patternMode;
            this.bCaseSensitive = fromFilter.bCaseSensitive;
            this.bShowPreselection = fromFilter.bShowPreselection;
            this.preSelection.Clear();

            foreach (KeyValuePair<string, bool> keyValue in fromFilter.preSelection)
                this.preSelection[keyValue.Key] = keyValue.Value;
        }

        /// <summary>
        /// Expects non-negative integers separated by single spaces, as positions in the sorted
        /// keys, for example "0 2". A token that is not a number makes int.Parse throw. An empty or
        /// null string clears the selection.
        /// </summary>
        public void SetSelection(string aSelStr)
        {
            List<int> sel = new List<int>();

            if (!String.IsNullOrEmpty(aSelStr))
            {
                string[] split = aSelStr.Split(' ');
                foreach (string str in split)
                {
                    int no = int.Parse(str);
                    sel.Add(no);
                }
            }
            this.SetSelection(sel);
        }
        /// <summary>
        /// Clears all flags first, so only the given positions end up selected. A position outside
        /// the key list throws.
        /// </summary>
        public void SetSelection(List<int> sel)
        {
            ClearSelection();
            for (int i = 0; i < sel.Count; i++)
            {
                int ii = sel[i];
                string key = this.preSelection.Keys[ii];
                preSelection[key] = true;
            }
        }

        public void ClearSelection()
        {
            for (int i = 0; i < preSelection.Keys.Count; i++)
            {
                string key = this.preSelection.Keys[i];
                preSelection[key] = false;
            }
        }

        public bool HasSelection()
        {
            return this.preSelection.Any(x => x.Value);
        }

        public List<string> GetSelection()
        {
            List<string> res = new List<string>();

            for (int i = 0; i < preSelection.Keys.Count; i++)
            {
                string key = this.preSelection.Keys[i];
                if (preSelection[key])
                    res.Add(key);
            }

            return res;
        }

        /// <summary>
        /// Preselection mode uses an exact, case-sensitive key comparison whatever CaseSensitive
        /// says. Pattern mode delegates to FitsPatterrn.
        /// </summary>
        public bool Apply(string aVal)
        {
            bool bApply = false;

            if (bShowPreselection)
                bApply = this.preSelection.Any(x => x.Key == aVal && x.Value);
            else
                bApply = FitsPatterrn(aVal);

            return bApply;

        }

        /// <summary>
        /// An empty pattern matches every value. Contains compares ordinally, while
        /// StartsWith(string) uses the current culture, and ToLower also follows the current
        /// culture.
        /// </summary>
        public bool FitsPatterrn(string aVal)
        {
            bool bFits = false;

            string s = bCaseSensitive ? aVal : aVal.ToLower();
            string p = bCaseSensitive ? pattern : lCasePattern;

            if (PatternMode == FilterPatternMode.Contains)
                bFits = s.Contains(p);
            else
                bFits = s.StartsWith(p);

            return bFits;
        }

        /// <summary>
        /// GetFromBuffer reads these fields back in exactly this order, so any change here must be
        /// made there too. The candidates are written as a count followed by key and flag pairs,
        /// then a flag that tells whether an index array follows.
        /// </summary>
        internal void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            aBuffer.Put(this.pattern);
            aBuffer.Put(this.lCasePattern);
            aBuffer.Put((int)this.patternMode);
            aBuffer.Put(this.bCaseSensitive);
            aBuffer.Put(this.bShowPreselection);
            aBuffer.Put(this.colIndex);
            aBuffer.Put(this.preSelection.Count);

            foreach (KeyValuePair<string, bool> keyValue in this.preSelection)
            {
                aBuffer.Put(keyValue.Key);
                aBuffer.Put(keyValue.Value);
            }

            if (preSelIndices == null)
                aBuffer.Put(false);
            else
            {
                aBuffer.Put(true);
                aBuffer.Put(preSelIndices.Length);

                for (int i = 0; i < preSelIndices.Length; i++)
                    aBuffer.Put(preSelIndices[i]);
            }
        }

        /// <summary>
        /// Replaces the candidate list with a new one instead of clearing it, so a list obtained
        /// earlier from PreSelection is no longer the filter's list. A duplicate key in the buffer
        /// makes Add throw.
        /// </summary>
        internal void GetFromBuffer(AlfaBuffer aBuffer)
        {
            this.pattern = aBuffer.GetString();
            this.lCasePattern = aBuffer.GetString();
            this.patternMode = (FilterPatternMode)aBuffer.GetInt();
            this.bCaseSensitive = aBuffer.GetBoolean();
            this.bShowPreselection = aBuffer.GetBoolean();
            this.colIndex = aBuffer.GetInt();
            this.preSelection = new SortedList<string, bool>();

            int pCount = aBuffer.GetInt();

            for (int i = pCount; i > 0; i--)
            {
                string key = aBuffer.GetString();
                bool val = aBuffer.GetBoolean();
                preSelection.Add(key, val);
            }

            bool bHasSelIndices = aBuffer.GetBoolean();
            if (bHasSelIndices)
            {
                int len = aBuffer.GetInt();

                this.preSelIndices = new int[len];

                for (int i = 0; i < len; i++)
                    preSelIndices[i] = aBuffer.GetInt();
            }
            else
                preSelIndices = null;
        }

        /// <summary>
        /// Komanda iz grida u kojoj se navodi koju primjenu filterracije zahtjeva (prikaz filtracionog prozora ili je nakon promjene na
        /// radnom prostoru
        /// </summary>
        public enum ClienCommand
        {
            ShowFilter,
            FilterChanged,
            Clear,
            ClearAll,
            Submit
        }

        /// <summary>
        /// Nacin na koji se vrsi poredjenje patterna i stringa
        /// </summary>
        public enum FilterPatternMode
        {
            StartsWith,
            Contains
        }

        /// <summary>
        /// Writes the candidate list as a sequence of elements named by ElmTagName, each with the
        /// key in "k" and the flag in "v".
        /// </summary>
        public class PreselXMLWrapper : System.Xml.Serialization.IXmlSerializable
        {
            public const string ElmTagName = "el";

            private SortedList<string, bool> array;

            public PreselXMLWrapper()
                : this(null)
            {
            }

            public PreselXMLWrapper(SortedList<string, bool> anArray = null)
            {
                this.array = anArray;

                if (array == null)
                    array = new SortedList<string, bool>();
            }

            public SortedList<string, bool> Array
            {
                get { return array; }
            }

            System.Xml.Schema.XmlSchema System.Xml.Serialization.IXmlSerializable.GetSchema()
            {
                return null;
            }

            /// <summary>
            /// Reads element after element until the first end tag not named "el", which is the
            /// wrapper's own end tag, and the final Read moves past it. For an empty wrapper
            /// element the loop is skipped and only that Read runs. A missing "v" attribute or a
            /// duplicate key throws.
            /// </summary>
            void System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
            {
                array.Clear();
                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        if ((reader.NodeType == System.Xml.XmlNodeType.EndElement) && (reader.Name != ElmTagName))
                            break;
                        else if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (reader.Name == ElmTagName))
                        {
                            string key = reader.GetAttribute("k");
                            bool val = System.Xml.XmlConvert.ToBoolean(reader.GetAttribute("v"));
                            array.Add(key, val);
                        }
                    }
                }
                reader.Read();
            }

            void System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
            {
                for (int i = 0; i < array.Keys.Count; i++)
                {
                    writer.WriteStartElement(ElmTagName);
                    string key = array.Keys[i];
                    bool val = array[key];
                    writer.WriteAttributeString("k", key);
                    writer.WriteAttributeString("v", System.Xml.XmlConvert.ToString(val));
                    writer.WriteEndElement();
                }
            }
        }
    }
}
