/*
 * Encrypts the EVENT_ARGS text of every ALFA_EVENT_BUS row with the symmetric cryptography
 * manager. It exits early when that class is absent or the table has no rows. It also exits when
 * the first non-blank argument text does not parse as JSON, taking that to mean the rows are
 * already encrypted. Otherwise, inside one context transaction, it encrypts each row, writes the
 * result onto the instance loaded for update, and flushes instances in batches through
 * UpdateInstancesDirect. Failures are logged and rethrown.
 */
using System;
using System.Runtime.CompilerServices;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.Events;
using ZendeLin;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class AlfaEventBus_Migration : AlfaExecutable
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void ObfuscateEventArgsContent(AlfaMMDesignHelper aHelper)
        {
            try
            {
                aHelper.DesignManager.Tracer.WriteLogInfo("Start ObfuscateEventArgsContent." );
                AlfaModelSource ms = aHelper.MS;
                const string CONST_ALFA_EVENT_BUS = "ALFA_EVENT_BUS";
                if (ms.FindClassByName(CONST_ALFA_EVENT_BUS) == null)
                {
                    aHelper.DesignManager.Tracer.WriteLogInfo("End ObfuscateEventArgsContent - ALFA_EVENT_BUS class not found.");
                    return;
                }

                string evRefProp = "EVREF";
                string evArgPropName = "EVARGS";
                // The columns are aliased EVREF and EVARGS, but rows are read by position: the
                // reference at 0 and the arguments at 1.
                string sql = string.Format("SELECT REFSTR {0}, EVENT_ARGS {1} from ALFA_EVENT_BUS", evRefProp, evArgPropName);
                AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    aHelper.DesignManager.Tracer.WriteLogInfo("End ObfuscateEventArgsContent - no records found for : " + sql + ".");
                    return;
                }

                var eventArgs = string.Empty;
                try
                {
                    // The first row whose arguments are not blank becomes the sample to test.
                    for (int i = 0; i < ds.Rows.Count; i++)
                    {
                        eventArgs = ds.Rows[i].GetString(1);
                        if (!string.IsNullOrWhiteSpace(eventArgs))
                            break;
                    }
                    // Only the throw matters here: a parse failure means the text is not plain
                    // JSON, so the method stops without touching any row.
                    JsonUtils.DeserializeObject(eventArgs);
                }
                catch (Exception)
                {
                    aHelper.DesignManager.Tracer.WriteLogInfo("End ObfuscateEventArgsContent - records found to be encrypted already.");
                    return;
                }

                bool transactionSuccess = false;
                try
                {
                    ms.Context.StartTransaction();
                    AlfaInstArray instances = new AlfaInstArray();
                    int iCount = 0;
                    ds.Rows.ForEach(dsRow =>
                    {
                        AlfaReference evRef = dsRow.GetReference(0);
                        eventArgs = dsRow.GetString(1);
                        eventArgs = AlfaSymmetricCryptographyManager.EncryptDataToString(eventArgs);

                        // Rows whose instance cannot be loaded are skipped and not counted.
                        AlfaInstance inst = Cntx.GetInstanceForUpdate(evRef);
                        if (inst != null)
                        {
                            inst.PutValue("EVENT_ARGS", eventArgs);
                            instances.Add(inst);
                        }

                        // A batch is flushed once it passes 1000, so each batch holds 1001
                        // instances. With 2500 loaded rows, that gives two flushes of 1001 and
                        // leaves 498 for the save below.
                        if (instances.Count > 1000)
                        {
                            iCount += instances.Count;
                            ms.UpdateInstancesDirect(instances, false, true);
                            instances.Clear();
                        }

                    });
                    // save rest
                    if (instances.Count > 0)
                    {
                        iCount += instances.Count;
                        ms.UpdateInstancesDirect(instances, false, true);
                        instances.Clear();
                    }
                    // iCount counts instances written, not rows read.
                    aHelper.DesignManager.Tracer.WriteLogInfo($"Total number of updated rows:{iCount}");
                    transactionSuccess = true;
                }
                catch (Exception e)
                {
                    aHelper.DesignManager.Tracer.WriteLogError("End ObfuscateEventArgsContent with exception. " + e.Message);
                    throw;
                }
                finally
                {
                    // This runs on both success and failure; transactionSuccess is true only after
                    // every batch has been written.
                    ms.Context.EndTransaction(transactionSuccess);
                }

                aHelper.DesignManager.Tracer.WriteLogInfo("End ObfuscateEventArgsContent." );

            }
            catch (Exception ex)
            {
                aHelper.DesignManager.Tracer.WriteLogError(ex.Message);
                // The inner catch has already logged and rethrown, so a failure in the update loop
                // is logged twice.
                throw;
            }


        }
    }
}
