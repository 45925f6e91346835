/*
 * Declares one read-write UserModelSource property of type AlfaModelSource.
 */
using AlfaCore;

namespace PrideRen.Infrastructure
{
    public interface IUserSessionModelSourceAccessor
    {
        AlfaModelSource UserModelSource
        {
            get;
            set;
        }
    }
}
