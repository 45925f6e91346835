/*
 * Exposes a wrapped AlfaButton and a settable integer counter.
 */
using QuanoLix;


namespace PrideRen.NextGen.PresentationModelFactories
{
    public interface IButton
    {
        AlfaButton GetAlfaButton();
        int Counter { get; set; }
    }
}
