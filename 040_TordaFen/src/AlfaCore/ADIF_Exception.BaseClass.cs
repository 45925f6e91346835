/*
 * Exception that carries an IgnoreEndProcess flag along with the standard message and inner
 * exception.
 */
using System;

namespace AlfaCore
{
    public class ADIF_Exception : Exception
    {

        /// <summary>
        /// Settable after construction; constructors without a bIgnoreEndProcess argument leave it
        /// at its default, false.
        /// </summary>
        public bool IgnoreEndProcess { get; set; }

        public ADIF_Exception() { }
        public ADIF_Exception(string aMsg) : base(aMsg) { }
        public ADIF_Exception(string message, Exception inner) : base(message, inner) { }
        public ADIF_Exception(string message, bool bIgnoreEndProcess) : base(message) { IgnoreEndProcess = bIgnoreEndProcess; }
        public ADIF_Exception(string message, Exception inner, bool bIgnoreEndProcess) : base(message, inner) { IgnoreEndProcess = bIgnoreEndProcess; }
    }
}
