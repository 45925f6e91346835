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

    /// <summary>
    /// A web model source layered directly over the given main source, without a shared source
    /// accessor (inferred from AlfaStatelessModelSource, which passes its main source here): the
    /// database is not deferred, so the shared-source consistency check never runs, and nothing
    /// is logged.
    /// </summary>
    public AlfaWebModelSource(AlfaModelSource aWebMainSource)
      : base(aWebMainSource)
    {
      webMainSource = aWebMainSource;
      _logger = Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
      _databaseConsistencyChecked = false;
      _isDeferredDbInitialisation = false;
      _traceLogLevel = Microsoft.Extensions.Logging.LogLevel.Debug;
    }

    private AlfaModelSource webMainSource;

    /// <summary>
    /// The main source this one is layered over: the shared model source of the accessor, or the
    /// source given to the constructor (or to ChangeMainWebSource) where there is no accessor.
    /// </summary>
    public AlfaModelSource WebMainSource
      => _sharedModelSourceAccessor != null ? _sharedModelSourceAccessor.GetSharedModelSource(false).ModelSource : webMainSource;
  }
}
