namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// A column of a runtime template: its name and property type, and for references and roles
    /// the referenced class, its stereotype and the role type.
    /// </summary>
    public class RDCTPropertyInfo
    {
        public string Name { get; set; }

        public SupportedPropertyType PropertyType { get; set; }

        public string RefClass { get; set; }

        public string RefClassSterteotype { get; set; }

        public string RoleType { get; set; }
    }
}
