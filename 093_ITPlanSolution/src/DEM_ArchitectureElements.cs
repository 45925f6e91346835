/*
 * Drives a tree view of the architecture objects linked to a demand through DemandArch relation
 * instances. OnInitObject creates an AffectedArchManager and lets it set up the buttons. OnGetData
 * reads the DemandArch rows for the base demand and has that manager load the linked objects
 * grouped by class. It then builds one category row per class, with a sub row per object carrying
 * the relation reference and the relation property values. The add, detach and edit handlers work
 * on the DemandArch relations; detach and edit find each relation through the DemandArch column of
 * the data set OnGetData built, so they rely on it having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DEM_ArchitectureElements : ObjectRelationDataSet
    {
        /// <summary>
        /// Created and initialised at most once per handler instance, in OnInitObject, where its
        /// stereotype-based class list feeds the button setup.
        /// </summary>
        private DemandManager   mngr;
        /// <summary>
        /// Recreated on each OnInitObject call and used by OnGetData and OnGetSelector to build
        /// object rows and selector data, so those handlers expect initialisation to have run
        /// first.
        /// </summary>
        private AffectedArchManager aam;

        public DEM_ArchitectureElements()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);
            aam = new AffectedArchManager(Cntx);
            AlfaStrArray archClasses = new AlfaStrArray();
            // The class list is looked up only when the demand manager is first created; on later
            // calls archClasses stays empty when it is passed to UpdateButtons.
            if (mngr == null)
            {
                mngr = new DemandManager(Cntx);
                mngr.Init();
                // The base object's Stereotype value selects which architecture classes the
                // manager returns.
                string stereotype = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
                archClasses = mngr.GetArchitectureClasses(stereotype);
            }
            aam.UpdateButtons(anObject, archClasses);
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Clearing the data set first means that a failure anywhere below leaves the view
                // with no data rather than a previous result, while the catch records the error.
                anObject.DataSet = null;
                ReadDefinition(anObject);

                // Collect object properties.
                AlfaStrArray objProps = new AlfaStrArray("Object");
                // The "Object" column is always fetched because the rows are indexed by it. The
                // view-defined show properties of DemandArch are split on commas and appended.
                if (vx != null)
                {
                    string show = vx.GetClassShowProps("DemandArch");
                    objProps.Adjoin(new AlfaStrArray(show, ','));
                }
                // Get the relations DemandArch.
                AlfaSql relSql = new AlfaSql("DemandArch",
                               objProps.ToCommaString());
                // Selects every DemandArch relation whose Demand contains the base object's
                // reference.
                relSql.Where = "Demand CONTAINS '" + anObject.BaseReference?.ToString() + "'";
                AlfaDataSet relDs = Cntx.GetDataSet(relSql);
                // Maps each Object reference to the indexes of its relation rows. Only the first
                // index is used later, so if one object is linked twice, its first relation row
                // supplies the values.
                Hashtable objIdx = relDs.CreateHashTableForColumn("Object");
                

                // Get a data set for affected architecture classes and connected objects.
                AlfaRefArray affectedArch = relDs.GetColumnRefArray("Object");
                // Duplicates are removed so that an object linked through several relations
                // produces a single row.
                affectedArch.RemoveDuplications();
                // The manager fills objDs with the linked objects and returns the class names in
                // order plus, per class name, the objDs row indexes of that class's objects.
                AlfaDataSet objDs = aam.CreateEmptyObjectDataSet();
                (AlfaStrArray clsArray, Dictionary<string, AlfaIntArray> clsDict) = aam.FillObjectDataSet(objDs, affectedArch);

                // Now we will create dataset which consists from classes and objects.
                AlfaDataSet ds = Cntx.CreateDataSet();
                // The rows form a two-level tree: class category rows with object sub rows beneath
                // them.
                ds.IsTree = true;
                ds.AddColumn("Name", AlfaValueType.String, false);
                ds.AddColumn("ID", AlfaValueType.String, false);
                // Holds the DemandArch relation reference for each object row; OnDetachInstance
                // and OnBeforeEdit read it back by row.
                ds.AddColumn("DemandArch", AlfaValueType.Reference, false);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                ds.Info.TreeLevel = 2;
                AlfaDataSetColInfo nameCol = ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 50);
                // The Name column becomes a hot spot, and the reference image column is added at
                // the end, only in normal rescan mode.
                if (anObject.View.RescanMode == PORescanMode.Normal)
                    nameCol.SubType = AlfaDataSetColSubType.HotSpot;
                ds.Info.CreateColInfo(SolTr.Translate("ID"), ds.GetColIndex("ID"), 10);
                AlfaDataSetRowInfo catInfo = DSStyle.GetCategoryInfo(ds);

                // "Object" is removed so that the remaining entries are the extra relation
                // properties shown as columns. Properties that the DemandArch class does not
                // define get no column.
                objProps.Remove("Object");
                AlfaClass ac = Cntx.ModelSource.FindClassByName("DemandArch");
                for (int j = 0; j < objProps.Count; j++)
                {
                    var prop = ac.GetProperty(objProps[j]);
                    if (prop != null)
                    {
                        ds.AddColumn(objProps[j], prop.Type, false);
                        ds.Info.CreateColInfo(Cntx.GetPropertyCaption(ac, prop), ds.GetColIndex(objProps[j]), 20);
                    }
                }

                // Now let's create rows in ds for classes.
                AlfaRefArray relIds = new AlfaRefArray();
                // Example: objects A and B of one class and C of another give a category row with
                // sub rows A and B, then a category row with sub row C, in the order clsArray
                // lists the classes.
                for (int i = 0; i < clsArray.Count; i++)
                {
                    string clsName = clsArray[i];
                    // The category row is added before the class is checked, so a class with no
                    // object indexes still yields an empty row.
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.RowInfo = catInfo;
                    if (clsDict.TryGetValue(clsName, out AlfaIntArray objInds) &&
                        objInds.Count > 0)
                    {
                        // The class is resolved from the first object's reference. If the model
                        // does not know it, the category row keeps no name and no sub rows.
                        ac = Cntx.ModelSource.FindClassById(objDs[objInds[0]].Reference.ClassId);
                        if (ac == null) continue;
                        // The raw class name from clsArray is stored, untranslated, in the
                        // category row just added.
                        ds.PutValue(ds.Count - 1, "Name", clsName);
                        for (int j = 0; j < objInds.Count; j++)
                        {
                            int ind = objInds[j];
                            AlfaDataSetRow objRow = aam.CreateSubRowWithBasicValues(ds, row, objDs, ind);
                            relIds.Adjoin(objDs[ind].Reference);
                            // Objects with no entry in objIdx keep only the basic values from the
                            // manager and an empty DemandArch cell.
                            if (objIdx[objDs[ind].Reference] is AlfaIntArray relInds)
                            {
                                // The first relation row supplies both the relation reference and
                                // the relation property values copied into the object row.
                                objRow[ds.GetColIndex("DemandArch")].Set(relDs[relInds[0]].Reference);
                                // Build row basic values
                                for (int k = 0; k < objProps.Count; k++)
                                {
                                    var value = relDs.GetValue(relInds[0], objProps[k]);
                                    objRow[ds.GetColIndex(objProps[k])].Set(value);
                                }
                            }
                        }
                    }
                }

                if (anObject.View.RescanMode == PORescanMode.Normal)
                {
                    ds.CreateRefImageColumn("Object", "Name");
                }
                anObject.DataSet = ds;
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // This action links to the base demand every architecture element the demand
                // manager finds for the action's reference, in one call. It is skipped when none
                // are found.
                if (anInfo.Name == "AddAllElementsFromDemand")
                {
                    AlfaRefArray elements = DemandManager.GetArchitectureElements(Cntx, anInfo.Reference);
                    if (elements.Count > 0)
                        DemandManager.AssignAffectedArchitecture(Cntx, anObject.BaseReference, elements);
                }
                else
                {
                    // Otherwise each selected reference is linked by creating a DemandArch
                    // instance. The already linked objects are read first so that none is linked
                    // twice.
                    AlfaSql sql = new AlfaSql("DemandArch", "Object");
                    sql.Where = "Demand CONTAINS '" + anObject.BaseReference?.ToString() + "'";
                    AlfaRefArray safeObjects = Cntx.GetDataSet(sql).GetColumnRefArray("Object");

                    for (int i = 0; i < anInfo.RefBlock.Count; i++)
                    {
                        if (!safeObjects.Contains(anInfo.RefBlock[i]))
                        {
                            AlfaInstance instA = Cntx.CreateInstance("DemandArch");
                            instA.PutValue("Demand", anObject.BaseReference);
                            instA.PutValue("Object", anInfo.RefBlock[i]);
                            // Adding the new reference here also keeps a reference repeated in
                            // RefBlock from being linked twice. For example, a block of X, Y, X
                            // with X already linked creates only one relation, for Y.
                            safeObjects.Add(anInfo.RefBlock[i]);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The row is found by the object reference in the data set OnGetData built; a
                // reference not shown there is ignored.
                AlfaDataSet ds = ((PageableDataSetBasedPO)anObject).DataSet;
                int index = ds.Rows.IndexOf(anInfo.Reference);
                if (index != -1)
                {
                    AlfaReference relRef = ds.GetReference(index, "DemandArch");
                    if (!relRef.IsEmpty)
                    {
                        // Only the DemandArch relation instance is deleted, which detaches the
                        // object from the demand while the architecture object itself is kept.
                        // Rows whose relation cell is empty are left alone.
                        Cntx.DeleteInstance(relRef);
                    }
                }
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaDataSet ds = ((PageableDataSetBasedPO)anObject).DataSet;
                int index = ds.Rows.IndexOf(anInfo.Reference);
                if (index != -1)
                {
                    AlfaReference relRef = ds.GetReference(index, "DemandArch");
                    // The edit is redirected from the architecture object to its DemandArch
                    // relation, so the relation's properties are edited. If the row is not found,
                    // the reference is left as it was.
                    anInfo.Reference = relRef;
                }
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Buttons the architecture manager created dynamically get their selector from it;
                // only the two application buttons below are handled here.
                if (aam.IsDynamicAddButton(anInfo.Button))
                {
                    aam.UpdateSelectorInfo(anInfo);
                }
                else
                {
                    string bName = anInfo.Button.Name;
                    if (bName == "AddApplicationsViaInputs" || bName == "AddApplicationsViaOutputs")
                    {
                        // The current selection is narrowed by the Application class id before the
                        // connected applications are looked up. An empty result stops with a
                        // message.
                        AlfaRefArray safeObjects = anObject.GetSelection();
                        int appId = Cntx.GetClassId("Application");
                        safeObjects.RemoveIfClass(appId, false);
                        if (safeObjects.Count == 0)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("You must select an application."));
                        }
                        // The lookup is chosen by the action name, while this branch was entered
                        // by the button name. An action name matching neither case leaves the
                        // narrowed selection itself as the candidates.
                        switch (anInfo.Name)
                        {
                            case "AddApplicationsViaInputs":
                                safeObjects = ApplicationManager.GetConnectedApplications(Cntx, safeObjects, IF_Type.Input, "InformationFlow");
                                break;
                            case "AddApplicationsViaOutputs":
                                safeObjects = ApplicationManager.GetConnectedApplications(Cntx, safeObjects, IF_Type.Output, "InformationFlow");
                                break;
                        }
                        if (safeObjects.Count == 0)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("There are no applications to be selected."));
                        }

                        // Applications already in the base object's Applications property are
                        // subtracted so only new ones are offered. For example, connected {P, Q,
                        // R} minus existing {Q} leaves {P, R}.
                        AlfaRefArray alreadySelected = Cntx.GetRefArrayValue(anObject.BaseReference, "Applications");
                        safeObjects = safeObjects.Difference(alreadySelected);
                        if (safeObjects.Count == 0)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("All applications are already in the group."));
                        }
                        // The candidates are shown as a multi-select data set listing Name,
                        // Version and ObjectState.
                        anInfo.SelectorInfo.DataSet = Cntx.GetDataSet(safeObjects, "Name,Version,ObjectState", "Name,Version,ObjectState");
                        anInfo.SelectorInfo.MultiSelect = true;
                        anInfo.SelectorInfo.Caption = "Select Application To Add";
                        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                    }
                }
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetDetailsHtml")]
        public string OnGetDetailsHtml(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                return "";
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x);
                return "";
            }
        }
    } // End of DEM_ArchitectureElements
} // End of namespace ITPlanSolution
