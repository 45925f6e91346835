/*
 * Presentation object that adds nothing to its base class beyond the constructor.
 */
using AlfaCore;

namespace PrideRen.DummyPO;
public class AlfaPresentationDummyForCAItem : AlfaPresentationObject
{
    public AlfaPresentationDummyForCAItem(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
    {
    }
}//AlfaPresentationDummyForCAItem
