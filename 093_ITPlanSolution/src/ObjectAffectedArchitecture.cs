/*
 * Shows and edits the links that tie one object to the architecture elements it affects. Each link
 * is a GenericAffectedArch instance whose Owner is the shown object, whose Object is the element
 * and which may carry a Stereotype. OnInitObject must run first: it creates the
 * AffectedArchManager, derives the connection stereotype, adds the add buttons and looks up the
 * link class. OnGetData groups linked elements under one row per name, with a sub-row per element
 * carrying the link's columns. Add, detach, edit, navigate and RemoveAll all act on link instances
 * selected through CreateWhereStatement.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectAffectedArchitecture : ObjectRelationDataSet
    {
        /// <summary>
        /// Created in OnInitObject and used by OnGetData and OnGetSelector without a null check.
        /// </summary>
        private AffectedArchManager aam = null;
        private AlfaClass archClass;
        /// <summary>
        /// Next id for the placeholder references of group rows; reset to 1 at the start of every
        /// OnGetData.
        /// </summary>
        private int dummyId = 1;
        /// <summary>
        /// Stereotype of the links this view owns. When the link class has stereotypes, an empty
        /// value selects links whose stereotype is null; see CreateWhereStatement.
        /// </summary>
        private string connectionStereotype = "";

        public ObjectAffectedArchitecture()
        {
            bAllowClipboard = false; // Do not pass content into the clipboard
        }

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);
            // The null check runs the setup only on the first call, so the stereotype and buttons
            // stay those derived from the first object seen by this handler.
            if (aam == null)
            {
                aam = new AffectedArchManager(Cntx);
                aam.Init();
                string currentClassName = Cntx.GetClassAndStereotypeName(anObject.BaseReference);
                connectionStereotype = aam.GetConnectionStereotype(currentClassName);
                AlfaStrArray architectureClasses = aam.GetArchitectureClasses(currentClassName);
                aam.UpdateButtons(anObject, architectureClasses);
                archClass = Cntx.ModelSource.FindClassByName("GenericAffectedArch");
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Restarting at 1 keeps group-row references unique within this data set. Clearing
                // DataSet first means a failure below leaves the view empty instead of showing old
                // rows.
                dummyId = 1;
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                AlfaReference anOwnerRef = ((AlfaPresentationObject)anObject).BaseReference;
                AlfaSql aql = null;
                AlfaDataSet masterDs = null;

                ReadDefinition(anObject);

                // Without a GenericAffectedArch entry in vx, which is read after ReadDefinition,
                // the method returns with DataSet still null.
                AlfaClassEntry archEntry = vx.Entries.Find("GenericAffectedArch");
                if (archEntry == null)
                {
                    return;
                }

                // The link columns to show come from the entry's comma-separated ShowProps. Object
                // is needed to match links to elements, and Comments is always fetched as well.
                AlfaStrArray propList = new AlfaStrArray(archEntry.ShowProps, ',');
                propList.Adjoin("Object");
                propList.Adjoin("Comments");

                aql = new AlfaSql("GenericAffectedArch", propList.ToCommaString());
                aql.Where = CreateWhereStatement(anOwnerRef);
                AlfaDataSet archDs = Cntx.GetDataSet(aql);

                // Maps each Object value to the link row indices holding it; this is the lookup
                // used when filling sub-rows.
                Hashtable refToRowIdxHashTable = archDs.CreateHashTableForColumn("Object");
                AlfaRefArray refs = archDs.GetColumnRefArray("Object");
                // Reduces the list to one reference per element, even if several links point to
                // the same element.
                refs.RemoveDuplications();

                masterDs = aam.CreateEmptyObjectDataSet();
                // Item1 lists the group names in display order, and Item2 maps each name to the
                // masterDs rows of the elements sharing that name.
                var nameAndTypesResult = aam.FillObjectDataSet(masterDs, refs);
                AlfaStrArray nameList = nameAndTypesResult.Item1;
                Dictionary<string, AlfaIntArray> nameAndRowIdx = nameAndTypesResult.Item2;

                AlfaDataSet ds = Cntx.CreateDataSet();
                ds.IsTree = true;
                // Group rows carry a placeholder reference and sub-rows carry the element.
                // AffectedArch holds the link instance that detach, edit and navigate look up.
                ds.TreeInfoType = DSTreeInfoType.RowId;
                ds.AddColumn("Name", AlfaValueType.String, false);
                ds.AddColumn("ID", AlfaValueType.String, false);
                ds.AddColumn("AffectedArch", AlfaValueType.Reference, false);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                ds.Info.TreeLevel = 2;

                var infName = ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 50);
                // The Name column shows pictures only in normal rescan mode, matching the image
                // column created at the end.
                if (((AlfaPresentationObject)anObject).View.RescanMode == PORescanMode.Normal)
                {
                    infName.SubType = AlfaDataSetColSubType.Picture;
                }
                ds.Info.CreateColInfo(SolTr.Translate("ID"), ds.GetColIndex("ID"), 10);

                AlfaDataSetRowInfo rowInfo = DSStyle.GetCategoryInfo(ds);
                // Object must not become a displayed column, while Comments and the ShowProps
                // columns stay.
                propList.Remove("Object");
                // Captions are prefixed with the link class caption, or with the connection
                // stereotype's caption when that stereotype exists on the class and has one. For
                // example, prefix "Affected" and property caption "Impact" give "Affected Impact".
                string shortCaption = Tr.TranslateMM(archClass.Caption);
                if (archClass.HasStereotypes && !QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(connectionStereotype))
                {
                    AlfaStereotype stereotype = archClass.Stereotypes.Find(connectionStereotype);
                    if (stereotype != null && !QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(stereotype.Caption))
                    {
                        shortCaption = Tr.TranslateMM(stereotype.Caption);
                    }
                }
                for (int i = 0; i < propList.Count; i++)
                {
                    // Properties not defined on the link class get no column.
                    AlfaProperty prop = archClass.GetProperty(propList[i]);
                    if (prop != null)
                    {
                        ds.AddColumn(propList[i], prop.Type, false);
                        ds.Info.CreateColInfo(shortCaption + " " + Cntx.GetPropertyCaption(archClass, prop, true), ds.GetColIndex(propList[i]), 20);
                    }
                }

                for (int i = 0; i < nameList.Count; i++)
                {
                    string name = nameList[i];
                    // Each name gets a group row with a fresh placeholder reference from
                    // GetDummyRef before the checks below run.
                    AlfaDataSetRow row = ds.AddEmptyRow(GetDummyRef());
                    row.RowInfo = rowInfo;
                    AlfaIntArray rowIdxs;

                    if (!nameAndRowIdx.TryGetValue(name, out rowIdxs) || rowIdxs.Count == 0)
                        continue;

                    // Only the class id of the group's first element is checked; if the model
                    // doesn't know that class, the group gets no name and no sub-rows.
                    if (Cntx.ModelSource.FindClassById(masterDs[rowIdxs[0]].Reference.ClassId) == null)
                        continue;

                    ds.PutValue(ds.Count - 1, "Name", name); // last row is the new row
                    for (int j = 0; j < rowIdxs.Count; j++)
                    {
                        int rowIdx = rowIdxs[j];
                        AlfaDataSetRow subRow = aam.CreateSubRowWithBasicValues(ds, row, masterDs, rowIdx);
                        subRow.Category = "PRIM";
                        // An element with no link row keeps empty link columns and an empty
                        // AffectedArch.
                        AlfaIntArray refToRowIdxs = (AlfaIntArray)refToRowIdxHashTable[masterDs[rowIdx].Reference];

                        if (refToRowIdxs != null)
                        {
                            // If several link rows point to the same element, only the first one's
                            // reference and values are used.
                            subRow[ds.GetColIndex("AffectedArch")].Set(archDs[refToRowIdxs[0]].Reference);
                            for (int k = 0; k < propList.Count; k++)
                            {
                                AlfaValue val = archDs.GetValue(refToRowIdxs[0], propList[k]);
                                subRow[ds.GetColIndex(propList[k])].Set(val);
                            }
                        }
                    }
                }

                // In Data view mode the loop stops at index 1, so only the first column is kept,
                // and the tree starts collapsed so only the names show.
                if (((AlfaPresentationObject)((AlfaPresentationObject)anObject).View).ObjectViewMode == ObjectViewMode.Data)
                {
                    for (int i = ds.Info.Columns.Count - 1; i > 0; i--)
                    {
                        ds.Info.Columns.RemoveAt(i);
                    }
                    ds.CollapseAllRows();
                }
                else
                {
                    ds.ExpandAllRows();
                }
                if (((AlfaPresentationObject)anObject).View.RescanMode == PORescanMode.Normal)
                {
                    // Builds the picture column for Name from the Object references.
                    ds.CreateRefImageColumn("Object", "Name");
                }
                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception e)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Links every element in the action's reference block to the shown object;
        /// AssignAffectedArchitecture skips elements that are already linked.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AssignAffectedArchitecture(anObject.BaseReference, anInfo.RefBlock);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The presentation object must be a data set presentation, or this cast throws.
                AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
                // Looks up the clicked row by its reference; if no row matches, nothing is
                // deleted. Only the link instance is deleted, and the architecture element itself
                // remains.
                int rowIdx = ds.Rows.IndexOf(anInfo.Reference);
                if (rowIdx != -1)
                {
                    AlfaReference archRef = ds.GetReference(rowIdx, "AffectedArch");
                    Cntx.DeleteInstance(archRef);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // EditArch swaps the row's element reference for its link instance, so the edit
                // acts on the link and its properties.
                if (anInfo.Name == "EditArch")
                {
                    AlfaDataSet ds = ((PageableDataSetBasedPO)anObject).DataSet;
                    int rowIdx = ds.Rows.IndexOf(anInfo.Reference);
                    if (rowIdx != -1)
                    {
                        AlfaReference archRef = ds.GetReference(rowIdx, "AffectedArch");
                        anInfo.Reference = archRef;
                    }
                }
            }
            catch (Exception e)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // NavigateToArch swaps the row's element reference for its link instance, so
                // navigation opens the link.
                if (anInfo.Name == "NavigateToArch")
                {
                    AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
                    int rowIdx = ds.Rows.IndexOf(anInfo.Reference);
                    if (rowIdx != -1)
                    {
                        AlfaReference archRef = ds.GetReference(rowIdx, "AffectedArch");
                        anInfo.Reference = archRef;
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // RemoveAll deletes every link under this owner and stereotype filter with a
                // single delete statement, without loading the instances.
                if (anInfo.Name == "RemoveAll")
                {
                    RemoveAffectedArchitecture(anObject.BaseReference);
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Dynamic add buttons are the ones UpdateButtons added in OnInitObject; their
                // selector info is adjusted before the base class handles it.
                if (aam.IsDynamicAddButton(anInfo.Button))
                {
                    aam.UpdateSelectorInfo(anInfo);
                }
                base.OnGetSelector(anObject, anInfo);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Reads the elements already linked under the same owner and stereotype filter, then
        /// creates one link per new element. Adding each new element to that list also drops
        /// repeats within refs. For example, refs [A, B, A] with B already linked creates exactly
        /// one link, for A.
        /// </summary>
        private void AssignAffectedArchitecture(AlfaReference aBaseRef, AlfaRefArray refs)
        {
            AlfaSql aql = new AlfaSql("GenericAffectedArch", "Object");
            aql.Where = CreateWhereStatement(aBaseRef);
            AlfaRefArray existingAffectedArch = Cntx.GetDataSet(aql).GetColumnRefArray("Object");

            for (int i = 0; i < refs.Count; i++)
            {
                if (!existingAffectedArch.Contains(refs[i]))
                {
                    AlfaInstance instance = Cntx.CreateInstance("GenericAffectedArch");
                    instance.PutValue("Owner", aBaseRef);
                    instance.PutValue("Object", refs[i]);
                    instance.PutValue("Stereotype", connectionStereotype);
                    existingAffectedArch.Add(refs[i]);
                }
            }
        }

        public void RemoveAffectedArchitecture(AlfaReference aBaseRef)
        {
            AlfaDeleteSql aql = new AlfaDeleteSql("GenericAffectedArch");
            aql.Where = CreateWhereStatement(aBaseRef);
            this.Cntx.ModelSource.ExecuteCommandSql(aql);
        }

        /// <summary>
        /// Placeholder references use class id 1 and a running id: the first call after the reset
        /// yields (1, 1) and the next yields (1, 2).
        /// </summary>
        private AlfaReference GetDummyRef()
        {
            return new AlfaReference(1, dummyId++);
        }

        /// <summary>
        /// Selects this view's links: Owner must contain the base object. If the link class has
        /// stereotypes, the Stereotype must also equal connectionStereotype, or be null when that
        /// is empty. With the stereotype Data'Flow the result reads (AND Owner CONTAINS &lt;ref&gt;
        /// Stereotype = 'Data''Flow'); doubling the quote keeps the literal intact. Before
        /// OnInitObject, archClass is null and only the owner test is used.
        /// </summary>
        private string CreateWhereStatement(AlfaReference aBaseRef)
        {
            string where = "Owner CONTAINS " + aBaseRef.ToSqlString();
            if (archClass != null && archClass.HasStereotypes)
            {
                if (!QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(connectionStereotype))
                {
                    where = "(AND " + where + " Stereotype = '" + connectionStereotype.Replace("'", "''") + "')";
                }
                else
                {
                    where = "(AND " + where + " Stereotype IS NULL )";
                }
            }
            return where;
        }
    }
}
