namespace PrideRen;

public partial interface IAlfaExplNode
{
    /// <summary>Whether the node's children are built (AlfaExplNode.IsBuild).</summary>
    bool IsBuild { get; set; }
}
