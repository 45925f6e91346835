/*
 * Shows user profiles in a grid and lets the user create, edit and delete them. The base panel
 * reads ALFA_USERPROFILE rows through the model source and writes changes inside in-memory
 * transactions. The design subclass builds its rows from the user manager's in-memory profile list
 * and only flags the expand manager as changed. After each successful action the data set is
 * rebuilt, the row is reselected where applicable, and the matching hook is raised. The cached
 * name list is read from ds, so callers refresh it after assigning DataSet.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using BellaTra;

namespace AlfaDesign {
	public class AlfaProfilesDataSetPanel: AlfaDataSetPanel {
		/// <summary>
		/// Names of all listed profiles, taken from column 0 of each row, and handed to every
		/// profile dialog.
		/// </summary>
		protected AlfaStrArray profiles;
		/// <summary>
		/// Optional callbacks raised after a delete, create or edit succeeds; each is checked for
		/// null before the call.
		/// </summary>
		public  DeleteHook DeleteProfileDone;
		public  CreateHook CreateProfileDone;
		public  EditHook EditProfileDone;
			
		public AlfaProfilesDataSetPanel(AlfaModelSource ms, bool bShowActionBar) : base(bShowActionBar) {
			this.ms = ms;
			// The data is first loaded when the control's Load event fires, not in the
			// constructor.
			Load += new EventHandler(OnPanelLoad);
		}

		protected virtual void OnPanelLoad(Object sender, EventArgs e) {
			Rescan();
		}

		public override void Rescan() {
			// DataSet is assigned before the names are read, because GetProfilesNames walks ds.
			DataSet = GetDataSet();
			profiles =  GetProfilesNames();
		}
	    
		protected virtual AlfaDataSet GetDataSet() {
			AlfaSql sql = new AlfaSql("ALFA_USERPROFILE", "NAME,DESCRIPTION,TYPE,ANONYMOUS,GUIDE_PAGE,VIEW_SCHEME,USEARIA,HELP_INDEX,ADMINISTRATIVE");
			AlfaDataSet ds = ms.GetDataSet(sql);
		    
			// TypeName holds readable text for the integer TYPE column and is filled in for every
			// row by the loop below.
			ds.AddColumn("TypeName", AlfaValueType.String, false);
			int typeidx = ds.GetColIndex("TYPE");
			for (int i = 0; i < ds.Count; i ++) {
				AlfaDataSetRow row = ds[i];
				AlfaIntValue intVal = (AlfaIntValue) row[typeidx];
				// An undefined TYPE falls back to the ReadOnly name; otherwise the integer is cast
				// to UserProfileType, so a stored value becomes that enum member's name.
				string typename = UserProfileType.ReadOnly.ToString();
				if (intVal.Defined()) {
					typename = ((UserProfileType) intVal.Datum).ToString();
				}
				AlfaStrValue stringVal = new AlfaStrValue(typename);
				row.Values[ds.GetColIndex("TypeName")] = stringVal;
			}
			CreateDataSetInfo(ds);
			return ds;
		}

		/// <summary>
		/// Only these eight columns get display info; HELP_INDEX, TYPE and any extra columns stay
		/// in the data set without it.
		/// </summary>
		protected void CreateDataSetInfo(AlfaDataSet aDs) {
			aDs.Info = new AlfaDataSetInfo();
			aDs.Info.CreateColInfo(Tr.Translate("Name"), aDs.GetColIndex("NAME"), 15, true);
			aDs.Info.CreateColInfo(Tr.Translate("Type"), aDs.GetColIndex("TypeName"), 15, true);
			aDs.Info.CreateColInfo(Tr.Translate("Use for Anonymous Users"), aDs.GetColIndex("ANONYMOUS"), 10, true);
			aDs.Info.CreateColInfo(Tr.Translate("Guide Page"), aDs.GetColIndex("GUIDE_PAGE"), 20, true);
			aDs.Info.CreateColInfo(Tr.Translate("View Scheme"), aDs.GetColIndex("VIEW_SCHEME"), 20, true);
			aDs.Info.CreateColInfo(Tr.Translate("Use WAI-ARIA"), aDs.GetColIndex("USEARIA"), 10, true);
			aDs.Info.CreateColInfo(Tr.Translate("Description"), aDs.GetColIndex("DESCRIPTION"), 20, true);
			aDs.Info.CreateColInfo(Tr.Translate("Administrative"), aDs.GetColIndex("ADMINISTRATIVE"), 10, true);
		}

		protected override void AddActionBarButtons() {
			// New is a drop-down whose only item opens the create dialog.
			ToolStripDropDownButton btNew = AddDropDownButton(ButtonOperation.Create, Tr.Translate("New"), true, true);
			ToolStripDropDownItem itemNewDefault = (ToolStripDropDownItem)AddDropDownItem(btNew, Tr.Translate("Create User Profile..."), true, true);
			itemNewDefault.Click += new EventHandler(OnCreateBtnClicked);
            
			ToolStripButton btEdit = AddButton(ButtonOperation.Edit, null, Tr.Translate("Edit"), false, false);
			btEdit.Click += new EventHandler(OnEditBtnClicked);

			ToolStripButton btDelete = AddButton(ButtonOperation.Delete, null, Tr.Translate("Delete"), false, true);
			btDelete.Click += new EventHandler(OnDeleteBtnClicked);
		}

		protected virtual void OnCreateBtnClicked(Object sender, EventArgs e) {
			AlfaUserProfile profile = new AlfaUserProfile();
			// A fresh profile with an empty description is edited in the dialog, which also
			// receives the current name list.
			AlfaProfileDialog dlg = new AlfaProfileDialog(profiles, profile, "");
			DialogResult result = dlg.ShowDialog(this);
			dlg.Dispose();
			if (result == DialogResult.OK) {
				// The description and workflow template entered in the dialog are saved with the
				// new profile.
				AlfaReference profileRef = SaveProfile(profile, dlg.Description, dlg.WorkflowTemplate);
				// An empty reference means SaveProfile failed and already showed the error, so the
				// grid is left as it was.
				if (profileRef.IsEmpty)
					return;
                        
				DataSet = GetDataSet();
				// The new row is found by its reference, because its index after reloading is not
				// known.
				SelectRow(profileRef, true);
				profiles = GetProfilesNames();
				if (CreateProfileDone != null)
					CreateProfileDone(profileRef);
			}
		}

		/// <summary>
		/// Writes the dialog's values into a stored instance. A profile with an empty reference
		/// gets a new instance; otherwise the existing instance is fetched for update. Description
		/// and workflow are stored after SaveIntoInstance.
		/// </summary>
		AlfaReference SaveProfile(AlfaUserProfile profile, string description, string workflowTemplate) {
			AlfaInstance prof = null;
			bool done = false;
			try {
				ms.StartInMemoryTransaction(true);
				if(profile.Reference.IsEmpty)
					prof = ms.Context.CreateInstance(AlfaUserProfile.AlfaClass);
				else
					prof = ms.GetInstanceForUpdate(profile.Reference);
				profile.SaveIntoInstance(prof);
				prof.PutValue("DESCRIPTION", description);
				prof.PutValue("WORKFLOW", workflowTemplate);
				done = true;
			}
			catch (Exception ex) {
				AlfaGui.ShowError(this, ex);
			}
			finally {
				// The transaction always ends, with done passed as the first argument; done is
				// true only if every step above finished without throwing.
				ms.EndInMemoryTransaction(done, false);
			}
			// If any step throws, the error has been shown and an empty reference is returned.
			if (!done)
				return AlfaReference.Empty;
			return prof.Reference;
		}

		protected AlfaStrArray GetProfilesNames() {
			AlfaStrArray names = new AlfaStrArray();
			for( int i = 0; i < ds.Count; i ++ ) {
				AlfaDataSetRow row = ds[i];
				// Rows with no values are skipped; otherwise the first value is cast to string, so
				// column 0 must hold the name.
				if( row.Values.Count > 0 ) {
					string name = (string)row.Values[0].Datum;
					names.Add(name);
				}
			}
			return names;
		}

		protected virtual void OnEditBtnClicked(Object sender, EventArgs e) {
			// Only the first selected row is edited.
			int row = grid.DataSet.SelectedIndexes[0];
			AlfaDataSetRow datarow = ds[row];
			AlfaReference objectRef = datarow.Reference;

			AlfaUserProfile userProfile = new AlfaUserProfile();
			AlfaInstance profile = ms.Context.GetInstance(datarow.Reference);
			// The profile is read fresh from the stored instance, while the description comes from
			// the grid row.
			userProfile.ReadFromInstance(profile, ms);
			string description = datarow.GetString(ds.GetColIndex("DESCRIPTION"), true);
			AlfaProfileDialog dlg = new AlfaProfileDialog(profiles, userProfile, description);

			DialogResult result = dlg.ShowDialog(this);
			dlg.Dispose();
			if (result == DialogResult.OK) {
				if (SaveProfile(userProfile, dlg.Description, dlg.WorkflowTemplate).IsEmpty)
					return;
				DataSet = GetDataSet();
				// After reloading, the same index is selected again rather than the reference,
				// unlike the create path.
				SelectRow(row, true);
				profiles = GetProfilesNames();
				if (EditProfileDone != null)
					EditProfileDone(objectRef);
			}
		}

		/// <summary>
		/// Every selected reference is deleted in one transaction, so one failure stops the loop
		/// and done stays false.
		/// </summary>
		protected virtual void OnDeleteBtnClicked(Object sender, EventArgs e) {
			if (AlfaGui.ShowWarningYesNo("Are you sure to delete the selected profile(s) permanently?")) {
				AlfaRefArray selection = grid.DataSet.Selection;
				bool done = false;
				try {
					ms.StartInMemoryTransaction(true);
					for (int i = 0; i < selection.Count; i++) {
						AlfaReference profile = selection[i];
						ms.DeleteInstance(profile);
					}
					done = true;
				}
				catch (Exception ex) {
					AlfaGui.ShowError(this, ex);
				}
				finally {
					ms.EndInMemoryTransaction(done, false);
					// The grid and name list are reloaded even after a failure, but the hook gets
					// the selection only when every delete succeeded.
					DataSet = GetDataSet();
					profiles = GetProfilesNames();
					if (done && DeleteProfileDone != null)
						DeleteProfileDone(selection);
				}
			}
		}
	}

	/// <summary>
	/// Works on the user manager's in-memory profile list instead of stored instances; changes are
	/// only marked through ExpandManager.Changed.
	/// </summary>
	public class AlfaDesignProfilesDataSetPanel : AlfaProfilesDataSetPanel {
		public AlfaDesignProfilesDataSetPanel(AlfaModelSource ms, bool bShowActionBar) : base(ms, bShowActionBar) {
		}

		protected override AlfaDataSet GetDataSet() {
			// Columns are added by hand in the same order as the base query, so NAME is column 0
			// as GetProfilesNames needs.
			AlfaDataSet ds = new AlfaDataSet("", "");
			ds.ModelSource = ms;
			ds.AddColumn("NAME", AlfaValueType.String, false);
			ds.AddColumn("DESCRIPTION", AlfaValueType.String, false);
			ds.AddColumn("TYPE", AlfaValueType.Integer, false);
			ds.AddColumn("ANONYMOUS", AlfaValueType.Boolean, false);
			ds.AddColumn("GUIDE_PAGE", AlfaValueType.String, false);
			ds.AddColumn("VIEW_SCHEME", AlfaValueType.String, false);
			ds.AddColumn("USEARIA", AlfaValueType.Boolean, false);			
			ds.AddColumn("HELP_INDEX", AlfaValueType.String, false);
			ds.AddColumn("ADMINISTRATIVE", AlfaValueType.Boolean, false);

			// If one of these extra columns throws, it is logged and the remaining columns in this
			// block are skipped, while the mandatory columns and TypeName are still added.
			try {
				ds.AddColumn("CUSTOM_HELP_INDEX", AlfaValueType.String, false);			
				ds.AddColumn("WF_ACTIVITIES_EXPLORER", AlfaValueType.String, false);			
				ds.AddColumn("STANDARD_HELP_VISIBLE", AlfaValueType.Boolean, false);			
				ds.AddColumn("AUTOMATED_HELP_INDEX", AlfaValueType.String, false);			
				ds.AddColumn("AUTOMATED_HELP_ENABLED", AlfaValueType.Boolean, false);			
				ds.AddColumn("FAQBOT_ENABLED", AlfaValueType.Boolean, false);			
				ds.AddColumn("FEEDBACKBOT_ENABLED", AlfaValueType.Boolean, false);			
				ds.AddColumn("CHECKFEEDBACK_ENABLED", AlfaValueType.Boolean, false);			
			}
			catch (Exception e) {
				LogHelper.WriteDebug(LogSubjects.Server, e.Message, e, false);
			}
		    
			ds.AddColumn("TypeName", AlfaValueType.String, false);
			AlfaUserProfileArray profiles = ms.UserManager.Profiles;
			// Rows follow the order of UserManager.Profiles, so a row index equals the profile's
			// list index.
			for (int i = 0; i < profiles.Count; i ++) {
				AlfaUserProfile profile = profiles[i];
				AlfaDataSetRow row = ds.AddEmptyRow();
				SetRowValues(ds, row, profile);
			}
			CreateDataSetInfo(ds);
			return ds;
		}

		protected void SetRowValues(AlfaDataSet ds, AlfaDataSetRow aRow, AlfaUserProfile aProfile) {
			// The row's Tag keeps the profile object itself, which edit and delete cast back to
			// change or remove it.
			aRow.Tag = aProfile;
			ds.SetValue(aRow, "NAME", aProfile.Name);
			ds.SetValue(aRow, "DESCRIPTION", aProfile.Description);
			ds.SetValue(aRow, "TYPE", aProfile.Type);
			ds.SetValue(aRow, "ANONYMOUS", aProfile.Anonymous);
			ds.SetValue(aRow, "GUIDE_PAGE", aProfile.GuidePage);
			ds.SetValue(aRow, "VIEW_SCHEME", aProfile.ViewScheme);
			ds.SetValue(aRow, "USEARIA", aProfile.UseAria);
			ds.SetValue(aRow, "HELP_INDEX", aProfile.HelpIndex);
			ds.SetValue(aRow, "ADMINISTRATIVE", aProfile.IsAdmin);
			// Same guard as the extra columns: a failure here is logged and the remaining optional
			// values in this block stay unset.
			try {
				ds.SetValue(aRow, "CUSTOM_HELP_INDEX", aProfile.CustomHelpIndex);
				ds.SetValue(aRow, "WF_ACTIVITIES_EXPLORER", aProfile.WfActivitiesExplorer);
				ds.SetValue(aRow, "STANDARD_HELP_VISIBLE", aProfile.StandardHelpVisible);
				ds.SetValue(aRow, "AUTOMATED_HELP_INDEX", aProfile.AutomatedHelpIndex);
				ds.SetValue(aRow, "AUTOMATED_HELP_ENABLED", aProfile.AutomatedHelpEnabled);
				ds.SetValue(aRow, "FAQBOT_ENABLED", aProfile.HelpBotEnabled);
				ds.SetValue(aRow, "FEEDBACKBOT_ENABLED", aProfile.FeedbackBotEnabled);
				ds.SetValue(aRow, "CHECKFEEDBACK_ENABLED", aProfile.EnableCheckFeedbackSameObject);
			}
			catch (Exception e) {
				LogHelper.WriteDebug(LogSubjects.Server, e.Message, e, false);
			}
			ds.SetValue(aRow, "TypeName", aProfile.Type.ToString());
		}

		protected override void OnCreateBtnClicked(Object sender, EventArgs e) {
			AlfaUserProfile profile = new AlfaUserProfile();
			// The name list is refreshed before the dialog opens, because this subclass does not
			// refresh it after saving.
			profiles = GetProfilesNames();
			AlfaProfileDialog dlg = new AlfaProfileDialog(profiles, profile, "");

			DialogResult result = dlg.ShowDialog(this);
			dlg.Dispose();
			if (result == DialogResult.OK) {
				profile.Description = dlg.Description;
				// Adding the profile to the list is the only save step; ExpandManager.Changed
				// marks the model as modified.
				ms.UserManager.Profiles.Add(profile);
				ms.ExpandManager.Changed = true;
                        
				DataSet = GetDataSet();
				// Count - 1 is the last row, so this assumes Add appended the profile at the end;
				// with 3 profiles the new one is selected at index 3.
				SelectRow(ms.UserManager.Profiles.Count - 1, true);

				if (CreateProfileDone != null)
					CreateProfileDone(AlfaReference.Empty);  //pass empty ref because the profile is made in memory
			}
		}

		protected override void OnEditBtnClicked(Object sender, EventArgs e) {
			int row = grid.DataSet.SelectedIndexes[0];
			AlfaDataSetRow datarow = ds[row];

			// The dialog edits the tagged profile object directly, so a cancelled dialog may still
			// leave changes in it.
			AlfaUserProfile profile = (AlfaUserProfile)datarow.Tag;

			profiles = GetProfilesNames();
			AlfaProfileDialog dlg = new AlfaProfileDialog(profiles, profile, profile.Description);

			DialogResult result = dlg.ShowDialog(this);
			dlg.Dispose();
			if (result == DialogResult.OK) {
				profile.Description = dlg.Description;
				// Both the profile and the expand manager are flagged so the edit is noticed.
				profile.Changed = true;
				ms.ExpandManager.Changed = true;
                        
				DataSet = GetDataSet();
				SelectRow(row, true);

				if (EditProfileDone != null)
					EditProfileDone(AlfaReference.Empty);  //pass the empty AlfaReference because the profile is made in memory
			}
		}

		protected override void OnDeleteBtnClicked(Object sender, EventArgs e) {
			if (AlfaGui.ShowWarningYesNo("Are you sure to delete the selected profile(s) permanently?")) {
				// Deletion follows the grid's selected indexes, and each tagged profile is removed
				// through the user manager.
				AlfaIntArray indexes = DataSet.SelectedIndexes;
				for (int i = 0; i < indexes.Count; i++) {
					AlfaUserProfile profile = (AlfaUserProfile)DataSet[indexes[i]].Tag;
					ms.UserManager.RemoveProfile(profile);
				}	
				ms.ExpandManager.Changed = true;
			 
				// Only the data set is rebuilt here; the name list is refreshed the next time
				// create or edit opens a dialog.
				DataSet = GetDataSet();

				if (DeleteProfileDone != null)
					DeleteProfileDone(new AlfaRefArray()); //pass empty array because the profiles are made in memory
			}
		}
	}
}
