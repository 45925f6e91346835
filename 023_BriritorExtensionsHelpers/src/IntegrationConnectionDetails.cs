/*
 * Property names of the IntegrationConnectionDetails model class, used as column and value keys
 * when querying, reading and copying its records.
 */
namespace Briritor.Extensions.Helpers
{
    using QuanoLix;
    using AlfaCore;
    public class IntegrationConnectionDetails
    {
        public const string Name = "Name";
        public const string Value = "Value";
        public const string Type = "Type";
        public const string Group = "Group";
        public const string Owner = "Owner";
        public const string Base = "Base";
        public const string BelongsTo = "BelongsTo";
        public const string ConsistsOf = "ConsistsOf";
    }

}
