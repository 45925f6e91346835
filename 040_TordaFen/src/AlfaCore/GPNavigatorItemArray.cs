namespace AlfaCore
{
    /// <summary>
    /// The entries of a navigator or a navigator item: navigator items and navigator application links.
    /// </summary>
    public class GPNavigatorItemArray : GPDesignerNodeArray
    {
    }
}
