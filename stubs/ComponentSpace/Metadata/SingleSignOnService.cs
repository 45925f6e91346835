// Stand-in for ComponentSpace.Saml2.Metadata.SingleSignOnService (not served by NuGet): the md:SingleSignOnService endpoint.
namespace ComponentSpace.Saml2.Metadata
{
    public class SingleSignOnService : EndpointType
    {
    }
}
