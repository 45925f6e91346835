using System;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// One document of a document-repository folder as listed by the IDoc file list call.
    /// </summary>
    public class RestIDocFileInfo
    {
        public string Path { get; set; } = "";

        public string Name { get; set; } = "";

        public DateTime CreationDate { get; set; }

        public DateTime DateModified { get; set; }

        /// <summary>Size of the document in bytes.</summary>
        public int Size { get; set; }
    }
}
