/*
 * Presentation object with no behavior beyond what its base constructor sets up.
 */
using AlfaCore;

namespace PrideRen.DummyPO;
public class AlfaPresentationDummyForBFItem : AlfaPresentationObject
{
    public AlfaPresentationDummyForBFItem(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
    {
    }
}
