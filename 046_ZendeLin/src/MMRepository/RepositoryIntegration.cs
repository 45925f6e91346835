/*
 * Maps the repository integration settings to XML for XmlSerializer. The root element carries an
 * Active flag, a RepositoryConfig attribute and a list of named configurations. Each
 * RepositoryConfig gives the repository type, repository and branch, a lock repository and lock
 * branch, user credentials and a working directory, all as attributes.
 */
using System.Xml.Serialization;

namespace ZendeLin.MMRepository
{
    [XmlRoot(Namespace = "", IsNullable = false)]
    [Serializable()]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class RepositoryIntegration
    {
        public const string XMLOBJECT = "RepositoryIntegration";

        public const string XmlTag = "RepositoryIntegration";

        [XmlArrayItem("RepositoryConfig", IsNullable = false)]
        public List<RepositoryConfig> Configurations
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "Active")]
        public bool Active { get; set; }

        [XmlAttribute(AttributeName = "RepositoryConfig")]
        public string Config
        {
            get;
            set;
        }
    }

    [XmlRoot(ElementName = "RepositoryConfig")]
    [Serializable()]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class RepositoryConfig
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "Type")]
        public RepositoryTypes Type { get; set; }
        [XmlAttribute(AttributeName = "Branch")]
        public string Branch { get; set; }
        [XmlAttribute(AttributeName = "Repository")]
        public string Repository { get; set; }
        [XmlAttribute(AttributeName = "LockBranch")]
        public string LockBranch { get; set; }
        [XmlAttribute(AttributeName = "LockRepository")]
        public string LockRepository { get; set; }

        [XmlAttribute(AttributeName = "UserName")]
        public string UserName { get; set; }

        [XmlAttribute(AttributeName = "UserPat")]
        public string UserPat { get; set; }

        [XmlAttribute(AttributeName = "WorkingDirectory")]
        public string WorkingDirectory { get; set; }
    }
}
