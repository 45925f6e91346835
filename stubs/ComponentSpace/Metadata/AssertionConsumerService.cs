// Stand-in for ComponentSpace.Saml2.Metadata.AssertionConsumerService (not served by NuGet): the
// md:AssertionConsumerService indexed endpoint.
namespace ComponentSpace.Saml2.Metadata
{
    public class AssertionConsumerService : IndexedEndpointType
    {
    }
}
