namespace AlfaCore
{
    public partial class AlfaObjectUpdateSql
    {
        /// <summary>
        /// Whether the update must make sure the object has not been edited by someone else while
        /// the caller was working on it. True by default; callers that overwrite a value regardless
        /// of concurrent edits (bookmark order, mandate flags) set it to false.
        /// </summary>
        public bool StrongCheck { get; set; } = true;
    }
}
