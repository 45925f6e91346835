/*
 * Reads the data-quality rescan arguments from the job call, logs each one it finds, and passes
 * them to RescanDataQualityRulesBulk. The arguments are class, objectList (or object when
 * objectList is empty), ruleList, delta_update and disable_integrity. After the bulk rescan, the
 * job keeps the bulk job's temporary-table list. The work sits between StartLog/StartHartbeat and
 * EndHartbeat/EndLog/EndExecute, and any exception is logged and then rethrown as one generic
 * translated message.
 */
using System;
using AlfaCore;
using QuanoLix;
namespace ITPlanSolution
{
	public class RescanDataQualityRulesJob : AlfaServerExecutable
	{
		/// <summary>
		/// Replaced by the bulk job's list once RescanRules returns, so callers read it after
		/// Execute.
		/// </summary>
		public AlfaStrArray TmpTablesToRemove { get ; set ;} = new AlfaStrArray();
		public void Execute(RemoteProcedureCall aRPC)
		{
			BeginExecute(aRPC);
			try
			{
				StartLog();
				StartHartbeat(SolTr.Translate("Process is working..."));
				string aMessage = "";
				//Get Class name
				string className = arguments["class"];
				if (!string.IsNullOrEmpty(className))
				{
					aMessage = string.Format(SolTr.Translate("Specified Class: {0}."), className);
					WriteInfo(aMessage);
				}

				//Get Object
				string strObj = arguments["objectList"];
				// objectList wins over object. Parsing only checks the text: on failure an error
				// is written and the run goes on, and the raw string goes to the bulk job.
				if (!string.IsNullOrEmpty(strObj))
				{
					AlfaRefArray objectList = null;
					try
					{
						objectList = new AlfaRefArray(strObj);
					}
					catch (Exception)
					{
						aMessage = string.Format(SolTr.Translate(AlfaError.SOL_ADIF_OBJECTS_NOTVALID.GetDescription()), strObj);
						WriteError(aMessage);
					}

					aMessage = string.Format(SolTr.Translate("Specified Object: {0}."), strObj);
					WriteInfo(aMessage);
				}
				else
				{
					strObj = arguments["object"];
					if (!string.IsNullOrEmpty(strObj))
					{

						aMessage = string.Format(SolTr.Translate("Specified Object: {0}."), strObj);
						WriteInfo(aMessage);
					}
				}
				//Get rulelist
				AlfaRefArray ruleList = null;
				string strRule = arguments["ruleList"];
				// ruleList stays null when the argument is missing or cannot be parsed; the rescan
				// still runs with it.
				if (!string.IsNullOrEmpty(strRule))
				{
					try
					{
						ruleList = new AlfaRefArray(strRule);
					}
					catch (Exception)
					{
						aMessage = string.Format(
							AlfaCore.Tr.Translate(AlfaError.SOL_ADIF_RULE_LIST_OBJECTS_NOTVALID),
							strRule);
						WriteError(aMessage);
					}

					aMessage = string.Format(
						AlfaCore.Tr.Translate(AlfaLog.ADIF_SPECIFIED_RULELIST),
						strRule);
					WriteInfo(aMessage);
				}

				//Get deltaUpdate
				bool bDeltaUpdate = false;
				string deltaUpdate = arguments["delta_update"];
				if (!string.IsNullOrEmpty(deltaUpdate))
				{
					aMessage = string.Format(SolTr.Translate("Delta Update: {0}."), deltaUpdate);
					WriteInfo(aMessage);
					// The flag is left false when parsing fails: "TRUE" gives true, but "1" or
					// "yes" give false.
					bool.TryParse(deltaUpdate.ToLower(), out bDeltaUpdate);
				}

				//Get disable_integrity
				bool bDisableIntegrity = false;
				string sDisableIntegrity = arguments["disable_integrity"];
				if (!string.IsNullOrEmpty(sDisableIntegrity))
				{
					aMessage = string.Format("Disable Integrity: {0}.", sDisableIntegrity);
					WriteInfo(aMessage);
					bool.TryParse(sDisableIntegrity.ToLower(), out bDisableIntegrity);
				}

				// For a remote call, context log output goes to this job, so the bulk job's
				// messages land in this job's log.
				if (rpc.IsRemote)
				{
					Cntx.LogWriter = this;
				}
				var job = new RescanDataQualityRulesBulk(this, strObj, className);
				job.RescanRules( bDeltaUpdate, bDisableIntegrity, ruleList);
				TmpTablesToRemove = job.TmpTablesToRemove;
			}
			catch (Exception ex)
			{
				// The original exception is logged twice, then replaced so the caller sees only
				// the fixed message.
				LogHelper.WriteError(LogSubjects.Jobs, ex.Message, ex);
				WriteError(ex);
				throw new Exception(SolTr.Translate("Errors found during the execution of the 'RescanDataQualityRulesJob' job."));
			}
			finally
			{
				// Runs on success and on failure, closing the heartbeat and log before EndExecute.
				WriteInfo(SolTr.Translate("Finished"));
				EndHartbeat();
				EndLog();
				EndExecute();
			}
		}

	}
}
