namespace PrideRen;

public partial interface IAlfaExplNode
{
    /// <summary>
    /// This node or the first node below it (depth first) whose id is anId; null when there is
    /// none.
    /// </summary>
    AlfaExplNode FindNodeById(string anId);
}
