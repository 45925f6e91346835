/*
 * Fills a week-by-hour matrix with every job schedule's wake-up events, one cell per event,
 * coloured by the state of its first event. Row 0 holds day headers and column 0 holds hour
 * labels.
 */
namespace Briritor.Extensions.Core.JobSchedule {
	#region Using
	using System;
	using System.Drawing;
	using QuanoLix;
	using AlfaCore;
	using PrideRen;
	using Briritor.Extensions.Core;
	using Briritor.Extensions.Helpers;
    using System.Collections.Generic;
	using AlfaCore.Events;

    #endregion

    [AlfaClass(AlfaClasses.ViewHandler)]
	public class JobScheduleCalendar:AlfaExecutable {
		#region Class methods.
		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnGetPresentationData)] 
		public void OnGetCalendarData(AlfaMatrix anObject)
		{
			// All job schedules are loaded because the ViewFilters object is left at its defaults.
			List<JobScheduleInfo> jobSchedules = new List<JobScheduleInfo>();
			//fetch all job schedules.
			ViewFilters vf = new ViewFilters();

			
			AlfaDataSet ds = JSDBQuery.GetJSReportDataSet(Cntx, vf);
			jobSchedules = ds.Tag as List<JobScheduleInfo>;

			// Eight columns, header plus seven days; 25 rows, header plus hours 0 to 23.
			anObject.MatrixSize = new System.Drawing.Size(8, 25);
			// Both navigation items are placed at cell 0,0 in the header column.
			AlfaMatrixItem it1 = anObject.CreateItem(0, 0, "<<");
			it1.StartCol = 0;
			it1.EndCol = 0;
			it1.Width = 50;		
			AlfaMatrixItem it2 = anObject.CreateItem(0, 0, ">>");
			it2.StartCol = 0;
			it2.EndCol = 0;
			it2.Width = 50;
			for(int i = 1; i <= 24; i++)
			{
				// Row i is labelled with hour i-1, so row 1 shows 0 and row 24 shows 23.
				AlfaMatrixItem item = anObject.CreateItem(i, 0, (i - 1).ToString());
				item.StartCol = 0;
				item.EndCol = 0;
			}

			for(int j = 1; j <= 7; j++)
			{
				// Column j is named after DayOfWeek j-1, so column 1 is Sunday and column 7 is
				// Saturday.
				AlfaMatrixItem item = anObject.CreateItem(0, j, Enum.GetName(typeof(DayOfWeek), j - 1));
				item.StartCol = j;
				item.EndCol = j;
				item.BColor = Color.LightSkyBlue;
				item.ItemRect = System.Drawing.Rectangle.Empty;
			}
			foreach(JobScheduleInfo jobSch in jobSchedules)
			{
				foreach(JSWakeUpEventInfo wkUE in jobSch.WkEvents)
				{
					// Shift by one because row 0 holds the day headers.
					int hour = wkUE.START_TIME.Hour + 1;
					// DayOfWeek counts from Sunday as 0, so adding one matches the header columns;
					// for example a Wednesday 14:30 wake-up lands in row 15, column 4.
					int dayOfWeek = (int)wkUE.START_TIME.DayOfWeek;
					dayOfWeek++;
					AlfaMatrixItem item = null;
					item = anObject.CreateItem(hour, dayOfWeek, jobSch.JSReference);
					item.StartCol = dayOfWeek;
					item.EndCol = dayOfWeek;
					// Finished is green, an error state is red, anything else or no event at all
					// is gray.
					if(wkUE.Events.Count > 0)
					{
						if(wkUE.Events[0].STATE == EventStates.FINISHED)
							item.BColor = System.Drawing.Color.Green;
						else if(JSUtility.IsErrorState(wkUE.Events[0].STATE))
							item.BColor = System.Drawing.Color.Red;
						else item.BColor = System.Drawing.Color.Gray;
					}
					else
						item.BColor = System.Drawing.Color.Gray;
				}
			}
		}



		#endregion

	}
}
