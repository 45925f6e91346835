/*
 * Backs the metamodel update history view: it lists the records of ALFA_MMUPDATE_HISTORY and
 * handles actions on one entry. ShowSummary rebuilds the summary from the entry's update file and
 * then deletes that file. ShowLog shows the stored log. Restore queues a pending restore entry,
 * but only for aliases permitted on the master. Every action answers the user with a message.
 */
using System;
using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;
using System.IO;

namespace ZendeLin
{
	/// <summary>
	/// Design module
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class MMUpdateHistory_EditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Nothing needs preparing on entry.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}

		/// <summary>
		/// OnGetHistoryDataSet - loads the data for the historic table
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetHistoryDataSet(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaSql sql = new AlfaSql("ALFA_MMUPDATE_HISTORY", "NAME,DESCRIPTION,UPDATE_DATETIME,PERSON_NAME,PRODUCT_VERSION,STATE", "UPDATE_DATETIME");
				AlfaDataSet ds = Cntx.ModelSource.GetDataSet(sql);

				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("NAME"));
				ds.Info.CreateColInfo(Tr.Translate("Description"), ds.GetColIndex("DESCRIPTION"));
				AlfaDataSetColInfo info = ds.Info.CreateColInfo(Tr.Translate("Update time"), ds.GetColIndex("UPDATE_DATETIME"));
				// Joins the current culture's short date and long time patterns; for en-US this
				// gives "M/d/yyyy h:mm:ss tt".
				string ydmDateFormat = Cntx.ModelSource.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + Cntx.ModelSource.CurrentCulture.DateTimeFormat.LongTimePattern;
				info.ValueFormat = ydmDateFormat;
				ds.Info.CreateColInfo(Tr.Translate("Executor"), ds.GetColIndex("PERSON_NAME"));
				ds.Info.CreateColInfo(Tr.Translate("Product Version"), ds.GetColIndex("PRODUCT_VERSION"));
				ds.Info.CreateColInfo(Tr.Translate("Update Status"), ds.GetColIndex("STATE"));

				anObject.DataSet = ds;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}

		}
		/// <summary>
		/// OnExecuteAction - execute the logic for showing the log file of the update o for restoring the state of the database  
		/// </summary>
		[AlfaMethod("EditorHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string sAction = anInfo.Name;
				switch (sAction)
				{
					case "ShowSummary":
						// Anonymization and automated-translation entries have no summary, so the
						// handler only shows a message.
						if (AlfaAnonymizationManager.IsAnonymizeInstance(Cntx.ModelSource, anInfo.Reference) || AlfaTranslationManager.IsAutomatedTranslationsInstance(Cntx.ModelSource, anInfo.Reference))
						{
							anInfo.NextOperation = ButtonOperation.Message;
							anInfo.Message = Tr.Translate("No summary to show.");
						}
						else
						{
							AlfaMMUpdateHistoryInfo updateInfo = new AlfaMMUpdateHistoryInfo();
							// Reads the history record, parses its update file into an update
							// info, and deletes that file once the summary text is built.
							updateInfo.ReadFromDatabase(Cntx.ModelSource, anInfo.Reference, false, true);
							AlfaMMUpdateInfo info = AlfaMMUpdateManager.ReadUpdateFile(updateInfo.UpdateFile);
							string summary = info.GetMMSummary();
							if (File.Exists(updateInfo.UpdateFile))
							{
								File.Delete(updateInfo.UpdateFile);
							}
							anInfo.NextOperation = ButtonOperation.Message;
							anInfo.Message = summary;

						}
						break;
					case "ShowLog":
						AlfaMMUpdateHistoryInfo infoLog = new AlfaMMUpdateHistoryInfo();
						// The log text comes straight from the history record.
						infoLog.ReadFromDatabase(Cntx.ModelSource, anInfo.Reference, false, false);
						anInfo.NextOperation = ButtonOperation.Message;
						anInfo.Message = infoLog.UpdateLog;

						break;

					case "Restore":
						// Restore needs master database permission and is refused for
						// anonymization and automated-translation entries. Otherwise it only
						// creates a pending restore history entry.
						if (Cntx.ModelSource.Alias.MasterDatabasePermitted)
						{
							if (AlfaAnonymizationManager.IsAnonymizeInstance(Cntx.ModelSource, anInfo.Reference) || AlfaTranslationManager.IsAutomatedTranslationsInstance(Cntx.ModelSource, anInfo.Reference))
							{
								anInfo.NextOperation = ButtonOperation.Message;
								anInfo.Message = Tr.Translate("No data to restore."); ;
							}
							else
							{
								AlfaMMUpdateManager.CreateRestoreConfigHistoryEntry(Cntx.ModelSource, anInfo.Reference, AlfaMMUpdateHistoryInfo.State.Pending);
								anInfo.NextOperation = ButtonOperation.Message;
								anInfo.Message = Tr.Translate("Restore process will be executed asynchronously");
							}
						}
						else
						{
							anInfo.NextOperation = ButtonOperation.Message;
							anInfo.Message = Tr.Translate("You do not have the permissions needed to use the restore capability.");
						}
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Nothing happens on exit.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{

		}
	}
}
