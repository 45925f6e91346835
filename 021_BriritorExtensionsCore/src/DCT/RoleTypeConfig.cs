/*
 * Plain settable data holder that keeps the role type both as text and as an AlfaReference, and a
 * second reference as both RefStr and Reference; nothing here keeps either pair in step.
 */
using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    public class RoleTypeConfig
    {
        public string ClassConfiguration { get; set; }
        public string RoleType { get; set; }
        public AlfaReference RoleTypeRef { get; set; }
        public bool PersonAvailable { get; set; }
        public bool PersonPlurality        { get; set; }
        public bool OrgaUnitAvailable   { get; set; }
        public bool OrgaUnitPlurality    { get; set; }
        public string RefStr { get; set; }
        public AlfaReference Reference { get; set; }
        public string Role { get; set; }
        public bool Customer { get; set; }  
    }
}
