/*
 * Defines an abstract repository manager for metamodel design objects. Subclasses supply
 * connection, change detection, check-in, undo and locking. This base keeps the local lock table,
 * relays progress events and builds a grouped data set of changes for display. CreateManager reads
 * the RepositoryIntegration XML definition, picks the selected configuration, loads the GIT
 * backend type by name and calls Init on the new instance. LocalLocks, keyed by object technical
 * ID, is reloaded by GoOnline and cleared by GoOffline; lock, unlock, undo and check-in keep it in
 * step with the backend.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace ZendeLin.MMRepository
{
	/// <summary>
	/// Repository Manager class - N/A for expand
	/// </summary>
	public abstract class RepositoryManager : IDesignRepoManager
	{
		/// <summary>
		/// Validate compares both of these, ignoring case, against the values that SaveDbInfo
		/// stored in the database.
		/// </summary>
		public abstract string CurrentBranch { get; }
		public abstract string RepositoryURL { get; }

		/// <summary>
		/// CreateManager calls this right after building the backend instance, passing the model
		/// source, its user and the matched configuration.
		/// </summary>
		protected abstract void Init(AlfaModelSource ms, AlfaUser userInfo, RepositoryConfig scConfig);

		/// <summary>
		/// Readonly, so only a constructor can set it.
		/// </summary>
		protected readonly bool bUseFileEncryption;
		// PROGRESS Handling **************************************

		public delegate void ProgressUpdateEventHandler(object sender, ProgressEventArgs e);
		public delegate void ProgressFinishedEventHandler(object sender, ProgressFinishedEventArgs e);
		public delegate void CheckoutProgressEventHandler(object sender, ProgressChangedEventArgs e);
		public delegate void PackBuilderProgressEventHandler(object sender, PackBuilderProgressEventArgs e);
		public delegate void TransferProgressEventHandler(object sender, TransferProgressEventArgs e);

		/// <summary>
		/// Called by LibGit2Sharp during network operations when progress info is available.
		/// </summary>
		public event ProgressUpdateEventHandler Progress;

		/// <summary>
		/// Called by LibGit2Sharp upon Repository Update
		/// </summary>
		public event ProgressFinishedEventHandler ProgressFinished;

		/// <summary>
		/// Called by LibGit2Sharp during checkout operations when checkout progress is notified by libgit2.
		/// </summary>
		public event CheckoutProgressEventHandler ProgressChanged;

		/// <summary>
		/// Called by LibGit2Sharp during network operations while its sender pack objects to the receiver.
		/// </summary>
		public event PackBuilderProgressEventHandler PackBuilderProgress;

		/// <summary>
		/// Called by LibGit2Sharp during network operations when progress info is available.
		/// </summary>
		public event TransferProgressEventHandler TransferProgress;


		protected virtual void OnProgress(ProgressEventArgs e)
		{
			Progress?.Invoke(this, e);
		}

		/// <summary>
		/// Converts steps into a whole percentage; for example, 3 of 12 gives 25, and 1 of 3 gives
		/// 33 after integer division. A total of zero or less reports 0. Any exception from
		/// building or raising the event is swallowed, so it never reaches the caller.
		/// </summary>
		public void OnProgressChanged(String action, String path, int completedsteps, int totalsteps)
		{
			try
			{
				int iProgressPerent = 0;
				if (totalsteps > 0)
					iProgressPerent = (completedsteps * 100) / totalsteps;
				ProgressChangedEventArgs e = new ProgressChangedEventArgs(action, path, iProgressPerent);
				OnProgressChanged(e);
			}
			catch (Exception)
			{
			} // Ignore
		}

		public void OnProgressFinished(ErrorState errState)
		{
			ProgressFinishedEventArgs e = new ProgressFinishedEventArgs(errState);
			OnProgressFinished(e);
		}

		/// <summary>
		/// Raises Progress with the server text and always returns true.
		/// </summary>
		public virtual bool OnProgress(string serverprogressoutput)
		{
			ProgressEventArgs e = new ProgressEventArgs(serverprogressoutput);
			Progress?.Invoke(this, e);
			return true;
		}

		protected virtual void OnProgressFinished(ProgressFinishedEventArgs e)
		{
			ProgressFinished?.Invoke(this, e);
		}

		/// <summary>
		/// Sends a plain message instead of an error state; GoOnline and GoOffline report through
		/// this form.
		/// </summary>
		protected virtual void OnProgressFinished(string msg)
		{
			ProgressFinishedEventArgs e = new ProgressFinishedEventArgs(msg);
			ProgressFinished?.Invoke(this, e);
		}

		protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
		{
			ProgressChanged?.Invoke(this, e);
		}

		public virtual void OnPackBuilderProgress(PackBuilderProgressEventArgs e)
		{
			PackBuilderProgress?.Invoke(this, e);
		}

		public virtual void OnTransferProgress(TransferProgressEventArgs e)
		{
			TransferProgress?.Invoke(this, e);
		}

		public const String CLASS_SYNC = "ALFA_MMREPO_SYNC";

		public AlfaModelSource MS { get; protected set; }
		public RepositoryConfig Config { get; protected set; }
		public String Workspace { get; protected set; }
		public string RepositoryUser => Config?.UserName;

		/// <summary>
		/// Holds the locks this user has, keyed by the ID from GetObjectTechID; IsCheckedOutForEdit
		/// and IsCheckOutForEditRequired answer from this table without calling the backend.
		/// </summary>
		protected Dictionary<String, RepositoryObjectLock> LocalLocks = new Dictionary<String, RepositoryObjectLock>();

		/// <summary>
		/// When false, every object counts as checked out and no check-out is ever required.
		/// </summary>
		protected bool bUseObjLocking = true;
		public bool IsConnected { get; protected set; }

		protected abstract void Connect();
		protected abstract void Disconnect();
		protected abstract void EmptyLocalRepository();
		protected abstract bool IsObjectExists(RepositoryObjectInfo aDef);
		protected abstract String GetObjectTechID(string anObjType, string anObjTechName);
		public abstract RepositoryChangeSet FindLocalChanges(List<IDefAttributes> objects, bool bLockedOnly);
		public abstract RepositoryChangeSet FindRemoteChanges(List<IDefAttributes> objects);
		public abstract RepositoryChangeSet GetRemoteObjects(List<IDefAttributes> objects);
		protected abstract void CheckIn(RepositoryChangeSet changeSet);
		public abstract void Undo(RepositoryObjectInfo item);
		protected abstract Dictionary<string, RepositoryObjectLock> GetLocalLocks();
		protected abstract Dictionary<string, RepositoryObjectLock> GetAllLocks();

		protected abstract RepositoryObjectLock Lock(RepositoryObjectInfo obj);
		protected abstract void Unlock(RepositoryObjectInfo item);

		/// <summary>
		/// These are category names attached to rows in CreateChangesDataSet; note that OPER_LOCK
		/// holds the text OPER_CHECKOUT.
		/// </summary>
		public const string OPER_CHECKIN = @"OPER_CHECKIN";
		public const string OPER_UNDO = @"OPER_UNDO";
		public const string OPER_LOCK = @"OPER_CHECKOUT";
		public const string OPER_UNLOCK = @"OPER_UNLOCK";
		public const string OPER_COMPARE = @"OPER_COMPARE";
		public const string OPER_KEEPLOCAL = @"OPER_KEEPLOCAL";
		public const string OPER_TAKEREMOTE = @"OPER_TAKEREMOTE";
		public const string OPER_UPDATE = @"OPER_UPDATE";

		/// <summary>
		/// Any failure while reading the definition is logged and treated as inactive.
		/// </summary>
		public static bool IsActive(AlfaModelSource ms)
		{
			try
			{
				RepositoryIntegration aDef = GetDefinition(ms);
				if (aDef == null)
					return false;
				return aDef.Active;
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Model, "RepositoryManager.IsActive", ex);
				return false;
			}
		}

		/// <summary>
		/// Creates RepositoryManger instance if Repository Integration is activated for the current expand.
		/// </summary>
		public static RepositoryManager CreateManager(AlfaModelSource ms)
		{
			// Every failure in this method, including a missing type or a failed Init, is logged
			// and returns null instead of throwing.
			try
			{
				LogHelper.WriteDebug(LogSubjects.Model, Tr.Translate("Create Repository Manager"));

				RepositoryIntegration repDef = GetDefinition(ms);
				if (repDef == null)
				{
					LogHelper.WriteDebug(LogSubjects.Model, Tr.Translate("Repository Definition not found"));
					return null;
				}

				if (!repDef.Active)
				{
					LogHelper.WriteDebug(LogSubjects.Model, Tr.Translate("Repository Integration not activated"));
					return null;
				}

				if (string.IsNullOrWhiteSpace(repDef.Config))
					throw new AlfaSystemException(Tr.Translate("Repository configuration name is not specified."));

				// The lookup ignores case, so a definition naming Dev matches a configuration
				// named dev.
				var cfg = repDef.Configurations.Find(c => c.Name.Equals(repDef.Config, StringComparison.OrdinalIgnoreCase));
				if (cfg == null)
					throw new AlfaSystemException(string.Format(Tr.Translate("Repository configuration '{0}' not found."), repDef.Config));

				LogHelper.WriteDebug(LogSubjects.Model, string.Format(Tr.Translate("Repository {0} activated"), repDef.Config));

				// The GIT backend is found by name. If the type is not already resolvable,
				// CyriZa.dll is loaded from the application base directory.
				var libType = Type.GetType("CyriZa.GIT.GitRepositoryManager,CyriZa");
				if (libType == null)
					libType = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CyriZa.dll"))
									  .GetType("CyriZa.GIT.GitRepositoryManager");
				
				// The created instance must derive from RepositoryManager; any other type ends in
				// an exception, which the catch below turns into null.
				if(!(Activator.CreateInstance(libType) is RepositoryManager repo))
					throw new AlfaSystemException(Tr.Translate("Repository Manager could not be created."));
				LogHelper.WriteDebug(LogSubjects.Model, string.Format(Tr.Translate("Repository Manager '{0}' created"), "CyriZa.GIT.GitRepositoryManager,CyriZa"));

				repo.Init(ms, ms.User, cfg);
				LogHelper.WriteDebug(LogSubjects.Model, "Repository Manager initialized");
				return repo;
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Model, "RepositoryManager.Init", ex);
				return null;
			}
		}

		/// <summary>
		/// Server variables are substituted first. Null is returned for a missing or blank
		/// definition, for a parse error, or when the selected configuration's branch or repository
		/// still starts with $.
		/// </summary>
		protected static RepositoryIntegration GetDefinition(AlfaModelSource ms)
		{
			AlfaXmlObject aDef = ms.ViewManager.GetXmlObjectDef("RepositoryIntegration");
			if (aDef == null || String.IsNullOrWhiteSpace(aDef.XmlDef))
				return null;
			try
			{
				var arrReplaced = new List<string>();
				var arrNotReplaced = new List<string>();
				var sXml = ms.ApplyServerVarsToXml(aDef.XmlDef, arrReplaced, arrNotReplaced, false);
				var xSer = new XmlSerializer(typeof(RepositoryIntegration));
				using (var stm = new MemoryStream(Encoding.UTF8.GetBytes(sXml)))
				{
					var intg = (RepositoryIntegration)xSer.Deserialize(stm);
					var cfgName = intg.Config;
					// Both names are lowercased, matching the case-insensitive lookup in
					// CreateManager.
					foreach (var cfg in intg.Configurations)
					{
						if (string.CompareOrdinal(cfg.Name.ToLowerInvariant() , cfgName.ToLowerInvariant()) ==0 &&
							!cfg.Branch.StartsWith("$") &&
							!cfg.Repository.StartsWith("$"))
							return intg;
					}
					return null;
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Model, ex.Message, ex);
				return null;
			}
		}

		/// <summary>
		/// Gets auto-generated workspace ID that is unique for the
		/// combination between a computer, a user and a database.
		/// </summary>
		public String GetWorkspaceID()
		{
			// For example, system part S, metamodel part M, machine PC1 and user ann give
			// S_M_PC1_ann.
			var sysPart = $"{MS.DB.GetGlobalIdSystemPart()}";
			var metamodelPart = $"{MS.DB.GetGlobalIDMetamodelPart()}";
			var user = MS.User.Name;
			var computer = Environment.MachineName;
			return $"{sysPart}_{metamodelPart}_{computer}_{user}";
		}

		public RepositoryDBInfo ReadDbInfo()
		{
			// Returns null when the database holds no repository info; Validate reads dbInfo
			// directly, so callers check for null first.
			var xmlInfo = MS.DB.DbInfo.RepositoryInfo;
			if (!string.IsNullOrWhiteSpace(xmlInfo))
				return XmlSerializableUtils.DeserializeFromXml<RepositoryDBInfo>(xmlInfo);
			return null;
		}

		public void SaveDbInfo()
		{
			// Records the time in UTC along with the current URL and branch, and writes the DB
			// info at once.
			var dbInfo = new RepositoryDBInfo() { ActivationTime = DateTime.Now.ToUniversalTime(), Repository = RepositoryURL, Branch = CurrentBranch };
			MS.DB.DbInfo.RepositoryInfo = XmlSerializableUtils.SerializeToXml(dbInfo, Encoding.UTF8);
			MS.DB.DbInfo.Write();
		}

		public bool Validate(RepositoryDBInfo dbInfo)
		{
			// Developers always pass; for everyone else, both URL and branch must match the stored
			// values, ignoring case.
			if (MS.ExpandManager.IsDeveloper)
				return true;
			if (!RepositoryURL.Equals(dbInfo.Repository, StringComparison.InvariantCultureIgnoreCase) ||
				!CurrentBranch.Equals(dbInfo.Branch, StringComparison.InvariantCultureIgnoreCase))
				return false;
			return true;
		}

		public List<IDefAttributes> GetLocalObjects(AlfaMetaModelInfo mmInfo)
		{
			// The caller's mmInfo is changed here: its filter is replaced before the metamodel is
			// built, and the developer flag is passed on.
			mmInfo.Filter = new IxviDexInfoFilter { FullIfEmpty = false };
			var metamodel = AlfaMMDesignManager.GetFilteredMetaModel(MS, mmInfo, MS.ExpandManager.IsDeveloper);

			return metamodel.GetAllObjectsInSingleArray();
		}

		/// <summary>
		/// Builds the repository descriptor used by all IDefAttributes overloads. Its ID comes from
		/// GetObjectTechID for the object's type and technical name, and the same ID is the key
		/// into LocalLocks.
		/// </summary>
		protected RepositoryObjectInfo CreateFromObject(IDefAttributes anObj)
		{
			var defType = anObj.GetDefType();
			var container = DefTypes.GetContainerByDefType(defType);
			string name = anObj.GetObjectTechName();
			return new RepositoryObjectInfo(GetObjectTechID(defType, name), name, defType, container) { Object = anObj };
		}

		public bool IsRepoObject(IDefAttributes obj)
		{
			// Objects marked Invisible are hidden from non-developers. Anything not
			// ITorlafenDesignLightInfo is never a repository object.
			if (obj is IAlfaDesignLightInfo aInfo)
				return MS.ExpandManager.IsDeveloper || aInfo.Accessibility != AlfaAccessibility.Hidden;

			return false;
		}

		/// <summary>
		/// Without a loaded object, accessibility is read from the repository XML; if neither is
		/// available, the item is not a repository object.
		/// </summary>
		public bool IsRepoObject(RepositoryObjectInfo info)
		{
			if (info.Object != null)
				return IsRepoObject(info.Object);
			else if (!String.IsNullOrWhiteSpace(info.RepoContent) &&
					 AccessibilityUtils.ReadAccessibilityFromObjectXml(info.RepoContent, out var accessibility))
				return MS.ExpandManager.IsDeveloper || accessibility != AlfaAccessibility.Hidden;
			return false;
		}

		/// <summary>
		/// IsConnected becomes true only after Connect and the lock reload both succeed; on failure
		/// it is set false and the exception is rethrown.
		/// </summary>
		public void GoOnline()
		{
			try
			{
				OnProgress(String.Format("Connecting to {0}", CurrentBranch));
				Connect();
				LocalLocks = GetLocalLocks();
				OnProgressFinished(String.Format("Connected to {0}", CurrentBranch));
				IsConnected = true;
			}
			catch (Exception)
			{
				IsConnected = false;
				throw;
			}
		}

		/// <summary>
		/// Disconnect failures propagate, but the finally block still raises the finished event and
		/// sets IsConnected false.
		/// </summary>
		public void GoOffline()
		{
			try
			{
				OnProgress(String.Format("Disconnecting from {0}", CurrentBranch));
				Disconnect();
				LocalLocks?.Clear();
			}
			finally
			{
				OnProgressFinished(String.Format("Disconnected from {0}", CurrentBranch));
				IsConnected = false;
			}
		}

		/// <summary>
		/// Order matters: the local store is emptied only while disconnected, and reconnecting then
		/// reloads LocalLocks.
		/// </summary>
		public void ResetLocalRepository()
		{
			GoOffline();
			EmptyLocalRepository();
			GoOnline();
		}

		public void StartRepoOperation()
		{
		}

		public void StopRepoOperation()
		{
		}

		// EVENT Handling ***********************************
		public void RegisterUpdateEvent()
		{
		}

		// CHANGESET
		public void CheckInPendingChanges(RepositoryChangeSet changeSet)
		{
			// The backend check-in runs first. When the change set asks to unlock, each item
			// marked for check-in is released if it is locked locally, then reset to NONE with its
			// CheckIn flag cleared; otherwise the items keep their state.
			CheckIn(changeSet);
			if (changeSet.Unlock)
				foreach (var roInfo in changeSet.Items.Values)
					if (roInfo.CheckIn)
					{
						if (LocalLocks.ContainsKey(roInfo.ID))
						{
							Unlock(roInfo);
							LocalLocks.Remove(roInfo.ID);
						}
						roInfo.Operation = RepositoryObjectOperations.NONE;
						roInfo.CheckIn = false;
					}
		}

		/// <summary>
		/// Undo changes and restore repository version if needed.
		/// </summary>
		public void Undo(IDefAttributes anObj)
		{
			// The backend Undo fills roInfo. The local object is overwritten from RepoContent only
			// when it was not deleted in the DB, its timestamp differs from the repository's and
			// content exists; the whole expand is then saved.
			var roInfo = CreateFromObject(anObj);
			Undo(roInfo);

			if (roInfo.Operation != RepositoryObjectOperations.DB_DELETED &&
				roInfo.RepoLastUpdate != roInfo.Object.RepoLastUpdate() &&
				!string.IsNullOrWhiteSpace(roInfo.RepoContent))
			{
				XmlSerializableUtils.ReadXml((IAlfaXmlSerializable)anObj, roInfo.RepoContent);

				anObj.Changed = true;
				MS.ExpandManager.Changed = true;
				MS.ExpandManager.SaveChanges(null);
			}

			// remove object from lock list
			roInfo.Operation = RepositoryObjectOperations.NONE;
			if (LocalLocks.ContainsKey(roInfo.ID))
			{
				Unlock(roInfo);
				LocalLocks.Remove(roInfo.ID);
			}
		}

		/// <summary>
		/// Order: the backend undo runs first, then the repository content is applied through
		/// UpdateObject, then the conflict is cleared.
		/// </summary>
		public void TakeRepositoryVersion(RepositoryObjectInfo info)
		{
			Undo(info);
			UpdateObject(info);
			info.Operation = RepositoryObjectOperations.NONE;
			info.ConflictObject = null;
		}

		/// <summary>
		/// Applies repository content to the loaded object when the timestamps differ; a null item,
		/// a null object or empty content leaves everything unchanged.
		/// </summary>
		private void UpdateObject(RepositoryObjectInfo info)
		{
			if (info == null || info.Object == null)
				return;
			if (string.IsNullOrWhiteSpace(info.RepoContent))
				return;
			if(info.RepoLastUpdate != info.Object.RepoLastUpdate()) 
			{
				XmlSerializableUtils.ReadXml((IAlfaXmlSerializable)info.Object, info.RepoContent);

				info.Object.Changed = true;
				MS.ExpandManager.Changed = true;
				MS.ExpandManager.SaveChanges(null);
			}
		}

		public void KeepLocalVersion(RepositoryObjectInfo item)
		{
			// Keeping the local version locks the object without rereading it. The item is then marked
			// as a database update to check in. This throws if the lock fails.
			CheckOutForEdit(item, false);
			item.Operation = RepositoryObjectOperations.DB_UPDATED;
			item.ConflictObject = null;
		}
		
		public bool IsCheckOutForEditRequired(IDefAttributes anObj)
		{
			var roInfo = CreateFromObject(anObj);
			return IsCheckOutForEditRequired(roInfo);
		}

		/// <summary>
		/// Check-out is required only when locking is on, this user holds no lock, and the backend
		/// reports that the object exists, so a new object never needs one.
		/// </summary>
		public bool IsCheckOutForEditRequired(RepositoryObjectInfo item)
		{
			return bUseObjLocking && !LocalLocks.ContainsKey(item.ID) && IsObjectExists(item);
		}

		public bool IsCheckedOutForEdit(RepositoryObjectInfo anObj)
		{
			return !bUseObjLocking || LocalLocks.ContainsKey(anObj.ID);
		}

		/// <summary>
		/// Computes the same ID that CreateFromObject would, without building a descriptor.
		/// </summary>
		public bool IsCheckedOutForEdit(IDefAttributes anObj)
		{
			var sType = anObj.GetDefType();
			var containerName = anObj.GetObjectTechName();
			string objId = GetObjectTechID(sType, containerName);

			return !bUseObjLocking || LocalLocks.ContainsKey(objId);
		}

		/// <summary>
		/// Objects not yet in the repository are editable without a lock.
		/// </summary>
		public bool IsEditable(IDefAttributes anObj)
		{
			var roInfo = CreateFromObject(anObj);
			return !IsObjectExists(roInfo) || IsCheckedOutForEdit(roInfo);
		}

		public void CheckOutForEdit(IDefAttributes anObj, bool bRereadFromRepository)
		{
			var roInfo = CreateFromObject(anObj);
			CheckOutForEdit(roInfo, bRereadFromRepository);
		}

		/// <summary>
		/// Only an OwnLock result is recorded; any other status throws RepositoryException with the
		/// backend's message. Adding an ID that is already in LocalLocks makes the dictionary
		/// throw.
		/// </summary>
		public void CheckOutForEdit(RepositoryObjectInfo info, bool bRereadFromRepository)
		{
			var sLock = Lock(info);
			if (sLock.Status == RepositoryObjectLock.Statuses.OwnLock)
			{
				LocalLocks.Add(info.ID, sLock);
				if (bRereadFromRepository)
				{
					// When rereading, only the remote item with the same ID is applied, and
					// UpdateObject skips it if its timestamp is unchanged.
					var repInfo = GetRemoteObjects(new List<IDefAttributes> { info.Object });
					if (repInfo.Items.TryGetValue(info.ID, out var remoteInfo))
						UpdateObject(remoteInfo);
				}
			}
			else
				throw new RepositoryException(sLock.Message);
		}

		/// <summary>
		/// Does nothing when this user holds no lock on the object.
		/// </summary>
		public void Unlock(IDefAttributes anObj)
		{
			var item = CreateFromObject(anObj);

			if (LocalLocks.ContainsKey(item.ID))
			{
				Unlock(item);
				LocalLocks.Remove(item.ID);
			}
		}


		/// <summary>
		/// Builds a tree under three fixed group rows. Each item goes under the first case it
		/// matches: conflict, local change, remote change, or unchanged but locked. Items matching
		/// none are left out. Each sub-row keeps the item as its Tag and gets categories naming the
		/// operations offered for it.
		/// </summary>
		public AlfaDataSet CreateChangesDataSet(RepositoryChangeSet changeSet)
		{
			AlfaDataSet gsDsChanges = new AlfaDataSet();
			gsDsChanges.IsTree = true;

			gsDsChanges.AddColumn(@"Group", AlfaValueType.String, false);
			gsDsChanges.AddColumn(@"Locked", AlfaValueType.Boolean, true);
			gsDsChanges.AddColumn(@"ObjectType", AlfaValueType.String, true);
			gsDsChanges.AddColumn(@"ObjectName", AlfaValueType.String, true);
			gsDsChanges.AddColumn(@"Accessibility", AlfaValueType.String, true);
			gsDsChanges.AddColumn(@"Changed", AlfaValueType.String, true);

			gsDsChanges.Info = new AlfaDataSetInfo();
			gsDsChanges.Info.CreateColInfo(@"", gsDsChanges.GetColIndex(@"Group"));
			gsDsChanges.Info.CreateColInfo(Tr.Translate(@"Locked"), gsDsChanges.GetColIndex(@"Locked"));
			gsDsChanges.Info.CreateColInfo(Tr.Translate(@"Object Type"), gsDsChanges.GetColIndex(@"ObjectType"));
			gsDsChanges.Info.CreateColInfo(Tr.Translate(@"Object Name"), gsDsChanges.GetColIndex(@"ObjectName"));
			gsDsChanges.Info.CreateColInfo(Tr.Translate(@"Accessibility"), gsDsChanges.GetColIndex(@"Accessibility"));
			gsDsChanges.Info.CreateColInfo(Tr.Translate(@"Changed"), gsDsChanges.GetColIndex(@"Changed"));

			AlfaDataSetRow newRow_pc = gsDsChanges.AddEmptyRow();
			newRow_pc.Values[gsDsChanges.GetColIndex(@"Group")].Set(Tr.Translate("Pending Changes"));

			AlfaDataSetRow newRow_conf = gsDsChanges.AddEmptyRow();
			newRow_conf.Values[gsDsChanges.GetColIndex(@"Group")].Set(Tr.Translate("Conflicts"));

			AlfaDataSetRow newRow_lc = gsDsChanges.AddEmptyRow();
			newRow_lc.Values[gsDsChanges.GetColIndex(@"Group")].Set(Tr.Translate("Locked unchanged Objects"));

			if (changeSet != null)
			{
				foreach (RepositoryObjectInfo item in changeSet.Items.Values)
				{
					// Objects newly created in the database count as locked even without an entry
					// in LocalLocks.
					var is_locked = IsCheckedOutForEdit(item) || item.Operation == RepositoryObjectOperations.DB_CREATED;
					AlfaDataSetRow newRow_sub = null;
					if (item.HasConflict)
					{
						newRow_sub = newRow_conf.CreateSubRow();
						newRow_sub.Tag = item;
						newRow_sub.AddCategory(OPER_COMPARE);
						newRow_sub.AddCategory(OPER_KEEPLOCAL);
						newRow_sub.AddCategory(OPER_TAKEREMOTE);
						newRow_sub.RowInfo = new AlfaDataSetRowInfo();
						newRow_sub.RowInfo.BgColor = AlfaGuiScheme.CurrentScheme.ErrorBackColor;
						newRow_sub.RowInfo.FgColor = AlfaGuiScheme.CurrentScheme.ErrorForeColor;

						newRow_sub.Values[gsDsChanges.GetColIndex(@"Locked")].Set(is_locked);
						newRow_sub.Values[gsDsChanges.GetColIndex(@"ObjectType")].Set(item.ObjectType);
						newRow_sub.Values[gsDsChanges.GetColIndex(@"ObjectName")].Set(item.TechName);
						newRow_sub.Values[gsDsChanges.GetColIndex(@"Changed")].Set(item.Operation.GetDescription());
					}
					else if (item.HasLocalChanges)
					{
						newRow_sub = newRow_pc.CreateSubRow();
						newRow_sub.Tag = item;
						newRow_sub.AddCategory(OPER_CHECKIN);
						newRow_sub.AddCategory(OPER_LOCK);
						newRow_sub.AddCategory(OPER_UNDO);
						newRow_sub.RowInfo = new AlfaDataSetRowInfo();

						newRow_sub.Values[gsDsChanges.GetColIndex(@"Locked")].Set(is_locked);
						newRow_sub.Values[gsDsChanges.GetColIndex(@"ObjectType")].Set(item.ObjectType);
						newRow_sub.Values[gsDsChanges.GetColIndex(@"ObjectName")].Set(item.TechName);
						newRow_sub.Values[gsDsChanges.GetColIndex(@"Changed")].Set(item.Operation.GetDescription());
					}
					else if (item.HasRemoteChanges)
					{
						newRow_sub = newRow_pc.CreateSubRow();
						newRow_sub.Tag = item;
						newRow_sub.AddCategory(OPER_UPDATE);
						newRow_sub.RowInfo = new AlfaDataSetRowInfo();

						newRow_sub.Values[gsDsChanges.GetColIndex(@"Locked")].Set(is_locked);
						newRow_sub.Values[gsDsChanges.GetColIndex(@"ObjectType")].Set(item.ObjectType);
						newRow_sub.Values[gsDsChanges.GetColIndex(@"ObjectName")].Set(item.TechName);
						newRow_sub.Values[gsDsChanges.GetColIndex(@"Changed")].Set(item.Operation.GetDescription());
					}
					else if (item.Operation == RepositoryObjectOperations.NONE && is_locked)
					{
						newRow_sub = newRow_lc.CreateSubRow();
						newRow_sub.Tag = item;
						newRow_sub.AddCategory(OPER_UNLOCK);
						newRow_sub.RowInfo = new AlfaDataSetRowInfo();
						newRow_sub.RowInfo.BgColor = AlfaGuiScheme.CurrentScheme.WarningBackColor;
						newRow_sub.RowInfo.FgColor = AlfaGuiScheme.CurrentScheme.WarningForeColor;
						newRow_sub.Values[gsDsChanges.GetColIndex(@"Locked")].Set(true);
						newRow_sub.Values[gsDsChanges.GetColIndex(@"ObjectType")].Set(item.ObjectType);
						newRow_sub.Values[gsDsChanges.GetColIndex(@"ObjectName")].Set(item.TechName);
						newRow_sub.Values[gsDsChanges.GetColIndex(@"Changed")].Set("");
					}

					// Accessibility is filled only for loaded objects that implement the
					// light-info interface.
					if (newRow_sub != null)
					{
						if (item.Object is IAlfaDesignLightInfo aDef)
							newRow_sub.Values[gsDsChanges.GetColIndex(@"Accessibility")].Set((object)aDef.Accessibility);
					}
				}

			}
			gsDsChanges.ExpandAllRows();

			return gsDsChanges;
		}

		protected void CheckForCancellation()
		{
		}

		/// <summary>
		/// Null until SetCancellationToken is called.
		/// </summary>
		protected CancellationToken? _cancellationToken { get; set; }
		public void SetCancellationToken(CancellationToken aToken)
		{
			_cancellationToken = aToken;
		}
	}

}
