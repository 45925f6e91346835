namespace PrideRen
{
    /// <summary>
    /// A node of an explorer path, the node an explorer search starts from
    /// (AlfaPresentationExplorer.InitSearch). No caller reads any of its data yet.
    /// </summary>
    public class ExplorerPathNode
    {
    }
}
