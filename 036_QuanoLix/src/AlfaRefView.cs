/*
 * Holds references that pair a class name with an edit view and a show view, plus an ArrayList of
 * such references. The list can be converted to and from comma-separated text, and each reference
 * to and from XML attributes. In text form each entry is "Class-Edit:Show", with "*" written for
 * an empty view name. The three-argument constructor turns "*" back into an empty name when the
 * text is parsed. Copying with Set creates new AlfaRefView objects, so two arrays never share
 * entries.
 */
using System.Collections;
using System.Xml;

namespace QuanoLix
{
    public class AlfaRefView : IAlfaXmlSerializable
    {
        public string XmlElementTag
        {
            get
            {
                return "AlfaRefView";
            }
        }
        private string className = "";
        private string editViewName = "";
        private string showViewName = "";
        public AlfaRefView()
        {
        }
        /// <summary>
        /// A "*" in either view argument means no view, and the field stays empty. This undoes the
        /// placeholder that ToString writes.
        /// </summary>
        public AlfaRefView(string aClassName, string anEditView, string aShowView)
        {
            className = aClassName;
            if (anEditView != "*")
            {
                editViewName = anEditView;
            }
            if (aShowView != "*")
            {
                showViewName = aShowView;
            }
        }
        public AlfaRefView(AlfaRefView aRefView)
        {
            className = aRefView.className;
            editViewName = aRefView.editViewName;
            showViewName = aRefView.showViewName;
        }
        public void Set(AlfaRefView aRefView)
        {
            className = aRefView.className;
            editViewName = aRefView.editViewName;
            showViewName = aRefView.showViewName;
        }
        public string ClassName
        {
            get
            {
                return className;
            }
            set
            {
                className = value;
            }
        }
        public string EditView
        {
            get
            {
                return editViewName;
            }
            set
            {
                editViewName = value;
            }
        }
        public string ShowView
        {
            get
            {
                return showViewName;
            }
            set
            {
                showViewName = value;
            }
        }
        public override string ToString()
        {
            // Example: class "Order" with edit view "Edit" and an empty show view gives
            // "Order-Edit:*".
            string Result = className + "-";
            if (editViewName != "")
            {
                Result += editViewName + ":";
            }
            else
	        {
                Result += "*:";
	        }
            if (showViewName != "")
            {
                Result += showViewName;
            }
            else
	        {
                Result += "*";
	        }
            return Result;
        }
        /// <summary>
        /// Only the current element's attributes are read. Both "View" and "EditView" set the edit
        /// view, so if both are present the later one wins. Unknown attributes are ignored, and
        /// fields with no matching attribute keep their previous values.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Class")
                {
                    className = reader.Value;
                }
                else if (reader.Name == "View")
                {
                    editViewName = reader.Value;
                }
                else if (reader.Name == "EditView")
                {
                    editViewName = reader.Value;
                }
                else if (reader.Name == "ShowView")
                {
                    showViewName = reader.Value;
                }
            }
            // Moves the reader from the last attribute back to the element node, so the caller
            // continues from the element.
            reader.MoveToElement();
        }
        /// <summary>
        /// Always writes all three attributes, even empty ones, and uses "EditView" rather than
        /// "View".
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("AlfaRefView");
            xmlWriter.WriteAttributeString("Class", className);
            xmlWriter.WriteAttributeString("EditView", editViewName);
            xmlWriter.WriteAttributeString("ShowView", showViewName);
            xmlWriter.WriteEndElement();
        }
    }
    public class AlfaRefViewArray : ArrayList
    {
        /// <summary>
        /// Starts with capacity 2; the list still grows as entries are added.
        /// </summary>
        public AlfaRefViewArray() : base(2)
        {
        }
        public AlfaRefViewArray(int aSize) : base(aSize)
        {
        }
        /// <summary>
        /// Hides ArrayList's untyped indexer with a typed one. The getter's cast fails for any
        /// element that is not an AlfaRefView.
        /// </summary>
        public new AlfaRefView this[int index]
        {
            get
            {
                return (AlfaRefView)(base[index]);
            }
            set
            {
                base[index] = value;
            }
        }
        /// <summary>
        /// Clears this list first, then adds a fresh copy of each source entry, so later edits to
        /// the source don't reach this list.
        /// </summary>
        public void Set(AlfaRefViewArray anArray)
        {
            Clear();
            for (int i = 0; i < anArray.Count; i++)
            {
                AlfaRefView aRefView = new AlfaRefView();
                aRefView.Set(anArray[i]);
                Add(aRefView);
            }
        }
        public override string ToString()
        {
            string Result = "";
            for (int i = 0; i < Count; i++)
            {
                // Adds a comma before every entry except the first, so an empty array gives "".
                if (i > 0)
                {
                    Result = Result + ",";
                }
                Result += this[i].ToString();
            }
            return Result;
        }
        /// <summary>
        /// Replaces the contents with entries parsed from the text: first on ',', then on '-', then
        /// on ':'.
        /// </summary>
        public void Set(string aStr)
        {
            Clear();
            AlfaStrArray aStrArray = new AlfaStrArray();
            aStrArray.Set(aStr, ',');

            for (int i = 0; i < aStrArray.Count; i++)
            {
                AlfaStrArray tmpArray = new AlfaStrArray();
                tmpArray.Set(aStrArray[i], '-');
                // Skips any entry whose '-' split does not give exactly two parts.
                if (tmpArray.Count == 2)
                {
                    AlfaStrArray tmpArray2 = new AlfaStrArray();
                    tmpArray2.Set(tmpArray[1], ':');
                    // Two parts after the ':' split give both an edit view and a show view. Any
                    // other count except one drops the entry.
                    if (tmpArray2.Count == 2)
                    {
                        AlfaRefView Ref = new AlfaRefView(tmpArray[0], tmpArray2[0], tmpArray2[1]);
                        Add(Ref);
                    }
                    // With only one part, the show view is set to "".
                    if (tmpArray2.Count == 1)
                    {
                        AlfaRefView Ref = new AlfaRefView(tmpArray[0], tmpArray2[0], "");
                        Add(Ref);
                    }
                }
            }
        }
        /// <summary>
        /// Linear search with exact, case-sensitive comparison. Returns the first stored object
        /// itself, not a copy, or null when no entry matches.
        /// </summary>
        public AlfaRefView FindByClass(string aClassName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ClassName == aClassName)
                {
                    return this[i];
                }
            }
            return null;
        }
    }
}
