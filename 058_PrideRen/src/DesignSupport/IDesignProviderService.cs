/*
 * Declares design-mode handling of browser requests: an async attempt that yields a session state
 * accessor, and building a presentation event from a request and manager.
 */
using System.Threading.Tasks;
using PrideRen.Infrastructure;
using MibeNor.Model.Request;

namespace PrideRen.DesignSupport
{
  public interface IDesignProviderService
  {
    Task<IUserSessionStateAccessor> TryHandleDesignAccessAsync(BrowserRequestEvent ev);
    PresentationEvent CreateDesignPresentationEvent(BrowserRequestEvent ev, AlfaPresentationManager pm);
  }
}
