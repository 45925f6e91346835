using System;
using System.Linq;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using ZendeLin;

namespace ITPlanSolution
{
  [AlfaClass("ViewHandler")]
  public class DateRangeViewHandler : AlfaExecutable
  {
    #region Methods


    [AlfaMethod("ViewHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
       // Normalises the range as soon as the view opens, so the year lists always find values to
       // select.
       CheckYears(aView);
      }
      catch (System.Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    /// <summary>
    /// Event thrown to generate the required control values
    /// </summary>
    /// /// <param name="aView">The view with the control</param>
    /// <param name="aCtrl">The desired control</param>
    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetStartYears(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        String selPoint = this.Cntx.GetStrValue(aView.ContextReference, "StartPoint");
        // The year matching the stored start point is preselected.
        aCtrl.DataSet = this.CreateYearsDataSet(selPoint);

      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Event thrown to generate the required control values
    /// </summary>
    /// /// <param name="aView">The view with the control</param>
    /// <param name="aCtrl">The desired control</param>
    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetEndYears(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        String selPoint = this.Cntx.GetStrValue(aView.ContextReference, "EndPoint");
        aCtrl.DataSet = this.CreateYearsDataSet(selPoint);

      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Event thrown to generate the required control values
    /// </summary>
    /// /// <param name="aView">The view with the control</param>
    /// <param name="aCtrl">The desired control</param>
    [AlfaMethod("ViewHandler", "OnButtonClick")]
    public void OnUpdate(IAlfaView aView, IAlfaControl aBtn)
    {
      try
      {
        // Re-validates the range after the user changes it.
        this.CheckYears(aView);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }



    /// <summary>
    /// Creates a list of possible year values from 10 years before current year to 9 years after current year 
    /// and selects the value that matches the given input
    /// </summary>
    /// <param name="aSelPoint">the year to select</param>
    /// <returns>a data set containing a list of values</returns>
    private AlfaDataSet CreateYearsDataSet(String aSelPoint)
    {
      // Twenty years starting ten years back; e.g. in 2030 the list runs 2020 to 2039.
      DateTime dt = DateTime.Today.AddYears(-10);
      AlfaDataSet ds =this.Cntx.CreateDataSet("", "");
      ds.AddColumn("Year", AlfaValueType.String, false);
      
      // add the empty row
      ds.AddEmptyRow();
      
      for (int k = 0; k < 20; k++)
      {
        AlfaDataSetRow ro = ds.AddEmptyRow();
        String year = dt.Year.ToString();
        ro.Values[0].Set(year);
        if (year == aSelPoint)
        {
          // The empty row occupies index 0, so the row just added is at Count - 1.
          ds.Select(ds.Count - 1, true);
        }
        dt = dt.AddYears(1);
      }

      return ds;
    }

    /// <summary>
    /// Checks the values of the start point and end point of the range and ensures that the start point is 
    /// not greater than the end point.
    /// </summary>
    /// <param name="aView"></param>
    private void CheckYears(IAlfaView aView)
    {
      // MinValue marks "not set", covering both empty and unparsable input.
      int start = Int32.MinValue;
      int end = Int32.MinValue;

      String startdate = this.Cntx.GetStrValue(aView.ContextReference, "StartPoint");
      if (startdate != "")
      {
        try
        {
          start = Int32.Parse(startdate);
        }
        catch
        {
        }
      }
      String enddate = this.Cntx.GetStrValue(aView.ContextReference, "EndPoint");
      if (enddate != "")
      {
        try
        {
          end = Int32.Parse(enddate);
        }
        catch
        {
        }
      }

      // A missing start becomes the current year, or one before the end if only the end is known.
      if (start == Int32.MinValue)
      {
        if (end == Int32.MinValue)
        {
          start = DateTime.Today.Year;
        }
        else
        {
          start = end - 1;
        }
      }

      if (end == Int32.MinValue)
      {
        end = start + 1;
      }

      // An inverted range is collapsed to a single year rather than swapped.
      if (end < start)
      {
        end = start;
      }

      // Both values are always written back, even when unchanged.
      this.Cntx.PutValue(aView.ContextReference, "StartPoint", start.ToString());
      this.Cntx.PutValue(aView.ContextReference, "EndPoint", end.ToString());
    }

    #endregion
  }
}
