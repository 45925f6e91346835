namespace MibeNor.Model.Response.TorlafenControlModels.PropertyGrid
{
    public class PropertyGridInputEditorModel : PropertyGridInlineEditorModel
    {
        public override string EditorType => "input";
        /// <summary>
        /// Untyped, so any kind of value can be sent to the input editor.
        /// </summary>
        public object Value { get; set; }
    }
}
