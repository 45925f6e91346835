using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ObdaLix;

namespace ITPlanSolution
{
    /// <summary>
    /// The row indicator type source class. It has a tag name and evaluation type.
    /// It also holds ranges of values.
    /// </summary>
    public class IndicatorLookupTableSource : IAlfaXmlSerializable
    {
        /// <summary>XML element tag name</summary>
        public const string XMLTAG = "IndicatorLookupSource";
        /// <summary>XML element tag name</summary>
        public string XmlElementTag => XMLTAG;
        /// <summary>Evaluation type metadata reference.</summary>
        public AlfaReference EvaluationType = AlfaReference.Empty;
        /// <summary>Source ranges metadata references.</summary>
        public IndicatorLookupTableSourceRangeArray Ranges = new IndicatorLookupTableSourceRangeArray();
        /// <summary>The override of System Object Equals method.</summary>
        public override bool Equals(object obj)
        {
            // Equality compares on the evaluation type alone. Passing an AlfaReference directly
            // lets the Find method of the collection locate an item by reference through IndexOf.
            // Any other non-matching type makes the cast throw.
            if (obj is AlfaReference) return EvaluationType.Equals(obj);
            return ((IndicatorLookupTableSource)obj).EvaluationType.Equals(EvaluationType);
        }
        /// <summary>The override of the hash code.</summary>
        public override int GetHashCode()
        {
            // The hash must follow the same key as Equals, so two sources with the same evaluation
            // type but different ranges hash alike.
            return EvaluationType.GetHashCode();
        }
        /// <summary>The method saves row indicator type object to the xml writer.</summary>
        /// <param name="writer">XML writer</param>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            writer.WriteAttributeString("EvaluationType", EvaluationType.ToString());
            for (int i = 0; i < Ranges.Count; i++)
            {
                IndicatorLookupTableSourceRange range = Ranges[i];
                range.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        /// <summary>The method overrides the default behavior of reading an element from the xml reader.</summary>
        /// <param name="reader">The xml reader.</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // The reference is reset first, so a missing or empty attribute leaves Empty rather
            // than a value from an earlier read.
            EvaluationType = AlfaReference.Empty;
            string tmp = reader.GetAttribute("EvaluationType");
            if (!string.IsNullOrEmpty(tmp)) EvaluationType = new AlfaReference(tmp);
            // A self-closing element has no children and no end tag. Looping here would consume
            // the nodes of the following sibling elements.
            if (reader.IsEmptyElement) return;
            while (reader.Read()) // read
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        {
                            if (reader.Name == "SourceRange")
                            {
                                IndicatorLookupTableSourceRange range = new IndicatorLookupTableSourceRange();
                                // Each range reads only its attributes and does not advance the
                                // reader. The loop then moves past it.
                                range.ReadXml(reader);
                                // Ranges are appended to the existing collection without clearing
                                // it, so reading twice into the same object accumulates ranges.
                                Ranges.Add(range);
                            }
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        {
                            // Only the matching end tag ends the loop. End tags of nested elements
                            // are passed over.
                            if (reader.Name == XMLTAG) return;
                        }
                        break;
                }
            }
        }
    }
    /// <summary>
    /// Collection class for  IndicatorLookupTableSource objects.
    /// </summary>
    public class IndicatorLookupTableSourceArray : AlfaObjectArray
    {
        /// <summary>
        /// The override of the indexer property to return indicator type source object
        /// at a given index.
        /// </summary>
        public new IndicatorLookupTableSource this[int index]
        {
            get { return (IndicatorLookupTableSource)base[index]; }
            set { base[index] = value; }
        }
        /// <summary>
        /// Finds and returns indicator lookpup table source having the sapecified
        /// evaluation type reference.
        /// </summary>
        /// <param name="evalRef">Evaluation Type refrence to find.</param>
        /// <returns>IndicatorLookupTableSource object having the specified evaluation type
        /// or null if not found.</returns>
        public IndicatorLookupTableSource Find(AlfaReference evalRef)
        {
            int index = IndexOf(evalRef);
            if (index >= 0) return this[index];
            return null;
        }
    }
    /// <summary>
    /// The indicator lookup table source ranges class. It holds a collection of values
    /// defining the row.
    /// </summary>
    public class IndicatorLookupTableSourceRange : IAlfaXmlSerializable
    {
        /// <summary>XML element tag name</summary>
        public const string XMLTAG = "SourceRange";
        /// <summary>XML element tag name</summary>
        public string XmlElementTag => XMLTAG;
        /// <summary>Indicator type</summary>
        public AlfaReference IndicatorType = AlfaReference.Empty;
        /// <summary>Values</summary>
        public AlfaStrArray Values = new AlfaStrArray();
        /// <summary>
        /// Each call builds a new single-column string data set with one row per value. Editing it
        /// does not change Values.
        /// </summary>
        public AlfaDataSet ValuesAsDataSet
        {
            get
            {
                // The data set is created with two empty name arguments.
                AlfaDataSet dSet = new AlfaDataSet("","");
                dSet.AddColumn("Value", AlfaValueType.String, false);
                for(int i = 0; i < Values.Count; i++)
                {
                    dSet.AddEmptyRow().Values[0].Set(Values[i]);
                }
                return dSet;
            }
        }
        /// <summary>The override of System Object Equals method.</summary>
        public override bool Equals(object obj)
        {
            // A range is identified by its indicator type alone, so the range collection can be
            // searched with a bare AlfaReference.
            if (obj is AlfaReference) return IndicatorType.Equals(obj);
            return ((IndicatorLookupTableSourceRange)obj).IndicatorType.Equals(IndicatorType);
        }
        /// <summary>The override of the hash code.</summary>
        public override int GetHashCode()
        {
            return IndicatorType.GetHashCode();
        }
        /// <summary>The method saves row indicator type object to the xml writer.</summary>
        /// <param name="writer">XML writer</param>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            writer.WriteAttributeString("IndicatorType", IndicatorType.ToString());
            writer.WriteAttributeString("Values", Values.ToText());
            writer.WriteEndElement();
        }
        /// <summary>The method overrides the default behavior of reading an element from the xml reader.</summary>
        /// <param name="reader">The xml reader.</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Missing attributes leave the current values untouched. Values.SetFromText receives
            // the same text form that ToText produced when writing.
            string tmp = reader.GetAttribute("IndicatorType");
            if (tmp != null) IndicatorType = new AlfaReference(tmp);
            tmp = reader.GetAttribute("Values");
            if (tmp != null) Values.SetFromText(tmp);
        }
        public static bool IsDoubleValue(string strVal, ref double dVal)
        {
            try
            {
                // Parsing uses the current culture, so a decimal separator written under one
                // culture may not parse under another. Any parse failure reports false and leaves
                // dVal unchanged.
                dVal = double.Parse(strVal);
                return true;
            }
            catch { }
            return false;
        }
        public static string SetValueAsInterval(double min, double max)
        {
            // Writes "Number:<min>-<max>" with the current culture's default formatting, the form
            // IsInterval reads back. For example, min 5 and max 10 give "Number:5-10".
            return "Number:" + min + "-" + max;
        }
        public static bool IsInterval(string strVal, ref double min, ref double max)
        {
            // The "Number:" prefix must start the string. Text that merely contains it elsewhere
            // is not treated as an interval.
            if(strVal == "" || strVal.IndexOf("Number:") != 0)
            {
                return false;
            }
            // The text splits at the first "-" that is neither a leading minus sign nor part of an
            // exponent, so a negative bound such as "Number:-5-10" still yields two parts. Text
            // with no such "-" splits at its first one, so "Number:-10" gives an empty lower part.
            string[] values = SplitInterval(strVal.Replace("Number:", ""));
            if(values.Length == 2)
            {
                // A part that does not parse leaves its ref argument unchanged, yet the method
                // still returns true when there are two parts. Callers get back whatever min or
                // max they passed in.
                try
                {
                    double val = double.Parse(values[0].Trim());
                    min = val;
                }
                catch { }
                try
                {
                    double val = double.Parse(values[1].Trim());
                    max = val;
                }
                catch { }
                return true;
            }
            return false;
        }
        private static string[] SplitInterval(string text)
        {
            int sep = text.Length > 1 ? text.IndexOf('-', 1) : -1;
            while (sep > 0 && (text[sep - 1] == 'E' || text[sep - 1] == 'e'))
                sep = sep + 1 < text.Length ? text.IndexOf('-', sep + 1) : -1;
            if (sep < 0) sep = text.IndexOf('-');
            if (sep < 0) return new string[] { text };
            return new string[] { text.Substring(0, sep), text.Substring(sep + 1) };
        }
    }
    /// <summary>
    /// IndicatorLookupTableSourceRange collection class.
    /// </summary>
    public class IndicatorLookupTableSourceRangeArray : AlfaObjectArray
    {
        /// <summary>
        /// The override of the indexer property to return indicator lookup table source range
        /// object at a given index.
        /// </summary>
        public new IndicatorLookupTableSourceRange this[int index]
        {
            get { return (IndicatorLookupTableSourceRange)base[index]; }
            set { base[index] = value; }
        }
        /// <summary>
        /// Finds and returns indicator lookpup table source range having the sapecified
        /// indicator metadata type reference.
        /// </summary>
        /// <param name="indTypRef">Indicator metadata type refrence to find.</param>
        /// <returns>IndicatorLookupTableSourceRange object having the specified indicator type
        /// or null if not found.</returns>
        public IndicatorLookupTableSourceRange Find(AlfaReference indTypRef)
        {
            int index = IndexOf(indTypRef);
            if (index >= 0) return this[index];
            return null;
        }
    }
    /// <summary>
    /// The column indicator type class.
    /// </summary>
    public class IndicatorLookupTableTarget : IAlfaXmlSerializable
    {
        public enum Functions : int
        {
            Sum, Min, Max, Average
        }
        /// <summary>XML element tag name</summary>
        public const string XMLTAG = "IndicatorLookupTarget";
        /// <summary>XML element tag name</summary>
        public string XmlElementTag => XMLTAG;
        /// <summary>Evaluation type metadata reference.</summary>
        public AlfaReference EvaluationType = AlfaReference.Empty;
        /// <summary>Lookup table cells.</summary>
        public IndicatorLookupTableCellArray Cells = new IndicatorLookupTableCellArray();
        /// <summary>The override of System Object Equals method.</summary>
        public override bool Equals(object obj)
        {
            // The target is keyed by evaluation type in the same way as the source, which allows
            // IndexOf lookups with an AlfaReference.
            if (obj is AlfaReference) return EvaluationType.Equals(obj);
            return ((IndicatorLookupTableTarget)obj).EvaluationType.Equals(EvaluationType);
        }
        /// <summary>The override of the hash code.</summary>
        public override int GetHashCode()
        {
            return EvaluationType.GetHashCode();
        }
        /// <summary>The method saves column indicator type object to the xml writer.</summary>
        /// <param name="writer">XML writer</param>
        public void WriteXml(AlfaXmlWriter writer)
        {
            // Only the evaluation type attribute is written. The Cells collection is not saved
            // with this element.
            writer.WriteStartElement(XMLTAG);
            writer.WriteAttributeString("EvaluationType", EvaluationType.ToString());
            writer.WriteEndElement();
        }
        /// <summary>The method overrides the default behavior of reading an element from the xml reader.</summary>
        /// <param name="reader">The xml reader.</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            string tmp = reader.GetAttribute("EvaluationType");
            if (!string.IsNullOrEmpty(tmp)) EvaluationType = new AlfaReference(tmp);
            if (reader.IsEmptyElement) return;
            // Reading stops at the first end element, whichever element it belongs to. Any child
            // content is skipped rather than loaded.
            while (reader.Read()) // read
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.EndElement:
                        {
                            return;
                        }
                }
            }
        }
    }
    /// <summary>
    /// IndicatorLookupTableTarget object collection class.
    /// </summary>
    public class IndicatorLookupTableTargetArray : AlfaObjectArray
    {
        /// <summary>
        /// The override of the indexer property to return indicator lookup table target
        /// object at a given index.
        /// </summary>
        public new IndicatorLookupTableTarget this[int index]
        {
            get { return (IndicatorLookupTableTarget)base[index]; }
            set { base[index] = value; }
        }
        /// <summary>
        /// Finds and returns indicator lookpup table target having the sapecified evaluation type
        /// reference.
        /// </summary>
        /// <param name="evalRef">Evaluation type to find.</param>
        /// <returns>IndicatorLookupTableTarget object having the specified evaluation type
        /// or null if not found.</returns>
        public IndicatorLookupTableTarget Find(AlfaReference evalRef)
        {
            int index = IndexOf(evalRef);
            if (index >= 0) return this[index];
            return null;
        }
    }
    /// <summary>
    /// The cells class defines the indicator value of the cell at the intersection of the row
    /// and column indicators.
    /// </summary>
    public class IndicatorLookupTableCell : IAlfaXmlSerializable
    {
        /// <summary>XML element tag name</summary>
        public const string XMLTAG = "IndicatorLookupTableCell";
        /// <summary>XML element tag name</summary>
        public string XmlElementTag => XMLTAG;
        /// <summary>Source context indicator metadata reference.</summary>
        public AlfaReference SourceIndicator = AlfaReference.Empty;
        /// <summary>Source context indicator min value.</summary>
        public double SourceMin = double.MinValue;
        /// <summary>Source context indicator max value.</summary>
        public double SourceMax = double.MinValue;
        /// <summary>Target context indicator metadata reference.</summary>
        public AlfaReference TargetIndicator = AlfaReference.Empty;
        /// <summary>Target context cell value.</summary>
        public double TargetValue = double.MinValue;
        /// <summary>Default class constructor.</summary>
        public IndicatorLookupTableCell()
        {
        }
        /// <summary>Class constructor.</summary>
        public IndicatorLookupTableCell(AlfaReference aSrc, double aSrcMin, double aSrcMax,
            AlfaReference aTrg)
        {
            SourceIndicator = aSrc;
            SourceMin = aSrcMin;
            SourceMax = aSrcMax;
            TargetIndicator = aTrg;
        }
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            writer.WriteAttributeString("SourceIndicator", SourceIndicator.ToString());
            // XmlConvert writes culture-invariant text, so saved values load the same on any
            // locale. double.MinValue round-trips as its numeric literal.
            writer.WriteAttributeString("SourceMin", System.Xml.XmlConvert.ToString(SourceMin));
            writer.WriteAttributeString("SourceMax", System.Xml.XmlConvert.ToString(SourceMax));
            writer.WriteAttributeString("TargetIndicator", TargetIndicator.ToString());
            writer.WriteAttributeString("TargetValue", System.Xml.XmlConvert.ToString(TargetValue));
            writer.WriteEndElement();
        }
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // All fields are reset before reading, so an absent attribute yields Empty or
            // double.MinValue rather than an earlier value.
            SourceIndicator = AlfaReference.Empty;
            SourceMin = double.MinValue;
            SourceMax = double.MinValue;
            TargetIndicator = AlfaReference.Empty;
            TargetValue = double.MinValue;
            string tmp = reader.GetAttribute("SourceIndicator");
            if (tmp != null) SourceIndicator = new AlfaReference(tmp);
            tmp = reader.GetAttribute("SourceMin");
            if (tmp != null) SourceMin = System.Xml.XmlConvert.ToDouble(tmp);
            tmp = reader.GetAttribute("SourceMax");
            if (tmp != null) SourceMax = System.Xml.XmlConvert.ToDouble(tmp);
            tmp = reader.GetAttribute("TargetIndicator");
            if (tmp != null) TargetIndicator = new AlfaReference(tmp);
            tmp = reader.GetAttribute("TargetValue");
            if (tmp != null) TargetValue = System.Xml.XmlConvert.ToDouble(tmp);
        }
    }
    /// <summary>
    /// IndicatorLookupTableCell object collection class.
    /// </summary>
    public class IndicatorLookupTableCellArray : AlfaObjectArray
    {
        /// <summary>
        /// The override of the indexer property to return indicator lookup table cell
        /// object at a given index.
        /// </summary>
        public new IndicatorLookupTableCell this[int index]
        {
            get { return (IndicatorLookupTableCell)base[index]; }
            set { base[index] = value; }
        }
        /// <summary>
        /// Finds and returns indicator lookpup table cell having the sapecified
        /// source range and target indicator metadata reference.
        /// </summary>
        /// <param name="srcIndType">Row indicator type metadata reference to find.</param>
        /// <param name="srcMin">Source row indicator min value.</param>
        /// <param name="srcMax">Source row indicator max value.</param>
        /// <param name="trgInd">Column indicator metadata reference to find.</param>
        /// <returns>IndicatorLookupTableCell object having the specified row indicator type
        /// and column indicator or null if not found.</returns>
        public IndicatorLookupTableCell Find(AlfaReference srcIndType, double srcMin, double srcMax,
            AlfaReference trgInd)
        {
            for (int i = 0; i < Count; i++)
            {
                IndicatorLookupTableCell cell = this[i];
                // Bounds are matched by exact double equality, so they must be the same values
                // that were stored. Only the first matching cell is returned.
                if (cell.SourceIndicator.Equals(srcIndType) &&
                    cell.TargetIndicator.Equals(trgInd) &&
                    cell.SourceMin == srcMin && cell.SourceMax == srcMax)
                    return cell;
            }
            return null;
        }
        /// <summary>
        /// Returns every cell for the given source indicator and range across all target
        /// indicators. The list is never null, and it is empty when nothing matches.
        /// </summary>
        public IndicatorLookupTableCellArray Find(AlfaReference srcIndType, double srcMin, double srcMax)
        {
            IndicatorLookupTableCellArray aLst = new IndicatorLookupTableCellArray();
            for (int i = 0; i < Count; i++)
            {
                IndicatorLookupTableCell cell = this[i];
                if (cell.SourceIndicator.Equals(srcIndType) &&
                    cell.SourceMin == srcMin && cell.SourceMax == srcMax)
                    aLst.Add(cell);
            }
            return aLst;
        }
        /// <summary>
        /// Remove cells associted with the provided indicator type. If bSource is true, remove cells where
        /// the provided indicator type is source, otherwise remove cells where the provided indicator type
        /// is target.
        /// </summary>
        public void RemoveCells(AlfaReference anIndType, bool bSource)
        {
            // Iterating backwards keeps the indices still to be visited valid after RemoveAt
            // shifts the later items.
            for (int i = Count - 1; i >= 0; i--)
            {
                IndicatorLookupTableCell cell = this[i];
                bool bRemove = false;
                if (bSource && cell.SourceIndicator.Equals(anIndType))
                    bRemove = true;
                else if (!bSource && cell.TargetIndicator.Equals(anIndType))
                    bRemove = true;
                if (bRemove) RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// Holds an indicator type, an aggregate function and a datum. The datum starts as
    /// double.MinValue, which marks it as unset.
    /// </summary>
    public class IndicatorLookupTableValue
    {
        public IndicatorType IndicatorType;
        public IndicatorLookupTableTarget.Functions Function;
        public double Datum = double.MinValue;
        public IndicatorLookupTableValue()
        {
        }
    }
    public class IndicatorLookupTableValueArray : AlfaObjectArray
    {
        public new IndicatorLookupTableValue this[int index]
        {
            get { return (IndicatorLookupTableValue)base[index]; }
            set { base[index] = value; }
        }
        /// <summary>
        /// Finds and returns the first indicator lookup value in the collection
        /// that has the specified indicator metadata type reference.
        /// </summary>
        /// <param name="indType">Indicator to find.</param>
        /// <returns>IndicatorLookupTableValue object or null if not found.</returns>
        public IndicatorLookupTableValue Find(AlfaReference indType)
        {
            for (int i = 0; i < Count; i++)
            {
                IndicatorLookupTableValue val = this[i];
                // Comparison goes through IndicatorType.Equals with an AlfaReference. A null
                // IndicatorType throws here.
                if (val.IndicatorType.Equals(indType))
                    return val;
            }
            return null;
        }
    }
    /// <summary>The indicator manager class.</summary>
    public class IndicatorManager
    {
        /// <summary>Default class constructor.</summary>
        public IndicatorManager()
        {
        }
        /// <summary>Indicator instance copy action.</summary>
        public static void Copy(IAlfaContext aCntx, AlfaReference fromRef, AlfaReference toRef)
        {
            // The cast requires the concrete AlfaContext implementation, and any other
            // IAlfaContext throws InvalidCastException.
            AlfaModelSource modSrc = ((AlfaContext)aCntx).ModelSource;
            // Both references are resolved to actual instances before copying, with the same rules
            // applying to the source and the destination.
            AlfaInstance inst1 = modSrc.GetActualInstance(fromRef);
            AlfaInstance inst2 = modSrc.GetActualInstance(toRef);
            Copy(aCntx, inst1, inst2);
        }
        /// <summary>Indicator instance copy action.</summary>
        public static void Copy(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
        {
            AlfaModelSource modSrc = ((AlfaContext)aCntx).ModelSource;
            // Only the listed properties (Name, Value, SemanticValue, IndicatorType and
            // EvaluationType) are copied. Any other data on the target instance stays as it was.
            modSrc.CopyInstance(fromInst, toInst, "Name,Value,SemanticValue,IndicatorType,EvaluationType");
        }
    }
}
