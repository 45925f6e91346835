using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.FileProviders;

namespace QuanoLix
{
    /// <summary>
    /// Summary description for GridUploadFile.
    /// </summary>
    public class GridUploadFile
    {
        public static string UploadedFileDelimeter
        {
            get { return "_gridfile_"; }
        }

        /// <summary>
        /// Turns a dialog filter into a comma list of extensions, e.g. "Installer (*.msi)|*.msi"
        /// splits to "Installer ", "*.msi", "|*.msi" and yields ".msi".
        /// </summary>
        public static string AdjustFileFilterToWeb(string aFileFilter)
        {
            string ret = "";

            if (aFileFilter.IndexOf('*') >= 0 && aFileFilter.IndexOf('(') >= 0)
            {
                // Windows Installer Package (*.msi)|*.msi
                string[] arr = aFileFilter.Split('(', ')');

                for (int i = 0; i < arr.Length; i++)
                {
                    string s = arr[i];
                    // Only pieces that begin with '*' count, which are the parts inside
                    // parentheses; pieces after '|' start with '|' and are skipped.
                    if (s.IndexOf('*') == 0)
                    {
                        if (ret != "") ret += ",";
                        ret += s.Substring(1);
                    }
                }
            }
            else
            {
                // A filter without both '*' and '(' is passed through unchanged; a null filter
                // throws at the IndexOf above.
                ret = aFileFilter;
            }

            return ret;
        }

        public static string GetTmpFileName(string aFilePath)
        {

            FileInfo fi = new FileInfo(aFilePath);
            // A new guid in front keeps two uploads of the same file name from colliding; the
            // delimiter lets GetOriginalFileName strip it again.
            return AlfaGuid.New() + UploadedFileDelimeter + fi.Name;
        }


        public static string GetOriginalFileName(string aFilePath)
        {

            string ret = new FileInfo(aFilePath).Name;

            // The first occurrence is used, so an original name that itself contains the delimiter
            // stays intact after it.
            int idx = ret.IndexOf(UploadedFileDelimeter);
            if (idx >= 0)
            {
                ret = ret.Substring(idx + UploadedFileDelimeter.Length);
            }
            return ret;
        }
    }


    public class AlfaRequestFile : IFileInfo
    {

        public AlfaRequestFile(string aFileName, string aContentType, int aContentLength, Stream anInputStream)
        {
            FileName = aFileName;
            ContentType = aContentType;
            ContentLength = aContentLength;
            InputStream = anInputStream;
        }

        public string FileName { get; private set; }
        public string ContentType { get; private set; }
        public int ContentLength { get; private set; }
        public Stream InputStream { get; private set; }

        // Saves the uploaded file to the given path
        public void SaveAs(string fileName)
        {
            // Rewinds first so a stream already read elsewhere is saved whole; the stream must be
            // seekable or this throws.
            InputStream.Seek(0, SeekOrigin.Begin);

            // FileMode.Create overwrites any existing file at the path.
            using (Stream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                InputStream.CopyTo(fs);
            }
        }

        // IFileInfo: the uploaded file as the presentation handler's upload jobs read it (name,
        // length and content); it has no path on disk.
        public bool Exists => true;
        public long Length => ContentLength;
        public string PhysicalPath => null;
        public string Name => FileName;
        public DateTimeOffset LastModified { get; } = DateTimeOffset.Now;
        public bool IsDirectory => false;

        /// <summary>
        /// The uploaded content from its start; the stream stays the request's, so the reader must
        /// not rely on disposing it.
        /// </summary>
        public Stream CreateReadStream()
        {
            InputStream.Seek(0, SeekOrigin.Begin);
            return InputStream;
        }
    }

}
