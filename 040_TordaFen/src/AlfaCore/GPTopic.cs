using System;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// A normal topic of a guide page: a header, a text, a picture, links, sub-topics and
    /// optionally an included object (a report or a graphic view shown inside the topic).
    /// All GPTopic instances of a project are kept (counted by their users) in the project's
    /// AllTopics container.
    /// </summary>
    public partial class GPTopic : GPTopicBase, ITopicsParent, IGPCustomPasteNode
    {
        private int refCount;
        private GPLinkArray links = new GPLinkArray();
        private GPTopicArray topics = new GPTopicArray();

        private GPIncludedObjectType inclObjType = GPIncludedObjectType.Report;
        private string report = "";
        private string reportRef = "";
        private string graphicView = "";
        private string arguments = "";
        private bool bStackLinksLayout;
        private int columnWidth;
        private int inclObjHeight = 300;

        public GPTopic(GPProject aProject) : base(aProject)
        {
        }

        public override string GetInitialTopicHeader()
        {
            return name;
        }

        protected override string GetInitialName()
        {
            if (project != null && project.AllTopics != null)
                return project.AllTopics.GetUniqueTopicName();
            return "Topic";
        }

        /// <summary>
        /// Setting renames the topic in the project's topics container. The name must be unique
        /// within the project.
        /// </summary>
        public override string Name
        {
            get { return name; }
            set
            {
                string newName = value ?? "";
                if (newName == name)
                    return;
                if (project != null && project.AllTopics != null)
                {
                    if (!project.AllTopics.IsNameUnique(newName))
                        throw new AlfaSolutionException(String.Format(Tr.Translate("A topic with the name {0} already exists in the project."), newName));
                    if (project.AllTopics[id] != null)
                        project.AllTopics.RenameTopic(name, newName);
                }
                name = newName;
            }
        }

        /// <summary>
        /// How many users (navigator items, topics) hold this topic. A topic no longer held is
        /// dropped by GPTopicsContainer.Rescan.
        /// </summary>
        public int RefCount
        {
            get { return refCount; }
            set { refCount = value; }
        }

        public GPLinkArray Links
        {
            get { return links; }
        }

        public GPTopicArray Topics
        {
            get { return topics; }
        }

        public GPIncludedObjectType InclObjType
        {
            get { return inclObjType; }
            set { inclObjType = value; }
        }

        /// <summary>
        /// The report included in the topic (when InclObjType is Report).
        /// </summary>
        public string Report
        {
            get { return report; }
            set { report = value ?? ""; }
        }

        /// <summary>
        /// The stored report instance of Report, as reference string ("" when not looked up).
        /// </summary>
        public string ReportRef
        {
            get { return reportRef; }
            set { reportRef = value ?? ""; }
        }

        /// <summary>
        /// Set while the topic takes over a pasted copy: it then keeps its own (unique) name.
        /// </summary>
        public bool Pasting
        {
            get { return bPasting; }
            set { bPasting = value; }
        }

        /// <summary>
        /// The graphic view included in the topic (when InclObjType is GraphicView).
        /// </summary>
        public string GraphicView
        {
            get { return graphicView; }
            set { graphicView = value ?? ""; }
        }

        /// <summary>
        /// The arguments handed to the included object, as "name=value" pairs separated by '&amp;'.
        /// </summary>
        public string Arguments
        {
            get { return arguments; }
            set { arguments = value ?? ""; }
        }

        /// <summary>
        /// Whether the links are stacked one per line (otherwise they run on in one line).
        /// </summary>
        public bool StackLinksLayout
        {
            get { return bStackLinksLayout; }
            set { bStackLinksLayout = value; }
        }

        /// <summary>
        /// Relative width of the topic's column among its sibling sub-topics.
        /// </summary>
        public int ColumnWidth
        {
            get { return columnWidth; }
            set { columnWidth = value; }
        }

        /// <summary>
        /// Height in pixels of the included object's area.
        /// </summary>
        public int InclObjHeight
        {
            get { return inclObjHeight; }
            set { inclObjHeight = value; }
        }

        /// <summary>
        /// Element id of the container in which the topic's included object is rendered (the guide
        /// page renders the container, the application puts the view into it).
        /// </summary>
        public static string GetViewContaitnerId(GPTopic aTopic)
        {
            return "gpViewCont_" + aTopic.Id;
        }

        public bool HasIncludedObject
        {
            get { return GetIncludedObjectString() != ""; }
        }

        /// <summary>
        /// The included object as view link ("Report:name" or "Graphic:name"), or "" when none is set.
        /// </summary>
        public string GetIncludedObjectString()
        {
            switch (inclObjType)
            {
                case GPIncludedObjectType.Report:
                    return report != "" ? AlfaObjectDef.CreateViewLink(AlfaViewType.Report, report) : "";
                case GPIncludedObjectType.GraphicView:
                    return graphicView != "" ? AlfaObjectDef.CreateViewLink(AlfaViewType.GraphicView, graphicView) : "";
            }
            return "";
        }

        /// <summary>
        /// This topic and all its sub-topics (depth first) that include an object.
        /// </summary>
        public List<GPTopic> GetAllTopicsWithIncludedObects()
        {
            List<GPTopic> result = new List<GPTopic>();
            CollectTopicsWithIncludedObjects(result, new HashSet<GPTopic>());
            return result;
        }

        private void CollectTopicsWithIncludedObjects(List<GPTopic> aResult, HashSet<GPTopic> aVisited)
        {
            // A topic may be reached twice (or be its own sub-topic): each is visited once.
            if (!aVisited.Add(this))
                return;
            if (HasIncludedObject)
                aResult.Add(this);
            for (int i = 0; i < topics.Count; i++)
            {
                GPTopic subTopic = topics[i] as GPTopic;
                if (subTopic != null)
                    subTopic.CollectTopicsWithIncludedObjects(aResult, aVisited);
            }
        }

    #region ITopicsParent

        /// <summary>
        /// Creates a new sub-topic and registers it in the project.
        /// </summary>
        public GPTopic AddTopic()
        {
            GPTopic topic = new GPTopic(project);
            AddTopic(topic);
            return topic;
        }

        public void AddTopic(GPTopic topic)
        {
            topics.Add(topic);
            if (project != null && project.AllTopics != null)
                project.AllTopics.AddTopic(topic);
        }

    #endregion

        public override void Dispose()
        {
            // The sub-topics lose this topic as user.
            for (int i = topics.Count - 1; i >= 0; i--)
                topics[i].Remove(this);
            base.Dispose();
        }

        public override void ChangeParentProject(GPProject aNewProject)
        {
            base.ChangeParentProject(aNewProject);
            for (int i = 0; i < links.Count; i++)
                links[i].ChangeParentProject(aNewProject);
        }

    #region Xml methods

        protected override void WriteStartElement(AlfaXmlWriter xmlWriter)
        {
            base.WriteStartElement(xmlWriter);
            xmlWriter.WriteAttributeString("name", name);
            xmlWriter.WriteAttributeString("inclObjType", inclObjType.ToString());
            xmlWriter.WriteAttributeString("report", report);
            xmlWriter.WriteAttributeString("reportRef", reportRef);
            xmlWriter.WriteAttributeString("graphicView", graphicView);
            xmlWriter.WriteAttributeString("arguments", arguments);
            xmlWriter.WriteAttributeString("stackLinksLayout", bStackLinksLayout.ToString());
            xmlWriter.WriteAttributeString("columnWidth", columnWidth.ToString(System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("inclObjHeight", inclObjHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        protected override void WriteXmlContent(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlContent(xmlWriter);
            for (int i = 0; i < links.Count; i++)
                links[i].WriteXml(xmlWriter);
            for (int i = 0; i < topics.Count; i++)
            {
                GPTopic subTopic = topics[i] as GPTopic;
                if (subTopic != null)
                    subTopic.WriteXml(xmlWriter);
            }
        }

        protected override void ReadXmlAttributes(XmlTextReader xmlReader)
        {
            base.ReadXmlAttributes(xmlReader);
            ReadBaseTopicXmlAttributes(xmlReader);
            if (!bPasting)
                name = GetXmlAttributeString(xmlReader, "name");
            GPIncludedObjectType type;
            if (Enum.TryParse<GPIncludedObjectType>(GetXmlAttributeString(xmlReader, "inclObjType"), true, out type))
                inclObjType = type;
            report = GetXmlAttributeString(xmlReader, "report");
            reportRef = GetXmlAttributeString(xmlReader, "reportRef");
            graphicView = GetXmlAttributeString(xmlReader, "graphicView");
            arguments = GetXmlAttributeString(xmlReader, "arguments");
            bool bStack;
            bStackLinksLayout = Boolean.TryParse(GetXmlAttributeString(xmlReader, "stackLinksLayout"), out bStack) && bStack;
            int aValue;
            if (Int32.TryParse(GetXmlAttributeString(xmlReader, "columnWidth"), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out aValue))
                columnWidth = aValue;
            if (Int32.TryParse(GetXmlAttributeString(xmlReader, "inclObjHeight"), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out aValue))
                inclObjHeight = aValue;
        }

        public override void ReadXmlContents(XmlTextReader xmlReader)
        {
            links.Clear();
            topics.Clear();
            if (xmlReader.IsEmptyElement)
                return;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == TopicTextXmlTagName)
                    {
                        topicText = ReadXmlPlainTextNode(xmlReader);
                        continue;
                    }
                    switch (GetNodeTypeFromString(xmlReader.Name))
                    {
                        case GPDesignerNodeType.AppLink:
                            GPAppLink appLink = new GPAppLink(project);
                            appLink.ReadXml(xmlReader);
                            links.Add(appLink);
                            break;
                        case GPDesignerNodeType.InternalLink:
                            AddInternalLink().ReadXml(xmlReader);
                            break;
                        case GPDesignerNodeType.ExternalLink:
                            AddExternalLink().ReadXml(xmlReader);
                            break;
                        case GPDesignerNodeType.HelpLink:
                            AddHelpLink().ReadXml(xmlReader);
                            break;
                        case GPDesignerNodeType.IDocLink:
                            AddIDocLink().ReadXml(xmlReader);
                            break;
                        case GPDesignerNodeType.Topic:
                            string subId = GetXmlAttributeString(xmlReader, "id");
                            GPTopic known = (project != null && project.AllTopics != null && subId != "") ? project.AllTopics[subId] : null;
                            GPTopic subTopic = new GPTopic(project);
                            subTopic.ReadXml(xmlReader);
                            // A topic already loaded under that id is shared, not duplicated.
                            AddTopic(known ?? subTopic);
                            break;
                        default:
                            SkipXmlElement(xmlReader);
                            break;
                    }
                }
                else if (xmlReader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

    #endregion
    }
}
