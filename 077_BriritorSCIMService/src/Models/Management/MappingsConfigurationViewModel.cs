/*
 * Gathers every user-property mapping that the management form edits into one object, with one
 * member per SCIM attribute, together with the code that accompanies a save.
 */
namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>
    /// The user property mappings of the management page, each under its SCIM property name, and
    /// the authenticator code that confirms a change.
    /// </summary>
    public class MappingsConfigurationViewModel
    {
        /// <summary>
        /// Empty until the form posts a code; it is never filled from the stored settings.
        /// </summary>
        public string MfaCode { get; set; } = "";
        /// <summary>
        /// Each mapping starts as a new instance. Views and the model binder therefore find a
        /// non-null object even when a posted form leaves that mapping out.
        /// </summary>
        public Active Active { get; set; } = new Active();
        public DisplayName DisplayName { get; set; } = new DisplayName();
        public UserType UserType { get; set; } = new UserType();
        public Title Title { get; set; } = new Title();
        /// <summary>
        /// This is the only member whose type adds fields of its own: CompareTo and
        /// ReplaceWithValue. Every other mapping type carries only the fields of MappingViewModel.
        /// </summary>
        public Manager Manager { get; set; } = new Manager();
        public CostCenter CostCenter { get; set; } = new CostCenter();
        public Department Department { get; set; } = new Department();
        public Division Division { get; set; } = new Division();
        public EmployeeNumber EmployeeNumber { get; set; } = new EmployeeNumber();
        public Organization Organization { get; set; } = new Organization();
        public AddressCountry AddressCountry { get; set; } = new AddressCountry();
        public AddressPostalCode AddressPostalCode { get; set; } = new AddressPostalCode();
        public AddressLocality AddressLocality { get; set; } = new AddressLocality();
        public AddressRegion AddressRegion { get; set; } = new AddressRegion();
        public AddressStreet AddressStreet { get; set; } = new AddressStreet();
        public AddressFormatted AddressFormatted { get; set; } = new AddressFormatted();
        public PhoneNumber PhoneNumber { get; set; } = new PhoneNumber();
    }
}
