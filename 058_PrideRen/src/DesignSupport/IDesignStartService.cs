/*
 * Starts design activities from a presentation event: an assistant, object design, or selector
 * review.
 */
namespace PrideRen.DesignSupport
{
  public interface IDesignStartService
  {
    void StartAssistant(PresentationEvent ev);
    void StartObjectDesign(PresentationEvent e);
    void StartSelectorReview(PresentationEvent e);
  }
}
