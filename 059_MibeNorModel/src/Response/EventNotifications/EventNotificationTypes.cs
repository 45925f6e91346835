/*
 * Lists event notification categories with explicit, non-contiguous numeric values. Each member
 * carries a DescriptionAttribute holding a display label, and All is zero, the enum's default.
 */
using System.ComponentModel;

namespace MibeNor.Model.Response.EventNotifications
{
	public enum EventNotificationTypes
	{
		[Description("All")]
		All = 0,
		[Description("Data Capture")]
		DataCapture = 10,
		[Description("Workflow")]
		Workflow = 20,
		[Description("ADIF")]
		ADIF = 70,
		[Description("Job Schedule")]
		JobSchedule = 80,
		[Description("Content Repository")]
		ContentRepo = 90,
		[Description("Tasks")]
		WFS_TASK_CHANGED = 91,
		[Description("Debug")]
		Debug = 92,
	}
}
