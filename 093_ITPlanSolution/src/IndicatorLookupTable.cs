/*
 * Keeps a lookup table that maps values of source indicators to numeric values of target
 * indicators, stored on a model instance as a name, a description and an XML definition.
 * CreateFromInstance reads those three columns and passes the definition through ReadXml, which
 * refills the sources, targets and cells collections; PutIntoInstance goes the other way and
 * serializes them with WriteXml. The evaluation manager given to the constructor turns each
 * source's and target's evaluation type into its indicator types, and GetAllSourceIndicators and
 * GetAllTargetIndicators flatten these. CreateTableStructureDataSet builds an editable tree grid
 * from those indicators and the stored cells, and GetValues reads the target values for one source
 * value range.
 */
using System;
using System.Text;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
    /// Represents a lookup table to determine target indicator values based on a source indicator value
    /// </summary>
    public class IndicatorLookupTable : IAlfaXmlSerializable
    {
        /// <summary>
        /// Class name used as the table in the select query of CreateFromInstance.
        /// </summary>
        public const string MMCLASS = "IndicatorLookupTable";
        /// <summary>
        /// Element name that WriteXml opens and that ReadXml, through XmlElementTag, waits for as
        /// the closing tag.
        /// </summary>
        public const string XMLTAG = "IndicatorLookupTable";

        /// <summary>
        /// Taken from the context at construction; PutIntoInstance uses its Context to fetch the
        /// instance for update.
        /// </summary>
        protected AlfaModelSource ms;
        /// <summary>
        /// Resolves the evaluation type references of sources and targets into EvaluationType
        /// objects with their indicator types.
        /// </summary>
        protected EvaluationManager evalMan;

        public string XmlElementTag
        {
            get { return XMLTAG; }
        }

        protected AlfaReference reference = AlfaReference.Empty;
        protected string name = "";
        protected string descr = "";

        /// <summary>
        /// The three collections filled by ReadXml and written back in this order by WriteXml.
        /// </summary>
        protected IndicatorLookupTableSourceArray sources = new IndicatorLookupTableSourceArray();
        protected IndicatorLookupTableTargetArray targets = new IndicatorLookupTableTargetArray();
        protected IndicatorLookupTableCellArray cells = new IndicatorLookupTableCellArray();

        public IndicatorLookupTable(IAlfaContext aCntx, EvaluationManager anEvalMan)
        {
            ms = aCntx.ModelSource;
            evalMan = anEvalMan;
        }

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return descr; }
            set { descr = value; }
        }

        public IndicatorLookupTableSourceArray Sources
        {
            get { return sources; }
        }

        public IndicatorLookupTableTargetArray Targets
        {
            get { return targets; }
        }

        public IndicatorLookupTableCellArray Cells
        {
            get { return cells; }
        }

        /// <summary>Reads all attributes, elements and child nodes of this element from the sources reader.</summary>
        /// <param name="reader">The XmlReader instance containing the XML data.</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Clearing first makes reading replace the content, so reading the same definition
            // twice does not duplicate entries.
            sources.Clear();
            targets.Clear();
            cells.Clear();

            // Reads all element content
            if (reader.IsEmptyElement) return;

            // Child elements are dispatched by name; elements with other names are not handled and
            // the loop simply reads on through their nodes.
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (reader.Name == "IndicatorLookupSource")
                    {
                        IndicatorLookupTableSource s = new IndicatorLookupTableSource();
                        // Each child reads itself starting from its own start element; the
                        // continue skips the end-element test for this node.
                        s.ReadXml(reader);
                        sources.Add(s);
                        continue;
                    }
                    if (reader.Name == "IndicatorLookupTarget")
                    {
                        IndicatorLookupTableTarget s = new IndicatorLookupTableTarget();
                        s.ReadXml(reader);
                        targets.Add(s);
                        continue;
                    }
                    if (reader.Name == "IndicatorLookupTableCell")
                    {
                        IndicatorLookupTableCell s = new IndicatorLookupTableCell();
                        s.ReadXml(reader);
                        cells.Add(s);
                        continue;
                    }
                }
                // Only the closing tag of this table stops the loop; if the input ends first, Read
                // returns false and the loop ends as well.
                if (reader.NodeType == System.Xml.XmlNodeType.EndElement
                    && reader.Name == XmlElementTag)
                    break;
            }
        }

        /// <summary>Generates XML code containing all public instance variables and objects.</summary>
        /// <param name="writer">The AlfaXmlWriter instance to write out the data.</param>
        public void WriteXml(AlfaXmlWriter writer)
        {
            // Only the three collections are written; the name and description are stored in their
            // own columns by PutIntoInstance, not in this XML.
            writer.WriteStartElement(XMLTAG);

            for (int i = 0; i < sources.Count; i++)
            {
                sources[i].WriteXml(writer);
            }
            for (int i = 0; i < targets.Count; i++)
            {
                targets[i].WriteXml(writer);
            }
            for (int i = 0; i < cells.Count; i++)
            {
                cells[i].WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        public static IndicatorLookupTable CreateFromInstance(IAlfaContext aCntx, EvaluationManager evalMan, AlfaReference aRef)
        {
            // Selects the three columns of the single instance behind aRef; an empty result throws
            // instead of returning a blank table.
            AlfaSql s = new AlfaSelectSql(MMCLASS, aRef, "Name,Description,Definition");
            AlfaDataSet ds = aCntx.GetDataSet(s);
            if (ds.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("The indicator lookup table cannot be found."));

            IndicatorLookupTable table = new IndicatorLookupTable(aCntx, evalMan);
            table.Reference = aRef;
            table.Name = ds.GetString(0, "Name");
            table.Description = ds.GetString(0, "Description");
            string definition = ds.GetString(0, "Definition");
            // An empty definition leaves sources, targets and cells empty.
            if (definition != "")
                XmlSerializableUtils.ReadXml(table, XMLTAG, definition);

            return table;
        }

        public void PutIntoInstance()
        {
            // Throws when the instance for the stored reference cannot be got for update, before
            // any value is written.
            AlfaInstance inst = ms.Context.GetInstanceForUpdate(reference);
            if (inst == null)
                throw new AlfaSolutionException(SolTr.Translate("The object has not been found."));

            inst.PutValue("Name", name);
            inst.PutValue("Description", descr);

            // The definition XML is produced from this object's WriteXml, so it holds sources,
            // targets and cells.
            string strDefinition = XmlSerializableUtils.WriteXml(this);
            inst.PutValue("Definition", strDefinition);
        }

        /// <summary>
        /// Returns all source indicator types from all source evaluation types
        /// </summary>
        public IndicatorTypeArray GetAllSourceIndicators()
        {
            // Indicator types are appended source by source in order; a source whose evaluation
            // type evalMan returns as null adds nothing, and two sources with the same evaluation
            // type add its indicators twice.
            IndicatorTypeArray itArr = new IndicatorTypeArray();

            for (int i = 0; i < sources.Count; i++)
            {
                EvaluationType et = evalMan.GetEvaluationType(sources[i].EvaluationType);
                if (et != null)
                {
                    for (int j = 0; j < et.IndicatorTypes.Count; j++)
                        itArr.Add(et.IndicatorTypes[j]);
                }
            }

            return itArr;
        }

        /// <summary>
        /// Returns all target indicator types from all target evaluation types
        /// </summary>
        public IndicatorTypeArray GetAllTargetIndicators()
        {
            // Same flattening as for sources; the order of the result fixes the order of the
            // target columns built in CreateTableStructureDataSet and of the values in GetValues.
            IndicatorTypeArray itArr = new IndicatorTypeArray();

            for (int i = 0; i < targets.Count; i++)
            {
                EvaluationType et = evalMan.GetEvaluationType(targets[i].EvaluationType);
                if (et != null)
                {
                    for (int j = 0; j < et.IndicatorTypes.Count; j++)
                        itArr.Add(et.IndicatorTypes[j]);
                }
            }

            return itArr;
        }

        /// <summary>
        /// Finds the source by the indicator's evaluation type reference, then the range by the
        /// indicator's own reference; returns null when no source matches.
        /// </summary>
        public IndicatorLookupTableSourceRange GetSourceRange(IndicatorType indType)
        {
            IndicatorLookupTableSource src = sources.Find(indType.EvTypeReference);
            if (src != null)
                return src.Ranges.Find(indType.Reference);
            return null;
        }

        /// <summary>
        /// Creates a table dataset with a section for each source indicator with a row for each of its valid range
        /// and a source range description column. For each target indicator, a column containing
        /// the mapped target value
        /// </summary>
        public static AlfaDataSet CreateTableStructureDataSet(IAlfaContext aCntx, EvaluationManager evalMan, IndicatorLookupTable table, bool bEditable)
        {
            // Column 0 is "Source" and target indicator j goes to column j + 1, which the cell
            // loop below relies on when it sets values.
            IndicatorTypeArray srcInds = table.GetAllSourceIndicators();
            IndicatorTypeArray tgtInds = table.GetAllTargetIndicators();

            AlfaDataSet ds = aCntx.CreateDataSet("", "");
            ds.IsTree = true;
            ds.Info = new AlfaDataSetInfo();

            ds.AddColumn("Source", AlfaValueType.String, false);
            ds.Info.CreateColInfo("", ds.GetColIndex("Source"));

            for (int j = 0; j < tgtInds.Count; j++)
            {
                IndicatorType tgtInd = tgtInds[j];
                ds.AddColumn(tgtInd.Name, AlfaValueType.Numeric, false);
                AlfaDataSetColInfo colInfo = ds.Info.CreateColInfo(tgtInd.Name, ds.GetColIndex(tgtInd.Name));
                colInfo.Reference = tgtInd.Reference;
                colInfo.Tag = tgtInd;
            }

            for (int i = 0; i < srcInds.Count; i++)
            {
                IndicatorType srcInd = srcInds[i];
                AlfaDataSetRow srcRow = ds.AddEmptyRow();
                srcRow.Values[ds.GetColIndex("Source")].Set(srcInd.Name);
                srcRow.Reference = srcInd.Reference;

                AlfaDataSet rangeDs = null;
                // The indicator's own non-empty range dataset wins; only otherwise are the ranges
                // stored in this table's source used.
                if (srcInd.RangeDataSet != null && srcInd.RangeDataSet.Count > 0)
                {
                    rangeDs = srcInd.RangeDataSet;
                }
                else
                {
                    IndicatorLookupTableSourceRange range = table.GetSourceRange(srcInd);
                    if (range != null)
                        rangeDs = range.ValuesAsDataSet;
                }
                if (rangeDs != null)
                {
                    for (int k = 0; k < rangeDs.Count; k++)
                    {
                        // The "Value" text is read twice with different flags: the first read is
                        // converted to the numeric value, the second is shown as the row label.
                        string range = rangeDs.GetString(k, "Value", false);
                        double minVal = srcInd.GetNumericValue(range);
                        range = rangeDs.GetString(k, "Value", true);
                        // Minimum and maximum are equal, so each row stands for one single source
                        // value and cells are matched on that value pair.
                        double maxVal = minVal;
                        if (range == "")
                            range = SolTr.Translate("Undefined");

                        // One sub-row per range under the source indicator's row, pointing back to
                        // the source indicator through Reference and Tag.
                        AlfaDataSetRow rangeRow = srcRow.CreateSubRow();
                        rangeRow.Reference = srcInd.Reference;
                        rangeRow.Tag = srcInd;
                        rangeRow.Values[ds.GetColIndex("Source")].Set(range);

                        for (int j = 0; j < tgtInds.Count; j++)
                        {
                            IndicatorType tgtInd = tgtInds[j];
                            // Cells are keyed by source indicator, minimum, maximum and target
                            // indicator; when none matches, a new cell is made but not added to
                            // cells, so it is reachable only through the cell info tag below.
                            IndicatorLookupTableCell cell = table.cells.Find(srcInd.Reference, minVal, maxVal, tgtInd.Reference);
                            if (cell != null)
                                rangeRow.Values[j + 1].Set(cell.TargetValue);
                            else
                                cell = new IndicatorLookupTableCell(srcInd.Reference, minVal, maxVal, tgtInd.Reference);

                            // In editable mode each target cell of a range row carries its cell,
                            // found or new, as the Tag of its cell info.
                            if (bEditable)
                                rangeRow.CreateCellInfo(j + 1, false).Tag = cell;
                        }
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Returns one value per target indicator, in GetAllTargetIndicators order, for the cell
        /// matching the given source indicator and min/max pair.
        /// </summary>
        public IndicatorLookupTableValueArray GetValues(AlfaReference srcIndType, double srcMinVal, double srcMaxVal)
        {
            IndicatorLookupTableValueArray valArr = new IndicatorLookupTableValueArray();
            IndicatorTypeArray tgtInds = GetAllTargetIndicators();

            for (int j = 0; j < tgtInds.Count; j++)
            {
                IndicatorLookupTableValue val = new IndicatorLookupTableValue();
                val.Function = IndicatorLookupTableTarget.Functions.Sum;
                val.IndicatorType = tgtInds[j];
                // double.MinValue stays as the datum when no cell matches; e.g. with two target
                // indicators and a cell only for the first, the result is TargetValue followed by
                // double.MinValue.
                val.Datum = double.MinValue;

                IndicatorLookupTableCell c = this.cells.Find(srcIndType, srcMinVal, srcMaxVal, tgtInds[j].Reference);
                if (c != null)
                {
                    val.Datum = c.TargetValue;
                }

                valArr.Add(val);
            }

            return valArr;
        }
    }
}
