/*
 * Finds the view configuration entries that hang under deleted repository items and raises an
 * event listing them, or runs the job that rescans content areas for a given object list. The
 * static method queries ALFA_VIEW_CONFIG and registers the event only when that query finds
 * matching rows. Execute wraps its work in BeginExecute, StartLog and a heartbeat, and a finally
 * block always closes all three. In between, it parses the argument, hands the resulting array to
 * RescanContentAreasBulk and keeps that object's temporary table list.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using System.Data;


namespace ITPlanSolution
{
    public class RescanContentAreasJob : AlfaCore.AlfaServerExecutable
    {
        public static String RescanContentAreasAfterUserRepositoryItemDeletion_EventName = "RescanContentAreasAfterUserRepositoryItemDeletion";


        public static Boolean GenerateEvent_RescanContentAreasAfterUserRepositoryItemDeletion(AlfaModelSource ms
            , AlfaRefArray deletedObjects,
            Boolean bRegisterInstanceIntoDB = false)
        {
            try
            {
                // Raise the event only if there is something to scan
                if (deletedObjects == null || deletedObjects.Count == 0)
                    return false;

                // Selects the REFSTR of every configuration row whose PARENT_REP_ITEM is one of
                // the deleted objects, so the event carries the affected views and not the deleted
                // items themselves.
                String sqlStr = "SELECT REFSTR FROM ALFA_VIEW_CONFIG \r\n" + 
                                " WHERE PARENT_REP_ITEM IN (" + deletedObjects.ToSqlInClauseString() + ") ";
                AlfaDataSet ds = ms.GetDataSetSql(sqlStr);
                AlfaRefArray repView = ds.GetColumnRefArray("REFSTR");

                if (repView.Count == 0)
                    return false;
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("@objectList", repView.ToString());
                ms.EventManager.RegisterEvent(RescanContentAreasAfterUserRepositoryItemDeletion_EventName, AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty, parameters, "", DateTime.MinValue, 0, bRegisterInstanceIntoDB);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure in the query or in registration is logged at debug level only, and
                // the caller gets false instead of an exception.
                LogHelper.WriteDebug(LogSubjects.Event, ex.Message, ex);
            }
            return false;
        }


        /// <summary>
        /// Filled from the bulk rescan after a successful run, so it stays empty when parsing fails
        /// or the rescan throws.
        /// </summary>
        public AlfaStrArray TmpTablesToRemove { get; set; } = new AlfaStrArray();

        public void Execute(RemoteProcedureCall aRPC)
        {
            BeginExecute(aRPC);
            try
            {
                StartLog();



                String message = "";
                StartHartbeat(SolTr.Translate("Process is working..."));


                // get parameter
                String objectList = arguments["objectList"];
                AlfaRefArray arrObjects = null;
                if (!String.IsNullOrEmpty(objectList))
                {
                    try
                    {
                        // A list that cannot be parsed ends the job after logging an error; the
                        // return still runs the finally block.
                        arrObjects = new AlfaRefArray(objectList);
                    }
                    catch (Exception)
                    {
                        message = String.Format(SolTr.Translate(AlfaError.SOL_ADIF_OBJECTS_NOTVALID.GetDescription()), objectList);
                        WriteError(message);
                        return;
                    }
                    message = String.Format(SolTr.Translate("Specified Object: {0}."), objectList);
                    WriteInfo(message);
                }
                else
                {
                    // The single "object" argument is only logged, and arrObjects stays null when
                    // the rescan is called.
                    objectList = arguments["object"];
                    if (!String.IsNullOrEmpty(objectList))
                    {
                        message = String.Format(SolTr.Translate("Specified Object: {0}."), objectList);
                        WriteInfo(message);
                    }
                }

                if (rpc.IsRemote)
                    Cntx.LogWriter = this;

                RescanContentAreasBulk o = new RescanContentAreasBulk(this);
                o.RescanContentAreasAfterContentRepositoryItemDeletion(arrObjects);
                TmpTablesToRemove = o.TmpTablesToRemove;

            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Jobs, ex.Message, ex);
                WriteError(ex);
                // The original exception has already gone to both logs, so the caller sees only a
                // generic translated message.
                throw new Exception(SolTr.Translate("Errors found during the execution of the 'RescanContentAreasJob' job."));
            }
            finally
            {
                WriteInfo(SolTr.Translate("Finished"));
                EndHartbeat();
                EndLog();
                EndExecute();
            }
        }




    }
}
