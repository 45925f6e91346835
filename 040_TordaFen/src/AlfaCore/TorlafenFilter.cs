using System;
using QuanoLix;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Globalization;
using System.Web;

namespace AlfaCore
{
    /// <summary>
    /// Each instance is one rule: Name says which kind of assignment it belongs to, for example
    /// COLORASSIGNMENT or PICTUREASSIGNMENT, Operation and Arg form the test, and the remaining
    /// members describe what is shown for cells that pass it.
    /// </summary>
    public class AlfaFilter
    {
        /// <summary>
        /// Kept upper-case by SetName in the constructors and the Name setter; ReadXml and
        /// GetFromBuffer assign the stored text as it is.
        /// </summary>
        private string name = "";
        /// <summary>
        /// The test used when a constructor does not pass one; the internal parameterless
        /// constructor also keeps it.
        /// </summary>
        private AlfaFilterOperation operation = AlfaFilterOperation.EqualTo;
        private string legendText = "";
        private string arg = "";
        /// <summary>
        /// Default colours are White text on Red; WriteXml writes each colour unless it has been
        /// set to Color.Empty.
        /// </summary>
        private System.Drawing.Color fgColor = System.Drawing.Color.White;
        private System.Drawing.Color bgColor = System.Drawing.Color.Red;
        /// <summary>
        /// Free text; for picture filters CreatePictureFilter stores the icon reference here with
        /// an Icon:, IconLarge: or IconFree: prefix, and GetInstructionText writes it unquoted.
        /// </summary>
        private string data = "";
        /// <summary>
        /// Placeholder column name; GetInstructionText writes this value back into the field
        /// whenever it finds it empty.
        /// </summary>
        private string colName = "aColName";
        private string colName2 = "aColName2";
        /// <summary>
        /// Culture used by Evaluate to parse real, date and Between integer arguments; under en-GB
        /// the decimal separator is '.' and dates are read day before month.
        /// </summary>
        private System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("en-GB");
        private AlfaDataSetColSubType subType = AlfaDataSetColSubType.None; // Used for HTML icon replacement
        private HorizontalAlignment alignment = HorizontalAlignment.Left;
        /// <summary>
        /// The nested settings objects are created once per filter and exposed through get-only
        /// properties, so callers change them in place rather than replacing them.
        /// </summary>
        private DsInfoBase.FontStyleInfo fontStyle = new DsInfoBase.FontStyleInfo();
        private SetStereotypeCaptionData stereotypeCaptionData = new SetStereotypeCaptionData();
        private SetObjectIconData objectIconData = new SetObjectIconData();
        private DynamicCellColorData dynamicCellColor = new DynamicCellColorData();
        private DynamicCellPictureData dynamicCellPicture = new DynamicCellPictureData();

        /// <summary>
        /// Used internally to store arguments.
        /// Each time the 'arg' property is set, tmpArg is set to null;
        /// </summary>
        private AlfaStrArray tmpArg = null;

        /// <summary>
        /// Copied by the copy constructor and carried in the binary buffer, but WriteXml does not
        /// write it.
        /// </summary>
        private bool bApplied = false; // Used by ExpCollection::CheckFilterRules

        private AlfaViewType linkType = AlfaViewType.None; //  Used in 'LinkAssignment', 'LinkAssignment_Edit', 'NavigateToResolution'.
        /// <summary>
        /// Alt text for picture filters; GetInstructionText writes it through EncodeLegendItemText
        /// after the legend text.
        /// </summary>
        private string iconAltText = "";

        /// <summary>
        /// This class is not designed for general instantiation. Only const - don't use.
        /// </summary>
        internal AlfaFilter() { }

        /// <summary>
        /// The name is upper-cased through SetName; a null name throws NullReferenceException from
        /// ToUpperInvariant.
        /// </summary>
        public AlfaFilter(string aName)
        {
            SetName(aName);
        }

        /// <summary>
        /// Copies the scalar settings, the font style and the cached argument split from another
        /// filter; the stereotype, object icon and dynamic-cell objects of the copy are its own
        /// newly created instances.
        /// </summary>
        public AlfaFilter(AlfaFilter aFilter)
        {
            name = aFilter.name;
            operation = aFilter.operation;
            colName = aFilter.colName;
            colName2 = aFilter.colName2;
            arg = aFilter.arg;
            legendText = aFilter.legendText;
            fgColor = aFilter.fgColor;
            bgColor = aFilter.bgColor;
            data = aFilter.data;
            // A new CultureInfo is built from the source's LCID, so the two filters do not hold
            // the same culture object.
            cultureInfo = new System.Globalization.CultureInfo(aFilter.cultureInfo.LCID);
            bApplied = aFilter.bApplied;
            subType = aFilter.subType;
            alignment = aFilter.alignment;
            linkType = aFilter.linkType;
            iconAltText = aFilter.iconAltText;
            // The font style is copied into this instance's own FontStyleInfo through Set instead
            // of sharing the source's object.
            fontStyle.Set(aFilter.fontStyle);
            // The cached split is passed to the AlfaStrArray copy constructor rather than shared
            // by reference; a source without a cache leaves the copy without one.
            if (aFilter.tmpArg != null)
                tmpArg = new AlfaStrArray(aFilter.tmpArg);
            else
                tmpArg = null;
        }

        /// <summary>
        /// Chains to the name constructor first, so the name is upper-cased before the operation is
        /// stored.
        /// </summary>
        public AlfaFilter(string aName, AlfaFilterOperation anOper)
            : this(aName)
        {
            operation = anOper;
        }

        /// <summary>
        /// Chains to the name constructor, then replaces the default operation and the White on Red
        /// colours with the given ones.
        /// </summary>
        public AlfaFilter(string aName, AlfaFilterOperation anOper,
            System.Drawing.Color aForeColor, System.Drawing.Color aBackColor)
            : this(aName)
        {
            operation = anOper;
            fgColor = aForeColor;
            bgColor = aBackColor;
        }

        #region "public properties"

        public string Name
        {
            get { return name; }
            // Goes through SetName, so reading Name back gives the upper-case form: setting
            // "rowColorAssignment" reads back "ROWCOLORASSIGNMENT".
            set { SetName(value); }
        }

        public AlfaFilterOperation Operation
        {
            get { return operation; }
            // Setting Operation leaves tmpArg as it is; only the Arg setter, ReadXml,
            // GetFromBuffer, Evaluate and the copy constructor touch the cache.
            set { operation = value; }
        }

        public System.Drawing.Color FgColor
        {
            get { return fgColor; }
            set { fgColor = value; }
        }

        public System.Drawing.Color BgColor
        {
            get { return bgColor; }
            set { bgColor = value; }
        }

        public string Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// The comparison argument as text; Evaluate throws AlfaCoreException for a null or empty
        /// value in every operation except None, IsNull and IsNotNull.
        /// </summary>
        public string Arg
        {
            get { return arg; }
            set
            {
                arg = value;
                // The comma split is refreshed here only for Contains, DoesNotContain and Between,
                // so Operation must already hold its final value when Arg is set;
                // CreateColorFilter and CreatePictureFilter set Operation before Arg.
                if (operation == AlfaFilterOperation.Contains
                    || operation == AlfaFilterOperation.DoesNotContain
                    || operation == AlfaFilterOperation.Between)
                {
                    // A null argument clears the cache; otherwise the value is split on commas, so
                    // "10,20" becomes two items that Between reads as its lower and upper bound.
                    if (arg == null)
                        tmpArg = null;
                    else
                        tmpArg = new AlfaStrArray(value, ',');
                }
            }
        }

        public string LegendText
        {
            get { return legendText; }
            set { legendText = value; }
        }

        /// <summary>
        /// Used as the first argument of the text built by GetInstructionText; ColumnName2 is only
        /// stored, returned and copied in this class.
        /// </summary>
        public string ColumnName
        {
            get { return colName; }
            set { colName = value; }
        }

        public string ColumnName2
        {
            get { return colName2; }
            set { colName2 = value; }
        }

        public bool IsApplied
        {
            // Read and written by callers; Evaluate neither reads nor sets it.
            get { return bApplied; }
            set { bApplied = value; }
        }

        public AlfaDataSetColSubType SubType
        {
            get { return subType; }
            set { subType = value; }
        }

        public HorizontalAlignment Alignment
        {
            get { return alignment; }
            set { alignment = value; }
        }

        public AlfaViewType LinkType
        {
            get { return linkType; }
            set { linkType = value; }
        }

        public string IconAltText
        {
            get { return iconAltText; }
            set { iconAltText = value; }
        }

        /// <summary>
        /// Get-only: callers edit the returned object in place, and WriteXml leaves out the
        /// FontStyle attribute while it reports IsEmpty.
        /// </summary>
        public DsInfoBase.FontStyleInfo FontStyle
        {
            get { return fontStyle; }
        }

        /// <summary>
        /// Stereotype caption settings; PutIntoBuffer and GetFromBuffer carry them, WriteXml does
        /// not.
        /// </summary>
        public SetStereotypeCaptionData StereotypeCaptionData
        {
            get { return stereotypeCaptionData; }
        }

        /// <summary>
        /// Object icon settings, carried in the buffer right after the stereotype caption data.
        /// </summary>
        public SetObjectIconData ObjectIconData
        {
            get { return objectIconData; }
        }

        /// <summary>
        /// Column indexes for dynamic colouring; like DynamicCellPicture they are part of neither
        /// the XML nor the buffer form of the filter.
        /// </summary>
        public DynamicCellColorData DynamicCellColor
        {
            get => dynamicCellColor;
        }

        public DynamicCellPictureData DynamicCellPicture
        {
            get => dynamicCellPicture;
        }

        #endregion

        /// <summary>
        /// Upper-cases with the invariant culture so the stored name does not depend on the current
        /// locale; "pictureAssignment" becomes "PICTUREASSIGNMENT".
        /// </summary>
        private void SetName(string aName)
        {
            name = aName.ToUpperInvariant();
        }

        /// <summary>
        /// Loads the filter from the attributes of the element the reader is on, then moves past
        /// its content. Attributes with names not handled here are ignored, and an attribute that
        /// fails to parse is logged and leaves its field at the previous value.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // The cache is cleared first so the next Evaluate builds the split from the newly read
            // argument; arg itself is assigned to the field directly below, which bypasses the
            // setter's split.
            tmpArg = null;
            for (int iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
            {
                // Positioning on each attribute by index makes reader.Name and reader.Value refer
                // to that attribute for the switch.
                reader.MoveToAttribute(iAttr);
                switch (reader.Name)
                {
                    case "Name":
                        // Filter names are upperinvariant in the configuration files. 
                        // This is done to simplify comparison of filter names, 
                        // since names are also upperInvariant when added through the script, 
                        // and comparison could fail in e.g. Turkish locale.
                        name = reader.Value;
                        break;
                    case "Operation":
                        try
                        {
                            // Parsed case-insensitively, so "equalto" and "EqualTo" give the same
                            // operation; a name that is not in the enum throws, is logged and
                            // leaves operation unchanged.
                            operation = (AlfaFilterOperation)Enum.Parse(typeof(AlfaFilterOperation), reader.Value, true);
                        }
                        catch (Exception e)
                        {
                            // Logged through LogHelper.WriteDebug and swallowed, so the remaining
                            // attributes are still read.
                            LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                        }
                        break;
                    case "FgColor":
                        try
                        {
                            // FromHtml accepts both "#RRGGBB" and colour names such as "Red"; on
                            // failure the previous colour stays in place.
                            fgColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                        }
                        break;
                    case "BgColor":
                        try
                        {
                            bgColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                        }
                        break;
                    case "Data":
                        // Data keeps any surrounding white space, while Arg, LegendText and
                        // FontStyle are trimmed.
                        data = reader.Value;
                        break;
                    case "Arg":
                        // Trimmed, so " Open " and "Open" load the same argument.
                        arg = reader.Value.Trim();
                        break;
                    case "LegendText":
                        legendText = reader.Value.Trim();
                        break;
                    case "SubType":
                        try
                        {
                            // Same case-insensitive enum parse as Operation; unknown text leaves
                            // the sub type as it was.
                            subType = (AlfaDataSetColSubType)Enum.Parse(typeof(AlfaDataSetColSubType), reader.Value, true);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                        }
                        break;
                    case "Alignment":
                        try
                        {
                            alignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), reader.Value, true);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                        }
                        break;
                    case "FontStyle":
                        string aStr = reader.Value.Trim();
                        // The font style is parsed from its trimmed text by
                        // FontStyleInfo.GetFromString into the existing fontStyle object.
                        fontStyle.GetFromString(aStr);
                        break;
                    default:
                        break;
                }
            }

            // Back on the element node; an empty element such as <Filter ... /> has no content or
            // end tag to consume, so the method returns here.
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;
            // Otherwise reads forward past any nodes and returns at the first end tag, leaving the
            // reader positioned on it.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    // Don't handle Xml Element, because we don't know what to do with it
                    case XmlNodeType.Element: break;
                    case XmlNodeType.EndElement: return;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Writes one element named XMLTAG whose attribute names are the ones ReadXml switches on.
        /// Name, Operation, SubType and Alignment are always written; Arg, LegendText and Data only
        /// when non-empty, the colours unless they equal Color.Empty, and FontStyle unless it
        /// reports IsEmpty.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);

            xmlWriter.WriteAttributeString("Name", name);
            // Enum names are written with ToString, the form the case-insensitive Enum.Parse in
            // ReadXml reads back.
            xmlWriter.WriteAttributeString("Operation", operation.ToString());
            xmlWriter.WriteAttributeString("SubType", subType.ToString());
            xmlWriter.WriteAttributeString("Alignment", alignment.ToString());
            if (!string.IsNullOrEmpty(arg))
                xmlWriter.WriteAttributeString("Arg", arg);
            if (!string.IsNullOrEmpty(legendText))
                xmlWriter.WriteAttributeString("LegendText", legendText);
            if (bgColor != System.Drawing.Color.Empty)
                xmlWriter.WriteAttributeString("BgColor", System.Drawing.ColorTranslator.ToHtml(bgColor));
            if (fgColor != System.Drawing.Color.Empty)
                xmlWriter.WriteAttributeString("FgColor", System.Drawing.ColorTranslator.ToHtml(fgColor));
            if (!string.IsNullOrEmpty(data))
                xmlWriter.WriteAttributeString("Data", data);
            if (!fontStyle.IsEmpty)
                xmlWriter.WriteAttributeString("FontStyle", fontStyle.ToString());
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the filter in a fixed order that GetFromBuffer reads back one for one; adding,
        /// removing or moving a Put here needs the same change there, or every later read is
        /// shifted.
        /// </summary>
        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            aBuffer.Put(name);
            // Enums are written as their int values, so changing the numeric value of an enum
            // member changes how stored buffers read back.
            aBuffer.Put((int)operation);
            aBuffer.Put(arg);
            aBuffer.Put(legendText);
            // Colours are stored as 32-bit ARGB integers; GetFromBuffer rebuilds them with
            // Color.FromArgb.
            aBuffer.Put(fgColor.ToArgb());
            aBuffer.Put(bgColor.ToArgb());
            aBuffer.Put(data);
            aBuffer.Put(bApplied);
            aBuffer.Put((int)subType);
            aBuffer.Put((int)alignment);
            // The nested objects write their own parts in this order: font style, stereotype
            // caption data, object icon data.
            fontStyle.PutIntoBuffer(aBuffer);
            stereotypeCaptionData.PutIntoBuffer(aBuffer);
            objectIconData.PutIntoBuffer(aBuffer);
            // The culture goes in by name, for example "en-GB", and GetFromBuffer constructs a new
            // CultureInfo from that name.
            aBuffer.Put(cultureInfo.Name);
            // A boolean flag goes before the optional cached argument list so the reader knows
            // whether a TorlafenStrArray follows. Without the flag, linkType and iconAltText would
            // be read from the wrong offset.
            if (tmpArg != null)
            {
                aBuffer.Put(true);
                tmpArg.PutIntoBuffer(aBuffer);
            }
            else
            {
                aBuffer.Put(false);
            }

            // The link type and icon alt text come last, after the optional argument list.
            aBuffer.Put((int)linkType);
            aBuffer.Put(iconAltText);
        }

        /// <summary>
        /// Reads exactly the sequence PutIntoBuffer writes and overwrites every field it covers;
        /// the nested font style, stereotype and icon objects fill themselves from the same buffer
        /// in the same order.
        /// </summary>
        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            name = aBuffer.GetString();
            // Enum values are cast from stored ints without a range check, so an int outside the
            // enum still yields a value of the enum type.
            operation = (AlfaFilterOperation)aBuffer.GetInt();
            arg = aBuffer.GetString();
            legendText = aBuffer.GetString();
            // i holds the foreground ARGB value here and is reused for the background below.
            int i = aBuffer.GetInt();
            fgColor = System.Drawing.Color.FromArgb(i);
            i = aBuffer.GetInt();
            bgColor = System.Drawing.Color.FromArgb(i);
            data = aBuffer.GetString();
            bApplied = aBuffer.GetBoolean();
            subType = (AlfaDataSetColSubType)aBuffer.GetInt();
            alignment = (HorizontalAlignment)aBuffer.GetInt();
            fontStyle.GetFromBuffer(aBuffer);
            stereotypeCaptionData.GetFromBuffer(aBuffer);
            objectIconData.GetFromBuffer(aBuffer);
            // Building a CultureInfo from a name the runtime does not know throws, which stops the
            // read at this point.
            cultureInfo = new System.Globalization.CultureInfo(aBuffer.GetString());
            // The flag written by PutIntoBuffer tells whether an argument list follows; a new
            // AlfaStrArray is filled from the buffer only when it is true, otherwise the cache is
            // cleared.
            if (aBuffer.GetBoolean())
            {
                tmpArg = new AlfaStrArray();
                tmpArg.GetFromBuffer(aBuffer);
            }
            else tmpArg = null;

            linkType = (AlfaViewType)aBuffer.GetInt();
            iconAltText = aBuffer.GetString();
        }

        /// <summary>
        /// This method is used to set colors, pictures and texts for data set cells which fulfill specified criteria.
        /// </summary>
        /// <param name="aVal"></param>
        /// <returns></returns>
        public bool Evaluate(AlfaValue aVal)
        {
            // Dispatches on operation. Most cases throw AlfaCoreException when arg is null or
            // empty, treat a null or empty cell as no match, or as a match for DoesNotContain,
            // NotEqualTo and NotIn, and then compare by the runtime type of aVal: booleans,
            // integers, reals and dates as values after parsing arg, anything else as text.
            // Exceptions from Int32.Parse and DateTime.Parse are caught, logged, and the case
            // returns false.
            switch (operation)
            {
                // None never matches and needs no argument.
                case AlfaFilterOperation.None:
                    return false;

                // A substring test on the value's text that is case-sensitive: arg "v." matches
                // "App v. 2" but not "App V. 2". The whole argument is searched for, not its
                // comma-separated items.
                case AlfaFilterOperation.Contains:
                    if (string.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal)) return false;
                    return (aVal.ToString().IndexOf(arg) == -1 ? false : true);

                // Returns the opposite of Contains for non-empty cells, and true for a null or
                // empty cell, which counts as not containing the argument.
                case AlfaFilterOperation.DoesNotContain:
                    //
                    // Make '|' delimited the standard for strings in Where clauses
                    //
                    if (string.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (tmpArg == null)
                        tmpArg = new AlfaStrArray(arg, '|');
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return true;
                    {
                        // Used by External Systems to hide all reference strings which do not have Number\Version
                        if (aVal.ToString().IndexOf(arg) == -1)
                            return true;
                        return false;
                    }

                // Equality by value type; a null or empty cell never equals the argument.
                case AlfaFilterOperation.EqualTo:
                    if (string.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    
                    if (AlfaValue.IsNullOrEmpty(aVal)) 
                        return false;

                    // Booleans accept "true"/"false" in any case or the integers 1/0: arg "1" with
                    // Datum true skips both word checks, parses to 1 and returns true. A word that
                    // does not fit the value reaches Int32.Parse, which throws, so the catch gives
                    // false.
                    if (aVal is AlfaBoolValue)
                    {
                        try
                        {
                            bool b = ((AlfaBoolValue)aVal).Datum;
                            if (arg.Equals("true", StringComparison.InvariantCultureIgnoreCase) & b) return true;
                            if (arg.Equals("false", StringComparison.InvariantCultureIgnoreCase) && !b) return true;
                            int i = Int32.Parse(arg);
                            if (i == 1 & b) return true;
                            if (i == 0 && !b) return true;
                            return false;
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }
                    
                    // Int32.Parse here uses the current culture, not cultureInfo; arg "42" matches
                    // Datum 42, while "42.0" or "4,2" throw and give false.
                    if (aVal is AlfaIntValue)
                    {
                        try
                        {
                            int i = Int32.Parse(arg);
                            int j = ((AlfaIntValue)aVal).Datum;
                            return (j == i);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    // These styles allow only a sign and a decimal point, so under en-GB "-2.5"
                    // parses while "1,000", "1e3" or text with surrounding spaces do not, and the
                    // case returns false. The comparison is exact double equality, so 0.1 + 0.2
                    // does not equal "0.3".
                    if (aVal is AlfaRealValue)
                    {
                        if (Double.TryParse(arg, 
                            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out double d))
                        {
                            double d1 = ((AlfaRealValue)aVal).Datum;
                            return (d1 == d);
                        }
                                                
                        return false;
                    }

                    // Full DateTime values are compared, so a time part must match as well as the
                    // date; day comes before month under en-GB.
                    if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            DateTime dtArg = DateTime.Parse(arg, cultureInfo);
                            DateTime dtVal = ((AlfaDateTimeValue)aVal).Datum;
                            return (dtVal == dtArg);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    // Any other value type is compared by exact, case-sensitive text equality with
                    // its ToString form.
                    return arg.Equals(aVal.ToString());

                // Mirrors EqualTo, except that a null or empty cell counts as different from the
                // argument and returns true.
                case AlfaFilterOperation.NotEqualTo:
                    if (string.IsNullOrEmpty(arg)) throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    
                    if (AlfaValue.IsNullOrEmpty(aVal)) return true;

                    // arg "true" with Datum false, or arg "0" with Datum true, returns true; arg
                    // "1" with Datum true passes through to i == 1 and, matching, returns false.
                    if (aVal is AlfaBoolValue)
                    {
                        try
                        {
                            bool b = ((AlfaBoolValue)aVal).Datum;
                            if (arg.Equals("true", StringComparison.InvariantCultureIgnoreCase) && !b) return true;
                            if (arg.Equals("false", StringComparison.InvariantCultureIgnoreCase) & b) return true;
                            int i = Int32.Parse(arg);
                            if (i == 1 && !b) return true;
                            if (i == 0 & b) return true;
                            return false;
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    // Int32.Parse uses the current culture as in EqualTo; arg "7" with Datum 8
                    // returns true.
                    if (aVal is AlfaIntValue)
                    {
                        try
                        {
                            int i = Int32.Parse(arg);
                            int j = ((AlfaIntValue)aVal).Datum;
                            return (j != i);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    // Exact double inequality after parsing the argument with cultureInfo.
                    if (aVal is AlfaRealValue)
                    {
                        if (Double.TryParse(arg, 
                            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out double d))
                        {
                            double d1 = ((AlfaRealValue)aVal).Datum;
                            return (d1 != d);
                        }
                    }

                    // Dates differing only in their time part count as not equal.
                    if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            DateTime dtArg = DateTime.Parse(arg, cultureInfo);
                            DateTime dtVal = ((AlfaDateTimeValue)aVal).Datum;
                            return (dtVal != dtArg);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    // Case-sensitive text comparison for all remaining value types, so "open" is
                    // not equal to "Open".
                    return (!arg.Equals(aVal.ToString()));

                // Uses String.StartsWith, which is case-sensitive and culture-sensitive; arg "App"
                // matches "Application" but not "application".
                case AlfaFilterOperation.StartsWith:
                    if (string.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal)) return false;
                    return aVal.ToString().StartsWith(arg);

                // The suffix test behaves like StartsWith on the other end: arg ".pdf" matches
                // "manual.pdf".
                case AlfaFilterOperation.EndsWith:
                    if (string.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal)) return false;
                    return (aVal.ToString().EndsWith(arg));

                // Clears arg as a side effect, so after an evaluation GetInstructionText and
                // WriteXml see an empty argument; matches only a null or empty cell.
                case AlfaFilterOperation.IsNull:
                    arg = "";
                    if (AlfaValue.IsNullOrEmpty(aVal)) return true;
                    return false;

                // Also clears arg; matches every cell that is neither null nor empty.
                case AlfaFilterOperation.IsNotNull:
                    arg = "";
                    if (AlfaValue.IsNullOrEmpty(aVal)) return false;
                    return true;

                // Inclusive range test on the two comma-separated bounds in arg.
                case AlfaFilterOperation.Between:
                    //
                    // Syntax: UpdateDateMinutes, Between, "01-01-06 00:00:00, 31-12-06 23:59:59"
                    //
                    if (string.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    // The set operation is evaluated relatively frequently.
                    // Therefore precalculate as much as possible now.
                    if(tmpArg == null)
                        tmpArg = new AlfaStrArray(arg, ',');
                    // Exactly two items are required; an argument with three comma-separated
                    // values throws instead of using the first two.
                    if (tmpArg.Count != 2)
                        throw new AlfaCoreException(Tr.Translate("Invalid number of arguments for 'Between' statement."));

                    if (AlfaValue.IsNullOrEmpty(aVal)) return false;

                    // Strings use String.CompareTo, a culture-sensitive ordering, against both
                    // bounds, each inclusive.
                    if (aVal is AlfaStrValue)
                        return (aVal.ToString().CompareTo(tmpArg[0]) >= 0) && (aVal.ToString().CompareTo(tmpArg[1]) <= 0);

                    // Both bounds are parsed with cultureInfo; arg "10,20" with Datum 20 gives
                    // iMin 10, iMax 20 and true, while 21 gives false.
                    if (aVal is AlfaIntValue)
                    {
                        try
                        {
                            int iMin = Int32.Parse(tmpArg[0], cultureInfo);
                            int iMax = Int32.Parse(tmpArg[1], cultureInfo);
                            int i = ((AlfaIntValue)aVal).Datum;
                            return ((i >= iMin) && (i <= iMax));
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    // Both bounds must parse; if either does not, control leaves this block and,
                    // the value not being a date, reaches the final return false.
                    if (aVal is AlfaRealValue)
                    {
                        if (Double.TryParse(tmpArg[0], 
                            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out double dMin) 
                            && Double.TryParse(tmpArg[1], 
                                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out double dMax))
                        {
                            double d = ((AlfaRealValue)aVal).Datum;
                            return (d >= dMin) && (d <= dMax);
                        }
                    }

                    // Both bounds are parsed as dates with cultureInfo; a bound that fails to
                    // parse sends the case to the catch, which returns false.
                    if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            DateTime dtMin = DateTime.Parse(tmpArg[0], cultureInfo);
                            DateTime dtMax = DateTime.Parse(tmpArg[1], cultureInfo);
                            DateTime dt = ((AlfaDateTimeValue)aVal).Datum;
                            return (dt >= dtMin) && (dt <= dtMax);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    // Value types not handled above, such as booleans, never fall inside a range.
                    return false;

                // The ordered comparisons share one pattern: strings by CompareTo against arg,
                // integers by Int32.Parse, reals by TryParse with cultureInfo, dates by
                // DateTime.Parse with cultureInfo; any other value type returns false.
                case AlfaFilterOperation.GreaterThan:
                    if (string.IsNullOrEmpty(arg)) throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal)) return false;

                    if (aVal is AlfaStrValue) return (aVal.ToString().CompareTo(arg) > 0);

                    if (aVal is AlfaIntValue)
                    {
                        try
                        {
                            // arg "5" with Datum 5 returns false here, but true for
                            // GreaterThanOrEqualTo.
                            int iMin = Int32.Parse(arg);
                            int i = ((AlfaIntValue)aVal).Datum;
                            return (i > iMin);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    if (aVal is AlfaRealValue)
                    {
                        if (Double.TryParse(arg, 
                            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out double dMin))
                        {

                            double d = ((AlfaRealValue)aVal).Datum;
                            return (d > dMin);
                        }
                        return false;
                    }

                    if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            // A date equal to the argument is not greater, so it returns false.
                            DateTime dtMin = DateTime.Parse(arg, cultureInfo);
                            DateTime dt = ((AlfaDateTimeValue)aVal).Datum;
                            return (dt > dtMin);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    return false;

                // Same pattern as GreaterThan with inclusive comparisons.
                case AlfaFilterOperation.GreaterThanOrEqualTo:
                    if (string.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal)) return false;

                    if (aVal is AlfaStrValue) return (aVal.ToString().CompareTo(arg) >= 0);

                    if (aVal is AlfaIntValue)
                    {
                        try
                        {
                            int iMin = Int32.Parse(arg);
                            int i = ((AlfaIntValue)aVal).Datum;
                            return (i >= iMin);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    // An argument that does not parse as a real leaves this block and, the value
                    // not being a date, reaches the final return false.
                    if (aVal is AlfaRealValue)
                    {
                        if (Double.TryParse(arg, 
                                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out double dMin))
                        {
                            double d = ((AlfaRealValue)aVal).Datum;
                            return (d >= dMin);
                        }
                    }

                    if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            DateTime dtMin = DateTime.Parse(arg, cultureInfo);
                            DateTime dt = ((AlfaDateTimeValue)aVal).Datum;
                            return (dt >= dtMin);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    return false;

                // Strict less-than; with reals, arg "0.5" and Datum 0.25 returns true.
                case AlfaFilterOperation.LessThan:
                    if (string.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal)) return false;

                    if (aVal is AlfaStrValue) return (aVal.ToString().CompareTo(arg) < 0);

                    if (aVal is AlfaIntValue)
                    {
                        try
                        {
                            int iMax = Int32.Parse(arg);
                            int i = ((AlfaIntValue)aVal).Datum;
                            return (i < iMax);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    if (aVal is AlfaRealValue)
                    {
                        if (Double.TryParse(arg, 
                                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out double dMin))
                        {
                            double d = ((AlfaRealValue)aVal).Datum;
                            return (d < dMin);
                        }
                        return false;
                    }

                    if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            DateTime dtMax = DateTime.Parse(arg, cultureInfo);
                            DateTime dt = ((AlfaDateTimeValue)aVal).Datum;
                            return (dt < dtMax);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    return false;

                // Same as LessThan but inclusive; arg "10" with Datum 10 returns true.
                case AlfaFilterOperation.LessThanOrEqualTo:
                    if (string.IsNullOrEmpty(arg)) throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal)) return false;

                    if (aVal is AlfaStrValue) return (aVal.ToString().CompareTo(arg) <= 0);

                    if (aVal is AlfaIntValue)
                    {
                        try
                        {
                            int iMax = Int32.Parse(arg);
                            int i = ((AlfaIntValue)aVal).Datum;
                            return (i <= iMax);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    if (aVal is AlfaRealValue)
                    {
                        if (Double.TryParse(arg, 
                            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out double dMax))
                        {
                            double d = ((AlfaRealValue)aVal).Datum;
                            return (d <= dMax);
                        }
                        return false;
                    }

                    if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            DateTime dtMax = DateTime.Parse(arg, cultureInfo);
                            DateTime dt = ((AlfaDateTimeValue)aVal).Datum;
                            return (dt <= dtMax);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    return false;

                // Set membership on the comma-separated items of arg; the split is cached in
                // tmpArg on first use and reused by later calls.
                case AlfaFilterOperation.In:
                    if (string.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (tmpArg == null)
                        tmpArg = new AlfaStrArray(arg, ',');
                    if (AlfaValue.IsNullOrEmpty(aVal)) return false;

                    // Each item is parsed separately and items that do not parse are skipped, so
                    // "1.5,abc,2" matches a value of 2 without failing.
                    if (aVal is AlfaRealValue)
                    {
                        double dd = ((AlfaRealValue)aVal).Datum;
                        for (int i = 0; i < tmpArg.Count; i++)
                        {
                            if (Double.TryParse(tmpArg[i], 
                                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out double db))
                            {
                                if (dd == db) return true;
                            }
                        }
                        return false;
                    }

                    // Every item is parsed as a date before the lookup; one item that is not a
                    // date makes the whole test return false through the catch.
                    if (aVal is AlfaDateTimeValue dtItem)
                    {
                        try
                        {
                            AlfaDTArray dtPlus = new AlfaDTArray();
                            for (int i = 0; i < tmpArg.Count; i++)
                                dtPlus.Add(DateTime.Parse(tmpArg[i], cultureInfo));

                            return dtPlus.Contains(dtItem.Datum);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    // Other types are looked up by text in the split items, as far as
                    // TorlafenStrArray.Contains matches them.
                    return tmpArg.Contains(aVal.ToString());

                // Null or empty cells are treated as outside the set and return true.
                case AlfaFilterOperation.NotIn:
                    if (string.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (tmpArg == null)
                        tmpArg = new AlfaStrArray(arg, ',');
                    if (AlfaValue.IsNullOrEmpty(aVal)) return true;

                    // Returns false as soon as a parsable item equals the value; items that do not
                    // parse are skipped.
                    if (aVal is AlfaRealValue)
                    {
                        double dd = ((AlfaRealValue)aVal).Datum;
                        for (int i = 0; i < tmpArg.Count; i++)
                        {
                            if (Double.TryParse(tmpArg[i], 
                                    NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out double db))
                            {
                                if (dd == db) return false;
                            }
                        }
                        return true;
                    }

                    // As in In, every item must parse as a date; one that does not sends the case
                    // to the catch, which returns false.
                    if (aVal is AlfaDateTimeValue dtValue)
                    {
                        try
                        {
                            AlfaDTArray dtPlus = new AlfaDTArray();
                            for (int i = 0; i < tmpArg.Count; i++)
                                dtPlus.Add(DateTime.Parse(tmpArg[i], cultureInfo));

                            return !dtPlus.Contains(dtValue.Datum);
                        }
                        catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e); }
                        return false;
                    }

                    // Text lookup in the cached split for all remaining value types.
                    return !tmpArg.Contains(aVal.ToString());

                // Operations not handled above never match.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only IsNull and IsNotNull report that no argument is needed; every other operation, None
        /// included, reports true.
        /// </summary>
        public bool MustHaveArgument
        {
            get
            {
                if (operation == AlfaFilterOperation.IsNotNull || operation == AlfaFilterOperation.IsNull)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Rebuilds the script call text for the four filter kinds recognised by name and returns
        /// an empty string for any other name. Example: a COLORASSIGNMENT on column Status with
        /// EqualTo, arg "Open", White on Red and no legend gives COLORASSIGNMENT(Status, EqualTo,
        /// "Open", White, Red, "");.
        /// </summary>
        public string GetInstructionText()
        {
            // An empty column name is replaced in the field itself, not only in the returned text.
            if (string.IsNullOrEmpty(colName)) colName = "aColName";

            // The local legendText hides the field and holds the quoted, comma-led fragment; a
            // legend of Late; overdue becomes , "Late_smcln_ overdue".
            string legendText = ", \"" + EncodeLegendItemText(this.legendText) + "\"";

            // The comparisons ignore case, although SetName already stores names in upper case.
            if (name.Equals("COLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase)
                || name.Equals("ROWCOLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase)
            )
            {
                // arg goes through NormalizeString so that a line break or a double quote in it
                // cannot end the quoted argument early.
                string sRes = name + "(" + colName + ", " + Operation.ToString()
                    + ", \"" + NormalizeString(arg)
                    + "\", " + System.Drawing.ColorTranslator.ToHtml(fgColor)
                    + ", " + System.Drawing.ColorTranslator.ToHtml(bgColor)
                    + legendText + ");";
                return sRes;
            }
            
            if (name.Equals("PICTUREASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
            {
                // Like the legend, the alt text is encoded and quoted after a comma; this local
                // also hides the iconAltText field.
                string iconAltText = ", \"" + EncodeLegendItemText(this.iconAltText) + "\"";
                // Data and the sub type are written unquoted, followed by the legend, alt text and
                // alignment, for example PICTUREASSIGNMENT(State, EqualTo, "Red", Icon:Stop, None,
                // "", "", Left);.
                string sRes = name + "(" + colName 
                                       + ", " + Operation.ToString() + ", \"" + NormalizeString(arg) + "\"" 
                                       + ", " + data 
                                       + ", " + subType.ToString() 
                                       + legendText
                                       + iconAltText
                                       + ", " + Alignment.ToString() + ");";
                return sRes;
            }

            if (name.Equals("FONTSTYLEASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
            {
                // The FontStyleInfo text is written in quotes between the argument and the legend.
                string sRes = name + "(" + colName + ", " + Operation.ToString()
                                + ", \"" + NormalizeString(arg) 
                                + "\", \"" + fontStyle.ToString() + "\"" 
                                + legendText + ");";
                return sRes;
            }

            if (name.Equals("FONTSTYLECOLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
            {
                // Combines the font-style form with the two colours of the colour form, in that
                // order.
                string sRes = name + "(" + colName + ", " + Operation.ToString()
                                   + ", \"" + NormalizeString(arg) + "\"" 
                                   + ", \"" + fontStyle.ToString() + "\"" 
                                   + ", " + System.Drawing.ColorTranslator.ToHtml(fgColor)
                                   + ", " + System.Drawing.ColorTranslator.ToHtml(bgColor)
                                   + legendText + ");";
                return sRes;
            }
            // Names such as DYNAMICCOLORASSIGNMENT fall through to this empty result.
            return "";
        }

        /// <summary>
        /// 1. Removes leading and trailing white space.
        /// 2. Replaces \r with an empty string.
        /// 3. Replaces \n with an empty string.
        /// 4. Replaces " with '.
        /// </summary>
        /// <param name="aStr"></param>
        /// <returns></returns>
        private string NormalizeString(string aStr)
        {
            // Trimming happens before the line breaks are removed, so space left between them
            // stays: "a \r\n b" becomes "a  b", and "Open \"now\"" becomes "Open 'now'". A null
            // input throws NullReferenceException.
            aStr = aStr.Trim();
            aStr = aStr.Replace("\r", "");
            aStr = aStr.Replace("\n", "");
            aStr = aStr.Replace("\"", "'");
            return aStr;
        }

        #region Used by FilterManager
        /// <summary>
        /// Maps each operation to the caption text passed through Tr.Translate; values not listed
        /// fall back to the enum name.
        /// </summary>
        public static string GetOperationCaption(AlfaFilterOperation anOper)
        {
            switch (anOper)
            {
                case AlfaFilterOperation.None: return Tr.Translate("Operation is not defined");
                case AlfaFilterOperation.Contains: return Tr.Translate("Contains");
                case AlfaFilterOperation.DoesNotContain: return Tr.Translate("Does Not Contain");
                case AlfaFilterOperation.StartsWith: return Tr.Translate("Starts With");
                case AlfaFilterOperation.EndsWith: return Tr.Translate("Ends With");
                case AlfaFilterOperation.EqualTo: return Tr.Translate("Equal To");
                case AlfaFilterOperation.NotEqualTo: return Tr.Translate("Not Equal To");
                case AlfaFilterOperation.GreaterThan: return Tr.Translate("Greater Than");
                case AlfaFilterOperation.GreaterThanOrEqualTo: return Tr.Translate("Greater Than or Equal To");
                case AlfaFilterOperation.LessThan: return Tr.Translate("Less Than");
                case AlfaFilterOperation.LessThanOrEqualTo: return Tr.Translate("Less Than or Equal To");
                case AlfaFilterOperation.Between: return Tr.Translate("Between");
                case AlfaFilterOperation.IsNull: return Tr.Translate("Is Not Defined");
                case AlfaFilterOperation.IsNotNull: return Tr.Translate("Is Defined");
                case AlfaFilterOperation.In: return Tr.Translate("Is In Set");
                case AlfaFilterOperation.NotIn: return Tr.Translate("Is Not In Set");
                default: return anOper.ToString();
            }
        }

        /// <summary>
        /// Checks an argument before it is stored and throws AlfaCoreException with a message for
        /// the operation: single-value tests need a non-empty argument, Between needs exactly two
        /// non-blank comma-separated parts, and In and NotIn need a split with at least one item.
        /// IsNull, IsNotNull and unlisted operations accept anything.
        /// </summary>
        public static void CheckArgument(AlfaFilterOperation anOper, string anArg)
        {
            switch (anOper)
            {
                case AlfaFilterOperation.Contains:
                    if (string.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'Contains' requires 1 argument."));
                    break;

                case AlfaFilterOperation.DoesNotContain:
                    if (string.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'DoesNotContains' requires 1 argument."));
                    break;

                case AlfaFilterOperation.StartsWith:
                    if (string.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'StartsWith' requires 1 argument."));
                    break;

                case AlfaFilterOperation.EndsWith:
                    if (string.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'EndsWith' requires 1 argument."));
                    break;

                case AlfaFilterOperation.EqualTo:
                    if (string.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'EqualTo' requires 1 argument."));
                    break;

                case AlfaFilterOperation.NotEqualTo:
                    if (string.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'NotEqual' requires 1 argument."));
                    break;

                case AlfaFilterOperation.GreaterThan:
                    if (string.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'GreaterThan' requires 1 argument."));
                    break;

                case AlfaFilterOperation.GreaterThanOrEqualTo:
                    if (string.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'GreaterThanOrEqualTo' requires 1 argument."));
                    break;

                case AlfaFilterOperation.LessThan:
                    if (string.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'LessThan' requires 1 argument."));
                    break;

                case AlfaFilterOperation.LessThanOrEqualTo:
                    if (string.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'LesThanOrEqualTo' requires 1 argument'."));
                    break;

                case AlfaFilterOperation.Between:
                    // Between is checked on the comma split: "10,20" passes, while "10,20,30"
                    // fails on the count.
                    AlfaStrArray arr = new AlfaStrArray(anArg, ',');
                    if (arr.Count != 2)
                        throw new AlfaCoreException(Tr.Translate("Operation 'Between' requires 2 arguments delimited by ','."));
                    // Each part must also have text left after trimming, so a part made only of
                    // spaces fails.
                    if (string.IsNullOrEmpty(arr[0].Trim()) || string.IsNullOrEmpty(arr[1].Trim()))
                        throw new AlfaCoreException(Tr.Translate("Operation 'Between' requires 2 arguments."));
                    break;

                case AlfaFilterOperation.IsNull:
                    break;

                case AlfaFilterOperation.IsNotNull:
                    break;

                case AlfaFilterOperation.In:
                    AlfaStrArray arr1 = new AlfaStrArray(anArg, ',');
                    if (arr1.Count == 0)
                        throw new AlfaCoreException(Tr.Translate("Operation 'In' requires 1 or more arguments (delimited by '|')."));
                    break;

                case AlfaFilterOperation.NotIn:
                    AlfaStrArray arr2 = new AlfaStrArray(anArg, ',');
                    if (arr2.Count == 0)
                        throw new AlfaCoreException(Tr.Translate("Operation 'NotIn' requires 1 or more arguments (delimited by '|')."));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the help sentence for each operation, falling back to the enum name for None and
        /// any other unlisted value.
        /// </summary>
        public static string GetOperationHelp(AlfaFilterOperation anOper)
        {
            switch (anOper)
            {
                case AlfaFilterOperation.Contains:
                    return Tr.Translate("Data set cell value has the argument as part of the string. Applicable for data type 'String' only.");

                case AlfaFilterOperation.DoesNotContain:
                    return Tr.Translate("Data set cell value has the argument as part of the string. Applicable for data type 'String' only.");

                case AlfaFilterOperation.StartsWith:
                    return Tr.Translate("Data set cell value starts with the argument. Applicable for data type 'String' only.");

                case AlfaFilterOperation.EndsWith:
                    return Tr.Translate("Data set cell value ends with the argument. Applicable for data type 'String' only.");

                case AlfaFilterOperation.EqualTo:
                    return Tr.Translate("Data set cell value is equal to the argument. Applicable for all data types.");

                case AlfaFilterOperation.NotEqualTo:
                    return Tr.Translate("Data set cell value is not equal to 'arg'. Applicable for all data types.");

                case AlfaFilterOperation.GreaterThan:
                    return Tr.Translate("Data set cell value is greater than the argument. Applicable for data types 'Real', 'Integer', or 'Date'.");

                case AlfaFilterOperation.GreaterThanOrEqualTo:
                    return Tr.Translate("Data set cell value is greater than or equal to the argument. Applicable for data types 'Real', 'Integer', or 'Date'.");

                case AlfaFilterOperation.LessThan:
                    return Tr.Translate("Data set cell value is less than the argument. Applicable for data types 'Real', 'Integer', or 'Date'.");

                case AlfaFilterOperation.LessThanOrEqualTo:
                    return Tr.Translate("Data set cell value is less than or equal to the argument. Applicable for data types 'Real', 'Integer', or 'Date'.");

                case AlfaFilterOperation.Between:
                    return Tr.Translate("The argument must contain two comma-separated values. Data set cell value is greater than or equal to the first comma-separated value and less than or equal to the second comma-separated value. Applicable for data types 'Real', 'Integer', or 'Date'.");

                case AlfaFilterOperation.IsNull:
                    return Tr.Translate("Data set cell value starts with the argument. Applicable for data type 'String' only.");

                case AlfaFilterOperation.IsNotNull:
                    return Tr.Translate("Data set cell value is defined. Applicable for all data types.");

                case AlfaFilterOperation.In:
                    return Tr.Translate("Data set cell value is equal to one of the values specified as a comma-separated list in the argument. Applicable for all data types.");

                case AlfaFilterOperation.NotIn:
                    return Tr.Translate("Data set cell value is not equal to one of the values specified as comma-separated list in the argument. Applicable for all column types.");

                default:
                    return anOper.ToString();
            }
        }

        /// <summary>
        /// Placeholder argument text per operation: one item for the single-value tests, two for
        /// Between, an open list for In and NotIn, and "empty" for the null tests.
        /// </summary>
        public static string GetOperationDefaultArgument(AlfaFilterOperation anOper)
        {
            switch (anOper)
            {
                case AlfaFilterOperation.Contains:
                    return Tr.Translate("argument");

                case AlfaFilterOperation.DoesNotContain:
                    return Tr.Translate("argument");

                case AlfaFilterOperation.StartsWith:
                    return Tr.Translate("argument");

                case AlfaFilterOperation.EndsWith:
                    return Tr.Translate("argument");

                case AlfaFilterOperation.EqualTo:
                    return Tr.Translate("argument");

                case AlfaFilterOperation.NotEqualTo:
                    return Tr.Translate("argument");

                case AlfaFilterOperation.GreaterThan:
                    return Tr.Translate("argument");

                case AlfaFilterOperation.GreaterThanOrEqualTo:
                    return Tr.Translate("argument");

                case AlfaFilterOperation.LessThan:
                    return Tr.Translate("argument");

                case AlfaFilterOperation.LessThanOrEqualTo:
                    return Tr.Translate("argument");

                case AlfaFilterOperation.Between:
                    return Tr.Translate("argument 1, argument 2");

                case AlfaFilterOperation.IsNull:
                    return Tr.Translate("empty");

                case AlfaFilterOperation.IsNotNull:
                    return Tr.Translate("empty");

                case AlfaFilterOperation.In:
                    return Tr.Translate("argument 1, argument 2, argument 3...");

                case AlfaFilterOperation.NotIn:
                    return Tr.Translate("argument 1, argument 2, argument 3...");

                default:
                    return anOper.ToString();
            }
        }

        /// <summary>
        /// Builds a COLORASSIGNMENT filter from an instruction whose Args are, in order, operation,
        /// argument, foreground colour and background colour; any other count throws. Returns null
        /// when the operation parses to None, so callers must check for null before using the
        /// result.
        /// </summary>
        public static AlfaFilter CreateColorFilter(AlfaDataSetInstruction anInstr)
        {
            if (anInstr.Args.Count != 4)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
            AlfaFilter af = new AlfaFilter("COLORASSIGNMENT");

            try
            {
                // Enum.Parse ignores case here and also accepts numeric text such as "1"; an
                // unknown name is rethrown as AlfaCoreException naming the argument and the
                // instruction.
                af.Operation = (AlfaFilterOperation)Enum.Parse(typeof(AlfaFilterOperation), anInstr.Args[0], true);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid filter operation {0} in {1}."), anInstr.Args[0], anInstr.Expression));
            }

            // The None check comes after parsing, so "none" in any case yields null rather than an
            // exception.
            if (af.Operation == AlfaFilterOperation.None) return null;

            // Operation is already set, so the Arg setter sees it and, for Contains,
            // DoesNotContain or Between, caches the comma split.
            af.Arg = anInstr.Args[1];

            try
            {
                // ColorTranslator.FromHtml throws for an unknown name, and that is rethrown as
                // TordaFenException with the instruction text.
                af.FgColor = System.Drawing.ColorTranslator.FromHtml(anInstr.Args[2]);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid color {0} in {1}."), anInstr.Args[2], anInstr.Expression));
            }

            try
            {
                // The background colour follows the same rule as the foreground: "Red" or
                // "#FF0000" both parse, an unknown name is rethrown with the instruction text.
                af.BgColor = System.Drawing.ColorTranslator.FromHtml(anInstr.Args[3]);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid color {0} in {1}."), anInstr.Args[3], anInstr.Expression));
            }

            return af;
        }

        /// <summary>
        /// Builds a PICTUREASSIGNMENT filter from exactly three Args: operation, argument and icon
        /// data. Like CreateColorFilter it throws on a wrong count or unknown operation and returns
        /// null for None.
        /// </summary>
        public static AlfaFilter CreatePictureFilter(AlfaDataSetInstruction anInstr)
        {
            if (anInstr.Args.Count != 3)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
            AlfaFilter af = new AlfaFilter("PICTUREASSIGNMENT");

            try
            {
                af.Operation = (AlfaFilterOperation)Enum.Parse(typeof(AlfaFilterOperation), anInstr.Args[0], true);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid filter operation {0} in {1}."), anInstr.Args[0], anInstr.Expression));
            }

            if (af.Operation == AlfaFilterOperation.None) return null;

            // Assigned after Operation so the setter's caching sees the final operation.
            af.Arg = anInstr.Args[1];
            af.Data = anInstr.Args[2];
            // Bare icon names gain the Icon: prefix: "Stop" becomes "Icon:Stop", while
            // "iconlarge:Stop" is kept as it is because the prefix test ignores case. An empty
            // Data value stays empty.
            if (!string.IsNullOrEmpty(af.Data))
            {
                if (!af.Data.StartsWith("Icon:", StringComparison.InvariantCultureIgnoreCase)
                        && !af.Data.StartsWith("IconLarge:", StringComparison.InvariantCultureIgnoreCase)
                                && !af.Data.StartsWith("IconFree:", StringComparison.InvariantCultureIgnoreCase))
                    af.Data = "Icon:" + af.Data;
            }

            return af;
        }

        /// <summary>
        /// Replaces double quotes and semicolons with the tokens _dblqt_ and _smcln_, so the text
        /// can sit inside a quoted argument of a semicolon-terminated instruction; Say "hi";
        /// becomes Say _dblqt_hi_dblqt__smcln_. A null text throws.
        /// </summary>
        public static string EncodeLegendItemText(string aText)
        {
            // Used when storing legend item text to predefined dataset as instruction args
            return aText.Replace("\"", "_dblqt_").Replace(";", "_smcln_"); // Used by cockpit handler
        }

        /// <summary>
        /// Reverses EncodeLegendItemText; text that contained a token literally also turns into the
        /// character, so the pair round-trips exactly only for text without the tokens.
        /// </summary>
        public static string DecodeLegendItemText(string aText)
        {
            // Used when retrieving legend text from predefined dataset instructions
            return aText.Replace("_dblqt_", "\"").Replace("_smcln_", ";");
        }

        /// <summary>
        /// Use this method to get legend text for DATASETCOLORASSIGNMENT filters without the need to create an TorlafenFilter object. 
        /// </summary>
        /// <param name="anInstr"></param>
        /// <returns></returns>
        public static string GetLegendTextForDatasetColorAssignmentFilter(AlfaDataSetInstruction anInstr)
        {
            // The legend is the sixth argument, index 5; with five or fewer arguments the result
            // is an empty string.
            string res = "";
            if (anInstr.Args.Count > 5)
            {
                res = DecodeLegendItemText(anInstr.Args[5]);
            }
            return res;
        }

        /// <summary>
        /// Use this method to get legend text for DATASETROWCOLORASSIGNMENT filters without the need to create an TorlafenFilter object. 
        /// </summary>
        /// <param name="anInstr"></param>
        /// <returns></returns>
        public static string GetLegendTextForDatasetRowColorAssignmentFilter(AlfaDataSetInstruction anInstr)
        {
            // Same position as the colour variant: index 5, or an empty string when absent.
            string res = "";
            if (anInstr.Args.Count > 5)
            {
                res = DecodeLegendItemText(anInstr.Args[5]);
            }
            return res;
        }

        /// <summary>
        /// Use this method to get legend text for DATASETPICTUREASSIGNMENT filters without the need to create an TorlafenFilter object. 
        /// </summary>
        /// <param name="anInstr"></param>
        /// <returns></returns>
        public static string GetLegendTextForDatasetPictureAssignmentFilter(AlfaDataSetInstruction anInstr)
        {
            // The picture legend also sits at index 5, before the alt text and alignment read by
            // the helpers below.
            string res = "";
            if (anInstr.Args.Count > 5)
            {
                res = DecodeLegendItemText(anInstr.Args[5]);
            }
            return res;
        }

        /// <summary>
        /// Use this method to get alt text for DATASETPICTUREASSIGNMENT filters without the need to create an TorlafenFilter object. 
        /// </summary>
        /// <param name="anInstr"></param>
        /// <returns></returns>
        public static string GetAltTextForDatasetPictureAssignmentFilter(AlfaDataSetInstruction anInstr)
        {
            // The alt text follows the legend at index 6; it is decoded the same way as legend
            // text.
            string res = "";
            if (anInstr.Args.Count > 6)
            {
                res = DecodeLegendItemText(anInstr.Args[6]);
            }
            return res;
        }
        
        /// <summary>
        /// Alignment is the eighth argument, index 7, and stays Center when absent. If it is
        /// present but not an enum name, TryParse still writes res, setting it to the enum's zero
        /// value instead of Center.
        /// </summary>
        public static HorizontalAlignment GetAlignmentForDatasetPictureAssignmentFilter(AlfaDataSetInstruction anInstr)
        {
            HorizontalAlignment res = HorizontalAlignment.Center;
            if (anInstr.Args.Count > 7)
            {
                // Parsing ignores case, so "right" and "Right" give the same value.
                Enum.TryParse(anInstr.Args[7], true, out res);
            }
            return res;
        }

        /// <summary>
        /// Use this method to get legend text for DATASETFONTSTYLEASSIGNMENT filters without the need to create an TorlafenFilter object. 
        /// </summary>
        /// <param name="anInstr"></param>
        /// <returns></returns>
        public static string GetLegendTextForDatasetFontStyleAssignmentFilter(AlfaDataSetInstruction anInstr)
        {
            // For font-style filters the legend comes earlier, at index 4.
            string res = "";
            if (anInstr.Args.Count > 4)
            {
                res = DecodeLegendItemText(anInstr.Args[4]);
            }
            return res;
        }

        /// <summary>
        /// Use this method to get legend text for DATASETLINKASSIGNMENT filters without the need to create an TorlafenFilter object. 
        /// </summary>
        /// <param name="anInstr"></param>
        /// <returns></returns>
        public static string GetLegendTextForDatasetLinkAssignmentFilter(AlfaDataSetInstruction anInstr)
        {
            // Link assignments also keep the legend at index 4.
            string res = "";
            if (anInstr.Args.Count > 4)
            {
                res = DecodeLegendItemText(anInstr.Args[4]);
            }
            return res;
        }

        /// <summary>
        /// Use this method to get legend text for DATASETFONTSTYLECOLORASSIGNMENT filters without the need to create an TorlafenFilter object. 
        /// </summary>
        /// <param name="anInstr"></param>
        /// <returns></returns>
        public static string GetLegendTextForDatasetFontStyleColorAssignmentFilter(AlfaDataSetInstruction anInstr)
        {
            // With the font style and two colours before it, the legend sits at index 6.
            string res = "";
            if (anInstr.Args.Count > 6)
            {
                res = DecodeLegendItemText(anInstr.Args[6]);
            }
            return res;
        }

        // DATASETLINKASSIGNMENT instruction uses 3 and 4 parameters to pass step and/or page number
        //LinkAssignment_Edit(MethodologyPhase.Name, Editor, "Step:Step1", "Page:1");
        //LinkAssignment_Edit(MethodologyPhase.Name, Editor, "Step:Step1|Page:1");
        //LinkAssignment_Edit(MethodologyPhase.Name, Editor, "Step:Step1|Page:1", "Open editor directly on edit link");
        //LinkAssignment_Edit(MethodologyPhase.Name, Editor, "Step:Step1", "Page:1", "Open editor directly on edit link");
        // !!! Page number is expected to start with 1, i.e. first page = 1, second page = 2.. 
        /// <summary>
        /// Use this method to get step/page names for DATASETLINKASSIGNMENT filters without the need to create an TorlafenFilter object. 
        /// </summary>
        public static Tuple<string,int> GetStepPageArgsForEditLink(string aStr)
        {
            // Reads a step name and page number from the first two '|'-separated parts, either of
            // which may carry either prefix; a value found in the first part wins.
            // "Step:Step1|Page:2" gives ("Step1", 2), "Page:3" alone gives ("", 3), and parts
            // after the second are ignored.
            string step = "";
            // page stays -1 when no Page: part is found; a Page: part that is not a number gives
            // 0, because int.TryParse writes 0 on failure.
            int page = -1;
            string pageStr = "";
            // Split always returns at least one element for a non-null string, so the first part
            // is always examined; a null string throws.
            string[] aArgs = aStr.Split(new char[] { '|' });
            if (aArgs.Length > 0)
            {
                string tmp = aArgs[0];
                step = GetStepArg(tmp);
                pageStr = GetPageArg(tmp);
            }
            if (aArgs.Length > 1)
            {
                string tmp = aArgs[1];
                // The second part only fills what the first part left empty, so "Step:A|Step:B"
                // keeps step A.
                if (string.IsNullOrEmpty(step)) step = GetStepArg(tmp);
                if (string.IsNullOrEmpty(pageStr)) pageStr = GetPageArg(tmp);
            }

            if (!string.IsNullOrEmpty(pageStr))
            {
                // int.TryParse allows surrounding white space, so a part "Page: 4" still gives 4.
                int.TryParse(pageStr, out page);
            }
            return new Tuple<string, int>(step, page);
        }

        /// <summary>
        /// True when the trimmed text starts with Step: or Page:, for example " Page:1"; the
        /// prefixes are case-sensitive, so "page:1" gives false.
        /// </summary>
        public static bool IsStepPageArg(string aStr)
        {
            return !string.IsNullOrEmpty(GetStepArg(aStr)) || !string.IsNullOrEmpty(GetPageArg(aStr)); 
        }

        private static string GetStepArg(string aStr)
        {
            return GetStepPageArg(aStr, "Step:");
        }
        
        private static string GetPageArg(string aStr)
        {
            return GetStepPageArg(aStr, "Page:");
        }

        /// <summary>
        /// Returns the text after the prefix only when the trimmed input begins with it:
        /// "Step:Intro" with "Step:" gives "Intro", while "My Step:Intro" gives "" because the
        /// prefix is found at index 3, not 0. The remainder itself is not trimmed.
        /// </summary>
        private static string GetStepPageArg(string aStr, string which)
        {
            string res = "";
            aStr = aStr.Trim();
            int index = aStr.IndexOf(which);
            if (index == 0)
            {
                res = aStr.Substring(which.Length);
            }
            return res;
        }
        #endregion

        #region Consr

        // This is the XML tag used to serialize TorlafenFilter (part of TorlafenDataSetInstruction)
        public static string XMLTAG = "Filter";

        /// <summary>
        /// Holds three column indexes, -1 while unset, an icon map and an optional column info for
        /// stereotype captions; AlfaFilter writes it into its buffer right after the font style.
        /// </summary>
        public class SetStereotypeCaptionData
        {
            private int iRefCol = -1;
            private int iStCol = -1;
            private int iTargetCol = -1;
            /// <summary>
            /// Maps keys of the form caption;icon, built by AddIcon, to the icon name.
            /// </summary>
            private AlfaNameValueCollection icons = new AlfaNameValueCollection();
            /// <summary>
            /// Not written as a whole; the buffer methods pass it through AlfaSerializedDataSet as
            /// an index.
            /// </summary>
            private AlfaDataSetColInfo colInfo = null; // Used by Repository Design Document

            public SetStereotypeCaptionData()
            {
            }

            public int ReferenceCol
            {
                get { return iRefCol; }
                set { iRefCol = value; }
            }

            public int StereotypeCol
            {
                get { return iStCol; }
                set { iStCol = value; }
            }

            public int TargetCol
            {
                get { return iTargetCol; }
                set { iTargetCol = value; }
            }

            public AlfaNameValueCollection Icons
            {
                get { return icons; }
            }

            public AlfaDataSetColInfo ColInfo
            {
                get { return colInfo; }
                set { colInfo = value; }
            }

            /// <summary>
            /// AddIcon("stop.png", "Stopped") stores the key "Stopped;stop.png" with the value
            /// "stop.png".
            /// </summary>
            public void AddIcon(string anIconName, string aCaption)
            {
                // The Key must include both icon name and caption, 
                // because GetItemForValue must return text matching the 
                // icon (i.e. alt and caption) passed to it
                icons[aCaption + ";" + anIconName] = anIconName;
            }

            /// <summary>
            /// Splits a key made by AddIcon back into caption and icon name: "Stopped;stop.png"
            /// gives ["Stopped", "stop.png"]. Text without a ';' throws IndexOutOfRangeException at
            /// parts[1], and anything after a second ';' is dropped.
            /// </summary>
            public static List<string> GetCaptionAndPicture(string aStr)
            {
                List<string> res = new List<string>();
                string[] parts = aStr.Split(new char[] { ';' });
                res.Add(parts[0]);
                res.Add(parts[1]);
                return res;
            }

            /// <summary>
            /// Reads in the order PutIntoBuffer writes; icons is replaced by a new collection
            /// before it is filled, so entries held before the read are dropped.
            /// </summary>
            public void GetFromBuffer(AlfaBuffer aBuffer)
            {
                iRefCol = aBuffer.GetInt();
                iStCol = aBuffer.GetInt();
                iTargetCol = aBuffer.GetInt();
                icons = new AlfaNameValueCollection();
                icons.GetFromBuffer(aBuffer);
                // The column info is read through
                // AlfaSerializedDataSet.GetColInfoFromIndexInBuffer, the counterpart of
                // PutColInfoAsIndexToBuffer below.
                colInfo = AlfaSerializedDataSet.GetColInfoFromIndexInBuffer(aBuffer);
            }

            /// <summary>
            /// Order here must match GetFromBuffer: the three indexes, the icon map, then the
            /// column info.
            /// </summary>
            public void PutIntoBuffer(AlfaBuffer aBuffer)
            {
                aBuffer.Put(iRefCol);
                aBuffer.Put(iStCol);
                aBuffer.Put(iTargetCol);
                icons.PutIntoBuffer(aBuffer);
                AlfaSerializedDataSet.PutColInfoAsIndexToBuffer(colInfo, aBuffer);
            }
        }

        /// <summary>
        /// Same layout as SetStereotypeCaptionData with only a target column: one index, an icon
        /// map keyed caption;icon and an optional column info, written to the buffer after the
        /// stereotype data.
        /// </summary>
        public class SetObjectIconData
        {
            private int iTargetCol = -1;
            private AlfaNameValueCollection icons = new AlfaNameValueCollection();
            private AlfaDataSetColInfo colInfo = null; // Used by Repository Design Document

            public SetObjectIconData()
            {
            }

            public int TargetCol
            {
                get { return iTargetCol; }
                set { iTargetCol = value; }
            }

            public AlfaNameValueCollection Icons
            {
                get { return icons; }
            }

            public AlfaDataSetColInfo ColInfo
            {
                get { return colInfo; }
                set { colInfo = value; }
            }

            /// <summary>
            /// AddIcon("ok.png", "Done") stores the key "Done;ok.png" with the value "ok.png".
            /// </summary>
            public void AddIcon(string anIconName, string aCaption)
            {
                // The Key must include both icon name and caption, 
                // because GetItemForValue must return text matching the 
                // icon (i.e. alt and caption) passed to it
                icons[aCaption + ";" + anIconName] = anIconName;
            }

            /// <summary>
            /// Same split as in SetStereotypeCaptionData: text needs at least one ';', and only the
            /// first two parts are returned.
            /// </summary>
            public static List<string> GetCaptionAndPicture(string aStr)
            {
                List<string> res = new List<string>();
                string[] parts = aStr.Split(new char[] { ';' });
                res.Add(parts[0]);
                res.Add(parts[1]);
                return res;
            }

            /// <summary>
            /// Reads the target column, a fresh icon map and the column info, in the order
            /// PutIntoBuffer writes them.
            /// </summary>
            public void GetFromBuffer(AlfaBuffer aBuffer)
            {
                iTargetCol = aBuffer.GetInt();
                icons = new AlfaNameValueCollection();
                icons.GetFromBuffer(aBuffer);
                colInfo = AlfaSerializedDataSet.GetColInfoFromIndexInBuffer(aBuffer);
            }

            public void PutIntoBuffer(AlfaBuffer aBuffer)
            {
                aBuffer.Put(iTargetCol);
                icons.PutIntoBuffer(aBuffer);
                AlfaSerializedDataSet.PutColInfoAsIndexToBuffer(colInfo, aBuffer);
            }
        }

        /// <summary>
        /// Column indexes for fore colour, back colour and legend text, each -1 until set.
        /// </summary>
        public class DynamicCellColorData
        {
            private int foreColorCol = -1;
            private int backColorCol = -1;
            private int legendCol = -1;

            public int ForeColorCol { get => foreColorCol; set => foreColorCol = value; }
            public int BackColorCol { get => backColorCol; set => backColorCol = value; }
            public int LegendCol { get => legendCol; set => legendCol = value; }
        }

        /// <summary>
        /// Column indexes for the icon, legend, render style, alignment and alt text, each -1 until
        /// set; PictureCol reads and writes the iconCol field.
        /// </summary>
        public class DynamicCellPictureData
        {
            private int iconCol = -1;
            private int renderStyle = -1;
            private int legendCol = -1;
            private int alignemtCol = -1;
            private int altTextCol = -1;

            public int PictureCol { get => iconCol; set => iconCol = value; }
            public int LegendCol { get => legendCol; set => legendCol = value; }
            public int RenderStyle { get => renderStyle; set => renderStyle = value; }
            public int AlignemtCol { get => alignemtCol; set => alignemtCol = value; }
            public int AltTextCol { get => altTextCol; set => altTextCol = value; }

        }

        #endregion

        /// <summary>
        /// String constants giving the call syntax of data-set script instructions with placeholder
        /// or sample arguments; nothing else in this class reads them.
        /// </summary>
        public class Instructions
        {
            public const string GroupBy_Ex = "GroupBy_Ex(\"ApplicationGroup.REFSTR\",\"Application.REFSTR\",\"ApplicationGroup\",0);";

            public const string JoinColumns = "JoinColumns(\"Application.Name,Application.Version\",\"Name\", \" v. \");";

            public const string CreateRefImage = "CreateRefImage(\"Application.Name,Application.Version\",\"Application.REFSTR\", \" v. \");";

            public const string RemoveEmptyRows = "RemoveEmptyRows();";

            public const string SetClassCaption = "SetClassCaption(SourceColumn, TargetColumn);";

            public const string GetClassSettingInfo = "GetClassSettingInfo(ClassNameCol,StereotypeNameCol,TargetIconNameCol,TargetForeColorCol,TargetBackColorCol);";

            public const string SetClassCaptionByRow = "SetClassCaptionByRow(ColumnName);";

            public const string SetClassNameByRow = "SetClassNameByRow(ColumnName);";

            public const string SetClassName = "SetClassName(SourceColumn, TargetColumn);";

            public const string SetRowCategories = "SetRowCategories(\"Stereotype,Type\");";

            public const string SetRowReference = "SetRowReference(\"ICTObject.REFSTR\");";

            public const string SetStereotypeCaption = "SetStereotypeCaption(ReferenceColumn, StereotypeColumn, TargetColumn [,Icon|TextIcon|IconText]);";

            public const string SetRowsStereotypeIndex = "SetRowsStereotypeIndex(StereotypeColumn);";

            public const string SortBy = "SortBy(\"Application.Name,Application.Version\");";

            public const string AddColumns = "AddColumns(\"ColumnName1,ColumnName2,...\");";

            public const string InsertColumn = "InsertColumn(Position, ColumnName);";

            public const string CreateDSInfo = "CreateDSInfo(\"ColumnName1,ColumnName2,...\", \"Caption1,Caption2,...\");";

            public const string SetColumnsAlignment = "SetColumnsAlignment(\"Left:ColumnName1,ColumnName2,...\", \"Center:ColumnName1,ColumnName2,...\", \"Right:ColumnName1,ColumnName2,...\");";

            public const string SetCellAlignment = "SetCellAlignment(\"Left:ColumnName1,ColumnName2,...\", \"Center:ColumnName1,ColumnName2,...\", \"Right:ColumnName1,ColumnName2,...\");";

            public const string RenameColumn = "RenameColumn(\"Application.Name\",\"Name\");";

            public const string RemoveColumns = "RemoveColumns(\"ApplicationGroup.REFSTR,Application.REFSTR\");";

            public const string RemoveSortColumns = "RemoveSortColumns(\"Application.Version,Application.Status\");";

            public const string SetColumnShowName = "SetColumnShowName(\"Application.Name\",\"Application Name\");";

            public const string SetObjectIcon = "SetObjectIcon(\"ColumnName\",\"[Icon|iconText|TextIcon]\");";

            public const string TranslateEnums = "TranslateEnums(\"ColName1,ColName2,...\");";

            public const string TranslateColumnContent = "TranslateColumnContent(\"ColName\",\"Untranslated value1,Untranslated value2,...\");";

            public const string TranslateIndicators = "TranslateIndicators(\"ColName1,ColName2,...\");";

            public const string TranslateLifecycle = "TranslateLifecycle(\"ColName1,ColName2,...\");";

            public const string SetTranslatedValue = "SetTranslatedValue(\"Col1,...,ColN\");";

            public const string ReplaceServerVariable = "ReplaceServerVariable(ColumnName,ServerVariableName);";

            public const string JoinUrlLink = "JoinUrlLink(URL_Column, Column_with_replacing_text);";

            public const string ReplaceValues = "ReplaceValues(\"ColumnName\",\"value1,...,valueN\",\"replacementvalue1,...,replacementvalueN\");";

            public const string RetrieveIDOCPath = "RetrieveIDOCPath(IDOCRefColName);";

            public const string Convert2Boolean = "Convert2Boolean(ColumnName, [aPattern]);";

            public const string ConvertBoolean2String = "ConvertBoolean2String(BooleanColumnName, aTrueString, aFalseString);";

            public const string LinkAssignment = "LinkAssignment(aLinkCol, ObjectView:APP_ObjectView:Cockpit, aRefCol, \"Col1,...,ColN\");";

            /// <summary>
            /// The Step: and Page: arguments in this template are the forms that
            /// GetStepPageArgsForEditLink and IsStepPageArg read, with the page counted from 1.
            /// </summary>
            public const string LinkAssignment_Edit = "LinkAssignment_Edit(aLinkCol, Editor:APP_Editor|Wizard:APP_Wizard, [\"Step:StepName\"], [\"Page:Page_Number_Starting_From_1\"], [\"Cell Tooltip Text\"]);";

            public const string MakeReferenceValue = "MakeReferenceValue(RefStringColName, ValueStringColName);";

            public const string DynamicLinkAssignment = "DynamicLinkAssignment(aLinkCol, Editor|Wizard|GraphicView|Report:Name Col, [Step Col(Editor/Wizard)]|[\"Col1,...,ColN\"(GraphicView/Report)], [Page Number Col(Editor/Wizard)], [Cell Tooltip Text Col]);";

            public const string NavigateToResolution = "NavigateToResolution(ColumnName, ObjectDataQualityFindingReferenceColumn, [Cell Tooltip Text Col]);";

            public const string SetColumnDateSubType = "SetColumnDateSubType(aCols, aDateFormat);";

            public const string SetColumnFormat = "SetColumnFormat(\"Application.StartDate\", \"dd-MM-yyyy\");";

            public const string CreateColumnSum = "CreateColumnSum(aCol, aResultCol, aResultCaption);";

            public const string CreateRowSum = "CreateRowSum(aCols, aSumCol);";

            public const string NTile_Weighted = "NTile_Weighted(aFromCol, aToCol, aTile);";

            public const string Convert2Posix = "Convert2Posix(ColumnName, [Conversion UTC|unDefined]);";

            public const string SetFreezeHeader = "SetFreezeHeader(NumberOfFrozenColumns);";

            public const string SetDynamicWebLink = "SetDynamicWebLink(ObjectColumn, WebViewColumn, WebLinkColumn, ButtonCaptionColumn, OperationCaptionColumn, RowCategoryColumn);";

            public const string DynamicColorAssignment = "DynamicColorAssignment(ColumnName, BackColorColumn, [ForeColorColumn], [LegendItemTextColumn]);";

            public const string DynamicPictureAssignment = "DynamicPictureAssignment(ColumnName, IconColumn, [LegendItemTextColumn], [RenderStyleColumn], [AlignmentColumn], [AltTextColumn]);";

            public Instructions() { }
        }

        /// <summary>
        /// Upper-case names, the same form SetName produces, so they can be compared with Name
        /// directly.
        /// </summary>
        public static class FilterNames
        {
            public const string DynamicColorAssignment = "DYNAMICCOLORASSIGNMENT";
            public const string DynamicPictureAssignment = "DYNAMICPICTUREASSIGNMENT";
            public const string NavigateToResolution = "NAVIGATETORESOLUTION";
        }
    }
}
