/*
 * Keeps the list of diagram layout definitions for a model source and converts it between XML and
 * that list. Init looks for a stored XML object by name in the model's view manager. If there is
 * none, it falls back to a resource embedded in this assembly, then parses whichever text it found
 * into LayoutDefs. UpdateXmlObject goes the other way: it serializes the list and stores it back
 * under the same name. Lookups resolve a definition by name to answer capability questions,
 * CreateLayouterDataSet turns the list into a sorted one-column data set, and Init records load
 * failures in ErrorMessages instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using QuanoLix;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using ObdaLix;
using System.Reflection;

namespace AlfaCore
{
    public class DiagramLayouterManager : IAlfaXmlSerializable
    {
        /// <summary>
        /// Name used to find the stored XML object and the embedded resource, and the root element
        /// that ReadXml looks for. It must stay equal to XMLTAG, which WriteXml emits, or a saved
        /// definition will not read back.
        /// </summary>
        public const string XMLOBJECT = "DiagramLayouterManager";
        public const string XMLTAG = "DiagramLayouterManager";

        /// <summary>
        /// Model source whose ViewManager and Context are used; each Init call replaces it.
        /// </summary>
        AlfaModelSource ms;

        ObdaLixDescrArray layoutDefs = new ObdaLixDescrArray();
        protected AlfaStrArray errorMessages = new AlfaStrArray();

        #region IAlfaXmlSerializable Members

        public string XmlElementTag
        {
            get { return XMLTAG; }
        }

        #endregion

        #region Create and Init

        public DiagramLayouterManager(AlfaModelSource aMS)
        {
            ms = aMS;
        }

        public AlfaStrArray ErrorMessages
        {
            get { return errorMessages; }
        }

        public ObdaLixDescrArray LayoutDefs
        {
            get { return layoutDefs; }
        }

        public void Clear()
        {
            LayoutDefs.Clear();
        }

        /// <summary>
        /// Reloads the definitions, and a stored object wins over the embedded resource, which is
        /// read only when no stored object exists. If the resource cannot be loaded, the failure is
        /// only logged, the text stays empty and the list is left cleared. Any other error,
        /// including an XML parse error, is appended to ErrorMessages. Init never clears that list,
        /// so messages accumulate across calls.
        /// </summary>
        public void Init(AlfaModelSource aMs)
        {
            ms = aMs;
            Clear();
            try
            {
                string sdef = "";
                AlfaXmlObject to = (AlfaXmlObject)ms.ViewManager.GetXmlObjectDef(XMLOBJECT);
                if (to != null)
                    sdef = to.XmlDef;
                else
                {
                    try
                    {
                        sdef = AlfaEmbeddedResources.GetEmbeddedResourceAsText(Assembly.GetExecutingAssembly(), "AlfaCore.Resources.Layout." + XMLOBJECT + ".xml");
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex, false);
                    }
                }
                if (sdef != "")
                    ReadXml(sdef);
            }
            catch (Exception e)
            {
                string msg = "Layouter manager initialization error: ";
                msg += e.Message;
                errorMessages.Add(msg);
            }
        }


        /// <summary>
        /// Replaces the list with the definitions parsed from aDef; empty text leaves it empty.
        /// DTDs are prohibited, so a document carrying one throws. Both readers are closed in the
        /// finally block, and parse errors propagate to the caller.
        /// </summary>
        public void ReadXml(string aDef)
        {
            Clear();
            if (aDef == "")
                return;
            XmlTextReader xrd = null;
            StringReader strd = null;
            try
            {
                strd = new StringReader(aDef);
                xrd = new XmlTextReader(strd);
                xrd.DtdProcessing = DtdProcessing.Prohibit;
                while (xrd.Read())
                {
                    switch (xrd.NodeType)
                    {
                        // Only the root element named XMLOBJECT is parsed. The overload below
                        // reads through its end tag, so the first end tag seen afterwards stops
                        // the scan.
                        case XmlNodeType.Element:
                            if (xrd.Name == XMLOBJECT)
                            {
                                ReadXml(xrd);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                if (strd != null)
                    strd.Close();
                if (xrd != null)
                    xrd.Close();
            }
        }

        /// <summary>
        /// Reads the container element the reader is positioned on and appends one definition per
        /// LayoutDescr child. The first end tag met here ends the loop, so each
        /// ObdaLixDescr.ReadXml must consume through its own end tag for reading to reach the
        /// container's end. Other elements are passed over node by node, not skipped as whole
        /// subtrees.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
            }
            // Returns from the attribute nodes to the element so that IsEmptyElement reports on
            // the element itself; an empty element has no children to read.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "LayoutDescr")
                        {
                            ObdaLixDescr sp = new ObdaLixDescr();
                            sp.ReadXml(reader);
                            layoutDefs.Add(sp);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Serializes the list to a string through an in-memory stream. Flushing before rewinding
        /// to position 0 puts all buffered output into the stream before it is read back as UTF-8.
        /// </summary>
        public string WriteXml()
        {
            MemoryStream stream = new MemoryStream();
            AlfaXmlWriter writer = new AlfaXmlWriter(stream, Encoding.UTF8);
            WriteXml(writer);
            writer.Flush();
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream, Encoding.UTF8);
            string res = sr.ReadToEnd();
            sr.Close();
            writer.Close();
            return res;
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            for (int i = 0; i < layoutDefs.Count; i++)
                layoutDefs[i].WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion Create and Init

        #region Access

        /// <summary>
        /// Linear search by exact, case-sensitive name. With duplicate names the earliest
        /// definition wins, and null means no match.
        /// </summary>
        public ObdaLixDescr GetLayoutDef(string aDefName)
        {
            for (int i = 0; i < LayoutDefs.Count; i++)
            {
                ObdaLixDescr descr = LayoutDefs[i];
                if (descr.Name == aDefName)
                    return descr;
            }
            return null;
        }

        /// <summary>
        /// An unknown name gives false instead of throwing; the overload that takes a descriptor
        /// has no null check.
        /// </summary>
        public bool DoesLayoutSupportEdgeBundling(string aDefName)
        {
            ObdaLixDescr descr = GetLayoutDef(aDefName);
            if (descr == null)
                return false;
            return DoesLayoutSupportEdgeBundling(descr);
        }

        public bool DoesLayoutSupportEdgeBundling(ObdaLixDescr aDescr)
        {
            return aDescr.SupportsEdgeBundling;
        }

        /// <summary>
        /// The ten layouter types treated as able to lay out incrementally; a definition qualifies
        /// only if its LayouterType is in this list, and an unknown name gives false.
        /// </summary>
        private static CoreLayouterType[] _layoutersWithIncrementalLayoutSupport = new CoreLayouterType[]
        {
            CoreLayouterType.CircularLayouter,
            CoreLayouterType.FDL,
            CoreLayouterType.FDLTunnel,
            CoreLayouterType.Tree,
            CoreLayouterType.RadialTree,
            CoreLayouterType.LayeredDirected,
            CoreLayouterType.LayeredUndirected,
            CoreLayouterType.ComponentFDL,
            CoreLayouterType.MorphingFDL,
            CoreLayouterType.StackedTree
        };

        public bool DoesSupportIncrementalLayout(string aLayoutName)
        {
            ObdaLixDescr descr = GetLayoutDef(aLayoutName);
            if (descr == null)
                return false;
            return _layoutersWithIncrementalLayoutSupport.Contains<CoreLayouterType>(descr.LayouterType);
        }

        #endregion Access

        #region I/O

        /// <summary>
        /// Serializes the current list and stores it in the view manager under XMLOBJECT. When no
        /// object exists it creates and registers one; otherwise it marks the existing one changed.
        /// Either way, the next Init reads this content back.
        /// </summary>
        public void UpdateXmlObject()
        {
            string aDef = WriteXml();
            AlfaXmlObject to = (AlfaXmlObject)ms.ViewManager.GetXmlObjectDef(XMLOBJECT);
            if (to == null)
            {
                to = new AlfaXmlObject();
                to.Name = XMLOBJECT;
                ms.ViewManager.AddObject(to);
            }
            else
                ms.ViewManager.ChangeObject(to);
            to.XmlDef = aDef;
        }

        /// <summary>
        /// Builds a one-column data set with one row per definition, keyed by its name and showing
        /// its translated caption, then sorts on the Name column.
        /// </summary>
        public AlfaDataSet CreateLayouterDataSet()
        {
            AlfaDataSet ds = ms.Context.CreateDataSet("", "");
            ds.AddColumn("Name", AlfaValueType.String, false);
            for (int i = 0; i < LayoutDefs.Count; i++)
            {
                ObdaLixDescr descr = LayoutDefs[i];
                AlfaDataSetRow row = ds.AddRow(descr.Name);
                row[0].TranslatedDatum = Tr.TranslateMM(descr.Caption);
            }
            ds.SortByColumn("Name");
            return ds;
        }

        #endregion I/O
    }

    /// <summary>
    /// Typed view over the base array so callers get ObdaLixDescr without casting; the getter casts
    /// each stored item.
    /// </summary>
    public class ObdaLixDescrArray : NameableObjectArray
    {
        public ObdaLixDescrArray() : base() { }
        public ObdaLixDescrArray(int capacity) : base(capacity) { }

        new public ObdaLixDescr this[int index]
        {
            get { return (ObdaLixDescr)base[index]; }
            set { base[index] = value; }
        }

    }

}
