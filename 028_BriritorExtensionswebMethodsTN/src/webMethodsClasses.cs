using Newtonsoft.Json;
using System;
using System.Collections.Generic;
#pragma warning disable IDE1006 // Naming Styles

namespace Briritor.Extensions.webMethodsTN
{
    public class Corporate
    {
        [Newtonsoft.Json.JsonProperty("PartnerID")]
        public string PartnerID { get; set; }
        [Newtonsoft.Json.JsonProperty("CorporationName")]
        public string CorporationName { get; set; }
        /// <summary>
        /// Many Corporate fields are typed object, so Newtonsoft.Json keeps whatever JSON arrives
        /// there without a conversion failure: a string, a number, an object as JObject, an array
        /// as JArray, or null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("OrgUnitName")]
        public object OrgUnitName { get; set; }
        [Newtonsoft.Json.JsonProperty("Status")]
        public string Status { get; set; }
        [Newtonsoft.Json.JsonProperty("Type")]
        public string Type { get; set; }
        [Newtonsoft.Json.JsonProperty("Self")]
        public string Self { get; set; }
        [Newtonsoft.Json.JsonProperty("Deleted")]
        public string Deleted { get; set; }
        [Newtonsoft.Json.JsonProperty("TNVersion")]
        public string TNVersion { get; set; }
        [Newtonsoft.Json.JsonProperty("Certificate")]
        public object Certificate { get; set; }
        [Newtonsoft.Json.JsonProperty("CACertificate")]
        public object CACertificate { get; set; }
        [Newtonsoft.Json.JsonProperty("PrivateKey")]
        public object PrivateKey { get; set; }
        [Newtonsoft.Json.JsonProperty("RemoteStatus")]
        public object RemoteStatus { get; set; }
        [Newtonsoft.Json.JsonProperty("PreferredProtocol")]
        public string PreferredProtocol { get; set; }
        /// <summary>
        /// PollingFrequency is a float, and DeliveryRetryWait and RetryFactor are ints, unlike the
        /// string fields around them. A missing key leaves 0, a JSON null fails deserialization,
        /// and a numeric string such as "3" is parsed into the number.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("PollingFrequency")]
        public float PollingFrequency { get; set; }
        /// <summary>
        /// DeliveryMaxRetries is a string, unlike the neighbouring retry settings, so a JSON number
        /// here is read as its text.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("DeliveryMaxRetries")]
        public string DeliveryMaxRetries { get; set; }
        [Newtonsoft.Json.JsonProperty("DeliveryRetryWait")]
        public int DeliveryRetryWait { get; set; }
        [Newtonsoft.Json.JsonProperty("PollingProtocol")]
        public object PollingProtocol { get; set; }
        [Newtonsoft.Json.JsonProperty("B2BcomMember")]
        public string B2BcomMember { get; set; }
        [Newtonsoft.Json.JsonProperty("RetryFactor")]
        public int RetryFactor { get; set; }
        [Newtonsoft.Json.JsonProperty("DeliveryQueue")]
        public object DeliveryQueue { get; set; }
        /// <summary>
        /// The JSON key "Company Logo" contains a space, which a property name cannot, so the
        /// attribute binds it to Company_Logo.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Company Logo")]
        public object Company_Logo { get; set; }
        /// <summary>
        /// Address is typed object here, so on reading it stays a raw JSON token rather than
        /// becoming an Address instance. With NullValueHandling.Ignore, a null Address is left out
        /// of written JSON, and a JSON null leaves the property unset.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Address", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object Address { get; set; }
        [Newtonsoft.Json.JsonProperty("PreferredLocale")]
        public object PreferredLocale { get; set; }
        [Newtonsoft.Json.JsonProperty("RoutingOff")]
        public string RoutingOff { get; set; }
        [Newtonsoft.Json.JsonProperty("Substatus")]
        public object Substatus { get; set; }
    }
    public class Address
    {
        [Newtonsoft.Json.JsonProperty("AddressID")]
        public string AddressID { get; set; }
        /// <summary>
        /// PartnerID is object in Address but string in the other records, so a null or non-string
        /// value here is kept as read.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("PartnerID")]
        public object PartnerID { get; set; }
        [Newtonsoft.Json.JsonProperty("ContactID")]
        public string ContactID { get; set; }
        [Newtonsoft.Json.JsonProperty("AddressLine1")]
        public string AddressLine1 { get; set; }
        [Newtonsoft.Json.JsonProperty("AddressLine2")]
        public string AddressLine2 { get; set; }
        [Newtonsoft.Json.JsonProperty("AddressLine3")]
        public string AddressLine3 { get; set; }
        [Newtonsoft.Json.JsonProperty("City")]
        public string City { get; set; }
        [Newtonsoft.Json.JsonProperty("State_Province")]
        public string State_Province { get; set; }
        [Newtonsoft.Json.JsonProperty("Zip_PostalCode")]
        public string Zip_PostalCode { get; set; }
        [Newtonsoft.Json.JsonProperty("Country")]
        public string Country { get; set; }
        [Newtonsoft.Json.JsonProperty("SequenceNumber")]
        public string SequenceNumber { get; set; }
    }
    public class Contact
    {
        [Newtonsoft.Json.JsonProperty("PartnerID")]
        public string PartnerID { get; set; }
        [Newtonsoft.Json.JsonProperty("ContactID")]
        public string ContactID { get; set; }
        [Newtonsoft.Json.JsonProperty("GivenName")]
        public string GivenName { get; set; }
        [Newtonsoft.Json.JsonProperty("Surname")]
        public string Surname { get; set; }
        [Newtonsoft.Json.JsonProperty("SequenceNumber")]
        public string SequenceNumber { get; set; }
        [Newtonsoft.Json.JsonProperty("Type")]
        public string Type { get; set; }
        [Newtonsoft.Json.JsonProperty("Role")]
        public string Role { get; set; }
        [Newtonsoft.Json.JsonProperty("EmailAddress")]
        public string EmailAddress { get; set; }
        [Newtonsoft.Json.JsonProperty("TelNumber")]
        public string TelNumber { get; set; }
        [Newtonsoft.Json.JsonProperty("TelExtension")]
        public string TelExtension { get; set; }
        [Newtonsoft.Json.JsonProperty("FaxNumber")]
        public string FaxNumber { get; set; }
        [Newtonsoft.Json.JsonProperty("PagerNumber")]
        public string PagerNumber { get; set; }
        /// <summary>
        /// This property uses the typed Address class above, so its fields are deserialized into
        /// properties. NullValueHandling.Ignore drops the key from output when it is null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Address", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Address Address { get; set; }
        [Newtonsoft.Json.JsonProperty("TypeName")]
        public object TypeName { get; set; }
    }
    public class Delivery
    {
        [Newtonsoft.Json.JsonProperty("PartnerID")]
        public string PartnerID { get; set; }
        [Newtonsoft.Json.JsonProperty("Protocol")]
        public string Protocol { get; set; }
        [Newtonsoft.Json.JsonProperty("PrimaryAddr")]
        public string PrimaryAddr { get; set; }
        [Newtonsoft.Json.JsonProperty("Host")]
        public string Host { get; set; }
        [Newtonsoft.Json.JsonProperty("Port")]
        public string Port { get; set; }
        [Newtonsoft.Json.JsonProperty("Location")]
        public string Location { get; set; }
        [Newtonsoft.Json.JsonProperty("UserName")]
        public string UserName { get; set; }
        [Newtonsoft.Json.JsonProperty("Password")]
        public string Password { get; set; }
        [Newtonsoft.Json.JsonProperty("CustomData")]
        public object CustomData { get; set; }
        [Newtonsoft.Json.JsonProperty("DestinationID")]
        public string DestinationID { get; set; }
        [Newtonsoft.Json.JsonProperty("NativeProtocol")]
        public object NativeProtocol { get; set; }
        [Newtonsoft.Json.JsonProperty("CustomDataString")]
        public object CustomDataString { get; set; }
        [Newtonsoft.Json.JsonProperty("B2BInterface")]
        public object B2BInterface { get; set; }
        [Newtonsoft.Json.JsonProperty("B2BService")]
        public object B2BService { get; set; }
    }
    public class ID
    {
        [Newtonsoft.Json.JsonProperty("ExternalID")]
        public string ExternalID { get; set; }
        /// <summary>
        /// IDType is an int, so its JSON value must be a number or a numeric string, and a null
        /// fails deserialization.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("IDType")]
        public int IDType { get; set; }
        [Newtonsoft.Json.JsonProperty("InternalID")]
        public string InternalID { get; set; }
        [Newtonsoft.Json.JsonProperty("SequenceNumber")]
        public string SequenceNumber { get; set; }
        [Newtonsoft.Json.JsonProperty("PartnerIDID")]
        public string PartnerIDID { get; set; }
        [Newtonsoft.Json.JsonProperty("IDTypeName")]
        public object IDTypeName { get; set; }
    }
    /// <summary>
    /// The Contact, Delivery and ID lists use NullValueHandling.Ignore, so a profile written out
    /// without one of them omits that key. ProfileGroups, ProfileGroupNames and Users are written
    /// as null when unset.
    /// </summary>
    public class PartnerProfile : ConnectionInfo
    {
        [Newtonsoft.Json.JsonProperty("Corporate")]
        public Corporate Corporate { get; set; }
        [Newtonsoft.Json.JsonProperty("Contact", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public List<Contact> Contact { get; set; }
        [Newtonsoft.Json.JsonProperty("Delivery", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public List<Delivery> Delivery { get; set; }
        [Newtonsoft.Json.JsonProperty("ID", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public List<ID> ID { get; set; }
        [Newtonsoft.Json.JsonProperty("ProfileGroups")]
        public List<string> ProfileGroups { get; set; }
        [Newtonsoft.Json.JsonProperty("ProfileGroupNames")]
        public List<string> ProfileGroupNames { get; set; }
        [Newtonsoft.Json.JsonProperty("Users")]
        public List<string> Users { get; set; }
    }
    /// <summary>
    /// Outer wrapper whose PartnerProfiles list holds every profile of one JSON document. The list
    /// stays null when the key is absent.
    /// </summary>
    public class Profile
    {
        [Newtonsoft.Json.JsonProperty("PartnerProfiles")]
        public List<PartnerProfile> PartnerProfiles { get; set; }
    }
}
