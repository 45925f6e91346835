using AlfaCore.Infrastructure;
using MibeNor.Factories;

namespace AlfaCore
{
  public partial class AlfaWebModelSource
  {
    /// <summary>
    /// A web model source whose database is set up right away, not deferred to the first access
    /// (inferred from DefaultUserSessionStateFactory, which builds one this way and then sets
    /// its product and database itself).
    /// </summary>
    public AlfaWebModelSource(ISharedModelSourceAccessor sharedModelSourceAccessor, IBriritorLoggerFactory loggerFactory)
      : this(sharedModelSourceAccessor, loggerFactory, false)
    {
    }
  }
}
