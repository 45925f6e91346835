namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    public partial class IssueFieldMeta
    {
        /// <summary>
        /// Name of the configured data type the field maps to.
        /// </summary>
        public string DefinedDataTypeName { get; set; }

        /// <summary>
        /// Caption of the field's data type definition, shown to the user.
        /// </summary>
        public string FieldDataTypeCaption { get; set; }

        /// <summary>
        /// Repository data types that may be mapped to the field.
        /// </summary>
        public string CompatibleAlfaDataTypes { get; set; }
    }
}
