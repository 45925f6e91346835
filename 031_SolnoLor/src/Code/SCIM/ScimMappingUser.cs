/*
 * Configuration that maps SCIM user properties to columns, serialized as a dictionary under the
 * JSON key BriritorMappings. Each PropertyConfig says whether the property is used, gives its
 * PropertyType (written as the enum name by StringEnumConverter) and the target column, and for
 * references adds the CompareTo and ReplaceWithValue settings. ScimMappingInitDefault fills in a
 * default table. EnabledProperty holds the same settings plus the property name, without the
 * Enabled flag or JSON attributes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using TalriVio.Models.Scim;

namespace SolnoLor.Code.SCIM
{
    public class ScimMappingUser
    {
        /// <summary>
        /// Starts as an empty dictionary, so nothing is mapped until ScimMappingInitDefault runs or
        /// a configuration is deserialized into it.
        /// </summary>
        [JsonProperty("BriritorMappings")]
        public Dictionary<string, PropertyConfig> Mapping { get; set; } = new Dictionary<string, PropertyConfig>();

        /// <summary>
        /// Replaces the whole dictionary, discarding any entries already present, with 17 entries
        /// whose keys are spelled like ScimUser fields. Only DisplayName, mapped to TECH_NAME, is
        /// enabled, so by default a single property is mapped.
        /// </summary>
        public void ScimMappingInitDefault()
        {
            // Manager is the only Reference entry and the only one that sets CompareTo, which
            // names the EmployeeNumber key of this same table.
            Mapping = new Dictionary<string, PropertyConfig>
            {
                { "Active", new PropertyConfig {Enabled=false, Type = PropertyType.Boolean, BriritorColumn = "ACTIVE"} },
                { "DisplayName", new PropertyConfig {Enabled=true, Type = PropertyType.String, BriritorColumn = "TECH_NAME"} },
                { "UserType",  new PropertyConfig {Enabled=false, Type = PropertyType.String, BriritorColumn = "USERTYPE"} },
                { "Title",  new PropertyConfig {Enabled=false, Type = PropertyType.String, BriritorColumn = "TITLE"} },
                { "Manager",  new PropertyConfig {Enabled=false, Type = PropertyType.Reference, BriritorColumn = "MANAGER", CompareTo = "EmployeeNumber", ReplaceWithValue ="REFSTR"} },
                { "CostCenter",  new PropertyConfig {Enabled=false, Type = PropertyType.String, BriritorColumn = "COSTCENTER"} },
                { "Department",  new PropertyConfig {Enabled=false, Type = PropertyType.String, BriritorColumn = "DEPARTMENT"} },
                { "Division",  new PropertyConfig {Enabled=false, Type = PropertyType.String, BriritorColumn = "DIVISION"} },
                { "EmployeeNumber",  new PropertyConfig {Enabled=false, Type = PropertyType.String, BriritorColumn = "EMPLOYEENUMBER"} },
                { "Organization",  new PropertyConfig {Enabled=false, Type = PropertyType.String, BriritorColumn = "ORGANIZATION"} },
                { "AddressCountry",  new PropertyConfig {Enabled=false, Type = PropertyType.String, BriritorColumn = "ADDRESSCOUNTRY"} },
                { "AddressPostalCode",  new PropertyConfig {Enabled=false, Type = PropertyType.String, BriritorColumn = "ADDRESSPOSTALCODE"} },
                { "AddressLocality",  new PropertyConfig {Enabled=false, Type = PropertyType.String, BriritorColumn = "ADDRESSLOCALITY"} },
                { "AddressRegion",  new PropertyConfig {Enabled=false, Type = PropertyType.String, BriritorColumn = "ADDRESSREGION"} },
                { "AddressStreet",  new PropertyConfig {Enabled=false, Type = PropertyType.String, BriritorColumn = "ADDRESSSTREET"} },
                { "AddressFormatted",  new PropertyConfig {Enabled=false, Type = PropertyType.String, BriritorColumn = "ADDRESSFORMATTED"} },
                { "PhoneNumber",  new PropertyConfig {Enabled=false, Type = PropertyType.String, BriritorColumn = "PHONENUMBER"}},
            };
        }
    }

    public class PropertyConfig
    {
        [JsonProperty("Enabled")]
        public bool Enabled { get; set; } = false;

        [JsonProperty("Type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PropertyType Type { get; set; } = PropertyType.String;

        [JsonProperty("BriritorColumn")]
        public string BriritorColumn { get; set; } = "";

        /// <summary>
        /// CompareTo and ReplaceWithValue default to null, and the default table sets them only for
        /// the reference entry.
        /// </summary>
        [JsonProperty("CompareTo")]
        public string CompareTo { get; set; } = null;

        [JsonProperty("ReplaceWithValue")]
        public string ReplaceWithValue { get; set; } = null;

    }

    public class EnabledProperty
    {
        public string Property { get; set; } = "";

        public PropertyType Type { get; set; } = PropertyType.String;

        public string BriritorColumn { get; set; } = "";

        public string CompareTo { get; set; } = null;

        public string ReplaceWithValue { get; set; } = null;

    }
}
