/*
 * Describes a call to a named method by assembly, class and method name with a string argument,
 * plus properties for its outcome such as exit code, return value, error and log. Each constructor
 * calls GenerateUid before anything else, so every instance gets a time-based Uid. The Exception
 * property is left out of JSON serialization.
 */
using System;

using QuanoLix;

using Newtonsoft.Json;


namespace AlfaCore
{
    [Serializable]
    public class RemoteProcedureCall
    {
        /// <summary>
        /// Every constructor assigns a Uid.
        /// </summary>
        public RemoteProcedureCall()
        {
            this.GenerateUid();
        }

        public RemoteProcedureCall(string anAsm, string aClass, string aMethod, string anArg, bool aSynchron, string executedBy = "", AlfaReference aUser = null)
        {
            this.GenerateUid();
            this.Assembly = anAsm;
            this.Class = aClass;
            this.Method = aMethod;
            this.Arg = anArg;
            this.Synchron = aSynchron;
            this.ExecutedBy = executedBy;
            this.StartUser = aUser;
        }

        /// <summary>
        /// Only the argument, mode, executor and user are set here; Assembly, Class and Method keep
        /// their empty-string defaults.
        /// </summary>
        public RemoteProcedureCall(string anArg, bool aSynchron, string executedBy = "", AlfaReference aUser = null)
        {
            this.GenerateUid();
            this.Arg = anArg;
            this.Synchron = aSynchron;
            this.ExecutedBy = executedBy;
            this.StartUser = aUser;
        }
        
        public bool IsRemote { get; set; }

        public int ExitCode { get; set; }

        public bool SystemPriority;

        public bool ReadMM { get; set; }

        public string Name { get; set; } = "";
        public string Assembly { get; set; } = "";
        public string Class { get; set; } = "";
        public string Method { get; set; } = "";
        public string MethodCaption { get; set; } = "";
        public string Arg { get; set; } = "";

        public bool Synchron { get; set; } = true;

        public string ReturnValue { get; set; } = "";

        public string Uid { get; set; } = "";
        public string Error { get; set; } = "";
        public bool RegisterJob { get; set; } = true;
        public AlfaProducts StartClient { get; set; }
        public string Log { get; set; } = "";
        public string ExecutedBy { get; set; } = "";

        public string ExecutingServer { get; internal set; }

        /// <summary>
        /// Both constructors that take aUser assign it even when it is omitted, so StartUser then
        /// holds null rather than AlfaReference.Empty.
        /// </summary>
        public AlfaReference StartUser { get; set; } = AlfaReference.Empty;

        [JsonIgnore]
        public Exception Exception { get; set; }
        public bool Queued { get; set; }

        [JsonIgnore]
        private readonly object LockObject = new object();

        public void GenerateUid()
        {
            lock (this.LockObject)
            {
                DateTime now = DateTime.Now;
                // Digits are zero-padded to widths 4,2,2,2,2,2,3, so a call at 09:07:03.005 ends
                // in "090703005"; ids are only distinct down to the millisecond.
                this.Uid = $"RPC_{now.Year:D4}{now.Month:D2}{now.Day:D2}{now.Hour:D2}{now.Minute:D2}{now.Second:D2}{now.Millisecond:D3}";
            }
        }
    }
}
