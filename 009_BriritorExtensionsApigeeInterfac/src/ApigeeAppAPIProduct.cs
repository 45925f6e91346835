using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// An API product an app's credentials give access to.
    /// </summary>
    public class ApigeeAppAPIProduct
    {
        public string ApiProductName { get; set; }
        public string AppId { get; set; }
        public string Status { get; set; }
    }
}
