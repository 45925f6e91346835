namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// Enumerator containing the VarId of the DCT export status column.
    /// </summary>
    public enum DCTExecStatus
    {
        /// <summary>
        /// The numbers are the stored column values, so they must not change.
        /// </summary>
        NONE = 0,
        SUCCESS = 1,
        FAILED = 2
    }
}
