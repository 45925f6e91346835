/*
 * Contract for a node that exposes a settable Pasting flag.
 */
namespace AlfaCore
{
    public interface IGPCustomPasteNode
    {
        public bool Pasting { get; set; }
    }
}
