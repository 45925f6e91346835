/*
 * Fills the selection lists of a portfolio view: the IT portfolios configured for a class and
 * allowed for the user, the object states, and indicator flags taken from the control definition.
 * OnEnterView must run first, because OnGetPortfolios takes its class name from dsDef. Chosen
 * values are kept in the view context under "ITPortfolio", "ObjectState" and "IndicatorFlag", and
 * a missing or stale choice is replaced with the first entry. All members are virtual and dsDef is
 * protected, so derived handlers can change or reuse each step. Each method catches its exceptions
 * and records them in the view's ErrorState.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass( "ViewHandler" )]
    public class ObjectGroupPortfolioViewHandler : AlfaExecutable
    {
        #region Variables

        /// <summary>
        /// Protected so that derived handlers overriding the methods can read the definition loaded
        /// in OnEnterView.
        /// </summary>
        protected AlfaCore.ObjectDataSetDef dsDef;

        #endregion

        #region Constructors

        public ObjectGroupPortfolioViewHandler()
        {
        }
        #endregion

        #region Methods

        #region OnEnterView
        //====================================================================================
        [AlfaMethod("ViewHandler", "OnEnterView")]
        //------------------------------------------------------------------------------------
        public virtual void OnEnterView(IAlfaView aView)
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
        #region OnGetPortfolios
        //====================================================================================
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        //------------------------------------------------------------------------------------
        public virtual void OnGetPortfolios(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string className = dsDef.ClassName;
                AlfaRefArray extRefs = new ClassConfigurationManager(Cntx).GetConfRefArray(className, "ITPortfolios");
                // The configured list is narrowed by the user's profiles before the emptiness
                // check, so a user with no permitted portfolios gets a cleared "ITPortfolio".
                extRefs = PortfolioManager.FilterPotfoliosByUserProfiles(Cntx, extRefs);
                if (extRefs.Count == 0)
                {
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
                // An empty choice, or one the filtered list no longer holds, falls back to the
                // first row, and that row is written back to the context.
                if (viewPortfolioRef.IsEmpty || ds.Rows.IndexOf(viewPortfolioRef) == -1)
                {
                    ds.Select(0, true);
                    Cntx.PutValue(aView.ContextReference, "ITPortfolio", ds[0].Reference);
                }
                else
                    ds.Select(viewPortfolioRef, true);
                aCtrl.DataSet = ds;
            }
            catch( Exception ex )
            {
                aView.ErrorState.Set( ex, AppError.Error );
            }

        }
        #endregion
        #region OnGetObjectStates
        //====================================================================================
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        //------------------------------------------------------------------------------------
        public virtual void OnGetObjectStates(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Same state list as the other handlers: translated names with an extra row
                // inserted at index 0 before the stored "ObjectState" is selected.
                AlfaStrArray objStateNames = ObjectStateManager.GetStateNames( Cntx );
                AlfaDataSet ds = Cntx.CreateStringDataSet( objStateNames, false, false, false );
                CommonUtil.TranslateMMDataSet( ds );
                string currState = Cntx.GetStrValue( aView.ContextReference, "ObjectState" );
                ds.InsertRow(0);
                ds.Select(currState, true);
           
                aCtrl.DataSet = ds;
            }
            catch( Exception ex )
            {
                aView.ErrorState.Set( ex, AppError.Error );
            }

        }
        #endregion
        #region GetIndicatorFlags
        //====================================================================================
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        //------------------------------------------------------------------------------------
        public virtual void GetIndicatorFlags(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The control definition's Range holds the flag names separated by commas, which
                // become the row values of the list.
                AlfaStrArray flagsInternalNames = new AlfaStrArray(((AlfaControl)aCtrl).ControlDef.Range, ',');
                AlfaStrArray aliases = new AlfaStrArray();
                // Three translated display texts are built in a fixed order and handed to
                // TranslateStringDataSet together with the data set built from the Range names.
                aliases.Add(SolTr.Translate("Current"));
                aliases.Add(SolTr.Translate("Plan"));
                aliases.Add(SolTr.Translate("Difference"));

                AlfaDataSet ds = Cntx.CreateStringDataSet(flagsInternalNames, false, false, false);
                CommonUtil.TranslateStringDataSet(ds, aliases);
                string value = Cntx.GetStrValue(aView.ContextReference, "IndicatorFlag");
                // An empty or unknown stored flag is reset; for example, a stored value no longer
                // present in Range fails Contains and takes this branch.
                if (value == "" || !flagsInternalNames.Contains(value))
                {
                    // The fallback writes the literal "Current" and selects row 0, whichever name
                    // Range lists first.
                    Cntx.PutValue(aView.ContextReference, "IndicatorFlag", "Current");
                    ds.Select(0, true);
                }
                else
                    ds.Select(value, true);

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
