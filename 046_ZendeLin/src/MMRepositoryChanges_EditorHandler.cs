/*
 * Editor handler for the repository pending-changes view. The host calls OnEnterView first to
 * capture the model source and the repository manager. It then calls OnGetPresentationData to turn
 * the shared changeSet into a data set, and OnExecuteAction for each button. Find actions rebuild
 * changeSet; row actions read the selected rows of the last built data set, whose Tag holds a
 * RepositoryObjectInfo. Check-in, update and row actions therefore need a find action and a
 * data-set fetch to have run first. After every action the view is rescanned, so the grid is
 * rebuilt from whatever changeSet was left.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.IO;
using AlfaCore;
using PrideRen;
using System.Text;
using Image = System.Drawing.Image;
using ZendeLin.MMRepository;
using System.ComponentModel;


namespace ZendeLin
{
	[AlfaClass("EditorHandler")]
	public class MMRepositoryChanges_EditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Set in OnEnterView; used by the find methods and SaveChanges.
		/// </summary>
		private AlfaModelSource ms;
		/// <summary>
		/// Obtained with an as-cast, so it is null if the expand manager's repository manager is
		/// another type.
		/// </summary>
		private RepositoryManager repoManager;
		/// <summary>
		/// Written only by the find methods and read by check-in, update and data-set creation;
		/// null means the grid shows nothing.
		/// </summary>
		private RepositoryChangeSet changeSet;
		/// <summary>
		/// Cached so that action handlers iterate the same rows the user saw and selected.
		/// </summary>
		private AlfaDataSet ds;
		/// <summary>
		/// Set to true only after an update from the repository has been prepared; nothing in this
		/// class resets it.
		/// </summary>
		public bool RestartMSRequired;


		#region event Handlers
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			// Must run before any other handler, since every later path goes through ms or
			// repoManager.
			ms = Cntx.ModelSource;
			repoManager = ms.ExpandManager.RepositoryManager as RepositoryManager;
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetDataSet(AlfaPresentationDataSet anObject)
		{
			try
			{
				// A null change set yields a null data set, which empties the grid instead of
				// keeping stale rows.
				if (changeSet != null)
					ds = repoManager.CreateChangesDataSet(changeSet);
				else
					ds = null;
                anObject.DataSet = ds;
			}
			catch (Exception anException)
			{
				// Failures are reported through the presentation error state rather than thrown to
				// the host.
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string name = anInfo.Name;
				
				// Action names not listed, and btnCompare, do nothing here but still trigger the
				// rescan below.
				switch (name)
				{
                case "btnFindLockedLocalChanges":
                    FindLocalChanges(true, true);
                    break;
				case "btnFindAllLocalChanges":
					FindLocalChanges(true, false);
					break;
				case "btnFindRemoteChanges":
					FindRemoteChanges();
					break;
				case "btnCheckInSelected":
					CheckInLocalChanges(true);
					break;
				case "btnCheckInAll":
					CheckInLocalChanges(false);
					break;
				case "btnUpdateSelected":
					UpdateRemoteChanges(true);
					break;
				case "btnUpdateAll":
					UpdateRemoteChanges(false);
					break;
				case "btnLock":
					// Only selected rows whose item still needs a check-out are locked; the call
					// passes false as its second argument.
					foreach (AlfaDataSetRow row in ds.Rows)
					{
						if (!row.IsSelected)
							continue;
						var repoItemInfo = row.Tag as RepositoryObjectInfo;
						if (repoItemInfo != null && repoManager.IsCheckOutForEditRequired(repoItemInfo))
							repoManager.CheckOutForEdit(repoItemInfo, false);
					}

					// With false as the first argument, FindLocalChanges only clears changeSet, so
					// the rescan yields an empty data set.
					FindLocalChanges(false, true);
					break;
				case "btnUnlock":
					foreach (AlfaDataSetRow row in ds.Rows)
					{
						if (!row.IsSelected)
							continue;
						var repoItemInfo = row.Tag as RepositoryObjectInfo;
						if (repoItemInfo != null && repoManager.IsCheckedOutForEdit(repoItemInfo))
							repoManager.Unlock(repoItemInfo.Object);
					}

					FindLocalChanges(false, true);
					break;
				case "btnUndo":
					foreach (AlfaDataSetRow row in ds.Rows)
					{
						if (!row.IsSelected)
							continue;
						var repoItemInfo = row.Tag as RepositoryObjectInfo;
						// Undo runs for every selected item without a state check, and the result
						// is saved before the list is rebuilt.
						if (repoItemInfo != null)
							repoManager.Undo(repoItemInfo);

					}

					SaveChanges();
					FindLocalChanges(true, true);
					break;
				case "btnKeepLocal":
					foreach (AlfaDataSetRow dsRow in ds.Rows)
					{
						if (!dsRow.IsSelected)
							continue;
						var repoItemInfo = dsRow.Tag as RepositoryObjectInfo;
						// Only rows in conflict are resolved; KeepLocal does not call SaveChanges,
						// unlike TakeRemote.
						if (repoItemInfo != null && repoItemInfo.HasConflict)
							repoManager.KeepLocalVersion(repoItemInfo);
					}
					FindLocalChanges(true, true);
					break;
				case "btnTakeRemote":
					foreach (AlfaDataSetRow dsRow in ds.Rows)
					{
						if (!dsRow.IsSelected)
							continue;
						var repoItemInfo = dsRow.Tag as RepositoryObjectInfo;
						if (repoItemInfo != null && repoItemInfo.HasConflict)
							repoManager.TakeRepositoryVersion(repoItemInfo);
					}
					SaveChanges();
					FindLocalChanges(true, true);
					break;
				case "btnCompare":
					break;
				}

				// Set only when no exception occurred, so a failed action leaves the view as it
				// was.
				anInfo.RescanAfterExecution = true;
			}
			catch (Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		#endregion event Handlers

		#region internal methods

		private void FindLocalChanges(bool bGetPendingChanges, bool bLockedOnly)
		{
			// Cleared first, so each early return leaves no change set and the grid shows nothing.
			changeSet = null;
			if (bGetPendingChanges)
			{
				var mmInfo = new AlfaMetaModelInfo();
				// Developers scan the Standard meta-model type; everyone else scans Config.
				mmInfo.Type = ms.ExpandManager.IsDeveloper ? AlfaMetaModelInfo.Types.Standard : AlfaMetaModelInfo.Types.Config;
				mmInfo.ContainsClassModel = true;
                mmInfo.ContainsMultiCultures = true;
                mmInfo.ContainsDbExtensions = true;
				mmInfo.ContainsPresentationModel = true;
                mmInfo.ContainsAPICultures = true;
				mmInfo.ContainsReports = true;
                mmInfo.ContainsPublications = true;
                mmInfo.ContainsEventTemplates = true;
                mmInfo.ContainsDataWorkbenches = true;
				mmInfo.ContainsWorkflows = true;
                mmInfo.ContainsADIFSchemes = true;
				mmInfo.ContainsDiagrams = true;

				if (mmInfo.Content == AlfaMetaModelInfo.Contents.None)
					return;
				List<IDefAttributes> localObjects = repoManager.GetLocalObjects(mmInfo);
				if (localObjects.Count == 0)
					return;
				// bLockedOnly is passed through to restrict the result to locked items.
				changeSet = repoManager.FindLocalChanges(localObjects, bLockedOnly);
			}

		}

		private void FindRemoteChanges()
		{
			changeSet = null;
			var mmInfo = new AlfaMetaModelInfo();
			mmInfo.Type = ms.ExpandManager.IsDeveloper ? AlfaMetaModelInfo.Types.Standard : AlfaMetaModelInfo.Types.Config;
			mmInfo.ContainsClassModel = true;
            mmInfo.ContainsMultiCultures = true;
            mmInfo.ContainsDbExtensions = true;
			mmInfo.ContainsPresentationModel = true;
            mmInfo.ContainsAPICultures = true;
			mmInfo.ContainsReports = true;
            mmInfo.ContainsPublications = true;
            mmInfo.ContainsEventTemplates = true;
            mmInfo.ContainsDataWorkbenches = true;
			mmInfo.ContainsWorkflows = true;
            mmInfo.ContainsADIFSchemes = true;
			mmInfo.ContainsDiagrams = true;

			if (mmInfo.Content == AlfaMetaModelInfo.Contents.None)
				return;
			// Unlike the local scan, an empty object list is still passed on to FindRemoteChanges.
			List<IDefAttributes> localObjects = repoManager.GetLocalObjects(mmInfo);

			changeSet = repoManager.FindRemoteChanges(localObjects);
		}

		private void CheckInLocalChanges(bool bSelectedOnly)
		{
			// Needs a prior find and data-set fetch; with changeSet or ds null this dereference
			// fails.
			changeSet.Unlock = true;
			int checkInItems = 0;
			
			foreach (AlfaDataSetRow row in ds.Rows)
			{
				if (bSelectedOnly && !row.IsSelected)
					continue;
				var repoItemInfo = row.Tag as RepositoryObjectInfo;

				if (repoItemInfo != null && repoItemInfo.HasLocalChanges)
				{
					// Items created in the database may be checked in without a check-out; any
					// other changed item aborts the whole check-in with an error.
					if (!repoManager.IsCheckedOutForEdit(repoItemInfo) && repoItemInfo.Operation != RepositoryObjectOperations.DB_CREATED)
					{
						throw new AlfaSystemException(string.Format(Tr.Translate("Object {0} is not checked out for Edit."), repoItemInfo.TechName));
					}
					repoItemInfo.CheckIn = true;
					checkInItems++;
				}
			}
			// This counts only the items marked CheckIn, so a set with no marked items is
			// rejected.
			if (checkInItems == 0)
				throw new AlfaSystemException(Tr.Translate("No objects found for Check-In"));		
			
			
			// The check-in comment is the repository user, a tab, then the current UTC time.
			string user = $"{repoManager.RepositoryUser}\t{DateTime.Now.ToUniversalTime()}";
			changeSet.Comment = user;
			repoManager.CheckInPendingChanges(changeSet);
			SaveChanges();
			// Refreshes with locked local changes so the grid drops the items just checked in.
			FindLocalChanges(true, true);
		}


		private void UpdateRemoteChanges(bool bSelectedOnly)
		{
			var objectsToApply = new List<RepositoryObjectInfo>();
			changeSet.Unlock = true;
			int selectedItems = 0;
			foreach (AlfaDataSetRow row in ds.Rows)
			{
				var repoItemInfo = row.Tag as RepositoryObjectInfo;
				if (repoItemInfo == null)
					continue;
				// Unselected rows are removed from the change set's meta-model, by object or by
				// deleted-object info. Example: 5 rows with 2 selected leaves 2 items, and
				// selectedItems is 2.
				if (bSelectedOnly && !row.IsSelected)
				{
					if (repoItemInfo.Object != null)
						changeSet.MetaModel.RemoveObject(repoItemInfo.Object);
					else if (repoItemInfo.DeletedObject != null)
						changeSet.MetaModel.UpdateObjectInfos.Remove(repoItemInfo.DeletedObject);
				}
				else
					selectedItems++;
			}
			if (selectedItems == 0)
				throw new AlfaSystemException(Tr.Translate("No objects found fto Update"));

			// The info is built from the reduced meta-model, so it covers only the items that were
			// kept.
			AlfaMetaModelInfo mmInfo = changeSet.MetaModel.CreateInfoForEntireContent();
			string applyOperationsFilePath = Path.Combine(AlfaRunTimeEnv.GetRunTimeBasePath(), Utils.CreateFileNameWithTime("UpdateFromMaster",".log"));
			StringBuilder sb = new StringBuilder((string)null);
			// A partial update reports only the count; a full update lists each nonzero created,
			// updated, deleted and conflict counter.
			if (bSelectedOnly)
				sb.AppendLine(string.Format(Tr.Translate("{0} Object(s) will be updated in your database."), selectedItems));
			else
			{
				sb.AppendLine(Tr.Translate("The following Latest Meta-Model Changes have been saved into your database:"));
				if (changeSet.RepoCreated > 0)
					sb.AppendLine(string.Format(Tr.Translate("{0} New Object(s) created"), changeSet.RepoCreated));
				if (changeSet.RepoUpdated > 0)
					sb.AppendLine(string.Format(Tr.Translate("{0} Existing Object(s) updated"), changeSet.RepoUpdated));
				if (changeSet.RepoDeleted > 0)
					sb.AppendLine(string.Format(Tr.Translate("{0} Existing Object(s) deleted"), changeSet.RepoDeleted));
				if (changeSet.RepoConflicts > 0)
					sb.AppendLine(string.Format(Tr.Translate("{0} Conflicts found. Please solve the problems in the Pending Changes Dialog"), changeSet.RepoConflicts));
			}
			// Configuration-mode update info carrying the pruned meta-model and the summary text
			// as its description.
			var mmUpdateInfo = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Configuration, mmInfo, changeSet.MetaModel);
			mmUpdateInfo.Name = "Update from Repository";
			mmUpdateInfo.Description = sb.ToString();
			mmUpdateInfo.CreationType = AlfaMMUpdateInfo.CreationTypes.Repository;
			RestartMSRequired = true;
		}



		private void SaveChanges()
		{
			// Messages from the save are collected here but not read afterwards.
			AlfaStrArray outMessages = new AlfaStrArray();
			ms.ExpandManager.SaveChanges(outMessages);
		}

		#endregion internal methods
	}
}
