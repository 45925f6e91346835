/*
 * Lists, creates, links and unlinks solution domains in a hierarchy built from ConsistsOf and
 * BelongsTo relations. OnGetData lazily sets baseClassName and both managers, which the other
 * handlers read, so it must run before them. When the base object is itself a SolutionDomain, the
 * list shows its child domains, and the add, create and detach handlers edit the ConsistsOf link.
 * For any other base, the list shows top-level domains visible under the user's mandates.
 * Stereotype rules from DomainManager decide which child domain types a parent may hold.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class SLNDOM_DomainsDataSet : ObjectRelationDataSet
    {
        private DomainManager domMngr = null;
        private DomainPlanManager planMan = null;

        /// <summary>
        /// Class name of the base object, read once. The value SolutionDomain switches the handlers
        /// into parent-child mode.
        /// </summary>
        private string baseClassName = "";

        public SLNDOM_DomainsDataSet()
        {

        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (domMngr == null)
                {
                    baseClassName = Cntx.GetClassName(anObject.BaseReference);
                    domMngr = new DomainManager(Cntx);
                    planMan = new DomainPlanManager(Cntx);
                    ReadDefinition(anObject);
                }
                // Cleared first, so an exception below leaves no data set from an earlier call on
                // the object.
                anObject.DataSet = null;
                string showProps = vx.GetClassShowProps("SolutionDomain");
                string sortProps = vx.GetClassSortProps("SolutionDomain");
                AlfaDataSet ds = null;
                if (baseClassName == "SolutionDomain")
                {
                    AlfaSql sql = new AlfaSql("SolutionDomain", showProps, sortProps);
                    // Children are domains whose BelongsTo contains the base reference. A Deleted
                    // value of 0 and a NULL both count as not deleted.
                    sql.Where = "(AND BelongsTo CONTAINS " + anObject.BaseReference.ToSqlString() + "(OR Deleted = 0 Deleted IS NULL))";
                    ds = Cntx.GetDataSet(sql);
                }
                else
                {
                    AlfaSql sql = new AlfaSql("SolutionDomain", showProps, sortProps);
                    sql.Where = "(AND BelongsTo IS NULL (OR Deleted = 0 Deleted IS NULL))";
                    // Without a parent, the query returns only root domains, further limited by
                    // the current user's mandate mask.
                    sql.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(sql);
                }
                AlfaStrArray propNames = new AlfaStrArray(showProps, ',');
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                for (int i = 0; i < propNames.Count; i++)
                {
                    string col_header = vx.GetClassPropertyAlias("SolutionDomain", propNames[i]);
                    int col_width = GetDataSetColDefaultWidth("SolutionDomain", propNames[i]);
                    // Each shown property gets a translated alias header, the index of its column
                    // in the result and a default width. FixedColCount sets how many leading
                    // columns stay fixed.
                    ds.Info.CreateColInfo(Tr.Translate(col_header), ds.Columns.IndexOf(propNames[i]), col_width);
                }
                CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");

                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (baseClassName == "SolutionDomain")
                {
                    // A new child inherits the parent's Project when one is set, is linked with
                    // ConsistsOf and takes the parent's mandates.
                    AlfaReference aRefProject = Cntx.GetRefValue(anObject.BaseReference, "Project");
                    if (!aRefProject.IsEmpty)
                    {
                        Cntx.PutValue(anInfo.Reference, "Project", aRefProject);
                    }
                    Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
                    int mndts = Cntx.ModelSource.GetInstanceMandates(anObject.BaseReference);
                    anInfo.Instance.Mandates = mndts;
                    string stereo = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
                    // The first allowed sub-stereotype of the parent becomes the child's
                    // stereotype. If the parent's stereotype allows none, creation fails with an
                    // error.
                    AlfaStrArray subStereoNames = domMngr.GetSubStereotypeNames(stereo);
                    if (subStereoNames.Count == 0)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Subordinate domains cannot be defined for the selected domain."));
                    }
                    anInfo.Instance.SetStereotypeAndID(subStereoNames[0]);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference aRefProject = Cntx.GetRefValue(anObject.BaseReference, "Project");
                // The selector offers only undeleted domains that belong to the same Project as
                // the base object.
                string sql = "(AND Project CONTAINS " + aRefProject.ToSqlString() + " (OR Deleted = 0 Deleted IS NULL))";
                anInfo.SelectorInfo.AddClassSql("SolutionDomain", sql);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            string className = Cntx.GetClassName(anObject.BaseReference);
            // This action and the EnableAction check below sit outside the try block, so their
            // exceptions go to the caller instead of ErrorState.
            if (anInfo.Name == "ImportCapabilityMap")
            {
                CapabilityManager man = new CapabilityManager(Cntx);
                man.ImportCapabilityMap(anInfo.Reference);
                return;
            }
            if (className == "SolutionDomain" && anInfo.EnableAction)
            {
                // A domain that already has an owner raises ActionEnableException carrying the
                // question whether to change its owner. An unowned domain passes without a
                // question.
                if (!Cntx.GetRefValue(anInfo.Reference, "BelongsTo").IsEmpty)
                {
                    throw new ActionEnableException(String.Format(SolTr.Translate("Would you like to change the owner of the selected {0}?"), Tr.TranslateMM(CommonUtil.GetClassTrCaption(Cntx, anObject.BaseReference))));
                }
                return;
            }

            try
            {
                if (className == "SolutionDomain")
                {
                    // Rejects a candidate found among the base domain's BelongsTo ancestors. For
                    // example, with A owning B and B as the base, adding A under B would close the
                    // loop A-B-A.
                    if (((ArrayList)Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo")).Contains(anInfo.Reference))
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the domain model hierarchy. Please select a subordinate domain."));
                    }
                    if (domMngr.HasStereotypes)
                    {
                        string baseStereo = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
                        string dataStereo = Cntx.GetStrValue(anInfo.Reference, "Stereotype");
                        AlfaStrArray subStereotypes = domMngr.GetSubStereotypeNames(baseStereo);
                        // The candidate's stereotype must be one the base stereotype allows as a
                        // subordinate. The check is skipped when no stereotypes are defined.
                        if (!subStereotypes.Contains(dataStereo))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("A domain of this stereotype cannot be added to the selected domain."));
                        }
                    }
                    Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Does not call the base handler, so a delete here does nothing.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (baseClassName == "SolutionDomain")
                {
                    bool isRecursive = true;
                    // Detaching is refused unless every defined stereotype is recursive. With no
                    // stereotypes the loop never runs, and detaching is allowed.
                    for (int i = 0; i < domMngr.Stereotypes.Count; i++)
                    {
                        if (!domMngr.Stereotypes[i].IsRecursive)
                        {
                            isRecursive = false;
                            break;
                        }
                    }
                    if (!isRecursive)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("A domain of this stereotype cannot be detached from the selected domain."));
                    }
                    // Only the ConsistsOf link from the base domain is removed here.
                    Cntx.RemoveRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "DeleteSubTree")
                {
                    // DeleteSubTree goes to the plan manager created in OnGetData; every other
                    // action keeps the base behaviour.
                    planMan.DeleteDomain(anInfo.Reference);
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
