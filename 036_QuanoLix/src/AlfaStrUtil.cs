namespace QuanoLix
{
    /// <summary>
    /// Characters used when strings are split into or joined from lists.
    /// </summary>
    public static class AlfaStrUtil
    {
        /// <summary>
        /// Separator of comma-separated lists, e.g. the property names "Name,Caption".
        /// </summary>
        public const char C_COMMA_CHAR = ',';
    }
}
