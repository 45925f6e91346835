/*
 * Rebuilds full-text search indexes for one named search group, or for all groups when no name is
 * given. It can temporarily switch the data culture for the run. A static lock allows one run at a
 * time in the process. The private Execute returns the exit code: 1 when the language is refused,
 * otherwise 0. Groups of type "Sql" get one index; other groups get one index per object listed
 * for them in ALFA_TEXTSEARCH.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions; 

using QuanoLix; 
using AlfaCore;

namespace ITPlanSolution
{
	public class FullTextSearchUtil : AlfaCore.AlfaServerExecutable
	{
		/// <summary>
		/// Static, so it is shared by all instances of the job in the process.
		/// </summary>
		static readonly object lockObj = new object();

		public void Execute(AlfaCore.RemoteProcedureCall aRPC)
		{
			BeginExecute(aRPC);
			lock(lockObj)
			{
				try
				{
					this.StartLog();
					this.StartHartbeat(AlfaCore.Tr.Translate("Process is working..."));
					rpc.ExitCode = this.Execute();
				}
				catch (Exception ex)
				{
					this.WriteError(ex);
				}
				finally
				{
					this.EndHartbeat();
					this.EndLog();
					this.EndExecute();
				}
			}
		}

		private int Execute()
		{
			this.ms.SearchManager.Init(this.ms, true);
			AlfaSearchManager lSearchManager = this.ms.SearchManager;

			string sName = this.arguments["searchGroupName"];
			string sLanguage = this.arguments["language"];

			int iDataCulture = this.ms.DataCulture;

			// The literal "NULL" is treated like a missing argument, as it is for the group name
			// below.
			if (sLanguage == null || sLanguage == "NULL")
				sLanguage = "";

			if (!string.IsNullOrEmpty(sLanguage))
			{
				int iLanguage = 0;
				bool bDataCultureFound = false;
				try
				{					
					// The language is a numeric culture id. It is accepted only if it is the base
					// culture of a configured culture that is the default or has instance
					// translations. Parse and culture errors are swallowed and leave the flag
					// false, which returns 1.
					int.TryParse(sLanguage, out iLanguage);

					System.Globalization.CultureInfo lLanguage = System.Globalization.CultureInfo.GetCultureInfo(iLanguage);

					for (int j = 0; j < this.ms.MultiCultureManager.MMCultures.Count; j++)
					{
						if (iLanguage == this.ms.MultiCultureManager.MMCultures[j].BaseCulture)
						{
							if (this.ms.MultiCultureManager.MMCultures[j].IsDefault || this.ms.MultiCultureManager.MMCultures[j].IsInstTrans)
							{
								bDataCultureFound = true;
								break;
							}
						}
					}

				}
				catch (Exception)
				{

				}

				if (!bDataCultureFound)
				{
					WriteError(string.Format(AlfaCore.Tr.Translate("Language not allowed {0}. Data Culture cannot be changed."), sLanguage));
					return 1;
				}
				
				// The value returned here is passed back to SetDataCulture after indexing.
				iDataCulture = this.ms.SetDataCulture(iLanguage);			
			}

			if (sName == null || sName == "NULL")
				sName = "";

			AlfaStrArray lSearchGroupNames = lSearchManager.GetSearchGroupNames();
			for (int i = 0; i < lSearchGroupNames.Count; i++)
			{
				string lSearchGroupName = lSearchGroupNames[i];

				if (sName == "" || sName == lSearchGroupName)
				{
					SearchGroup lGroup = lSearchManager.GetSearchGroup(lSearchGroupName);
					try
					{
						// Only "Sql" groups are indexed as a whole; other types are indexed once
						// per listed object.
						if (lGroup.Type == "Sql")
						{
							DateTime iStartTime = DateTime.Now;
							lSearchManager.CreateGroupIndex(this.ms, lSearchGroupName);
							DateTime iStopTime = DateTime.Now;
							TimeSpan ts = iStopTime.Subtract(iStartTime);
							if (!string.IsNullOrEmpty(sLanguage))
							{
								WriteInfo(string.Format(AlfaCore.Tr.Translate("Index for '{0}' has been created. Language '{2}'. Time required {1}."), lSearchGroupName, ts, sLanguage));
							}
							else
							{
								WriteInfo(string.Format(AlfaCore.Tr.Translate("Index for '{0}' has been created. Time required {1}."), lSearchGroupName, ts));
							}
						}
						else
						{
							AlfaSql lSql = new AlfaSql("ALFA_TEXTSEARCH", "NAME,OBJECT,TYPE", "NAME");

							// Selects the objects of this group; the name is quoted with single
							// quotes doubled.
							lSql.Where = "(AND TYPE not like 'Sql' NAME = '" + (lSearchGroupName ?? "").Replace("'", "''") + "')";

							AlfaDataSet lInstances = this.ms.GetDataSet(lSql);
							for (int j = 0; j < lInstances.Count; j++)
							{
								AlfaReference iObject = lInstances.GetReference(j, "OBJECT");

								DateTime iStartTime = DateTime.Now;
								lSearchManager.CreateGroupIndex(this.ms, lSearchGroupName, iObject);
								DateTime iStopTime = DateTime.Now;
								TimeSpan ts = iStopTime.Subtract(iStartTime);
								string sTrace = "";
								if (!string.IsNullOrEmpty(sLanguage))
								{
									sTrace = string.Format(AlfaCore.Tr.Translate("Index for '{0}-{1}' has been created. Language '{3}'. Time required {2}."), lSearchGroupName, iObject, ts, sLanguage);
								}
								else
								{
									sTrace = string.Format(AlfaCore.Tr.Translate("Index for '{0}-{1}' has been created. Time required {2}."), lSearchGroupName, iObject, ts);
								}
								WriteInfo(sTrace);
							}
						}
					}
					catch (Exception ex)
					{
						// A failure in one group is logged as a warning, the next group is
						// processed, and the run still returns 0.
						WriteWarning(ex.Message);
					}
				}
			}		
			
			// Restores the culture only when a language switched it above.
			if (!string.IsNullOrEmpty(sLanguage))
			{
				this.ms.SetDataCulture(iDataCulture);
			}

            return 0;
		}
	}
}
