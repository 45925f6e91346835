/*
 * Shows a project's IT map by switching the view's base reference from the project to an
 * ITSolutionMap instance linked to it. OnInitObject asks GetSolutionMap for that map.
 * GetSolutionMap returns an existing map whose Project relation contains the project; when there
 * is none, it creates one in a transaction, names it, fills its axes from the project's
 * architecture elements through CreateMapAxises and links it back to the project. Entering the
 * view defers to the ITMAP_ViewHandler base, and errors in either handler are recorded in the
 * view's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

// ----------------------------------------------------------------------------------------------------
// Project Definition IT Map
// ----------------------------------------------------------------------------------------------------
namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class PRJ_DefITMapViewHandler : ITMAP_ViewHandler
    {
        //-------------------------------------------------------------------------------
        // OnEnterView
        //-------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                base.OnEnterView(aView);
            }
            catch (Exception aExc)
            {
                aView.ErrorState.Set(aExc, AppError.Error);
            }
        }

        //-------------------------------------------------------------------------------
        // Init View
        //-------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnInitObject")]
        public void OnInitObject(AlfaView aView)
        {
            try
            {
                // The map reference replaces the project as the view's base, so the base map
                // handling that follows works on the map object rather than on the project.
                AlfaReference   mapRef = GetSolutionMap(aView.BaseReference);

                aView.SetBaseReference(mapRef);
            }
            catch (Exception aExc)
            {
                aView.ErrorState.Set(aExc, AppError.Error);
            }
        }

        //-------------------------------------------------------------------------------
        // Get solution map
        //-------------------------------------------------------------------------------
        private AlfaReference GetSolutionMap(AlfaReference aSolRef)
        {
            AlfaSql     qry = new AlfaSql("ITSolutionMap", "", "");
            
            // The project reference is placed, quoted, into the query text through its string
            // form.
            qry.Where = "Project CONTAINS '" + aSolRef + "'";

            AlfaDataSet     ds = Cntx.GetDataSet(qry);
            AlfaReference   itMapRef = AlfaReference.Empty;

            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                // wasOk turns true only after the instance, its axes and the project link are all
                // in place; if any step throws, EndTransaction receives false and the exception
                // carries on to the catch in OnInitObject.
                bool    wasOk = false;

                Cntx.StartTransaction();
                try
                {
                    // create instance with default map values
                    AlfaInstance    it = Cntx.CreateInstance("ITSolutionMap");

                    it.PutValue("Name", SolTr.Translate("Solution Map"));
                    itMapRef = it.Reference;

                    // add axis elements
                    CreateMapAxises(itMapRef, aSolRef);

                    // add project link
                    Cntx.AddRelation(itMapRef, "Project", aSolRef);

                    wasOk = true;
                }
                finally
                {
                    Cntx.EndTransaction(wasOk);
                }
            }
            else
            {
                // When several maps match, only the first row is used.
                itMapRef = ds[0].Reference;
            }

            return itMapRef;
        }

        //-------------------------------------------------------------------------------
        // Create axis
        //-------------------------------------------------------------------------------
        private void CreateMapAxises(AlfaReference aMapRef, AlfaReference aSolRef)
        {
            // Sorts the project's architecture elements onto the map axes by class:
            // BusinessProcess goes to XObjects1, Domain to XObjects2, OrgaUnit to YObjects1 and
            // MarketProduct to YObjects2. Each element is added both to the axis relation and to
            // its matching Refs relation, and elements of any other class are not placed.
            AlfaRefArray    archElms = ProjectManager.GetArchitectureElements(Cntx, aSolRef);
            int             cidBP = Cntx.GetClassId("BusinessProcess");
            int             cidDomain = Cntx.GetClassId("Domain");
            int             cidOrgaUnit = Cntx.GetClassId("OrgaUnit");
            int             cidMarketProd = Cntx.GetClassId("MarketProduct");
            
            for (int i = 0; i < archElms.Count; i++)
            {
                if (archElms[i].ClassId == cidBP)
                {
                    Cntx.AddRelation(aMapRef, "XObjects1", archElms[i]);
                    Cntx.AddRelation(aMapRef, "XObjects1Refs", archElms[i]);
                }

                if (archElms[i].ClassId == cidDomain)
                {
                    Cntx.AddRelation(aMapRef, "XObjects2", archElms[i]);
                    Cntx.AddRelation(aMapRef, "XObjects2Refs", archElms[i]);
                }
                
                if (archElms[i].ClassId == cidOrgaUnit)
                {
                    Cntx.AddRelation(aMapRef, "YObjects1", archElms[i]);
                    Cntx.AddRelation(aMapRef, "YObjects1Refs", archElms[i]);
                }

                if (archElms[i].ClassId == cidMarketProd)
                {
                    Cntx.AddRelation(aMapRef, "YObjects2", archElms[i]);
                    Cntx.AddRelation(aMapRef, "YObjects2Refs", archElms[i]);
                }
            }
            
        }
    } // PRJ_DefITMapViewHandler
} // ITPlanSolution
