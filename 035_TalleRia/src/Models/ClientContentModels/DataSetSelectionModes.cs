namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// How rows of a dataset can be selected; the names are the keys of the client's selection
    /// modes.
    /// </summary>
    public enum DataSetSelectionModes
    {
        None,
        Single,
        Multiple
    }
}
