/*
 * Supplies the MON_MonitorsDataSet base with the activity monitors owned by the current person,
 * sorted by StartDate, with the columns its OnGetData formats. Without a current person it returns
 * null and the list stays empty.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Runtime.CompilerServices;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class MON_ActivityMonitorsDataSet : MON_MonitorsDataSet 
{
	public MON_ActivityMonitorsDataSet()
	{
	}
	
	protected override AlfaDataSet GetMonitors(AlfaPresentationObject anObject)
	{
		// Get current person
		AlfaReference currentPerson = PersonManager.GetCurrentPerson(Cntx);
		if(currentPerson.IsEmpty)
			return null;

		// Get all activity monitors of current person
		AlfaSql query = new AlfaSql("ObjectActivityMonitor", "ID,Name,StartDate,EndDate,Frequency,MonitorDef,Status", "StartDate");
		query.Where = "(AND Owner Contains '" + currentPerson.ToString() + "')";

		// Return dataset
		return Cntx.GetDataSet(query);
	}
}
