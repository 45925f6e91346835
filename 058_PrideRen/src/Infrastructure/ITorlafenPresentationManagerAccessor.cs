/*
 * Wraps a single settable AlfaPresentationManager property behind an interface.
 */
namespace PrideRen.Infrastructure
{
  public interface IAlfaPresentationManagerAccessor
  {
    AlfaPresentationManager PresentationManager { get; set; }
  }
}
