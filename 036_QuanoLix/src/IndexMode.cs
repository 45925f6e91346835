namespace QuanoLix
{
    using System;

    /// <summary>
    /// Indexing modes of a database connection (Int16 codes).
    /// </summary>
    public static class IndexMode
    {
        /// <summary>The connection builds no indexes.</summary>
        public const Int16 noIndex = 0;
    }
}
