/*
 * Abstract base for property grid editors; each subclass returns its editor type string.
 */
namespace MibeNor.Model.Response.AlfaControlModels.PropertyGrid
{
    public abstract class PropertyGridInlineEditorModel
    {
        public abstract string EditorType { get; }
    }
}
