/*
 * Shows system users in a grid and lets the operator create, edit and delete them through a dialog
 * and action-bar buttons, and run bulk actions on the selected rows. The constructor wires the
 * operation hook, optionally adds buttons, then calls Rescan, which loads an unfiltered data set
 * and builds the search panel once. The search panel's update event goes to OnUpdate, which checks
 * the pattern, builds a where clause, reloads the data set and reapplies the grid settings saved
 * from the previous one. The bulk handlers loop over the selected indexes, call the user manager
 * for each row, keep the last error message, then reload through OnUpdate and pick a message by
 * selection count.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using AlfaCore;
using BellaTra;
using QuanoLix;

namespace AlfaDesign
{
	public class AlfaSystemUserDataSetPanel : AlfaDataSetPanel
	{
		private AlfaMSAlias alias;
		private AlfaSystemUserSearchPanel aSearchPan;

		private System.ComponentModel.IContainer components;
		private Form mainForm;
		/// <summary>
		/// Captured from ds at the start of OnUpdate and applied to the reloaded data set, so the
		/// previous data set's settings carry over to the new one.
		/// </summary>
		private AlfaDataSetSettings dsSettings;
		/// <summary>
		/// Replaced by the constructor argument; GetDataSet sets a record cap only when this is
		/// non-zero, so 0 lists every user.
		/// </summary>
		private int maxUsers = 300;
		AlfaUserManager userManager;

		/// <summary>
		/// SystemUserOperationHandler rescans for New, RescannAll and Delete; Edit leaves the grid
		/// as it is.
		/// </summary>
		public enum Operations 
		{
			RescannAll,
			New,
			Edit,
			Delete
		}

		public delegate void SystemUserOperationHook(Operations oper, AlfaSystemUser aUser);
		/// <summary>
		/// The constructor adds SystemUserOperationHandler to this public delegate, so invoking it
		/// with New, RescannAll or Delete reloads the grid.
		/// </summary>
		public SystemUserOperationHook UserOperationDone;

		/// <summary>
		/// GetWhereStatement maps each value to one column: USER_NAME, FIRSTNAME, LASTNAME or
		/// EMAIL.
		/// </summary>
		public enum SearchTypes
		{
			EMail,
			UserName,
			FirstName,
			LastName
		}

		/// <summary>
		/// The search panel's UpdatePressed event uses this signature; Rescan connects it to
		/// OnUpdate.
		/// </summary>
		public delegate void SystemUserUpdateHook();

		/// <summary>
		/// Constructor. 
		/// </summary>
		public AlfaSystemUserDataSetPanel(AlfaModelSource ms, AlfaMSAlias alias, int maxUsers, Form mainForm, bool bShowActionBar = true) : base(bShowActionBar, false)
		{
			// The model source is used by the dialogs, by GetDataSet and by every action below.
			this.ms = ms;
			this.alias = alias;

			// Cached here, although some actions call ms.UserManager directly instead.
			userManager = ms.UserManager;

			UserOperationDone += new SystemUserOperationHook(SystemUserOperationHandler);
			this.maxUsers = maxUsers;

			this.mainForm = mainForm;
			// Create, Edit and Delete buttons exist only when the action bar is shown.
			if (bShowActionBar)
			{
				AddActionBarButtons();
			}
			// Runs last because Rescan passes mainForm and maxUsers to the search panel, so both
			// must already be set.
			Rescan();

		}

		#region basic operations
		public override void Rescan()
		{
			// Loads with an empty where clause, so a rescan lists users up to maxUsers regardless
			// of the current search pattern; GetDataSet also stores the result in ds.
			DataSet = GetDataSet();

			// The search panel is built and added on the first call only; later calls reuse it.
			if (aSearchPan == null)
			{
				aSearchPan = new AlfaSystemUserSearchPanel(this.mainForm, maxUsers);
				aSearchPan.Dock = DockStyle.Top;
				aSearchPan.UpdatePressed += new AlfaSystemUserDataSetPanel.SystemUserUpdateHook(this.OnUpdate);
				this.Controls.Add(aSearchPan);
			}
			// Translation runs after the search panel is added so its controls are translated too.
			FormsTr.TranslateControl(this);
		}

		protected override void AddActionBarButtons()
		{
			// The New drop-down has a single item, which opens the create dialog.
			ToolStripDropDownButton newBtn = AddDropDownButton(ButtonOperation.Create, Tr.Translate("New"), true, true);
			ToolStripMenuItem newUser = (ToolStripMenuItem)AddDropDownItem(newBtn, Tr.Translate("Create System User..."), Tr.Translate("Create System User..."), true, true);
			newUser.Click += new EventHandler(this.OnCreateBtnClicked);

			ToolStripButton edit = AddButton(ButtonOperation.Edit, null, Tr.Translate("Edit"), false, false);
			edit.Click += new EventHandler(this.OnEditBtnClicked);
			ToolStripButton delete = AddButton(ButtonOperation.Delete, null, Tr.Translate("Delete"), false, true);
			delete.Click += new EventHandler(this.OnDeleteBtnClicked);

		}

		/// <summary>
		/// Reached through UserOperationDone; all cases except Edit rebuild the data set through
		/// Rescan.
		/// </summary>
		private void SystemUserOperationHandler(Operations operation, AlfaSystemUser user)
		{
			switch(operation)
			{
				case Operations.New:
					Rescan();
					break;

				case Operations.RescannAll:
					Rescan();
					break;

				case Operations.Edit:
					break;

				case Operations.Delete:
					Rescan();
					break;
			}
		}

		#region button handling
		private void OnCreateBtnClicked(System.Object sender, System.EventArgs e)
		{
			CreateUser();
		}

		/// <summary>
		/// A blank user is handed to the dialog; on OK the list is reloaded with the current
		/// search, and the new row is found by the reference now held in aUser. If the new user
		/// does not match the search filter, FindRowByReference returns null and nothing is
		/// selected.
		/// </summary>
		private void CreateUser()
		{
			try
			{
				// open the dialog for creating a user
				AlfaSystemUser aUser = new AlfaSystemUser();
				AlfaSystemUserDialog aDlg = new AlfaSystemUserDialog(ms, aUser);
				DialogResult dlgResp = aDlg.ShowDialog(this);
				// A form shown with ShowDialog is only hidden when closed, so it is disposed here
				// once its result is read.
				aDlg.Dispose();
				if (dlgResp == DialogResult.OK)
				{
					OnUpdate();
					// Select the new created user
					AlfaDataSetRow row = grid.DataSet.Rows.FindRowByReference(aUser.Reference);
					if (row != null)
					{
						int index = grid.DataSet.Rows.IndexOf(row);
						SelectRow(index, true);
					}
				}
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void OnDeleteBtnClicked(System.Object sender, System.EventArgs e)
		{
			DeleteUser();
			// After deleting, the toggle buttons follow the remaining selection count, or 0 when
			// there is no grid or data set.
			int selCnt = 0;
			if(grid != null && grid.DataSet != null)
			{
				selCnt = grid.DataSet.Selection.Count;
			}
			actionBar.SetToggleButtonsStatus(selCnt);
		}

		/// <summary>
		/// After confirmation each non-null selected reference is removed from the store first and
		/// then from the data set; a failure on one user shows its error and the loop goes on with
		/// the next one.
		/// </summary>
		private void DeleteUser()
		{
			try
			{
					AlfaDataSet ds = grid.DataSet;

					if(AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected user(s) permanently?")))
					{
						// Repaints the panel after the confirmation box closes, before the wait
						// cursor is set.
						Refresh();
						Cursor oldCursor = this.Cursor;
						this.Cursor = Cursors.WaitCursor;
						AlfaRefArray selUsersRefs = ds.Selection;
						for(int i = 0 ; i < selUsersRefs.Count ; i++)
						{
							AlfaReference selUserRef = selUsersRefs[i];
							if(selUserRef != null)
							{
								try
								{
									userManager.RemoveUser(selUserRef);
									ds.RemoveRow(selUserRef);
								}
								catch(Exception x)
								{
									AlfaGui.ShowError(this, x);
								}
							}
						}
						// Reassigning the data set makes the grid show the rows left after
						// removal.
						this.DataSet = ds;
						this.Cursor = oldCursor;
					}
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void OnEditBtnClicked(System.Object sender, System.EventArgs e)
		{
			// The first selected row's reference is used after OnUpdate, so the row that gets
			// reselected is picked by reference, not by position.
			int sel = grid.DataSet.SelectedIndexes[0];
			AlfaReference userRef = grid.DataSet[sel].Reference;
			// The user is read fresh from the user manager rather than built from the grid row.
			AlfaSystemUser aUser = userManager.ReadSystemUser(userRef);
			AlfaSystemUserDialog aDlg = new AlfaSystemUserDialog(ms, aUser);
			DialogResult dlgRes = aDlg.ShowDialog(this);
			aDlg.Dispose();
			if(dlgRes == DialogResult.OK)
			{
				OnUpdate();
				// ds is null when GetDataSet failed, so reselection is skipped in that case.
				if (ds != null)
					SelectRow(userRef, true);
			}
		}

		/// <summary>
		/// For each selected row the user is read and marked through SetAsSelfReflectiveUser. A
		/// failure inside that call is logged, its message kept and the loop continues; any other
		/// failure shows an error and returns without reloading. Afterwards, with one selected row
		/// the kept error text or a success message is shown, with several only a summary, and with
		/// none no message.
		/// </summary>
		private void OnActionSetAsExecutesSelfReflectiveClicked(object sender, System.EventArgs e)
		{
			bool bChange = AlfaGui.ShowWarningYesNo(Tr.Translate("This action will specify the selected user as the Executes Self-Reflective Events user. Only one user can  be assigned as a self-reflective user. Would you like to proceed?"));
			bool errors = false;
			string errorMessage = "";
			if (bChange)
			{
				try
				{
					for (int i = 0; i < grid.DataSet.SelectedIndexes.Count; i++)
					{
						int sel = grid.DataSet.SelectedIndexes[i];
						AlfaReference userRef = grid.DataSet[sel].Reference;
						AlfaUser user = userManager.ReadUser(userRef);
						try
						{
							ms.UserManager.SetAsSelfReflectiveUser(user.Reference);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
							errorMessage = ex.Message;
							errors = true;
						}
					}
				}
				catch (Exception ex)
				{
					AlfaGui.ShowError(this, ex);
					return;
				}
				OnUpdate();	//Refresh the listview
				// Compose the message:
				if (grid.DataSet.SelectedIndexes.Count == 1)
				{
					if (!string.IsNullOrEmpty(errorMessage))
					{
						AlfaGui.ShowError(errorMessage);
					}
					else
					{
						AlfaGui.ShowInfo(Tr.Translate("The users have been successfully changed."));
					}
				}
				else if (grid.DataSet.SelectedIndexes.Count > 1)
				{
					if (errors)
					{
						AlfaGui.ShowInfo(Tr.Translate("The operation has been completed but errors have occurred."));
					}
					else
					{
						AlfaGui.ShowInfo(Tr.Translate("The users have been successfully changed."));	
					}
				}
			}
		}


		/// <summary>
		/// Same flow as the self-reflective action, calling SetAsInternalUser with true for each
		/// selected user.
		/// </summary>
		private void OnActionanActionSetAsInternalUserClickedClicked(object sender, System.EventArgs e)
		{
			bool bChange = AlfaGui.ShowWarningYesNo(Tr.Translate("This action will change the selected user(s) to Briritor-Managed user(s). Would you like to proceed?"));
			bool errors = false;
			string errorMessage = "";
			if (bChange)
			{
				try
				{
					for (int i = 0; i < grid.DataSet.SelectedIndexes.Count; i++)
					{
						int sel = grid.DataSet.SelectedIndexes[i];
						AlfaReference userRef = grid.DataSet[sel].Reference;
						AlfaUser user = userManager.ReadUser(userRef);
						try
						{
							ms.UserManager.SetAsInternalUser(user.Reference, true);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
							errorMessage =ex.Message;
							errors = true;
						}
					}
				}
				catch (Exception ex)
				{
					AlfaGui.ShowError(this, ex);
					return;
				}
				OnUpdate();	//Refresh the listview
				// Compose the message:
				if (grid.DataSet.SelectedIndexes.Count == 1)
				{
					if (!string.IsNullOrEmpty(errorMessage))
					{
						AlfaGui.ShowError(errorMessage);
					}
					else
					{
						AlfaGui.ShowInfo(Tr.Translate("The users have been successfully changed."));
					}
				}
				else if (grid.DataSet.SelectedIndexes.Count > 1)
				{
					if (errors)
					{
						AlfaGui.ShowInfo(Tr.Translate("The operation has been completed but errors have occurred."));
					}
					else
					{
						AlfaGui.ShowInfo(Tr.Translate("The users have been successfully changed."));	
					}
				}
			}
		}

		/// <summary>
		/// Calls CreateActivationMail with true for each selected user; the flag is the only
		/// difference from OnActionRegeneratePasswordClicked, which passes false. The end log line
		/// sits in finally, so it is written even when the outer catch returns early.
		/// </summary>
		private void OnActionRegenerateAndResetPasswordClicked(object sender, System.EventArgs e)
		{
			bool bCreateMail = AlfaGui.ShowWarningYesNo(Tr.Translate("This operation will reset the failed login count and generate a new password for the user. Would you like to proceed?"));
			bool errors = false;
			string errorMessage = "";
			if (bCreateMail)
			{
				try
				{
					LogHelper.WriteInfo(LogSubjects.Security, Tr.Translate("---------------  Reset Failed Login Count and Regenerate Password Action Started."));
					for (int i = 0; i < grid.DataSet.SelectedIndexes.Count; i++)
					{
						int sel = grid.DataSet.SelectedIndexes[i];
						AlfaReference userRef = grid.DataSet[sel].Reference;
						AlfaUser user = userManager.ReadUser(userRef);
						try
						{
							ms.UserManager.CreateActivationMail(user.Reference,true);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
							errorMessage =ex.Message;
							errors = true;
						}
					}
				}
				catch (Exception ex)
				{
					AlfaGui.ShowError(this, ex);
					return;
				}
				finally
				{
					LogHelper.WriteInfo(LogSubjects.Security, Tr.Translate("---------------  Reset Failed Login Count and Regenerate Password Finished."));
				}
				OnUpdate();	//Refresh the listview
				// Compose the message:
				if (grid.DataSet.SelectedIndexes.Count == 1)
				{
					if (!string.IsNullOrEmpty(errorMessage))
					{
						AlfaGui.ShowError(errorMessage);
					}
					else
					{
						AlfaGui.ShowInfo(Tr.Translate("The password has been successfully regenerated."));
					}
				}
				else if (grid.DataSet.SelectedIndexes.Count > 1)
				{
					if (errors)
					{
						AlfaGui.ShowInfo(Tr.Translate("The passwords have been regenerated with errors. See log for details."));
					}
					else
					{
						AlfaGui.ShowInfo(Tr.Translate("The passwords have been regenerated."));
					}
				}
			}
		}
		
		/// <summary>
		/// Same flow as the reset action but passes false to CreateActivationMail and logs failures
		/// under the Security subject.
		/// </summary>
		private void OnActionRegeneratePasswordClicked(object sender, System.EventArgs e)
		{
			bool bCreateMail = AlfaGui.ShowWarningYesNo(Tr.Translate("Do you really want to regenerate the password for the selected user(s)?"));
			bool errors = false;
			string errorMessage = "";
			if (bCreateMail)
			{
				try
				{
					LogHelper.WriteInfo(LogSubjects.Security, Tr.Translate("---------------  Regenerate Passwords Action Started."));
					for (int i = 0; i < grid.DataSet.SelectedIndexes.Count; i++)
					{
						int sel = grid.DataSet.SelectedIndexes[i];
						AlfaReference userRef = grid.DataSet[sel].Reference;
						AlfaUser user = userManager.ReadUser(userRef);
						try
						{
							ms.UserManager.CreateActivationMail(user.Reference,false);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Security, ex.Message, ex);
							errorMessage =ex.Message;
							errors = true;
						}
					}
				}
				catch (Exception ex)
				{
					AlfaGui.ShowError(this, ex);
					return;
				}
				finally
				{
					LogHelper.WriteInfo(LogSubjects.Security, Tr.Translate("Regenerate Passwords Finished."));
				}

				OnUpdate();	//Refresh the listview
				// Compose the message:
				if (grid.DataSet.SelectedIndexes.Count == 1)
				{
					if (!string.IsNullOrEmpty(errorMessage))
					{
						AlfaGui.ShowError(errorMessage);
					}
					else
					{
						AlfaGui.ShowInfo(Tr.Translate("The password has been successfully regenerated."));
					}
				}
				else if (grid.DataSet.SelectedIndexes.Count > 1)
				{
					if (errors)
					{
						AlfaGui.ShowInfo(Tr.Translate("The passwords have been regenerated with errors. See log for details."));
					}
					else
					{
						AlfaGui.ShowInfo(Tr.Translate("The passwords have been regenerated."));
					}
				}
			}
		}

		/// <summary>
		/// Removes the context instance stored under each selected user's reference. Unlike the
		/// other bulk actions, one failure stops the loop, shows the error and suppresses the
		/// success message; no reload follows.
		/// </summary>
		private void OnActionClearUserCntxSettingsClicked(object sender, EventArgs e)
		{
			bool ans = AlfaGui.ShowWarningYesNo(Tr.Translate("Do you really want to clear context settings for the selected user(s)?"));
			if (ans)
			{
				bool done = false;
				try
				{
					for (int i = 0; i < grid.DataSet.SelectedIndexes.Count; i++)
					{
						int sel = grid.DataSet.SelectedIndexes[i];
						AlfaReference userRef = grid.DataSet[sel].Reference;

						AlfaUser user = userManager.ReadUser(userRef);

						ms.ContextInstanceManager.Remove(user.Reference);
					}
					done = true;
				}
				catch (Exception x)
				{
					AlfaGui.ShowError(this, x);
				}

				if (done)
				{
					AlfaGui.ShowInfo(Tr.Translate("The user context settings have been successfully cleared."));
				}
			}
		}
		#endregion

		/// <summary>
		/// Opens an in-memory transaction; a user with an empty reference gets a newly created
		/// instance whose reference is written back into aUser before saving, while an existing
		/// user's instance is fetched for update. ok becomes true only after SaveIntoDatabase
		/// returns, so an exception ends the transaction with false and then propagates to the
		/// caller.
		/// </summary>
		private void SaveUser(AlfaSystemUser aUser)
		{
			ms.StartInMemoryTransaction(true);
			bool ok = false;
			try
			{
				AlfaInstance inst = null;
				if (aUser.Reference.IsEmpty)
				{
					inst = ms.Context.CreateInstance(AlfaUser.AlfaClass);
					aUser.Reference = inst.Reference;
				}
				else
				{
					inst = ms.Context.GetInstanceForUpdate(aUser.Reference);
				}
				aUser.SaveIntoDatabase(ms, inst);
				ok = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(ok, false);
			}
		}

		private AlfaDataSet GetDataSet()
		{
			// An empty where clause lists all users, subject only to the maxUsers cap.
			return GetDataSet("");
		}

		/// <summary>
		/// Returns AlfaDataSet.
		/// </summary>
		/// <returns></returns>
		private AlfaDataSet GetDataSet(string sqlWhere)
		{
			AlfaDataSet dataSet = null;

			try
			{
				//atention: do NOT change the columns sequence as follows
				string [] cols = new string[]{"USER_NAME", "EMAIL", "FIRSTNAME", "LASTNAME"};
				// Example: the four names become "USER_NAME,EMAIL,FIRSTNAME,LASTNAME" for the
				// query.
				string colStr = cols.ToCommaString();
				AlfaSql aSql = new AlfaSql(AlfaSystemUser.CLASS_NAME, colStr, "USER_NAME");
				if (maxUsers != 0)
					aSql.MaxRecCount = maxUsers;
				aSql.Where = sqlWhere;

				dataSet = ms.Context.GetDataSet(aSql);
				dataSet.Info = new AlfaDataSetInfo();
				// Display columns are located by name through GetColIndex and appear as User Name,
				// First Name, Last Name, Email with widths 15, 15, 15 and 20.
				dataSet.Info.CreateColInfo(Tr.Translate("User Name"), dataSet.GetColIndex("USER_NAME"), 15, true);
				dataSet.Info.CreateColInfo(Tr.Translate("First Name"), dataSet.GetColIndex("FIRSTNAME"), 15, true);
				dataSet.Info.CreateColInfo(Tr.Translate("Last Name"), dataSet.GetColIndex("LASTNAME"), 15, true);
				dataSet.Info.CreateColInfo(Tr.Translate("Email"), dataSet.GetColIndex("EMAIL"), 20, true);

			}
			catch (Exception ex)
			{
				// On failure the error is shown and null is returned, and ds is also set to null
				// below.
				AlfaGui.ShowError(this, ex);
			}

			// ds is shared state: OnUpdate captures settings from it and the edit handler checks
			// it before reselecting.
			ds = dataSet;
			return dataSet;
		}

		public AlfaRefArray GetSelectedUserRefs()
		{
			// Returns the references of the rows currently selected in the grid.
			return grid.DataSet.Selection;
		}

		/// <summary>
		/// Checks if the pattern of the search text box is valid.
		/// </summary>
		/// <returns>True if the pattern contains valid information, false otherwise.</returns>
		private bool IsPatternValid()
		{
			// Only a boolean search property can fail. "1", "0" and an empty pattern pass at once;
			// anything else is judged by the flag GetDeletionRequestedPattern sets. Example: "abc"
			// gives false and OnUpdate warns, while "t%" matches 'true' and passes.
			bool ret = true;
			//Check if the attribute type is bool.
			if (aSearchPan.BoolProperties.Contains(aSearchPan.Property.ToString()))
			{
				if (aSearchPan.Pattern == "1" || aSearchPan.Pattern == "0"
					|| string.IsNullOrEmpty(aSearchPan.Pattern))
				{
					return true;
				}
				//The search is for deletion requested.
				GetDeletionRequestedPattern(aSearchPan.Pattern, out ret);
			}
			return ret;
		}

		/// <summary>
		/// A user is deleted, an attribute is changed new user added, ...
		/// </summary>
		private void OnUpdate()
		{
			// Settings are taken from the data set still on screen before it is replaced.
			if (ds != null)
			{
				dsSettings = ds.GetSettings();
			}

			if (!IsPatternValid())
			{
				AlfaGui.ShowWarning(string.Format(Tr.Translate("The property '{0}' is a property of the type Boolean.\r\nPlease select True or False for the criteria."), aSearchPan.Property));
				aSearchPan.HighlightPattern();
				return;
			}

			// Example: property UserName with pattern "adm%" gives " USER_NAME Like 'adm%'"; an
			// empty pattern leaves the clause empty and lists all users.
			string whereStm = "";
			if (aSearchPan.Pattern != "")
				whereStm = whereStm + " " + GetWhereStatement(aSearchPan.Property, aSearchPan.Pattern);

			if (whereStm.StartsWith("(AND"))
				whereStm += ")";

			AlfaDataSet dataSet = GetDataSet(whereStm);
			// A null or empty result is shown directly, skipping settings, button update and
			// resize.
			if (AlfaDataSet.IsNullOrEmpty(dataSet))
			{
				this.DataSet = dataSet;
				return;
			}

			//set the projects DataSet and apply all the DataSetSettings to the table.
			if (dsSettings != null)
			{
				dataSet.ApplySettings(dsSettings);
			}

			//deactivate the edit/delete buttons (if no user is selected)
			if (dataSet.Selection.Count == 0)
				actionBar?.SetToggleButtonsStatus(0);

			this.DataSet = dataSet;

			// Forces a resize so the containing form adapts to the new grid content.
			AlfaResizeableForm.ForceResize(this);
		}

		private string GetWhereStatement(SearchTypes srchType, string pattern)
		{
			// The pattern passes through AlfaSql.GetSqlString before being placed in quotes; % and
			// _ in it still act as LIKE wildcards.
			pattern = AlfaSql.GetSqlString(pattern);
			string where = "";
			// A value with no case here leaves the clause empty.
			switch (srchType)
			{
				case SearchTypes.UserName:
					where = "USER_NAME Like '" + pattern + "'";
					break;

				case SearchTypes.FirstName:
					where = "FIRSTNAME Like '" + pattern + "'";
					break;

				case SearchTypes.LastName:
					where = "LASTNAME Like '" + pattern + "'";
					break;

				case SearchTypes.EMail:
					where = "EMAIL Like '" + pattern + "'";
					break;
			}
			return where;
		}

		/// <summary>
		/// Builds a clause on Person.DeletionRequested, padded with spaces, and sets isBoolPattern
		/// when the pattern means true, false or a wildcard matching either.
		/// </summary>
		private string GetDeletionRequestedPattern(string pattern,out bool isBoolPattern)
		{
			string result = "";
			isBoolPattern = false;

			string tmpPattern = AlfaSql.GetSqlString(pattern);
			// Default LIKE clause, kept when none of the branches below applies.
			result = " Person.DeletionRequested Like '" + tmpPattern + "' ";
			// An empty pattern turns into "%" after the default clause is built, so it goes to the
			// wildcard branch, which matches both values.
			if (string.IsNullOrEmpty(tmpPattern))
			{
				tmpPattern = "%";
			}

			// "true" in any letter case, or "1", selects rows flagged 1; "false" or "0" selects
			// rows that are null or 0.
			if (tmpPattern.ToLowerInvariant() == "true" || tmpPattern == "1")
			{
				result = " Person.DeletionRequested = 1 ";
				isBoolPattern = true;
			}
			else if (tmpPattern.ToLowerInvariant() == "false" || tmpPattern == "0")
			{
				result = " (OR Person.DeletionRequested IS NULL Person.DeletionRequested = 0) ";
				isBoolPattern = true;
			}
			else if (tmpPattern.Contains("%"))
			{
				// For a wildcard pattern the database itself decides whether the lower-cased
				// pattern LIKE-matches 'true' or '1', and then 'false' or '0', using a one-row
				// SELECT; Oracle needs FROM DUAL for a SELECT without a table.
				string tmp = tmpPattern.ToLowerInvariant();

				string sql = "SELECT 1 ";
				if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
				{
					sql = sql + " FROM DUAL ";
				}
				sql = sql + " WHERE 'true' LIKE '" + tmp + "'";
				sql = sql + " OR '1' LIKE '" + tmp + "'";
				bool isTrueCheck = false;
				AlfaDataSet ds = ms.GetDataSetSql(sql);
				if (ds != null && ds.Count > 0)
				{
					isTrueCheck = true;
				}

				sql = "SELECT 1 ";
				if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
				{
					sql = sql + " FROM DUAL ";
				}
				sql = sql + " WHERE 'false' LIKE '" + tmp + "'";
				sql = sql + " OR '0' LIKE '" + tmp + "'";
				bool isFalseCheck = false;
				ds = ms.GetDataSetSql(sql);
				if (ds != null && ds.Count > 0)
				{
					isFalseCheck = true;
				}
				isBoolPattern = isTrueCheck || isFalseCheck;

				// Example: "%e" matches both 'true' and 'false', so the clause covers null, 0 and
				// 1; "t%" matches only the true case, and "x%" matches neither, so the LIKE clause
				// stays and isBoolPattern is false.
				if (isTrueCheck && isFalseCheck)
				{
					result = " (OR Person.DeletionRequested IS NULL Person.DeletionRequested = 0 Person.DeletionRequested = 1 ) ";
				}
				else if (isTrueCheck)
				{
					result = " (OR Person.DeletionRequested = 1 ) ";
				}
				else if (isFalseCheck)
				{
					result = " (OR Person.DeletionRequested IS NULL Person.DeletionRequested = 0 ) ";
				}
			}
			return " " + result + " ";
		}

		#endregion

		#region Code generated by designer

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.Name = "AlfaAdminUserDataSetPanel";
			this.ResumeLayout(false);
		}
		#endregion

	}

}
