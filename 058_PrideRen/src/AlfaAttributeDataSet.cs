/*
 * Holds a set of attribute definitions and their values, lets callers read typed values with a
 * fallback default, and saves or loads both as one XML element. Writing puts the definition array
 * before the value array, and reading relies on that order, because values are resolved against a
 * name-to-definition table built from the definitions already loaded. The typed getters go through
 * IsDefined first and turn any lookup or conversion exception into a logged message plus the
 * caller's default. A comparer at the end orders attribute values by their definition name.
 */
using QuanoLix;
using System;
using System.Collections;
using System.Xml;
using System.Data;
using System.IO;
using System.Text;

namespace PrideRen
{
    /// <summary>
    /// Pairs one definition array with one value array; values are looked up by the name of their
    /// definition.
    /// </summary>
    public class AttributeBox
    {
        private AttributeDefArray defs = new AttributeDefArray();
        private AttributeValueArray values = new AttributeValueArray();

        public AttributeBox()
        {
        }

        public AttributeDefArray Defs
        {
            get { return defs; }
        }

        public AttributeValueArray Values
        {
            get { return values; }
        }

        /// <summary>
        /// Emits an AttributeBox element whose children are the definitions followed by the values,
        /// the order ReadXml(XmlReader) depends on.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("AttributeBox");
            defs.WriteXml(writer);
            values.WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Serializes through WriteXml into a memory stream, then rewinds and decodes the bytes as
        /// UTF-8. Any exception during writing yields an empty string rather than partial XML.
        /// </summary>
        public string GetXmlString()
        {
            System.IO.MemoryStream lStream = new System.IO.MemoryStream(1024);

            AlfaXmlWriter lWriter = null;
            try
            {
                lWriter = new AlfaXmlWriter(lStream, System.Text.Encoding.UTF8);
                WriteXml(lWriter);
                lWriter.Flush();
            }
            catch (System.Exception)
            {
                if (lWriter != null)
                    lWriter.Close();
                return "";
            }

            // The stream position sits at the end after writing, so it must be reset before
            // reading it back.
            lStream.Position = 0;
            StreamReader lReader = new StreamReader(lStream, System.Text.Encoding.UTF8);
            string lStr = lReader.ReadToEnd();
            lReader.Close();

            return lStr;
        }

        /// <summary>
        /// Parses a string produced by GetXmlString. An empty string returns at once, so a failed
        /// save round-trips to an unchanged box.
        /// </summary>
        public void ReadXml(string aStr)
        {
            if (aStr == "") return;

            XmlTextReader lReader = null;
            StringReader lStrReader = null;
            try
            {
                lStrReader = new StringReader(aStr);
                lReader = new XmlTextReader(lStrReader);
                // Turns off resolution of external entities and DTDs referenced by the input.
                lReader.XmlResolver = null;

                while (lReader.Read())
                {
                    switch (lReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (lReader.Name == "AttributeBox")
                                ReadXml(lReader);
                            break;
                        // Any end tag reached at this outer level ends parsing, so content after
                        // the first closing tag is ignored.
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                if (lStrReader != null)
                    lStrReader.Close();
                if (lReader != null)
                    lReader.Close();
            }
        }

        /// <summary>
        /// Expects the reader to sit just inside an AttributeBox element and consumes nodes until
        /// that element's end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "AttributeDefArray")
                        {
                            defs.ReadXml(reader);
                        }
                        // The name table is built from the definitions present at this moment; if
                        // the values element came before the definitions element, values would be
                        // matched against whatever definitions the box already held.
                        if (reader.Name == "AttributeValueArray")
                        {
                            Hashtable lholder = defs.CreateNameDefHash();
                            values.ReadXml(reader, lholder);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "AttributeBox")
                            return;
                        break;
                }
            }
        }

        /// <summary>
        /// Each typed getter follows the same rule: the default is returned when the name has no
        /// value or the value is not defined, and also when reading it throws. For example,
        /// GetInt("Width", 10) returns 10 if "Width" is absent.
        /// </summary>
        public string GetString(string aDefName, string aDefaultValue)
        {
            string lStr = aDefaultValue;
            if (IsDefined(aDefName))
            {
                try
                {
                    lStr = values.GetString(aDefName);
                }
                catch (System.Exception lE)
                {
                    // The exception is logged and swallowed, leaving the default in place.
                    LogHelper.WriteDebug(LogSubjects.Data, lE.Message, lE, false, "GetString", "C:\\a\\1\\s\\Core\\PrideRen\\AlfaAttributeDataSet.cs", 2123);
                }
            }
            return lStr;
        }

        /// <summary>
        /// Same fallback rule as GetString, for a single reference.
        /// </summary>
        public AlfaReference GetReference(string aDefName, AlfaReference aDefaultValue)
        {
            AlfaReference lRef = aDefaultValue;
            if (IsDefined(aDefName))
            {
                try
                {
                    lRef = values.GetReference(aDefName);
                }
                catch (System.Exception lE)
                {
                    LogHelper.WriteDebug(LogSubjects.Data, lE.Message, lE, false, "GetReference", "C:\\a\\1\\s\\Core\\PrideRen\\AlfaAttributeDataSet.cs", 2130);
                }
            }
            return lRef;
        }

        /// <summary>
        /// Same fallback rule, for an array of references.
        /// </summary>
        public AlfaCore.AlfaRefArray GetRefArray(string aDefName, AlfaCore.AlfaRefArray aDefaultValue)
        {
            AlfaCore.AlfaRefArray lArray = aDefaultValue;
            if (IsDefined(aDefName))
            {
                try
                {
                    lArray = values.GetRefArray(aDefName);
                }
                catch (System.Exception lE)
                {
                    LogHelper.WriteDebug(LogSubjects.Data, lE.Message, lE, false, "GetRefArray", "C:\\a\\1\\s\\Core\\PrideRen\\AlfaAttributeDataSet.cs", 2137);
                }
            }
            return lArray;
        }

        /// <summary>
        /// Same fallback rule, for a date.
        /// </summary>
        public System.DateTime GetDate(string aDefName, System.DateTime aDefaultValue)
        {
            System.DateTime lDate = aDefaultValue;
            if (IsDefined(aDefName))
            {
                try
                {
                    lDate = values.GetDate(aDefName);
                }
                catch (System.Exception lE)
                {
                    LogHelper.WriteDebug(LogSubjects.Data, lE.Message, lE, false, "GetDate", "C:\\a\\1\\s\\Core\\PrideRen\\AlfaAttributeDataSet.cs", 2145);
                }
            }
            return lDate;
        }

        /// <summary>
        /// Same fallback rule, for a boolean.
        /// </summary>
        public bool GetBool(string aDefName, bool aDefaultValue)
        {
            bool lBool = aDefaultValue;
            if (IsDefined(aDefName))
            {
                try
                {
                    lBool = values.GetBool(aDefName);
                }
                catch (System.Exception lE)
                {
                    LogHelper.WriteDebug(LogSubjects.Data, lE.Message, lE, false, "GetBool", "C:\\a\\1\\s\\Core\\PrideRen\\AlfaAttributeDataSet.cs", 2153);
                }
            }
            return lBool;
        }

        /// <summary>
        /// Same fallback rule, for an integer.
        /// </summary>
        public int GetInt(string aDefName, int aDefaultValue)
        {
            int lInt = aDefaultValue;
            if (IsDefined(aDefName))
            {
                try
                {
                    lInt = values.GetInt(aDefName);
                }
                catch (System.Exception lE)
                {
                    LogHelper.WriteDebug(LogSubjects.Data, lE.Message, lE, false, "GetInt", "C:\\a\\1\\s\\Core\\PrideRen\\AlfaAttributeDataSet.cs", 2161);
                }
            }
            return lInt;
        }

        /// <summary>
        /// Same fallback rule, for a double.
        /// </summary>
        public double GetReal(string aDefName, double aDefaultValue)
        {
            double lReal = aDefaultValue;
            if (IsDefined(aDefName))
            {
                try
                {
                    lReal = values.GetReal(aDefName);
                }
                catch (System.Exception lE)
                {
                    LogHelper.WriteDebug(LogSubjects.Data, lE.Message, lE, false, "GetReal", "C:\\a\\1\\s\\Core\\PrideRen\\AlfaAttributeDataSet.cs", 2169);
                }
            }
            return lReal;
        }

        /// <summary>
        /// Same fallback rule, for a color.
        /// </summary>
        public System.Drawing.Color GetColor(string aDefName, System.Drawing.Color aDefaultValue)
        {
            System.Drawing.Color lColor = aDefaultValue;
            if (IsDefined(aDefName))
            {
                try
                {
                    lColor = values.GetColor(aDefName);
                }
                catch (System.Exception lE)
                {
                    LogHelper.WriteDebug(LogSubjects.Data, lE.Message, lE, false, "GetColor", "C:\\a\\1\\s\\Core\\PrideRen\\AlfaAttributeDataSet.cs", 2177);
                }
            }
            return lColor;
        }

        /// <summary>
        /// Each SetValue overload only updates an existing value entry; if no value carries that
        /// definition name the call does nothing and nothing is added.
        /// </summary>
        public void SetValue(string aDefName, bool aValue)
        {
            AttributeValue lValue = values.FindByDefName(aDefName);
            if (lValue != null)
                lValue.SetBool(aValue);
        }

        public void SetValue(string aDefName, double aValue)
        {
            AttributeValue lValue = values.FindByDefName(aDefName);
            if (lValue != null)
                lValue.NumValue = aValue;
        }

        public void SetValue(string aDefName, string aValue)
        {
            AttributeValue lValue = values.FindByDefName(aDefName);
            if (lValue != null)
                lValue.TextValue = aValue;
        }

        public void SetValue(string aDefName, System.DateTime aValue)
        {
            AttributeValue lValue = values.FindByDefName(aDefName);
            if (lValue != null)
                lValue.DateValue = aValue;
        }

        public void SetValue(string aDefName, AlfaCore.AlfaRefArray aValue)
        {
            AttributeValue lValue = values.FindByDefName(aDefName);
            if (lValue != null)
                lValue.RefValue = aValue;
        }

        public void SetValue(string aDefName, System.Drawing.Color aColor)
        {
            AttributeValue lValue = values.FindByDefName(aDefName);
            if (lValue != null)
                lValue.SetColor(aColor);
        }

        /// <summary>
        /// Delegates to the value array; what clearing means is decided there.
        /// </summary>
        public void ClearValue(string aDefName)
        {
            values.ClearValue(aDefName);
        }

        /// <summary>
        /// True only when a value with this definition name exists and reports itself as defined; a
        /// missing entry counts as undefined.
        /// </summary>
        public bool IsDefined(string aDefName)
        {
            bool lIsDefined = false;

            AttributeValue lValue = values.FindByDefName(aDefName);
            if (lValue != null)
                lIsDefined = lValue.Defined();
            return lIsDefined;
        }

        /// <summary>
        /// Copies into this box every defined value from aFrom whose definition name matches one of
        /// this box's values. Entries here with no defined counterpart keep their current value,
        /// and entries only in aFrom are ignored. For example, if this box has A and B and aFrom
        /// has a defined B and C, only B changes.
        /// </summary>
        public void MergeValues(AttributeBox aFrom)
        {
            for (int i = 0; i < Values.Count; i++)
            {
                AttributeValue lValue = (AttributeValue)Values[i];

                AttributeValue lSetValue = aFrom.Values.FindByDefName(lValue.Def.Name);
                if (lSetValue != null && lSetValue.Defined())
                {
                    // Set copies from the other value object, so later changes to aFrom do not
                    // affect this box.
                    lValue.Set(lSetValue);
                }
            }
        }
    }

    /// <summary>
    /// Despite taking generic objects, the comparer casts both arguments to AttributeValue and
    /// orders by definition name, so it suits sorting lists of values.
    /// </summary>
    public class AttributeDefNameComparer : System.Collections.IComparer
    {
        private bool bDescending;

        public AttributeDefNameComparer() { }

        public int Compare(object obj1, object obj2)
        {
            // Covers the same instance and two null references before any cast member access.
            if (obj1 == obj2)
                return 0;

            AttributeValue lValue1 = (AttributeValue)obj1;
            AttributeValue lValue2 = (AttributeValue)obj2;

            // Values that are null or lack a definition sort before all others; two such values
            // compare as equal.
            if (lValue1 == null || lValue1.Def == null)
                return (lValue2 == null || lValue2.Def == null) ? 0 : -1;

            if (lValue2 == null || lValue2.Def == null)
                return 1;

            // Uses string.CompareTo, which compares by the current culture; the descending branch
            // swaps the operands to reverse the order.
            if (bDescending)
                return lValue2.Def.Name.CompareTo(lValue1.Def.Name);
            else
                return lValue1.Def.Name.CompareTo(lValue2.Def.Name);
        }
    }
}
