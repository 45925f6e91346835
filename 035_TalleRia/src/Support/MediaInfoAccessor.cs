/*
 * Holds the client's media model, which ViewCompositionState exposes as ClientMedia.
 */
using MibeNor.Model.Request;

namespace TalleRia.Support
{
    public class MediaInfoAccessor
    {
        public ClientMediaModel Value { get; set; }
    }
}
