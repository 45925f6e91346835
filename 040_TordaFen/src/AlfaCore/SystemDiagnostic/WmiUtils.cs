/*
 * Reads host facts through WMI queries on Win32_OperatingSystem, Win32_Processor and
 * Win32_PhysicalMemory, and process facts through System.Diagnostics.Process, turning them into
 * display strings or numbers. The WMI getters share ForEachWmiObject and return the text "No
 * access to this Information" (GetMemoryInt returns 0) on ManagementException; GetHostName and
 * GetOperatingSystemInfo catch any exception. The process getters log failures and return -1.
 * GetLocalSystemInfoObject calls the getters in a fixed order and lays the results out as a
 * SysInfoXml document with a name/value table and a per-process memory table, which
 * GetLocalSystemInfo turns into XML text.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using System.Diagnostics;
using QuanoLix;

namespace AlfaCore.SystemDiagnostic
{
    /// <summary>
    /// Provides access to system information/characteristics using WMI
    /// </summary>
    public static class WmiUtils
    {
        /// <summary>
        /// Runs the query and passes each returned object to the action. The searcher, the result
        /// collection and every object are disposed, also when the action throws.
        /// </summary>
        private static void ForEachWmiObject(ManagementObjectSearcher searcher, Action<ManagementObject> action)
        {
            using (searcher)
            using (ManagementObjectCollection results = searcher.Get())
            {
                foreach (ManagementObject obj in results)
                {
                    using (obj)
                    {
                        action(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the text before the first '|' of the name property and appends the architecture in
        /// brackets, so a name "A|B" gives "A [arch]". The nested GetOsArchitecture call runs its
        /// own query, and its failure text lands inside the brackets instead of being thrown.
        /// </summary>
        public static string GetOperatingSystemInfo()
        {
            string result = string.Empty;

            try
            {
                ForEachWmiObject(new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"),
                    os => result = os["name"].ToString().Split('|')[0] + " [" + GetOsArchitecture() + "]");
            }
            catch (Exception)
            {
                result = "No access to this Information";
            }
            return result;
        }

        /// <summary>
        /// Takes csname from each returned object, so the last one wins; any failure, including a
        /// null property, yields the fixed message.
        /// </summary>
        public static string GetHostName()
        {
            string result = string.Empty;

            try
            {
                ForEachWmiObject(new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"),
                    os => result = os["csname"].ToString());
            }
            catch (Exception)
            {
                result = "No access to this Information";
            }

            return result;
        }

        /// <summary>
        /// Sums Capacity over all memory modules in bytes, then integer-divides by 1024 three
        /// times, truncating to whole GiB. Two modules of 8589934592 bytes give 17179869184, then
        /// 16 and "16GB"; a 1.5 GiB total gives "1GB". No modules gives "0GB", and Convert.ToInt64
        /// turns a null Capacity into 0.
        /// </summary>
        public static string GetMemory()
        {
            string result = string.Empty;

            int memSize = 0;
            long capacity = 0;

            try
            {
                string sql = @"SELECT * FROM Win32_PhysicalMemory";

                ForEachWmiObject(new System.Management.ManagementObjectSearcher(@"root\CIMV2", sql),
                    obj => capacity += Convert.ToInt64(obj["Capacity"]));

                memSize = (int)(((capacity / 1024) / 1024) / 1024);
                result = memSize.ToString() + "GB";
            }
            catch (ManagementException)
            {
                result = "No access to this Information";
            }

            return result;
        }

        /// <summary>
        /// Same sum and truncation as GetMemory, returned as a number; on ManagementException it
        /// returns 0, the same value as for no modules found.
        /// </summary>
        public static int GetMemoryInt()
        {
            int memSize = 0;
            long capacity = 0;

            try
            {
                string sql = @"SELECT * FROM Win32_PhysicalMemory";

                ForEachWmiObject(new System.Management.ManagementObjectSearcher(@"root\CIMV2", sql),
                    obj => capacity += Convert.ToInt64(obj["Capacity"]));

                memSize = (int)(((capacity / 1024) / 1024) / 1024);
            }
            catch (ManagementException)
            {
            }

            return memSize;
        }

        /// <summary>
        /// Only ManagementException is caught here; the last returned object's OSArchitecture value
        /// wins.
        /// </summary>
        public static string GetOsArchitecture()
        {
            string result = string.Empty;
            try
            {
                ForEachWmiObject(new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_OperatingSystem"),
                    os => result = os["OSArchitecture"].ToString());
            }
            catch (ManagementException)
            {
                result = "No access to this Information";
            }

            return result;
        }

        /// <summary>
        /// Reports the last processor's AddressWidth with " Bit" appended, for example "64 Bit".
        /// </summary>
        public static string GetAddressWidth()
        {
            string result = string.Empty;
            try
            {
                ForEachWmiObject(new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_Processor"),
                    processor => result = processor["AddressWidth"].ToString() + " Bit");
            }
            catch (ManagementException)
            {
                result = "No access to this Information";
            }

            return result;
        }

        /// <summary>
        /// Builds two candidates per processor: result holds only the last processor's
        /// cores/enabled/logical triple, while sb joins every triple with '|'. After the trailing
        /// separator is dropped, the joined form replaces result only when it is longer, so one
        /// processor gives "8/8/16" and two give "8/8/16|8/8/16". No processors leave both empty.
        /// </summary>
        public static string GetNumberOfCores()
        {
            string result = string.Empty;
            StringBuilder sb = new StringBuilder();
            try
            {
                ForEachWmiObject(new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_Processor"), item =>
                {
                    result = string.Format("{0}/{1}/{2}", item["NumberOfCores"], item["NumberOfEnabledCore"], item["NumberOfLogicalProcessors"]);
                    sb.Append(string.Format("{0}/{1}/{2}|", item["NumberOfCores"], item["NumberOfEnabledCore"], item["NumberOfLogicalProcessors"]));
                });
                string last = sb.ToString();
                int idx = last.LastIndexOf("|", StringComparison.Ordinal);

                // Removes the separator appended after the last triple; idx is at least 5 whenever
                // a triple was written.
                if (idx > 0)
                {
                    last = last.Remove(idx, 1);
                }

                // Lengths are equal for a single processor, so the list replaces result only when
                // more than one processor was seen.
                if (last.Length > result.Length)
                {
                    result = last;
                }
            }
            catch (ManagementException)
            {
                result = "No access to this Information";
            }

            return result;
        }

        /// <summary>
        /// Counts threads of the current process; -1 signals that reading failed and the error was
        /// logged.
        /// </summary>
        public static int GetThreads()
        {
            int threads = -1;

            try
            {
                Process process = Process.GetCurrentProcess();
                threads = process.Threads.Count;
                process.Dispose();
            }
            catch (Exception e)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, e.Message, e);
            }

            return threads;
        }

        /// <summary>
        /// Converts the current process's WorkingSet64 from bytes to MiB as a float, so 52428800
        /// bytes give 50.0; -1 means failure.
        /// </summary>
        public static float GetPrivateRam()
        {
            float privateRamInMb = -1;

            try
            {
                Process process = Process.GetCurrentProcess();

                long privateMemSize = process.WorkingSet64;

                privateRamInMb = ((float)privateMemSize / 1024 / 1024);
                process.Dispose();
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
            }

            return privateRamInMb;
        }

        /// <summary>
        /// Converts VirtualMemorySize64 from bytes to MiB in the same way as GetPrivateRam; -1
        /// means failure.
        /// </summary>
        public static float GetVirtualRam()
        {
            float virtualRamInMb = -1;

            try
            {
                Process process = Process.GetCurrentProcess();

                long virtualMemSize = process.VirtualMemorySize64;

                virtualRamInMb = ((float)virtualMemSize / 1024 / 1024);
                process.Dispose();
            }
            catch (Exception e)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, e.Message, e);
            }

            return virtualRamInMb;
        }

        /// <summary>
        /// Reads WorkingSet64 and converts bytes to MiB the same way; -1 means failure.
        /// </summary>
        public static float GetCommitRam()
        {
            float commitRamInMb = -1;

            try
            {
                Process process = Process.GetCurrentProcess();

                long commitMemSize = process.WorkingSet64;

                commitRamInMb = ((float)commitMemSize / 1024 / 1024);
                process.Dispose();
            }
            catch (Exception e)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, e.Message, e);
            }

            return commitRamInMb;
        }

        public static List<string> GetProcessesInfo()
        {
            List<string> processesList = new List<string>();

            foreach (Process processesName in Process.GetProcesses())
            {
                // A failure for one process is logged and the loop continues; the finally block
                // disposes every Process object either way.
                try
                {
                    if (processesName.MainWindowTitle.Length > 0)
                    {
                        System.Console.WriteLine("Window Title:" + processesName.MainWindowTitle.ToString());
                        System.Console.WriteLine("Process Name:" + processesName.ProcessName.ToString());
                        System.Console.WriteLine("Window Handle:" + processesName.MainWindowHandle.ToString());
                        System.Console.WriteLine("Memory Allocation:" + processesName.PrivateMemorySize64.ToString());
                    }
                }
                catch (Exception e)
                {
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, e.Message, e);
                }
                finally
                {
                    processesName.Dispose();
                }
            }

            return processesList;
        }

        /// <summary>
        /// Serializes the document built by GetLocalSystemInfoObject with SysInfoXml.GetXmlText.
        /// </summary>
        public static string GetLocalSystemInfo()
        {
            string localSystemInfo = GetLocalSystemInfoObject().GetXmlText();
            return localSystemInfo;
        }

        /// <summary>
        /// Builds the first table with a Name/Value header row and one row per fact, then a second
        /// table listing each running process with its private memory. Each table has its own try,
        /// so a failure in one does not stop the other.
        /// </summary>
        public static SysInfoXml GetLocalSystemInfoObject()
        {
            SysInfoXml sysInfo = new SysInfoXml();

            SysInfoXmlTable systemInfoTbl = sysInfo.AddTable();
            systemInfoTbl.Caption = SystemTest.SysInfoTable;
            SysInfoXmlTable.Row headerRow = systemInfoTbl.AddHeaderRow();
            headerRow.AddRowHeaderCell("Name");
            headerRow.AddCell("Value");

            // The first exception stops the remaining fact rows; an Error row holding the message
            // and stack trace is appended to the same table instead.
            try
            {
                SysInfoXmlTable.Row row;

                row = systemInfoTbl.AddRow();
                row.AddRowHeaderCell("HostName");
                row.AddCell(WmiUtils.GetHostName());

                row = systemInfoTbl.AddRow();
                row.AddRowHeaderCell("Memory");
                row.AddCell("");

                row = systemInfoTbl.AddRow();
                row.AddRowHeaderCell("Ram");
                row.AddCell(WmiUtils.GetMemory());

                row = systemInfoTbl.AddRow();
                row.AddRowHeaderCell("Process Private RAM");
                // A getter's -1 failure value shows as "-1.000 MB"; F3 keeps three decimals, so 50
                // becomes "50.000 MB".
                float process = WmiUtils.GetPrivateRam();
                row.AddCell(process.ToString("F3") + " MB");

                row = systemInfoTbl.AddRow();
                row.AddRowHeaderCell("Process Commit RAM");
                process = WmiUtils.GetCommitRam();
                row.AddCell(process.ToString("F3") + " MB");

                row = systemInfoTbl.AddRow();
                row.AddRowHeaderCell("Process Virtual RAM");
                process = WmiUtils.GetVirtualRam();
                row.AddCell(process.ToString("F3") + " MB");

                row = systemInfoTbl.AddRow();
                row.AddRowHeaderCell("Number Of Cores");
                row.AddCell(WmiUtils.GetNumberOfCores());

                row = systemInfoTbl.AddRow();
                row.AddRowHeaderCell("Operating System");
                row.AddCell(WmiUtils.GetOperatingSystemInfo());

                row = systemInfoTbl.AddRow();
                row.AddRowHeaderCell("Operating System");
                row.AddCell(WmiUtils.GetOsArchitecture());

                row = systemInfoTbl.AddRow();
                row.AddRowHeaderCell("Address Width");
                row.AddCell(WmiUtils.GetAddressWidth());

                row = systemInfoTbl.AddRow();
                row.AddRowHeaderCell("Treads");
                int threads = WmiUtils.GetThreads();
                row.AddCell(threads.ToString());

                row = systemInfoTbl.AddRow();
                row.AddRowHeaderCell(".NET Framework");
                // Environment.Version is the version of the running common language runtime.
                string dotNetFrameworkVersion = System.Environment.Version.ToString();
                row.AddCell(dotNetFrameworkVersion.ToString());

            }
            catch (Exception e)
            {
                SysInfoXmlTable.Row errorTbl = systemInfoTbl.AddRow();
                errorTbl.AddRowHeaderCell("Error");
                errorTbl.AddCell(e.Message + System.Environment.NewLine + e.StackTrace);
            }

            // Starts as the first table so the catch block always has a table to write into; an
            // error before the new table is assigned is recorded in the system table.
            SysInfoXmlTable processesTbl = systemInfoTbl;
            try
            {
                processesTbl = sysInfo.AddTable();
                processesTbl.Caption = SystemTest.SysProcTable;
                SysInfoXmlTable.Row processesHeaderRow = processesTbl.AddHeaderRow();
                processesHeaderRow.AddRowHeaderCell("Name");
                processesHeaderRow.AddCell("Used Memory");

                // Each process is handled in its own try, so one unreadable process is logged and
                // skipped without ending the list, and each is disposed in finally.
                foreach (Process processesName in Process.GetProcesses())
                {
                    try
                    {
                        SysInfoXmlTable.Row processRow = processesTbl.AddRow();
                        processRow.AddRowHeaderCell(processesName.ProcessName.ToString());
                        // Private memory is written as raw bytes, unlike the MB values in the
                        // first table.
                        processRow.AddCell(processesName.PrivateMemorySize64.ToString());
                    }
                    catch (Exception e)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, e.Message, e);
                    }
                    finally
                    {
                        processesName.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                SysInfoXmlTable.Row errorTbl = processesTbl.AddRow();
                errorTbl.AddRowHeaderCell("Error");
                errorTbl.AddCell(e.Message + System.Environment.NewLine + e.StackTrace);
            }
            return sysInfo;

        }
    }
}
