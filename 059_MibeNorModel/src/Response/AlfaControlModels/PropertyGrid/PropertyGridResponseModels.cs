/*
 * Response part pairing an id with a property grid editor, plus a validation result that adds a
 * caption.
 */
namespace MibeNor.Model.Response.AlfaControlModels.PropertyGrid
{
    public class PropertyGridCommandResponseModel : ResponseModelPart
    {
        public string ID { get; set; }
        public PropertyGridInlineEditorModel Editor { get; set; }
    }

    public class PropertyGridValidationResultModel : ValidationResultModel
    {
        public string Caption { get; set; }
    }
}
