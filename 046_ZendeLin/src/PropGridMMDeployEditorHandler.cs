/*
 * Drives an editor view where the user picks which metamodel objects, guide pages and reference
 * data go into a metamodel update, and edits the tags on those objects. OnEnterView stores the
 * view, reads whether it runs as the configuration editor, takes the designer from the property
 * grid, sets the category switches in mmInfo, seeds the selection list `container` from the
 * existing update's metamodel, and copies reference data into a private manager. The data
 * callbacks then fill grids: OnGetMMData lists the filtered model grouped by category,
 * OnGetContainerData lists the current selection, and OnGetGuidePages and OnGetReferenceData fill
 * the other pickers. Button handlers move objects between the two lists or change tags through
 * EditTags. OnExitView runs only when the dialog is confirmed and rebuilds the update's metamodel
 * from these fields, so OnEnterView must run before the other handlers, most of which read fields
 * it sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using AlfaCore;
using QuanoLix;

using PrideRen;
using ZendeLin;
using ZendeLin.ExpandWeb_Old;
using System.Threading;
using System.Xml.Linq;
using AlfaCore.ReferenceData;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using AlfaCore.UIThemes.Models;
using AlfaCore.ResourceBundles;
using AlfaCore.Events;

namespace ZendeLin
{
    /// <summary>
    /// Several handlers below carry the same event string, such as the four marked
    /// OnGetPresentationData, so the event name alone does not tell them apart.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class PropGridMMDeployEditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Chooses the branch in EditTags: Clear empties an object's tag list, Set adds the checked
        /// tags through Adjoin, and Remove drops them through RemoveStrings.
        /// </summary>
        private enum EditTagOpers
        {
            Clear,
            Set,
            Remove,
        }

        /// <summary>
        /// Set in OnEnterView. GetFilterFromSearchPanel and OnGetReferenceData find their controls
        /// through it, and OnEnterView reports its own errors on it.
        /// </summary>
        private AlfaView view;
        /// <summary>
        /// Designer that owns the property grid. It supplies UpdateInfo or UpdateConfigInfo, and
        /// its HandleException receives database errors raised in EditTags.
        /// </summary>
        private MMDesigner utilDesinger;
        /// <summary>
        /// Category switches plus search filter. OnGetMMData passes it to GetFilteredMetaModel and
        /// GetAllContainers, and GetFilterFromSearchPanel clears and refills its filter on every
        /// call.
        /// </summary>
        private AlfaMetaModelInfo mmInfo;
        /// <summary>
        /// Tree built by the most recent OnGetMMData call. The tag handlers and btnRemoveAllTags
        /// check it only for null, while btnAdd reads selected rows from it directly.
        /// </summary>
        private AlfaDataSet mmDS;
        /// <summary>
        /// Objects chosen for the update. It starts as every object of the existing update
        /// metamodel; btnAdd appends, btnRemove and btnRemoveAll shrink it, and OnExitView copies
        /// it into a new metamodel outside config mode.
        /// </summary>
        private List<IDefAttributes> container;
        /// <summary>
        /// Guide page rows, built once by OnGetGuidePages so check marks survive refreshes. It
        /// stays null until that grid asks for data, and while null OnExitView leaves the guide
        /// lists alone.
        /// </summary>
        private AlfaDataSet gpDS;
        /// <summary>
        /// Private copy of the reference data. Edits made through refDataCollection reach the
        /// update only when OnExitView copies this manager back.
        /// </summary>
        private ReferenceDataManager refDataManager;
        /// <summary>
        /// Wraps refDataManager and tracks the current reference data type and the checked rows for
        /// the reference grid and its check buttons.
        /// </summary>
        private ReferenceDataCollection refDataCollection;
        /// <summary>
        /// True only when the view global holds the boolean true. It selects UpdateConfigInfo and
        /// the smaller set of categories.
        /// </summary>
        private bool bIsConfigEditor = false;

        /// <summary>
        /// Tags remembered by OnSearch. OnGetMMTags selects them again when it rebuilds the tag
        /// list, so a selection survives a reload. It starts empty.
        /// </summary>
        AlfaStrArray selectedTags = new AlfaStrArray();

        /// <summary>
        /// Does nothing; all state is set in OnEnterView.
        /// </summary>
        public PropGridMMDeployEditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(AlfaView aView)
        {
            try
            {
                view = aView;

                // A missing global or one that is not a bool leaves bIsConfigEditor at false, so
                // normal mode is the default.
                var obj = view.Globals["IsUpdateMMConfigEditor"];

                if (obj != null && obj is bool boolVal)
                {
                    bIsConfigEditor = boolVal;
                }

                // If the activator is not a property grid, or its owner is not an MMDesigner, `as`
                // yields null and the first member access throws into the catch below.
                AlfaPresentationPropertyGrid propGrid = view.Activator as AlfaPresentationPropertyGrid;

                utilDesinger = propGrid.GridOwner as MMDesigner;

                AlfaMMUpdateInfo updateInfo = null;

                // The Contains switches set below decide which categories GetFilteredMetaModel and
                // GetAllContainers return later.
                mmInfo = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.StandardAndConfig);
                // Normal mode turns most categories on and leaves environment options, multi
                // cultures, reference data and vocabularies off; reference data has its own picker
                // through refDataManager.
                if (!bIsConfigEditor)
                {
                    updateInfo = utilDesinger.UpdateInfo;

                    mmInfo.ContainsADIFSchemes = true;
                    mmInfo.ContainsClassModel = true;
                    mmInfo.ContainsPresentationModel = true;
                    mmInfo.ContainsPublications = true;
                    mmInfo.ContainsReports = true;
                    mmInfo.ContainsWorkflows = true;
                    mmInfo.ContainsDiagrams = true;
                    mmInfo.ContainsDbExtensions = true;
                    mmInfo.ContainsEventTemplates = true;
                    mmInfo.ContainsDataWorkbenches = true;
                    mmInfo.ContainsIcons = true;
                    mmInfo.ContainsEnvOptions = false;
                    mmInfo.ContainsMultiCultures = false;
                    mmInfo.ContainsAPICultures = true;
                    mmInfo.ContainsReferenceData = false;
                    mmInfo.ContainsVocabularies = false;
                    mmInfo.ContainsResourceBundles = true;
                    mmInfo.ContainsUIGroups = true;
                    mmInfo.ContainsUIThemes = true;
                    mmInfo.ContainsMultiWSConfigurations = true;

                    mmInfo.Filter = IxviDexInfoFilter.Empty;
                    // Seeding from the existing update means a reopened dialog starts with the
                    // previous choice.
                    container = utilDesinger.UpdateInfo.MetaModel.GetAllObjectsInSingleArray();
                }
                else
                {
                    // Config mode works on the separate configuration update.
                    updateInfo = utilDesinger.UpdateConfigInfo;

                    // Hides the mmPage control when it exists, so the model object picker is not
                    // shown; only UI groups, UI themes and multi workspace configurations stay
                    // switched on.
                    var ctrl = aView.FindControl("mmPage");
                    if (ctrl != null)
                    {
                        ctrl.Visible = false;
                    }

                    mmInfo.ContainsADIFSchemes = false;
                    mmInfo.ContainsClassModel = false;
                    mmInfo.ContainsPresentationModel = false;
                    mmInfo.ContainsPublications = false;
                    mmInfo.ContainsReports = false;
                    mmInfo.ContainsWorkflows = false;
                    mmInfo.ContainsDiagrams = false;
                    mmInfo.ContainsDbExtensions = false;
                    mmInfo.ContainsEventTemplates = false;
                    mmInfo.ContainsDataWorkbenches = false;
                    mmInfo.ContainsIcons = false;
                    mmInfo.ContainsEnvOptions = false;
                    mmInfo.ContainsMultiCultures = false;
                    mmInfo.ContainsAPICultures = false;
                    mmInfo.ContainsReferenceData = false;
                    mmInfo.ContainsVocabularies = false;
                    mmInfo.ContainsResourceBundles = false;
                    mmInfo.ContainsUIGroups = true;
                    mmInfo.ContainsUIThemes = true;
                    mmInfo.ContainsMultiWSConfigurations = true;

                    mmInfo.Filter = IxviDexInfoFilter.Empty;

                    container = new List<IDefAttributes>();
                    // The list created above is replaced at once by the objects of the
                    // configuration update's metamodel.
                    container = updateInfo.MetaModel.GetAllObjectsInSingleArray();
                }

                // The manager is built on the current model source. Rescan runs before CopyFrom,
                // so the state from the update's manager is applied last.
                refDataManager = new ReferenceDataManager(Cntx.ModelSource);
                refDataManager.Rescan();
                refDataManager.CopyFrom(updateInfo.MetaModel.ReferenceDataManager);

                // The collection wraps this private manager, so check and type changes act on the
                // copy and not on the update.
                refDataCollection = new ReferenceDataCollection(refDataManager);
            }
            catch (Exception e)
            {
                // Errors land on the view's error state instead of propagating. Fields assigned
                // before the failure keep their values.
                view.ErrorState.Set(e);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetMMTags(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // A new one-column Name dataset replaces the control's rows on every call.
                aCtrl.DataSet = Cntx.CreateDataSet("Name");

                AlfaStrArray tags = new AlfaStrArray();
                // RescanTags fills the array with the tags found in the model source.
                AlfaMMDesignManager.RescanTags(Cntx.ModelSource, tags);
                for (int i = 0; i < tags.Count; i++)
                {
                    AlfaDataSetRow row = aCtrl.DataSet.AddRow(tags[i]);
                    row.Tag = tags[i];
                    // Selects again the tags remembered by OnSearch. A remembered tag no longer in
                    // the model gets no row but stays in selectedTags.
                    if (selectedTags.Contains(tags[i]))
                    {
                        row.IsSelected = true;
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSearch(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Replaces the remembered tags instead of adding to them. If the tag control has no
            // dataset, selectedTags stays empty.
            selectedTags = new AlfaStrArray();

            IAlfaControl ctrlCbxTags = aView.FindControl("cbxTags");
            if (ctrlCbxTags.DataSet != null)
            {
                for (int i = 0; i < ctrlCbxTags.DataSet.Count; i++)
                {
                    if (ctrlCbxTags.DataSet[i].IsSelected)
                    {
                        // Only records the names. The model grid's filter itself is read from
                        // cbxTags again in GetFilterFromSearchPanel.
                        selectedTags.Add(ctrlCbxTags.DataSet.GetString(i, "Name"));
                    }
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetMMData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Refreshes mmInfo's filter from the search panel before the filtered model is
                // fetched.
                GetFilterFromSearchPanel();

                // The returned model holds only categories switched on in mmInfo and objects that
                // pass its filter.
                AlfaMetaModel mm = AlfaMMDesignManager.GetFilteredMetaModel(Cntx.ModelSource, mmInfo, false);

                // A new tree is built on every call and replaces mmDS, so later handlers see the
                // latest grid contents.
                mmDS = new AlfaDataSet();
                mmDS.IsTree = true;
                mmDS.AddColumn("Name", AlfaValueType.String, true);
                mmDS.AddColumn("Type", AlfaValueType.String, true);
                mmDS.AddColumn("Version", AlfaValueType.String, true);
                mmDS.AddColumn("DateCreated", AlfaValueType.Timestamp, true);
                mmDS.AddColumn("DateModified", AlfaValueType.Timestamp, true);
                mmDS.AddColumn("Accessibility", AlfaValueType.String, true);
                mmDS.AddColumn("Tags", AlfaValueType.String, false);
                mmDS.AddColumn("Notes", AlfaValueType.String, false);

                mmDS.Info = new AlfaDataSetInfo();
                // Captions are translated. The numbers are column widths, such as 100 for Name and
                // 30 for Version.
                mmDS.Info.CreateColInfo(Tr.Translate("Name"), mmDS.GetColIndex("Name"), 100, true);
                mmDS.Info.CreateColInfo(Tr.Translate("Type"), mmDS.GetColIndex("Type"), 100, true);
                mmDS.Info.CreateColInfo(Tr.Translate("Version"), mmDS.GetColIndex("Version"), 30, true);
                mmDS.Info.CreateColInfo(Tr.Translate("Date created"), mmDS.GetColIndex("DateCreated"), 50, true);
                mmDS.Info.CreateColInfo(Tr.Translate("Date modified"), mmDS.GetColIndex("DateModified"), 50, true);
                mmDS.Info.CreateColInfo(Tr.Translate("Protection level"), mmDS.GetColIndex("Accessibility"), 30, true);
                mmDS.Info.CreateColInfo(Tr.Translate("Tags"), mmDS.GetColIndex("Tags"), 50, true);
                mmDS.Info.CreateColInfo(Tr.Translate("Notes"), mmDS.GetColIndex("Notes"), 80, true);

                // Category headers use bold text on Gainsboro, and object rows use normal text on
                // light green (230, 242, 215).
                var font = new System.Drawing.Font("Tahoma", 8);
                var fontBold = new System.Drawing.Font("Tahoma", 8, System.Drawing.FontStyle.Bold);
                System.Drawing.Color color1 = System.Drawing.Color.Gainsboro;
                System.Drawing.Color color2 = System.Drawing.Color.FromArgb(230, 242, 215);
                
                AlfaDataSetRowInfo rowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, color1, fontBold);
                AlfaDataSetRowInfo rowInfo2 = new AlfaDataSetRowInfo(System.Drawing.Color.Black,
                    color2, font);

                AlfaDataSetRow dataSetRow = null;

                // for each container
                var containers = mm.GetAllContainers(mmInfo);
                // GetAllContainers returns a keyed collection whose key is the category name and
                // whose value is cast to IList.
                for (int i = 0; i < containers.Count; ++i)
                {
                    string item = containers.GetKey(i);
                    var list = (IList)containers[item];
                    // Null or empty categories add no header, so the tree shows only categories
                    // that hold objects.
                    if (list != null && list.Count > 0)
                    {
                        dataSetRow = mmDS.AddEmptyRow();
                        dataSetRow.RowInfo = rowInfo;

                        // The header shows the category and its object count, for example "Reports
                        // (3)". "ObjectViews" gets the second text "ContentAreas (3)" handed to
                        // TorlafenStrValue.
                        string tx11 = item + " (" + Convert.ToString(list.Count) + ")";

                        string sx = item;
                        if (item == "ObjectViews")
                            sx = "ContentAreas";

                        string tx12 = sx + " (" + Convert.ToString(list.Count) + ")";

                        AlfaStrValue val1 = new AlfaStrValue(tx11, tx12);

                        dataSetRow.Values[mmDS.GetColIndex("Name")].Set(val1);

                        // Each object becomes a subrow of its header. The header's Tag is never
                        // set, so selection handlers recover objects only from subrows or from
                        // tagged top-level rows.
                        foreach (IDefAttributes item5 in list)
                        {
                            AlfaDataSetRow row = dataSetRow.CreateSubRow();
                            row.RowInfo = rowInfo2;

                            row.Values[mmDS.GetColIndex("Name")].Set(item5.Name);
                            // The Type column shows the text that DefTypes.GetDefType returns for
                            // the object.
                            string defType = DefTypes.GetDefType(item5);
                            row.Values[mmDS.GetColIndex("Type")].Set(defType);

                            // Protection level is filled only for IAlfaDesignLightInfo objects;
                            // for others that cell stays empty.
                            if (item5 is IAlfaDesignLightInfo aldli)
                                row.Values[mmDS.GetColIndex("Accessibility")].Set((object)aldli.Accessibility);

                            // Tech info columns are filled only for IIxviDexInfo objects. Tags are
                            // joined with ToCommaString, so tags "a" and "b" show as one
                            // comma-separated string.
                            if (item5 is IIxviDexInfo atheBase6)
                            {
                                row.Values[mmDS.GetColIndex("Tags")].Set(atheBase6.TechInfo.Tags.ToCommaString());
                                row.Values[mmDS.GetColIndex("DateCreated")].Set(atheBase6.TechInfo.TechCreationDate);
                                row.Values[mmDS.GetColIndex("DateModified")].Set(atheBase6.TechInfo.TechLastUpdate);
                                row.Values[mmDS.GetColIndex("Version")].Set(atheBase6.TechInfo.TechVersion);
                                row.Values[mmDS.GetColIndex("Notes")].Set(atheBase6.TechInfo.TechNotes);
                            }

                            // The Tag holds the object itself, and every selection handler depends
                            // on it to get the object back from a row.
                            row.Tag = item5;
                        }
                    }
                }

                // Sorts by the Name column before the dataset goes to the grid.
                mmDS.SortByColumn("Name");

                anObject.DataSet = mmDS;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetContainerData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // A flat list of `container`, rebuilt on each call, so it shows Add and Remove
                // results after the rescan that OnExecuteAction requests. Captions here are not
                // translated.
                AlfaDataSet ds = new AlfaDataSet();
                ds.IsTree = false;
                ds.AddColumn("Name", AlfaValueType.String, true);
                ds.AddColumn("Type", AlfaValueType.String, true);

                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo("Name", ds.GetColIndex("Name"), 100, true);
                ds.Info.CreateColInfo("Type", ds.GetColIndex("Type"), 100, true);
                AlfaDataSetRow nextRow;

                // Reads the current selection list, which OnEnterView seeded.
                foreach (IDefAttributes o in container)
                {
                    nextRow = ds.AddEmptyRow();
                    nextRow.Values[ds.GetColIndex("Name")].Set(o.Name);

                    string t = DefTypes.GetDefType(o);
                    string t2 = "";

                    // ObjectView is paired with ContentArea in TorlafenStrValue, the same way as
                    // the category header in OnGetMMData.
                    if (t == "ObjectView")
                        t2 = "ContentArea";

                    AlfaStrValue val1 = new AlfaStrValue(t, t2);

                    nextRow.Values[ds.GetColIndex("Type")].Set(val1);

                    // btnRemove reads this Tag to find the object to drop from `container`.
                    nextRow.Tag = o;
                }

                ds.SortByColumn("Name");
                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetReferenceDataTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.DataSet = Cntx.CreateDataSet("Name");

                // GetItemsForSelector returns name and type pairs; each type is stored in a row's
                // Tag.
                List<NamedTObject<ReferenceDataCollection.Types>> types = ReferenceDataCollection.GetItemsForSelector();

                for (int i = 0; i < types.Count; ++i)
                {
                    var row = aCtrl.DataSet.AddRow(types[i].Name);
                    row.Tag = types[i].Object;
                    // The first type is preselected, so the reference grid has a type before the
                    // user chooses one; an empty list leaves nothing selected.
                    row.IsSelected = (i == 0);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetReferenceData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Evaluation is used when cmbRefDataType is missing or has no selected row.
                ReferenceDataCollection.Types type = ReferenceDataCollection.Types.Evaluation;
                var ctrl = view.FindControlByName("cmbRefDataType") as AlfaControl;
                if (ctrl != null)
                {
                    // The loop does not stop at a match, so when several rows are selected the
                    // last one wins.
                    for (int i = 0; i < ctrl.DataSet.Count; ++i)
                    {
                        if (ctrl.DataSet[i].IsSelected)
                        {
                            // The cast relies on the Tag holding the type value stored by
                            // OnGetReferenceDataTypes.
                            type = (ReferenceDataCollection.Types)ctrl.DataSet[i].Tag;
                        }
                    }
                }

                // Setting Current switches the collection to that type, and its CurrentDataSet
                // becomes the grid's data.
                refDataCollection.Current = type;
                anObject.DataSet = refDataCollection.CurrentDataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("EditorHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For the two tag buttons, a temporary CntxMMTags instance is created and its
                // reference handed to the action, so the edit opens on that instance; other
                // actions pass through unchanged.
                if (anInfo.Name == "btnSetTags" || anInfo.Name == "btnRemoveTags")
                {
                    var t = Cntx.CreateTmpInstance("CntxMMTags");
                    anInfo.Reference = t.Reference;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("EditorHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, bool bRes)
        {
            try
            {
                if (anInfo.Name == "btnSetTags" || anInfo.Name == "btnRemoveTags")
                {
                    // When the edit is cancelled no tags change, but the refresh below still
                    // happens.
                    if (bRes)
                    {
                        AlfaStrArray checkedTags = new AlfaStrArray();
                        try
                        {
                            // Reads the checked tags from the thread's MMTagEditor data slot. If
                            // the slot holds another type, the cast throws, is logged and the
                            // empty array stays; if it holds null, checkedTags becomes null.
                            checkedTags = (AlfaStrArray)Thread.GetData(Thread.GetNamedDataSlot("MMTagEditor"));
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(e.Message, e);
                        }

                        // Selection is read from the grid's own dataset; the mmDS check only shows
                        // that OnGetMMData has built the tree.
                        AlfaDataSet ds = anObject.DataSet;
                        List<IDefAttributes> selected = new List<IDefAttributes>();

                        if (mmDS != null)
                        {
                            for (int i = 0; i < ds.Count; ++i)
                            {
                                var row = ds.Rows[i] as AlfaDataSetRow;

                                // For a header row, each child counts when the header or the child
                                // is selected, so selecting "Reports (3)" takes all three reports.
                                // A row without subrows counts only when it is selected and tagged
                                // with an object.
                                if (row.Rows != null && row.Rows.Count > 0)
                                {
                                    for (int j = 0; j < row.Rows.Count; ++j)
                                    {
                                        if (row.IsSelected || row.Rows[j].IsSelected)
                                        {
                                            if (row.Rows[j].Tag is IDefAttributes)
                                            {
                                                IDefAttributes defAttr = (IDefAttributes)row.Rows[j].Tag;
                                                // Conatains keeps the list free of duplicates of the
                                                // same runtime type.
                                                if (!Conatains(selected, defAttr))
                                                    selected.Add(defAttr);
                                            }
                                        }
                                    }
                                }
                                else if (row.IsSelected)
                                {
                                    if (row.Tag is IDefAttributes)
                                    {
                                        IDefAttributes defAttr = (IDefAttributes)row.Tag;
                                        if (!Conatains(selected, defAttr))
                                            selected.Add(defAttr);
                                    }
                                }
                            }
                        }

                        // With nothing selected, no object is edited.
                        if (selected.Count > 0)
                        {
                            if (anInfo.Name == "btnRemoveTags")
                            {
                                EditTags(selected, EditTagOpers.Remove, checkedTags);
                            }

                            if (anInfo.Name == "btnSetTags")
                            {
                                EditTags(selected, EditTagOpers.Set, checkedTags);
                            }
                        }
                    }

                    // Both tag buttons always request a refresh, cancelled or not.
                    anInfo.NextOperation = ButtonOperation.Refresh;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string ac = anInfo.Name;

                switch (ac)
                {
                    // Collects the selection in the same way as OnAfterEdit, then empties every
                    // tag list without opening the tag dialog.
                    case "btnRemoveAllTags":
                        {
                            AlfaDataSet ds = anObject.DataSet;
                            List<IDefAttributes> selected = new List<IDefAttributes>();

                            if (mmDS != null)
                            {
                                for (int i = 0; i < ds.Count; ++i)
                                {
                                    var row = ds.Rows[i] as AlfaDataSetRow;

                                    if (row.Rows != null && row.Rows.Count > 0)
                                    {
                                        for (int j = 0; j < row.Rows.Count; ++j)
                                        {
                                            if (row.IsSelected || row.Rows[j].IsSelected)
                                            {
                                                if (row.Rows[j].Tag is IDefAttributes)
                                                {
                                                    IDefAttributes defAttr = (IDefAttributes)row.Rows[j].Tag;
                                                    if (!Conatains(selected, defAttr))
                                                        selected.Add(defAttr);
                                                }
                                            }
                                        }
                                    }
                                    else if (row.IsSelected)
                                    {
                                        if (row.Tag is IDefAttributes)
                                        {
                                            IDefAttributes defAttr = (IDefAttributes)row.Tag;
                                            if (!Conatains(selected, defAttr))
                                                selected.Add(defAttr);
                                        }
                                    }
                                }
                            }
                            if (selected.Count > 0)
                            {
                                EditTags(selected, EditTagOpers.Clear);
                            }
                        }
                        break;

                    case "btnAdd":
                        // Reads selections from mmDS, the model tree, rather than from the
                        // action's dataset, and appends each chosen object unless an equal one of
                        // the same type is already in `container`. Selecting a header adds every
                        // object under it.
                        if (mmDS != null)
                        {
                            for (int i = 0; i < mmDS.Rows.Count; ++i)
                            {
                                var row = mmDS.Rows[i] as AlfaDataSetRow;

                                if (row.Rows != null && row.Rows.Count > 0)
                                {
                                    for (int j = 0; j < row.Rows.Count; ++j)
                                    {
                                        if (row.IsSelected || row.Rows[j].IsSelected)
                                        {
                                            if (row.Rows[j].Tag is IDefAttributes)
                                            {
                                                IDefAttributes defAttr = (IDefAttributes)row.Rows[j].Tag;
                                                if (!Conatains(container, defAttr))
                                                    container.Add(defAttr);
                                            }
                                        }
                                    }
                                }
                                else if (row.IsSelected)
                                {
                                    if (row.Tag is IDefAttributes)
                                    {
                                        IDefAttributes defAttr = (IDefAttributes)row.Tag;
                                        if (!Conatains(container, defAttr))
                                            container.Add(defAttr);
                                    }
                                }
                            }
                        }
                        break;

                    case "btnRemove":
                        // Walks only the top-level rows of the selection grid; each selected row's
                        // Tag is removed from `container`, and Remove ignores a null Tag.
                        AlfaDataSet dataSet = anObject.DataSet;
                        for (int i = 0; i < dataSet.Count; ++i)
                        {
                            if (dataSet[i].IsSelected)
                            {
                                Remove(container, dataSet[i].Tag as IDefAttributes);
                            }
                        }
                        break;

                    case "btnRemoveAll":
                        // Empties the selection list; OnExitView then builds an empty metamodel in
                        // normal mode.
                        if (container != null)
                        {
                            container.Clear();
                        }
                        break;

                    case "btnCheck":
                        // These pass true or false to SetCheckedRows, on the reference collection
                        // or, for the GP buttons, on the guide page dataset through the shared
                        // helper.
                        refDataCollection.SetCheckedRows(true); break;

                    case "btnUncheck":
                        refDataCollection.SetCheckedRows(false); break;

                    case "btnCheckGP":
                        MMUpdateDlg_EditorHandler.SetCheckedRows(gpDS, true); break;

                    case "btnUncheckGP":
                        MMUpdateDlg_EditorHandler.SetCheckedRows(gpDS, false); break;

                    case "btnCheckDepended":
                        // CheckDepended on the reference collection is called only by this button.
                        refDataCollection.CheckDepended();
                        break;
                }

                // Set for every action, including unknown names, so the grids reload after any
                // button.
                anInfo.RescanAfterExecution = true;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Linear search that skips items of another runtime type before calling Equals. So two
        /// objects count as the same only when their types match and Equals returns true. For
        /// example, a TorlafenEnum and a TorlafenClass with the same name never match.
        /// </summary>
        private bool Conatains(List<IDefAttributes> array, IDefAttributes anObj)
        {
            // anObj must be non-null here, because GetType is called on it before the loop;
            // callers pass only values that already passed an `is IDefAttributes` test.
            Type anObjType = anObj.GetType();

            for (int i = 0; i < array.Count; ++i)
            {
                if (array[i].GetType() != anObjType)
                {
                    continue;
                }

                if (array[i].Equals(anObj))
                {
                    return true;
                }
            }

            return false;
        }

        private void EditTags(List<IDefAttributes> selected, EditTagOpers oper, AlfaStrArray checkedTags = null)
        {
            // An empty list returns before any Changed flag is set.
            if (selected.Count == 0)
            {
                return;
            }

            try
            {
                // The expand manager is marked changed before the loop, so the flag is already set
                // if an object fails partway.
                Cntx.ModelSource.ExpandManager.Changed = true;

                for (int i = 0; i < selected.Count; ++i)
                {
                    var obj = selected[i];

                    // Only IIxviDexInfo objects carry tags; other objects skip this block but are
                    // still marked changed below.
                    if (obj is IIxviDexInfo)
                    {
                        if (oper == EditTagOpers.Clear)
                        {
                            ((IIxviDexInfo)obj).TechInfo.Tags.Clear();
                        }
                        else if (oper == EditTagOpers.Set)
                        {
                            ((IIxviDexInfo)obj).TechInfo.Tags.Adjoin(checkedTags);
                        }
                        else if (oper == EditTagOpers.Remove)
                        {
                            ((IIxviDexInfo)obj).TechInfo.Tags.RemoveStrings(checkedTags);
                        }
                    }

                    obj.Changed = true;
                    // For a class, the class of the same name in the live model source gets the
                    // same tag edit and is marked changed too; ClassChanged is set even when no
                    // such class is found.
                    if (selected[i] is AlfaClass)
                    {
                        AlfaClass o = Cntx.ModelSource.FindClassByName(((AlfaClass)selected[i]).Name);
                        if (o != null)
                        {
                            if (oper == EditTagOpers.Clear)
                            {
                                o.TechInfo.Tags.Clear();
                            }
                            else if (oper == EditTagOpers.Set)
                            {
                                o.TechInfo.Tags.Adjoin(checkedTags);
                            }
                            else if (oper == EditTagOpers.Remove)
                            {
                                o.TechInfo.Tags.RemoveStrings(checkedTags);
                            }

                            o.Changed = true;
                        }
                        Cntx.ModelSource.ExpandManager.ClassModelManager.ClassChanged = true;
                    }
                    else if (selected[i] is AlfaDbView)
                    {
                        // Database views and API cultures mark the class model manager as changed.
                        Cntx.ModelSource.ExpandManager.ClassModelManager.Changed = true;
                    }
                    else if (selected[i] is AlfaIcon)
                    {
                        AlfaIcon o = (AlfaIcon)selected[i];
                    }
                    else if (selected[i] is AlfaApiCulture)
                    {
                        AlfaApiCulture o = (AlfaApiCulture)selected[i];
                        Cntx.ModelSource.ExpandManager.ClassModelManager.Changed = true;
                    }
                    else if (selected[i] is AlfaEnum)
                    {
                        // Enums set the EnumChanged flag instead.
                        Cntx.ModelSource.ExpandManager.ClassModelManager.EnumChanged = true;
                    }
                    else if (selected[i] is AlfaObjectDef)
                    {
                        // Object definitions are passed to the view manager's ChangeObject.
                        Cntx.ModelSource.ViewManager.ChangeObject((AlfaObjectDef)selected[i]);
                    }
                    else if (selected[i] is ADIF_Scheme)
                    {
                        // ADIF schemes are written straight to the database instead of waiting for
                        // a later save.
                        ADIF_Scheme scheme = (ADIF_Scheme)selected[i];

                        SaveSchemeIntoDatabase(Cntx.ModelSource, scheme);
                    }
                    else if (selected[i] != null)
                    {
                        selected[i].Changed = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Database exceptions go to the designer's HandleException; any other exception is
                // thrown to the calling handler, whose catch sets the error state.
                if (e is AlfaDBException)
                {
                    utilDesinger.HandleException(e);
                }
                else
                {
                    throw e;
                }
            }

        }

        private static void SaveSchemeIntoDatabase(AlfaModelSource ms, ADIF_Scheme aScheme)
        {
            try
            {
                // The scheme is serialised to XML, and single quotes are doubled so the text fits
                // inside a SQL string literal; for example it's becomes it''s.
                string strDef = XmlSerializableUtils.WriteXml(aScheme);

                string nativeSql = "UPDATE ALFA_ADIF_SCHEME SET XMLDEF = '" + strDef.Replace("'", "''") + "' " +
                     "WHERE REFSTR = '" + aScheme.Reference.ToString().Replace("'", "''") + "'";

                ms.ExecuteNativeSqlDirect(nativeSql, true);
                // Changed is cleared only after the statement runs. On failure the error is
                // logged, the flag stays set and nothing is thrown to the caller.
                aScheme.Changed = false;
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(e.Message, e);
            }
        }

        /// <summary>
        /// Removes at most one element, the last one of the same runtime type that Equals the
        /// object, because the search runs from the end and returns after the first hit. A null
        /// object is ignored.
        /// </summary>
        private void Remove(List<IDefAttributes> array, IDefAttributes anObj)
        {
            if (anObj == null)
            {
                return;
            }

            Type anObjType = anObj.GetType();

            for (int i = array.Count - 1; i >= 0; --i)
            {
                if (array[i].GetType() != anObjType)
                {
                    continue;
                }

                if (array[i].Equals(anObj))
                {
                    array.RemoveAt(i);
                    return;
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetGuidePages(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Built only on the first call; later calls return the same dataset, so check
                // marks made by the user are kept.
                if (gpDS == null)
                {
                    gpDS = MMUpdateDlg_EditorHandler.CreateGPDataset(Cntx);

                    // The update whose guide lists decide the initial check marks depends on the
                    // editor mode.
                    var updateInfo = utilDesinger.UpdateInfo;
                    if (bIsConfigEditor)
                    {
                        updateInfo = utilDesinger.UpdateConfigInfo;
                    }

                    var gpp = GPProject.GetProjectForTopMenu(Cntx.ModelSource);
                    for (int i = 0; i < gpp.StartPages.Count; ++i)
                    {
                        var gpStartPage = gpp.StartPages[i];

                        // Start pages are checked when their name is already in the update's
                        // GuidePages, and start views below when it is in GuideViews.
                        MMUpdateDlg_EditorHandler.AddStartPageToDataset(gpDS, gpStartPage,
                            updateInfo.MetaModel.GuidePages.Contains(gpStartPage.Name));
                    }

                    for (int i = 0; i < gpp.StartViews.Count; ++i)
                    {
                        var gpStartPage = gpp.StartViews[i];

                        MMUpdateDlg_EditorHandler.AddStartPageToDataset(gpDS, gpStartPage,
                            updateInfo.MetaModel.GuideViews.Contains(gpStartPage.Name));
                    }
                }

                anObject.DataSet = gpDS;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Метод для заполнения полей соответствующих фильтрам по имени и тегах из 
        /// текстового бокса и ползущего списка в mmInfo
        /// </summary>
        private void GetFilterFromSearchPanel()
        {
            // Clearing first means a field emptied on the panel does not keep an old value in the
            // filter.
            mmInfo.Filter.Clear();
            var ctrlEdtName = view.FindControlByName("edtName");
            if (ctrlEdtName != null)
            {
                mmInfo.Filter.Name = ctrlEdtName.Data;
            }

            ctrlEdtName = view.FindControlByName("edtCreateBefore");
            if (ctrlEdtName != null)
            {
                // A Datum equal to DateTime.MinValue counts as no date, so that bound stays unset
                // after the Clear.
                AlfaDateTimeValue value = new AlfaDateTimeValue(ctrlEdtName.Data);
                if (value.Datum != DateTime.MinValue)
                {
                    mmInfo.Filter.CreatedBefore = value.Datum;
                }
            }

            ctrlEdtName = view.FindControlByName("edtCreateAfter");
            if (ctrlEdtName != null)
            {
                AlfaDateTimeValue value = new AlfaDateTimeValue(ctrlEdtName.Data);
                if (value.Datum != DateTime.MinValue)
                {
                    mmInfo.Filter.CreatedAfter = value.Datum;
                }
            }

            ctrlEdtName = view.FindControlByName("edtUpdateBefore");
            if (ctrlEdtName != null)
            {
                AlfaDateTimeValue value = new AlfaDateTimeValue(ctrlEdtName.Data);
                if (value.Datum != DateTime.MinValue)
                {
                    mmInfo.Filter.UpdatedBefore = value.Datum;
                }
            }

            ctrlEdtName = view.FindControlByName("edtUpdateAfter");
            if (ctrlEdtName != null)
            {
                AlfaDateTimeValue value = new AlfaDateTimeValue(ctrlEdtName.Data);
                if (value.Datum != DateTime.MinValue)
                {
                    mmInfo.Filter.UpdatedAfter = value.Datum;
                }
            }

            // Tags come straight from cbxTags and not from selectedTags, so the current selection
            // counts even if the search button was not pressed.
            ctrlEdtName = view.FindControlByName("cbxTags");
            if (ctrlEdtName != null && ctrlEdtName.DataSet != null)
            {
                for (int i = 0; i < ctrlEdtName.DataSet.Count; ++i)
                {
                    if (ctrlEdtName.DataSet[i].IsSelected)
                    {
                        mmInfo.Filter.Tags.Add(ctrlEdtName.DataSet.GetString(i, "Name"));
                    }
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // When the dialog is cancelled, nothing is written to the update.
            if (bRes)
            {
                try
                {
                    var updateInfo = utilDesinger.UpdateInfo;

                    if (!bIsConfigEditor)
                    {
                        // Normal mode builds a fresh metamodel from `container`, then recomputes
                        // each Contains flag from what it holds. For example, a container with
                        // only one enum sets ContainsClassModel to true and ContainsReports to
                        // false.
                        updateInfo.MetaModel = new AlfaMetaModel();
                        updateInfo.MetaModel.CopyFrom(container);

                        updateInfo.MetaModelInfo.ContainsADIFSchemes = updateInfo.MetaModel.ADIFSchemes.Count > 0;
                        updateInfo.MetaModelInfo.ContainsClassModel = updateInfo.MetaModel.ModelSource.Classes.Count > 0
                            || updateInfo.MetaModel.ModelSource.EnumManager.Enums.Count > 0
                            || updateInfo.MetaModel.ModelSource.ClassModelManager.PropertyGroups.Any();
                        updateInfo.MetaModelInfo.ContainsPresentationModel = !updateInfo.MetaModel.ModelSource.ViewManager.IsEmpty();
                        updateInfo.MetaModelInfo.ContainsReports = !updateInfo.MetaModel.ModelSource.ReportManager.IsEmpty(
                            updateInfo.MetaModel.UpdateObjectInfos);
                        updateInfo.MetaModelInfo.ContainsPublications = !updateInfo.MetaModel.ModelSource.PublicationManager.IsEmpty();
                        updateInfo.MetaModelInfo.ContainsWorkflows = !updateInfo.MetaModel.ModelSource.WorkflowManager.IsEmpty();
                        updateInfo.MetaModelInfo.ContainsDiagrams = updateInfo.MetaModel.ModelSource.DiagramManager.CustomItems.Count > 0
                            || updateInfo.MetaModel.ModelSource.DiagramManager.DiagramDefs.Count > 0;
                        updateInfo.MetaModelInfo.ContainsAPICultures = updateInfo.MetaModel.ModelSource.MultiCultureManager.ApiCultures.Count > 0;
                        updateInfo.MetaModelInfo.ContainsDbExtensions = updateInfo.MetaModel.ModelSource.DbExtensionManager.Views.Count > 0;
                        updateInfo.MetaModelInfo.ContainsEventTemplates = updateInfo.MetaModel.ModelSource.EventManager.EventTemplates.Count > 0;
                        updateInfo.MetaModelInfo.ContainsDataWorkbenches = !updateInfo.MetaModel.DataWorkbenchManager.IsEmpty();
                        updateInfo.MetaModelInfo.ContainsResourceBundles = updateInfo.MetaModel.ResourceBundleMgr.ResourceBundleSets.Count > 0;
                        updateInfo.MetaModelInfo.ContainsUIGroups = updateInfo.MetaModel.UIThemeManager.StyleGroups.Count > 0;
                        updateInfo.MetaModelInfo.ContainsUIThemes = updateInfo.MetaModel.UIThemeManager.Themes.Count > 0;
                        updateInfo.MetaModelInfo.ContainsMultiWSConfigurations =
                            updateInfo.MetaModel.DefMultipleConfigManager.DefConfigSets.Count > 0;
                    }
                    else
                    {
                        // Config mode swaps in the configuration update and gives it an empty new
                        // metamodel; `container` is not copied and its Contains flags are left as
                        // they are.
                        updateInfo = utilDesinger.UpdateConfigInfo;
                        updateInfo.MetaModel = new AlfaMetaModel();
                    }

                    // Guide lists are written only if the guide page grid was built during this
                    // session.
                    if (gpDS != null)
                    {
                        // Rows tagged GPStartView are added to GuideViews and all other checked
                        // rows to GuidePages.
                        updateInfo.MetaModel.GuidePages.Clear();

                        for (int i = 0; i < gpDS.Count; ++i)
                        {
                            if (gpDS.GetBool(i, "Checked"))
                            {
                                if (gpDS[i].Tag is GPStartView)
                                {
                                    updateInfo.MetaModel.GuideViews.Add(gpDS.GetString(i, "Name"));
                                }
                                else
                                {
                                    updateInfo.MetaModel.GuidePages.Add(gpDS.GetString(i, "Name"));
                                }
                            }
                        }

                        // Only when some guide item is checked is a new GPProject made, its design
                        // directory created and the project loaded from the database with its
                        // image directory, then attached to the metamodel.
                        if (updateInfo.MetaModel.GuidePages.Count > 0 ||
                            updateInfo.MetaModel.GuideViews.Count > 0)
                        {
                            var gpp = new GPProject();

                            System.IO.Directory.CreateDirectory(gpp.DesignDirectoryPath);

                            gpp.GetFromDb(Cntx.ModelSource, gpp.DesignImgDirectoryPath);

                            updateInfo.MetaModel.GuidePageProject = gpp;
                        }
                    }

                    // The checked rows are applied to the private manager first, then copied into
                    // the update, and ContainsReferenceData follows whether the result is empty.
                    refDataCollection.ApplySelection();
                    updateInfo.MetaModel.ReferenceDataManager.CopyFrom(refDataManager);
                    updateInfo.MetaModelInfo.ContainsReferenceData = !updateInfo.MetaModel.ReferenceDataManager.IsEmpty;
                }
                catch (Exception e)
                {
                    // Errors go to the view's error state, and any changes already made to the
                    // update stay in place.
                    aView.ErrorState.Set(e);
                }
            }
        }
    }  
}
