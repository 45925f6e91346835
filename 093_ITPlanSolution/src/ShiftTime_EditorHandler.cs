/*
 * Editor for shifting the dates of a set of objects, either by an amount of years, months and days
 * or by moving them to a new start date. The Type value decides which inputs are enabled, and
 * EnableControls runs on entry and again on each value request. On a confirmed exit the input is
 * validated, and each object listed in "Objects" that the user may edit and that has both dates
 * set is shifted by ShiftObjectInTime.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class ShiftTime_EditorHandler : AlfaExecutable
  {
    #region Constructors and Destructors

    public ShiftTime_EditorHandler()
    {
    }

    #endregion

    #region Methods

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public virtual void OnEnterView(IAlfaView aView)
    {
      try
      {
        EnableControls(aView);
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetType(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // The two options are kept in a fixed order, and the translated captions are built in the
        // same order for TranslateStringDataSet.
        AlfaStrArray aArray = new AlfaStrArray();
        aArray.Add(ObjectLifeCycleManager.SHIFTAMOUNT);
        aArray.Add(ObjectLifeCycleManager.SHIFTDATE);

        AlfaStrArray aTransArray = new AlfaStrArray();
        aTransArray.Add(Tr.Translate(ObjectLifeCycleManager.SHIFTAMOUNT));
        aTransArray.Add(Tr.Translate(ObjectLifeCycleManager.SHIFTDATE));

        AlfaDataSet aSet = Cntx.CreateStringDataSet(aArray, false, false, false);
        CommonUtil.TranslateStringDataSet(aSet, aTransArray);

        string val = Cntx.GetStrValue(aView.BaseReference, "Type");
        // An empty Type defaults to the first option, SHIFTAMOUNT, and that value is written back
        // to the record.
        if (val == "")
        {
          val = aArray[0];
          Cntx.PutValue(aView.BaseReference, "Type", val);
        }

        aSet.Select(val, true);
        aCtrl.DataSet = aSet;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetValue(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        EnableControls(aView);
        // The property is taken from the control; an undefined value leaves the control's data
        // unchanged.
        AlfaValue aVal = Cntx.GetValue(aView.BaseReference, aCtrl.PropertyName);
        if (aVal == null || !aVal.Defined())
          return;

        aCtrl.Data = aVal.ToString();
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public virtual void OnExitView(IAlfaView aView, bool bRes)
    {
      try
      {
        if (!bRes)
          return;

        AlfaRefArray aRefArray = Cntx.GetRefArrayValue(aView.BaseReference, "Objects");

        AlfaDataSet aSet = Cntx.GetDataSet(aRefArray, "StartDate,EndDate", "");
        string sType = Cntx.GetStrValue(aView.BaseReference, "Type");
        if (sType == "")
          throw new AlfaSolutionException(SolTr.Translate("You must select a method to shift the dates."));

        int iYears = Cntx.GetIntValue(aView.BaseReference, "Years");
        int iMonths = Cntx.GetIntValue(aView.BaseReference, "Months");
        int iDays = Cntx.GetIntValue(aView.BaseReference, "Days");
        DateTime dtNewStart = Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");

        if (sType == ObjectLifeCycleManager.SHIFTAMOUNT)
        {
          // int.MinValue marks an unset field. At least one field must be set, and each set value
          // must be at most 25, 100 or 1000 in absolute value, so negative values for shifting
          // back are allowed.
          if (iYears == int.MinValue && iMonths == int.MinValue && iDays == int.MinValue)
            throw new AlfaSolutionException(SolTr.Translate("You must enter a value in the Years, Months, or Days fields."));

          if (iYears != int.MinValue && Math.Abs(iYears) > 25)
            throw new AlfaSolutionException(SolTr.Translate("The maximum number allowed in the Years field is 25."));

          if (iMonths != int.MinValue && Math.Abs(iMonths) > 100)
            throw new AlfaSolutionException(SolTr.Translate("The maximum number allowed in the Months field is 100."));

          if (iDays != int.MinValue && Math.Abs(iDays) > 1000)
            throw new AlfaSolutionException(SolTr.Translate("The maximum number allowed in the Days field is 1000."));
        }
        else
        {
          // In date mode the new start date is required.
          if (dtNewStart == DateTime.MinValue)
            throw new AlfaSolutionException(SolTr.Translate("You must define a new start date."));
        }

        // Objects without edit rights, or with a missing start or end date, are skipped without an
        // error.
        for (int i = 0; i < aSet.Count; i++)
        {
          if (Cntx.RightsManager.HasEditRights(aSet[i].Reference))
          {
            DateTime dtStart = aSet.GetDate(i, "StartDate");
            DateTime dtEnd = aSet.GetDate(i, "EndDate");
            if (dtStart == DateTime.MinValue || dtEnd == DateTime.MinValue)
              continue;

            if (sType == ObjectLifeCycleManager.SHIFTAMOUNT)
            {
              ObjectLifeCycleManagerHelper.ShiftObjectInTime(Cntx, aSet[i].Reference, dtStart, dtEnd, iYears, iMonths, iDays);
            }
            else
            {
              // In date mode each object gets its own day offset from its current start. A new
              // start 5 days later gives 5, and the cast truncates, so 3.5 days gives 3 and -3.5
              // gives -3.
              TimeSpan aSpan = dtNewStart.Subtract(dtStart);
              ObjectLifeCycleManagerHelper.ShiftObjectInTime(Cntx, aSet[i].Reference, dtStart, dtEnd, 0, 0, (int)aSpan.TotalDays);
            }
          }
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    /// <summary>
    /// Disables every control, then enables Type. A Type other than SHIFTAMOUNT, including an empty
    /// one, is stored as SHIFTDATE and enables only StartDate.
    /// </summary>
    protected virtual void EnableControls(IAlfaView aView)
    {
      string sType = Cntx.GetStrValue(aView.BaseReference, "Type");

      aView.EnableAllControls(false);
      aView.FindControlByProperty("Type").Enabled = true;

      if (sType == ObjectLifeCycleManager.SHIFTAMOUNT)
      {
        aView.FindControlByProperty("Years").Enabled = true;
        aView.FindControlByProperty("Months").Enabled = true;
        aView.FindControlByProperty("Days").Enabled = true;
      }
      else
      {
        Cntx.PutValue(aView.BaseReference, "Type", ObjectLifeCycleManager.SHIFTDATE);
        aView.FindControlByProperty("StartDate").Enabled = true;
      }
    }

    #endregion
  }
}
