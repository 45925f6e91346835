/*
 * Lists the chain diagrams of one chain and handles creating and opening them. Data loading reuses
 * GetDiagramsDataSet from ObjectPrimaryDiagramsDataSet with the class BAM_ChainDiagram. A new
 * diagram is tied to the chain through MASTEROBJECT. After a successful CreateDiagram edit,
 * BAMPresentation draws the diagram content inside a transaction. Opening a diagram hands back
 * parameters for design mode.
 */
using System;
using AlfaCore;
using ZendeLin;
using QuanoLix;
using PrideRen;
using Lucene.Net;
using ObdaLix;
using System.Data;

namespace ITPlanSolution
{
    /// <summary>
    /// DataSet handler for BAM_Diagrams
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class BAMC_Diagrams : ObjectPrimaryDiagramsDataSet
    {
        public BAMC_Diagrams() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                string aRefClassName = "BAM_ChainDiagram";

                // The data set is cleared first, so a failure below leaves it null rather than
                // holding stale data.
                anObject.DataSet = null;

                anObject.DataSet = GetDiagramsDataSet(aRefClassName, anObject.BaseReference);
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
                return;
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference masterRef = anObject.BaseReference;
                // The chain becomes the new diagram's MASTEROBJECT.
                Cntx.AddRelation(anInfo.Reference, "MASTEROBJECT", masterRef);
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            // A failed or cancelled edit returns without building the diagram.
            if (!bRes)
            {
                return;
            }

            try
            {
                if (anInfo.Name == "CreateDiagram")
                {
                    Cntx.StartTransaction();

                    bool bRet = false;

                    try
                    {
                        BAMPresentation bamPresentation = new BAMPresentation(Cntx);

                        AlfaReference aDiagramRef = anInfo.Reference;
                        AlfaReference aChainRef = anObject.BaseReference;
                        bamPresentation.CreateChainDiagram(aDiagramRef, aChainRef);

                        // bRet is set only when CreateChainDiagram returns normally. An exception
                        // rolls the transaction back, and the outer catch records it.
                        bRet = true;
                    }
                    finally
                    {
                        Cntx.EndTransaction(bRet);
                    }
                }
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnOpenPresentationDiagram")]
        public void OnOpenDiagram(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                
                AlfaReference diagRef = AlfaReference.Empty;
                diagRef = anInfo.Reference;

                // An empty diagram reference throws a translated error, which the catch records in
                // ErrorState.
                if (diagRef.IsEmpty)
                    throw (new AlfaSolutionException(SolTr.Translate("The diagram has not been defined.")));

                // The returned parameters open the diagram in design mode.
                anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, diagRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
            }
        }
    }
}
