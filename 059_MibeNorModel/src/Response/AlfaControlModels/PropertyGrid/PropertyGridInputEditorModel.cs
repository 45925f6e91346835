/*
 * Input editor of type "input", whose untyped value may hold any object.
 */
namespace MibeNor.Model.Response.AlfaControlModels.PropertyGrid
{
    public class PropertyGridInputEditorModel : PropertyGridInlineEditorModel
    {
        public override string EditorType => "input";
        public object Value { get; set; }
    }
}
