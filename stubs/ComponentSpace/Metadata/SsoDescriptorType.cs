// Stand-in for ComponentSpace.Saml2.Metadata.SsoDescriptorType (not served by NuGet): the single
// logout endpoints that IdP and SP descriptors share.
using System.Collections.Generic;

namespace ComponentSpace.Saml2.Metadata
{
    public abstract class SsoDescriptorType : RoleDescriptorType
    {
        public IList<SingleLogoutService> SingleLogoutServices { get; set; } = new List<SingleLogoutService>();
    }
}
