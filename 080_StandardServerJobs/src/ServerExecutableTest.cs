/*
 * Test job that exercises AlfaServerExecutable. It opens the log, writes the debugarg value and
 * then 100 half-second steps. At step 0034, depending on debugarg, it can throw, stall or run a
 * heartbeat. It then closes the log and unregisters the job.
 */
using QuanoLix;
using AlfaCore;
using AlfaInterfaceCommon;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading;

namespace StandardServerJobs
{
    public class ServerExecutableTest : AlfaServerExecutable
    {
        public ServerExecutableTest()
        {
        }

        public void Execute(AlfaCore.RemoteProcedureCall aRPC)
        {
            // Called outside the try, so if it throws, neither EndLog nor EndExecute runs.
            BeginExecute(aRPC);
            try
            {
                StartLog();

                string arg = arguments["debugarg"];
                if (string.IsNullOrEmpty(arg))
                    WriteInfo(Tr.Translate("-debugarg is undefined"));
                else
                    WriteInfo(string.Format("-debugarg {0}", arg));

                for (int i = 0; i < 100; i++)
                {
                    Thread.Sleep(500);
                    WriteInfo(string.Format(Tr.Translate("Step {0}"), (i + 1).ToString("D4")));

                    // i == 33 is the step logged as 0034. A debugarg other than the three
                    // recognised values just lets the loop finish.
                    if (i == 33 && !string.IsNullOrEmpty(arg))
                    {
                        if (arg.Equals("Exception"))
                        {
                            throw new Exception(Tr.Translate("This is forced exception for test."));
                        }
                        else if (arg.Equals("Timeout"))
                        {
                            Thread.Sleep(4 * 60 * 1000); // wait 4 min - should cause timeout
                        }
                        else if (arg.Equals("Hartbeat"))
                        {
                            StartHartbeat(Tr.Translate("Heartbeat..."));
                            Thread.Sleep(4 * 60 * 1000); // wait 4 min - will generate 24 heartbeats
                            EndHartbeat();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the exception under the EXCEPTION label, which GetJobLogFromServer turns
                // into exit code 1. The exception is not rethrown.
                WriteError(ex);
            }
            finally
            {
                EndLog();
                EndExecute();
            }
        }
    }
}
