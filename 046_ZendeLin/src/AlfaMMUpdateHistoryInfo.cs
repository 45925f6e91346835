using System;
using System.IO;
using AlfaCore;
using QuanoLix;

namespace ZendeLin
{
    /// <summary>
    /// One entry of the meta-model update history (table ALFA_MMUPDATE_HISTORY) as read by
    /// ReadFromDatabase: name, description, state, log and error, and on request the update file
    /// that the entry keeps, written to a temporary file.
    /// </summary>
    public class AlfaMMUpdateHistoryInfo
    {
        public const string TableName = "ALFA_MMUPDATE_HISTORY";
        /// <summary>
        /// The property that keeps the text of the update file (.amm) of an entry.
        /// </summary>
        public const string UpdateFileProperty = "UPDATE_FILE";

        /// <summary>
        /// The states written into the STATE property of an entry.
        /// </summary>
        public enum State
        {
            Pending,
            Started,
            Initialized,
            Failed,
            Succeeded,
            Error,
            Finished
        }

        public AlfaReference Reference { get; private set; } = AlfaReference.Empty;
        public string Name { get; private set; } = "";
        public string Description { get; private set; } = "";
        public string Type { get; private set; } = "";
        public string StateText { get; private set; } = "";
        public string ProductVersion { get; private set; } = "";
        public string PersonName { get; private set; } = "";
        public string UpdateLog { get; private set; } = "";
        public string Error { get; private set; } = "";
        /// <summary>
        /// The temporary file the entry's update file was written to by ReadFromDatabase with
        /// bReadUpdateFile set; empty otherwise. The caller deletes it.
        /// </summary>
        public string UpdateFile { get; private set; } = "";

        /// <summary>
        /// Reads the entry aRef of the model source's history table. With bForUpdate the instance
        /// is fetched for update (locked) rather than for reading. With bReadUpdateFile the kept
        /// update file is written to a new temporary .amm file whose name UpdateFile gives.
        /// </summary>
        public void ReadFromDatabase(AlfaModelSource ms, AlfaReference aRef, bool bForUpdate, bool bReadUpdateFile)
        {
            AlfaInstance anInstance = bForUpdate ? ms.Context.GetInstanceForUpdate(aRef) : ms.Context.GetInstance(aRef);
            if (anInstance == null)
            {
                throw new AlfaSystemException(AlfaError.INVALID_INSTANCE_REF);
            }

            this.Reference = aRef;
            this.Name = ms.Context.GetStrValue(anInstance, "NAME");
            this.Description = ms.Context.GetStrValue(anInstance, "DESCRIPTION");
            this.Type = ms.Context.GetStrValue(anInstance, "TYPE");
            this.StateText = ms.Context.GetStrValue(anInstance, "STATE");
            this.ProductVersion = ms.Context.GetStrValue(anInstance, "PRODUCT_VERSION");
            this.PersonName = ms.Context.GetStrValue(anInstance, "PERSON_NAME");
            this.UpdateLog = ms.Context.GetStrValue(anInstance, "UPDATE_LOG");
            this.Error = ms.Context.GetStrValue(anInstance, "ERROR");
            this.UpdateFile = "";

            if (bReadUpdateFile)
            {
                string content = ms.Context.GetStrValue(anInstance, UpdateFileProperty);
                if (string.IsNullOrEmpty(content))
                {
                    throw new AlfaSystemException(Tr.Translate("The history entry holds no update file."));
                }
                string fileName = Path.Combine(Path.GetTempPath(), AlfaGuid.New() + ".amm");
                File.WriteAllText(fileName, content, System.Text.Encoding.UTF8);
                this.UpdateFile = fileName;
            }
        }
    }
}
