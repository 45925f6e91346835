/*
 * Flat SCIM user record exchanged as JSON. The bare JsonProperty attributes keep the C# field
 * names as JSON keys, so these wire names are PascalCase, unlike ScimGroup's camelCase ones. The
 * keys of the ScimMappingUser default table match Active, DisplayName and the fields from UserType
 * to PhoneNumber. Email, the name parts, the identifiers, ManagerDisplayName, MobileNumber and
 * LastUpdate have no entry there.
 */
using Newtonsoft.Json;
using System;

namespace SolnoLor.Code.SCIM
{
    public class ScimUser
    {
        // Fields defined by SCIM Specification
        [JsonProperty]
        public string DisplayName = null;
        [JsonProperty]
        public string Email = null;
        [JsonProperty]
        public string FamilyName = null;
        [JsonProperty]
        public string GivenName = null;
        [JsonProperty]
        public string UserName = null;
        [JsonProperty]
        public string Identifier = null;

        // Fields defined by the customer ( used by Briritor or not )
        [JsonProperty]
        public bool Active;
        [JsonProperty]
        public string ExternalIdentifier;
        [JsonProperty]
        public string UserType;
        [JsonProperty]
        public string Title;
        /// <summary>
        /// Manager is the field the default mapping treats as a reference, compared against
        /// EmployeeNumber.
        /// </summary>
        [JsonProperty]
        public string Manager;
        [JsonProperty]
        public string ManagerDisplayName;
        [JsonProperty]
        public string CostCenter;
        [JsonProperty]
        public string Department;
        [JsonProperty]
        public string Division;
        [JsonProperty]
        public string EmployeeNumber;
        [JsonProperty]
        public string Organization;
        [JsonProperty]
        public string AddressCountry;
        [JsonProperty]
        public string AddressPostalCode;
        [JsonProperty]
        public string AddressLocality;
        [JsonProperty]
        public string AddressRegion;
        [JsonProperty]
        public string AddressStreet;
        [JsonProperty]
        public string AddressFormatted;
        [JsonProperty]
        public string PhoneNumber;
        [JsonProperty]
        public string MobileNumber;

        /// <summary>
        /// LastUpdate defaults to DateTime.MinValue and Active to false when the JSON omits them,
        /// since value-type fields cannot be null.
        /// </summary>
        [JsonProperty]
        public DateTime LastUpdate;
    }
}
