using System;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The binary content of one document on its way to the ALFA_BINDATA table: the document it
    /// belongs to, the guid of the content it replaces (empty for a new document) and the guid under
    /// which the new content is written.
    /// </summary>
    public class IDocBinData
    {
        private readonly string idocRef;
        private readonly string oldGuid;
        private readonly string newGuid;

        /// <summary>
        /// An empty new guid gets a fresh one, so replaced content never reuses the old guid.
        /// </summary>
        public IDocBinData(AlfaReference anIDocRef, string anOldGuid, string aNewGuid)
        {
            idocRef = anIDocRef == null ? "" : anIDocRef.ToString();
            oldGuid = anOldGuid ?? "";
            newGuid = string.IsNullOrEmpty(aNewGuid) ? AlfaGuid.New() : aNewGuid;
        }

        /// <summary>The reference string of the document (REFSTR of ALFA_IDOCUMENT).</summary>
        public string IDocRef
        {
            get { return idocRef; }
        }

        /// <summary>The guid of the content being replaced; empty when there is none.</summary>
        public string OldGuid
        {
            get { return oldGuid; }
        }

        /// <summary>The guid under which the content is written.</summary>
        public string NewGuid
        {
            get { return newGuid; }
        }
    }
}
