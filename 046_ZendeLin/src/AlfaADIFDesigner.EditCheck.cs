namespace ZendeLin
{
    public partial class AlfaADIFDesigner
    {
        /// <summary>
        /// Result of the last cut, delete or paste check on the selected node. Each check sets it
        /// to true first and then narrows it by the rights of the node's object, entry or scheme.
        /// </summary>
        private bool bEnabled;
    }
}
