/*
 * Keeps a project's topics indexed both by Id and by Name, and counts how many places use each
 * topic. AddTopic stores a topic only once per Id, while every call with the flag set raises its
 * RefCount. RemoveTopic only lowers the count. Rescan later drops and disposes topics whose count
 * is below one, and writing XML runs Rescan first, so unused topics are not saved. Reading XML
 * fills both indexes and hands the personal-info element to the project's own topic.
 */
using QuanoLix;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace AlfaCore
{
    public class GPTopicsContainer : GPDesignerNode
    {
        private AlfaNameObjectCollection idHash = new AlfaNameObjectCollection();
        private AlfaNameObjectCollection nameHash = new AlfaNameObjectCollection();
        public GPTopicsContainer(GPProject aProject) : base(aProject)
        {
            project = aProject;
        }

        public override GPDesignerNodeType Type { get { return GPDesignerNodeType.TopicsContainer; } }

        public override string DisplayName { get { return ""; } }
        /// <summary>
        /// Counts topics whose RefCount has reached zero but that have not yet been dropped by
        /// Rescan.
        /// </summary>
        public int Count { get { return idHash.Count; } }
        public GPTopic this[string key]
        {
            get { return (GPTopic)idHash[key]; }
        }
        public GPTopic this[int index]
        {
            get { return (GPTopic)idHash[index]; }
        }
        protected override void WriteXmlContent(AlfaXmlWriter xmlWriter)
        {
            Rescan();
            foreach (string key in idHash.Keys)
            {
                GPTopic topic = (GPTopic)idHash[key];
                topic.WriteXml(xmlWriter);
            }
        }
        public override void ReadXmlContents(XmlTextReader xmlReader)
        {
            if (!xmlReader.IsEmptyElement)
            {
                // The loop ends at the first end element it meets, which it treats as the
                // container's closing tag.
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        GPDesignerNodeType type = GetNodeTypeFromString(xmlReader.Name);
                        if (type == GPDesignerNodeType.PersTopic)
                        {
                            project.PersonalInfoTopic.ReadXml(xmlReader);
                        }
                        if (type == GPDesignerNodeType.Topic)
                        {
                            GPTopic newTopic = new GPTopic(project);
                            newTopic.ReadXml(xmlReader);
                            idHash[newTopic.Id] = newTopic;
                            nameHash[newTopic.Name] = newTopic;
                        }
                    }
                    else if (xmlReader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }
                }
            }
        }

        public bool AddTopic(GPTopic aTopic)
        {
            return AddTopic(aTopic, true);
        }

        /// <summary>
        /// A duplicate Id returns false and keeps the stored topic, but the RefCount of the given
        /// topic is still raised when the flag is set.
        /// </summary>
        public bool AddTopic(GPTopic aTopic, bool bIncrementRefCount)
        {
            bool result = false;
            if (idHash[aTopic.Id] == null)
            {
                idHash[aTopic.Id] = aTopic;
                nameHash[aTopic.Name] = aTopic;
                result = true;
            }
            if (bIncrementRefCount)
            {
                aTopic.RefCount++;
            }
            return result;
        }
        public void RemoveTopic(GPTopic aTopic)
        {
            aTopic.RefCount--;
        }

        /// <summary>
        /// Goes from the last index down, so RemoveAt does not shift entries that have not been
        /// checked yet.
        /// </summary>
        public void Rescan()
        {
            for (int i = idHash.Count - 1; i >= 0; i--)
            {
                GPTopic topic = (GPTopic)idHash[i];
                if (topic.RefCount < 1)
                {
                    idHash.RemoveAt(i);
                    // Also removes the name entry, so the freed name can be handed out again by
                    // GetUniqueName.
                    nameHash.Remove(topic.Name);
                    topic.Dispose();
                }
            }
        }

        /// <summary>
        /// Swaps every invalid file-name character for an underscore before the name is made
        /// unique, so "a/b" becomes "a_b".
        /// </summary>
        public string GetUniqueTopicName(string aHeader)
        {
            char[] invalidFilenameChars = Path.GetInvalidFileNameChars();
            for (int n = 0; n < invalidFilenameChars.Length; n++)
            {
                aHeader = aHeader.Replace(invalidFilenameChars[n], '_');
            }
            return GetUniqueName(aHeader);
        }
        public string GetUniqueTopicName()
        {
            return GetUniqueName("Topic");
        }
        /// <summary>
        /// Tries the base name, then adds a counter from 1 upward. If "Topic" and "Topic 1" are
        /// taken, it returns "Topic 2".
        /// </summary>
        private string GetUniqueName(string aName)
        {
            int count = 1;
            string name = aName;
            while ((GPTopic)nameHash[name] != null)
            {
                name = aName + " " + count;
                count++;
            }
            aName = name;
            return aName;
        }

        public bool IsNameUnique(string aName)
        {
            return (GPTopic)nameHash[aName] == null;
        }
        /// <summary>
        /// Moves only the name-index entry. The Id index and the topic's own Name are not changed
        /// here.
        /// </summary>
        public void RenameTopic(string oldName, string newName)
        {
            GPTopic aTopic = (GPTopic)nameHash[oldName];
            nameHash.Remove(oldName);
            nameHash[newName] = aTopic;
        }

        /// <summary>
        /// Returns a copy sorted by name, which may still hold unreferenced topics if Rescan has
        /// not run.
        /// </summary>
        public GPTopicArray GetTopics()
        {
            GPTopicArray topics = new GPTopicArray();
            for(int i=0;i<idHash.Count;i++)
            {
                GPTopicBase topic = (GPTopicBase)idHash[i];
                topics.Add(topic);
            }
            topics.SortByName();
            return topics;
        }

    }
}
