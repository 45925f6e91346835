/*
 * Loads custom export page sizes from an XML definition stored in the ViewManager, keeping only
 * the enabled ones, and can write them back. A process-wide default instance is cached and rebuilt
 * whenever the ViewManager's LoadTimeStamp differs from the timestamp recorded at load. Reading
 * accepts both the current "AllPageSizes" container and the legacy "PageSizes" container, flagging
 * the latter, while writing always uses the current tag. Each PageSizeDef reads its attributes
 * tolerantly, keeps its defaults when a value fails to parse, and converts its size to
 * low-resolution points according to its unit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using Newtonsoft.Json.Linq;

namespace PrideRen
{

    /// <summary>
    /// Manages custom page size definitions loaded from XML
    /// </summary>
    public class AlfaExportDocumentPageSizeManager : IAlfaXmlSerializable
    {
        /// <summary>
        /// Guards only the rebuilding of the cached default manager.
        /// </summary>
        private static object _staticLock = new object();
        private static AlfaExportDocumentPageSizeManager _defaultManager = null;
        private const string XmlDefName = "ExportDocumentPageSizeManager";
        private const string PageSizesTag = "AllPageSizes";
        private const string PageSizesLegacyTag = "PageSizes";
        //the ViewManager timestamp when this  data was last read
        long _viewManagerTimestamp = -1;
        /// <summary>
        /// ReadPageSizes adds only enabled definitions, so AllPageSizes and EnabledPageSizes hold
        /// the same items, and WriteXml writes only enabled ones.
        /// </summary>
        private List<PageSizeDef> _pageSizes = new List<PageSizeDef>();

        /// <summary>
        /// Gets all available page size definitions
        /// </summary>
        public ICollection<PageSizeDef> AllPageSizes => _pageSizes.AsReadOnly();
        /// <summary>
        /// Gets all available page size definitions enabled
        /// </summary>
        public IEnumerable<PageSizeDef> EnabledPageSizes => _pageSizes.Where(ps => ps.Enabled);
        /// <summary>
        /// Indicates if the custom page sizes are stored in the legacy XML format
        /// </summary>
        public bool IsLegacyPageSizeFormat { get; private set; }
        /// <summary>
        /// The name of the XML element
        /// </summary>
        public string XmlElementTag
        {
            get { return XmlDefName; }
        }

        /// <summary>
        /// Initializes a new instance of TorlafenExportDocumentPageSizeManager
        /// </summary>
        public AlfaExportDocumentPageSizeManager(AlfaModelSource aMs)
        {
            this.Init(aMs);
        }

        /// <summary>
        /// loads all available page size definitions
        /// </summary>
        private void Init(AlfaModelSource aMs)
        {
            _pageSizes.Clear();
            // A missing definition yields null, which leaves the list empty. The timestamp is
            // still recorded, so the absence is not rechecked until the ViewManager reloads.
            string xmlDef = GetXmlDef(aMs)?.XmlDef;
            ReadXml(xmlDef);
            this._viewManagerTimestamp = aMs.ViewManager.LoadTimeStamp;
        }

        private void ReadXml(string anXml)
        {
            if (anXml.IsEmptyOrNull())
            {
                return;
            }

            //parse root childeren nodes
            XmlSerializableUtils.ReadXml(this, XmlDefName, anXml);
        }

        public static AlfaXmlObject GetXmlDef(AlfaModelSource aMs)
        {
            return aMs.ViewManager.GetXmlObjectDef(XmlDefName);
        }

        /// <summary>
        ///Checks if the xml data stored in the ViewManager were changed after this data was loaded
        /// </summary>
        /// <param name="aMs">The ModelSource</param>
        /// <returns>true if the ViewManager timestamps is different since the las time the data was loaded</returns>
        public bool IsViewManagerUpdated(AlfaModelSource aMs)
        {
            // Any difference counts as an update, not just a newer timestamp.
            return (this._viewManagerTimestamp != aMs.ViewManager.LoadTimeStamp);

        }

        public void ReadXml(XmlReader xmlReader)
        {
            xmlReader.MoveToElement();
            if (xmlReader.IsEmptyElement)
            {
                return;
            }

            // The first pass sees the root element itself, which matches neither container tag and
            // is skipped.
            do
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlReader.Name == PageSizesTag)
                        {
                            ReadPageSizes(xmlReader);
                        }
                        else if(xmlReader.Name == PageSizesLegacyTag)
                        {
                            // The legacy container is read the same way and only flagged. Because
                            // WriteXml always writes the current tag, saving converts legacy data
                            // to the current format.
                            ReadPageSizes(xmlReader);
                            this.IsLegacyPageSizeFormat = true;
                        }

                        break;
                    case XmlNodeType.EndElement:
                    {
                        // The first end element reached here is the root's, because ReadPageSizes
                        // consumes each container up to its own end tag.
                        return;
                    }
                }
            } while (xmlReader.Read());
            return;
        }

        private void ReadPageSizes(XmlReader xmlReader)
        {
            xmlReader.MoveToElement();
            if (xmlReader.IsEmptyElement)
            {
                return;
            }

            do
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlReader.Name == PageSizeDef.XMLTAG)
                        {
                            var newPs = new PageSizeDef();
                            newPs.ReadXml(xmlReader);
                            // Disabled definitions are dropped at load time.
                            if (newPs.Enabled)
                            {
                                _pageSizes.Add(newPs);
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                    {
                        // Returns positioned on the container's end tag, and the caller's Read
                        // moves past it.
                        return;
                    }
                }
            } while (xmlReader.Read());
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlDefName);

            // With no page sizes, only an empty root element is written.
            if (_pageSizes.Any())
            {
                xmlWriter.WriteStartElement(PageSizesTag);

                foreach (var ps in _pageSizes)
                {
                    ps.WriteXml(xmlWriter);
                }

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        public PageSizeDef FindPageSizeDefByName(string aName)
        {
            // Matches the exact, case-sensitive name and returns null when nothing matches.
            return _pageSizes.FirstOrDefault(ps => ps.Name == aName);
        }

        public static AlfaExportDocumentPageSizeManager GetDefaultExportDocumentPageSizeManager(AlfaModelSource aMs)
        {
            // The outer check skips the lock when the cache is current. The inner check stops a
            // second waiting thread from rebuilding again after the first has finished.
            if (_defaultManager == null || _defaultManager.IsViewManagerUpdated(aMs))
            {
                lock (_staticLock)
                {
                    if (_defaultManager == null || _defaultManager.IsViewManagerUpdated(aMs))
                    {
                        _defaultManager = new AlfaExportDocumentPageSizeManager(aMs);
                    }
                }
            }

            return _defaultManager;
        }

        public class PageSizeDef : IAlfaXmlSerializable
        {
            internal const string XMLTAG = "PageSizeDef";
            private const string AttributeName = "Name";
            private const string AttributeWidth = "PageWidth";
            private const string AttributeHeight = "PageHeight";
            private const string AttributeUnit = "Unit";
            private const string AttributeEnabled = "Enabled";
            private const string AttributePaperKind = "PaperKind";

            public string Name { get; private set; } = string.Empty;
            public int PageWidth { get; private set; }
            public int PageHeight { get; private set; }
            /// <summary>
            /// Units default to millimetres, and definitions default to enabled.
            /// </summary>
            public ExportPageSetup.SizeUnit Unit { get; private set; } = ExportPageSetup.SizeUnit.Millimeter;
            public bool Enabled { get; private set; } = true;
            public PaperKind PaperKind { get; set; }
            public string XmlElementTag
            {
                get { return XMLTAG; }
            }
            /// <summary>
            /// Gets the page size in points
            /// </summary>
            public SizeF PageSizeInLowResPoints
            {
                get
                {
                    switch (Unit)
                    {
                        case ExportPageSetup.SizeUnit.Inch:
                            {
                                return new SizeF(
                                    (float)UnitConversion.InchesToLowResPoints(PageWidth),
                                    (float)UnitConversion.InchesToLowResPoints(PageHeight)
                                );
                            }
                        case ExportPageSetup.SizeUnit.Pixel:
                        case ExportPageSetup.SizeUnit.Point:
                            {
                                return new SizeF(
                                    (float)PageWidth,
                                    (float)PageHeight
                                   );
                            }
                        // Every unit other than Inch, Pixel and Point lands here, and its values
                        // are treated as millimetres. For example, a width of 210 becomes 21 cm
                        // before conversion.
                        default:
                            {
                                return new SizeF(
                                    (float)UnitConversion.CentimetersToLowResPoints((double)PageWidth / 10),
                                    (float)UnitConversion.CentimetersToLowResPoints((double)PageHeight / 10)
                                );
                            }
                    }
                }
            }

            public void ReadXml(XmlReader xmlReader)
            {
                // Attributes are matched by name, and unknown names are ignored. A value that
                // fails to parse leaves the earlier default in place; for instance, a non-numeric
                // width stays 0.
                for (int i = 0; i < xmlReader.AttributeCount; i++)
                {
                    xmlReader.MoveToAttribute(i);
                    switch (xmlReader.Name)
                    {
                        case AttributeName:
                            Name = xmlReader.Value;
                            break;
                        case AttributeWidth:
                            if (int.TryParse(xmlReader.Value, out int widthResult))
                            {
                                PageWidth = widthResult;
                            }
                            break;
                        case AttributeHeight:
                            if (int.TryParse(xmlReader.Value, out int heightResult))
                            {
                                PageHeight = heightResult;
                            }
                            break;
                        case AttributeUnit:
                            if (Enum.TryParse(xmlReader.Value, out ExportPageSetup.SizeUnit enumResult))
                            {
                                Unit = enumResult;
                            }
                            break;
                        case AttributeEnabled:
                            if(bool.TryParse(xmlReader.Value, out bool enabledResult))
                            {
                                Enabled = enabledResult;
                            }
                            break;
                        case AttributePaperKind:
                            if (Enum.TryParse(xmlReader.Value, out PaperKind kindResult))
                            {
                                PaperKind = kindResult;
                            }
                            break;

                    }
                }
                // Returns to the element after reading its attributes, then skips content up to
                // the first end tag, so the reader finishes on this definition's end tag.
                xmlReader.MoveToElement();
                if (xmlReader.IsEmptyElement)
                {
                    return;
                }
                do
                {
                    if (xmlReader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }
                } while (xmlReader.Read());
            }

            public void WriteXml(AlfaXmlWriter xmlWriter)
            {
                xmlWriter.WriteStartElement(XMLTAG);
                xmlWriter.WriteAttributeString(AttributeName, Name);
                // Written with the invariant culture so the number reads back consistently.
                xmlWriter.WriteAttributeString(AttributeWidth, PageWidth.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString(AttributeHeight, PageHeight.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString(AttributeUnit, Unit.ToString());
                // XmlConvert writes lowercase "true" or "false", which bool.TryParse accepts on
                // reading.
                xmlWriter.WriteAttributeString(AttributeEnabled, XmlConvert.ToString(Enabled));
                xmlWriter.WriteAttributeString(AttributePaperKind, PaperKind.ToString());
                xmlWriter.WriteEndElement();
            }
        }
    }
}
