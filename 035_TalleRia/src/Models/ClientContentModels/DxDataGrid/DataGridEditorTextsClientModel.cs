/*
 * Texts the data grid shows for row and batch editing actions, the delete confirmation and
 * validation cancel. Every property starts null until it is set, since none has an initializer.
 */
namespace TalleRia.Models.ClientContentModels.DxDataGrid
{
    public class DataGridEditorTextsClientModel
    {

        public string AddRow { get; set; }
        public string CancelAllChanges { get; set; }
        public string CancelRowChanges { get; set; }
        public string ConfirmDeleteMessage { get; set; }
        public string ConfirmDeleteTitle { get; set; }
        public string DeleteRow { get; set; }
        public string EditRow { get; set; }
        public string SaveAllChanges { get; set; }
        public string SaveRowChanges { get; set; }
        public string UndeleteRow { get; set; }
        public string ValidationCancelChanges { get; set; }

    }
}
