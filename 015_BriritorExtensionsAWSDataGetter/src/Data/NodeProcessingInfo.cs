namespace Briritor.Extensions.AWSDataGetter.Data
{
    /// <summary>
    /// How one node of a saved service response is to be processed when the response file is
    /// reduced; a ResponseXmlFileInfo holds a list of them.
    /// </summary>
    public class NodeProcessingInfo
    {
    }
}
