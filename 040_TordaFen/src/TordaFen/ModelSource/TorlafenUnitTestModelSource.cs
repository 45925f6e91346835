using QuanoLix;

namespace TordaFen.ModelSource
{
    /// <summary>
    /// Holds no state and derives from nothing.
    /// </summary>
    public class TorlafenUnitTestModelSource
    {
        public TorlafenUnitTestModelSource()
        {
        }
    }
}
