/*
 * Response part pairing an id with the in-place editor model for it.
 */
using MibeNor.Model.Response;

namespace MibeNor.Model.Response.AlfaControlModels.InplaceEditing
{
    public class InplaceEditFieldEditorCommandResponseModel : ResponseModelPart
    {
        public string ID { get; set; }
        public InplaceEditFieldEditorModel Editor { get; set; }
    }
}
