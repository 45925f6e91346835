using System;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using ZendeLin;

namespace ITPlanSolution
{
  /// <summary>
  /// View Handler for the Currency list
  /// </summary>
  [AlfaClass("ViewHandler")]
  public class Currency_ViewHandler : AlfaExecutable
  {
    /// <summary>
    /// Event thrown to generate the required control values
    /// </summary>
    /// <param name="aView">The view of the control</param>
    /// <param name="aCtrl">The desired control</param>
    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public virtual void OnGetCurrency(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
       
        // Used by both currency handlers to build the symbol list around the chosen reference.
        CurrencyManager curMan = new CurrencyManager(this.Cntx);
        // - first try the context
        AlfaReference eurRef = this.Cntx.GetRefValue(aView.ContextReference, "Currency");
        // Falls back to the base object only when the view context holds no currency.
        if (eurRef.IsEmpty)
        {
          // - then try the base object
          eurRef = this.Cntx.GetRefValue(aView.BaseReference, "Currency");
        }

        AlfaDataSet ds = curMan.CreateSymbolsDataSet(eurRef);
        // The first selected symbol is written back so the context always holds the shown
        // currency.
        if (ds.Selection.Count != 0)
        {
          //replace context with new currency
          this.Cntx.PutValue(aView.ContextReference, "Currency", ds.Selection[0]);
        }

        aCtrl.DataSet = ds;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }


  }


  /// <summary>
  /// View Handler for the Currency list in the Date Range view
  /// </summary>
  [AlfaClass("ViewHandler")]
  public class DateRangeCurrencyViewHandler : DateRangeViewHandler
  {
    /// <summary>
    /// Event thrown to generate the required control values
    /// </summary>
    /// <param name="aView">The view of the control</param>
    /// <param name="aCtrl">The desired control</param>
    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public virtual void OnGetCurrency(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {

        CurrencyManager curMan = new CurrencyManager(this.Cntx);
        // - first try the context
        AlfaReference eurRef = this.Cntx.GetRefValue(aView.ContextReference, "Currency");

        // Unlike the list view there is no fallback to the base object here.
        AlfaDataSet ds = curMan.CreateSymbolsDataSet(eurRef);
        if (ds.Selection.Count != 0)
        {
          //replace context with new currency
          this.Cntx.PutValue(aView.ContextReference, "Currency", ds.Selection[0]);
        }

        aCtrl.DataSet = ds;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }


  }
}
