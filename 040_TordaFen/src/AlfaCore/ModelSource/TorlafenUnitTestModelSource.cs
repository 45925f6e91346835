/*
 * A model source class with only an empty parameterless constructor and no base type.
 */
using QuanoLix;

namespace AlfaCore.ModelSource
{
    public class AlfaUnitTestModelSource
    {
        public AlfaUnitTestModelSource()
        {
        }
    }
}
