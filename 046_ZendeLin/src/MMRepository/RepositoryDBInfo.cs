/*
 * Holds the workspace, repository, branch and activation time as XML attributes of a root element
 * with no namespace, for XmlSerializer to read and write.
 */
using System.Xml.Serialization;

namespace ZendeLin.MMRepository
{
    [XmlRoot(Namespace = "", IsNullable = false)]
    [Serializable()]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class RepositoryDBInfo
    {
        [XmlAttribute(AttributeName = "Workspace")]
        public string Workspace { get; set; }
        [XmlAttribute(AttributeName = "Repository")]
        public string Repository { get; set; }
        [XmlAttribute(AttributeName = "ActivationTime")]
        public DateTime ActivationTime { get; set; }
        [XmlAttribute(AttributeName = "Branch")]
        public string Branch { get; set; }
    }
}
