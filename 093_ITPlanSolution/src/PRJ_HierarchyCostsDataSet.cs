/*
 * Shows the costs of a project hierarchy over a range of years, with optional aggregation of costs
 * up the tree. OnGetData reads the year range, currency and aggregation flag from the context
 * instance, configures ProjectCostManager and builds the data set. OnExecuteAction flips the flag,
 * writes it back to the context and asks the view to update its context instance. Because
 * OnGetData reloads the flag on every call, the context value is the state that persists.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
	/// Project Cost Object PO Handler
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class PRJ_HierarchyCostsDataSet : AlfaExecutable
	{		
		private bool bAggregateTreeCosts;

		#region Constructors
		public PRJ_HierarchyCostsDataSet()
		{
		}
		#endregion Constructors
		#region Event Handlers
		/// <summary>
		/// Event handler fired to display data set
		/// </summary>
		/// <param name="anObject"></param>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
            try
            {
				// The field is overwritten from the context on every refresh, and the toggle
				// button is synced to it.
				bAggregateTreeCosts = Cntx.GetBoolValue(anObject.ContextReference, "AggregateTreeCosts");
            AlfaButton button = anObject.FindButtonByName("AggregateTreeCosts");
				if(button != null)
            button.Checked = bAggregateTreeCosts;   

            MonetaryManagerDef monetaryMngrDef = MonetaryManagerDef.GetDefinition(Cntx);
            ProjectCostManager costMngr = new ProjectCostManager(Cntx);

            // int.MinValue marks a year that is missing. A value that fails to parse also stays
            // int.MinValue.
            int startYear = int.MinValue; int endYear = int.MinValue;
            string str = Cntx.GetStrValue(anObject.ContextReference, "StartPoint");
            if (str != "")
            {
                try
                {
                    startYear = int.Parse(str);
                }
                catch { }
            }
            str = Cntx.GetStrValue(anObject.ContextReference, "EndPoint");
            if (str != "")
            {
                try
                {
                    endYear = int.Parse(str);
                }
                catch { }
            }

            // Defaults fill in the range. With no years, it runs from the current year to three
            // years later. With only end E, it runs from E-1 to E. With only start S, it runs from
            // S to S+3. An end before the start is raised to the start, so start 5 and end 2 give
            // 5 to 5.
            if (startYear == int.MinValue)
            {
                if (endYear == int.MinValue)
                    startYear = DateTime.Today.Year;
                else
                    startYear = endYear -1;
            }
            if (endYear == int.MinValue)
                endYear = startYear +3;
            if (endYear < startYear)
                endYear = startYear;
      
            costMngr.StartYear = startYear;
            costMngr.EndYear = endYear;
            // Only the visible architecture monetary codes become cost columns.
            costMngr.MonetaryCode = monetaryMngrDef.ArchitectureCosts.GetVisibleMonetaryCodes();
            costMngr.NameColumnInfo = true;
            AlfaReference currRef = Cntx.GetRefValue(anObject.ContextReference, "Currency");
            costMngr.SetDefaultCurrency(currRef);
            AlfaDataSet ds = costMngr.CreateHierarchyCostDataSet(anObject.BaseReference);

            // Tree aggregation runs on the finished data set, and only when the flag is on.
            if (ds != null && bAggregateTreeCosts)
            {
                MonetaryManager.AggregateTreeCosts(ds);
            }

		            anObject.DataSet = ds;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.None);
            }
        }


		/// <summary>
		/// Event handler fired when user initiates some action on PO.
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if(anInfo.Name == "AggregateTreeCosts")
				{
					// Flips the current flag and stores it in the context. Updating the context
					// instance then lets OnGetData read the new value.
					bAggregateTreeCosts = !bAggregateTreeCosts;
					Cntx.PutValue(anObject.ContextReference, "AggregateTreeCosts", bAggregateTreeCosts);
					anObject.View.UpdateContextInstance();
				}
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.None);
			}
		}
		#endregion Event Handlers  
	}
}
