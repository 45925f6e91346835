/*
 * Names the fields of operation, organization, service and user records, plus a
 * database-connection setting, as string constants grouped one class per record kind. Each value
 * repeats its own identifier exactly, casing and underscores included. Renaming an identifier
 * therefore leaves the key text unchanged, but editing a value changes the key that every use of
 * it refers to.
 */
namespace Briritor.Extensions.CentraSiteInterface.Common
{
    public static class AlfaCentraSiteDBConnection
    {
        public const string Connection = "Connection";
    }

    public static class AlfaOperation
    {
        public const string Name = "Name";
        public const string Description = "Description";
        public const string ServiceRegistryID = "ServiceRegistryID";
        public const string Stereotype = "Stereotype";
    }

    public static class AlfaOrganization
    {
        public const string ServiceRegistryID = "ServiceRegistryID";
        public const string Name = "Name";
        public const string Description = "Description";
        public const string BelongsTo = "BelongsTo";
        public const string Stereotype = "Stereotype";
    }

    public static class AlfaService
    {
        public const string Name = "Name";
        public const string ID = "ID";
        public const string Description = "Description";
        public const string Status = "Status";
        public const string TargetNamespace = "TargetNamespace";
        public const string Version = "Version";
        public const string SR_ServiceKey = "SR_ServiceKey";
        public const string Stereotype = "Stereotype";
        public const string ResponsibleOrganization = "ResponsibleOrganization";
        public const string CentraSite_DBConnection = "CentraSite_DBConnection";
    }

    public static class AlfaUser
    {
        public const string ServiceRegistryID = "ServiceRegistryID";
        /// <summary>
        /// Casing differs between keys in this class (USER_NAME and TECH_NAME against FirstName or
        /// EMail), so a case-sensitive lookup matches only the exact text given here.
        /// </summary>
        public const string USER_NAME = "USER_NAME";
        public const string FirstName = "FirstName";
        public const string Name = "Name";
        public const string OrgaUnitID = "OrgaUnitID";
        public const string EMail = "EMail";
        public const string TECH_NAME = "TECH_NAME";
    }
}
