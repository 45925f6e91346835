/*
 * Holds a view and a presentation event together as one mutable pair. Both references start null,
 * and each constructor fills only the ones it is given, so either may still be null when read.
 */
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
    public class AppState
    {
        private AlfaView view = null;
        private PresentationEvent ev = null;

        public AppState()
        {
        }

        public AppState(AlfaView aView)
        {
            view = aView;
        }

        public AppState(AlfaView aView, PresentationEvent anEvent)
        {
            view = aView;
            ev = anEvent;
        }

        public AlfaView View
        {
            get { return view; }
            set { view = value; }
        }

        public PresentationEvent Event
        {
            get { return ev; }
            set { ev = value; }
        }
    }
}
