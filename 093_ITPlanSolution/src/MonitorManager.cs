/*
 * Static helpers for monitors and the object copies attached to them. They set default values on
 * new monitors and delete MonitorObjectCopy or MonitorDateReview records by monitor. They also set
 * review dates on copies, either for a list of copies or for a given object, and find a person's
 * inactivity monitors. GetNextExecutionDate and GetPrevExecutionDate compute schedule dates from a
 * start date for the Daily, Weekly and Monthly frequencies.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class MonitorType
	{
		public static readonly string Activity 	= "Activity";
		public static readonly string Inactivity = "Inactivity";
	}
	public class MonitorManager
	{
		public static readonly string InactivityTestProperties = "CREATION_DATE,LAST_UPDATE";
		
		
		/// <summary>
		/// New monitors run weekly from today for one year. The current person, if one is found,
		/// becomes both owner and listener.
		/// </summary>
		public static void CreateMonitor(IAlfaContext aCntx, AlfaReference aRef)
		{
			aCntx.PutValue(aRef, "ExecutionMode", "regular");
			aCntx.PutValue(aRef, "Status", "Active");
			aCntx.PutValue(aRef, "StartDate", DateTime.Today);
			aCntx.PutValue(aRef, "EndDate", DateTime.Today.AddYears(1));
			aCntx.PutValue(aRef, "Frequency", "Weekly");

			AlfaReference person = PersonManager.GetCurrentPerson(aCntx);

			if(!person.IsEmpty)
			{
				aCntx.AddRelation(aRef, "Owner", person);
				aCntx.AddRelation(aRef, "Listeners", person);
			}
		}

		/// <summary>
		/// Only the mode and status are set; there are no dates, no frequency and no owner.
		/// </summary>
		public static void CreateSystemMonitor(IAlfaContext aCntx, AlfaReference aRef)
		{
			aCntx.PutValue(aRef, "ExecutionMode", "regular");
			aCntx.PutValue(aRef, "Status", "Active");
		}

		/// <summary>
		/// Removes the monitor's object copies but not the monitor itself.
		/// </summary>
		public static void DeleteMonitor(IAlfaContext aCntx, AlfaReference aMonitor)
		{
			AlfaDeleteSql deleteSql = new AlfaDeleteSql("MonitorObjectCopy");
			deleteSql.Where = "Monitor CONTAINS '" + aMonitor.ToString() + "'";
			aCntx.ModelSource.ExecuteCommandSql(deleteSql);
		}

		public static void DeleteMonitorObjectCopy(IAlfaContext aCntx, AlfaReference mocRef)
		{
			aCntx.DeleteInstance(mocRef);
		}	

		public static void DeleteMonitorDateReview(IAlfaContext aCntx, AlfaReference aMonitor)
		{
			AlfaDeleteSql deleteSql = new AlfaDeleteSql("MonitorDateReview");
			deleteSql.Where = "Monitor CONTAINS '" + aMonitor.ToString() + "'";
			aCntx.ModelSource.ExecuteCommandSql(deleteSql);
		}

		public static AlfaInstance	CreateMonitorObjectCopyInstance(IAlfaContext aCntx, AlfaReference aMonitor, AlfaReference anObjRef)
		{
			AlfaInstance mocInstance = aCntx.CreateInstance("MonitorObjectCopy");
			
			aCntx.AddRelation(mocInstance.Reference, "Monitor", aMonitor);
			aCntx.AddRelation(mocInstance.Reference, "Object", anObjRef);
			
			return mocInstance;
		}


		public static void SetMonitorStatus(IAlfaContext aCntx, AlfaRefArray refs, string aStatus)
		{
			if(refs.Count == 0) 
				return;

			string className = aCntx.GetClassName(refs[0]);
			// The class name comes from the first reference, so all references are updated as that
			// class. Single quotes in the status are doubled, and a null status becomes empty.
			string update = "Status = '" + (aStatus ?? "").Replace("'", "''") + "'";

			// update monitors
			aCntx.ModelSource.ExecuteUpdateSql(className, refs, update);
		}

		public static void SetMonitorObjectCopyReviewDate(IAlfaContext aCntx, AlfaRefArray mocRefs, DateTime aDate)
		{
			if(mocRefs.Count == 0) 
				return;

			string className = "MonitorObjectCopy";
			string update = "ReviewDate = ";
			// DateTime.MinValue clears the review date by writing NULL.
			if(aDate == DateTime.MinValue)
				update += "NULL";
			else
				update +=  "'" + aCntx.GetDateSqlString(aDate) + "'";

			// create for each from the list an individual update
			for(int i=0; i<mocRefs.Count; i++)
			{
				AlfaObjectUpdateSql updateSql = new AlfaObjectUpdateSql(className, mocRefs[i]);
				updateSql.Update = update;
			
				aCntx.ModelSource.ExecuteCommandSql(updateSql);
			}
		}	

		public static AlfaRefArray GetInactivityMonitors(IAlfaContext aCntx, AlfaReference aPersonRef)
		{
			// Returns an empty array when no person is given.
			if(aPersonRef.IsEmpty) 
				return new AlfaRefArray();

			// get monitors that relate the given person
			AlfaSql sql = new AlfaSql("ObjectInactivityMonitor", "", "");
			sql.Where = "Owner CONTAINS " + aPersonRef.ToSqlString();

			return aCntx.GetDataSet(sql).GetRowsReferences();
		}

		public static int SetObjectReviewDate(IAlfaContext aCntx, AlfaReference anObjRef, AlfaReference aPersonRef, DateTime aDate)
		{
			// With edit rights on the object, every copy of it that belongs to an inactivity
			// monitor is updated. Without them, only copies whose monitor is owned by the given
			// person are updated. Returns the number of copies updated, or 0 when none match.
			bool bEdit = new AlfaInstanceAccessor(aCntx.ModelSource).CanEditInstance(anObjRef);

			AlfaSql sql = null;;
			if(!bEdit)
			{
				// if not editable, I can only change the monitors of which I am the owner
				sql = new AlfaSql("MonitorObjectCopy", "", "");
				sql.Join = "INNERJOIN ObjectInactivityMonitor ON MonitorObjectCopy.Monitor = ObjectInactivityMonitor.REFSTR";
				sql.Where = "(AND ObjectInactivityMonitor.Owner = " + aPersonRef.ToSqlString() + "MonitorObjectCopy.Object = " + anObjRef.ToSqlString() + ")";
			}
			else
			{
				sql = new AlfaSql("MonitorObjectCopy", "", "");
				sql.Join = "INNERJOIN ObjectInactivityMonitor ON MonitorObjectCopy.Monitor = ObjectInactivityMonitor.REFSTR";
				sql.Where = "MonitorObjectCopy.Object = " + anObjRef.ToSqlString();
			}

			AlfaRefArray mocRefs = aCntx.GetDataSet(sql).GetRowsReferences();

			if(mocRefs.Count == 0)
				return 0;

			SetMonitorObjectCopyReviewDate(aCntx, mocRefs, aDate);

			return mocRefs.Count;
		}

		public static string GetMonitorCaption(IAlfaContext aCntx, string aMonitorName)
		{
			// Falls back to the monitor name when no definition exists.
			AlfaStateMonitorDef doDef = aCntx.ModelSource.ViewManager.GetMonitorDef(aMonitorName);
			if (doDef == null)
				return aMonitorName;

			return Tr.TranslateMM(doDef.Caption);
		}
		/// <summary>
		/// Returns the start date while it lies in the future, and DateTime.MinValue for an unknown
		/// frequency.
		/// </summary>
		public static DateTime GetNextExecutionDate(DateTime aStartDate, string aFrequency)
		{
			DateTime today	= DateTime.Today;
			TimeSpan ts = today - aStartDate;

			if(ts.Days < 0)
				return aStartDate;

			if(aFrequency == "Daily")
				return today;

			if(aFrequency == "Weekly")
			{
				// A whole number of weeks since the start makes today a run day. Otherwise the
				// next multiple of seven days follows, e.g. 10 days elapsed gives the start plus
				// 14 days.
				int currentWeek = ts.Days / 7;
				if(ts.Days % 7 == 0)
					return today; // It's reporting day

				return aStartDate.AddDays((currentWeek+1)*7);
			}
			else
			if(aFrequency == "Monthly")
			{
				// Moves to the current month and uses the start day, clamped to that month's
				// length. Once today is past that day, the next month is used with the day clamped
				// again. E.g. a start on day 31 and today on day 10 of a 30-day month give day 30
				// of this month.
				int nmonths = (today.Year - aStartDate.Year) * 12 + (today.Month - aStartDate.Month);
				DateTime start = new DateTime(aStartDate.Year, aStartDate.Month, 1);
				DateTime next = start.AddMonths(nmonths);
				int ndays = DateTime.DaysInMonth(next.Year, next.Month);
				int day = aStartDate.Day;
				if(aStartDate.Day > ndays)
					day = ndays;
				if(today.Day > day)
				{
					next = next.AddMonths(1);
					ndays = DateTime.DaysInMonth(next.Year, next.Month);
					day = aStartDate.Day;
					if(aStartDate.Day > ndays)
						day = ndays;
				}
				return new DateTime(next.Year, next.Month, day);
			}
			return DateTime.MinValue;
		}
		/// <summary>
		/// Steps one period back from the execution date; for Monthly it uses the start day clamped
		/// to the previous month. The result is never earlier than the start date, and an unknown
		/// frequency returns the start date.
		/// </summary>
		public static DateTime GetPrevExecutionDate(DateTime aStartDate, DateTime anExecutionDate, string aFrequency)
		{
			DateTime prev = aStartDate;
			if (aFrequency == "Daily")
				prev = anExecutionDate.AddDays(-1);
			else if (aFrequency == "Weekly")
				prev = anExecutionDate.AddDays(-7);
			if (aFrequency == "Monthly")
			{
				DateTime start = new DateTime(anExecutionDate.Year, anExecutionDate.Month, 1);
				DateTime m = start.AddMonths(-1);
				int ndays = DateTime.DaysInMonth(m.Year, m.Month);
				int day = aStartDate.Day;
				if (aStartDate.Day > ndays)
					day = ndays;
				prev = new DateTime(m.Year, m.Month, day);
			}
			if (prev < aStartDate)
				prev = aStartDate;
			return prev;
		}
	}
}
