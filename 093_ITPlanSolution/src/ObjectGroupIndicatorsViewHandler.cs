/*
 * Fills two selection lists for an indicators view: the prioritization schemes configured for a
 * class, and the object states. OnEnterView reads a data set definition from the view parameters
 * into dsDef, and OnGetPrioritizationSchemes needs it for the class name. The chosen scheme lives
 * in the view context value "PrioritizationScheme". Exceptions in each method are caught and
 * stored in the view's ErrorState.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass( "ViewHandler" )]
    public class ObjectGroupIndicatorsViewHandler : AlfaExecutable
    {
        #region Variables

        AlfaCore.ObjectDataSetDef dsDef;

        #endregion

        #region Constructors

        public ObjectGroupIndicatorsViewHandler()
        {
        }

        #endregion

        #region Methods

        #region OnEnterView
        //====================================================================================
        [AlfaMethod("ViewHandler", "OnEnterView")]
        //------------------------------------------------------------------------------------
        public void OnEnterView( IAlfaView aView )
        {
            try
            {
                dsDef = new AlfaCore.ObjectDataSetDef(Cntx);
                dsDef.ReadXml(aView.Parameters);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion
        #region OnGetPrioritizationSchemes
        //====================================================================================
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        //------------------------------------------------------------------------------------
        public void OnGetPrioritizationSchemes( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                string className = dsDef.ClassName;
                // Scheme references come from the class configuration entry
                // "PrioritizationSchemes" for the class in the view definition.
                AlfaRefArray extRefs = new ClassConfigurationManager(Cntx).GetConfRefArray(className, "PrioritizationSchemes");
                if (extRefs.Count == 0)
                {
                    // On an empty configuration the method returns without assigning a data set
                    // and leaves the context value as it was.
                    return;
                }
                AlfaDataSet ds = Cntx.GetDataSet(extRefs, "Name", "Name");
                if (ds.Count == 0)
                {
                    return;
                }
                AlfaReference viewPortfolioRef = Cntx.GetRefValue(aView.ContextReference, "PrioritizationScheme");
                // Only an empty stored reference triggers the default; a non-empty one goes
                // straight to Select without first checking that it is among the rows.
                if (viewPortfolioRef.IsEmpty)
                {
                    ds.Select(0, true);
                    // Picks the first scheme by name and stores it, so the context and the control
                    // start out in agreement.
                    Cntx.PutValue(aView.ContextReference, "PrioritizationScheme", ds[0].Reference);
                }
                else
                    ds.Select(viewPortfolioRef, true);
                // The control receives the data set only on this path; both early returns above
                // leave it unset.
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion
        #region OnGetObjectStates
        //====================================================================================
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        //------------------------------------------------------------------------------------
        public void OnGetObjectStates( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                AlfaStrArray objStateNames = ObjectStateManager.GetStateNames(Cntx);
                AlfaDataSet ds = Cntx.CreateStringDataSet(objStateNames, false, false, false);
                CommonUtil.TranslateMMDataSet(ds);
                string currState = Cntx.GetStrValue(aView.ContextReference, "ObjectState");
                ds.InsertRow(0);
                ds.Select(currState, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion

        #endregion

    }
}
