// Stand-in for ComponentSpace.Saml2.Metadata.SingleLogoutService (not served by NuGet): the md:SingleLogoutService endpoint.
namespace ComponentSpace.Saml2.Metadata
{
    public class SingleLogoutService : EndpointType
    {
    }
}
