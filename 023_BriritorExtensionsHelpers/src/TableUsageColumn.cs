namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// Column headers of the table usage grid; callers translate them.
    /// </summary>
    public static class TableUsageColumn
    {
        public static class TableName
        {
            public const string Header = "Table Name";
        }
        public static class UsageMode
        {
            public const string Header = "Usage Mode";
        }
        public static class IndexRebuild
        {
            public const string Header = "Index Rebuild";
        }
    }
}
