/*
 * Enumerates the classes of the model as a sequence.
 */
using System.Collections.Generic;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IAlfaClassesEnumeratorService
    {
        public IEnumerable<AlfaClass> EnumerateClasses();
    }
}
