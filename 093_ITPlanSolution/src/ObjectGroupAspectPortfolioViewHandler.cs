/*
 * Fills two selection lists for a view: the aspect portfolios configured for a class, and the
 * object states. OnEnterView reads a data set definition from the view parameters into dsDef.
 * OnGetPortfolios later takes its class name from dsDef, so it relies on OnEnterView having run
 * first. The chosen portfolio is kept in the view context value "ITPortfolio", which the portfolio
 * method reads, corrects or clears. Each method catches its exceptions and records them in the
 * view's ErrorState instead of throwing.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass( "ViewHandler" )]
    public class ObjectGroupAspectPortfolioViewHandler : AlfaExecutable
    {
        #region Variables

        /// <summary>
        /// Set in OnEnterView and read by OnGetPortfolios for its class name; it stays null until
        /// OnEnterView succeeds.
        /// </summary>
        AlfaCore.ObjectDataSetDef dsDef;

        #endregion

        #region Constructors

        public ObjectGroupAspectPortfolioViewHandler()
        {
        }

        #endregion

        #region Methods

        #region OnEnterView
        //====================================================================================
        [AlfaMethod("ViewHandler", "OnEnterView")]
        //------------------------------------------------------------------------------------
        public virtual void OnEnterView( IAlfaView aView )
        {
            try
            {
                dsDef = new ObjectDataSetDef(Cntx);
                // The view parameters are XML; if reading fails, dsDef is still assigned but only
                // partly filled, and the error goes to ErrorState.
                dsDef.ReadXml(aView.Parameters);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion
        #region OnGetPortfolios
        //====================================================================================
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        //------------------------------------------------------------------------------------
        public void OnGetPortfolios( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                string className = dsDef.ClassName;
                // Looks up the portfolio references configured under "AspectPortfolios" for the
                // class named in the view definition.
                AlfaRefArray extRefs = new ClassConfigurationManager(Cntx).GetConfRefArray(className, "AspectPortfolios");
                if (extRefs.Count == 0)
                {
                    // With nothing configured, any stale context choice is removed and the control
                    // gets no data set.
                    Cntx.ClearValue(aView.ContextReference, "ITPortfolio");
                    return;
                }
                AlfaDataSet ds = Cntx.GetDataSet(extRefs, "Name", "Name");
                if (ds.Count == 0)
                {
                    Cntx.ClearValue(aView.ContextReference, "ITPortfolio");
                    return;
                }
                AlfaReference viewPortfolioRef = Cntx.GetRefValue(aView.ContextReference, "ITPortfolio");
                // A stored portfolio that is missing from the current list is treated like no
                // choice, so the context never keeps a reference the control cannot show.
                if (viewPortfolioRef.IsEmpty || ds.Rows.IndexOf(viewPortfolioRef) == -1)
                {
                    ds.Select(0, true);
                    // Falls back to the first row, sorted by name, and writes that choice back so
                    // later reads of "ITPortfolio" agree with the control.
                    Cntx.PutValue(aView.ContextReference, "ITPortfolio", ds[0].Reference);
                }
                else
                    ds.Select(viewPortfolioRef, true);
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
                // A row is inserted at position 0 before selecting, so the state names start at
                // index 1 and Select matches the stored "ObjectState" text against the list.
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
