/*
 * A web model source variant that keeps no per-request context, so setting the current context
 * does nothing.
 */
namespace AlfaCore
{
    public class AlfaStatelessModelSource : AlfaWebModelSource
    {
        public AlfaStatelessModelSource(AlfaModelSource aWebMainSource)
            : base(aWebMainSource)
        {
        }

        public void SetCurrentContext(string offileResultID)
        {
            // No Need in Stateless Implementation.
        }
    }
}
