using System.Collections.Generic;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// A class a reference column may point to, with the stereotypes of it that the column allows.
    /// </summary>
    public class AlfaClassInfo
    {
        public int ClassId { get; set; }

        public string ClassName { get; set; }

        public List<string> Stereotypes { get; set; } = new List<string>();
    }
}
