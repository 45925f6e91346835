using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data
{
    /// <summary>
    /// Where the response of one service action is saved and how its XML is to be reduced: the
    /// raw response goes to the temp file, from which the node ResponseNodeToExtract (found at
    /// ResponseNodeDepth) is written to the service action file, under NewRootNodeName and with
    /// NodePrefix before node names that need it.
    /// </summary>
    public class ResponseXmlFileInfo
    {
        public string ServiceActionFileName { get; set; }

        public string ServiceTempFileName { get; set; }

        public string NewRootNodeName { get; set; }

        public string NodePrefix { get; set; }

        public string ResponseNodeToExtract { get; set; }

        public int ResponseNodeDepth { get; set; }

        public List<NodeProcessingInfo> NodesProcessingInfo { get; set; }
    }
}
