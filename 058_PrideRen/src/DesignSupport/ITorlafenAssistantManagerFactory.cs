/*
 * Declares a parameterless factory method that returns an AlfaAssistantManager instance.
 */
using AlfaCore;

namespace PrideRen.DesignSupport
{
  public interface IAlfaAssistantManagerFactory
  {
    AlfaAssistantManager Create();
  }
}
