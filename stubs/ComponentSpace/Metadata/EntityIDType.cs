// Stand-in for ComponentSpace.Saml2.Metadata.EntityIDType (not served by NuGet): the entityID URI.
namespace ComponentSpace.Saml2.Metadata
{
    public class EntityIDType
    {
        public string Uri { get; set; }

        public override string ToString()
        {
            return Uri;
        }
    }
}
