/*
 * Handles actions on a module navigation diagram. When a context presentation is created or added,
 * it records a BAMNavRelation that links the diagram's base presentation (From) to the new
 * presentation (To), within a context object and a model. The context is the diagram's selected
 * reference when one exists, otherwise the model of the base presentation. OnCreateInstance also
 * sets owner, model and type on a newly created presentation. OnAfterEdit, which runs only after a
 * successful edit, then builds diagram content inside a transaction using the bamp helper that the
 * base class assigns in OnGetData. CheckButtons adds to the base button rules by disabling
 * CreateNew for owners outside three classes.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BAMP_ModuleDiagram : BAMP_NavigationDiagram
    {
        public BAMP_ModuleDiagram()
        {

        }

        /// <summary>
        /// For the AddContext action, whose selector list is built by OnGetSelector below,
        /// anInfo.Reference is the presentation being added. Before anything is written, an
        /// existing BAMNavRelation for the same From and Context pair is looked up so that it is
        /// reused. A new relation instance is created only when that query returns no rows.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnAddInstance)]
        public void OnAddInstance(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "AddContext")
                {
                    AlfaReference newPres = anInfo.Reference;
                    AlfaReference modRef = Cntx.GetRefValue(anObject.BaseReference, "Model");
                    AlfaReference contextRef = AlfaReference.Empty;

                    // The selected diagram object becomes the context. With nothing selected the
                    // model itself is used, so adding with no selection writes From as the base
                    // presentation and Context as the model.
                    if (!anObject.SelectedRef.IsEmpty)
                        contextRef = anObject.SelectedRef;
                    else
                        contextRef = modRef;

                    AlfaReference relInst = AlfaReference.Empty;
                    AlfaSql sql1 = new AlfaSql("BAMNavRelation", "", "");
                    // The filter requires both From and Context to match. If several rows match,
                    // only the first one is reused.
                    sql1.Where = "(AND  From Contains " + anObject.BaseReference.ToSqlString() + " Context Contains " + contextRef.ToSqlString() + " )";
                    AlfaDataSet ds1 = Cntx.GetDataSet(sql1);
                    if (ds1.Count > 0)
                        relInst = ds1[0].Reference;
                    else
                        relInst = Cntx.CreateInstance("BAMNavRelation").Reference;

                    // All four relations are applied whether the relation instance was found or
                    // newly created.
                    Cntx.AddRelation(relInst, "From", anObject.BaseReference);
                    Cntx.AddRelation(relInst, "To", newPres);
                    Cntx.AddRelation(relInst, "Context", contextRef);
                    Cntx.AddRelation(relInst, "Model", modRef);
                }
            }
            catch (Exception e)
            {
                // Errors are recorded on the presentation's error state instead of being passed to
                // the caller.
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// For CreateContext, sets up the newly created presentation (anInfo.Reference) and records
        /// the navigation link to it. Its diagram content is built afterwards in OnAfterEdit.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnCreateInstance)]
        public override void OnCreateInstance(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "CreateContext")
                {
                    AlfaReference basePres = anObject.BaseReference;
                    AlfaReference modRef = Cntx.GetRefValue(basePres, "Model");
                    // owningObject is overwritten by the context below, so the owner ends up as
                    // the selected object or, with no selection, the model.
                    AlfaReference owningObject = modRef;
                    AlfaReference contextRef = AlfaReference.Empty;

                    if (!anObject.SelectedRef.IsEmpty)
                        contextRef = anObject.SelectedRef;
                    else
                        contextRef = modRef;
                    owningObject = contextRef;

                    Cntx.AddRelation(anInfo.Reference, "Owner", owningObject);
                    Cntx.AddRelation(anInfo.Reference, "Model", modRef);
                    AlfaReference p = anInfo.Reference;
                    // Every presentation created through this action gets the fixed Type value
                    // Map2L.
                    Cntx.PutValue(p, "Type", "Map2L");

                    // This is the same find-or-create lookup as in OnAddInstance, with basePres as
                    // From.
                    AlfaReference relInst = AlfaReference.Empty;
                    AlfaSql sql1 = new AlfaSql("BAMNavRelation", "", "");
                    sql1.Where = "(AND  From Contains " + basePres.ToSqlString() + " Context Contains " + contextRef.ToSqlString() + " )";
                    AlfaDataSet ds1 = Cntx.GetDataSet(sql1);
                    if (ds1.Count > 0)
                        relInst = ds1[0].Reference;
                    else
                        relInst = Cntx.CreateInstance("BAMNavRelation").Reference;

                    Cntx.AddRelation(relInst, "From", basePres);
                    Cntx.AddRelation(relInst, "To", p);
                    Cntx.AddRelation(relInst, "Context", contextRef);
                    Cntx.AddRelation(relInst, "Model", modRef);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Does nothing when the edit did not succeed (bRes is false). Each case runs in its own
        /// transaction, and bTrans becomes true only after the last step. An exception therefore
        /// leaves bTrans false, finally calls EndTransaction(false), and the exception still
        /// reaches the outer catch.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnAfterEdit)]
        public override void OnAfterEdit(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo, bool bRes)
        {
            if (!bRes) return;
            try
            {
                string act = anInfo.Name;
                switch (act)
                {
                    case "CreateNew":
                        {
                            Cntx.StartTransaction();
                            bool bTrans = false;
                            try
                            {
                                // CreateNew replaces the base presentation's diagram: the old
                                // diagram instance is deleted first, then a new one is created and
                                // filled for the base presentation.
                                AlfaReference diagram = Cntx.GetRefValue(anObject.BaseReference, "Diagram");
                                if (!diagram.IsEmpty)
                                    Cntx.DeleteInstance(diagram);

                                diagram = bamp.CreateNewDiagramInstance(anObject.BaseReference);
                                bamp.CreateDiagram(diagram, anObject.BaseReference);
                                bTrans = true;
                            }
                            finally
                            {
                                Cntx.EndTransaction(bTrans);
                            }
                            break;
                        }
                    case "CreateContext":
                        {
                            Cntx.StartTransaction();
                            bool bTrans = false;
                            try
                            {
                                AlfaReference pres = anInfo.Reference;
                                AlfaReference owner = Cntx.GetRefValue(pres, "Owner");

                                // The owner was set in OnCreateInstance to the context. An owner
                                // of class BAModel or BusinessModule gets its own diagram built on
                                // the new presentation. Any other owner goes through
                                // CreateContextNonModuleDiagram, which also receives the base
                                // presentation.
                                string className = Cntx.GetClassName(owner);
                                if (className == "BAModel" || className == "BusinessModule")
                                {
                                    AlfaReference diagram = bamp.CreateNewDiagramInstance(pres);
                                    bamp.CreateDiagram(diagram, pres);
                                }
                                else
                                {
                                    bamp.CreateContextNonModuleDiagram(anObject.BaseReference, pres);
                                }
                                bTrans = true;
                            }
                            finally
                            {
                                Cntx.EndTransaction(bTrans);
                            }
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// For AddContext, lists the BAMPresentation rows owned by anInfo.Reference, sorted by
        /// Name, with Name and Type columns of width 100 and 20. An empty result raises a
        /// translated error, which the catch records on the error state.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnGetSelector)]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "AddContext")
                {
                    AlfaSql sql = new AlfaSql("BAMPresentation", "Name,Type", "Name");
                    sql.Where = "Owner Contains " + anInfo.Reference.ToSqlString();
                    AlfaDataSet ds = Cntx.GetDataSet(sql);
                    if (AlfaDataSet.IsNullOrEmpty(ds))
                        throw new AlfaSolutionException(SolTr.Translate("There is no presentation for this object"));
                    ds.Info = new AlfaDataSetInfo();
                    ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 100);
                    ds.Info.CreateColInfo(SolTr.Translate("Type"), ds.GetColIndex("Type"), 20);
                    anInfo.SelectorInfo.DataSet = ds;
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Applies the base rules first. It then disables CreateNew unless the class of the base
        /// reference's Owner is BAModel, BusinessModule or BAMChain. The button is changed only if
        /// it is found by name.
        /// </summary>
        public override void CheckButtons(AlfaPresentationDiagram anObject)
        {
            base.CheckButtons(anObject);
            AlfaReference owner = Cntx.GetRefValue(anObject.BaseReference, "Owner");
            string className = Cntx.GetClassName(owner);
            bool bEnabled = true;
            if (className != "BAModel" && className != "BusinessModule" && className != "BAMChain")
                bEnabled = false;

            if (!bEnabled)
            {
                AlfaButton newButton = anObject.FindButtonByName("CreateNew");
                if (newButton != null)
                    newButton.Enabled = false;
            }
        }
    }

}
