namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// A role column of a template: the role holder's class ("Person" or "OrgaUnit"), its
    /// stereotype (empty for the class itself) and the role type.
    /// </summary>
    public class RoleInfo
    {
        public string RefClass { get; set; }

        public string RefClassSterteotype { get; set; }

        public string RoleType { get; set; }
    }
}
