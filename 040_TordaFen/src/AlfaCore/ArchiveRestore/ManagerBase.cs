using System;
using QuanoLix;

namespace AlfaCore.ArchiveRestore
{
	/// <summary>
	/// Common base of the database archive and restore managers: the model source and database
	/// worked on, the archive file, the audit options and the progress reporting shared by both.
	/// </summary>
	public abstract class ManagerBase
	{
		protected AlfaModelSource ms;
		protected AlfaDatabase db;
		protected string fileName = "";
		protected bool bAudit;
		protected bool bSqueezeAudit;
		protected bool bIgnoreCaseSensitivity;
		protected ProgressHook progressHook;

		/// <summary>Works on the model source and its database; audit is on when the model's audit is active (as the dialogs preset it).</summary>
		protected ManagerBase(AlfaModelSource aMS)
		{
			ms = aMS;
			db = aMS?.DB;
			bAudit = aMS != null && aMS.IsAuditActive;
		}

		/// <summary>Works on the database and the model source it is attached to.</summary>
		protected ManagerBase(AlfaDatabase aDB)
		{
			db = aDB;
			ms = aDB?.ModelSource;
			bAudit = ms != null && ms.IsAuditActive;
		}

		public AlfaModelSource ModelSource
		{
			get { return ms; }
		}

		public AlfaDatabase Database
		{
			get { return db; }
		}

		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		/// <summary>Whether the audit tables are archived or restored too.</summary>
		public bool Audit
		{
			get { return bAudit; }
			set { bAudit = value; }
		}

		/// <summary>Whether the audit tables are squeezed first (only with Audit).</summary>
		public bool SqueezeAudit
		{
			get { return bSqueezeAudit; }
			set { bSqueezeAudit = value; }
		}

		/// <summary>Whether a restore ignores a case-sensitivity mismatch between the archive and the target database.</summary>
		public bool IgnoreCaseSensitivity
		{
			get { return bIgnoreCaseSensitivity; }
			set { bIgnoreCaseSensitivity = value; }
		}

		/// <summary>Optional log that receives every progress message (command-line runs set it).</summary>
		public IAlfaLogWriter LogWriter { get; set; }

		/// <summary>Receives the progress; returning false asks the run to stop.</summary>
		public event ProgressHook ProgressHook
		{
			add { progressHook += value; }
			remove { progressHook -= value; }
		}

		/// <summary>Archives to or restores from aFileName; false when it failed or was stopped.</summary>
		public abstract bool Run(string aFileName);

		/// <summary>
		/// Writes the message to the log and hands it with the percentage to the progress hook.
		/// Returns false when the hook asks to stop (the callers stop on false, as the sub-archivers
		/// that take the same hook do).
		/// </summary>
		protected bool ReportProgress(int aPercent, string aMessage)
		{
			LogWriter?.WriteInfo(aMessage);
			if (progressHook == null)
				return true;
			return progressHook(new ProgressStatus(aMessage, aPercent));
		}

		/// <summary>Percentage done when item anIndex of aCount is reached (0 for an empty count).</summary>
		protected static int GetPercent(int anIndex, int aCount)
		{
			if (aCount <= 0)
				return 0;
			return Math.Max(0, Math.Min(100, anIndex * 100 / aCount));
		}

		/// <summary>The classes of the model that keep an audit table (Audit set and a table of their own).</summary>
		protected AlfaClassArray GetClassesWithAudit()
		{
			AlfaClassArray result = new AlfaClassArray();
			for (int i = 0; i < ms.Classes.Count; i++)
			{
				AlfaClass cls = ms.Classes[i];
				if (cls.Audit && cls.HasTable)
					result.Add(cls);
			}
			return result;
		}

		/// <summary>
		/// Squeezes the audit table of every audited class through the database's audit manager,
		/// reporting progress per class. False when stopped or when squeezing a table failed.
		/// </summary>
		protected bool SqueezeAuditTables()
		{
			AlfaClassArray classes = GetClassesWithAudit();
			string s = Tr.Translate("Squeeze audit...");
			for (int i = 0; i < classes.Count; i++)
			{
				if (!ReportProgress(GetPercent(i, classes.Count), s + " " + classes[i].Name))
					return false;
				try
				{
					db.AuditManager.SqueezeAuditTable(classes[i]);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
					return false;
				}
			}
			return true;
		}
	}
}
