/*
 * Holds the model source passed to its constructor and exposes it read-only through MS.
 */
using QuanoLix;

namespace AlfaCore
{
    public class VisibleResponseBotManager
    {
        private AlfaModelSource ms;
        public AlfaModelSource MS { get { return ms; } }

        public VisibleResponseBotManager(AlfaModelSource ms)
        {
            this.ms = ms;
        }
    }
}
