namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// A row of a generic list: its cells' controls and the text it is found by.
    /// </summary>
    public class GenericListRowClientModel
    {
        public string? Id { get; set; }

        public string? SearchString { get; set; }

        public bool Disabled { get; set; }

        public bool Draggable { get; set; }

        public IList<AlfaControlClientModelBase> Cells { get; set; }
    }
}
