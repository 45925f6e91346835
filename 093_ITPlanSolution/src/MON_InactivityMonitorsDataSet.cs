/*
 * Supplies the MON_MonitorsDataSet base with the current person's inactivity monitors, sorted by
 * StartDate. It returns null when there is no current person, and the base list then stays empty.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Runtime.CompilerServices;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class MON_InactivityMonitorsDataSet : MON_MonitorsDataSet 
{
	public MON_InactivityMonitorsDataSet()
	{
	}
	
	protected override AlfaDataSet GetMonitors(AlfaPresentationObject anObject)
	{
		// Get current person
		AlfaReference currentPerson = PersonManager.GetCurrentPerson(Cntx);
		if(currentPerson.IsEmpty)
			return null;

		// Get all inactivity monitors of current person
		AlfaSql query = new AlfaSql("ObjectInactivityMonitor", "ID,Name,StartDate,EndDate,Frequency,MonitorDef,Status", "StartDate");
		query.Where = "(AND Owner Contains '" + currentPerson.ToString() + "')";

		// Return dataset
		return Cntx.GetDataSet(query);
	}
}
