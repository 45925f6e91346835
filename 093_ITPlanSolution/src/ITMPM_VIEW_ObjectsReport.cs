/*
 * Builds a two-level report that groups the objects of an IT map by type, and lets users hide or
 * restore objects for that view. OnGetData rebuilds the map from the view's settings, then adds
 * one collapsible category row per object class, one for providing organizations and one per
 * business-support class; each category row is followed by its sorted child rows. The action
 * handlers add or remove references in the view's "HiddenObjects" relation. The next OnGetData
 * reads that relation and shows those objects in dark grey. The exclusion actions for providers
 * and containers use the map built by the last OnGetData call, so they do nothing until a report
 * has been built.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Drawing;

namespace ITPlanSolution
{
    //------------------
    [AlfaClass("PresentationObjectHandler")]
    public class ITMPM_VIEW_ObjectsReport : AlfaExecutable
    {
        /// <summary>
        /// Map built by the last OnGetData call. ViewExcludeByProvider and ViewExcludeForContainer
        /// read it, and both return early while it is null or has no states.
        /// </summary>
        private ITMap map = null;
        /// <summary>
        /// References stored in the view's "HiddenObjects" relation, reloaded by every OnGetData.
        /// The section builders grey out matching rows instead of dropping them, so a hidden object
        /// stays listed and can be selected again for "ActivateExcludedItems".
        /// </summary>
        private AlfaRefArray exclRefs = new AlfaRefArray();

        // Konstruktor
        // -----------
        public ITMPM_VIEW_ObjectsReport()
        {
        }

        // OnGetData
        // ---------
        /// <summary>
        /// Builds the tabel for the objects report of the view.
        /// </summary>
        /// <param name="anObject">The presentation object.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Any exception is stored on the presentation object's error state instead of
            // propagating, so a failure leaves the data set cleared by the earlier assignment to
            // null.
            try
            {
                // Read before any section is built, because each section builder checks its rows
                // against this list to choose the grey style.
                exclRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "HiddenObjects");

                // The map has to be generated here, because it is possible
                // to hide columns. This is done in the map in the data set.
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                // If no map is returned, the method leaves with the data set still null and the
                // report stays empty.
                map = CreateMap(anObject);
                if (map == null)
                    return;

                // The report table has only two string columns. Category rows fill "ObjectType"
                // and child rows fill "Object", so each row uses one of the two columns.
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("ObjectType", AlfaValueType.String, false);
                ds.AddColumn("Object", AlfaValueType.String, false);

                // With no states in the map, only the empty two-column table is published below,
                // with no category rows.
                if (map.States != null)
                {
                    // Each map object is collected once here; CreateObjectSection later checks
                    // state rows against this list.
                    AlfaRefArray objRefs = map.States.GetColumnRefArray("Object");
                    objRefs.RemoveDuplications();

                    // The call order fixes the order of the categories in the report: the five
                    // object classes first, then providers, then the four business-support
                    // classes. A class whose name is not in the model is skipped without a
                    // category.
                    CreateObjectSection(ds, objRefs, "ICTObject");
                    CreateObjectSection(ds, objRefs, "Application");
                    CreateObjectSection(ds, objRefs, "SolutionApplication");
                    CreateObjectSection(ds, objRefs, "OrgaUnit");
                    CreateObjectSection(ds, objRefs, "SystemBuildingBlock");
                    // Providers are derived from the owners of the map's applications and ICT
                    // objects, not from state rows of their own class.
                    CreateProviderSection(ds, objRefs);
                    CreateBusinessSupportSection(ds, "StrategicBusinessSupport");
                    CreateBusinessSupportSection(ds, "TacticalBusinessSupport");
                    CreateBusinessSupportSection(ds, "SolutionBusinessSupport");
                    CreateBusinessSupportSection(ds, "BusinessSupport");
                }

                // Marking the set as a tree makes the AddRow links between category and child rows
                // take effect. The rows are also added to the flat Rows list, with each category
                // placed before its children.
                ds.IsTree = true;
                ds.Info = new AlfaDataSetInfo();
                ds.Info.ShowRowNumbers = false;
                // Column widths 20 and 70 give the object name most of the room; captions pass
                // through SolTr.Translate.
                ds.Info.CreateColInfo(SolTr.Translate("Object Type"), ds.GetColIndex("ObjectType"), 20);
                ds.Info.CreateColInfo(SolTr.Translate("Object"), ds.GetColIndex("Object"), 70);
                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception exc)
            {
                // Same error handling as the other handlers: the exception is recorded as an error
                // on the presentation object.
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        // CreateMap
        // ---------
        /// <summary>
        /// Initializes a new map instance and reads all the settings.
        /// </summary>
        protected ITMap CreateMap(AlfaPresentationObject anObject)
        {
            // The map reference is read from the view's "ITMap" attribute. CreateITMap then loads
            // that map for the current context.
            AlfaReference reference = Cntx.GetRefValue(anObject.BaseReference, "ITMap");
            ITMap result = ITMap.CreateITMap(Cntx, reference);
            // Stored settings are read first, and the assignments below then override them. Read
            // must come after all overrides so the states reflect the report's fixed options, not
            // the user's map filters.
            result.ReadSettings(anObject.ContextReference, null);
            result.ShowTacticalBusinessSupport = true;
            result.ShowOperationalBusinessSuport = true;
            result.ShowRetiredBS = true;
            // Both dates set to DateTime.MinValue, together with the empty release status and
            // relevance, clear the time and status filters. The report therefore lists every
            // object the map holds, including retired business supports.
            result.StartDate = DateTime.MinValue;
            result.EndDate = DateTime.MinValue;
            result.ReleaseStatus = "";
            result.Relevance = "";
            result.ShowAttributes = false;
            result.ShowBaseItemOnly = false;
            // Aspects and the extra display options are turned off, so the states mainly describe
            // the object and its X/Y placement.
            result.Aspects.Clear();
            result.ShowNotepad = false;
            result.ShowTimeInfo = false;
            result.ShowServices = false;
            result.Read();
            return result;
        }

        // OnAddInstance
        // -------------
        /// <summary>
        /// Handles the actions must be done after that a new instance is added.
        /// </summary>
        /// <param name="anObject">The Presentation object.</param>
        /// <param name="anInfo">The ActionInfo.</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only the "RemoveForContainer" action is handled here, with the action's
                // reference block as the list of containers; other action names are ignored.
                if (anInfo.Name == "RemoveForContainer")
                    ViewExcludeForContainer(anObject, anInfo.RefBlock);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        // OnExecuteAction
        // ---------------
        /// <summary>
        /// Handles the action that must be done when a dependency object action close the dialog. 
        /// </summary>
        /// <param name="anObject">The presentation object.</param>
        /// <param name="anInfo">Contains information about an action.</param>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Each case changes only the view's "HiddenObjects" relation. The report itself is
                // rebuilt by the next OnGetData, which picks up the new exclusions. Unknown action
                // names fall through with no effect.
                switch (anInfo.Name)
                {
                    case "ExcludeBusinessSupports":
                        // Selected rows in a business-support section reference map state rows, so
                        // this path resolves them through their "Object" attribute.
                        ViewExcludeByBusinessSupport(anObject);
                        break;

                    case "RemoveForICTObjects":
                        ViewExcludeByICTObject(anObject);
                        break;

                    case "RemoveForApplications":
                        ViewExcludeByApplication(anObject);
                        break;

                    case "RemoveBSForOrgaUnit":
                        ViewExcludeByOrgaUnit(anObject);
                        break;

                    case "RemoveForOrganizations":
                        ViewExcludeByProvider(anObject);
                        break;

                    case "ActivateExcludedItems":
                        // Restores just the selected rows. For example, selecting two greyed
                        // applications removes both from "HiddenObjects", and they appear normally
                        // after the next refresh.
                        AlfaRefArray refs1 = anObject.GetSelection();
                        for (int pos = 0; pos < refs1.Count; pos++)
                            Cntx.RemoveRelation(anObject.BaseReference, "HiddenObjects", refs1[pos]);
                        break;

                    case "ActivateAllExcludedItems":
                        // Removes every stored exclusion at once, whatever is selected.
                        AlfaRefArray refs2 = Cntx.GetRefArrayValue(anObject.BaseReference, "HiddenObjects");
                        for (int pos = 0; pos < refs2.Count; pos++)
                            Cntx.RemoveRelation(anObject.BaseReference, "HiddenObjects", refs2[pos]);
                        break;
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        // CreateObjectSection
        // -------------------
        /// <summary>
        /// Creates the object section from a given class.
        /// </summary>
        /// <param name="ds">The table.</param>
        /// <param name="objRefs">The objects in the map.</param>
        /// <param name="aClassName">The class name.</param>
        private void CreateObjectSection(AlfaDataSet ds, AlfaRefArray objRefs, string aClassName)
        {
            // An unknown class name makes the section silently absent.
            AlfaClass tmpClass = Cntx.ModelSource.FindClassByName(aClassName);
            if (tmpClass == null)
                return;
            // The category style comes from DSStyle and is shared by all category rows of the
            // report.
            AlfaDataSetRowInfo rowInfo = DSStyle.GetCategoryInfo(ds);
            int classId = tmpClass.Id;

            // The category row is added before its children are known and is removed again below
            // if none are found. Because nothing else is added to ds in between, that row is still
            // the last row at that point.
            AlfaDataSetRow rowCategory = ds.AddEmptyRow();
            rowCategory.IsExpanded = true;
            rowCategory.RowInfo = rowInfo;
            // ds.Count - 1 addresses the row just added, because AddEmptyRow appends at the end.
            ds.PutValue(ds.Count - 1, "ObjectType", tmpClass.Caption);

            bool hasObjects = false;
            // Several states can point to the same object, for example one application placed in
            // two map cells. The hashtable keeps only the first state per object, so each object
            // is listed once.
            Hashtable usedHt = new Hashtable();
            // The rows are built in a separate copy with the same columns so they can be sorted by
            // name before they are attached under the category.
            AlfaDataSet secDS = ds.CreateEmptyCopy(false);
            for (int pos = 0; pos < map.States.Count; pos++)
            {
                AlfaReference mapRef = map.States.GetReference(pos, "Object");
                // Only states whose object belongs to the requested class are taken. Duplicates
                // are skipped before the class check.
                if ((usedHt.ContainsKey(mapRef)) || (mapRef.ClassId != classId))
                    continue;
                if (!objRefs.Contains(mapRef))
                    continue;

                AlfaDataSetRow row = secDS.AddEmptyRow();
                row.Reference = mapRef;
                row.Category = "BSPROVIDER";
                // The display text is the state's "ObjectName" value, and the row reference is the
                // object itself. Selections in this section therefore yield object references,
                // which the ViewExclude methods filter by class.
                secDS.PutValue(secDS.Count - 1, "Object", map.States.GetString(pos, "ObjectName"));

                usedHt[mapRef] = mapRef;
            }
                
            // Sorting happens in the temporary set, so the children of each category are
            // alphabetical while the order of categories stays fixed by OnGetData.
            secDS.SortByColumn("Object");
            for (int pos = 0; pos < secDS.Rows.Count; pos++)
            {
                AlfaDataSetRow row = secDS.Rows[pos];
                rowCategory.AddRow(row);
                ds.Rows.Add(row);
                // Excluded objects stay in the list but are drawn dark grey, so the user can still
                // select them for reactivation.
                if (exclRefs.Contains(secDS[pos].Reference))
                    row.RowInfo = new AlfaDataSetRowInfo(Color.DarkGray);

                hasObjects = true;
            }

            // With no matching objects, the empty category row is dropped so the report shows no
            // empty headings.
            if (!hasObjects)
                ds.Rows.RemoveAt(ds.Count - 1);
        }

        // CreateBusinessSupportSection
        // ----------------------------
        /// <summary>
        /// Creates the business support section from a given class.
        /// </summary>
        /// <param name="ds">The table.</param>
        /// <param name="aClassName">The class name.</param>
        private void CreateBusinessSupportSection(AlfaDataSet ds, string aClassName)
        {
            AlfaClass tmpClass = Cntx.ModelSource.FindClassByName(aClassName);
            if (tmpClass == null)
                return;
            int classId = tmpClass.Id;

            // A separate three-column set is used here. Only "Object" is filled, and the rows are
            // later moved into the report table.
            AlfaDataSet secDS = Cntx.CreateDataSet("", "");
            secDS.AddColumn("ObjectType", AlfaValueType.String, false);
            secDS.AddColumn("Object", AlfaValueType.String, true);
            secDS.AddColumn("Color", AlfaValueType.String, true);
            // Returns before the category row is created, so an empty map adds nothing.
            if (AlfaDataSet.IsNullOrEmpty(map.States))
                return;

            AlfaDataSetRowInfo rowInfo = DSStyle.GetCategoryInfo(ds);
            // This sorts the map's shared states table in place. Later calls, and later action
            // handlers using the same map, see the states in this order.
            map.States.SortByColumn("Object");
            for (int pos = 0; pos < map.States.Count; pos++)
            {
                // The class test uses the state row's own reference, not its "Object" column, and
                // that state reference is also what the report row gets below.
                if (map.States[pos].Reference.ClassId != classId)
                    continue;

                string bpName = "";
                AlfaReference bsRef = map.States.GetReference(pos, "Object");
                bpName = map.States.GetString(pos, "ObjectName");
                // A business support is listed only when its X object and its Y object are both
                // found among the map's axis objects. States placed off either axis are left out.
                AlfaReference domainRef = map.States.GetReference(pos, "XObject");
                int dPos = map.XObjects.Rows.IndexOf(domainRef);
                if (dPos != -1)
                {
                    // Example: object name "Billing" with X image "Sales" and Y image "Online"
                    // gives the text "Billing / Sales / Online".
                    bpName += " / " + map.XObjects.GetRefImage(dPos, " ").Image;
                    domainRef = map.States.GetReference(pos, "YObject");
                    dPos = map.YObjects.Rows.IndexOf(domainRef);
                    if (dPos != -1)
                    {
                        bpName += " / " + map.YObjects.GetRefImage(dPos, " ").Image;
                        secDS.AddEmptyRow();
                        // The row references the state, not the business support.
                        // ViewExcludeByBusinessSupport relies on this by resolving selected rows
                        // through their "Object" attribute.
                        secDS[secDS.Count - 1].Reference = map.States[pos].Reference;
                        secDS.PutValue(secDS.Count - 1, "Object", bpName);
                        // The grey style is chosen by the state's "Object" reference, because
                        // exclusions are stored as object references.
                        if (exclRefs.Contains(bsRef))
                            secDS[secDS.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.DarkGray);
                    }
                }
            }

            // Unlike CreateObjectSection, the category row is created only once rows exist, so
            // there is nothing to remove afterwards.
            if (secDS.Count == 0)
                return;

            secDS.SortByColumn("Object");

            AlfaDataSetRow rowCategory = ds.AddEmptyRow();
            rowCategory.IsExpanded = true;
            rowCategory.RowInfo = rowInfo;
            ds.PutValue(ds.Count - 1, "ObjectType", tmpClass.Caption);
            for (int pos = 0; pos < secDS.Count; pos++)
            {
                // Each sorted row is appended to the flat list and linked as a child, right after
                // its category row.
                ds.Rows.Add(secDS[pos]);
                rowCategory.AddRow(secDS[pos]);
            }
        }

        // CreateProviderSection
        // ---------------------
        /// <summary>
        /// Creates the providers section.
        /// </summary>
        /// <param name="ds">The table.</param>
        /// <param name="objRefs">The objects in the map.</param>
        private void CreateProviderSection(AlfaDataSet ds, AlfaRefArray objRefs)
        {
            // parentRefs is narrowed with RemoveIfClass using the ICTObject class id and then
            // queried for "Owner". childRefs is narrowed using the Application class id and
            // queried through the "ICTObject.Owner" path. The owners of both are merged.
            int ictClassId = Cntx.GetClassId("ICTObject");
            AlfaRefArray parentRefs = new AlfaRefArray(objRefs);
            parentRefs.RemoveIfClass(ictClassId, /*aForgiving*/false);
            parentRefs.RemoveDuplications();

            int appClassId = Cntx.GetClassId("Application");
            AlfaRefArray childRefs = new AlfaRefArray(objRefs);
            childRefs.RemoveIfClass(appClassId, /*aForgiving*/false);
            childRefs.RemoveDuplications();

            AlfaDataSet tmpDS = Cntx.GetDataSet(childRefs, "ICTObject.Owner", "");
            AlfaRefArray owners = tmpDS.GetColumnRefArray("ICTObject.Owner");
            tmpDS = Cntx.GetDataSet(parentRefs, "Owner", "");
            // Adjoin merges the two owner lists, and RemoveDuplications then lists an organization
            // once even if it owns both an application's ICT object and another ICT object.
            owners.Adjoin(tmpDS.GetColumnRefArray("Owner"));
            owners.RemoveDuplications();
            // Without owners no provider category is added at all.
            if (owners.Count <= 0)
                return;

            AlfaDataSetRowInfo rowInfo = DSStyle.GetCategoryInfo(ds);
            tmpDS = Cntx.GetDataSet(owners, "Name,ShortName", "Name");
            AlfaDataSetRow rowCategory = ds.AddEmptyRow();
            rowCategory.IsExpanded = true;
            rowCategory.RowInfo = rowInfo;
            // The category caption is a fixed text rather than a class caption, because owners are
            // not gathered from a single map class.
            ds.PutValue(ds.Count - 1, "ObjectType", "Providing Organizations");
            for (int pos = 0; pos < tmpDS.Count; pos++)
            {
                // Each provider row carries the owner's reference, so selections here can be
                // filtered by class in ViewExcludeByProvider. Provider rows are never greyed.
                AlfaDataSetRow row = ds.AddEmptyRow(tmpDS[pos].Reference);
                rowCategory.AddRow(row);
                // Name and ShortName are joined with " - ", for example "Finance - FIN".
                ds.PutValue(ds.Count - 1, "Object", tmpDS.GetCombinedString(pos, "Name,ShortName", " - ", true));
            }
        }

        // PrepareBusinessSupportsForMultiEdit
        // -----------------------------------
        /// <summary>
        /// Prepares all the selected business supports for the multi edit. All the business supports must be of the same type.
        /// </summary>
        /// <param name="anObject">The presentation object.</param>
        /// <param name="anInfo">Contains information about an action.</param>
        private void PrepareBusinessSupportsForMultiEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            int classTactical = Cntx.GetClassId("TacticalBusinessSupport");
            int classOp = Cntx.GetClassId("BusinessSupport");
            int classSolution = Cntx.GetClassId("SolutionBusinessSupport");
            int classStrategic = Cntx.GetClassId("StrategicBusinessSupport");
            int reqClass = -1;
            AlfaRefArray bspRefs = new AlfaRefArray();
            for (int pos = 0; pos < anObject.DataSet.Count; pos++)
            {
                if (!anObject.DataSet[pos].IsSelected)
                    continue;
                AlfaReference bspRef = anObject.DataSet[pos].Reference;
                if (!((reqClass == -1) || (bspRef.ClassId == reqClass)))
                    continue;
                if ((bspRef.ClassId != classTactical) && (bspRef.ClassId != classOp) && (bspRef.ClassId != classSolution) && (bspRef.ClassId != classStrategic))
                    continue;
                if (!Cntx.RightsManager.HasEditRights(bspRef))
                    continue;

                reqClass = bspRef.ClassId;
                bspRefs.Add(bspRef);
            }

            if (bspRefs.Count == 0)
                throw new AlfaSolutionException(SolTr.Translate("You cannot edit the selected business supports."));

            anObject.Globals["BSP_References"] = bspRefs;

            AlfaClass bspMultiClass = Cntx.ModelSource.FindClassByName("CntxBusinessSupport");
            AlfaInstance bspMultiInst = Cntx.ModelSource.CreateTmpInstance(bspMultiClass);

            AlfaInstance firstInst = Cntx.GetInstance(bspRefs[0]);
            Cntx.ModelSource.CopyInstance(firstInst, bspMultiInst, "StartDate,EndDate,ObjectState,Relevance");
            anInfo.Instance = bspMultiInst;
            string className = Cntx.GetClassName(reqClass);
            if (className == "BusinessSupport")
                anInfo.View = "BSP_MultiEditor";
            else if (className == "TacticalBusinessSupport")
                anInfo.View = "BSP_Tactical_MultiEditor";
            else if (className == "SolutionBusinessSupport")
                anInfo.View = "BSP_Solution_MultiEditor";
            else if (className == "StrategicBusinessSupport")
                anInfo.View = "BSP_Strategic_MultiEditor";
        }

        // ViewExcludeByBusinessSupport
        // ----------------------------
        /// <summary>
        /// Removes the selected business support and the linked items.
        /// </summary>
        /// <param name="anObject">The presentation object.</param>
        private void ViewExcludeByBusinessSupport(AlfaPresentationDataSet anObject)
        {
            // Selected rows in the business-support sections reference map states (see
            // CreateBusinessSupportSection). Reading their "Object" attribute gives the
            // business-support objects themselves, and those are what get hidden.
            AlfaRefArray selRefs = anObject.GetSelection();
            selRefs = Cntx.GetDataSet(selRefs, "Object", "").GetColumnRefArray("Object");
            // Duplicates appear when several selected states point to the same business support;
            // removing them stops the same relation from being added twice.
            selRefs.RemoveDuplications();

            for (int pos = 0; pos < selRefs.Count; pos++)
                Cntx.AddRelation(anObject.BaseReference, "HiddenObjects", selRefs[pos]);
        }

        // ViewExcludeByICTObject
        // ----------------------
        /// <summary>
        /// Removes the selected ICT object and the linked applications.
        /// </summary>
        /// <param name="anObject">The presentation object.</param>
        private void ViewExcludeByICTObject(AlfaPresentationDataSet anObject)
        {
            int ictClassId = Cntx.GetClassId("ICTObject");
            AlfaRefArray selRefs = anObject.GetSelection();
            // The loop runs backwards so that RemoveAt does not shift the positions still to be
            // checked. Example: the selection [ICT A, application B, ICT C] becomes [A, C].
            for (int pos = selRefs.Count - 1; pos >= 0; pos--)
            {
                if (selRefs[pos].ClassId != ictClassId)
                    selRefs.RemoveAt(pos);
            }

            // With no ICT object selected, nothing is hidden and no query runs.
            if (selRefs.Count == 0)
                return;

            for (int pos = 0; pos < selRefs.Count; pos++)
                Cntx.AddRelation(anObject.BaseReference, "HiddenObjects", selRefs[pos]);

            // The second step also hides every application whose "ICTObject" contains any of the
            // selected ICT objects. The list is joined into one CONTAINSOR condition.
            AlfaSql tmpSql = new AlfaSql("Application", "ICTObject");
            tmpSql.Where = "ICTObject" + " CONTAINSOR \'" + selRefs.ToCommaString() + "\'";
            selRefs = Cntx.GetDataSet(tmpSql).GetRowsReferences();
            selRefs.RemoveDuplications();
            for (int pos = 0; pos < selRefs.Count; pos++)
                Cntx.AddRelation(anObject.BaseReference, "HiddenObjects", selRefs[pos]);
        }

        // ViewExcludeByApplication
        // ------------------------
        /// <summary>
        /// Removes the selected application.
        /// </summary>
        /// <param name="anObject">The presentation object.</param>
        private void ViewExcludeByApplication(AlfaPresentationDataSet anObject)
        {
            // Only selected rows of the Application class are hidden, with no cascade; other
            // selected rows are ignored.
            int appClassId = Cntx.GetClassId("Application");
            AlfaRefArray selRefs = anObject.GetSelection();
            for (int pos = 0; pos < selRefs.Count; pos++)
            {
                if (selRefs[pos].ClassId == appClassId)
                    Cntx.AddRelation(anObject.BaseReference, "HiddenObjects", selRefs[pos]);
            }
        }

        // ViewExcludeByOrgaUnit
        // ---------------------
        /// <summary>
        /// Removes the selected organizational unit.
        /// </summary>
        /// <param name="anObject">The presentation object.</param>
        private void ViewExcludeByOrgaUnit(AlfaPresentationDataSet anObject)
        {
            // Like ViewExcludeByApplication, but for the OrgaUnit class.
            int orgaUnitClassId = Cntx.GetClassId("OrgaUnit");
            AlfaRefArray selRefs = anObject.GetSelection();
            for (int pos = 0; pos < selRefs.Count; pos++)
            {
                if (selRefs[pos].ClassId == orgaUnitClassId)
                    Cntx.AddRelation(anObject.BaseReference, "HiddenObjects", selRefs[pos]);
            }
        }

        // ViewExcludeByProvider
        // ---------------------
        /// <summary>
        /// Removes the selected providor and the related application and ICT objects.
        /// </summary>
        /// <param name="anObject">The presentation object.</param>
        private void ViewExcludeByProvider(AlfaPresentationDataSet anObject)
        {
            // Needs the map from the last OnGetData because the application step below is limited
            // to map objects.
            if ((map == null) || (map.States == null) || (map.States.Count == 0))
                return;

            // Provider rows reference organizations of the OrgaUnit class, so all other selected
            // rows are dropped, iterating backwards for the same reason as in
            // ViewExcludeByICTObject.
            int orgaUnitClassId = Cntx.GetClassId("OrgaUnit");
            AlfaRefArray selRefs = anObject.GetSelection();
            for (int pos = selRefs.Count - 1; pos >= 0; pos--)
            {
                if (selRefs[pos].ClassId != orgaUnitClassId)
                    selRefs.RemoveAt(pos);
            }
            if (selRefs.Count == 0)
                return;

            // Step one hides all ICT objects owned by the selected organizations, whether or not
            // they appear in the map.
            AlfaSql tmpSql = new AlfaSql("ICTObject", "");
            tmpSql.Where = "Owner" + " CONTAINSOR \'" + selRefs.ToCommaString() + "\'";
            selRefs = Cntx.GetDataSet(tmpSql).GetRowsReferences();
            selRefs.RemoveDuplications();
            for (int pos = 0; pos < selRefs.Count; pos++)
                Cntx.AddRelation(anObject.BaseReference, "HiddenObjects", selRefs[pos]);

            // Step two finds the applications on those ICT objects. selRefs now holds the ICT
            // objects from step one, so the cascade runs organization, then ICT object, then
            // application.
            tmpSql = new AlfaSql("Application", "ICTObject");
            tmpSql.Where = "ICTObject" + " CONTAINSOR \'" + selRefs.ToCommaString() + "\'";
            selRefs = Cntx.GetDataSet(tmpSql).GetRowsReferences();
            selRefs.RemoveDuplications();
            for (int pos = 0; pos < selRefs.Count; pos++)
            {
                // Only applications that are map objects are added to the hidden list.
                if (map.Objects.Rows.IndexOf(selRefs[pos]) != -1)
                    Cntx.AddRelation(anObject.BaseReference, "HiddenObjects", selRefs[pos]);
            }
        }

        // ViewExcludeForContainer
        // -----------------------
        /// <summary>
        /// Hides the objects of the selected container relation Args: <br/>
        /// view: the presentation object <br/>
        /// ctn: the reference of the container.
        /// </summary>
        /// <param name="anObject">The presentation object.</param>
        /// <param name="aContainer">The reference to the container with the objects.</param>
        private void ViewExcludeForContainer(AlfaPresentationDataSet anObject, AlfaRefArray aContainer)
        {
            // The container list comes from the action's reference block; an empty block ends here
            // before any query runs.
            if (aContainer.Count == 0)
                return;
            if ((map == null) || AlfaDataSet.IsNullOrEmpty(map.States))
                return;
            // Only objects that occur in the map's states can be hidden, and the final loop checks
            // candidates against this list.
            AlfaRefArray objects = map.States.GetColumnRefArray("Object");
            if (objects.Count == 0)
                return;

            AlfaRefArray hideObjects = new AlfaRefArray();
            for (int pos = 0; pos < aContainer.Count; pos++)
            {
                AlfaReference container = aContainer[pos];
                string cName = Cntx.GetClassName(container);
                // Each container class has its own query set, and every query adds its matches to
                // hideObjects. A container of any other class adds nothing.
                switch (cName)
                {
                    case "ApplicationGroup":
                        {
                            // Application
                            AlfaSql tmpSql = new AlfaSql("Application", "");
                            // The container reference is put into the query text as a quoted
                            // string and compared with CONTAINSOR against the multi-valued
                            // "ApplicationGroups" attribute.
                            tmpSql.Where = "ApplicationGroups" + " CONTAINSOR \'" + container + "\'";
                            AlfaDataSet tmpDS = Cntx.GetDataSet(tmpSql);
                            hideObjects.Adjoin(tmpDS.GetRowsReferences());
                            break;
                        }

                    case "ICTObjectGroup":
                        {
                            // ICT
                            AlfaSql tmpSql = new AlfaSql("ICTObject", "");
                            tmpSql.Where = "ICTObjectGroups" + " CONTAINSOR \'" + container + "\'";
                            AlfaDataSet tmpDS = Cntx.GetDataSet(tmpSql);
                            hideObjects.Adjoin(tmpDS.GetRowsReferences());

                            // Application that are assigned to ICT
                            tmpSql = new AlfaSql("Application", "");
                            // The join reaches applications through their ICT object, so grouping
                            // an ICT object also hides the applications that run on it.
                            tmpSql.Join = "INNERJOIN ICTObject ON Application.ICTObject = ICTObject.REFSTR";
                            tmpSql.Where = "ICTObject.ICTObjectGroups" + " CONTAINSOR \'" + container + "\'";
                            tmpDS = Cntx.GetDataSet(tmpSql);
                            hideObjects.Adjoin(tmpDS.GetRowsReferences());
                            break;
                        }

                    case "ICTObjectCategory":
                        {
                            // ICT
                            AlfaSql tmpSql = new AlfaSql("ICTObject", "");
                            // A category is a single-valued attribute, so "=" is used instead of
                            // CONTAINSOR.
                            tmpSql.Where = "Category" + " = \'" + container + "\'";
                            AlfaDataSet tmpDS = Cntx.GetDataSet(tmpSql);
                            hideObjects.Adjoin(tmpDS.GetRowsReferences());

                            // Application that are assigned to ICT
                            tmpSql = new AlfaSql("Application", "");
                            tmpSql.Join = "INNERJOIN ICTObject ON Application.ICTObject = ICTObject.REFSTR";
                            tmpSql.Where = "ICTObject.Category" + " = \'" + container + "\'";
                            tmpDS = Cntx.GetDataSet(tmpSql);
                            hideObjects.Adjoin(tmpDS.GetRowsReferences());
                            break;
                        }

                    case "Domain":
                        {
                            // ICT
                            AlfaSql tmpSql = new AlfaSql("ICTObject", "");
                            tmpSql.Where = "Domain" + " = \'" + container + "\'";
                            AlfaDataSet tmpDS = Cntx.GetDataSet(tmpSql);
                            hideObjects.Adjoin(tmpDS.GetRowsReferences());
                        
                            // Application that are assigned to ICT
                            tmpSql = new AlfaSql("Application", "");
                            tmpSql.Join = "INNERJOIN ICTObject ON Application.ICTObject = ICTObject.REFSTR";
                            tmpSql.Where = "ICTObject.Domain" + " = \'" + container + "\'";
                            tmpDS = Cntx.GetDataSet(tmpSql);
                            hideObjects.Adjoin(tmpDS.GetRowsReferences());

                            // Application through logical model / Domain
                            tmpSql = new AlfaSql("Application", "");
                            tmpSql.Where = "Domain" + " = \'" + container + "\'";
                            tmpDS = Cntx.GetDataSet(tmpSql);
                            hideObjects.Adjoin(tmpDS.GetRowsReferences());
                            break;
                        }

                    case "Project":
                        {
                            // ICT
                            AlfaSql tmpSql = new AlfaSql("ICTObject", "");
                            // Projects are linked through ProjectArch rows. Their "Object" column
                            // points to the ICT object, or to the application in the last query.
                            tmpSql.Join = "INNERJOIN ProjectArch ON ProjectArch.Object = ICTObject.REFSTR";
                            tmpSql.Where = "ProjectArch.Project" + " = \'" + container + "\'";
                            AlfaDataSet tmpDS = Cntx.GetDataSet(tmpSql);
                            hideObjects.Adjoin(tmpDS.GetRowsReferences());

                            // Application that are assigned to ICT
                            tmpSql = new AlfaSql("Application", "");
                            // Two joins chain application to ICT object to ProjectArch, so the
                            // project filter applies to the application's ICT object.
                            tmpSql.Join = "INNERJOIN ICTObject ON Application.ICTObject = ICTObject.REFSTR\r\n" +
                                "INNERJOIN ProjectArch ON ProjectArch.Object = ICTObject.REFSTR";
                            tmpSql.Where = "ProjectArch.Project" + " = \'" + container + "\'";
                            tmpDS = Cntx.GetDataSet(tmpSql);
                            hideObjects.Adjoin(tmpDS.GetRowsReferences());

                            // Application through logical model
                            tmpSql = new AlfaSql("Application", "");
                            tmpSql.Join = "INNERJOIN ProjectArch ON ProjectArch.Object = Application.REFSTR";
                            tmpSql.Where = "ProjectArch.Project" + " = \'" + container + "\'";
                            tmpDS = Cntx.GetDataSet(tmpSql);
                            hideObjects.Adjoin(tmpDS.GetRowsReferences());
                            break;
                        }
                }
            }

            // Duplicates arise when several containers, or several query paths for one container,
            // return the same object. Removing them first means each relation is added once.
            objects.RemoveDuplications();
            hideObjects.RemoveDuplications();
            // Only candidates that are also map objects are stored. Queries for all ICT objects in
            // a domain can return many objects that this view never shows, and those are not
            // written to the relation.
            for (int pos = 0; pos < hideObjects.Count; pos++)
                if (objects.Contains(hideObjects[pos]))
                    Cntx.AddRelation(anObject.BaseReference, "HiddenObjects", hideObjects[pos]);
        }
    }
}
