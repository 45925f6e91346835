/*
 * GenerateList wraps a list of AcdlPipeLineInList entries, each holding a file name and a file
 * size as text.
 */
namespace Briritor.Extensions.webMethodsIS
{
    using System.Collections.Generic;

    public class AcdlPipeLineInList
    {
        public string fileName { get; set; }
        public string fileSize { get; set; }
    }

    public class GenerateList
    {
        public List<AcdlPipeLineInList> acdlPipeLineInList { get; set; }
    }
}
