using System.IO;
using Microsoft.Win32.SafeHandles;

namespace QuanoLix
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.ConstrainedExecution;

    /// <summary>
    /// The static resource manager class has all of the information we need to flush and free our static resources 
    /// if our application is forcibly shutdown without calling the static resource managers destructor. 
    /// It derives from CriticalFinalizerObject so that this destructor is always called 
    /// regardless of why the code is unloaded from the application domain. 
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class StaticResourceManager : CriticalFinalizerObject
    {
        public StaticResourceManager()
        {
        }

        private readonly List<StreamWriter> _writers = new();

        /// <summary>
        /// Finalization is suppressed on the file stream and its handle. This keeps them open until
        /// the finalizer of this manager flushes the writer, so the manager must hold every writer
        /// it is given.
        /// </summary>
        public void AddStream(StreamWriter writer)
        {
            _writers.Add(writer);

            FileStream stream = GetIfFileStream(writer.BaseStream);
            if (stream != null)
            {
                GC.SuppressFinalize(stream);
                if (stream.SafeFileHandle != null)
                {
                    GC.SuppressFinalize(stream.SafeFileHandle);
                }
            }
        }

        public void RemoveStream(StreamWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            _writers.Remove(writer);
            FileStream stream = GetIfFileStream(writer.BaseStream);
            SafeFileHandle handle = stream?.SafeFileHandle;
            try
            {
                writer.Flush();
                writer.Close();
            }
            catch
            {
            }
            finally
            {
                // The handle is closed explicitly because its finalizer was suppressed in
                // AddStream.
                handle?.Close();
            }
        }

        private static FileStream GetIfFileStream(Stream stream)
        {
            return stream is FileStream fileStream ? fileStream : null;
        }

        /// <summary>
        /// The handle is read before Close, because the stream may no longer give access to it
        /// afterwards. It is then closed even when the flush or close throws.
        /// </summary>
        ~StaticResourceManager()
        {
            foreach (StreamWriter writer in _writers)
            {
                FileStream stream = GetIfFileStream(writer.BaseStream);
                SafeFileHandle handle = null;
                if (stream != null)
                {
                    handle = stream.SafeFileHandle;
                }

                try
                {
                    writer.Flush();
                    writer.Close();
                }

                catch
                {
                }
                handle?.Close();
            }
        }
    }

    #region MarginsDesign

    public class MarginsDesign : AlfaPropertyInfo
    {
        private System.Drawing.Rectangle rectangle = System.Drawing.Rectangle.Empty;

        public MarginsDesign(object aBaseObject, string aProperty) : base(aBaseObject, aProperty)
        {
            rectangle = (System.Drawing.Rectangle)GetValue();
        }

        public int All
        {
            get
            {
                // Returns -1 unless all four edges share one value. For example, a rectangle with
                // Left=Top=Right=Bottom=5 returns 5, and any mix returns -1.
                return Left == Right && Top == Bottom && Left == Top ? Left : -1;
            }
            set
            {
                // Left and Top must be set before Right and Bottom, because SetRight and SetBottom
                // measure width and height from the current Left and Top.
                SetLeft(value);
                SetTop(value);
                SetRight(value);
                SetBottom(value);
                SetValue(rectangle);
            }
        }

        public int Left
        {
            get
            {
                return rectangle.Left;
            }
            set
            {
                SetLeft(value);
                SetValue(rectangle);
            }
        }
        public int Top
        {
            get
            {
                return rectangle.Top;
            }
            set
            {
                SetTop(value);
                SetValue(rectangle);
            }
        }
        public int Right
        {
            get
            {
                return rectangle.Right;
            }
            set
            {
                SetRight(value);
                SetValue(rectangle);
            }
        }
        public int Bottom
        {
            get
            {
                return rectangle.Bottom;
            }
            set
            {
                SetBottom(value);
                SetValue(rectangle);
            }
        }

        private void SetLeft(int aValue)
        {
            // Moving the left edge keeps the right edge in place. For example, X=10 and Width=20
            // (Right=30) with a new Left of 5 gives Width 25, so Right stays 30.
            rectangle.Width += rectangle.Left - aValue;
            rectangle.X = aValue;
        }

        private void SetTop(int aValue)
        {
            rectangle.Height += rectangle.Top - aValue;
            rectangle.Y = aValue;
        }

        private void SetRight(int aValue)
        {
            // Right and Bottom are stored as sizes relative to Left and Top. A value below Left
            // gives a negative width.
            rectangle.Width = aValue - rectangle.Left;
        }

        private void SetBottom(int aValue)
        {
            rectangle.Height = aValue - rectangle.Top;
        }

        public override string ToString()
        {
            return rectangle.Left + ", " + rectangle.Top + ", " + rectangle.Right + ", " + rectangle.Bottom;
        }
    }

    #endregion MarginsDesign

    #region MetamodelObjectIdentifier (final)

    /// <summary>
    /// Defines a comparable identifier of a metamodel object instance.
    /// </summary>
    public class MetamodelObjectIdentifier : Tuple<string, string, string>
    {
        /// <summary>The type of a diagram definition (AlfaDiagramDescription) among the used objects.</summary>
        public const string DiagramDefinition = "DiagramDefinition";

        /// <summary>
        /// Initializes a new instance of the <see cref="MetamodelObjectIdentifier" /> class.
        /// </summary>
        /// <param name="aType"> The type of the metamodel object. </param>
        /// <param name="aName"> The name of the object instance. </param>
        public MetamodelObjectIdentifier(string aType, string aName) : base(aType, aName, null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:QuanoLix.MetamodelObjectIdentifier"/> class.
        /// </summary>
        /// <param name="aType">The type of the metamodel object. </param>
        /// <param name="aName">The name of the object instance.  </param>
        /// <param name="aMember">The member within the object instance.  </param>
        public MetamodelObjectIdentifier(string aType, string aName, string aMember) : base(aType, aName, aMember) { }

        /// <summary>
        /// Gets the type of this metamodel reference. 
        /// </summary>
        public string Type
        {
            get { return Item1; }
        }

        /// <summary>
        /// Gets the name of the object instance.
        /// </summary>
        public string Name
        {
            get { return Item2; }
        }

        /// <summary>
        /// Gets the member that is referenced.
        /// </summary>
        public string Member
        {
            get { return Item3; }
        }
    }


    #endregion MetamodelObjectIdentifier

    #region DefConfigSet



    /// <summary>
    /// Definition item within a DefMultipleConfigurable 
    /// </summary>
    public class DefConfig(IDefMultipleConfigurable owner) : IIxviDexInfo, IAlfaXmlSerializable
    {
        public const string XMLTAG = "DefConfig";

        /// <summary>
        /// Identification of this configuration 
        /// Priority could be changed at runtime 
        /// so no guaranteed order.
        /// configurations should have unique IDs
        /// Main use is for other configurations 
        /// to access a fix reference
        /// empty string indicates no ID set. It is not valid for configurations
        /// when serialized
        /// </summary>
        public string ID { get; set; } = "-";

        /// <summary>
        /// the generic (model independent part) of the reference
        /// Can be EMpty if there is not internal reference
        /// </summary>
        public AlfaReference Reference { get; set; } = AlfaReference.Empty;

        private readonly IDefMultipleConfigurable _owner = owner;

        /// <summary>
        /// Higher prio configurations will be used prior lower prio 
        /// if there are multiple configurations applying for the 
        /// same peice of information 
        /// </summary>
        public int Priority { get; set; } = 0;

        /// <summary>
        /// load a single configuration and clear the active save 
        /// </summary>
        public IDefConfig Config { get; set; } = null;

        // alle design mässige speicherungen werden von owner gemanaged

        public string Config_Design
        {
            get
            {
                return Config != null ? XmlSerializableUtils.WriteXmlContent(Config) : "";
            }

            set
            {
                if (Config != null)
                {
                    XmlSerializableUtils.ReadXml(Config, value);
                }
            }
        }

        public bool New { get; set; } = false;
        public bool Changed { get; set; }

        // TechInfo
        public string XmlElementTag => XMLTAG;

        public IxviDexInfo TechInfo
        {
            get
            {
                return techInfo;
            }
            set
            {
                techInfo = value;
            }
        }

        IxviDexInfo techInfo = new IxviDexInfo();


        public void ReadXml(System.Xml.XmlReader xmlReader)
        {
            ID = XmlSerializableUtils.GetString(xmlReader, "ID");
            Priority = XmlSerializableUtils.GetInt(xmlReader, "Priority");

            // A new Config is created from the owner before the children are read. A child whose
            // tag does not match Config.XmlElementTag is skipped, and the Config stays at its
            // defaults.
            Config = _owner.CreateDefConfig();

            if (!xmlReader.IsEmptyElement)
            {
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            if (xmlReader.Name == "IxviDexInfo")
                            {
                                techInfo = new IxviDexInfo();
                                techInfo.ReadXml(xmlReader);
                            }
                            else if (xmlReader.Name == Config.XmlElementTag)
                            {
                                Config.ReadXml(xmlReader);
                            }
                            break;
                        case System.Xml.XmlNodeType.EndElement:
                            // Reading stops at the first end element, so the reader is left on
                            // this element's closing tag for the caller.
                            return;
                    }
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            XmlSerializableUtils.WriteString(xmlWriter, "ID", ID);
            XmlSerializableUtils.WriteInt(xmlWriter, "Priority", Priority);

            techInfo.WriteXml(xmlWriter);
            if (Config != null)
            {
                Config.WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }
    }

    /// <summary>
    /// Representation of a set of configurations 
    /// which may be saved and loaded separetly
    /// </summary>
    public partial class DefConfigSet(IDefMultipleConfigurable anOwner) : IAlfaXmlSerializable, IDefAttributes
    {
        public IDefMultipleConfigurable Owner
        {
            get
            {
                return _owner;
            }
            set
            {
                _owner = value;
            }
        }

        protected IDefMultipleConfigurable _owner = anOwner;

        public const string XMLTAG = "DefConfigSet";

        public const string ID_BACKUP = "Custom";

        public string ActiveID { get; set; } = "";

        //--------------------------------------------------------------------------------------------------------------
        // MemberS
        protected Dictionary<string, DefConfig> _cnfgs = [];

        //--------------------------------------------------------------------------------------------------------------
        // Properties
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// the generic (model independent part) of the reference
        /// Can be EMpty if there is not internal reference
        /// </summary>
        public AlfaReference Reference { get; set; } = AlfaReference.Empty;

        public int Count
        {
            get { return _cnfgs.Count; }
        }

        public bool Changed { get; set; } = false;
        public bool CachedDef { get; set; } = false;
        public bool StoreCurDef { get; set; } = false;

        #region IAlfaXmlSerializable
        public string XmlElementTag => XMLTAG;
        #endregion IAlfaXmlSerializable

        public bool IsEmpty => _cnfgs.Count == 0;

        //--------------------------------------------------------------------------------------------------------------
        // Methodes
        public void Clear()
        {
            _cnfgs.Clear();
        }

        public Dictionary<string, DefConfig> Configurations
        {
            get
            {
                return _cnfgs;
            }
        }

        public DefConfig FindById(string id)
        {

            // A null id makes TryGetValue throw.
            if (_cnfgs.TryGetValue(id, out DefConfig? value))
            {
                return value;
            }

            return null;
        }

        public void ReadXml(System.Xml.XmlReader xmlReader)
        {
            ActiveID = XmlSerializableUtils.GetString(xmlReader, "ActiveID");

            if (!xmlReader.IsEmptyElement)
            {
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            if (xmlReader.Name == DefConfig.XMLTAG)
                            {
                                DefConfig curCnf = new(_owner);
                                curCnf.ReadXml(xmlReader);

                                // On duplicate IDs the first configuration read wins, and later
                                // ones are dropped without notice.
                                _cnfgs.TryAdd(curCnf.ID, curCnf);
                            }

                            break;
                        case System.Xml.XmlNodeType.EndElement:
                            return;
                    }
                }
            }
        }


        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            XmlSerializableUtils.WriteString(xmlWriter, "ActiveID", ActiveID);

            foreach (var item in _cnfgs)
            {
                // Configurations without a Config are not written, so a save and reload loses
                // them.
                if (item.Value.Config != null)
                {
                    item.Value.WriteXml(xmlWriter);
                }
            }

            xmlWriter.WriteEndElement();
        }
    }



    #endregion DefConfigSet

}
