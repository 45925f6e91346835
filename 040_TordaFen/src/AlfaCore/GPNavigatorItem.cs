using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// An entry of a guide page navigator. It shows its text, holds sub-items and the topics
    /// shown when it is selected. The topics themselves live in the project's AllTopics
    /// container; the item only refers to them (and counts as one of their users).
    /// </summary>
    public partial class GPNavigatorItem : GPLink, ITopicsParent
    {
        private const string TopicRefXmlTagName = "topicRef";

        private GPNavigatorItem parent;
        private GPNavigatorItemArray items = new GPNavigatorItemArray();
        private GPTopicArray topics = new GPTopicArray();

        public GPNavigatorItem(GPProject aProject) : base(aProject)
        {
        }

        public GPNavigatorItem(GPProject aProject, GPNavigatorItem aParent) : base(aProject)
        {
            parent = aParent;
        }

        public override GPDesignerNodeType Type
        {
            get { return GPDesignerNodeType.NavigatorItem; }
        }

        /// <summary>
        /// The parent item, or null for an item on the navigator's top level.
        /// </summary>
        public GPNavigatorItem Parent
        {
            get { return parent; }
        }

        public GPNavigatorItemArray Items
        {
            get { return items; }
        }

        public GPTopicArray Topics
        {
            get { return topics; }
        }

        /// <summary>
        /// Adds a new sub-item.
        /// </summary>
        public GPNavigatorItem AddItem()
        {
            GPNavigatorItem item = new GPNavigatorItem(project, this);
            items.Add(item);
            return item;
        }

        /// <summary>
        /// Adds a new application link among the sub-items.
        /// </summary>
        public GPNavigatorAppLink AddAppLink()
        {
            GPNavigatorAppLink link = new GPNavigatorAppLink(project);
            items.Add(link);
            return link;
        }

        /// <summary>
        /// Shows the project's personal info topic (a project has one) in this item.
        /// </summary>
        public GPPersonalInfoTopic AddPersonalTopic()
        {
            GPPersonalInfoTopic topic = project.PersonalInfoTopic;
            if (topics.IndexOf(topic) < 0)
                topics.Add(topic);
            return topic;
        }

        /// <summary>
        /// A navigator item or application link pasted onto the item becomes its new sub-entry,
        /// a pasted topic a new topic of the item.
        /// </summary>
        protected override GPDesignerNode CreatePastedChild(GPDesignerNodeType aType)
        {
            switch (aType)
            {
                case GPDesignerNodeType.NavigatorItem:
                    return AddItem();
                case GPDesignerNodeType.NavigatorAppLink:
                    return AddAppLink();
                case GPDesignerNodeType.Topic:
                    return AddTopic();
            }
            return null;
        }

    #region ITopicsParent

        /// <summary>
        /// Creates a new topic, registers it in the project and shows it in this item.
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

        public void ClearItems()
        {
            for (int i = items.Count - 1; i >= 0; i--)
                items[i].Remove();
            items.Clear();
        }

        /// <summary>
        /// Removes the item with its sub-items from its parent; its topics lose it as user.
        /// </summary>
        public override void Remove()
        {
            base.Remove();
            ClearItems();
            for (int i = topics.Count - 1; i >= 0; i--)
                topics[i].Remove(this);
            if (parent != null)
                parent.items.Remove(this);
        }

        public override void ChangeParentProject(GPProject aNewProject)
        {
            base.ChangeParentProject(aNewProject);
            for (int i = 0; i < items.Count; i++)
                items[i].ChangeParentProject(aNewProject);
        }

    #region Xml methods

        protected override void WriteXmlContent(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlContent(xmlWriter);
            for (int i = 0; i < topics.Count; i++)
            {
                xmlWriter.WriteStartElement(TopicRefXmlTagName);
                xmlWriter.WriteAttributeString("id", topics[i].Id);
                xmlWriter.WriteEndElement();
            }
            for (int i = 0; i < items.Count; i++)
                items[i].WriteXml(xmlWriter);
        }

        public override void ReadXmlContents(XmlTextReader xmlReader)
        {
            ClearItems();
            topics.Clear();
            if (xmlReader.IsEmptyElement)
                return;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == TopicRefXmlTagName)
                    {
                        // Topics are read before the pages (topics container), so the id is found there.
                        string topicId = GetXmlAttributeString(xmlReader, "id");
                        GPTopic topic = (project != null && project.AllTopics != null && topicId != "") ? project.AllTopics[topicId] : null;
                        if (topic != null)
                            AddTopic(topic);
                        else if (project != null && topicId != "" && topicId == project.PersonalInfoTopic.Id)
                            AddPersonalTopic();
                        SkipXmlElement(xmlReader);
                        continue;
                    }
                    if (GetNodeTypeFromString(xmlReader.Name) == GPDesignerNodeType.NavigatorItem)
                    {
                        GPNavigatorItem item = AddItem();
                        item.ReadXml(xmlReader);
                    }
                    else if (GetNodeTypeFromString(xmlReader.Name) == GPDesignerNodeType.NavigatorAppLink)
                        AddAppLink().ReadXml(xmlReader);
                    else
                        SkipXmlElement(xmlReader);
                }
                else if (xmlReader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

    #endregion
    }
}
