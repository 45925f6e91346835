/*
 * Shows the architecture elements affected by a risk mitigation as a two-level tree, with category
 * rows and the objects of each category beneath them. OnInitObject creates an AffectedArchManager
 * once per handler instance and sets up the add buttons, and OnGetData and OnGetSelector both use
 * that manager. Each element row carries its backing AffectedArch link reference in a column that
 * gets no display info. Detach and edit therefore act on the link record, not on the displayed
 * object. Category rows get synthetic references from GetDummyRef, whose counter restarts on every
 * load. Actions add all or only the selected demand elements, remove all of them, or fall back to
 * the base handler.
 */
using System;
using System.Xml.Linq;
using System.Data;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;

using System.Collections;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class RISKMTGT_ArchitectureElements : ObjectRelationDataSet
    {
        /// <summary>
        /// Manager for architecture classes and object rows. It is created in OnInitObject and
        /// stays null until then, in which case OnGetData and OnGetSelector fail into the error
        /// state.
        /// </summary>
        private AffectedArchManager aam;
        /// <summary>
        /// Counter for the synthetic references of category rows.
        /// </summary>
        int dummyId = 1;

        public RISKMTGT_ArchitectureElements()
        {
            // Clipboard support from the base class is turned off for this view.
            bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);

            // Initialisation and button setup happen only on the first call on this handler
            // instance.
            if (aam == null)
            {
                aam = new AffectedArchManager(Cntx);
                aam.Init();

                // The architecture classes depend on the class name of the base object, and the
                // add buttons are updated to match them.
                AlfaStrArray classes = aam.GetArchitectureClasses(Cntx.GetClassName(anObject.BaseReference));
                aam.UpdateButtons(anObject, classes);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Restarting the counter gives category rows the same synthetic references on
                // every reload: the first category gets (1,1), the second (1,2).
                dummyId = 1;
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                AlfaReference pRef = anObject.BaseReference;

                AlfaSql sql = null;
                AlfaDataSet ds1 = null;

                ReadDefinition(anObject);
                // Without an AffectedArch entry in the view definition, the method returns and the
                // grid stays null.
                AlfaClassEntry entry = vx.Entries.Find("AffectedArch");

                if (entry == null)
                    return;

                // Object and Comments are added to the configured display properties. Object is
                // needed below to map links to their architecture objects.
                AlfaStrArray showProps = new AlfaStrArray(entry.ShowProps,',');
                showProps.Adjoin("Object");
                showProps.Adjoin("Comments");

                sql = new AlfaSql("AffectedArch", showProps.ToCommaString());
                // Only Input-type links owned by the mitigation are read; the base reference is
                // written into the where string as text.
                sql.Where = "(AND Type = 'Input' Owner CONTAINS '" + pRef + "')";

                AlfaDataSet inputObjectsDSet = Cntx.GetDataSet(sql);
                // Maps each Object reference to the indexes of its link rows in inputObjectsDSet;
                // only the first index of each entry is used later.
                Hashtable hIndex = inputObjectsDSet.CreateHashTableForColumn("Object");

                AlfaRefArray inputObjects = inputObjectsDSet.GetColumnRefArray("Object");
                // Duplicates are removed so that an object linked several times appears only once.
                inputObjects.RemoveDuplications();

                // ds1 gets one row per object. FillObjectDataSet returns the category names in
                // order and, for each category, the ds1 row indexes that belong to it.
                ds1 = aam.CreateEmptyObjectDataSet();
                (AlfaStrArray categories, Dictionary<string, AlfaIntArray> hOrderToRows) = aam.FillObjectDataSet(ds1, inputObjects);

                AlfaDataSet ds = Cntx.CreateDataSet();
                // Row-id tree info with TreeLevel 2 matches the two levels: category rows and
                // element rows.
                ds.IsTree = true;
                ds.TreeInfoType = DSTreeInfoType.RowId;
                ds.AddColumn("Name", AlfaValueType.String, false);
                ds.AddColumn("ID", AlfaValueType.String, false);
                ds.AddColumn("AffectedArch", AlfaValueType.Reference, false);

                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                ds.Info.TreeLevel = 2;

                AlfaDataSetColInfo nameColumn = ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 50);

                // Icons in the name column are used only in normal rescan mode; the image column
                // at the end uses the same condition.
                if (anObject.View.RescanMode == PORescanMode.Normal)
                    nameColumn.SubType = AlfaDataSetColSubType.IconText;

                ds.Info.CreateColInfo(SolTr.Translate("ID"), ds.GetColIndex("ID"), 10);

                // One shared row style is applied to every category row.
                AlfaDataSetRowInfo catInfo = DSStyle.GetCategoryInfo(ds);

                // Object is dropped from the list after the query, so it becomes no column. The
                // remaining properties are copied into each element row.
                showProps.Remove("Object");

                AlfaClass cls = Cntx.ModelSource.FindClassByName("AffectedArch");
                
                // Properties that the AffectedArch class does not know are skipped, so a wrong
                // name in the definition produces no column rather than an error.
                for (int i = 0; i < showProps.Count; i++)
                {
                    AlfaProperty p = cls.GetProperty(showProps[i]);

                    if (p != null)
                    {
                        ds.AddColumn(showProps[i], p.Type, false);
                        ds.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, p, true), ds.GetColIndex(showProps[i]), 20);
                    }
                }

                for (int i = 0; i < categories.Count; i++)
                {
                    String category = categories[i];
                    // A category row is added for every category, including those skipped below;
                    // those rows keep an empty name and have no children.
                    AlfaDataSetRow catRow = ds.AddEmptyRow(GetDummyRef());
                    catRow.RowInfo = catInfo;

                    if (hOrderToRows.TryGetValue(category, out AlfaIntArray rows))
                    {
                        if (rows.Count == 0)
                            continue;

                        // The class of the category's first object row must be known to the model;
                        // otherwise the category stays unnamed and childless.
                        cls = Cntx.ModelSource.FindClassById((ds1[rows[0]]).Reference.ClassId);

                        if (cls == null)
                            continue;

                        // ds.Count - 1 is the category row just added, because no other row has
                        // been added since.
                        ds.PutValue(ds.Count - 1, "Name", category);

                        for (int j = 0; j < rows.Count; j++)
                        {
                            int index = rows[j];

                            AlfaDataSetRow row = aam.CreateSubRowWithBasicValues(ds, catRow, ds1, index);
                            row.Category = "PRIM";

                            // Finds the link rows for this object. If there are none, the
                            // AffectedArch cell and the property cells stay empty.
                            AlfaIntArray inputIndexes = (AlfaIntArray)hIndex[ds1[index].Reference];

                            if (inputIndexes != null)
                            {
                                // When an object has several links, only the first one fills the
                                // row. For example, with links at rows 3 and 7, the reference and
                                // the values come from row 3.
                                row[ds.GetColIndex("AffectedArch")].Set(inputObjectsDSet[inputIndexes[0]].Reference);

                                for (int k = 0; k < showProps.Count; k++)
                                {
                                    AlfaValue val = inputObjectsDSet.GetValue(inputIndexes[0], showProps[k]);
                                    row[ds.GetColIndex(showProps[k])].Set(val);
                                }
                            }
                        }
                    }
                }

                // Compact mode removes every display column except the first and collapses the
                // tree. For example, Name, ID and Comments become Name alone.
                if (anObject.View.ObjectViewMode == ObjectViewMode.Compact)
                {
                    for (int i = ds.Info.Columns.Count - 1; i > 0; i--)
                        ds.Info.Columns.RemoveAt(i);

                    ds.CollapseAllRows();
                }
                else
                    ds.ExpandAllRows();

                if (anObject.View.RescanMode == PORescanMode.Normal)
                    ds.CreateRefImageColumn("Object", "Name");

                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The objects picked by the user are passed as a reference block and assigned to
                // the mitigation.
                RiskManager.AssignAffectedArchitecture(Cntx, anObject.BaseReference, anInfo.RefBlock);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaDataSet ds = (anObject as PageableDataSetBasedPO).DataSet;
                // The row is found by the clicked reference. The delete targets that row's
                // AffectedArch link, not the architecture object, and nothing happens if the row
                // is not found.
                int index = ds.Rows.IndexOf(anInfo.Reference);

                if (index != -1)
                {
                    AlfaReference aa = ds.GetReference(index, "AffectedArch");
                    Cntx.DeleteInstance(aa);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaDataSet ds = ((PageableDataSetBasedPO)anObject).DataSet;
                int index = ds.Rows.IndexOf(anInfo.Reference);

                if (index != -1)
                {
                    AlfaReference aa = ds.GetReference(index, "AffectedArch");

                    // The edit is redirected to the link record, so the editor opens the
                    // AffectedArch instance with its own properties such as Comments.
                    anInfo.Reference = aa;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string actName = anInfo.Name;

                switch (actName)
                {
                    // Uses the first top-level row tagged "Demand": its collected child rows,
                    // minus the first entry, are gathered, and the loop stops after that row.
                    case "AddAllDemandElements":
                        {
                           AlfaRefArray refsToAdd = new AlfaRefArray();
                            AlfaDataSet ds = (anObject as PageableDataSetBasedPO).DataSet;

                            // With no data loaded, break leaves the switch and nothing is
                            // assigned.
                            if (ds == null)
                                break;

                            for (int i = 0; i < ds.Count; i++)
                            {
                                if (ds[i].Level == 0 && ds[i].Tag != null && (string)ds[i].Tag == "Demand")
                                {
                                    AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                                    ds[i].GetAllChildRows(rows);
                                    rows.RemoveAt(0);

                                    for (int j = 0; j < rows.Count; j++)
                                        refsToAdd.Adjoin(rows[j].Reference);

                                    break;
                                }
                            }

                            // This call also runs when no Demand row was found, in which case it
                            // gets an empty array.
                            RiskManager.AssignAffectedArchitecture(Cntx, anObject.BaseReference, refsToAdd);
                        }
                        break;

                    case "AddSelectedDemandElements":
                        {
                            AlfaRefArray refsToAdd = new AlfaRefArray();
                            AlfaDataSet ds = (anObject as PageableDataSetBasedPO).DataSet;

                            if (ds == null)
                                break;

                            for (int i = 0; i < ds.Count; i++)
                            {
                                if (ds[i].Level == 0 && ds[i].Tag != null && (string)ds[i].Tag == "Demand")
                                {
                                    AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                                    ds[i].GetAllChildRows(rows);
                                    rows.RemoveAt(0);

                                    for (int j = 0; j < rows.Count; j++)
                                    {
                                        // Same as the case above, but only selected child rows are
                                        // collected.
                                        if (rows[j].IsSelected)
                                            refsToAdd.Adjoin(rows[j].Reference);
                                    }

                                    break;
                                }
                            }

                            RiskManager.AssignAffectedArchitecture(Cntx, anObject.BaseReference, refsToAdd);
                        }
                        break;
                    case "RemoveAll":
                        // Removes all affected architecture of the mitigation in one call.
                        RiskManager.RemoveAffectedArchitecture(Cntx, anObject.BaseReference);
                        break;

                    default:
                        base.OnExecuteAction(anObject, anInfo);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Dynamic add buttons created by the manager get their selector from it; all other
                // buttons go through the switch below.
                if (aam.IsDynamicAddButton(anInfo.Button))
                {
                    aam.UpdateSelectorInfo(anInfo);
                    return;
                }

                switch (anInfo.Button.Name)
                {
                   case "AddApplicationsViaInputs":
                   case "AddApplicationsViaOutputs":

                        AlfaRefArray selection = anObject.GetSelection();
                       int index = Cntx.GetClassId("Application");
                       // The selection is filtered by the Application class id; if nothing is
                       // left, the user gets a message and no selector is shown.
                       selection.RemoveIfClass(index, false);

                       if (selection.Count == 0)
                           throw new AlfaSolutionException(SolTr.Translate("You must select an application."));

                       // The inner switch uses the action name. If that name matches neither case,
                       // the filtered selection is used unchanged.
                       switch (anInfo.Name)
                        {
                            case "AddApplicationsViaInputs":
                                selection = ApplicationManager.GetConnectedApplications(Cntx, selection, IF_Type.Input, "InformationFlow");
                                break;

                            case "AddApplicationsViaOutputs":
                                selection = ApplicationManager.GetConnectedApplications(Cntx, selection, IF_Type.Output, "InformationFlow");
                                break;
                       }

                       if (selection.Count == 0)
                           throw new AlfaSolutionException(SolTr.Translate("There are no applications to be selected."));

                       // Applications already in the base object's Applications relation are
                       // removed from the list. For example, 5 connected applications with 2
                       // already present leaves 3 on offer.
                       AlfaRefArray existings = Cntx.GetRefArrayValue(anObject.BaseReference, "Applications");
                        selection = selection.Difference(existings);

                       if (selection.Count == 0)
                           throw new AlfaSolutionException(SolTr.Translate("All applications are already in the group."));

                       // The remaining applications are offered as a multi-select dataset showing
                       // Name, Version and ObjectState.
                       anInfo.SelectorInfo.DataSet = Cntx.GetDataSet(selection, "Name,Version,ObjectState", "Name,Version,ObjectState");
                        anInfo.SelectorInfo.MultiSelect = true;
                        anInfo.SelectorInfo.Caption = "Select Application To Add";
                       anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                       break;

                   default:
                       base.OnGetSelector(anObject, anInfo);                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetDetailsHtml")]
        public string OnGetDetailsHtml(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // No details HTML is produced for this view.
                return "";
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
                return "";
            }
        }

        private AlfaReference GetDummyRef()
        {
            // Returns the current counter and then increments it, so successive calls yield (1,1),
            // (1,2), and so on.
            return new AlfaReference(1, dummyId++);
        }
    }
}
