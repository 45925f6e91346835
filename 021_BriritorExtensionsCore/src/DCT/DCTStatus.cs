using System;
using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// One status object (class ALFA_DCT_STATUS) of a data capture template run; the members
    /// carry the names of its columns.
    /// </summary>
    public class DCTStatus
    {
        public AlfaReference Reference { get; set; }
        public string RefStr { get; set; }

        /// <summary>The runtime template of the run, and its reference string.</summary>
        public AlfaReference RUNTIME_DCT { get; set; }
        public string RUNTIME_DCT_RefStr { get; set; }

        /// <summary>The template of the run, and its reference string.</summary>
        public AlfaReference DCT { get; set; }
        public string DCTRefStr { get; set; }

        public DateTime CREATION_DATE { get; set; }
        public int TOTAL_RECORDS { get; set; }
        public int UPLOADED_RECORDS { get; set; }
        public int DISCARDED_RECORDS { get; set; }

        /// <summary>The document of the imported file.</summary>
        public AlfaReference IDOC { get; set; }

        /// <summary>The event the run belongs to; empty when none.</summary>
        public AlfaReference Event { get; set; }

        public string MESSAGE { get; set; }
        public DCTExecStatus STATUS { get; set; }
    }
}
