/*
 * Tracks changes to model objects in both directions through the ALFA_MMCHANGES_LOG table. The
 * static LogObjectChanged and LogObjectDeleted calls raise a static event that Start wires to the
 * running tracker, which queues one entry per call. SaveMMChangesTracking makes that tracker
 * insert the queued entries in one transaction on the model source's connection. A timer polls the
 * log every three seconds over a separate connection and raises MMChanged with the number of rows
 * other users wrote since the last poll. Stop closes that connection and unhooks the static
 * events, so the static calls do nothing before Start or after Stop.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using QuanoLix;
using AlfaCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace AlfaCore
{
	public class AlfaMMChangesTracker
	{
		protected AlfaModelSource ms;
		/// <summary>
		/// Own connection for polling, opened by Start and closed by Stop; while it is null,
		/// OnCheckChanges returns at once.
		/// </summary>
		protected AlfaDatabase trackerDB;
		protected Timer timer;
		protected DateTime startTime = DateTime.MinValue;
		/// <summary>
		/// Database timestamp of the last poll, taken from the same clock that stamps ACTION_TIME
		/// in SaveIntoDatabase; only log rows with a later ACTION_TIME are counted.
		/// </summary>
		protected DateTime lastCheck = DateTime.MinValue;
		
		/// <summary>
		/// Entries queued by OnLocalMMChanges and not yet saved. The list has its own lock, so
		/// queuing does not wait on a poll that holds LockObject.
		/// </summary>
		protected List<AlfaMMChangesEntry> entries = new List<AlfaMMChangesEntry>();

		public event EventHandler<AlfaMMChangesEventArgs> MMChanged;
		/// <summary>
		/// Static so the static logging methods can reach an instance. Start assigns the handler
		/// rather than adding it, so only the last started tracker receives the calls.
		/// </summary>
		protected static event EventHandler<AlfaMMChangesEventArgs> LocalMMChanged;
		protected static event EventHandler LocalMMSaved;

		private readonly object LockObject = new object();

		public AlfaMMChangesTracker(AlfaModelSource ms)
		{
			this.ms = ms;
		}

		public DateTime StartTime
		{
			set	{ startTime = value; }
			get	{ return startTime; } 
		}

		/// <summary>
		/// Logs and returns false instead of throwing when the connection or the timestamp query
		/// fails. Without a row from ALFA_MMINFO, lastCheck stays at DateTime.MinValue, so the
		/// first poll counts every log row not written by the current user.
		/// </summary>
		public bool Start()
		{
			lock (LockObject)
			{
				try
				{
					string uniqueApplicationID = ms.ServiceProvider.GetRequiredService<IApplicationUniqueIDProvider>().ApplicationUniqueID;
					trackerDB = AlfaDatabase.CreateDatabaseObject(ms.Alias, uniqueApplicationID);
					trackerDB.OpenBriritorConnection(false);

					string sql = "SELECT ALFA_SYSTIMESTAMP \"CD\" FROM ALFA_MMINFO";
						
					AlfaDataSet ds = trackerDB.GetDataSet(sql);
					if (!AlfaDataSet.IsNullOrEmpty(ds))
					{
						lastCheck = ds.GetDate(0, "CD");
						startTime = lastCheck;
					}

					// The timer starts inside LockObject and the callback takes the same lock, so
					// the first poll waits until Start has hooked the static events.
					StartTimer();
					
					LocalMMChanged = OnLocalMMChanges;
					LocalMMSaved = OnLocalMMSaved;
					return true;
				}
				catch( Exception ex )
				{
					LogHelper.WriteDebug( LogSubjects.Core, ex.Message, ex );
					return false;
				}
			}
		}

		/// <summary>
		/// Resets lastCheck and drops queued entries that were never saved. It clears the static
		/// events even when another tracker was started later.
		/// </summary>
		public void Stop()
		{
			lock (LockObject)
			{
				try
				{
					StopTimer();

					if (trackerDB != null)
					{
						trackerDB.Close();
						trackerDB = null;
					}
					lastCheck = DateTime.MinValue;

					LocalMMChanged = null;
					LocalMMSaved = null;
					entries.Clear();
				}
				catch( Exception ex )
				{
					LogHelper.WriteDebug( LogSubjects.Core, ex.Message, ex );
				}
			}
		}

		private void StartTimer()
		{
			// Milliseconds, used as both first delay and period. OnCheckChanges disposes the timer
			// when it begins and creates a new one when it ends, so the next poll comes three
			// seconds after the previous one finished and polls never overlap.
			int interval = 3000;

			var timerDelegate = new TimerCallback(OnCheckChanges);
			timer = new Timer(timerDelegate, null, interval, interval);
		}

		private void StopTimer() 
		{
			if( timer != null )
			{
				timer.Dispose();
				timer = null;
			}
		}

		public void OnCheckChanges(object args)
		{
			try
			{
				lock(LockObject)
				{
					if (trackerDB == null)
						return;

					StopTimer();

					StringBuilder sb = new StringBuilder();
					// COUNT without GROUP BY returns one row even when nothing changed, so
					// lastCheck moves forward on every poll. The USER_NAME filter leaves out this
					// user's own saves and is omitted when the user name is blank.
					sb.AppendLine("SELECT COUNT(ACTION_TIME) \"COUNT\", ALFA_SYSTIMESTAMP \"CD\"");
					sb.AppendLine("FROM ALFA_MMCHANGES_LOG");
					sb.AppendLine("WHERE ACTION_TIME > " + AlfaSql.GetDateTimeSql(lastCheck, trackerDB.DriverType));
					if( !string.IsNullOrWhiteSpace(ms.User.Name) )
						sb.AppendLine( "AND USER_NAME != '" + AlfaSql.GetSqlString(ms.User.Name) + "'");

					string sql = sb.ToString();
					AlfaDataSet ds = trackerDB.GetDataSet(sql);

					if( !AlfaDataSet.IsNullOrEmpty(ds) )
					{
						lastCheck = ds.GetDate(0, "CD");
						int count = ds.GetInt(0, "COUNT");
						// Fires only when at least one newer row exists and a handler is attached;
						// handlers run on the timer thread while LockObject is held.
						if( count > 0 && MMChanged != null )
						{
							AlfaMMChangesEventArgs args2 = new AlfaMMChangesEventArgs( AlfaMMChangesEventTypes.MM_CHANGED, count );
							MMChanged( this, args2 );
						}
					}

					StartTimer();
				}
			}
			catch( Exception ex )
			{
				LogHelper.WriteDebug( LogSubjects.Core, ex.Message, ex );
			}
		}

		protected void OnLocalMMChanges(object e, AlfaMMChangesEventArgs args)
		{
			lock (entries)
			{
				entries.Add(args.Entry);	
			}
		}

		protected void OnLocalMMSaved(object e, EventArgs args)
		{
			SaveIntoDatabase();
		}

		/// <summary>
		/// Returns without doing anything when the alias has tracking turned off, and throws
		/// AlfaCoreException when the timestamp query returns no row. Every entry in one save gets
		/// the same ACTION_TIME and the current user's name, so all of them fall on the same side
		/// of another client's lastCheck.
		/// </summary>
		public void SaveIntoDatabase()
		{
			if (!ms.Alias.TrackMMChanges)
				return;
			string sql = "SELECT ALFA_SYSTIMESTAMP \"CD\" FROM ALFA_MMINFO";
			AlfaDataSet ds = ms.DB.GetDataSet(sql);

			if( AlfaDataSet.IsNullOrEmpty(ds) )
				throw new AlfaCoreException( Tr.Translate("Cannot track MM changes: query failed") );
					
			DateTime actionTime = ds.GetDate(0, "CD");
			string user = ms.User.Name;

			List<AlfaMMChangesEntry> pending;
			lock (entries)
			{
				// Copying under the lock lets other threads keep queuing while the inserts run.
				pending = new List<AlfaMMChangesEntry>(entries);
			}

			ms.DB.StartTransactionInternal();
			bool success = false;
			try
			{
				for (int i = 0; i < pending.Count; i++)
				{
					AlfaMMChangesEntry entry = pending[i];
					StringBuilder sb = new StringBuilder();
					sb.AppendLine("INSERT INTO ALFA_MMCHANGES_LOG");
					sb.AppendLine("(ACTION_TIME, ACTION, USER_NAME, OBJECT_TYPE, OBJECT_NAME)");
					sb.AppendLine("VALUES(" + AlfaSql.GetDateTimeSql(actionTime, ms.DB.DriverType) + ", '" + entry.Action.ToString() + "', '" 
						+ AlfaSql.GetSqlString(user) + "', '" + entry.DefType + "', '" + AlfaSql.GetSqlString(entry.Name) + "')");
					sql = sb.ToString();

					ms.DB.ExecuteSql(sql);
				}
				success = true;
			}
			finally
			{
				ms.DB.EndTransactionInternal(success);
				if (success)
				{
					lock (entries)
					{
						// Removes only the copied entries from the front. If 3 were copied and 2
						// were queued meanwhile, the 2 new ones stay. Math.Min covers a Stop that
						// emptied the list in between. On failure nothing is removed, so the next
						// save retries all entries.
						entries.RemoveRange(0, Math.Min(pending.Count, entries.Count));
					}
				}
			}
		}

		public static void LogObjectChanged(IDefAttributes anObj)
		{
			if (LocalMMChanged != null)
			{
				AlfaMMChangesEventArgs args = new AlfaMMChangesEventArgs(AlfaMMChangesEventTypes.MM_CHANGED, 1);
				string defType = DefTypes.GetDefType(anObj);
				args.Entry = new AlfaMMChangesEntry(anObj, defType);

				// An object whose Reference is still empty is logged as Created; any other object
				// is logged as Changed.
				if (anObj.Reference.IsEmpty)
					args.Entry.Action = AlfaMMChangesEntry.Actions.Created;
				else
					args.Entry.Action = AlfaMMChangesEntry.Actions.Changed;

				LocalMMChanged(null, args);
			}
		}

		public static void LogObjectDeleted(IDefAttributes anObj)
		{
			if (LocalMMChanged != null)
			{
				AlfaMMChangesEventArgs args = new AlfaMMChangesEventArgs(AlfaMMChangesEventTypes.MM_CHANGED, 1);
				string defType = DefTypes.GetDefType(anObj);
				args.Entry = new AlfaMMChangesEntry(anObj, defType);
				args.Entry.Action = AlfaMMChangesEntry.Actions.Deleted;
				
				LocalMMChanged(null, args);
			}
		}

		/// <summary>
		/// Makes the started tracker write its queued entries; exceptions from SaveIntoDatabase
		/// reach the caller.
		/// </summary>
		public static void SaveMMChangesTracking()
		{
			if (LocalMMSaved != null)
			{
				EventArgs args = new EventArgs();
				LocalMMSaved(null, args);
			}
		}

	}
		

	/// <summary>
	/// Carries either a poll result, with Count as the number of new log rows, or one queued local
	/// change in Entry with Count set to 1.
	/// </summary>
	public class AlfaMMChangesEventArgs : EventArgs
	{
		private AlfaMMChangesEventTypes type;
		private int count;
		private DateTime checkTime = DateTime.MinValue;
		private string message = "";
		private AlfaMMChangesEntry entry;

		public AlfaMMChangesEventArgs(AlfaMMChangesEventTypes aType, int iCount)
		{
			type = aType;
			count = iCount;
		}
		public AlfaMMChangesEventTypes Type
		{
			get { return type; }
		}

		public AlfaMMChangesEntry Entry
		{
			set	{ entry = value; }
			get	{ return entry; }
		}

		public DateTime CheckTime
		{
			set	{ checkTime = value; }
			get	{ return checkTime; }
		}

		public int Count
		{
			set	{ count = value; }
			get	{ return count; }
		}

		public string Message
		{
			set	{ message = value; }
			get	{ return message; }

		}
	}

	/// <summary>
	/// One queued change: the object details kept by the base class plus the action. Action stays
	/// Undefined until it is set, because Undefined is the enum's first member.
	/// </summary>
	public class AlfaMMChangesEntry : DefAttributesInfo
	{
		public enum Actions {Undefined, Created, Changed, Deleted};

		private Actions action;

		public AlfaMMChangesEntry(IDefAttributes obj, string aType) : base(obj, aType)
		{
		}


		public Actions Action
		{
			set	{ action = value; }
			get	{ return action; }
		}

	}
}
