using System;
using System.Xml.Serialization;

namespace Briritor.Extensions.APIPortalInterface
{
    /// <summary>
    /// Each extra proxy carries its own address and credentials, written as XML attributes with
    /// these exact names.
    /// </summary>
    [XmlRoot(ElementName = "AdditionalProxy")]
    public class AdditionalProxy
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "url")]
        public string Url { get; set; }
        [XmlAttribute(AttributeName = "user")]
        public string User { get; set; }
        [XmlAttribute(AttributeName = "password")]
        public string Password { get; set; }
        [XmlAttribute(AttributeName = "domain")]
        public string Domain { get; set; }
    }

    [XmlRoot(ElementName = "AdditionalProxies")]
    public class AdditionalProxies
    {
        /// <summary>
        /// Every AdditionalProxy element is bound to AdditionalProxyItems; AdditionalProxy returns
        /// the last of them.
        /// </summary>
        [XmlIgnore]
        public AdditionalProxy AdditionalProxy
        {
            get { return AdditionalProxyItems != null && AdditionalProxyItems.Length > 0 ? AdditionalProxyItems[AdditionalProxyItems.Length - 1] : null; }
            set { AdditionalProxyItems = value == null ? null : new[] { value }; }
        }
        [XmlElement(ElementName = "AdditionalProxy")]
        public AdditionalProxy[] AdditionalProxyItems { get; set; }
    }

    /// <summary>
    /// Proxy settings read from the import XML; attribute names are case-sensitive, so "url" must
    /// be written in lower case.
    /// </summary>
    [XmlRoot(ElementName = "Proxy")]
    public class Proxy
    {
        [XmlElement(ElementName = "AdditionalProxies")]
        public AdditionalProxies AdditionalProxies { get; set; }
        [XmlAttribute(AttributeName = "url")]
        public string Url { get; set; }
        [XmlAttribute(AttributeName = "user")]
        public string User { get; set; }
        [XmlAttribute(AttributeName = "password")]
        public string Password { get; set; }
        [XmlAttribute(AttributeName = "domain")]
        public string Domain { get; set; }
    }


    /// <summary>
    /// Root element of one import definition; Type selects which entity kind is read and
    /// FilterGroup narrows which SOAP/APIs are taken.
    /// </summary>
    [XmlRoot(ElementName = "Import")]
    public class Import
    {
        /// <summary>
        /// Import the Apis
        /// </summary>
        public const string API = "API";
        /// <summary>
        /// Import the Event entities
        /// </summary>
        public const string EVENT = "EVENT";
        /// <summary>
        /// Import the Package entities
        /// </summary>
        public const string PACKAGE = "PACKAGE";
        /// <summary>
        /// Import the Plan entities
        /// </summary>
        public const string PLAN = "PLAN";
        /// <summary>
        /// Import the Provider entities
        /// </summary>
        public const string PROVIDER = "PROVIDER";

        /// <summary>
        /// A group of filters. A filter group optionally contains filters and additional filter groups.  Within the list of filters, the filters are joined based on logical OR operator. Between the filters and filter groups, the items are joined based on logical AND operator. 
        /// This child entity of the ImportResource is used to specify from which subset of SOAP/API, a subset of SOAP/APIs can be imported. 
        /// The filters are provided based on the SOAP/API attributes. 
        /// A group of filters contains a list of filters - which are defined as the XML elements 'Filter'. 
        /// This XML element 'Filter' contains two XML attributes namely 'Attribute' and 'Value'. 
        /// The XML attribute 'Attribute' can hold the following values to specify the SOAP/API Attributes based on which the SOAP/APIs can be imported. 
        /// SOAPAPIName - The attribute "Value" must contain the SOAP/API Names based on which the SOAP/APIs should be considered for the import. 
        /// More than one SOAP/API Name can be provided by separating them with a comma delimiter in the XML attribute "Value". 
        /// For example, if the "Attribute" is "SOAPAPIName" and the "Value" is "ABC, XYZ", "SOAP/APIs in API Gateway whose names start with "ABC" or "XYZ"  is considered for the import. 
        /// Keep in mind that the Soap/Api Name is used for the filter based on a 'Startswith' matching.
        /// ExternalKey - The attribute "Value" must contain the unique ExternalKeys assigned to the SOAP/APIs based on which the SOAP/APIs should be considered for import. 
        /// The ExternalKeys of the SOAP/APIs can be found under the 'Advanced' section within the properties window of the corresponding SOAP/APIs in API Gateway. 
        /// More than one ExternalKey can be provided by separating them with a comma delimiter in the XML attribute "Value". 
        /// For example, if the "Attribute" is "ExternalKey" and the "Value" is "APIId-12345, APIId-850", SOAP/APIs in Api Gateway whose ExternalKeys are "APIId-12345" or "APIId-850"  are considered for the import. 
        /// SOAPAPIStatus - The attribute "Value" must contain the Status of the SOAP/APIs based on which the SOAP/APIs should be considered for import. 
        /// Multiple SOAPAPI Statuses can be provided by separating them with a comma delimiter in the XML attribute "Value". 
        /// Please keep in mind that the statuses need to be proper. If you have a WebAPI Status as "Published", SOAP/APIs with "Unpublished" status will not be considered for import. 
        /// CustomFilterId,  CustomFilterValue -  These attribute values are provided to filter the SOAP/APIs with respect to any external reference (ex: Hostedon.APIHOST, Sponsor.Name, Owner.Name). 
        /// The standard custom filters provided by the  'ITPPortal' are "ITPortalPublicationId", "ITPortalPublicationName", and "ITPortalPresenceDivision". 
        /// However, "Abstract Interface Based  Filtering" can be used in the HOST Connection to extend the custom filters.
        /// </summary>
        [XmlElement(ElementName = "FilterGroup")]
        public FilterGroup FilterGroup { get; set; }

        /// <summary>
        /// Can be API Event Package Plan Provider 
        /// </summary>
        [XmlAttribute(AttributeName = "Type")]
        public string Type { get; set; }
    }
}
