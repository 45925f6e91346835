/*
 * Shows the dimensions linked to the base object as a two-level tree. Group rows are named after
 * object groups, and each has a sub-row per object together with the BFDimension link record that
 * connects it to the base. AffectedArchManager, set up once in OnInitObject, supplies the link
 * stereotype, the button layout, the object rows and the sub-row values. OnGetData stores each
 * link record's reference in the AffectedArch column. Edit, navigate and detach then find the
 * clicked row there and act on the link record. Adding and removing all go through
 * BusinessServiceManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ZendeLin;
using PrideRen;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BFN_Dimensions : ObjectRelationDataSet
    {
        /// <summary>
        /// Created once in OnInitObject and then shared by OnGetData and OnGetSelector, so those
        /// handlers need OnInitObject to have run first.
        /// </summary>
        AffectedArchManager aam;
        /// <summary>
        /// The BFDimension class, whose properties give the types and captions of the link columns.
        /// </summary>
        AlfaClass archClass;
        /// <summary>
        /// Next id for the synthetic references of group rows; it is reset to 1 at the start of
        /// each OnGetData.
        /// </summary>
        int dummyId = 1;
        /// <summary>
        /// Stereotype for new link records, derived from the base object's class and stereotype; it
        /// stays empty until OnInitObject sets it.
        /// </summary>
        string connectionStereotype = "";

        public BFN_Dimensions()
            : base()
        {
            bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);

            // The null check makes the setup run once per handler instance, while
            // base.OnInitObject above runs on every call.
            if (aam == null)
            {
                aam = new AffectedArchManager(Cntx);
                aam.Init();

                string st = Cntx.GetClassAndStereotypeName(anObject.BaseReference);
                connectionStereotype = aam.GetConnectionStereotype(st);
    
    AlfaStrArray res = aam.GetArchitectureClasses(st);	// konkretne klasy powi¹zania wyznaczamy na podstawie klasy i stereotypu obiektu bundla
                aam.UpdateButtons(anObject, res);		// aktualizuje nazwy, ikony i usuwa niepotrzebne przyciski

                archClass = Cntx.ModelSource.FindClassByName("BFDimension");
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Reset so the group rows get ids 1, 2, 3 and so on again on each load.
                dummyId = 1;
                anObject.DataSet = null;
                AlfaReference objRef = anObject.BaseReference;
                AlfaSql sql = null;
                AlfaDataSet objDataSet = null;

                ReadDefinition(anObject);
                AlfaClassEntry cle = vx.Entries.Find("BFDimension");
                // Without a BFDimension entry in the definition, the method returns with DataSet
                // null.
                if (cle == null) return;

                AlfaStrArray masterShowProps = new AlfaStrArray(cle.ShowProps, ',');
                // Dimension and Comments are always queried: Dimension to match link records with
                // objects, and Comments as a shown column.
                masterShowProps.Adjoin("Dimension");
                masterShowProps.Adjoin("Comments");

                sql = new AlfaSql("BFDimension", masterShowProps.ToCommaString());
                // Selects the link records whose Owner set contains the base object.
                string sqlphrase = "Owner CONTAINS " + objRef.ToSqlString();

                sql.Where = sqlphrase;

                AlfaDataSet dSet = Cntx.GetDataSet(sql);
                // Maps each Dimension reference to the dSet row indexes that point at it; only the
                // first index is used later.
                Hashtable htRefToDSetIndexes = dSet.CreateHashTableForColumn("Dimension");
                AlfaRefArray refs = dSet.GetColumnRefArray("Dimension");
                // Several link records may point to the same dimension, so duplicates are dropped
                // before the object rows are built.
                refs.RemoveDuplications();

                objDataSet = aam.CreateEmptyObjectDataSet();
                (AlfaStrArray, Dictionary<string, AlfaIntArray>) refsHT = aam.FillObjectDataSet(objDataSet, refs);
                AlfaStrArray sortedNames = refsHT.Item1;
                Dictionary<string, AlfaIntArray> htNameToObjDataSetIndexes = refsHT.Item2;

                AlfaDataSet ds = Cntx.CreateDataSet();
                ds.IsTree = true;

                // Row-id tree info with TreeLevel 2 gives group rows with object sub-rows beneath
                // them.
                ds.TreeInfoType = DSTreeInfoType.RowId;
                ds.AddColumn("Name", AlfaValueType.String, false);
                ds.AddColumn("ID", AlfaValueType.String, false);
                // AffectedArch gets no column info; it only carries the link record reference for
                // the row handlers.
                ds.AddColumn("AffectedArch", AlfaValueType.Reference, false);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                ds.Info.TreeLevel = 2;

                AlfaDataSetColInfo infoName = ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 50);
                // The picture subtype pairs with CreateRefImageColumn at the end, which runs under
                // the same rescan-mode condition.
                if (anObject.View.RescanMode == PORescanMode.Normal)
                {
                    infoName.SubType = AlfaDataSetColSubType.Picture;
                }

                ds.Info.CreateColInfo(SolTr.Translate("ID"), ds.GetColIndex("ID"), 10);
                AlfaDataSetRowInfo dsRowInfo = DSStyle.GetCategoryInfo(ds);

                // Dimension is taken out so it does not become a column of its own, while Comments
                // stays.
                masterShowProps.Remove("Dimension");

                string archCaption = Tr.TranslateMM(archClass.Caption);
                // The class caption is replaced by the stereotype caption only when the connection
                // stereotype is set and its caption is not empty.
                if (archClass.HasStereotypes && !connectionStereotype.IsEmptyOrNull())
                {
                    AlfaStereotype st = archClass.Stereotypes.Find(connectionStereotype);
                    if (st != null && !st.Caption.IsEmptyOrNull())
                    {
                        archCaption = Tr.TranslateMM(st.Caption);
                    }
                }

                for (int i = 0; i < masterShowProps.Count; i++)
                {
                    AlfaProperty prop = archClass.GetProperty(masterShowProps[i]);
                    // Properties that BFDimension does not have are skipped and get no column.
                    if (prop == null) continue;
                    ds.AddColumn(masterShowProps[i], prop.Type, false);

                    // Each caption is the link caption followed by the property caption, with
                    // width 20.
                    ds.Info.CreateColInfo(archCaption + " " + Cntx.GetPropertyCaption(archClass, prop, true), ds.GetColIndex(masterShowProps[i]), 20);
                }

                for (int i = 0; i < sortedNames.Count; i++)
                {
                    string nameOfObjects = sortedNames[i];
                    // The group row is added before the class check below; when that check fails,
                    // the row stays without a name or sub-rows.
                    AlfaDataSetRow objectRow = ds.AddEmptyRow(GetDummyRef());
                    objectRow.RowInfo = dsRowInfo;
                    AlfaIntArray dataSetIndexes;
                    if (htNameToObjDataSetIndexes.TryGetValue(nameOfObjects, out dataSetIndexes) && dataSetIndexes.Count > 0)
                    {
                        // Only the class of the first object in the group is looked up in the
                        // model source.
                        if (Cntx.ModelSource.FindClassById(objDataSet[dataSetIndexes[0]].Reference.ClassId) == null) continue;

                        ds.PutValue(ds.Count - 1, "Name", nameOfObjects);

                        for (int j = 0; j < dataSetIndexes.Count; j++)
                        {
                            int objDSIndex = dataSetIndexes[j];

                            AlfaDataSetRow archRow = aam.CreateSubRowWithBasicValues(ds, objectRow, objDataSet, objDSIndex);

                            archRow.Category = "PRIM";
                            // The sub-row's object reference selects its link records; objects
                            // with none keep AffectedArch and the link columns empty.
                            AlfaIntArray assList = (AlfaIntArray)htRefToDSetIndexes[objDataSet[objDSIndex].Reference];
                            if (assList != null)
                            {
                                // Only the first link record for a dimension fills the row, even
                                // when several point to it.
                                archRow[ds.GetColIndex("AffectedArch")].Set(dSet[assList[0]].Reference);
                                for (int k = 0; k < masterShowProps.Count; k++)
                                {
                                    AlfaValue val = dSet.GetValue(assList[0], masterShowProps[k]);
                                    archRow[ds.GetColIndex(masterShowProps[k])].Set(val);
                                }
                            }
                        }
                    }
                }

                if (anObject.View.ObjectViewMode == ObjectViewMode.TableOfContents)
                {
                    // The loop stops at index 1, so in table-of-contents mode only column info 0,
                    // Name, remains.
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
                if (anObject.View.RescanMode == PORescanMode.Normal)
                {
                    ds.CreateRefImageColumn("Dimension", "Name");
                }
                anObject.DataSet = ds;
            }
            catch (Exception e1)
            {
                anObject.ErrorState.Set(e1);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // RefBlock carries the chosen objects, and the stored connection stereotype is
                // passed along for the new links.
                BusinessServiceManager.AssignDimensions(Cntx, anObject.BaseReference, anInfo.RefBlock, connectionStereotype);
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {                // wskazany obiekt Dimension
                AlfaDataSet dSet = ((AlfaPresentationDataSet)anObject).DataSet;
                // The row is found by the clicked reference; a reference not in the table leaves
                // everything unchanged.
                int rowIndex = dSet.Rows.IndexOf(anInfo.Reference);
                if (rowIndex != -1)
                {
                    AlfaReference affectedArch = dSet.GetReference(rowIndex, "AffectedArch");

                    // Detaching deletes the BFDimension link record stored in the row, not the
                    // dimension object itself.
                    Cntx.DeleteInstance(affectedArch);
                }
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "EditArch")
                {
                    AlfaDataSet dSet = anObject.DataSet;
                    int rowIndex = dSet.Rows.IndexOf(anInfo.Reference);
                    if (rowIndex != -1)
                    {
                        // The edit is redirected to the row's link record, so its properties are
                        // edited rather than the dimension's.
                        AlfaReference affectedArch = dSet.GetReference(rowIndex, "AffectedArch");

                        anInfo.Reference = affectedArch;
                    }
                }
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "NavigateToArch")
                {
                    AlfaDataSet dSet = ((AlfaPresentationDataSet)anObject).DataSet;
                    int rowIndex = dSet.Rows.IndexOf(anInfo.Reference);

                    if (rowIndex != -1)
                    {
                        // Uses the same row lookup as OnBeforeEdit, so navigation opens the link
                        // record.
                        AlfaReference affectedArch = dSet.GetReference(rowIndex, "AffectedArch");

                        anInfo.Reference = affectedArch;
                    }
                }
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "RemoveAll")
                {
                    // Removes all dimension links of the base object; every other action goes to
                    // the base handler.
                    BusinessServiceManager.RemoveDimensions(Cntx, anObject.BaseReference);
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }


        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Buttons that aam treats as dynamic get their selector info from it before the
                // base handler builds the selector.
                if (aam.IsDynamicAddButton(anInfo.Button))
                {
                    aam.UpdateSelectorInfo(anInfo);
                }

                string buttonName = anInfo.Button.Name;
                
   base.OnGetSelector(anObject, anInfo);
            }
            catch (Exception e1) { anObject.ErrorState.Set(e1); }
        }

        /// <summary>
        /// Group rows need references of their own. These use class id 1 and the running dummyId,
        /// giving ids 1, 2, 3 on successive calls within one load.
        /// </summary>
        AlfaReference GetDummyRef()
        {
            return new AlfaReference(1, dummyId++);
        }
    }
}
