/*
 * Keeps a "Year" and an organisational unit "BASE" in the view's context and builds the controls
 * that pick them. OnEnterView writes a year into the context first, so the later control and
 * button handlers read a stored year instead of the Int32.MinValue that GetIntValue yields here
 * when no year is set. OnGetYears fills a year list around the current date. OnGetViewFilters
 * fills the unit tree and the "statCaption" text. OnSearchButtonClick stores the year chosen in
 * "cmbYear" and rebuilds that caption from the chosen unit and year. Each handler clears
 * "statCaption" before refilling it and reports exceptions on the view's error state.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
   [AlfaClass("ViewHandler")]
   public class StrategyGoalsViewHandler : AlfaExecutable
   {

      public StrategyGoalsViewHandler() : base()
      {
      }


      [AlfaMethod("ViewHandler", "OnEnterView")]
      public void OnEnterView(IAlfaView aView)
      {
         try
         {
            int lYear;

            lYear = Cntx.GetIntValue(aView.ContextReference, "Year");
            // Int32.MinValue is treated as "no year stored", so the current calendar year becomes
            // the default.
            if (lYear == Int32.MinValue)
            {
               lYear = DateTime.Today.Year;
            }

            // The year is written back even when it was already set, so later handlers always find
            // a value.
            Cntx.PutValue(aView.ContextReference, "Year", lYear);

         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex, AppError.Error);
         }

      }

      [AlfaMethod("ViewHandler", "OnGetControlData")]
      public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {

            int lYear;

            lYear = Cntx.GetIntValue(aView.ContextReference, "Year");
            if (lYear == Int32.MinValue)
            {
               lYear = DateTime.Today.Year;
            }

            // The stored year becomes the selected entry of the list and also the control's value.
            aCtrl.DataSet = CreateYearsDataSet(lYear.ToString());
            aCtrl.Data = lYear.ToString();

         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex, AppError.Error);
         }

      }

      /// <summary>
      /// Builds a one-column list with a leading empty row followed by 20 year rows, starting ten
      /// years before today. If the current year is Y, the rows run from Y-10 to Y+9. The row whose
      /// text equals aSelPoint is selected. Because of the empty row at index 0, Count - 1 right
      /// after AddEmptyRow is the index of the year row just added.
      /// </summary>
      private AlfaDataSet CreateYearsDataSet(String aSelPoint)
      { 
         DateTime lCurYear;
         AlfaDataSet lRes;
         AlfaDataSetRow lRow;
         String lYear;
         int ii;
         
         lCurYear = DateTime.Today.AddYears(-10);

         lRes = Cntx.CreateDataSet("", "");
         lRes.AddColumn("Year", AlfaValueType.String, false);
         lRes.AddEmptyRow();
         
         for (ii = 0; ii < 20; ii++)
         {
            lRow = lRes.AddEmptyRow();
            lYear = lCurYear.Year.ToString();
            lRow.Values[0].Set(lYear);
            if (lYear == aSelPoint)
            { 
               lRes.Select(lRes.Count - 1, true);
            }
            lCurYear = lCurYear.AddYears(1);
         }

         return lRes;
      }

      [AlfaMethod("ViewHandler", "OnGetControlData")]
      public void OnGetViewFilters(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {

            IAlfaControl lCtrl;

            // The caption is cleared first so it never keeps an old unit name when the stored BASE
            // is missing or no longer valid.
            lCtrl = aView.FindControl("statCaption");
            if (lCtrl != null)
            {
               lCtrl.Data = "";
            }

            if (aCtrl.PropertyName == "BASE")
            {

               AlfaSql lSql;

               // Takes only top-level units (no BelongsTo) as roots and expands them through
               // ConsistsOf into a tree of ShortName and Name.
               lSql = new AlfaSql("OrgaUnit", "ShortName", "ShortName");
               lSql.Where = "BelongsTo IS NULL";

               AlfaDataSet lDS = Cntx.GetDataSet(lSql);

               lDS = CommonUtil.CreateTreeDataSet(Cntx, "OrgaUnit", "ConsistsOf", "ShortName,Name", "ShortName", lDS.GetRowsReferences());
               aCtrl.DataSet = lDS;

               AlfaReference lRef = Cntx.GetRefValue(aView.ContextReference, "BASE");

               if (!lRef.IsEmpty)
               {
   
                  // A stored BASE that is not in the tree is removed from the context, so it is
                  // not used again.
                  if (aCtrl.DataSet.Rows.IndexOf(lRef) != -1)
                  {
                     aCtrl.DataSet.Select(lRef, true);

                     if (lCtrl != null)
                     {
                        int lYear = Cntx.GetIntValue(aView.ContextReference, "Year");
                        String lBase = aCtrl.DataSet.GetString(aCtrl.DataSet.Rows.IndexOf(lRef), "Name");
                        // Leading dots and spaces are stripped from the Name before it is shown in
                        // the caption.
                        lBase = lBase.TrimStart(new char[] { '.', ' ' });
                        if (lYear != int.MinValue)
                        {
                           lBase = lBase + " " + lYear.ToString();
                        }
                        lCtrl.Data = lBase;
                     }
                  }
                  else
                  {
                     Cntx.ClearValue(aView.ContextReference, "BASE");
                  }
               }
            }
         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex, AppError.Error);
         }

      }

      [AlfaMethod("ViewHandler", "OnButtonClick")]
      public void OnSearchButtonClick(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {

            IAlfaControl lCtrl;

            lCtrl = aView.FindControl("statCaption");
            if (lCtrl != null)
            {
               lCtrl.Data = "";
            }

            // Nothing is shown unless a BASE unit has been chosen and its data can still be read.
            AlfaReference lRef = Cntx.GetRefValue(aView.ContextReference, "BASE");

            if (!lRef.IsEmpty)
            {

               AlfaDataSet lDS = Cntx.GetDataSet(lRef, "ShortName,Name", "");

               if (lDS.Count > 0)
               {

                  String lYear = aView.FindControl("cmbYear").Data;
                  int lIntYear = Int32.MinValue;
                  try
                  {
                     // A year text that cannot be parsed leaves Int32.MinValue, which is stored
                     // and means the caption gets no year suffix.
                     lIntYear = int.Parse(lYear);
                  }
                  catch
                  {

                  }
                  Cntx.PutValue(aView.ContextReference, "Year", lIntYear);

                  // The caption joins ShortName and Name of the chosen unit with a space, for
                  // example "IT Information Technology", plus " 2030" when a year parsed.
                  String lBase = lDS.GetCombinedString(0, "ShortName,Name", " ", true);

                  if (lIntYear != Int32.MinValue)
                  {
                     lBase = lBase + " " + lIntYear.ToString();
                  }

                  if (lCtrl != null)
                  {
                     lCtrl.Data = lBase;
                  }
               }

            }

         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex, AppError.Error);
         }

      }

   }
}
