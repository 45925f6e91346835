/*
 * Drives the bookmark editor view. On entering a new bookmark it takes an AppBookMarkArray from
 * the activating action's tag, writes the first bookmark's caption and XML content into the edited
 * instance, and links the instance to the current user. When the array holds exactly two
 * bookmarks, the "cmbExpView" combo offers View or Explorer, and both the button handler and the
 * exit handler read that choice through GetBmkSelIndex. The folder and share-checkbox handlers
 * fill their controls from the BELONGSTO folder reference and the PUBLIC value, and the parent
 * folder's PUBLIC flag is used whenever a folder is known. On exit PUBLIC is saved, and for a view
 * bookmark that has no content-area view object a view configuration instance is created in an
 * in-memory transaction and cross-linked with the bookmark.
 */
using System;
using AlfaCore;
using AlfaCore.ContentAreaRepository;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class BMK_EditorHandler : AlfaExecutable
	{
        /// <summary>
        /// Reference property holding the folder the bookmark belongs to; both the folder list and
        /// the share checkbox logic read it.
        /// </summary>
        protected const string Property = "BELONGSTO";

        /// <summary>
        /// Set in OnEnterView only for new instances and left null when an existing bookmark is
        /// opened, which is what makes OnExitView skip configuration creation. OnTargetChanged and
        /// OnExitView both use it, so they depend on OnEnterView having run first.
        /// </summary>
        private AppBookMarkArray bb;
        
		public BMK_EditorHandler()
		{
		}
	
		#region EditorHandler

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Looked up before the branch because both the new and the existing path may hide
                // it.
                AlfaControl cmb = aView.FindControl("cmbExpView") as AlfaControl;
                if (Cntx.IsInstanceNew(aView.BaseReference))
                {
                    // The action tag carries the bookmark candidates; index 0 supplies the default
                    // values before any combo choice is made.
                    bb = ((AlfaPresentationObject)aView.Activator).CurrentActionInfo.Tag as AppBookMarkArray;
                    AppBookMark bmk = bb[0];
                    aView.Caption = bmk.CreateCaption;
                    Cntx.PutValue(aView.BaseReference, "NAME", bmk.Caption);
                    Cntx.PutValue(aView.BaseReference, "CONTENT", XmlSerializableUtils.WriteXmlContent(bmk));
                    Cntx.AddRelation(aView.BaseReference, "USER", Cntx.ModelSource.User.Reference);
                    // Only a two-element array offers a choice; any other count hides the combo,
                    // so only the first bookmark is ever stored.
                    if (bb.Count != 2)
                    {
                        if (cmb != null)
                            cmb.Visible = false;
                    }
                    else
                    {
                        // Rows are built in the order View, then Explorer, so row index 0 maps to
                        // bb[0] and row 1 to bb[1], and GetBmkSelIndex relies on that order.
                        // Preselecting row 0 matches the bb[0] values already written above.
                        AlfaDataSet ds = Cntx.CreateDataSet("N", "");
                        ds.CreateDefaultInfo();
                        ds.AddEmptyRow();
                        ds.PutValue(0, "N", new AlfaStrValue(Tr.Translate("View")));
                        ds.AddEmptyRow();
                        ds.PutValue(1, "N", new AlfaStrValue(Tr.Translate("Explorer")));
                        ds.Select(0, true);
                        if (cmb != null)
                            cmb.DataSet = ds;
                    }
                }
                else
                {
                    // An existing bookmark gets no target choice, so the combo is hidden.
                    if (cmb != null)
                        cmb.Visible = false;
                }
            }
            catch (Exception exc)
            {
                // Errors are recorded on the view rather than rethrown, and every handler in this
                // class follows that pattern except OnExitView.
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetFolders(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference user = Cntx.GetCurrentUser().Reference;

                // Lists folder instances by NAME, filtered to those whose USER relation contains
                // the current user's reference text.
                AlfaSql Sql = new AlfaSql(AppBookMark.FolderClass, "NAME", "NAME");
                Sql.Where = "USER CONTAINS '" + user + "'";

                AlfaDataSet ds = Cntx.GetDataSet(Sql);
                AlfaReference r = Cntx.GetRefValue(aView.BaseReference, Property);
                // A bookmark that already belongs to a folder gets that folder preselected.
                if (!r.IsEmpty)
                    ds.Select(r, true);
                // The empty row lets the user choose no folder; it is added before sorting, so it
                // takes part in the sort.
                ds.AddEmptyRow();

                ds.Sort();
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void chkGetControlData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The bookmark's own PUBLIC value is used only when no parent folder can be found.
                AlfaValue value = Cntx.GetValue(aView.BaseReference, "PUBLIC");
                AlfaControl aCtrl1 = aView.FindControl("ComboBox1") as AlfaControl;
                bool bEnable = true;
                // The folder comes from the stored BELONGSTO reference, or else from the ComboBox1
                // selection.
                AlfaReference aParentId = GetParentFolder(aView, aCtrl1);

                if (aParentId.IsEmpty)
                {
                    SetControlData(value.Datum.ToString(), aCtrl, bEnable);
                    return;
                }
                value = Cntx.GetValue(aParentId, "PUBLIC");
                // A public folder forces the checkbox on and locks it. For example, parent PUBLIC
                // "1" gives Data "True" with Enabled false, while parent "0" gives "False" and the
                // box stays editable.
                bEnable = !(value.Datum.ToString() == "1");
                SetControlData(value.Datum.ToString(), aCtrl, bEnable);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Precedence is the stored property first, then the first selected row of the given
        /// control; Empty is returned when neither yields a folder.
        /// </summary>
        private AlfaReference GetParentFolder(IAlfaView aView, AlfaControl aCtrl1)
        {
            AlfaReference refValue = AlfaReference.Empty;
            refValue = Cntx.GetRefValue(aView.BaseReference, Property);
            if (!refValue.IsEmpty)
                return refValue;
            // An empty control has no selection to read, so the still-empty stored value is
            // returned.
            if (aCtrl1.IsEmpty)
                return refValue;
            AlfaRefArray sels = aCtrl1.DataSet.GetSelection();
            if (sels.Count > 0)
                refValue = sels[0];
            return refValue;
        }

        /// <summary>
        /// Turns the stored flag into checkbox text: only "1" counts as public, and any other
        /// value, including an empty one, gives "False".
        /// </summary>
        private void SetControlData(string isPublic, IAlfaControl aCtrl, bool bEnable)
        {
            aCtrl.Data = isPublic == "1" ? "True" : "False";
            aCtrl.Enabled = bEnable;
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void OnTargetChanged(IAlfaView aView , IAlfaControl aCtrl)
		{
            try
            {
                // The Edit1 text becomes the caption of the bookmark that is not selected, while
                // NAME, CONTENT and the edit box take the selected bookmark's caption. For
                // example, with the combo on row 1 (Explorer), bb[0] gets the typed text and the
                // instance is filled from bb[1].
                AlfaControl ctrl = aView.FindControl("Edit1") as AlfaControl;
                string newName = ctrl.Data;
                int index = GetBmkSelIndex(aView);
                // Maps 0 to 1 and any other index to 0, which fits the two-entry array.
                int index1 = index == 0 ? 1 : 0;
                bb[index1].Caption = newName;
                AppBookMark bmk = bb[index];
                Cntx.PutValue(aView.BaseReference, "NAME", bmk.Caption);
                Cntx.PutValue(aView.BaseReference, "CONTENT", XmlSerializableUtils.WriteXmlContent(bmk));
                ctrl.Data = bmk.Caption;
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView , Boolean bRes)
		{
            AlfaControl chbxCtrl = aView.FindControl("cbxShare") as AlfaControl;
            // Only the exact text "True" is stored as "True"; any other checkbox text is saved as
            // "False".
            string pPublic = chbxCtrl.Data == "True" ? "True" : "False";
            Cntx.PutValue(aView.BaseReference, "PUBLIC", pPublic);
            // bb is set only for new bookmarks, so an existing bookmark just saves PUBLIC.
            if (bb != null)
            {
                AlfaModelSource ms = Cntx.ModelSource;
                AppBookMark bmk = null;
                // With more than one bookmark the combo choice decides; a single bookmark always
                // uses index 0.
                if (bb.Count > 1)
                {
                    int index = GetBmkSelIndex(aView);
                    bmk = bb[index];
                }
                else
                    bmk = bb[0];
                if (bmk.ViewObject != null)
                {
                    AlfaView av = bmk.ViewObject as AlfaView;
                    if (av != null)
                    {
                        // A configuration instance is created only when the view has no
                        // content-area view object.
                        if (av.ObjectViewForContenArea == null)
                        {
                            string svc = "";
                            ViewConfigurationTable.EntryType et;
                            string tbody = "";
                            string dws = "";
                            // The data workbench path returns no dws value, so it stays empty when
                            // passed on below.
                            if (av.IsDataWorkbench)
                            {
                                (svc, et, tbody) = ContentRepositoryItemEditorHandler.GetDWBConfig(av);
                            }
                            else
                            {
                                (svc, et, tbody, dws) = ContentRepositoryItemEditorHandler.GetViewConfig(av);
                            }

                            // Instance creation and both reference writes run inside the in-memory
                            // transaction, and the finally block ends it even when saving throws.
                            ms.StartInMemoryTransaction(true);
                            bool success = false;
                            try
                            {
                                success = true;
                                AlfaInstance inst = ViewConfigurationTable.CreateInstance(ms);
                                string name = Cntx.GetStrValue(aView.BaseReference, "Name");
                                ContentRepositoryItemEditorHandler.SaveConfigurationToInst(ms, inst, false, svc, et, tbody, dws, name, "");
                                // Creates a two-way link: the bookmark points to the configuration
                                // through ConfigPropName, and the configuration points back
                                // through OWNING_BMK.
                                Cntx.PutValue(aView.BaseReference, AppBookMark.ConfigPropName, inst.Reference);
                                Cntx.PutValue(inst.Reference, "OWNING_BMK", aView.BaseReference);
                            }
                            finally
                            {
                                ms.EndInMemoryTransaction(success, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first selected row index of cmbExpView is used directly as an index into bb, so the
        /// combo rows must stay in the same order as the array.
        /// </summary>
        private int GetBmkSelIndex(IAlfaView aView)
        {
            AlfaControl ac = aView.FindControl("cmbExpView") as AlfaControl;
            return ac.DataSet.SelectedIndexes[0];
        }
        #endregion
    }
}
