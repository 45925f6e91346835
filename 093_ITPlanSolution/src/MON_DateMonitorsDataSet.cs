/*
 * Supplies the MON_MonitorsDataSet base with the current person's date monitors, sorted by
 * StartDate. Without a current person it returns null, leaving the base list empty.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Runtime.CompilerServices;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class MON_DateMonitorsDataSet : MON_MonitorsDataSet 
{
	public MON_DateMonitorsDataSet()
	{
	}
	
	protected override AlfaDataSet GetMonitors(AlfaPresentationObject anObject)
	{
		// Get current person
		AlfaReference currentPerson = PersonManager.GetCurrentPerson(Cntx);
		if(currentPerson.IsEmpty)
			return null;

		// Get all date monitors of current person
		AlfaSql query = new AlfaSql("ObjectDateMonitor", "ID,Name,StartDate,EndDate,Frequency,MonitorDef,Status", "StartDate");
		query.Where = "(AND Owner Contains '" + currentPerson.ToString() + "')";

		// Return dataset
		return Cntx.GetDataSet(query);
	}
}
