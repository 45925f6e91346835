namespace TalleRia.Models.ClientContentModels.DxToolbar
{
    public class ToolbarItemTextClientModel : ToolbarItemBaseClientModel
    {
        /// <summary>
        /// No widget is named, so the item shows Text as it is.
        /// </summary>
        public override string Widget => null;

        public string Text { get; set; }
    }
}
