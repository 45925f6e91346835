using System;

namespace AlfaCore
{
    /// <summary>
    /// A file or folder of a Teams channel's files folder, as Microsoft Graph gives a drive item
    /// (its JSON field names): a folder has "folder" (with the count of its children), a file has
    /// "file" (with its MIME type).
    /// </summary>
    public class TeamsDriveItem
    {
        public string id { get; set; }
        public string name { get; set; }
        public string webUrl { get; set; }
        public FileFacet file { get; set; }
        public FolderFacet folder { get; set; }
        public FileSystemInfoFacet fileSystemInfo { get; set; }

        public class FileFacet
        {
            public string mimeType { get; set; }
        }

        public class FolderFacet
        {
            public int childCount { get; set; }
        }

        public class FileSystemInfoFacet
        {
            public DateTimeOffset createdDateTime { get; set; }
            public DateTimeOffset lastModifiedDateTime { get; set; }
        }
    }
}
