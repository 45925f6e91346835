/*
 * Holds a dataset definition read from one XML element and uses it to describe dataset columns.
 * ReadXml turns the element's attributes into fields. It expands the attribute-level show, sort
 * and optional property lists into one class entry per comma-separated class name, and it appends
 * any nested ClassEntry children. RescanEntries then drops entries whose class cannot be resolved
 * and prunes their property lists. CheckConfiguration merges this definition into another
 * instance. CreateDataSetInfo and SetDSInfoExcludedProperties turn the first or matching entry
 * into column captions, widths, hidden columns and sort columns. All class, caption and exclusion
 * lookups go through the context given to the constructor.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    // Class used for defining a datasetdef based on a set of related
    // classes.
    public class ObjectDataSetDef : IAlfaXmlSerializable
    {
        /// <summary>
        /// ReadXml(string) compares element names against this value to find the element it hands
        /// to ReadXml(XmlReader).
        /// </summary>
        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }
        /// <summary>
        /// Context used for class lookup, property captions and the model's excluded-property
        /// lists; it must be usable before any reading or column work.
        /// </summary>
        private IAlfaContext cntx;
        /// <summary>
        /// Set at the very start of ReadXml(string), even for blank input, and set on the target by
        /// CheckConfiguration.
        /// </summary>
        private bool bInitialized = false;
        /// <summary>
        /// Written to XML only when true, so a false value round-trips as an absent attribute.
        /// </summary>
        private bool bMandates = false;
        /// <summary>
        /// Optional; when set, CheckProperties subtracts this solution's base properties from the
        /// excluded list so those properties survive filtering.
        /// </summary>
        public AlfaLocalSolution LocalSolution;

        // Xml tag used for configuration
        public const string XMLTAG = "ObjectDataSetDef";

        // Datasetdef details
        private string caption = "";
        /// <summary>
        /// May hold several class names separated by commas; CreateTempEntries creates one entry
        /// per name.
        /// </summary>
        private string className = "";
        private string backRelation = "";
        private string relation = "";
        private string dsSql = "";
        private string selectorSql = "";
        private string onDeleteMethod = "";
        private string defaultCreateValues = "";
        private string comment = "";

        /// <summary>
        /// The first entry is the primary one: ShowProps, SortProps, GetShowColumns,
        /// SetDSInfoExcludedProperties and unqualified columns in CreateDataSetInfo all read
        /// entries[0].
        /// </summary>
        private AlfaClassEntryArray entries = new AlfaClassEntryArray();
        /// <summary>
        /// When non-empty this explicit list replaces the list computed from the entries.
        /// </summary>
        private string orderedShowProps = "";
        /// <summary>
        /// Defaults to true, so reference and unresolved show properties are dropped by
        /// RescanEntries unless the caller clears it before reading.
        /// </summary>
        private bool bIgnoreRefProperties = true;

        /// <summary>
        /// Copied into ds.Info.FixedColCount; written to XML only when greater than zero.
        /// </summary>
        public int NumberOfFixedColumns { get; set; } = 0;

        /// <summary>
        /// One record per property token of the form name:caption:width:type, built by ScanProp.
        /// </summary>
        public class ShowPropDetails
        {
            public ShowPropDetailsType TypeTag { get; set; } = ShowPropDetailsType.None;
            public string PropName { get; set; } = string.Empty;
            /// <summary>
            /// -1 means no width was given or the width text was not an integer.
            /// </summary>
            public int Width { get; set; } = -1;
            public string Caption { get; set; } = string.Empty;
        }

        /// <summary>
        /// ScanProp matches the fourth token against the member name text exactly, so only the
        /// literal ShowInstanceImage selects that value.
        /// </summary>
        public enum ShowPropDetailsType
        {
            None,
            ShowInstanceImage
        }

        public ObjectDataSetDef(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        public string ClassName
        {
            get { return className; }
        }
        public string Caption
        {
            get { return caption; }
        }
        public string Relation
        {
            get { return relation; }
        }
        public string BackRelation
        {
            get { return backRelation; }
        }
        public string DataSetSql
        {
            get { return dsSql; }
            set { dsSql = value; }
        }
        public string SelectorSql
        {
            get { return selectorSql; }
        }
        public AlfaClassEntryArray Entries
        {
            get { return entries; }
        }
        /// <summary>
        /// Returns the explicit list if one was set; otherwise joins every entry's non-empty
        /// ShowProps with commas in entry order. For example, entries with "A,B", "" and "C" give
        /// "A,B,C"; names repeated across entries are kept.
        /// </summary>
        public string GetOrderedShowProps()
        {
            if (!String.IsNullOrEmpty(orderedShowProps))
                return orderedShowProps;
            String strResult = "";
            for (int i = 0; i < entries.Count; i++)
            {
                if (!String.IsNullOrEmpty(entries[i].ShowProps))
                {
                    if (!String.IsNullOrEmpty(strResult))
                        strResult += ",";
                    strResult += entries[i].ShowProps;
                }
            }
            return strResult;
        }
        /// <summary>
        /// Assigning an empty string makes the getter fall back to the computed list again.
        /// </summary>
        public string OrderedShowProps
        {
            get { return GetOrderedShowProps(); }
            set { orderedShowProps = value; }
        }
        public bool Mandates
        {
            get
            {
                return bMandates;
            }
        }
        public string OnDeleteMethod
        {
            get { return onDeleteMethod; }
        }
        public string DefaultCreateValues
        {
            get { return defaultCreateValues; }
        }
        public string Comment
        {
            get { return comment; }
        }
        public bool IgnoreRefProperties
        {
            get { return bIgnoreRefProperties; }
            set { bIgnoreRefProperties = value; }
        }
        public bool Initialized
        {
            get
            {
                return bInitialized;
            }
        }
        /// <summary>
        /// Copies the text into a memory stream through a StreamWriter, rewinds it, and parses it
        /// with an XmlTextReader. Whitespace-only input returns early with the definition marked
        /// initialized and its fields untouched.
        /// </summary>
        public void ReadXml(string aStr)
        {
            bInitialized = true;
            if (aStr.Trim() == "")
            {
                return;
            }
            MemoryStream memStream = null;
            StreamWriter stWriter = null;
            XmlTextReader reader = null;
            try
            {
                memStream = new MemoryStream();
                stWriter = new StreamWriter(memStream);
                stWriter.Write(aStr);
                stWriter.Flush();
                // The writer leaves the stream positioned at its end, so the reader would see no
                // data without this rewind.
                memStream.Position = 0;
                reader = new XmlTextReader(memStream);
                // Without a resolver, external DTDs and entities referenced by the text are not
                // fetched.
                reader.XmlResolver = null;
                // Only an element named XMLTAG is parsed; other elements are skipped, and the
                // first end tag seen at this level stops parsing.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == XmlElementTag)
                                ReadXml(reader);
                            break;
                        case XmlNodeType.EndElement:
                            {
                                return;
                            }
                        default:
                            break;
                    }
                }
            }
            finally
            {
                // Runs on every exit, including the early returns inside the loop and exceptions
                // thrown by the XML parser or by ReadXml(XmlReader).
                if (memStream != null)
                    memStream.Close();
                if (stWriter != null)
                    stWriter.Close();
                if (reader != null)
                    reader.Close();
            }
        }
        /// <summary>
        /// Expects the reader to be positioned on the definition element. It clears existing
        /// entries, reads the known attributes, and builds temporary entries from the attribute
        /// lists. It then appends nested ClassEntry children until an end tag is reached; unknown
        /// attributes and child elements are ignored.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            try
            {
                entries.Clear();
                // These three lists exist only to feed CreateTempEntries; they are not kept as
                // fields.
                String sShowProps = "";
                String sSortProps = "";
                String sOptionalShowProps = "";

                // attributes
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);
                    if (reader.Name == "ClassName")
                    {
                        className = reader.Value;
                    }
                    else if (reader.Name == "Caption")
                    {
                        caption = reader.Value;
                    }
                    else if (reader.Name == "Relation")
                    {
                        relation = reader.Value;
                    }
                    else if (reader.Name == "BackRelation")
                    {
                        backRelation = reader.Value;
                    }
                    else if (reader.Name == "DataSetProps")
                    {
                        sShowProps = reader.Value;
                    }
                    else if (reader.Name == "SortProps")
                    {
                        sSortProps = reader.Value;
                    }
                    else if (reader.Name == "ConfOptionalProps")
                    {
                        sOptionalShowProps = reader.Value;
                    }
                    else if (reader.Name == "DataSetSql")
                    {
                        dsSql = reader.Value;
                    }
                    else if (reader.Name == "SelectorSql")
                    {
                        selectorSql = reader.Value;
                    }
                    else if (reader.Name == "OnDeleteMethod")
                    {
                        onDeleteMethod = reader.Value;
                    }
                    else if (reader.Name == "Mandates")
                    {
                        // XmlConvert accepts only true, false, 1 or 0; any other text throws
                        // FormatException, which leaves this method after its finally block runs.
                        bMandates = XmlConvert.ToBoolean(reader.Value);
                    }
                    else if (reader.Name == "DefaultCreateValues")
                    {
                        defaultCreateValues = reader.Value;
                    }
                    else if (reader.Name == "Comment")
                    {
                        comment = reader.Value;
                    }
                    else if (reader.Name == "OrderedShowProps")
                    {
                        orderedShowProps = reader.Value;
                    }
                    else if (reader.Name == "NumberOfFixedColumns")
                    {
                        // Non-numeric text leaves the previous NumberOfFixedColumns value in
                        // place.
                        if (int.TryParse(reader.Value, out int number))
                        {
                            NumberOfFixedColumns = number;
                        }
                    }
                }

                // Runs after the whole attribute loop because it needs className, which may appear
                // after the list attributes.
                CreateTempEntries(sShowProps, sSortProps, sOptionalShowProps);

                // Moves back from the last attribute to the element node so IsEmptyElement
                // describes the element itself.
                reader.MoveToElement();

                // A self-closing element has no children or end tag; reading on would consume the
                // nodes that follow it.
                if (reader.IsEmptyElement)
                    return;

                // Read elements
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Child entries are appended after any temporary entries built from
                            // the attributes.
                            if (reader.Name == "ClassEntry")
                            {
                                AlfaClassEntry classentry = new AlfaClassEntry();
                                classentry.ReadXml(reader);
                                entries.Add(classentry);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            {
                                return;
                            }
                        default:
                            break;
                    }
                }
            }
            finally
            {
                // Runs even when reading throws. Without a ClassName attribute the first entry's
                // class name is adopted, and then every entry is pruned against the model.
                if (className == "" && entries.Count > 0)
                    className = entries[0].ClassName;

                RescanEntries();
            }
        }
        /// <summary>
        /// Parses a token such as "Amount:Total:12:ShowInstanceImage" into name Amount, caption
        /// Total, width 12 and tag ShowInstanceImage. "Amount::x" gives an empty caption and width
        /// -1. Empty names and names already in the list are skipped, so the first occurrence wins
        /// across both the show and optional lists. Any exception is logged at debug level and
        /// swallowed.
        /// </summary>
        private void ScanProp(string propText, List<ShowPropDetails> imageProps)
        {
            try
            {
                // Split always yields at least one element, so text[0] exists even for a token
                // without a colon.
                var text = propText.Split(':');
                var propName = text[0];

                if (String.IsNullOrEmpty(propName))
                    return;


                var imageProp = imageProps.Find(p => p.PropName == propName);
                if (imageProp != null) return;

                string caption = "";
                if (text.Length > 1)
                {
                    caption = text[1];
                }

                int width = -1;
                if (text.Length > 2)
                {
                    // TryParse sets width to 0 on failure, so it is reset to keep -1 as the
                    // no-width marker.
                    if (!int.TryParse(text[2], out width))
                    {
                        width = -1;
                    }
                }

                ShowPropDetailsType typeTag = ShowPropDetailsType.None;
                if (text.Length > 3)
                {
                    if (text[3] == ShowPropDetailsType.ShowInstanceImage.ToString())
                    {
                        typeTag = ShowPropDetailsType.ShowInstanceImage;
                    }
                }

                imageProps.Add(new ShowPropDetails
                {
                    PropName = propName,
                    Width = width,
                    Caption = caption,
                    TypeTag = typeTag,
                });

                return;
            }
            catch (Exception e)
            {
                // Swallowing the exception means one malformed token does not stop the remaining
                // tokens from being scanned.
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
            }
        }

        /// <summary>
        /// Builds entries from the attribute-level lists; without a show list nothing is built, and
        /// the optional list is ignored as well. Each token is reduced to its name before the first
        /// colon, so "Name:Full name:40,Code" becomes "Name,Code". One entry per class name in
        /// className then receives the same show, sort and optional strings.
        /// </summary>
        private void CreateTempEntries(string aShowProps,
            string aSortProps, string anOptShowProps)
        {
            if (aShowProps == "")
            {
                return;
            }
            var imageProps = new List<ShowPropDetails>();

            AlfaStrArray propList =
                new AlfaStrArray(aShowProps, ',');

            for (int i = 0; i < propList.Count; i++)
            {
                if (propList[i] != "")
                {
                    // The details are captured before the token is shortened, because the caption,
                    // width and type parts are lost once only the name remains.
                    ScanProp(propList[i], imageProps);

                    AlfaStrArray propNameList =
                        new AlfaStrArray(propList[i], ':');
                    propList[i] = propNameList[0];
                }
            }

            AlfaStrArray optPropList =
                new AlfaStrArray(anOptShowProps, ',');

            for (int i = 0; i < optPropList.Count; i++)
            {
                if (optPropList[i] != "")
                {
                    ScanProp(optPropList[i], imageProps);

                    AlfaStrArray propNameList =
                        new AlfaStrArray(optPropList[i], ':');
                    optPropList[i] = propNameList[0];
                }
            }

            AlfaStrArray classNames =
                new AlfaStrArray(className, ",");

            // Each class name produces one entry, so "A,B" yields two entries with identical
            // property lists.
            for (int i = 0; i < classNames.Count; i++)
            {
                AlfaClassEntry newEntry =
                    new AlfaClassEntry();
                newEntry.ClassName = classNames[i];
                newEntry.ShowProps = propList.ToCommaString();
                newEntry.SortProps = aSortProps;
                newEntry.OptionalShowProps = optPropList.ToCommaString();
                // Every entry created in this call holds the same list instance, so changing one
                // entry's details changes them all.
                newEntry.ShowPropDetails = imageProps;
                entries.Add(newEntry);
            }
        }

        /// <summary>
        /// Walks the entries backwards so RemoveAt does not skip the element that shifts into the
        /// removed slot. An entry is removed when its class cannot be resolved. When
        /// bIgnoreRefProperties is set, show and optional lists lose unknown and reference
        /// properties. Sort lists always keep only known, sortable properties. Every remaining
        /// entry has PropAliases cleared.
        /// </summary>
        public void RescanEntries()
        {
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                AlfaClassEntry entry = entries[i];
                AlfaClass cl = GetEntryClass(entry.ClassName);
                if (cl == null)
                {
                    entries.RemoveAt(i);
                    continue;
                }
                AlfaStrArray propsArray = null;
                if (bIgnoreRefProperties)
                {
                    propsArray = new AlfaStrArray(entry.ShowProps, ',');
                    // Backwards iteration for the same reason as the outer loop: removals do not
                    // shift the indexes still to visit.
                    for (int j = propsArray.Count - 1; j >= 0; j--)
                    {
                        AlfaProperty prop = cl.GetProperty(propsArray[j]);
                        if ((prop == null) || (prop.IsReference()))
                        {
                            propsArray.RemoveAt(j);
                        }
                    }
                    entry.ShowProps = propsArray.ToCommaString();
                }
                if (bIgnoreRefProperties)
                {
                    propsArray = new AlfaStrArray(entry.OptionalShowProps, ',');
                    for (int j = propsArray.Count - 1; j >= 0; j--)
                    {
                        AlfaProperty prop = cl.GetProperty(propsArray[j]);
                        if ((prop == null) || (prop.IsReference()))
                        {
                            propsArray.RemoveAt(j);
                        }
                    }
                    entry.OptionalShowProps = propsArray.ToCommaString();
                }
                // Sort lists are filtered regardless of bIgnoreRefProperties.
                propsArray = new AlfaStrArray(entry.SortProps, ',');
                for (int j = propsArray.Count - 1; j >= 0; j--)
                {
                    AlfaProperty prop = cl.GetProperty(propsArray[j]);
                    if ((prop == null) || (prop.IsSortable == false))
                    {
                        propsArray.RemoveAt(j);
                    }
                }
                entry.SortProps = propsArray.ToCommaString();
                // PropAliases is outdated.
                entry.PropAliases = "";
            }
        }
        /// <summary>
        /// ClassName is always written, even when empty. The other attributes are written only when
        /// they differ from the defaults ReadXml starts from. The attribute-level show, sort and
        /// optional lists are never written; their content travels inside each entry's own element,
        /// which ReadXml reads back as ClassEntry children.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(ObjectDataSetDef.XMLTAG);
            writer.WriteAttributeString("ClassName", className);

            if (caption != "")
            {
                writer.WriteAttributeString("Caption", caption);
            }
            if (relation != "")
            {
                writer.WriteAttributeString("Relation", relation);
            }
            if (backRelation != "")
            {
                writer.WriteAttributeString("BackRelation", backRelation);
            }
            if (dsSql != "")
            {
                writer.WriteAttributeString("DataSetSql", dsSql);
            }
            if (selectorSql != "")
            {
                writer.WriteAttributeString("SelectorSql", selectorSql);
            }
            if (onDeleteMethod != "")
            {
                writer.WriteAttributeString("OnDeleteMethod", onDeleteMethod);
            }
            if (bMandates)
            {
                writer.WriteAttributeString("Mandates", XmlConvert.ToString(bMandates));
            }
            if (defaultCreateValues != "")
            {
                writer.WriteAttributeString("DefaultCreateValues", defaultCreateValues);
            }
            if (comment != "")
            {
                writer.WriteAttributeString("Comment", comment);
            }
            if (orderedShowProps != "")
            {
                writer.WriteAttributeString("OrderedShowProps", orderedShowProps);
            }
            // Zero and negative values are not written, so they read back as the default 0.
            if (NumberOfFixedColumns > 0)
            {
                writer.WriteAttributeString("NumberOfFixedColumns", XmlConvert.ToString(NumberOfFixedColumns));
            }

            for (int i = 0; i < entries.Count; i++)
            {
                entries[i].WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        /// <summary>
        /// Hides every dataset column whose property is excluded in the model for the first entry's
        /// class. Both the column info and each row's cell are marked, and missing cell infos are
        /// created on demand. It does nothing without ds.Info, without entries, or when that class
        /// cannot be resolved.
        /// </summary>
        public void SetDSInfoExcludedProperties(AlfaDataSet ds)
        {
            if (ds.Info == null)
            {
                return;
            }
            if (entries.Count == 0)
            {
                return;
            }
            AlfaClass cl = GetEntryClass(entries[0].ClassName);
            if (cl == null)
            {
                return;
            }
            // Exclude properties from the dataset if they
            // are excluded in the object model.
            AlfaStrArray excludedArray =
                cntx.ModelSource.Solution.GetClassExcludedProperties(cl.Name);
            for (int i = 0; i < ds.Columns.Count; i++)
            {
                // "Order.Amount" splits into Order and Amount, and only the second segment is used
                // as the property name; an unqualified column is used as a whole.
                AlfaStrArray ds_column = new AlfaStrArray(ds.Columns[i], '.');
                string propertyName = ds.Columns[i];
                if (ds_column.Count > 1)
                {
                    propertyName = ds_column[1];
                }
                AlfaProperty prop = cl.Properties.Find(propertyName);
                if (prop == null)
                {
                    continue;
                }
                // Columns whose property is not in the excluded list are left visible.
                if (excludedArray.IndexOf(prop.Name) == -1)
                {
                    continue;
                }
                AlfaDataSetColInfo colInfo =
                    ds.Info.GetColInfo(i);
                if (colInfo == null)
                {
                    continue;
                }
                colInfo.Accessibility = AlfaAccessibility.Hidden;
                // Every row gets a cell info for this column, so a row that had none before now
                // has one with ShowValue false.
                for (int j = 0; j < ds.Count; j++)
                {
                    AlfaDataSetCellInfo cellInfo = ds.GetCellInfo(j, i);
                    if (cellInfo == null)
                    {
                        cellInfo = ds.CreateCellInfo(j, i);
                    }
                    cellInfo.ShowValue = false;
                }
            }
        }
        /// <summary>
        /// Returns the first entry's show list, or an empty string when there are no entries.
        /// </summary>
        public string GetShowColumns()
        {
            if (entries.Count == 0)
            {
                return "";
            }
            return entries[0].ShowProps;
        }
        /// <summary>
        /// Returns the same value as GetShowColumns.
        /// </summary>
        public string GetDataSetColumns()
        {
            if (entries.Count == 0)
            {
                return "";
            }
            return entries[0].ShowProps;
        }
        public AlfaStrArray GetDataSetColumnsArray()
        {
            return new AlfaStrArray(GetDataSetColumns(), ',');
        }
        /// <summary>
        /// Collects names from the class's global properties that are searchable and either simple
        /// or text, in property order; it uses no state of this definition.
        /// </summary>
        public AlfaStrArray GetPublicProperties(AlfaClass aClass)
        {
            AlfaStrArray result = new AlfaStrArray();
            AlfaPropertyArray props = aClass.GlobalProperties;
            for (int i = 0; i < props.Count; i++)
            {
                AlfaProperty prop = props[i];
                if (prop.Searchable == false)
                {
                    continue;
                }
                if ((prop.IsSimple() == true)
                    || (prop.IsText() == true))
                {
                    result.Add(prop.Name);
                }
            }
            return result;
        }
        /// <summary>
        /// Merges this definition into aConfDef. First it adds copies of this definition's entries
        /// that aConfDef lacks, then copies the scalar fields and marks aConfDef initialized.
        /// orderedShowProps and NumberOfFixedColumns are not copied. Then it walks aConfDef's
        /// entries backwards, dropping those with no matching entry here or no resolvable class. It
        /// filters both sides' lists through CheckProperties and writes the results back, which
        /// also modifies this definition's entries.
        /// </summary>
        public void CheckConfiguration(ObjectDataSetDef aConfDef)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (aConfDef.Entries.Find(entries[i].ClassName) == null)
                {
                    AlfaClassEntry classEntry =
                        new AlfaClassEntry(entries[i]);
                    aConfDef.Entries.Add(classEntry);
                }
            }
            aConfDef.className = className;
            aConfDef.relation = relation;
            aConfDef.backRelation = backRelation;
            // Marked initialized here so aConfDef counts as initialized even if it never read any
            // XML.
            aConfDef.bInitialized = true;

            aConfDef.caption = caption;
            aConfDef.dsSql = dsSql;
            aConfDef.selectorSql = selectorSql;
            aConfDef.onDeleteMethod = onDeleteMethod;
            aConfDef.defaultCreateValues = defaultCreateValues;
            aConfDef.bMandates = Mandates;
            aConfDef.comment = comment;

            // Copies added by the first loop are visited here as well, so they are filtered like
            // the existing entries.
            for (int i = aConfDef.Entries.Count - 1; i >= 0; i--)
            {
                AlfaClassEntry oldEntry = aConfDef.Entries[i];
                AlfaClassEntry entry = entries.Find(oldEntry.ClassName);
                if (entry == null)
                {
                    aConfDef.Entries.RemoveAt(i);
                    continue;
                }
                AlfaClass cl = GetEntryClass(oldEntry.ClassName);
                if (cl == null)
                {
                    aConfDef.Entries.RemoveAt(i);
                    continue;
                }
                AlfaStrArray showPropsArray =
                    new AlfaStrArray(entry.ShowProps, ',');
                AlfaStrArray sortPropsArray =
                    new AlfaStrArray(entry.SortProps, ',');
                AlfaStrArray optionalShowPropsArray =
                    new AlfaStrArray(entry.OptionalShowProps, ',');
                // The optional list is extended with the show properties, so every shown property
                // is also offered as optional; for example, show "Name" and optional "Price" give
                // an optional list holding Price and Name.
                optionalShowPropsArray.Adjoin(showPropsArray);
                CheckProperties(cl, showPropsArray);
                CheckProperties(cl, sortPropsArray);
                CheckProperties(cl, optionalShowPropsArray);
                // aConfDef's entry now shares this entry's details list instance rather than a
                // copy of it.
                oldEntry.ShowPropDetails = entry.ShowPropDetails;
                entry.ShowProps = showPropsArray.ToCommaString();
                entry.SortProps = sortPropsArray.ToCommaString();
                entry.OptionalShowProps = optionalShowPropsArray.ToCommaString();

                AlfaStrArray oldShowPropsArray =
                    new AlfaStrArray(oldEntry.ShowProps, ',');
                AlfaStrArray oldSortPropsArray =
                    new AlfaStrArray(oldEntry.SortProps, ',');
                AlfaStrArray oldOptionalShowPropsArray =
                    new AlfaStrArray(oldEntry.OptionalShowProps, ',');
                // aConfDef's optional list also gains every public property name of the class
                // before filtering.
                oldOptionalShowPropsArray.Adjoin(cl.PublicPropertyNames);
                CheckProperties(cl, oldShowPropsArray);
                CheckProperties(cl, oldSortPropsArray);
                CheckProperties(cl, oldOptionalShowPropsArray);
                oldEntry.ShowProps = oldShowPropsArray.ToCommaString();
                oldEntry.SortProps = oldSortPropsArray.ToCommaString();
                // This definition's filtered optional list is added last and was already filtered,
                // so it is not checked again.
                oldOptionalShowPropsArray.Adjoin(optionalShowPropsArray);
                oldEntry.OptionalShowProps =
                    oldOptionalShowPropsArray.ToCommaString();
            }
        }
        /// <summary>
        /// Removes names from anArray, working backwards, when the property is unknown, static,
        /// non-persistent, or of Assoc or String type. It also removes names listed as excluded in
        /// the model, minus LocalSolution's base properties when that is set, and references when
        /// bIgnoreRefProperties is set. The excluded list is fetched once per call.
        /// </summary>
        private void CheckProperties(AlfaClass aClass, AlfaStrArray anArray)
        {
            AlfaStrArray excluded =
                cntx.ModelSource.Solution.GetClassExcludedProperties(aClass.Name);

            if (LocalSolution != null)
            {
                var baseProps = LocalSolution.GetClassBaseProperties(aClass.Name);
                excluded = excluded.Difference(baseProps);
            }
            for (int i = anArray.Count - 1; i >= 0; i--)
            {
                AlfaProperty prop = aClass.GetProperty(anArray[i]);
                // A dotted name that resolves to no property is kept unchanged when reference
                // properties are not ignored; otherwise it falls through and is removed as
                // unknown.
                if ((prop == null) && (anArray[i].IndexOf('.') != -1))
                {
                    if (!bIgnoreRefProperties)
                    {
                        continue;
                    }
                }
                if ((prop == null) || (prop.IsStatic == true)
                    || (!prop.IsPersistent) || (prop.Type == AlfaValueType.Assoc)
                    || (prop.Type == AlfaValueType.String))
                {
                    anArray.RemoveAt(i);
                    continue;
                }
                if (excluded.Contains(prop.Name))
                {
                    // Property is excluded in the data model.
                    anArray.RemoveAt(i);
                }
                else if (bIgnoreRefProperties)
                {
                    if (prop.IsReference())
                    {
                        anArray.RemoveAt(i);
                    }
                }
            }
        }
        /// <summary>
        /// Ensures ds.Info exists and sets its fixed-column count, then creates a column info for
        /// each dataset column not listed in hiddenColumns. Columns that cannot be matched to an
        /// entry, class or property get their raw name and width 20. Matched ones get a caption and
        /// a type-based width. Afterwards the model's exclusions are applied and every column
        /// becomes sortable.
        /// </summary>
        public void CreateDataSetInfo(AlfaDataSet ds, AlfaStrArray hiddenColumns= null)
        {
            if (ds.Info == null)
            {
                ds.Info = new AlfaDataSetInfo();
            }
            ds.Info.FixedColCount = NumberOfFixedColumns;

            if (entries.Count > 0)
            {
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    // A hidden column gets no column info at its index; later columns still use
                    // their own index i.
                    if (hiddenColumns != null)
                    {
                        if (hiddenColumns.Contains(ds.Columns[i]))
                        {
                            continue;
                        }
                    }

                    AlfaStrArray ds_column =
                        new AlfaStrArray(ds.Columns[i], '.');
                    AlfaClassEntry entry = entries[0];
                    string propertyName = "";
                    if (ds_column.Count > 1)
                    {
                        // A qualified column uses the entry whose class matches the prefix; when
                        // none matches, entry becomes null and the raw name fallback applies.
                        entry = entries.Find(ds_column[0]);
                        propertyName = ds_column[1];
                    }
                    else
                    {
                        propertyName = ds_column[0];
                    }
                    if (entry == null)
                    {
                        ds.Info.CreateColInfo(ds.Columns[i], i, 20);
                        continue;
                    }
                    AlfaClass cl = GetEntryClass(entry.ClassName);
                    if (cl == null)
                    {
                        ds.Info.CreateColInfo(ds.Columns[i], i, 20);
                        continue;
                    }
                    AlfaProperty prop = cl.GetProperty(propertyName);
                    if (prop == null)
                    {
                        ds.Info.CreateColInfo(ds.Columns[i], i, 20);
                        continue;
                    }

                    string colName = "";
                    if (ds_column.Count > 1)
                    {
                        // A class caption of Order and a property caption of Amount give the
                        // column name "Order Amount".
                        colName = Tr.TranslateMM(cl.Caption)
                        + " " + cntx.GetPropertyCaption(cl, prop, true);
                    }
                    else
                    {
                        colName = cntx.GetPropertyCaption(cl, prop, true);
                    }

                    int width = GetDataSetColDefaultWidth(prop);

                    ds.Info.CreateColInfo(colName, i, width);
                }
            }
            // Runs after the column infos exist, so it can mark excluded columns hidden.
            SetDSInfoExcludedProperties(ds);
            ds.SortColumns.Clear();
            for (int i = 0; i < ds.Columns.Count; i++)
            {
                ds.SortColumns.Add(ds.Columns[i]);
            }
            // With columns ID and Name and a current sort column of Price, the current column
            // becomes ID; with no columns, the current sort column is left as it was.
            if ((!ds.SortColumns.Contains(ds.CurrentSortColumn))
                && (ds.SortColumns.Count != 0))
            {
                ds.CurrentSortColumn = ds.SortColumns[0];
            }
        }
        /// <summary>
        /// Finds the entry by class name and does nothing when there is none.
        /// </summary>
        public void AddClassEntryDatasetInfo(AlfaDataSet ds,
            String aClassName)
        {
            AlfaClassEntry classEntry =
                this.Entries.Find(aClassName);
            if (classEntry != null)
            {
                AddClassEntryDatasetInfo(ds, classEntry);
            }
        }

        /// <summary>
        /// Appends one column info per show property of the entry, numbered after the columns
        /// ds.Info already has. For example, with 3 existing columns, the entry's first property
        /// gets index 3. It does nothing without ds.Info or when the entry's class cannot be
        /// resolved.
        /// </summary>
        public void AddClassEntryDatasetInfo(AlfaDataSet ds,
            AlfaClassEntry anEntry)
        {
            if (ds.Info == null)
            {
                return;
            }
            AlfaClass cl = GetEntryClass(anEntry.ClassName);
            if (cl == null)
            {
                return;
            }
            int oldColumns = ds.Info.Columns.Count;
            AlfaStrArray showPropsArray =
                new AlfaStrArray(anEntry.ShowProps, ',');
            for (int i = 0; i < showPropsArray.Count; i++)
            {
                AlfaProperty prop = cl.GetProperty(showPropsArray[i]);
                string propCaption = cntx.GetPropertyCaption(cl, prop, true);
                int width = GetDataSetColDefaultWidth(prop);
                ds.Info.CreateColInfo(propCaption, oldColumns + i, width);
            }
        }
        /// <summary>
        /// Gives a display width: 30 for a null property, and fixed widths for a few common
        /// property names. Otherwise the width depends on type: strings get 10 below size 16, 20
        /// below 64 and 50 beyond; integers, booleans, dates and times get 10; any other type gets
        /// 50. For example, a String of size 40 gets 20.
        /// </summary>
        public static int GetDataSetColDefaultWidth(AlfaProperty aProp)
        {
            if (aProp == null)
            {
                return 30;
            }
            // Override widths for common properties.
            if (aProp.Name == "ID")
            {
                return 10;
            }
            if (aProp.Name == "LevelID")
            {
                return 10;
            }
            if (aProp.Name == "Version")
            {
                return 10;
            }
            if (aProp.Name == "ObjectState")
            {
                return 10;
            }
            if (aProp.Name == "Status")
            {
                return 10;
            }
            if (aProp.Name == "ShortName")
            {
                return 10;
            }
            if (aProp.Name == "Stereotype")
            {
                return 15;
            }
            switch (aProp.Type)
            {
                case AlfaValueType.String:
                    {
                        if (aProp.Size < 16)
                        {
                            return 10;
                        }
                        if (aProp.Size < 64)
                        {
                            return 20;
                        }
                        return 50;
                    }
                case AlfaValueType.Integer:
                case AlfaValueType.Boolean:
                case AlfaValueType.Date:
                case AlfaValueType.DateTime:
                case AlfaValueType.Time:
                    return 10;
                default:
                    return 50;
            }
        }
        /// <summary>
        /// First entry's show list, or empty when there are no entries.
        /// </summary>
        public string ShowProps
        {
            get
            {
                if (entries.Count == 0)
                {
                    return "";
                }
                return entries[0].ShowProps;
            }
        }
        /// <summary>
        /// Looks up the entry by class name and returns an empty string when none exists.
        /// </summary>
        public string GetClassShowProps(string aClassName)
        {
            AlfaClassEntry entry =
                entries.Find(aClassName);
            if (entry != null)
            {
                return entry.ShowProps;
            }
            return "";
        }
        /// <summary>
        /// First entry's sort list, or empty when there are no entries.
        /// </summary>
        public string SortProps
        {
            get
            {
                if (entries.Count == 0)
                {
                    return "";
                }
                return entries[0].SortProps;
            }
        }
        /// <summary>
        /// Looks up the entry by class name and returns an empty string when none exists.
        /// </summary>
        public string GetClassSortProps(string aClassName)
        {
            AlfaClassEntry entry =
                entries.Find(aClassName);
            if (entry != null)
            {
                return entry.SortProps;
            }
            return "";
        }
        /// <summary>
        /// Adds each sort property to the show list one at a time through Adjoin and returns the
        /// result as a comma string; the method uses no instance state.
        /// </summary>
        public static string CombineShowSort(string aShowProps, string aSortProps)
        {
            AlfaStrArray showPropsArray =
                new AlfaStrArray(aShowProps, ',');
            AlfaStrArray sortPropsArray =
                new AlfaStrArray(aSortProps, ',');
            for (int i = 0; i < sortPropsArray.Count; i++)
            {
                showPropsArray.Adjoin(sortPropsArray[i]);
            }
            return showPropsArray.ToCommaString();
        }
        /// <summary>
        /// Returns one display name per show property of the class's entry, in list order: the
        /// property caption when it resolves, otherwise the raw name. When the class itself cannot
        /// be resolved, it returns the raw show names, or an empty array if there is no entry.
        /// </summary>
        public AlfaStrArray GetClassPropAliases(string aClassName)
        {
            AlfaClassEntry entry =
                entries.Find(aClassName);
            AlfaClass cl = GetEntryClass(aClassName);
            if (cl == null)
            {
                if (entry == null)
                {
                    return new AlfaStrArray();
                }
                return new AlfaStrArray(entry.ShowProps, ',');
            }
            AlfaStrArray result = new AlfaStrArray();
            if (entry != null)
            {
                AlfaStrArray showPropsArray =
                    new AlfaStrArray(entry.ShowProps, ',');
                for (int i = 0; i < showPropsArray.Count; i++)
                {
                    AlfaProperty prop = cl.GetProperty(showPropsArray[i]);
                    if (prop == null)
                    {
                        result.Add(showPropsArray[i]);
                        continue;
                    }
                    string propCaption = cntx.GetPropertyCaption(cl, prop, true);
                    result.Add(propCaption);
                }
            }
            return result;
        }
        public string GetClassPropertyAlias(string aClassName,
            string aPropName)
        {
            return GetClassPropertyAlias(aClassName,
                aPropName, false);
        }
        /// <summary>
        /// Falls back to the given property name when the class or the property cannot be resolved.
        /// When requested, the translated class caption is put in front of the property caption,
        /// separated by a space.
        /// </summary>
        public string GetClassPropertyAlias(string aClassName,
            string aPropName, bool bAddClassPrefix)
        {
            AlfaClass cl = GetEntryClass(aClassName);
            if (cl == null)
            {
                return aPropName;
            }
            AlfaProperty prop = cl.GetProperty(aPropName);
            if (prop == null)
            {
                return aPropName;
            }
            string propCaption = cntx.GetPropertyCaption(cl, prop, true);
            if (bAddClassPrefix)
            {
                return Tr.TranslateMM(cl.Caption) + " " + propCaption;
            }
            return propCaption;
        }
        /// <summary>
        /// Only the text before the first colon is used as the class name, so "Order:Extra" looks
        /// up Order.
        /// </summary>
        public AlfaClass GetEntryClass(string aClassName)
        {
            AlfaStrArray class_array = new AlfaStrArray(aClassName, ":");
            return cntx.FindClassByName(class_array[0]);
        }
    }
    /// <summary>
    /// Typed view over AlfaObjectArray; its getter casts, so an element of any other type throws
    /// InvalidCastException when read.
    /// </summary>
    public class ObjectDataSetDefArray : AlfaObjectArray
    {
        new public ObjectDataSetDef this[int index]
        {
            get { return (ObjectDataSetDef)base[index]; }
            set { base[index] = value; }
        }
    }
}
