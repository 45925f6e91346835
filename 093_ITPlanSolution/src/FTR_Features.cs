/*
 * Fills a data set presentation object with Feature records and handles creating and re-parenting
 * them. OnInitObject builds the FeatureManager in mngr, which later handlers read for stereotype
 * rules. OnGetData records the base object's class name in baseClassName and sets up the
 * CreateFeature and MoveFeature buttons. It then loads either the root features of an object or
 * the direct children of a feature, and adds deeper levels through CreateChildDataSets where the
 * stereotype allows it. OnCreateInstance and OnAddInstance use baseClassName to decide whether a
 * feature goes under a feature or directly under an object.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class FTR_Features : ObjectRelationDataSet
    {
        protected FeatureManager mngr;
        /// <summary>
        /// Empty until OnGetData sets it. UpdateButtonsDef and OnCreateInstance compare it with
        /// "Feature", so before the first OnGetData both take their object branch.
        /// </summary>
        private string baseClassName = "";
        
        #region Method

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);

            try 
            {
                // A failure here is recorded in the object's error state instead of propagating.
                // If the constructor throws, mngr stays null for the later handlers.
                mngr = new FeatureManager(Cntx);
                mngr.Init();
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        { 
            try
            {
                baseClassName = Cntx.GetClassName(anObject.BaseReference);

                ReadDefinition(anObject);
                // Cleared before the query, so if a later step throws, the object is left with no
                // data set and only the error state set in the catch.
                anObject.DataSet = null;

                UpdateButtonsDef(anObject);

                string baseStereoName = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
                string showProps = vx.GetClassShowProps("Feature");
                string sortProps = vx.GetClassSortProps("Feature");

                AlfaDataSet ds = null;

                // load children of current object 
                AlfaSql sql = new AlfaSql("Feature", showProps, sortProps);
                // Under an ordinary object only root features are loaded: those with no BelongsTo
                // whose Object contains the base reference. Under a feature, its direct children
                // through BelongsTo are loaded. Deeper levels come from CreateChildDataSets.
                if (baseClassName != "Feature")
                {
                    sql.Where = "(AND BelongsTo IS NULL Object Contains " + anObject.BaseReference.ToSqlString() + ")";
                }
                else
                {
                    sql.Where = "BelongsTo Contains " + anObject.BaseReference.ToSqlString();
                }

                ds = Cntx.GetDataSet(sql);


                // Each listed property gets a translated caption from its class alias, placed at
                // the index that the query result gives for that property name.
                AlfaStrArray arrProps = new AlfaStrArray(showProps, ',');

                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                for (int i = 0; i < arrProps.Count; i++)
                {
                    string propName = vx.GetClassPropertyAlias("Feature", arrProps[i]);
                    ds.Info.CreateColInfo(Tr.TranslateMM(propName), ds.Columns.IndexOf(arrProps[i]), 10);
                }

                 // translate values
               CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");

                // process child data sets
                if (mngr.IsRDSExpand(baseStereoName))
                {
                    // Each top-level row gets its own children attached as sub-rows. Whether those
                    // children go deeper depends on the row's own stereotype.
                    for (int i = 0; i < ds.Count; i++)
                    {
                        CreateChildDataSets(ds, ds[i], showProps, sortProps, 0);
                    }
                }

                ds.TreeInfoType = DSTreeInfoType.RowId;
                anObject.DataSet = ds;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Queries the features whose BelongsTo contains aRow's reference and attaches them as
        /// sub-rows of aRow. It recurses into each child only if aRow's stereotype is marked for
        /// expansion, and a row with no children ends the recursion. ds.IsTree is set only when a
        /// child is found. ds.Info.TreeLevel is overwritten by every call that finds children, so
        /// the last such call decides it: after a level-1 call writes 2, a later level-0 call
        /// writes 1.
        /// </summary>
        protected void CreateChildDataSets(AlfaDataSet ds, AlfaDataSetRow aRow, string aShowProps, string aSortProps, int aLevel)
        {
            string stereoTypeName = mngr.GetStereotypeName(aRow.Reference, aRow.Stereotype);

            AlfaSql sql = new AlfaSql("Feature", aShowProps, aSortProps);
            sql.Where = "BelongsTo CONTAINS " + aRow.Reference.ToSqlString();

            AlfaDataSet ds2 = Cntx.GetDataSet(sql);
            if (ds2.Count > 0)
            {
                aRow.AddRows(ds2.Rows);
                ds.IsTree = true;
                ds.Info.TreeLevel = aLevel + 1;

                // process child data sets
                if (mngr.IsRDSExpand(stereoTypeName))
                {
                    for (int i = 0; i < ds2.Count; i++)
                    {
                        CreateChildDataSets(ds, ds2[i], aShowProps, aSortProps, aLevel + 1);
                    }
                }
            }
        }


        /// <summary>
        /// Limits the CreateFeature and MoveFeature buttons to the stereotypes a new feature may
        /// take. With no stereotypes defined, the buttons are left unchanged.
        /// </summary>
        protected virtual void UpdateButtonsDef(AlfaPresentationObject anObject)
        {
            if (!mngr.HasStereotypes)
            {
                return;
            }

            if (baseClassName == "Feature")
            {
                string stereotype = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");

                // get stereotypes of children of selected feature
                var arrStereotypes = mngr.GetSubStereotypes(stereotype);
                // A feature whose stereotype allows no child stereotypes can take neither new nor
                // moved children, so both buttons are disabled.
                if (arrStereotypes.Count == 0)
                {
                    anObject.EnableButton("CreateFeature", false);
                    anObject.EnableButton("MoveFeature", false);
                    return;
                }

                string value = "";
                AlfaStrArray arrStereotypesName = new AlfaStrArray();
                // Collects the internal names of the allowed child stereotypes for both buttons.
                // OnAddInstance applies the same restriction through GetSubStereotypeNames.
                for (int i = 0; i < arrStereotypes.Count; i++)
                {
                    if (value != "")
                    {
                        value += ", ";
                    }
                    value += Tr.TranslateMM(arrStereotypes[i].Caption);
                    arrStereotypesName.Add(arrStereotypes[i].Name);
                }

                var buttCreateFeature = anObject.FindButtonByName("CreateFeature");
                if (buttCreateFeature != null)
                {
                    buttCreateFeature.ClassName = "Feature";
                    buttCreateFeature.Stereotypes.Set(arrStereotypesName);
                }

                var buttMoveFeature = anObject.FindButtonByName("MoveFeature");
                if (buttMoveFeature != null)
                {
                    buttMoveFeature.ClassName = "Feature";
                    buttMoveFeature.Stereotypes.Set(arrStereotypesName);
                }
            }
            else
            {
                // check create feature button
                var buttCreateFeature = anObject.FindButtonByName("CreateFeature");
                // Under a non-feature object only CreateFeature is adjusted, and every stereotype
                // the manager knows is allowed.
                if (buttCreateFeature != null)
                {
                    buttCreateFeature.ClassName = "Feature";

                    AlfaStrArray arrStereotypesName = new AlfaStrArray();

                    string value = "";
                    for (int i = 0; i < mngr.Stereotypes.Count; i++)
                    {
                        if (value != "")
                        {
                            value += ", ";
                        }
                        value += Tr.TranslateMM(mngr.Stereotypes[i].Caption);
                        arrStereotypesName.Add(mngr.Stereotypes[i].Name);
                    }

                    buttCreateFeature.Stereotypes.Set(arrStereotypesName);
                }
            }
        }

        /// <summary>
        /// Fills the relations of the new instance anInfo.Reference. Under an object, only Object
        /// is set. Under a feature F, Object becomes F's Object, BelongsTo becomes F, and each
        /// ImpactedObjSubStructure reference of F is copied. For example, F owned by O with
        /// sub-structures S1 and S2 gives the new feature Object O, BelongsTo F, S1 and S2.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try 
	        {
                AlfaReference belongsToFeature = AlfaReference.Empty;
                AlfaReference ownerObject = anObject.BaseReference;
                AlfaRefArray ownerSubObjects = new AlfaRefArray();
                if (baseClassName == "Feature")
                {
                    belongsToFeature = anObject.BaseReference;
                    ownerObject = Cntx.GetRefValue(anObject.BaseReference, "Object");
                    ownerSubObjects = Cntx.GetRefArrayValue(anObject.BaseReference, "ImpactedObjSubStructure");
                }

                // set object
                Cntx.AddRelation(anInfo.Reference, "Object", ownerObject);

                // set feature
                if (!belongsToFeature.IsEmpty)
                {
                    Cntx.AddRelation(anInfo.Reference, "BelongsTo", belongsToFeature);
                }

                // set sub structure objects
                foreach (AlfaReference ownerSubObject in ownerSubObjects)
                {
                    Cntx.AddRelation(anInfo.Reference, "ImpactedObjSubStructure", ownerSubObject);
                }
	        }
	        catch (Exception exc)
	        {
                anObject.ErrorState.Set(exc, AppError.Error);
	        }
        }

        /// <summary>
        /// Attaches an existing feature to the base object. When EnableAction is set, it only
        /// throws ActionEnableException with the owner-change question, before any change and
        /// outside the try.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            AlfaClass cls = Cntx.FindClassById(anObject.BaseReference.ClassId);
            if (anInfo.EnableAction)
            {
                throw new ActionEnableException(
                                    String.Format(SolTr.Translate("Would you like to change the owner of the selected {0}?"),
                                                  Tr.TranslateMM(CommonUtil.GetClassTrCaption(Cntx, anInfo.Reference))));
            }
            try 
	        {
                // Under a feature, the chosen feature becomes its child. If the chosen feature is
                // already among the objects reached from the base through BelongsTo, the link
                // would close a loop: with B belonging to A and base B, adding A is refused.
                if (cls.Name.Equals("Feature"))
                {
                    // check if no recursion will be created
                    if (Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo").Contains(anInfo.Reference))
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the feature hierarchy. Please select another feature."));
                    }

                    // The chosen feature's stereotype must be among the sub-stereotypes of the
                    // base feature's stereotype.
                    if (mngr.HasStereotypes)
                    {
                        // checking sub-stereotypes.
                        // Sub-stereotypes must be also hold for associated features.
                        string SelectedFeatureStereotypeName = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
                        string StereotypeName = Cntx.GetStrValue(anInfo.Reference, "Stereotype");
                        if (!mngr.GetSubStereotypeNames(SelectedFeatureStereotypeName).Contains(StereotypeName))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("A feature of this stereotype cannot be added to the selected feature."));
                        }
                    }

                    Cntx.AddRelation(anInfo.Reference, "BelongsTo", anObject.BaseReference);
                }
                else
                {
                    // Under an ordinary object, the feature becomes a root feature of it. Object
                    // is repointed, and the former BelongsTo and sub-structure links are removed.
                    AlfaReference ownerObject = anObject.BaseReference;
                    // The old parent feature and sub-structure are read before Object is changed,
                    // so they can be removed afterwards.
                    AlfaReference oldParentFeature = Cntx.GetRefValue(anInfo.Reference, "BelongsTo");
                    AlfaRefArray oldOwnerSubObjects = Cntx.GetRefArrayValue(anInfo.Reference, "ImpactedObjSubStructure");

                    // set object
                    Cntx.AddRelation(anInfo.Reference, "Object", ownerObject);

                    // remove feature
                    if (!oldParentFeature.IsEmpty)
                    {
                        Cntx.RemoveRelation(anInfo.Reference, "BelongsTo", oldParentFeature);
                    }

                    // remove sub structure objects
                    foreach (AlfaReference oldOwnerSubObject in oldOwnerSubObjects)
                    {
                        Cntx.RemoveRelation(anInfo.Reference, "ImpactedObjSubStructure", oldOwnerSubObject);
                    }
                }
	        }
	        catch (Exception exc)
	        {
                anObject.ErrorState.Set(exc, AppError.Error);
	        }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
        }

        #endregion
    }
}
