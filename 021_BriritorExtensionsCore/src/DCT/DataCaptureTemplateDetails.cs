using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// One detail (class ALFA_DCT_DETAILS) of a data capture template: a captured column with
    /// its property, type and options.
    /// </summary>
    public partial class DataCaptureTemplateDetails
    {
        public string RefStr { get; set; }
        public AlfaReference Reference { get; set; }

        /// <summary>The column name (the property name, or a generated name).</summary>
        public string Name { get; set; }
        public string Caption { get; set; }

        /// <summary>The reference string of the template the detail belongs to.</summary>
        public string DataCaptureTemplate { get; set; }

        public string EditHint { get; set; }
        public bool Mandatory { get; set; }
        public string Property { get; set; }
        public string PropertyDetails { get; set; }
        public SupportedPropertyType PropertyType { get; set; }
        public bool AllowAdhocCreation { get; set; }
        public AlfaReference ReferenceClassFilter { get; set; }
        public string ReferenceClassFilterType { get; set; }
        public string[] ReferenceClassStereotype { get; set; } = new string[0];
        public bool ReplaceOnLoad { get; set; }
        public int ColumnOrder { get; set; }
        public bool CustomProperty { get; set; }
        public PropertyGroup PropertyGroup { get; set; }
    }
}
