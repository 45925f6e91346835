/*
 * Icon names for table usage, each paired with a web file name that is built at compile time by
 * appending the private .png extension; for example, TableReadUsage becomes TableReadUsage.png.
 */
namespace AlfaCore.DatabaseTableUsageModel
{
    public static class DatabaseTableUsageIconNames
    {
        public const string TableUsage = "TableUsage";
        public const string TableReadUsage = "TableReadUsage";
        public const string TableWriteUsage = "TableWriteUsage";
        public const string TableWriteUsagewithIndexUpdates = "TableUsage";

        private const string PictureExt = ".png";

        public const string TableUsageWeb = TableUsage + PictureExt;
        public const string TableReadUsageWeb = TableReadUsage + PictureExt;
        public const string TableWriteUsageWeb = TableWriteUsage + PictureExt;
        public const string TableWriteUsagewithIndexUpdatesWeb = TableUsage + PictureExt;
    }
}
