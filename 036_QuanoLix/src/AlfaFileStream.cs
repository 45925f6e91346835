using System;
using System.IO;
using System.IO.Compression;

namespace QuanoLix
{
    /// <summary>
    /// An input stream together with the name of the file it was read from; the file type is
    /// derived from the name's extension. A gzipped file (".gz") is read as gzipped XML and its
    /// Stream gives the decompressed content.
    /// </summary>
    public class AlfaFileStream
    {
        private readonly string fileName;
        private readonly Stream stream;
        private Stream decompressed;

        public AlfaFileStream(string aFileName, Stream aStream)
        {
            fileName = aFileName ?? "";
            stream = aStream;
        }

        public string FileName
        {
            get { return fileName; }
        }

        /// <summary>
        /// The content to read; for a gzipped file, the decompressed content.
        /// </summary>
        public Stream Stream
        {
            get
            {
                if (stream != null && FileType == AlfaFileType.GZippedXml)
                {
                    if (decompressed == null)
                        decompressed = new GZipStream(stream, CompressionMode.Decompress, true);
                    return decompressed;
                }
                return stream;
            }
        }

        /// <summary>
        /// The extension of the file name, lower case, without the dot ("" when there is none).
        /// </summary>
        public string GetExtension()
        {
            string ext = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(ext))
                return "";
            return ext.Substring(1).ToLowerInvariant();
        }

        /// <summary>
        /// The file name without folder and extension; a gzipped file also loses its inner
        /// extension ("data.xml.gz" gives "data").
        /// </summary>
        public string GetFileNameWithoutExtension()
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            if (GetExtension() == "gz")
                name = Path.GetFileNameWithoutExtension(name);
            return name;
        }

        public AlfaFileType FileType
        {
            get
            {
                switch (GetExtension())
                {
                    case "csv": return AlfaFileType.CSV;
                    case "txt": return AlfaFileType.TXT;
                    case "xls": return AlfaFileType.XLS;
                    case "xlsx": return AlfaFileType.XLSX;
                    case "xlsm": return AlfaFileType.XLSM;
                    case "xml": return AlfaFileType.XML;
                    case "xsd": return AlfaFileType.XSD;
                    case "gz": return AlfaFileType.GZippedXml;
                    case "json": return AlfaFileType.JSON;
                    case "bpmn": return AlfaFileType.BPMN;
                    case "zip": return AlfaFileType.ZIP;
                    case "amm": return AlfaFileType.AMM;
                    case "db": return AlfaFileType.DB;
                    default: return AlfaFileType.Unknown;
                }
            }
        }
    }
}
