/*
 * Presentation object for a tree that belongs to an AQL builder: it takes the builder's model
 * source, builds its id from the builder's id plus a suffix, shows no caption bar or toolbar, and
 * passes each event to the builder.
 */
using QuanoLix;

namespace PrideRen
{
    internal class PresAQLTree : AlfaPresentationObject
    {
        AlfaPresentationAQLBuilder builder;

        internal PresAQLTree(AlfaPresentationAQLBuilder aBuider, string anIdSuffix)
        {
            bHandleAfterEditEvent = true;

            builder = aBuider;
            ms = aBuider.ModelSource;
            id = aBuider.Id + anIdSuffix;

            objDef = new AlfaPresentationDef();
            objDef.HasCaptionBar = false;
            HasToolBar = false;
        }

        public override  void ExecuteEvent(PresentationEvent e)
        {
            builder.ExecuteEvent(e);
        }

        public override void RescanObject()
        {
        }

    }
}
