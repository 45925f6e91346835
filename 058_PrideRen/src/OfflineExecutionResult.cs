using PrideRen.OfflineExecution;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.DataWorkbench;
using Microsoft.Extensions.Options;
using System;
using PrideRen.OfflineExecution;
using static PrideRen.OfflineExecutionResult;

namespace PrideRen
{
    /// <summary>
    /// Represents actual result of offline execution.
    /// </summary>
    public class OfflineExecutionResult : IDisposable
    {
        /// <summary>
        /// Indicates if result can be read or not.
        /// </summary>
        public enum CompletionStatus
        {
            /// <summary>
            /// Result is ready to be read.
            /// </summary>
            Ready,
            /// <summary>
            /// Result is not ready. Not completed or not started yet. 
            /// </summary>
            NotReady
        }

        /// <summary>
        /// Readyness of result.
        /// </summary>
        public CompletionStatus Completion { get; set; }
        /// <summary>
        /// Success or failure of execution.
        /// </summary>
        public bool IsSuccessful { get; set; } = false;
        /// <summary>
        /// Message if execution has failed.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Owned by this result; disposing releases it and sets it back to null.
        /// </summary>
        public AlfaBuffer Result { get; set; } = null;

        public OfflineExecutionType OfflineResultType { get; set; }

        public byte[] SerializedExcutionState { get; set; }


        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Releases the buffer and state only when called from Dispose; the flag makes repeated
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (Result != null)
                    {
                        Result.Dispose();
                        Result = null;
                    }

                    SerializedExcutionState = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Defaults to DateTime.MinValue when no expiry has been assigned.
        /// </summary>
        public DateTime ExpirationDateTime { get; set; } = DateTime.MinValue;
    }
}
