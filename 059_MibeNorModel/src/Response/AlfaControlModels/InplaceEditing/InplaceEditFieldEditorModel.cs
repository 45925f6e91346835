/*
 * Abstract base for in-place editors; each subclass supplies its editor type string.
 */
namespace MibeNor.Model.Response.AlfaControlModels.InplaceEditing
{
    public abstract class InplaceEditFieldEditorModel
    {
        public abstract string EditorType { get; }
    }
}
