/*
 * Fills a status picker for a project dependency map and keeps the picked statuses in the view's
 * context instance. OnEnterView caches that context instance and an initialised ProjectManager in
 * fields, and OnGetStatusSet uses both, so it needs the view to have been entered first. The
 * status list comes from the release status manager, for the project's stereotype or, when the
 * view parameter is SubProjects, for the next stereotype.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

//-----------------------------------------------------------------------------
// Project Dependency Map
//-----------------------------------------------------------------------------
namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class PRJ_DependencyMap_ViewHandler : AlfaExecutable
    {
		 //-------------------------------------------------------------------------------
		 // Project Manager Object
         //-------------------------------------------------------------------------------
        protected ProjectManager        mngr;

		//-------------------------------------------------------------------------------
        // Context Instance
        //-------------------------------------------------------------------------------
		protected AlfaInstance	cntxInst;

		//-------------------------------------------------------------------------------
		// Init View
        //-------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
			cntxInst = Cntx.GetInstance(aView.ContextReference);
			
			mngr = new ProjectManager(Cntx);
			mngr.Init();
        }
        
		 //---------------------------------------------------------------------------------
		 // Get Status Set
         //---------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetStatusSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string  stereotype = Cntx.GetStrValue(aView.BaseReference, "Stereotype");

                // depending from the view parameter the part of catalog is displayed
                if (aView.Parameters == "SubProjects")
                {
                    // for Sub Projects only the next stereotype in the list should be displayed

                    ProjectStereotypeArray  stTypes = mngr.GetNextStereotypes(stereotype);

                    // A null result keeps the project's own stereotype; otherwise the first of the
                    // next stereotypes is used.
                    if (stTypes != null)
                    {
                        stereotype = stTypes[0].Name;
                    }
                }

                // The release status manager is asked with the stereotype prefixed by Project:, so
                // a stereotype S becomes Project:S.
                stereotype = "Project:" + stereotype;

                AlfaStrArray    stats = Cntx.ReleaseStatusManager.GetObjectAllStatuses(stereotype);
                AlfaDataSet     ds;
                AlfaStrArray    strSet;

                ds = Cntx.CreateStringDataSet(stats, false, false);

                CommonUtil.TranslateMMDataSet(ds);

                // The stereotype variable is reused here to hold the stored Statuses text, which
                // SetFromText splits into the names to preselect.
                stereotype = Cntx.GetStrValue(cntxInst, "Statuses", false);
                strSet = new AlfaStrArray();
                strSet.SetFromText(stereotype);

                for (int i = 0; i < strSet.Count; i++)
                {
                    ds.Select(strSet[i], true);
                }

                // Next step - store selection in Context
                stats = new AlfaStrArray();
                
                // After preselecting, the first-column value of each selected row is collected and
                // written back to Statuses, so the context holds what the picker shows as
                // selected.
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds[i].IsSelected)
                    {
                        stats.Add(ds[i].GetString(0, false));
                    }
                }
                cntxInst.PutValue("Statuses", stats);
                
                aCtrl.DataSet = ds;
            }
            catch (Exception aExc)
            {
                aView.ErrorState.Set(aExc, AppError.Error);
            }
        }
    } // PRJ_DependencyMap_ViewHandler
} // ITPlanSolution
