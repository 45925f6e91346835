/*
 * Backs an application editor view. It records the application's name, version and ICT object when
 * the view opens. When the view closes after a save it applies a rename, an ICT object change and
 * any queued role edits. It also supplies a read-only grid of the applications in a group, and an
 * editable roles grid. The roles grid is built once and cached in dsRoles. Create and Delete
 * actions on that grid only change the grid and queue GUIOperation entries in guiOperations.
 * CreateDeleteRoles turns those entries into Role instances or deletions in OnExitView, so role
 * edits reach the data only when the view closes successfully.
 */
using System;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class APP_EditorHandler : ArtifactEditorHandler
    {
        public APP_EditorHandler()
        {
        }
        /// <summary>
        /// Created on first read of ApplicationMngr and then reused for the rest of the handler's
        /// life.
        /// </summary>
        private ApplicationManager? _appMngr;

        private ApplicationManager ApplicationMngr
        {
            get
            {
                if (_appMngr == null)
                {
                    _appMngr = SolutionFactory.CreateApplicationManager(Cntx);
                }

                return _appMngr;
            }
        }

        /// <summary>
        /// Snapshots taken in OnEnterView. OnExitView compares the instance against them to decide
        /// whether to rename the application or change its ICT object.
        /// </summary>
        AlfaValue oldName;
        string oldVersion = "";
        string releaseStatus = "";
        AlfaReference ictObject = AlfaReference.Empty;
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
			base.OnEnterView(aView);
            try
            {
                // oldName is later compared with AlfaTrValue.CompareValues, not with a string
                // test, because Name is kept as an AlfaValue.
                oldName = Cntx.GetValue(aView.BaseReference, "Name").GetCopy();
                oldVersion = Cntx.GetStrValue(aView.BaseReference, "Version");
                releaseStatus = Cntx.GetStrValue(aView.BaseReference, "Status", false);

                ictObject = Cntx.GetRefValue(aView.BaseReference, "ICTObject");
                
            }
            catch (Exception e)
            {
                // A failed read is shown on the view instead of being thrown, so the snapshots may
                // keep their earlier values.
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public virtual void OnSelect(IAlfaView aView, AlfaActionInfo anInfo)
        {
			base.OnEnterView(aView);
            try
            {
                anInfo.NextOperation = ButtonOperation.Select;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }




        [AlfaMethod("EditorHandler", "OnDeleteInstance")]
        public virtual void OnDeleteInstance(IAlfaView aView, AlfaActionInfo anInfo)
        {
            
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // Nothing is applied unless bRes is true. The base handler runs first, and if it
            // flagged an error the method stops here so no rename, ICT or role changes follow a
            // failed base step.
            if (bRes)
            {
                base.OnExitView(aView, bRes);
                if (aView.ErrorState.IsError)
                    return;

				
				try
				{
                    // A new instance gets a default platform and its name set once. For an
                    // existing one, a change to either field triggers a rename: Name unchanged but
                    // Version "1.0" becoming "1.1" still calls ChangeApplicationName.
                    if (Cntx.IsInstanceNew(aView.BaseReference))
                    {
                        PlatformManager.CreateDefaultPlatform(Cntx, aView.BaseReference);
                        ApplicationManager.ChangeApplicationName(Cntx, aView.BaseReference);
                    }
                    else
                    {
                        // check for renaming
                        AlfaValue newName = Cntx.GetValue(aView.BaseReference, "Name");
                        string newVersion = Cntx.GetStrValue(aView.BaseReference, "Version");

                        if (!AlfaTrValue.CompareValues(newName, oldName)
                            || newVersion != oldVersion)
                        {
                            ApplicationManager.ChangeApplicationName(Cntx, aView.BaseReference);
                        }
                    }


                    AlfaReference newICTObject = Cntx.GetRefValue(aView.BaseReference, "ICTObject");
                    // Compared against the reference read on entry, so ChangeICTObject runs only
                    // when the user picked a different ICT object during this visit.
                    if (!ictObject.Equals(newICTObject))
                    {
                        ICTObjectVersionManager.ChangeICTObject(Cntx, aView.BaseReference, newICTObject);
                    }

                    ValidateObjectDomain(aView);
                    // Role rows added or deleted in the grid are written here, after validation,
                    // inside the same try block, so a failure is reported on the view.
                    CreateDeleteRoles( aView);
				}
				catch (Exception e)
				{
					aView.ErrorState.Set( e, AppError.Error);
				}
            }
        }

        [AlfaMethod("EditorHandler", "GE_OnGetDataSet")]
        public void GroupEditor_OnGetDataSet(AlfaPresentationGroupEditor anObject)
        {
            try
            {
                // The group grid is read-only: it lists applications but cannot add or remove
                // them.
                anObject.AllowCreate = false;
                anObject.AllowDelete = false;

                anObject.DataSet = null;
                AlfaStrArray valueColumns = new AlfaStrArray("Name,Version,ObjectState,StartDate,EndDate", ',');
                
                AlfaSql sql = new AlfaSql("Application", valueColumns.ToCommaString(), valueColumns.ToCommaString());
                // Selects applications whose ApplicationGroups contains the group being edited.
                sql.Where = "ApplicationGroups CONTAINSOR '" + anObject.BaseReference + "'";
                sql.AutoDSInfo = true;
                anObject.DataSet = Cntx.GetDataSet(sql);
                // Merges Version into the Name column with " v." as the separator, so each row
                // shows name and version together.
                anObject.DataSet.JoinColumns("Name,Version","Name", " v.");

                // Row numbers appear only when the view stands alone, not when it is embedded in
                // another content area.
                anObject.DataSet.Info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        #region Roles
        /// <summary>
        /// Built on the first OnGetRoles call and then reused and edited in place by OnManageRoles.
        /// OnManageRoles dereferences it with the null-forgiving operator, so the grid must be
        /// fetched before any action runs.
        /// </summary>
        AlfaDataSet? dsRoles = null;


        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetRoles(AlfaPresentationDataSet anObj)
        {
            try
            {
                if (dsRoles == null)
                {
					string className = Cntx.GetClassName(anObj.BaseReference);
                    AlfaDataSet roleTypes = RoleManager.GetRoleTypesInfo(Cntx , className);
                    // Walks backwards so removing a column never shifts one that is still to be
                    // visited. Only the Name column survives, to serve as the picker list for role
                    // types.
                    for (int i = roleTypes.Columns.Count - 1; i >= 0; i--)
                    {
                        if (!roleTypes.Columns[i].Equals("Name"))
                        {
                            roleTypes.RemoveColumn(roleTypes.Columns[i]);
                        }
                    }

                    #region Persons
                    AlfaSql sql = new AlfaSql("Person", "Name,FirstName", "Name,FirstName");
                    AlfaDataSet searchPersons = Cntx.GetDataSet(sql);
                    searchPersons.JoinColumns("Name,FirstName", "Name", " ");

                    sql = new AlfaSql("OrgaUnit", "Name", "Name");
                    AlfaDataSet searchOrgas = Cntx.GetDataSet(sql);


                    #endregion

                    // Roles come from two queries, one for roles held by org units and one for
                    // roles held by persons, both filtered to this object.
                    sql = new AlfaSql("Role", "RoleType.Name,Resp.Name", "RoleType.Name,Resp.Name");
                    sql.Join = "INNERJOIN OrgaUnit AS Resp ON Resp.REFSTR = Role.Responsible\r\n" +
                        "INNERJOIN RoleType ON RoleType.REFSTR = Role.RoleType";
                    sql.Where = "Role.Object = '" + anObj.BaseReference + "'";
                    AlfaDataSet orgaRoles = Cntx.GetDataSet(sql);
                    // Org units have no EMail column here, so an empty one is added to give both
                    // result sets the same columns before they are combined.
                    orgaRoles.AddColumn("Resp.EMail", QuanoLix.AlfaValueType.String, true);


                    sql = new AlfaSql("Role", "RoleType.Name,Resp.Name,Resp.FirstName,Resp.EMail", "RoleType.Name,Resp.Name,Resp.FirstName,Resp.EMail");
                    sql.Join = "INNERJOIN Person AS Resp ON Resp.REFSTR = Role.Responsible\r\n" +
                        "INNERJOIN RoleType ON RoleType.REFSTR = Role.RoleType";
                    sql.Where = "Role.Object = '" + anObj.BaseReference + "'";
                    AlfaDataSet personRoles = Cntx.GetDataSet(sql);
                    // Person names become "Name FirstName" in Resp.Name, matching the single name
                    // column of the org-unit rows.
                    personRoles.JoinColumns("Resp.Name,Resp.FirstName", "Resp.Name", " ");

                    orgaRoles.AddDataSet(personRoles, false);
                    orgaRoles.Info = new AlfaDataSetInfo();
                    orgaRoles.Info.RowHeight = 24;
                    // Column widths 50, 30 and 20 add up to 100.
                    orgaRoles.Info.CreateColInfo(SolTr.Translate("Responsibility Type"), orgaRoles.GetColIndex("RoleType.Name"), 50);
                    orgaRoles.Info.CreateColInfo(SolTr.Translate("Responsible"), orgaRoles.GetColIndex("Resp.Name"), 30);
                    orgaRoles.Info.CreateColInfo(SolTr.Translate("Email"), orgaRoles.GetColIndex("Resp.EMail"), 20);

                    // header
                    orgaRoles.AddEmptyHeaderRow();
                    AlfaDataSetCellInfo cellRoleType = orgaRoles.HeaderRows[0].CreateCellInfo(orgaRoles.GetColIndex("RoleType.Name"));
                    cellRoleType.ReadOnly = false;
                    cellRoleType.Placeholder = SolTr.Translate("Select Responsibility Type...");
                    cellRoleType.Range = roleTypes;

                    AlfaDataSetCellInfo cellResp = orgaRoles.HeaderRows[0].CreateCellInfo(orgaRoles.GetColIndex("Resp.Name"));
                    cellResp.ReadOnly = false;
                    cellResp.Placeholder = SolTr.Translate("Select Responsible Person...");
                    // Only persons are offered as the responsible party in the picker.
                    cellResp.Range = searchPersons;

                    AlfaButton button;

                    // Create is attached to the header row. Delete is attached to every data row.
                    button = new AlfaButton();
                    button.Name = "Create";
                    button.Caption = Tr.Translate("Create");
                    button.Hint = Tr.Translate("Add New Role");
                    button.Picture = "Create";
                    button.Operation = ButtonOperation.Action;
                    button.Transaction = false;
                    orgaRoles.Info.HeaderRowButtons.Add(button);

                    // rows
                    button = new AlfaButton();
                    button.Name = "Delete";
                    button.Caption = Tr.Translate("Delete");
                    button.Hint = Tr.Translate("Delete Existing Role...");
                    button.Picture = "Delete";
                    button.Operation = ButtonOperation.Action;
                    button.Transaction = false;
                    orgaRoles.Info.RowButtons.Add(button);

                    dsRoles = orgaRoles;
                }

                anObj.DataSet = dsRoles;
            }
            catch (Exception e)
            {
                anObj.ErrorState.Set(e, AppError.Error);
            }
        }

        GUIOperationArray guiOperations = new GUIOperationArray();
        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public virtual void OnManageRoles(AlfaPresentationDataSet anObj, AlfaActionInfo anInfo)
        {
            try
            {
                string aName = anInfo.Name;
                switch (aName)
                {
                    case "Create":
                        // Both pickers must hold a reference. Otherwise an AlfaSolutionException
                        // is thrown and the catch below shows it on the grid.
                        AlfaReference roleTypeRef = dsRoles!.HeaderRows[0].GetCellInfo(dsRoles!.GetColIndex("RoleType.Name")).Reference;
                        if (AlfaReference.IsNullOrEmpty(roleTypeRef))
                            throw new AlfaSolutionException(SolTr.Translate("Please define responsibility type"));
						
                        AlfaReference respRef = dsRoles!.HeaderRows[0].GetCellInfo(dsRoles!.GetColIndex("Resp.Name")).Reference;
                        if (AlfaReference.IsNullOrEmpty(respRef))
                            throw new AlfaSolutionException(SolTr.Translate("Please define a responsible organization or person."));

                        // The new row goes to the top and copies the header's display values. The
                        // queued Create operation is stored in UserData, which marks the row as
                        // added in this session.
                        AlfaDataSetRow row = dsRoles.InsertRow(0);
                        CopyDataSetRowValues(dsRoles.HeaderRows[0], row);

                        GUIOperation op = new GUIOperation(GUIAction.Create);
                        op.Reference1 = roleTypeRef;
                        op.Reference2 = respRef;
                        guiOperations.Add(op);
                        row.UserData = op;
						// Clearing the header afterwards empties the input line for the next
						// entry.
						ClearDataSetHeader(dsRoles);
						
                        break;
                    case "Delete":
                        // A row without UserData came from the database, so its deletion is queued
                        // by reference. A row added in this session only has its pending Create
                        // removed, so nothing is ever written for it.
                        if (dsRoles![anInfo.Row].UserData == null)
                        {
                            // existing row
                            GUIOperation dop = new GUIOperation(anInfo.Reference, GUIAction.Delete);
                            guiOperations.Add(dop);
                        }
                        else
                        {
                            guiOperations.Remove(dsRoles[anInfo.Row].UserData);
                        }
                        dsRoles.Rows.RemoveAt(anInfo.Row);
                        break;
                }
            }
            catch (Exception e)
            {
                anObj.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Resets the header input row: it drops each cell's selected reference and clears every
        /// column value.
        /// </summary>
        protected void ClearDataSetHeader(AlfaDataSet ds)
        {
            for (int i = 0; i < ds.HeaderRows.Count; i++)
            {
                AlfaDataSetRow dsRow = ds.HeaderRows[i];
                for (int j = 0; j < dsRow.Values.Count; j++)
                {
                    AlfaDataSetCellInfo? cellInfo = dsRow.Cells[j];
                    if (cellInfo != null)
                    {
                        cellInfo.Reference = null;
                    }
                }
                for (int j = 0; j < ds.Columns.Count; j++)
                {
                    dsRow[j].Clear();
                }
            }
        }
		/// <summary>
		/// Copies by column index, so both rows must share the same column layout and toRow needs
		/// at least as many values as fromRow.
		/// </summary>
		protected void CopyDataSetRowValues(AlfaDataSetRow fromRow, AlfaDataSetRow toRow)
		{
			for (int i = 0; i < fromRow.Values.Count; i++)
			{
				toRow[i].Set(fromRow[i]);
			}
		}


        /// <summary>
        /// Runs the queued operations in the order they were added. A Create builds a Role that
        /// links this object, the role type (Reference1) and the responsible party (Reference2). A
        /// Delete removes the instance named by Reference.
        /// </summary>
        protected void CreateDeleteRoles(IAlfaView aView)
        {
            for (int i = 0; i < guiOperations.Count; i++)
            {
                GUIOperation op = guiOperations[i];
                SetializeTest(op);
                switch (op.Action)
                {
                    case GUIAction.Create:
                        AlfaInstance role = Cntx.CreateInstance("Role");
                        role.PutValue("Object", aView.BaseReference);
                        role.PutValue("RoleType", op.Reference1);
                        role.PutValue("Responsible", op.Reference2);
                        break;
                    case GUIAction.Delete:
                        Cntx.DeleteInstance(op.Reference);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the operation to XML with XmlSerializer and reads it back into a new
        /// GUIOperation. This exercises GUIOperation's WriteXml and ReadXml for each operation
        /// before it is applied.
        /// </summary>
        protected void SetializeTest(GUIOperation anArtifact)
        {
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(GUIOperation));
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.IO.TextWriter tw = new System.IO.StreamWriter(ms);
            xs.Serialize(tw, anArtifact);
            tw.Flush();
            ms.Position = 0;
            System.IO.StreamReader sr = new System.IO.StreamReader(ms);
            string _xml = sr.ReadToEnd();
            ms.Position = 0;
            GUIOperation art = (GUIOperation)xs.Deserialize(ms);
            ms.Close();
        }

        #endregion
    }
}
