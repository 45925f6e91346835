/*
 * Collects request and transaction counters for the server and reports them as a data set or as a
 * list of name/version pairs. BeginRequest and EndRequest bracket a request: the first counts
 * accesses and concurrency, and the second lowers concurrency and samples the process's memory and
 * thread count. RegisterTransaction adds each time to the overall totals, to a per-second slot and
 * to a per-operation item kept in a hashtable keyed by operation name. GetStatisticDataSet turns
 * all of this into rows and only works in debug mode. No locking is done inside the class.
 */
namespace AlfaCore
{
	using System;
	using QuanoLix;
	using System.Collections;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Security.Cryptography;

	[Serializable]
	public class AlfaServerStatistic
	{
		private int totalAccesses = 0;
		private int concurrent = 0;
		private int maxConcurrent = 0;
		private int totalConcurrent = 0;

		private int trCount = 0;
		private double trTotalTime = 0;
		private double trMaxTime = 0;

		private double memUsage = 0;
		private double maxMemUsage = 0;

		private int threadCount = 0;
		private int maxThreadCount = 0;

		private Hashtable items = new Hashtable();
		/// <summary>
		/// One slot per whole second of transaction time: slot n counts transactions lasting from n
		/// up to n+1 seconds and keeps the longest of them, so times of 30 seconds or more fall in
		/// no slot.
		/// </summary>
		private AlfaObjectArray trMaxTimes = new AlfaObjectArray(30);

		/// <summary>
		/// Fills all 30 slots up front so that RegisterTransaction can cast and update
		/// trMaxTimes[idx] without creating anything.
		/// </summary>
		internal AlfaServerStatistic()
		{
			// initialize the max time slots
			for (int i = 0; i < 30; i++)
				trMaxTimes.Add(new AlfaServerStatisticMaxTime());
		}

		internal void BeginRequest(AlfaModelSource aMS)
		{
			totalAccesses++;
			concurrent++;
			// Adds the concurrency level seen at each request start; dividing by totalAccesses
			// gives the average, e.g. three overlapping requests start at levels 1, 2 and 3, so
			// the total is 6 and the average is 2.
			totalConcurrent += concurrent;
			maxConcurrent = (int)(Math.Max(concurrent, maxConcurrent));
		}

		internal void RegisterTransaction(string anOp, double aTrTime)
		{
			trCount++;
			trTotalTime += aTrTime;
			trMaxTime = Math.Max(trMaxTime, aTrTime);

			// Truncating the time picks the slot, e.g. 2.7 goes to slot 2.
			int idx = (int)(Math.Floor(aTrTime));
			if (idx < trMaxTimes.Count)
			{
				var stat = ((AlfaServerStatisticMaxTime)(trMaxTimes[idx]));
				stat.count = stat.count + 1;
				stat.time = Math.Max(stat.time, aTrTime);
			}

			// The hashtable indexer gives null for an unknown key, so the first transaction of an
			// operation creates and stores its item.
			AlfaServerStatisticItem item = (AlfaServerStatisticItem)(items[anOp]);
			if (item == null)
			{
				item = new AlfaServerStatisticItem(anOp);
				items.Add(anOp, item);
			}
			item.trCount++;
			item.trTotalTime += aTrTime;
			item.trMaxTime = Math.Max(item.trMaxTime, aTrTime);
			item.trMinTime = Math.Min(item.trMinTime, aTrTime);
			item.lastAccess = System.DateTime.Now;
		}

		internal void EndRequest(AlfaModelSource aMS)
		{
			concurrent--;

			// memory
			Process proc = System.Diagnostics.Process.GetCurrentProcess();
			// Working set plus virtual memory size, in bytes, divided by 1048576 gives MiB, e.g.
			// 200 MiB plus 800 MiB reports 1000.
			memUsage = (double)((proc.WorkingSet64 + proc.VirtualMemorySize64)) / 1048576;

			maxMemUsage = Math.Max(memUsage, maxMemUsage);

			threadCount = proc.Threads.Count;
			maxThreadCount = Math.Max(threadCount, maxThreadCount);
		}

		public void Clear()
		{
			items.Clear();
			totalAccesses = 0;
			concurrent = 0;
			maxConcurrent = 0;
			totalConcurrent = 0;
			trCount = 0;
			trTotalTime = 0;
			trMaxTime = 0;
			memUsage = 0;
			maxMemUsage = 0;
			threadCount = 0;
			maxThreadCount = 0;
			trMaxTimes = new AlfaObjectArray(30);

		}


		public AlfaDataSet GetStatisticDataSet()
		{
			// Throws AlfaCoreException unless the runtime is in debug mode.
			if (!AlfaRunTimeEnv.DebugMode)
				throw new AlfaCoreException(Tr.Translate("To get statistics, the server must be started in debug mode."));

			AlfaDataSet ds = new AlfaDataSet();
			ds.AddColumn("Statistic", AlfaValueType.Text, false);
			ds.AddColumn("Value", AlfaValueType.Real, false);
			ds.AddColumn("Min", AlfaValueType.Real, false);
			ds.AddColumn("Max", AlfaValueType.Real, false);
			ds.AddColumn("Average", AlfaValueType.Real, false);
			ds.AddColumn("Last Access", AlfaValueType.Date, false);

			// Each row is added empty and then filled by column name at ds.Count - 1, the row just
			// added; columns that are not set stay empty, e.g. memory has no Min or Average.
			ds.CreateDefaultInfo();
			ds.AddEmptyRow();
			ds.PutValue(ds.Count - 1, "Statistic", "Memory Usage");
			ds.PutValue(ds.Count - 1, "Value", memUsage);
			ds.PutValue(ds.Count - 1, "Max", maxMemUsage);

			ds.AddEmptyRow();
			ds.PutValue(ds.Count - 1, "Statistic", "Threads");
			ds.PutValue(ds.Count - 1, "Value", threadCount);
			ds.PutValue(ds.Count - 1, "Max", maxThreadCount);

			ds.AddEmptyRow();
			ds.PutValue(ds.Count - 1, "Statistic", "Total Number of Accesses");
			ds.PutValue(ds.Count - 1, "Value", totalAccesses);

			ds.AddEmptyRow();
			ds.PutValue(ds.Count - 1, "Statistic", "Cuncurrent Access");
			ds.PutValue(ds.Count - 1, "Value", concurrent);
			ds.PutValue(ds.Count - 1, "Max", maxConcurrent);
			// Guards the division, since no request may have started yet.
			if (totalAccesses != 0)
			{
				double avg = (double)(totalConcurrent) / ((double)(totalAccesses));
				ds.PutValue(ds.Count - 1, "Average", avg);
			}

			ds.AddEmptyRow();
			ds.PutValue(ds.Count - 1, "Statistic", "Transactions Count");
			ds.PutValue(ds.Count - 1, "Value", trCount);

			ds.AddEmptyRow();
			ds.PutValue(ds.Count - 1, "Statistic", "Transaction Time");
			ds.PutValue(ds.Count - 1, "Max", trMaxTime);
			if (trCount != 0)
			{
				double avg = (double)(trTotalTime) / ((double)(trCount));
				ds.PutValue(ds.Count - 1, "Average", avg);
			}

			// Per-operation rows follow the fixed rows in hashtable enumeration order, which need
			// not match the order the operations were first seen.
			IDictionaryEnumerator e = items.GetEnumerator();
			while (e.MoveNext())
			{
				AlfaServerStatisticItem item = (AlfaServerStatisticItem)(e.Value);

				ds.AddEmptyRow();
				ds.PutValue(ds.Count - 1, "Statistic", item.operation);
				ds.PutValue(ds.Count - 1, "Value", item.trCount);
				ds.PutValue(ds.Count - 1, "Min", item.trMinTime);
				ds.PutValue(ds.Count - 1, "Max", item.trMaxTime);
				if (item.trCount != 0)
				{
					double avg = (double)(item.trTotalTime) / ((double)(item.trCount));
					ds.PutValue(ds.Count - 1, "Average", avg);
				}
				ds.PutValue(ds.Count - 1, "Last Access", item.lastAccess);
			}

			return ds;
		}

		/// <summary>
		/// Returns two-string arrays; a pair whose second entry is null is a section heading,
		/// followed by a Name/Version header pair and then the data pairs.
		/// </summary>
		public ArrayList GetAssociatedAssemblies()
		{
			ArrayList ret = new ArrayList();

			// system
			ret.Add(new string[2] { Tr.Translate("System"), null });
			ret.Add(new string[2] { Tr.Translate("Operating System"), Environment.OSVersion.ToString() });
			ret.Add(new string[2] { Tr.Translate("MS .NET Environment"), Environment.Version.ToString() });

			// loaded assemblies
			ret.Add(new string[2] { Tr.Translate("Loaded Assemblies"), null });
			ret.Add(new string[2] { Tr.Translate("Name"), Tr.Translate("Version") });

			AppDomain domain = AppDomain.CurrentDomain;
			Assembly[] assemblies = domain.GetAssemblies();
			foreach (Assembly ass in assemblies)
			{
				string[] parts = ass.ToString().Split(',');
				string assName = parts[0];
				string assVer = parts[1].Substring(parts[1].IndexOf("=") + 1);
				ret.Add(new string[2] { assName, assVer });
			}

			// assemblies in base directory
			ret.Add(new string[2] { Tr.Translate("Assemblies in base directory"), null });
			ret.Add(new string[2] { Tr.Translate("Name"), Tr.Translate("Version") });

			DirectoryInfo d = new DirectoryInfo(domain.BaseDirectory);
			foreach (FileInfo f in d.GetFiles("*.dll"))
			{
				string assName = f.Name;

				FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(f.FullName);
				// FileVersion is null when the file carries no version resource, so the translated
				// "n/a" is shown instead.
				string assVer = (fileVersionInfo.FileVersion == null) ? Tr.Translate("n/a") : fileVersionInfo.FileVersion;

				ret.Add(new string[2] { assName, assVer });
			}

			return ret;
		}
	}

	/// <summary>
	/// Running totals for one operation name, updated by RegisterTransaction and read by
	/// GetStatisticDataSet.
	/// </summary>
	public class AlfaServerStatisticItem
	{
		public string operation = "";

		public int trCount;
		public double trTotalTime;

		public double trMaxTime;
		/// <summary>
		/// Starts at 100, so Min only drops once a transaction faster than 100 is registered; if
		/// every time is 100 or more it stays 100.
		/// </summary>
		public double trMinTime = 100;
		/// <summary>
		/// Starts as the creation time and is overwritten by each registered transaction.
		/// </summary>
		public DateTime lastAccess = DateTime.Now;

		public AlfaServerStatisticItem(string anOperation)
		{
			operation = anOperation;
		}
	}

	/// <summary>
	/// One per-second slot: the number of transactions that fell into it and the longest of them.
	/// </summary>
	public class AlfaServerStatisticMaxTime
	{
		public int count;
		public double time;
	}
}
