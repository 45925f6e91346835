/*
 * Supplies the filter pickers of a project management view: a status set, a role type set and a
 * date search mode, each preselected from values stored in the view's context object. OnEnterView
 * creates and initialises the ProjectManager held in prjMngr. The status and role pickers read
 * their choices from that manager, so they depend on OnEnterView having run. Exceptions are
 * recorded in the view's error state with AppError.Error.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    //=================================================================================
    // Project Management View Handler
    //==================================================================================
    [AlfaClass("ViewHandler")]
    public class PRJ_ManagementViewHandler : AlfaExecutable
    {
		 //-------------------------------------------------------------------------------
		 // Project Manager Object
         //-------------------------------------------------------------------------------
        protected ProjectManager        prjMngr;
       
		 //---------------------------------------------------------------------------------
		 // Init View
         //---------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                prjMngr = new ProjectManager(Cntx);
				prjMngr.Init();
            }
            catch (Exception aExc)
            {
                aView.ErrorState.Set(aExc, AppError.Error);
            }
        }
        
		 //---------------------------------------------------------------------------------
		 // Get Status Set
         //---------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetStatusSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray    stats;
                AlfaDataSet     ds;
                AlfaStrArray    strSet;

                // The common status set from the manager becomes a string data set with translated
                // display, and stored selections are matched by passing each stored name to
                // Select.
                stats = prjMngr.GetCommonStatusSet();
                ds = Cntx.CreateStringDataSet(stats, false, false);

                CommonUtil.TranslateMMDataSet(ds);

                string  txt = Cntx.GetStrValue(aView.ContextReference, "StatusSet", false);

                // An empty StatusSet text leaves nothing preselected.
                if (ds != null && txt != "")
                {
                    strSet = new AlfaStrArray();
                    strSet.SetFromText(txt);

                    for (int i = 0; i < strSet.Count; i++)
                    {
                        ds.Select(strSet[i], true);
                    }
                }
                aCtrl.DataSet = ds;
            }
            catch (Exception aExc)
            {
                aView.ErrorState.Set(aExc, AppError.Error);
            }
        }

		 //-------------------------------------------------------------------------------
		 // Get Role Set
         //-------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetRoleSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaRefArray roleTypes = prjMngr.GetCommonRoleTypes();
                AlfaDataSet ds = Cntx.GetDataSet(roleTypes, "Name", "Name");
                // The stored RoleTypeSet references are applied as the whole selection at once,
                // and only when at least one is stored, so an empty store keeps the data set's own
                // selection.
                AlfaRefArray selection = Cntx.GetRefArrayValue(aView.ContextReference, "RoleTypeSet");

                if (ds != null && selection.Count > 0)
                {
                    ds.Selection = selection;
                }
                aCtrl.DataSet = ds;
            }
            catch (Exception aExc)
            {
                aView.ErrorState.Set(aExc, AppError.Error);
            }
        }

		 //-------------------------------------------------------------------------------
		 // Get Date Search Mode
         //-------------------------------------------------------------------------------
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetDateSrchMode(IAlfaView aView, IAlfaControl aCtrl)
        {
            // modes holds the untranslated keys and names holds their labels, built in the same
            // order so that label i belongs to mode i; a new mode needs an entry at the same
            // position in both lists.
            AlfaStrArray    modes = new AlfaStrArray();
            AlfaStrArray    names = new AlfaStrArray();

            modes.Add("Start Date Before");
            modes.Add("Start Date After");
            modes.Add("End Date Before");
            modes.Add("End Date After");
            modes.Add("Creation Date Before");
            modes.Add("Creation Date After");

            names.Add(SolTr.Translate("Start Date Before"));
            names.Add(SolTr.Translate("Start Date After"));
            names.Add(SolTr.Translate("End Date Before"));
            names.Add(SolTr.Translate("End Date After"));
            names.Add(SolTr.Translate("Creation Date Before"));
            names.Add(SolTr.Translate("Creation Date After"));

            try
            {
                AlfaDataSet     ds;

                ds = Cntx.CreateStringDataSet(modes, false, false);
                CommonUtil.TranslateStringDataSet(ds, names);
                
                // DateSrchMode holds an untranslated key and is looked up in modes, whose order
                // the data set rows follow; for example, End Date After gives index 3 and selects
                // the fourth row, while an empty or unknown value selects nothing.
                string  mode = Cntx.GetStrValue(aView.ContextReference, "DateSrchMode");

                int index = modes.IndexOf(mode);

                if (index != -1)
                {
                    ds.Select(index, true);
                }
                aCtrl.DataSet = ds;
            }
            catch (Exception aExc)
            {
                aView.ErrorState.Set(aExc, AppError.Error);
            }
        }
    } // PRJ_ManagementViewHandler
} // ITPlanSolution
