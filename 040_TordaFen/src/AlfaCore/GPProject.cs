using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// A guide pages project: its start pages, start views and topics. It is stored as one xml
    /// document (element "Project") and edited in the guide pages designer.
    /// </summary>
    public partial class GPProject : GPDesignerNode, IDefAttributes, IComparable, IDisposable
    {
        private string name = "";
        private AlfaReference reference = AlfaReference.Empty;
        private bool bIsLoaded;
        private bool bChanged;
        private bool bCachedDef;
        private UrlSecurityMode secMode;

        private GPTopicsContainer allTopics;
        private GPStartPageArray startPages = new GPStartPageArray();
        private GPStartViewArray startViews = new GPStartViewArray();
        private GPStartPageBase currentPage;
        private bool bShowPreviewInDesign = true;

        private bool bWriteOnlyTopMenu;
        private bool bWriteImagesToDisk;
        private string projectImgDir = "";
        private readonly string designDirectoryName = "GP_" + AlfaGuid.New();

        public GPProject() : base(null)
        {
            // The project is the top node of its own tree.
            project = this;
            allTopics = new GPTopicsContainer(this);
        }

        public override GPDesignerNodeType Type
        {
            get { return GPDesignerNodeType.Project; }
        }

        public override string DisplayName
        {
            get { return name; }
        }

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        /// <summary>
        /// The stored project instance; empty while the project has never been saved.
        /// </summary>
        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        /// <summary>
        /// False while only name and reference are known and the body still has to be read.
        /// </summary>
        public bool IsLoaded
        {
            get { return bIsLoaded; }
            set { bIsLoaded = value; }
        }

        /// <summary>
        /// True when the project has to be saved.
        /// </summary>
        public bool Changed
        {
            get { return bChanged; }
            set { bChanged = value; }
        }

        /// <summary>
        /// True when the project definition comes from the definition cache.
        /// </summary>
        public bool CachedDef
        {
            get { return bCachedDef; }
            set { bCachedDef = value; }
        }

        /// <summary>
        /// How the application urls of the project's links are protected.
        /// </summary>
        public UrlSecurityMode SecMode
        {
            get { return secMode; }
            set { secMode = value; }
        }

        public GPTopicsContainer AllTopics
        {
            get { return allTopics; }
        }

        public GPStartPageArray StartPages
        {
            get { return startPages; }
        }

        public GPStartViewArray StartViews
        {
            get { return startViews; }
        }

        /// <summary>
        /// The page or guide view being read or edited.
        /// </summary>
        public GPStartPageBase CurrentPage
        {
            get { return currentPage; }
            set { currentPage = value; }
        }

        /// <summary>
        /// When set, the designer renders the preview of the selected page or guide view.
        /// </summary>
        public bool ShowPreviewInDesign
        {
            get { return bShowPreviewInDesign; }
            set { bShowPreviewInDesign = value; }
        }

        /// <summary>
        /// When set, pages write only their top menu and search field.
        /// </summary>
        public bool WriteOnlyTopMenu
        {
            get { return bWriteOnlyTopMenu; }
            set { bWriteOnlyTopMenu = value; }
        }

        /// <summary>
        /// When set, images read with the project are written into ProjectImgDir.
        /// </summary>
        public bool WriteImagesToDisk
        {
            get { return bWriteImagesToDisk; }
            set { bWriteImagesToDisk = value; }
        }

        public string ProjectImgDir
        {
            get { return projectImgDir; }
            set { projectImgDir = value ?? ""; }
        }

        /// <summary>
        /// The temporary folder the designer works in; one per project object.
        /// </summary>
        public string DesignDirectoryPath
        {
            get { return Path.Combine(Path.GetTempPath(), designDirectoryName); }
        }

        /// <summary>
        /// The pictures folder inside DesignDirectoryPath.
        /// </summary>
        public string DesignImgDirectoryPath
        {
            get { return Path.Combine(DesignDirectoryPath, "images"); }
        }

        /// <summary>
        /// The start pages followed by the start views.
        /// </summary>
        public List<GPStartPageBase> GetAllPages()
        {
            List<GPStartPageBase> pages = new List<GPStartPageBase>();
            for (int i = 0; i < startPages.Count; i++)
                pages.Add(startPages[i]);
            for (int i = 0; i < startViews.Count; i++)
                pages.Add(startViews[i]);
            return pages;
        }

        /// <summary>
        /// Returns the first start view whose view definition or name is aName, or null.
        /// </summary>
        public GPStartView GetViewByName(string aName)
        {
            GPStartView view = startViews.Find(x => x.ViewDef != null && x.ViewDef.Name == aName);
            return view ?? startViews.FindByName(aName);
        }

        /// <summary>
        /// Creates the first (empty) start page of a new project and makes it the current page.
        /// The page registers itself in StartPages.
        /// </summary>
        public GPStartPage CreateInitialStartPage()
        {
            GPStartPage page = new GPStartPage(this);
            currentPage = page;
            bChanged = true;
            return page;
        }

        /// <summary>
        /// Adds a new (empty) start page to the project; it registers itself in StartPages.
        /// </summary>
        public GPStartPage AddPage()
        {
            GPStartPage page = new GPStartPage(this);
            bChanged = true;
            return page;
        }

        /// <summary>
        /// Adds a new guide view to the project; it registers itself in StartViews.
        /// </summary>
        public GPStartView AddGuideView()
        {
            GPStartView view = new GPStartView(this);
            bChanged = true;
            return view;
        }

        /// <summary>
        /// A page or guide view pasted onto the project is added as a new one.
        /// </summary>
        protected override GPDesignerNode CreatePastedChild(GPDesignerNodeType aType)
        {
            if (aType == GPDesignerNodeType.StartPage)
                return AddPage();
            if (aType == GPDesignerNodeType.GuideView)
                return AddGuideView();
            return null;
        }

        /// <summary>
        /// Removes the pages and topics and deletes the temporary design folder.
        /// </summary>
        public void Dispose()
        {
            for (int i = startPages.Count - 1; i >= 0; i--)
                startPages[i].Remove();
            for (int i = startViews.Count - 1; i >= 0; i--)
                startViews[i].Remove();
            startPages.Clear();
            startViews.Clear();
            allTopics.Rescan();
            currentPage = null;

            try
            {
                if (Directory.Exists(DesignDirectoryPath))
                    Directory.Delete(DesignDirectoryPath, true);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }
        }

        /// <summary>
        /// Projects sort by name.
        /// </summary>
        public int CompareTo(object obj)
        {
            GPProject other = obj as GPProject;
            if (other == null)
                return 1;
            return string.Compare(name, other.name, StringComparison.CurrentCultureIgnoreCase);
        }

        public override string ToString()
        {
            return name;
        }

    #region Xml methods

        public string XmlElementTag
        {
            get { return GPDesignerNodeType.Project.ToString(); }
        }

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            base.WriteStartElement(xmlWriter);
            xmlWriter.WriteAttributeString("name", name);
            xmlWriter.WriteAttributeString("secMode", secMode.ToString());
            xmlWriter.WriteAttributeString("showPreviewInDesign", bShowPreviewInDesign.ToString());
            WriteSettingsXml(xmlWriter);
        }

        /// <summary>
        /// Writes the project's contents: first the topics (pages refer to them), then pages and views.
        /// </summary>
        protected override void WriteXmlContent(AlfaXmlWriter xmlWriter)
        {
            allTopics.WriteXml(xmlWriter);
            PersonalInfoTopic.WriteXml(xmlWriter);
            for (int i = 0; i < startPages.Count; i++)
                startPages[i].WriteXml(xmlWriter);
            for (int i = 0; i < startViews.Count; i++)
                startViews[i].WriteXml(xmlWriter);
        }

        /// <summary>
        /// Replaces the contents of the project with the project stored in the stream.
        /// </summary>
        public void ReadXml(Stream aStream)
        {
            XmlTextReader xmlReader = new XmlTextReader(aStream);
            xmlReader.WhitespaceHandling = WhitespaceHandling.None;
            xmlReader.DtdProcessing = DtdProcessing.Prohibit;
            ReadXml(xmlReader);
        }

        /// <summary>
        /// Replaces the contents of the project with the project element the reader stands on
        /// (or the first one after it).
        /// </summary>
        public void ReadXml(XmlReader aReader)
        {
            XmlTextReader xmlReader = aReader as XmlTextReader;
            if (xmlReader == null)
            {
                // The nodes read from an XmlTextReader: other readers are copied into one.
                aReader.MoveToContent();
                xmlReader = new XmlTextReader(new StringReader(aReader.ReadOuterXml()));
                xmlReader.WhitespaceHandling = WhitespaceHandling.None;
            }

            startPages.Clear();
            startViews.Clear();
            allTopics = new GPTopicsContainer(this);
            personalInfoTopic = null;
            currentPage = null;

            string projectTag = XmlElementTag;
            xmlReader.MoveToContent();
            if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == projectTag)
            {
                string aName = xmlReader.GetAttribute("name");
                if (!string.IsNullOrEmpty(aName))
                    name = aName;
                UrlSecurityMode mode;
                if (Enum.TryParse<UrlSecurityMode>(xmlReader.GetAttribute("secMode") ?? "", true, out mode))
                    secMode = mode;
                bool bPreview;
                if (Boolean.TryParse(xmlReader.GetAttribute("showPreviewInDesign") ?? "", out bPreview))
                    bShowPreviewInDesign = bPreview;
                ReadSettingsXml(xmlReader);
                if (xmlReader.IsEmptyElement)
                {
                    bChanged = false;
                    return;
                }
            }

            while (xmlReader.Read())
            {
                // The project's end tag ends the project (the nodes consume their own end tags).
                if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == projectTag)
                    break;
                if (xmlReader.NodeType != XmlNodeType.Element)
                    continue;

                // Pages register themselves in StartPages / StartViews in their constructors.
                switch (GPDesignerNode.GetNodeTypeFromString(xmlReader.Name))
                {
                    case GPDesignerNodeType.TopicsContainer:
                        allTopics.ReadXml(xmlReader);
                        break;
                    case GPDesignerNodeType.PersTopic:
                        PersonalInfoTopic.ReadXml(xmlReader);
                        break;
                    case GPDesignerNodeType.StartPage:
                        new GPStartPage(this).ReadXml(xmlReader);
                        break;
                    case GPDesignerNodeType.GuideView:
                        new GPStartView(this).ReadXml(xmlReader);
                        break;
                }
            }
            bChanged = false;
        }

    #endregion
    }
}
