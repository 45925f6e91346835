using AlfaCore;
using MibeNor.Model.Response;

namespace PrideRen.Infrastructure
{
    /// <summary>
    /// Bundle swapped as a whole on reload; ModelSourceID holds the metamodel GUID it was built
    /// from.
    /// </summary>
    public class SharedModelSource
    {
        public AlfaModelSource ModelSource { get; init; }
        public string ModelSourceID { get; init; }
        public GuiSchemeModel SharedGuiSchemeModel { get; init; }
    }
}
