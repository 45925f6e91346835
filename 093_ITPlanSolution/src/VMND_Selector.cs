using QuanoLix;
using System;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Value-node selector that filters by lifecycle state and marks retired and planned nodes in
    /// the explorer tree.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class VMND_Selector : StandardObjectSelector
    {
        // Start - do not delete
        //
        // NOTE: Do not modify anything between '// Start - do not delete' and '// End - do not delete'.
        //       This section is used by Alfa Modeler to synchronize changes between the definition of
        //       the executable element in Alfa Modeler and this c# file.
        //
        //       We recommend to put your implementation code outside of this code block.
        //

        // End - do not delete
        // ^^^^^^^^^^ Do not modify or delete anything above this line ^^^^^^^^^^
        //---------- Put your implementation code below ----------------------
        private ValueManager _vm;

        //==========
        //VM
        //==========
        public ValueManager VM
        {
            get
            {
                if (_vm == null)
                {
                    // Created on first use and reused for this handler instance.
                    _vm = SolutionFactory.CreateValueManager(Cntx);
                }
                return _vm;
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetObjectStates(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray stateNames = ObjectStateManager.GetStateNames(Cntx);
                // "All States" at index 0 is the no-filter choice. GetSimpleSql compares against
                // this exact untranslated text, so only its display text is translated.
                stateNames.Insert(0, "All States");
                AlfaDataSet ds = Cntx.CreateStringDataSet(stateNames, false, false, false);
                CommonUtil.TranslateMMDataSet(ds);
                ds[0][0].TranslatedDatum = SolTr.Translate("All States");
                string aValue = Cntx.GetStrValue(aView.ContextReference, "ObjectState", false);
                // An empty stored state defaults to the active state, which is saved back so the
                // SQL filter sees the same value.
                if (aValue == "")
                {
                    aValue = ObjectStateManager.GetActiveStateName(Cntx);
                    Cntx.PutValue(aView.ContextReference, "ObjectState", aValue);
                }
                ds.Select(aValue, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Exception);
            }
        }

        protected override AlfaSql GetSimpleSql(AlfaPresentationObject anObject, string aShowProps)
        {
            AlfaSql result = base.GetSimpleSql(anObject, aShowProps);
            if (result.Class != "ValueNode")
            {
                return result;
            }

            var currState = Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);
            // Any other value, including null, adds a LIKE filter on ObjectState. Quotes are
            // doubled for the SQL literal.
            if (currState != "All States")
            {
                var quotedState = (currState ?? "").Replace("'", "''");
                if (result.Where == "")
                {
                    result.Where = " ObjectState like '" + quotedState + "'";
                }
                else
                {
                    // The added condition is written in prefix form ahead of the existing clause,
                    // inside the parentheses.
                    result.Where = "(AND ObjectState like '" + quotedState + "' " + result.Where + ")";
                }
            }

            return result;
        }

        [AlfaMethod("ViewHandler", "OnGetExplorerNodes")]
        public override void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            AlfaDataSet ds = null;

            string stNodes = CommonUtil.AddClass4Query("ValueNode", "Name,ObjectState,Stereotype");
            string strCompareOn = CommonUtil.AddClass4Query("ValueNode", "Name");

            if (aNode.Level == 0)
            {
                ds = VM.GetRootNodes(stNodes, strCompareOn);
            }
            else
            {
                ds = VM.GetSubNodes(aNode.Reference, stNodes, strCompareOn);
            }

            // Every node is marked expandable, and state colours are applied from the fetched
            // ObjectState: retired shows a warning icon, planned an edit icon.
            for (int currInd = 0; currInd < ds.Count; currInd++)
            {
                AlfaRefImage desc = ds.GetRefImage(currInd, stNodes, " ");
                var currNode = aNode.CreateNode(desc, ds[currInd].Stereotype);
                // we don't know if the node has children or not
                // so to be sure, we set to true, this simplify the code
                currNode.CanHaveNodes = true;
                var state = ds.GetString(currInd, "ValueNode.ObjectState");
                if (ObjectStateManager.IsRetiredState(Cntx, state))
                {
                    currNode.Picture = "Warning";
                }
                else if (ObjectStateManager.IsPlanState(Cntx, state))
                {
                    currNode.Picture = "Edit";

                }
            }
        }
        //---------- Put your implementation code above ----------------------
    }
}
