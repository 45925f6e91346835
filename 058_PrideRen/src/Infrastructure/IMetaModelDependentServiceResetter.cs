/*
 * Declares a single parameterless Reset call, which SolutionResettersCollection instantiates
 * implementers for.
 */
namespace PrideRen.Infrastructure
{
    public interface IMetaModelDependentServiceResetter
    {
        void Reset();
    }
}
