using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// An API product an app's credentials give access to.
    /// The connection it was read through is set on the ConnectionInfo members.
    /// </summary>
    public class ApigeeAppAPIProduct : ConnectionInfo
    {
        public string ApiProductName { get; set; }
        public string AppId { get; set; }
        public string Status { get; set; }
    }
}
