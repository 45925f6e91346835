using AlfaCore;
using QuanoLix;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The outcome of one import run: the record counts, the error or warning raised, whether
    /// the run goes on asynchronously, and the status object (ALFA_DCT_STATUS) written for it.
    /// </summary>
    public class ImportStatus
    {
        /// <summary>The rows of the imported sheet.</summary>
        public int TotalRecords { get; set; }

        /// <summary>The rows that failed validation.</summary>
        public int DiscardedRecords { get; set; }

        /// <summary>The rows that passed validation and were processed.</summary>
        public int ProcessedRecords { get; set; }

        /// <summary>The error or warning of the run; null when there is none.</summary>
        public ErrorMsg ErrorMsg { get; set; }

        /// <summary>True when the import was handed on to run asynchronously.</summary>
        public bool Async { get; set; }

        /// <summary>The status object written for the run.</summary>
        public AlfaReference DCTStatusReference { get; set; }

        /// <summary>The workbook state of the run.</summary>
        public ExcelInfo ExcelInfo { get; set; }
    }
}
