/*
 * Keeps a per-user web model source in step with a shared model source, reconnecting its database
 * and rebuilding its managers when the shared instance or its database MMGuid changes. The
 * constructor builds on the shared model source and records that instance ID. Each request then
 * runs EnterSessionRequest, any DB reads and ExitSessionRequest. In deferred mode the check runs
 * on the first DB read of a request, guarded by a flag that ExitSessionRequest and the DB setter
 * clear. The check reopens a lost connection, has the shared source reinitialised when its MMGuid
 * no longer matches, then rebuilds this source from it.
 */
using System.Xml.Serialization;
using System.Diagnostics;


using QuanoLix;
using QuanoLix.Logging;

using MibeNor;
using MibeNor.Factories;

using ObveVo;
using AlfaCore.Infrastructure;
using Microsoft.Extensions.Logging;

namespace AlfaCore
{
  public partial class AlfaWebModelSource : AlfaSecondaryModelSource
  {
    private ISharedModelSourceAccessor _sharedModelSourceAccessor;
    /// <summary>
    /// True once the current request has been checked; it is cleared at request start and end and
    /// when DB is assigned, so the next deferred DB read checks again.
    /// </summary>
    private bool _databaseConsistencyChecked;
    private readonly ILogger _logger;
    private readonly LogLevel _traceLogLevel;
    /// <summary>
    /// When true, checking is deferred to the first DB read of each request instead of happening in
    /// EnterSessionRequest.
    /// </summary>
    private readonly bool _isDeferredDbInitialisation;

    /// <summary>
    /// Instance ID of the shared model source this object was last built from; a differing ID from
    /// the accessor means the shared source was recreated.
    /// </summary>
    private string _currentModelSourceInstanceID;

    /// <summary>
    /// Database sessions are entered and left per request only when request-based connections are
    /// in use; otherwise those calls are skipped.
    /// </summary>
    private bool _needEnterAndExitDatabaseSession
    {
      get { return Alias.UseRequestBasedConnection; }
    }

    internal string CurrentModelSourceinstanceID
    {
      get { return _currentModelSourceInstanceID; }
    }

    public AlfaWebModelSource(ISharedModelSourceAccessor sharedModelSourceAccessor, IBriritorLoggerFactory loggerFactory, bool isDeferredDbInitialisation)
      : base(sharedModelSourceAccessor.GetSharedModelSource(false).ModelSource)
    {
      _sharedModelSourceAccessor = sharedModelSourceAccessor;
      _logger = loggerFactory.CreateLogger<AlfaWebModelSource>(LogSubjects.Database);
      _databaseConsistencyChecked = false;
      _isDeferredDbInitialisation = isDeferredDbInitialisation;
      _traceLogLevel = LogLevel.Debug;
      _currentModelSourceInstanceID = sharedModelSourceAccessor.GetSharedModelSource(false).ModelSourceInstanceID;
    }

    /// <summary>
    /// Swaps in a new main source and resets the report, image, publication, workflow and event
    /// managers, so nothing from the previous source is kept; users are reread only after
    /// solution.Init, and the profile is restored afterwards from the reread list.
    /// </summary>
    public void ChangeMainWebSource(AlfaModelSource aNewSource)
    {
      webMainSource = aNewSource;
      _sharedSourceManager = aNewSource.SourceManager;
      SetMMCulture(aNewSource.MMCulture);
      SetDataCulture(aNewSource.DataCulture);
      reportManager.Clear();
      imageManager = new AlfaImageManager(this);
      publicationManager.Clear();
      workflowManager.Clear();
      eventManager.Clear();
      solution.Init();

      userManager.Clear();
      userManager.ReadFromDatabase();

      // Set the current profile and its view scheme
      if (user is not null && user.CurrentProfile is not null && !user.CurrentProfile.Reference.IsEmpty)
      {
        // The user's profile is replaced by the one with the same reference in the freshly read
        // list, so it points at objects of the new source.
        userManager.SetUserCurrentProfile(user, userManager.Profiles.Find(user.CurrentProfile.Reference));
        // Checked again before the view scheme step, in case the reread list held no matching
        // profile.
        if (user.CurrentProfile is not null)
          solution.SetCurrentViewScheme(user.CurrentProfile.ViewScheme);
      }

    }

    public override AlfaDatabase DB
    {
      get
      {
        // Without deferred initialisation the database is returned as is; with it, every read goes
        // through the once-per-request check.
        if (!_isDeferredDbInitialisation) return base.DB;

        return GetConsistencyCheckedDatabase();
      }
      set
      {
        base.DB = value;
        // A newly assigned database has not been checked, so the next deferred read checks it.
        _databaseConsistencyChecked = false;
      }
    }

    public override void EnterSessionRequest()
    {
      if (_isDeferredDbInitialisation)
      {
        // The action handler must perform the first check when accessing the database
        _databaseConsistencyChecked = false;

        // For example, if the recorded and shared IDs are both "A", nothing happens now and the
        // first DB read enters the session; if the shared ID is now "B", the check runs at once
        // and rebuilds this source.
        var currentSharedModelSourceInstanceID = _sharedModelSourceAccessor.GetSharedModelSource(false).ModelSourceInstanceID;
        var myInstanceID = _currentModelSourceInstanceID;
        if (currentSharedModelSourceInstanceID == myInstanceID)
        {
          // Skip base.EnterSessionRequest because GetDatabase->GetConsistencyCheckedDatabase will enter the boundary
          return;
        }

        // Recreate the database connection if current model source instance differs from the shared model source instance
        GetConsistencyCheckedDatabase();
        // GetConsistencyCheckedDatabase will enter the boundary and recreate the model source
      }
      else
      {
        if (_needEnterAndExitDatabaseSession)
          base.EnterSessionRequest();
      }
    }

    public override void ExitSessionRequest()
    {
      if (_needEnterAndExitDatabaseSession)
        base.ExitSessionRequest();

      // Reset so that the first deferred DB read of the next request checks again.
      _databaseConsistencyChecked = false;
    }

    /// <summary>
    /// Returns the base database after making sure, once per request, that its connection works and
    /// this source matches the shared one; the session entered here stays open for the request and
    /// is left by ExitSessionRequest, or at once on failure.
    /// </summary>
    private AlfaDatabase GetConsistencyCheckedDatabase()
    {
      AlfaDatabase db = base.DB;

      if (_databaseConsistencyChecked) return db;

      // Set before any work because ReinitializeUserModelSource reads DB, which would otherwise
      // call back into this method and check again.
      _databaseConsistencyChecked = true;
      if (_needEnterAndExitDatabaseSession)
        base.EnterSessionRequest();

      try
      {
        SharedModelSource sharedModelSource = _sharedModelSourceAccessor.GetSharedModelSource(false);

        string myDatabaseMMGuid = db.MMGuid;
        string sharedModelSourceDatabaseMMGuid = sharedModelSource.DatabaseMMGuid;
        string sharedModelSourceInstanceID = sharedModelSource.ModelSourceInstanceID;
        string myInstanceID = _currentModelSourceInstanceID;

        // Passing the database's own MMGuid means a reopen happens here only when the connection
        // is lost; the result is what the reopened connection reports.
        string currentMMGuid = CheckConnectionAndGetCurrentMMGuid(db, myDatabaseMMGuid);

        bool isPrimaryRestarted = sharedModelSourceInstanceID != myInstanceID;
        // For example, shared DatabaseMMGuid "G2" while the connection reports "G1": the shared
        // source is reinitialised with "G2" and this source is then rebuilt as if the primary had
        // restarted.
        bool isMMChanged = sharedModelSourceDatabaseMMGuid != currentMMGuid;

        if (!isPrimaryRestarted && !isMMChanged)
          return db;

        if (isMMChanged)
        {
          if (_logger.IsEnabled(LogLevel.Trace))
            _logger.Log(_traceLogLevel, "GetConsistencyCheckedDatabase: shared Model Source is not current: recreating...");
          // Blocks on the asynchronous reinitialisation so the shared source is replaced before it
          // is fetched again below.
          _sharedModelSourceAccessor.ReinitializeModelSource(sharedModelSourceDatabaseMMGuid).Wait();
          isPrimaryRestarted = true;
        }

        if (isPrimaryRestarted)
        {
          if (_logger.IsEnabled(LogLevel.Trace))
            _logger.Log(_traceLogLevel, "GetConsistencyCheckedDatabase database is not consistent, replacing Model Source for the current session MS...");

          // Get again, since it could have been replaced in the meantime by recreation
          sharedModelSource = _sharedModelSourceAccessor.GetSharedModelSource(false);
          ReinitializeUserModelSource(sharedModelSource);
        }

        return db;
      }
      catch
      {
        // The session entered above is left again before rethrowing, so a failed check does not
        // keep the database session open.
        if (_needEnterAndExitDatabaseSession)
          base.ExitSessionRequest();

        if (_logger.IsEnabled(LogLevel.Trace))
          _logger.Log(_traceLogLevel, "GetConsistencyCheckedDatabase released database session.");
        throw;
      }
    }

    /// <summary>
    /// A null database counts as consistent; otherwise the connection is checked, reopened if
    /// needed, and its MMGuid compared with the given one.
    /// </summary>
    private bool IsDatabaseConsistent(AlfaDatabase db, string mmGuid)
    {
      if (db == null)
        return true;

      var currConnectionMMGuid = this.CheckConnectionAndGetCurrentMMGuid(db, mmGuid);

      return currConnectionMMGuid == mmGuid;
    }

    /// <summary>
    /// Judges the connection lost from the database's last recorded error, replaced by any error
    /// from the access check, or from the connection not being open.
    /// </summary>
    private string CheckConnectionAndGetCurrentMMGuid(AlfaDatabase db, string currendGuid)
    {
      var connectionException = db.LastException as AlfaDBException;
      try
      {
        db.CheckDatabaseAccess();
      }
      catch (AlfaDBException e)
      {
        connectionException = e;
      }

      var isConnectionLost = (connectionException is not null && connectionException.Error == AlfaError.DB_CONNECTION_CLOSED) || !db.IsConnectionOpen();

      if (db.MMGuid != currendGuid || isConnectionLost)
      {
        try
        {
          // Close errors are ignored because the connection may already be broken; only the reopen
          // result matters.
          db.Close();
        }
        catch { }
        try
        {
          db.OpenBriritorConnection(false);
          if (isConnectionLost)
            _logger.LogWarning("The database connection for UI interactions is unavailable. Successfully recreated the database connection.");
        }
        catch
        {
          if (isConnectionLost)
            _logger.LogWarning(connectionException, "The database connection for UI interactions is unavailable. Recreating the database connection failed.");
          // Reopen failures are logged only for a lost connection, and are always rethrown.
          throw;
        }
      }

      // Read after any reopen, so it reflects the connection now in use.
      return db.MMGuid;
    }

    /// <summary>
    /// Clears held instances, switches the main source, adopts the shared MMGuid and instance ID so
    /// the next EnterSessionRequest sees matching IDs, then reinitialises rights, search and the
    /// user's culture.
    /// </summary>
    private void ReinitializeUserModelSource(SharedModelSource sharedModelSource)
    {
      //  Recreate common objects from a new source for the user connexion
      RemoveAllInstancesFromMemory();
      ChangeMainWebSource(sharedModelSource.ModelSource);

      // DB here goes through the overridden getter, which returns at once because the check flag
      // is already set.
      DB.MMGuid = sharedModelSource.DatabaseMMGuid;
      _currentModelSourceInstanceID = sharedModelSource.ModelSourceInstanceID;

      // User model source is a application model source, so it needs to initialize its data
      RightsManager.Init();
      SearchManager?.Init(this, false);

      SetUserDefaultCulture();
    }
  }
}
