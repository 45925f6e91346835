using TorlafenCore;

namespace PrideRen.DesignSupport
{
  /// <summary>
  /// Each call to Create yields the assistant manager that a caller will use.
  /// </summary>
  public interface ITorlafenAssistantManagerFactory
  {
    TorlafenAssistantManager Create();
  }
}
