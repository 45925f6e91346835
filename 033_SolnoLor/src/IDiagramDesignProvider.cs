namespace SolnoLor
{
    /// <summary>
    /// Marks a content provider that hosts a diagram designer (diagram, diagram shape and
    /// workflow diagram designers). When a modal dialog closes on such a provider, the dialog is
    /// closed by script and the page is not rebuilt, so the diagram in the page keeps its state.
    /// </summary>
    public interface IDiagramDesignProvider
    {
    }
}
