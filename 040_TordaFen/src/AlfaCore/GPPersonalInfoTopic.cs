using System.Collections.Generic;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The personal info topic of a guide pages project: the user's personal page with its
    /// header, text and application links. A project has exactly one; it is stored in the topics
    /// container.
    /// </summary>
    public class GPPersonalInfoTopic : GPTopicBase
    {
        private List<GPPersonalInfoLink> links = new List<GPPersonalInfoLink>();

        public GPPersonalInfoTopic(GPProject aProject) : base(aProject)
        {
        }

        public override GPDesignerNodeType Type
        {
            get { return GPDesignerNodeType.PersTopic; }
        }

        public override string GetInitialTopicHeader()
        {
            return Tr.Translate("Personal information");
        }

        protected override string GetInitialName()
        {
            return "PersonalInfo";
        }

        /// <summary>
        /// Texts of the personal-info links (assignments, Teams meetings, workflows, collaborations)
        /// that replace the standard ones; "{count}" stands for the counter. "" keeps the standard text.
        /// </summary>
        public string CustomStringAssignments { get; set; } = "";
        public string CustomStringMSTeamMeeting { get; set; } = "";
        public string CustomStringWorkflows { get; set; } = "";
        public string CustomStringCollaborations { get; set; } = "";

        public List<GPPersonalInfoLink> Links
        {
            get { return links; }
        }

        public GPPersonalInfoLink AddLink()
        {
            GPPersonalInfoLink link = new GPPersonalInfoLink(project);
            links.Add(link);
            return link;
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
            xmlWriter.WriteAttributeString("customStringAssignments", CustomStringAssignments);
            xmlWriter.WriteAttributeString("customStringMSTeamMeeting", CustomStringMSTeamMeeting);
            xmlWriter.WriteAttributeString("customStringWorkflows", CustomStringWorkflows);
            xmlWriter.WriteAttributeString("customStringCollaborations", CustomStringCollaborations);
        }

        protected override void WriteXmlContent(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlContent(xmlWriter);
            for (int i = 0; i < links.Count; i++)
                links[i].WriteXml(xmlWriter);
        }

        protected override void ReadXmlAttributes(XmlTextReader xmlReader)
        {
            base.ReadXmlAttributes(xmlReader);
            ReadBaseTopicXmlAttributes(xmlReader);
            CustomStringAssignments = GetXmlAttributeString(xmlReader, "customStringAssignments");
            CustomStringMSTeamMeeting = GetXmlAttributeString(xmlReader, "customStringMSTeamMeeting");
            CustomStringWorkflows = GetXmlAttributeString(xmlReader, "customStringWorkflows");
            CustomStringCollaborations = GetXmlAttributeString(xmlReader, "customStringCollaborations");
        }

        public override void ReadXmlContents(XmlTextReader xmlReader)
        {
            links.Clear();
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
                    if (GetNodeTypeFromString(xmlReader.Name) == GPDesignerNodeType.AppLink)
                        AddLink().ReadXml(xmlReader);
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
