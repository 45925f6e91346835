/*
 * Holds a settable model source reference with no other behavior.
 */
using AlfaCore;

namespace PrideRen.Infrastructure
{
    internal class DefaultUserSessionModelSourceAccessor : IUserSessionModelSourceAccessor
    {
        public AlfaModelSource UserModelSource { get; set; }
    }
}
