/*
 * FilteredACDL wraps a list of PipelineinDoc entries, each pairing a content string with a file
 * path.
 */
namespace Briritor.Extensions.webMethodsIS
{
    using System.Collections.Generic;
    public class PipelineinDoc
    {
        public string content { get; set; }
        public string filePath { get; set; }
    }

    public class FilteredACDL
    {
        public List<PipelineinDoc> pipelineinDoc { get; set; }
    }
}
