/*
 * Base handler for the monitor lists. OnGetData asks the virtual GetMonitors for a dataset, adds a
 * computed NextExecutionDate and IsActive column to it and attaches column info. Subclasses supply
 * the query; OnCreateInstance and OnExecuteAction create monitors and set their status through
 * MonitorManager.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Runtime.CompilerServices;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class MON_MonitorsDataSet : AlfaExecutable 
{
	public MON_MonitorsDataSet()
	{
	}
	
	/// <summary>
	/// Returns with the DataSet still null when GetMonitors gives null, as this base class always
	/// does. The dataset must have StartDate, Frequency, Status, ID, Name and EndDate columns;
	/// MonitorDef is optional.
	/// </summary>
	[AlfaMethod("PresentationObjectHandler","OnGetData")]
	public virtual void OnGetData(AlfaPresentationDataSet anObject)
	{
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                // Get monitors of current person
                AlfaDataSet monitors = GetMonitors(anObject);
                if (monitors == null)
                    return;
                // The MonitorDef column is only rewritten and shown when the subclass query
                // included it.
                bool hasDef = monitors.Columns.Contains("MonitorDef");

                // Add extra columns
                monitors.AddColumn("NextExecutionDate", AlfaValueType.DateTime, false);
                monitors.AddColumn("IsActive", AlfaValueType.Boolean, false);

                // Fill new columns
                for (int row = 0; row < monitors.Count; row++)
                {
                    // Temporary variables
                    AlfaDataSetRow tRow = monitors[row];
                    DateTime start = monitors.GetDate(row, "StartDate");
                    string freq = monitors.GetString(row, "Frequency");
                    string status = monitors.GetString(row, "Status", false);

                    // Calculate new column values
                    bool active = (status == "Active" ? true : false);
                    // IsActive is true only for an exact "Active" status, the same string
                    // OnExecuteAction writes.
                    monitors.SetValue(tRow, "IsActive", active);
                    if (hasDef)
                    {
                        // The stored MonitorDef name is overwritten in place with its caption for
                        // display.
                        monitors.SetValue(tRow, "MonitorDef",
                            MonitorManager.GetMonitorCaption(Cntx, monitors.GetString(row, "MonitorDef")));
                    }
                    // Computed from each row's StartDate and Frequency by MonitorManager.
                    monitors.SetValue(tRow, "NextExecutionDate", MonitorManager.GetNextExecutionDate(start, freq));
                }

                // Initialize dataset info
                monitors.Info = new AlfaDataSetInfo();
                // Column indices are looked up by name because the appended columns and the
                // optional MonitorDef make positions depend on the subclass query; Status gets no
                // column info.
                monitors.Info.CreateColInfo(SolTr.Translate("ID"), monitors.GetColIndex("ID"), 8);
                monitors.Info.CreateColInfo(SolTr.Translate("Name"), monitors.GetColIndex("Name"), 25);
                monitors.Info.CreateColInfo(SolTr.Translate("Start Date"), monitors.GetColIndex("StartDate"), 12);
                monitors.Info.CreateColInfo(SolTr.Translate("End Date"), monitors.GetColIndex("EndDate"), 12);
                monitors.Info.CreateColInfo(SolTr.Translate("Frequency"), monitors.GetColIndex("Frequency"), 10);
                if (hasDef)
                    monitors.Info.CreateColInfo(SolTr.Translate("Monitor Type"), monitors.GetColIndex("MonitorDef"), 20);
                monitors.Info.CreateColInfo(SolTr.Translate("Next Execution Date"), monitors.GetColIndex("NextExecutionDate"), 12);
                monitors.Info.CreateColInfo(SolTr.Translate("Is Active"), monitors.GetColIndex("IsActive"), 8);

                // Return dataset
                ((PageableDataSetBasedPO)anObject).DataSet = monitors;
            }
            catch (Exception ex)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
            }
        }
	
	/// <summary>
	/// Returns null, so the base class lists nothing; subclasses override it with their own query.
	/// </summary>
	protected virtual AlfaDataSet GetMonitors(AlfaPresentationObject anObject)
	{
		return null;
	}
	
	[AlfaMethod("PresentationObjectHandler","OnCreateInstance")]
	public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
	{
            try
            {
                // The new monitor's reference from anInfo is passed to MonitorManager.
                MonitorManager.CreateMonitor(Cntx, anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
	
	[AlfaMethod("PresentationObjectHandler","OnExecuteAction")]
	public virtual void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
	{
            try
            {
                // Get selected monitors
                AlfaRefArray arr = ((AlfaPresentationObject)anObject).GetSelection();

                // Execute action
                if (anInfo.Name == "ActivateMonitors" || anInfo.Name == "DeactivateMonitors")
                {
                    // Any selected monitor is set to "Active" or "Inactive" by action name; other
                    // action names do nothing.
                    string status = "Inactive";
                    if (anInfo.Name == "ActivateMonitors")
                        status = "Active";
                    MonitorManager.SetMonitorStatus(Cntx, arr, status);
                }
            }
            catch (Exception ex)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
            }
	}
}
