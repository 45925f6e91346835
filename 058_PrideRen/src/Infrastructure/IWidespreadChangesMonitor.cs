/*
 * Declares a single parameterless change check that returns nothing.
 */
namespace PrideRen.Infrastructure
{
    public interface IWidespreadChangesMonitor
    {
        void ExamineChanges();
    }
}
