/*
 * Shows, in one grid, the documents linked to a base object through the "Documents" reference
 * property and the ALFA_URI instances whose OBJECT value points at that object. OnGetData drives
 * the flow: it resolves both classes, builds the column layout once, reads the view definition,
 * sets the buttons, fetches both row sets, merges them into mainDataSet and then builds the column
 * and link info. While a model transaction is open, docRefs and urlRefs act as local lists that
 * the create, add, detach, delete and shared-editor handlers keep up to date. Later OnGetData
 * calls read rows for those lists transactionally instead of querying the model again. Per-row
 * categories, derived from folder rights and storage type, decide which buttons a row offers.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Frozen;
namespace ITPlanSolution
{
    /// <summary>
    /// ObjectDocumentsDataSet default Presentation Object
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectDocumentsDataSet : AlfaSolutionPresentationObject
    {
        // Properties Ids
        protected string docProperty = "Documents";
        /// <summary>
        /// When not empty, OnGetData adds a CATEGORY condition to the ALFA_URI query. It is
        /// protected and starts empty, so by default no category filter applies.
        /// </summary>
        protected string urlCategory = "";

        /// <summary>
        /// Stays true until the first OnGetData has read the reference lists from the model. After
        /// that, the lists are reloaded only when no transaction is open.
        /// </summary>
        protected bool bOnEnter = true;
        /// <summary>
        /// Set again by every OnGetData from GetActiveTransaction. The other handlers check it to
        /// decide whether the local reference lists must follow their changes.
        /// </summary>
        protected bool bTransactionOpen;
        /// <summary>
        /// The user's virtual user groups. HasRightsOnNode fills this on first need and then reuses
        /// it for every later rights check.
        /// </summary>
        protected AlfaRefArray userGroups;
        /// <summary>
        /// References of the listed documents. They are read from docProperty and, inside a
        /// transaction, changed in place by the handlers and by CreateSharedData.
        /// </summary>
        protected AlfaRefArray docRefs = new AlfaRefArray();
        /// <summary>
        /// References of the listed ALFA_URI rows. Inside a transaction, OnCreateInstance,
        /// OnDetachInstance and OnExecuteAction update this list.
        /// </summary>
        protected AlfaRefArray urlRefs = new AlfaRefArray();
        /// <summary>
        /// Built once by CreateMainDataSet and reused. Only its rows are cleared on each OnGetData,
        /// so column indices stay fixed.
        /// </summary>
        protected AlfaDataSet mainDataSet;
        /// <summary>
        /// Computed from the base reference in OnGetData and passed to GetSharedWithObjects when
        /// counting shares.
        /// </summary>
        private string classAndStereotype = "";
       

        /// <summary>
        /// Values in these columns are stored as translated text when loaded. Custom ALFA_URI
        /// properties flagged TranslatableMM are appended to the list.
        /// </summary>
        private AlfaStrArray translatableMMCols = new AlfaStrArray("CATEGORY,DocType", ",");

        /// <summary>
        /// These three indices are set by CreateMainDataSet. CreateDocTypeData, CreateSharedData
        /// and CreateDataSetInfo use them.
        /// </summary>
        private int iColDocTypeIndex = -1; // index of Doc Type column
        private int iColSharedIndex = -1; // index of Doc Shared Count column
        private int iColSharedReferencesIndex = -1; // index of Doc Shared Reference Array column
        /// <summary>
        /// Row counts of the document and URI sources from the latest OnGetData, which resets both
        /// to 0 first. They gate the Document Type and Shared data and columns.
        /// </summary>
        private int alfaDocumentRows;
        private int alfaUriRows;

        /// <summary>
        /// Created lazily by CheckButtonVisibility. teamId and channelId hold the last values it
        /// read from TEAMSCOLLABORATION.
        /// </summary>
        protected TeamsManager teamsManager;
        protected string teamId = "";
        protected string channelId = "";
        /// <summary>
        /// Looked up by name in OnGetData only while still null. If the model lacks a class, the
        /// matching Is...Ref check returns false for every reference.
        /// </summary>
        protected AlfaClass aURIClass;
        protected AlfaClass aIDOCClass;

        /// <summary>
        /// Columns read for document rows. The URI list below is extended by
        /// AddCustomAlfaUriPropertiesToDataSet with the public scalar properties of ALFA_URI.
        /// </summary>
        protected AlfaStrArray aIDOCShowProperties = new AlfaStrArray("NAME,DISPLAY_NAME,CATEGORY,CHANGE_DATE,PARENT", ",");
        protected AlfaStrArray aURIClassShowProperties = new AlfaStrArray("NAME,LINK,CATEGORY,LAST_UPDATE", ",");

        /// <summary>
        /// ObjectDocumentsDataSet constructor
        /// </summary>
        public ObjectDocumentsDataSet()
            : base()
        {
            bAllowClipboard = false;
        }

        /// <summary>
        /// Runs only on the first call, so repeated OnGetData calls keep the same columns and
        /// cached indices. Custom URI columns are added only if aURIClass is already resolved,
        /// which OnGetData does beforehand.
        /// </summary>
        private void CreateMainDataSet()
        {
            if (mainDataSet != null)
                return;
            mainDataSet = new AlfaDataSet();

            // Helper columns are added first and their indices cached for direct cell access by
            // index.
            mainDataSet.AddColumn("DocType", AlfaValueType.Text, true);
            mainDataSet.AddColumn("Shared", AlfaValueType.Integer, true);
            mainDataSet.AddColumn("SharedReferences", AlfaValueType.IntegerArray, false);
            iColDocTypeIndex = mainDataSet.Columns.IndexOf("DocType");
            iColSharedIndex = mainDataSet.Columns.IndexOf("Shared");
            iColSharedReferencesIndex = mainDataSet.Columns.IndexOf("SharedReferences");

            // The union of the document and URI columns. Each row fills only the columns of its
            // own type and leaves the others empty.
            mainDataSet.AddColumn("NAME", AlfaValueType.Text, true);
            mainDataSet.AddColumn("DISPLAY_NAME", AlfaValueType.Text, false);
            mainDataSet.AddColumn("LINK", AlfaValueType.Text, true);
            mainDataSet.AddColumn("CATEGORY", AlfaValueType.Text, true);
            mainDataSet.AddColumn("CHANGE_DATE", AlfaValueType.Date, true);
            mainDataSet.AddColumn("LAST_UPDATE", AlfaValueType.Date, true);
            mainDataSet.AddColumn("PARENT", AlfaValueType.Reference, true);
            AddCustomAlfaUriPropertiesToDataSet();
        }

        /// <summary>
        /// For each public scalar property of ALFA_URI, a column is added only if none with that
        /// name exists, so NAME or LINK are not duplicated. Every property name is still added to
        /// the URI show list. RemoveDuplications then drops repeats, such as NAME, which the list
        /// held from the start.
        /// </summary>
        private void AddCustomAlfaUriPropertiesToDataSet()
        {
            // Without an ALFA_URI class no custom columns exist and the URI show list keeps its
            // initial four entries.
            if (aURIClass == null)
                return;
            for (int iProp = 0; iProp < aURIClass.PublicScalarProperties.Count; iProp++)
            {
                AlfaProperty p = aURIClass.PublicScalarProperties[iProp];
                int iColDataSet = mainDataSet.GetColIndex(p.Name);
                if (iColDataSet < 0)
                {
                    mainDataSet.AddColumn(p.Name, p.Type, false);
                    // A property only counts as translatable here when its column was newly
                    // created.
                    if (p.TranslatableMM)
                        translatableMMCols.Add(p.Name);
                }
                aURIClassShowProperties.Add(p.Name);
            }
            aURIClassShowProperties.RemoveDuplications();
        }

        /// <summary>
        /// Loads the view's XML definition into vx and sets the ShowProps of its ALFA_URI entry to
        /// the URI show list minus NAME, CATEGORY and LAST_UPDATE. It then writes the changed XML
        /// back into anObject.ObjectDef. Any exception is only logged at debug level, and vx keeps
        /// whatever it had read.
        /// </summary>
        private void AddCustomPropertiesToPoXmlDef(AlfaPresentationDataSet anObject)
        {
            try
            {
                // vx is assigned before parsing, so it is non-null afterwards even if reading
                // fails.
                vx = new ObjectDataSetDef(Cntx);

                string sPOXmlDef = this.Cntx.ModelSource.ViewManager.GetPresentationObjectXmlDef(anObject.ObjectDef);
                vx.ReadXml(sPOXmlDef);

                AlfaClassEntry urlCe = vx.Entries.Find("ALFA_URI");
                // A view without an ALFA_URI entry leaves the definition unchanged.
                if (urlCe == null)
                    return;

                AlfaStrArray cePros = new AlfaStrArray();
                for (int i = 0; i < aURIClassShowProperties.Count; i++)
                {
                    string pCol = aURIClassShowProperties[i];
                    if (pCol == "NAME" || pCol == "CATEGORY" || pCol == "LAST_UPDATE") // cause those properties are there by default
                        continue;
                    cePros.Add(pCol);
                }
                // Example: with a show list of NAME,LINK,CATEGORY,LAST_UPDATE,OWNER, ShowProps
                // becomes "LINK,OWNER".
                urlCe.ShowProps = cePros.ToCommaString();
                anObject.ObjectDef.XmlDef = XmlSerializableUtils.WriteXmlContent(vx);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, e.Message, null, false);
            }
        }

        /// <summary>
        /// ReadDefinition
        /// </summary>
        /// <param name="anObject"></param>
        protected override void ReadDefinition(AlfaPresentationDataSet anObject)
        {
            // CONFIGCHANGED is read and reset to false right away, so one configuration change
            // triggers a single reload. The first call builds vx with the custom URI columns. A
            // later call after a change just reparses the XML definition. The package
            // configuration manager then overlays either the user or the view-scheme
            // configuration.
            bool bConfigChanged = false;
            if (anObjConfInst != null)
            {
                bConfigChanged = Cntx.GetBoolValue(anObjConfInst, "CONFIGCHANGED");
                anObjConfInst.PutValue("CONFIGCHANGED", false);
            }
            if (vx == null || bConfigChanged)
            {
                // Only the very first load injects the custom ALFA_URI show properties.
                if (vx == null)
                {
                    AddCustomPropertiesToPoXmlDef(anObject);
                }
                else
                {
                    vx = new ObjectDataSetDef(Cntx);
                    string sPOXmlDef = this.Cntx.ModelSource.ViewManager.GetPresentationObjectXmlDef(anObject.ObjectDef);
                    vx.ReadXml(sPOXmlDef);
                }
                try
                {
                    if (cnfgMan != null) // config in PACKAGE
                    {
                        // The alias setting decides between a per-user configuration and the
                        // view-scheme configuration of the local solution.
                        if (Cntx.ModelSource.Alias.UserPOConfiguration)
                            vx = cnfgMan.ReadUserConfiguration(vx, anObject.Name);
                        else
                        {
                            vx = cnfgMan.ReadViewSchemeConfiguration(vx, anObject.Name, anObject.View?.LocalSolution);
                        }
                    }
                }
                catch (Exception e)
                {
                    // On failure, vx keeps the definition parsed from XML without the package
                    // overlay.
                    LogHelper.WriteError(LogSubjects.Debug, e.Message, e);
                }
            }
            // A non-empty comment in the view definition becomes the caption bar text.
            if (vx.Comment != "")
                anObject.CaptionBarString = vx.Comment;
        }

        /// <summary>
        /// Appends one row per source row and copies its reference and show columns. The column
        /// list depends on the reference class, because URI and document sources carry different
        /// columns. A null source adds nothing. OnGetData calls this for URIs first and documents
        /// second, so web links are listed above documents.
        /// </summary>
        private void LoadIntoMainDataSet(AlfaDataSet ds, AlfaReference aBaseObjectRef)
        {
            if (ds == null)
                return;

            for (int i = 0; i < ds.Count; i++)
            {
                mainDataSet.AddEmptyRow();
                // pos is the index of the row just appended.
                int pos = mainDataSet.Count - 1;
                AlfaReference reference = ds[i].Reference;
                mainDataSet[pos].Reference = reference;

                AlfaStrArray cols = aIDOCShowProperties;
                // Any reference not recognised as ALFA_URI, including one whose class is unknown,
                // is read with the document column list.
                if (IsAlfaUriRef(reference))
                {
                    cols = aURIClassShowProperties;                  
                }

                for (int j = 0; j < cols.Count; j++)
                {
                    string col = cols[j];
                    AlfaValue val = ds.GetValue(i, col);
                    // Missing or undefined values leave the cell empty, apart from the NAME
                    // fallback below.
                    if (val != null && val.Defined())
                    {
                        // Translatable columns get the translated text of the value instead of the
                        // value itself.
                        if (translatableMMCols.Contains(col))
                            mainDataSet.PutValue(pos, col, Tr.TranslateMM(Convert.ToString(val.Datum)));
                        else
                            mainDataSet.PutValue(pos, col, val);
                        // DISPLAY_NAME comes after NAME in the document list, so when both are
                        // defined the display name overwrites NAME. LAST_UPDATE is copied into
                        // CHANGE_DATE so that URI rows also fill the date column used for
                        // documents.
                        if (col == "DISPLAY_NAME")
                            mainDataSet.PutValue(pos, "NAME", ds.GetString(i, col));
                        else if (col == "LAST_UPDATE")
                            mainDataSet.PutValue(pos, "CHANGE_DATE", ds.GetDate(i, col));
                    }
                    else if (col == "NAME" && IsAlfaUriRef(reference))
                    {
                        mainDataSet.PutValue(pos, "NAME", ds.GetString(i, "LINK"));
                    }
                }

                // These columns are filled only under the same conditions that make
                // CreateDataSetInfo show them. Shared needs documents, and Document Type needs
                // both kinds. OnGetData sets both counters before loading.
                if (alfaDocumentRows > 0)
                {
                    if(alfaUriRows > 0)
                        CreateDocTypeData(mainDataSet[pos]);
                    CreateSharedData(mainDataSet[pos], aBaseObjectRef);
                }
                // Every row gets its categories, whatever its type.
                SetRowCategory(mainDataSet[pos]);
            }
        }

        /// <summary>
        /// Rows of ALFA_IDOCUMENT get the translated "Document". Any other row, in practice a URI
        /// row, gets "Web Link".
        /// </summary>
        private void CreateDocTypeData(AlfaDataSetRow dsRow)
        {
            if (IsAlfaDocumentRef(dsRow.Reference))
            {
                dsRow[iColDocTypeIndex].Set(Tr.TranslateMM("Document"));
                return;
            }
            dsRow[iColDocTypeIndex].Set(Tr.TranslateMM("Web Link"));

        }

        /// <summary>
        /// Categories decide per row what the user may do. "Public" goes to URI rows, orphan
        /// documents and documents whose parent folder passes the rights check. Each row then also
        /// gets "Delete" when bIsRoot is set, otherwise "Detach". Example: a URI row gets Delete,
        /// and a document in internal storage gets Detach. A document stored externally directly in
        /// the default storage path gets Delete.
        /// </summary>
        private void SetRowCategory(AlfaDataSetRow dsRow)
        {
            bool bIsRoot = false;
            // Set Category per row for permission reasons
            if (IsAlfaDocumentRef(dsRow.Reference))
            {
                // The parent folder of the document is read from the PARENT column added in
                // CreateMainDataSet.
                AlfaReference aPARENT = dsRow.GetReference(mainDataSet.GetColIndex("PARENT"));
                if(!aPARENT.IsEmpty) // normally can't have an empty entry
                {
                    DocNodeInfo nodeInfo = Cntx.ModelSource.DocManager.GetNodeInfoFromRef(aPARENT);
                    // HasRightsOnNode tests for any overlapping bit, so this passes when the node
                    // grants at least one right contained in IDocRights.All.
                    if (nodeInfo != null && HasRightsOnNode(nodeInfo, IDocRights.All))
                    {
                        dsRow.Category = "Public";
                    }
                    if (Cntx.ModelSource.DocManager.StorageType == DocStorageType.ExternalFileSystem) // NodeInfo Id is not the Path in this case
                    {
                        // bIsRoot stays false if the node info could not be resolved.
                        bIsRoot = nodeInfo != null && nodeInfo.Path == Cntx.ModelSource.DocManager.DefaultStoragePath;
                    }
                }
                else // orphan docs
                {
                    dsRow.Category = "Public";
                }
            }
            else
            {
                dsRow.Category = "Public";
                bIsRoot = true;
            }
            dsRow.AddCategory(bIsRoot ? "Delete" : "Detach"); // to show more buttons
        }

        /// <summary>
        /// URI rows get Shared 0 and no reference list. For a document, the objects sharing it
        /// through docProperty are looked up using the base object's class and classAndStereotype.
        /// Their count goes into Shared and the list into SharedReferences, which OnBeforeEdit
        /// hands to the shared-documents editor.
        /// </summary>
        private void CreateSharedData(AlfaDataSetRow dsRow, AlfaReference aBaseObjectRef)
        {
            if (IsAlfaUriRef(dsRow.Reference))
            {
                dsRow[iColSharedIndex].Set(0);
            }
            else
            {
                AlfaRefArray sh = SharedDocuments_EditorHandler.GetSharedWithObjects(Cntx.ModelSource, dsRow.Reference, docProperty, aBaseObjectRef.ClassId, classAndStereotype);
                if (bTransactionOpen && !sh.Contains(aBaseObjectRef)) // to avoid the CLONE VISIO PROBLEM (enter VISIO not shared rel -> dataset -> add URL -> exit VISIO -> shared with config rel created)
                {
                    // The row is still shown in this pass; the reference only leaves docRefs, so
                    // the next OnGetData no longer lists it.
                    docRefs.Remove(dsRow.Reference);
                }
                dsRow[iColSharedReferencesIndex].Set(sh);
                dsRow[iColSharedIndex].Set(sh.Count);
            }
        }

        /// <summary>
        /// Builds the grid layout after the rows are loaded, because link info is created per cell.
        /// Document columns come first in the admin's order, followed by URI columns not already
        /// present and the conditional Document Type and Shared columns. LINK and NAME cells then
        /// become links. It does nothing before CreateMainDataSet has run.
        /// </summary>
        public void CreateDataSetInfo()
        {
            if (mainDataSet == null)
                return;
            mainDataSet.SortColumns.Set(mainDataSet.Columns); // Need this in order to do the Fix utilization of columns done by the FixedColCount trick
            mainDataSet.Info = new AlfaDataSetInfo();
            mainDataSet.Info.FixedColCount = vx.NumberOfFixedColumns;

            string Col;
            string sCaption;
            int iCol;
            string sShowPro;

            sShowPro = vx.GetClassShowProps("ALFA_IDOCUMENT"); // preserve the order the admin defines
            // Without an ALFA_IDOCUMENT class, fixed Name, Category and Date of Change columns are
            // shown with widths 50, 20 and 20.
            if(aIDOCClass == null)
            {
                mainDataSet.Info.CreateColInfo(SolTr.Translate("Name"), mainDataSet.GetColIndex("NAME"), 50, true);
                mainDataSet.Info.CreateColInfo(SolTr.Translate("Category"), mainDataSet.GetColIndex("CATEGORY"), 20, true);
                mainDataSet.Info.CreateColInfo(SolTr.Translate("Date of Change"), mainDataSet.GetColIndex("CHANGE_DATE"), 20, true);
            }
            else
            {
                // Each listed name that matches a dataset column gets a column, captioned from the
                // class property if one exists and otherwise with the raw name. Names with no
                // dataset column are skipped.
                AlfaStrArray shc = new AlfaStrArray(sShowPro, ',');
                for (int i = 0; i < shc.Count; i++)
                {
                    Col = shc[i];
                    iCol = mainDataSet.GetColIndex(Col);
                    sCaption = Col;

                    AlfaProperty prop = aIDOCClass.GetProperty(Col);
                    if (prop != null)
                        sCaption = Cntx.GetPropertyCaption(aIDOCClass, prop, true);

                    if (iCol >= 0)
                        mainDataSet.Info.CreateColInfo(sCaption, iCol, 20, true);
                }
            }

            // URI columns are added only when URI rows exist. The GetColInfo check skips columns
            // the document pass already created, such as NAME or CATEGORY.
            if(alfaUriRows > 0)
            {
                sShowPro = vx.GetClassShowProps("ALFA_URI");
                AlfaStrArray urlShc = new AlfaStrArray(sShowPro, ','); 
                for (int i = 0; i < urlShc.Count; i++)
                {
                    Col = urlShc[i];
                    iCol = mainDataSet.GetColIndex(Col);
                    if (iCol < 0)
                        continue;
                    sCaption = Col;
                    AlfaProperty prop = null;
                    if(aURIClass != null)
                        prop = aURIClass.GetProperty(Col);
                    if (prop != null)
                        sCaption = Cntx.GetPropertyCaption(aURIClass, prop, true);

                    if (mainDataSet.Info.GetColInfo(iCol) == null)
                        mainDataSet.Info.CreateColInfo(sCaption, iCol, 20, true);
                }
            }
           


            // Document Type appears only when both kinds of rows are present, matching
            // CreateDocTypeData.
            if (alfaDocumentRows > 0 && alfaUriRows > 0)
            {
                mainDataSet.Info.CreateColInfo(SolTr.Translate("Document Type"), iColDocTypeIndex, 10, true);
            }
            // The Shared column appears whenever there is at least one document.
            if (alfaDocumentRows > 0)
            {
                mainDataSet.Info.CreateColInfo(SolTr.Translate("Shared"), iColSharedIndex, 10, true);
            }
            // In URI rows, the LINK cell is replaced by a URL value with an empty label and the
            // raw link, and marked as a Url link.
            int linkCol = this.mainDataSet.GetColIndex("LINK");
            if (linkCol > -1)
            {
                for (int i = 0; i < mainDataSet.Count; i++)
                {      
                    if (IsAlfaUriRef(mainDataSet[i].Reference))
                    {
                        string val = mainDataSet.GetString(i, mainDataSet.Columns[linkCol]);
                        var x = new AlfaUrlValue("", val);
                        mainDataSet[i].Values[linkCol] = x;
                        AlfaDataSetCellInfo cellInfo = mainDataSet.CreateCellInfo(i, linkCol);
                        cellInfo.LinkFilter = new AlfaDsFilter("link");
                        cellInfo.LinkFilter.LinkType = AlfaViewType.Url;
                    }
                }
            }
            // NAME cells become links. A URI row gets a Url link whose argument is the parsed URI
            // text, and a document row gets an IDocument link carrying its reference.
            int nameCol = this.mainDataSet.GetColIndex("NAME");
            if (nameCol > -1)
            {
                for (int i = 0; i < mainDataSet.Count; i++)
                {

                    if (IsAlfaUriRef(mainDataSet[i].Reference))
                    {
                        string urlLinkVal = "";
                        if (linkCol > -1)
                        {
                           urlLinkVal = mainDataSet.GetString(i, mainDataSet.Columns[linkCol]);
                           // An empty link leaves the name as plain text.
                           if (string.IsNullOrEmpty(urlLinkVal))
                            continue;
                            Uri uri = null;
                            try
                            {
                                // Relative or malformed strings, such as a host name with no
                                // scheme, make the constructor throw, and the name stays plain
                                // text.
                                uri = new Uri(urlLinkVal);
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                            var val = new AlfaUrlValue(mainDataSet.GetString(i, mainDataSet.Columns[nameCol]), urlLinkVal);

                            AlfaDataSetCellInfo cellInfo = mainDataSet.CreateCellInfo(i, nameCol);
                            cellInfo.LinkFilter = new AlfaDsFilter("link");
                            cellInfo.LinkFilter.LinkType = AlfaViewType.Url;
                            cellInfo.LinkFilter.Arg = uri.ToString();
                        }
                    }
                    else if (IsAlfaDocumentRef(mainDataSet[i].Reference))
                    {
                        string name = mainDataSet.GetString(i, mainDataSet.Columns[nameCol]);
                        AlfaDataSetCellInfo cellInfo = mainDataSet.CreateCellInfo(i, nameCol);
                        cellInfo.LinkFilter = new AlfaDsFilter("link");
                        cellInfo.LinkFilter.LinkType = AlfaViewType.IDocument;
                        cellInfo.Reference  = mainDataSet[i].Reference;
                    }

                }

            }
        }

        /// <summary>
        /// Without a base object all buttons are disabled before visibility is applied. With
        /// internal storage, documents may be deleted but not detached.
        /// </summary>
        public void CheckPOButtons(AlfaPresentationDataSet anObject)
        {
            if (anObject.BaseReference.IsEmpty)
                anObject.EnableAllButtons(false);
            CheckButtonVisibility(anObject);

            AlfaPresentationItemDef item = anObject.GetItemDef("ALFA_IDOCUMENT");
            if(item != null)
            {
                if (Cntx.ModelSource.DocManager.StorageType == DocStorageType.InternalStorage)
                {
                    item.CanDetach = false;
                    item.CanDelete = true;
                }
            }
        }

       

        /// <summary>
        /// Main data entry point. It resolves the classes, prepares the columns, definition and
        /// buttons, loads both sources and builds the layout. Any exception goes to ErrorState and
        /// leaves DataSet null.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public virtual void OnGetData(AlfaPresentationDataSet anObject)
		{
            try
            {
                // Clearing first means a failure later on shows no stale data.
                anObject.DataSet = null;

                // get IDocument AlfaClass if any
                if (aIDOCClass == null)
                    aIDOCClass = Cntx.ModelSource.FindClassByName("ALFA_IDOCUMENT");

                // get URI AlfaClass if any
                if (aURIClass == null)
                    aURIClass = Cntx.ModelSource.FindClassByName("ALFA_URI");

                // Must follow the class lookups so that the custom ALFA_URI columns exist.
                CreateMainDataSet();
                ReadDefinition(anObject);
                CheckPOButtons(anObject);

                AlfaDataSet dsDocs = null;
                AlfaDataSet dsUrls = null;
                alfaDocumentRows = 0;
                alfaUriRows = 0;

                classAndStereotype = Cntx.GetClassAndStereotypeName(anObject.BaseReference);
                if (Cntx.ModelSource.GetActiveTransaction() != null)
                    bTransactionOpen = true;
                else
                    bTransactionOpen = false;

                // References are read from the model on the first call and whenever no transaction
                // is open. Inside a transaction, later calls keep the lists the handlers changed,
                // so uncommitted additions and removals show at once.
                if (bOnEnter || !bTransactionOpen)
                {
                    docRefs = Cntx.GetRefArrayValue(anObject.BaseReference, docProperty);

                    // Selects the URI show columns of every ALFA_URI row whose OBJECT equals the
                    // base reference.
                    AlfaSql sql = new AlfaSql("ALFA_URI", aURIClassShowProperties.ToCommaString(), "NAME,LINK");
                    sql.Where = "OBJECT = '" + anObject.BaseReference + "'";
                    if (this.urlCategory != "")
                    {
                        // Example: with urlCategory "X" the filter becomes "(AND CATEGORY = 'X'
                        // OBJECT = '…')".
                        sql.Where = "(AND CATEGORY = '" + this.urlCategory + "' " + sql.Where + ")";
                    }
                    sql.ExecuteInstructions = false;
                    AlfaDataSet adsUris = Cntx.GetDataSet(sql);
                    urlRefs = new AlfaRefArray();
                    if (!AlfaDataSet.IsNullOrEmpty(adsUris))
                    {
                        // Outside a transaction the query result is used directly. Inside one,
                        // only its references are kept and the rows are read transactionally
                        // below.
                        if (!bTransactionOpen)
                        {
                            dsUrls = adsUris;
                        }
                        urlRefs = adsUris.GetRowsReferences();
                    }

                    bOnEnter = false;
                }

                // Documents are always read through the transactional data set built from docRefs.
                dsDocs = Cntx.GetTransactionalDataSet(docRefs, aIDOCShowProperties.ToCommaString(), "NAME,CHANGE_DATE");

                if (dsUrls == null)
                    dsUrls = Cntx.GetTransactionalDataSet(urlRefs, aURIClassShowProperties.ToCommaString(), "NAME,LINK");
                
                if(dsUrls != null)
                {
                    alfaUriRows = dsUrls.Count;
                }

                if (dsDocs != null)
                {
                    alfaDocumentRows = dsDocs.Count;
                }

                // Only rows are cleared; columns and cached indices stay.
                mainDataSet.Rows.Clear();
                // URI rows first, then document rows.
                LoadIntoMainDataSet(dsUrls, anObject.BaseReference);
               
                LoadIntoMainDataSet(dsDocs, anObject.BaseReference);
               
                CreateDataSetInfo();
                anObject.DataSet = mainDataSet;

            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
         }

        /// <summary>
        /// OnCreateInstance
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // A new ALFA_URI instance is tied to the base object through OBJECT. Inside a
            // transaction its reference is also added to urlRefs, so the next OnGetData lists it
            // before commit.
            try
            {
                anInfo.Instance.PutValue("OBJECT", anObject.BaseReference);
                if (bTransactionOpen)
                    urlRefs.Add(anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
        
        /// <summary>
        /// OnAddInstance
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {

            // Only non-URI instances are linked through docProperty. URI instances are linked by
            // their OBJECT value, set in OnCreateInstance.
            try
            {
                if (!IsAlfaUriRef(anInfo.Reference))
                {
                    Cntx.AddRelation(anObject.BaseReference, docProperty, anInfo.Reference);

                    if (bTransactionOpen)
                        docRefs.Add(anInfo.Reference);
                }

            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

     
        /// <summary>
        /// OnDetachInstance
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {

            // Detaching a URI deletes the instance, because it is tied only by its OBJECT value. A
            // document just loses its relation to the base object.
            try
            {
                if (IsAlfaUriRef(anInfo.Reference))
                {
                    Cntx.DeleteInstance(anInfo.Reference);
                    if (bTransactionOpen)
                        urlRefs.Remove(anInfo.Reference);
                }
                else
                {
                    Cntx.RemoveRelation(anObject.BaseReference, docProperty, anInfo.Reference);

                    if (bTransactionOpen)
                        docRefs.Remove(anInfo.Reference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Returns false for a null or empty reference, when ALFA_URI is not in the model, or if
        /// the check throws.
        /// </summary>
        private  bool IsAlfaUriRef(AlfaReference aRef)
        {
            bool res = false;
            try
            {
                res = (!AlfaReference.IsNullOrEmpty(aRef) && aURIClass != null && aRef.ClassId == aURIClass.Id);
            }
            catch (Exception)
            {
               
            }
           return res; 
        }

        /// <summary>
        /// Same test as IsAlfaUriRef, against the ALFA_IDOCUMENT class.
        /// </summary>
        private bool IsAlfaDocumentRef(AlfaReference aRef)
        {
          
            bool res = false;
            try
            {
                res = (!AlfaReference.IsNullOrEmpty(aRef) && aIDOCClass != null && aRef.ClassId == aIDOCClass.Id);
            }
            catch (Exception)
            {
               
            }
           return res; 
        }

    
    /// <summary>
    /// OnExecuteAction
    /// </summary>
    /// <param name="anObject"></param>
    /// <param name="anInfo"></param>
    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            base.OnExecuteAction(anObject, anInfo); // vital for executing the actions configured on the model

            // Delete and Detach are handled the same way for each selected entry. URI rows are
            // deleted, and documents in the default document storage are deleted too. Other
            // documents only lose their relation. The selection is cleared afterwards.
            if (anInfo.Name == "Delete" || anInfo.Name == "Detach")
            {
                try
                {
                    AlfaRefArray sref = anObject.GetSelection();

                    for (int i = 0; i < sref.Count; i++)
                    {
                        AlfaReference docRef = sref[i];
                        if (IsAlfaUriRef(docRef))
                        {
                            Cntx.DeleteInstance(docRef);
                            if (bTransactionOpen)
                                urlRefs.Remove(docRef);
                        }
                        else
                        {
                            if(Cntx.ModelSource.DocManager.IsDocumentInDefIDocStorage(docRef))
                                Cntx.DeleteInstance(docRef);
                            else
                                Cntx.RemoveRelation(anObject.BaseReference, docProperty, docRef);

                            if (bTransactionOpen)
                                docRefs.Remove(docRef);
                        }
                    }
                    ((anObject as AlfaPresentationDataSet) as PageableDataSetBasedPO).ClearSelect();

                }
                catch (Exception e)
                {
                    anObject.ErrorState.Set(e);
                }

            }
        }

        /// <summary>
        /// For OpenSharedDocumentsEditor, at least one entry must be selected. The selected row's
        /// SharedReferences and the base reference are passed through Globals, and the action is
        /// routed to the SharedDocuments_Editor view.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "OpenSharedDocumentsEditor")
                {
                    AlfaRefArray sref = anObject.GetSelection();
                    if (sref.Count == 0)
                    {
                        // This exception is caught below and ends up in ErrorState.
                        throw new QuanoLix.AlfaSolutionException(SolTr.Translate("No entries have been selected."));
                    }

                    AlfaPresentationDataSet pods = anObject as AlfaPresentationDataSet;
                    if (pods != null)
                    {
                        anObject.Globals["SharedDocuments_SharedReferences"] = mainDataSet.GetRefArray(pods.SelectedRow, "SharedReferences");
                    }
                    anObject.Globals["SharedDocuments_ObjectReference"] = anObject.BaseReference;
                    anInfo.View = "SharedDocuments_Editor";
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// After the shared-documents editor is confirmed inside a transaction, the relation list
        /// is read again. If the first selected document is no longer related, it leaves docRefs
        /// and disappears on the next OnGetData. The finally block always removes the shared
        /// references from Globals, even on escape.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            try
            {
                if (anInfo.Name == "OpenSharedDocumentsEditor")
                {
                    if (!bRes) // escape
                    {
                        return;
                    }
                    if (!bTransactionOpen)
                        return;
                    AlfaRefArray sref = anObject.GetSelection();
                    if (sref.Count == 0)
                    {
                        return;
                    }
                    var ope = Cntx.GetRefArrayValue(anObject.BaseReference, docProperty);
                    if (ope != null)
                    {
                        var docRef = sref[0];
                        if (!ope.Contains(docRef))
                            this.docRefs.Remove(docRef);
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
            finally
            {
                anObject.Globals.Remove("SharedDocuments_SharedReferences");
            }
        }

        /// <summary>
        /// Requires both Modify and ManageItems on the node.
        /// </summary>
        private bool CanManageFolder(DocNodeInfo aNode)
        {
            return HasRightsOnNode(aNode, IDocRights.Modify) && HasRightsOnNode(aNode, IDocRights.ManageItems);
        }

        /// <summary>
        /// checks the current user's rights on a document node, including virtual user groups
        /// </summary>
        /// <param name="aNode"></param>
        /// <param name="aRights"></param>
        private bool HasRightsOnNode(DocNodeInfo aNode, IDocRights aRights)
        {
            // Admins and users with master definition rights always pass. Otherwise, the first
            // user-group entry naming a group the user belongs to decides alone. With no such
            // entry, the node's own rights decide.
            AlfaRightsManager rightsMan = Cntx.ModelSource.RightsManager;

            if (rightsMan.IsAdminUser() || rightsMan.HasMasterDefRights())
                return true;

            if (!IDocUserRightsArray.IsNullOrEmpty(aNode.UserGroupRights))
            {
                for (int i = 0; i < aNode.UserGroupRights.Count; i++)
                {
                    IDocUserRights ugr = aNode.UserGroupRights[i];
                    if (!ugr.UserGroup.IsEmpty)
                    {
                        // The user's groups are fetched once and cached for all later checks.
                        if (userGroups == null) // get user's groups if not done
                        {
                            userGroups = new AlfaRefArray();

                            AlfaRefArray allUserGroups = rightsMan.UserGroups;
                            userGroups = rightsMan.GetUserVirtualUserGroups(allUserGroups);
                        }
                        // Example: entries for group A with Read and then group B with All, and
                        // the user is in both. A Modify check matches A first and returns false,
                        // so B is never consulted.
                        if (userGroups.Contains(ugr.UserGroup))
                            return (ugr.Rights & aRights) != 0;
                    }
                }
            }
            if ((aNode.Rights & aRights) != 0)
                return true;

            return false;
        }

        /// <summary>
        /// AddDocument is hidden in editor views. AddUrl_MSTeams is shown only outside the editor,
        /// when collaboration is enabled and the user has Teams info, and when the base object's
        /// class is allowed. It also needs a collaboration row with both ids, a user token, the
        /// button type enabled and an accessible channel. Any exception hides it.
        /// </summary>
        private void CheckButtonVisibility(AlfaPresentationDataSet anObject)
        {
            bool bEditorEnv = false;
            if (anObject.View != null)
            {
                bEditorEnv = anObject.View.IsEditor;
            }

            AlfaButton btn = anObject.FindButtonByName("AddDocument");
            if (btn != null)
                btn.Visible = !bEditorEnv;

            bool bAddUrl_MSTeams = true;
            btn = anObject.FindButtonByName("AddUrl_MSTeams");
            if (btn != null)
            {
                try
                {
                    if(bEditorEnv)
                    {
                        bAddUrl_MSTeams = false;
                    }
                    else
                    {
                        AlfaMSTeamsSharedConfiguration msTeamsConfig = AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(Cntx.ModelSource);
                        if (!msTeamsConfig.TeamsCollaborationEnabled || Cntx.ModelSource.User.teamsInfo == null) // not configured
                        {
                            bAddUrl_MSTeams = false;
                        }
                        else
                        {
                            AlfaClass aClass = Cntx.ModelSource.FindClassById(anObject.BaseReference.ClassId);
                            if (aClass == null || !msTeamsConfig.Teamsconfig.AllowedClasses.Contains(aClass.Name))
                            {
                                bAddUrl_MSTeams = false;
                            }
                            else
                            {
                                // Only the first row of this result is used for the team and
                                // channel ids.
                                string sSql = $"SELECT TEAMSTEAMID, TEAMSCHANNELID FROM TEAMSCOLLABORATION WHERE ARTIFACT = '{anObject.BaseReference}'";
                                AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sSql);
                                if (ds == null || ds.Count == 0)
                                {
                                    bAddUrl_MSTeams = false;
                                }
                                else
                                {
                                    teamId = ds.GetString(0, "TEAMSTEAMID");
                                    channelId = ds.GetString(0, "TEAMSCHANNELID");
                                    if (string.IsNullOrEmpty(teamId) || string.IsNullOrEmpty(channelId))
                                    {
                                        bAddUrl_MSTeams = false;
                                    }
                                    else
                                    {
                                        // The manager is created once and reused on later
                                        // visibility checks.
                                        if (teamsManager == null)
                                            teamsManager = new TeamsManager(Cntx.ModelSource);
                                        if (!teamsManager.UserHasTeamsToken)
                                        {
                                            bAddUrl_MSTeams = false;
                                        }
                                        else if (!teamsManager.EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes.MSTEAMS_ADD_DASHBOARD)) // AddDashboard = Add docs and URLs
                                        {
                                            bAddUrl_MSTeams = false;
                                        }
                                        else if (!teamsManager.IsChannelAccesible(teamId, channelId))
                                        {
                                            bAddUrl_MSTeams = false;
                                        }
                                    }
                                }
                            } 
                        }
                    }                   
                }
                catch(Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.Debug, ex.Message, ex);
                    bAddUrl_MSTeams = false;
                }
                if (btn != null)
                    btn.Visible = bAddUrl_MSTeams;
            }
        }
    }
}
