/*
 * A collection of widespread changes that callers add to and take from.
 */
namespace AlfaCore.Infrastructure.WidspreadChanges
{
    public interface IWidespreadChangesCollection
    {
        bool TryTake(out WidspreadChangeBase changed);

        void Add(WidspreadChangeBase changed);
    }
}
