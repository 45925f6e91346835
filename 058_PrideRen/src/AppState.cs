using TorlafenCore;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Pairs a view with the presentation event that goes with it; either may be null.
    /// </summary>
    public class AppState
    {
        private TorlafenView view = null;
        private PresentationEvent ev = null;

        public AppState()
        {
        }

        public AppState(TorlafenView aView)
        {
            view = aView;
        }

        public AppState(TorlafenView aView, PresentationEvent anEvent)
        {
            view = aView;
            ev = anEvent;
        }

        public TorlafenView View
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
