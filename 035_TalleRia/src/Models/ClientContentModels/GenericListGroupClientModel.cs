namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// A group of a generic list (one group without key when the list is not grouped).
    /// </summary>
    public class GenericListGroupClientModel
    {
        public string? Key { get; set; }

        public IList<GenericListRowClientModel> Rows { get; set; }
    }
}
