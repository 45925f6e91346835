/*
 * XmlSerializer targets for the organization and user sections of a connection, including user
 * synchronization settings, filter values and the attribute-to-property mappings they share. The
 * only logic is the pair of Find methods on OrganizationMapping and UserMapping, which split an
 * attribute mapping list by its identifier flag.
 */
using QuanoLix;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Briritor.Extensions.CentraSiteInterface
{
    public class OrganizationMapping
    {
        [XmlAttribute]
        public bool CreateMissingOrganizationInBriritor;

        [XmlAttribute]
        public string BriritorOrganizationStereotype;

        [XmlAttribute]
        public string BriritorParentOrganization;
        /// <summary>
        /// Has no serialization attribute, so XmlSerializer treats it as a child element named
        /// BriritorParentOrganizationRef, separate from the string attribute above.
        /// </summary>
        public AlfaReference BriritorParentOrganizationRef;

        [XmlElement]
        public List<AttributeMapping> AttributeMapping { get; set; }
        
        public List<AttributeMapping> FindIdentifierAttributeMapping()
        {
            // Expects AttributeMapping to be set; each call filters the whole list into a new one.
            // Example: of three mappings where one has IsIdentifier="true", this returns one and
            // FindNonIdentifierAttributeMapping returns two.
            return AttributeMapping.Where(s => s.IsIdentifier == true).ToList();
        }
        public List<AttributeMapping> FindNonIdentifierAttributeMapping()
        {
            return AttributeMapping.Where(s => s.IsIdentifier == false).ToList();
        }
    }

    public class UserMapping
    {
        [XmlElement]
        public BriritorUserSynchronization BriritorUserSynchronization { get; set; }

        [XmlElement]
        public CentraSiteUserSynchronization CentraSiteUserSynchronization { get; set; }
        
        [XmlElement]
        public List<AttributeMapping> AttributeMapping { get; set; }

        [XmlAttribute]
        public string IgnoredDomainNames;

        public List<AttributeMapping> FindIdentifierAttributeMapping()
        {
            // Same split as on OrganizationMapping, applied to the user attribute mappings;
            // together the two results hold every entry exactly once.
            return AttributeMapping.Where(s => s.IsIdentifier == true).ToList();
        }
        public List<AttributeMapping> FindNonIdentifierAttributeMapping()
        {
            return AttributeMapping.Where(s => s.IsIdentifier == false).ToList();
        }
    }

    public class BriritorUserSynchronization
    {
        [XmlAttribute("CreateMissingUserInCentraSite")]
        public bool CreateMissingUserInCentraSite;

        [XmlAttribute("MaxRecordCount")]
        public int MaxRecordCount;

        [XmlAttribute("UserFilterProperty")]
        public string UserFilterProperty;
        public string UserFilterPropertyTechName;

        [XmlElement("UserFilterPropertyValues")]
        public UserFilterPropertyValues UserFilterPropertyValues;
    }

    public class UserFilterPropertyValues
    {
        /// <summary>
        /// This is a string here, while the same-named attribute on BriritorUserSynchronization is a
        /// bool.
        /// </summary>
        [XmlAttribute("CreateMissingUserInCentraSite")]
        public string CreateMissingUserInCentraSite;

        /// <summary>
        /// Each Value child element becomes one string, in document order.
        /// </summary>
        [XmlElement("Value")]
        public List<string> Value;
    }

    public class CentraSiteUserSynchronization
    {
        [XmlAttribute("CreateMissingUserInBriritor")]
        public bool CreateMissingUserInBriritor;

        [XmlAttribute("MaxRecordCount")]
        public int MaxRecordCount;
        
        [XmlElement("UserPropertyValues")]
        public UserPropertyValues UserPropertyValues;
    }

    public class UserPropertyValues
    {
        [XmlElement("PropertyValue")]
        public List<PropertyValue> PropertyValue;
    }

    public class PropertyValue
    {
        [XmlAttribute("BriritorProperty")]
        public string BriritorProperty;
        public string BriritorPropertyTechName;
        
        [XmlAttribute("Value")]
        public string Value;
    }

    public class AttributeMapping
    {
        [XmlAttribute("CentraSiteAttribute")]
        public string CentraSiteAttribute;

        [XmlAttribute("BriritorProperty")]
        public string BriritorProperty;

        /// <summary>
        /// Omitting the attribute leaves false, so such a mapping lands in the non-identifier list.
        /// </summary>
        [XmlAttribute("IsIdentifier")]
        public bool IsIdentifier;

        /// <summary>
        /// This field and aType have no serialization attribute, so XmlSerializer maps them to
        /// child elements named after them.
        /// </summary>
        public string CentraSiteAttributeWithNamespace;
        public AlfaValueType aType;
    }
}
