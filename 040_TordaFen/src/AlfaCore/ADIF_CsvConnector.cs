/*
 * Reads delimited text with the Cursively parser and loads the rows into a database table
 * described by an ADIF_ImportEntry. In header-only mode the visitor turns each header into an
 * attribute and then throws AdifCsvAbortException to stop parsing; the processing methods catch it
 * and return null. In full mode every data record is collected as a string array. UploadFile finds
 * files matching a base name plus optional digits and parses each one, then UploadData converts
 * the cells through ReadRow and writes them inside one transaction per file.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Cursively;
using QuanoLix;
namespace AlfaCore
{
    /// <summary>
    /// UploadFile only works on instances built with a model source, because UploadData reaches the
    /// database through ms.
    /// </summary>
    public class ADIF_CsvConnector : IAdifConnector
    {
        /// <summary>
        /// Starting size of the cut buffer for fields that arrive in pieces; EnsureCapacity grows
        /// it past this when a longer field arrives, so it is not a hard limit.
        /// </summary>
        private static int maxCellLength = 32767;
        private readonly AlfaModelSource ms;

        public ADIF_CsvConnector() { }
        public ADIF_CsvConnector(AlfaModelSource modelSource)
        {
            ms = modelSource;
        }
        /// <summary>
        /// Parses a file through a memory-mapped view. It returns the collected records in full
        /// mode and null in header-only mode, and it rethrows a header-length failure as
        /// AdifCsvException.
        /// </summary>
        public static List<string[]> ProcessCsvFile(ADIF_ImportEntry importEntry, bool processOnlyHeader, string csvFilePath)
        {
            try
            {
                AlfaCsvVisitor visitor = new AlfaCsvVisitor(importEntry, processOnlyHeader, maxCellLength);

                byte delim = (byte)',';
                char d;
                // Only a one-character Delimiter is used, so ";" gives byte 59, while an empty or
                // two-character value leaves the comma.
                if (char.TryParse(importEntry.Delimiter, out d))
                {
                    delim = (byte)d;
                }

                CsvSyncInput.ForMemoryMappedFile(csvFilePath).WithDelimiter(delim).Process(visitor);

                // In header-only mode the visitor throws before this point once the header row
                // ends, so this line is reached with the flag set only when the input has no
                // header record.
                if (!processOnlyHeader) return visitor.Records;
            }
            catch (AdifCsvAbortException e)
            {
                LogHelper.WriteInfo(LogSubjects.ADIF, e.Message);
            }
            catch (CursivelyHeaderIsTooLongException e)
            {
                LogHelper.WriteInfo(LogSubjects.ADIF, e.Message);
                // A header longer than the parser's limit usually means the wrong delimiter turned
                // the whole first line into a single header.
                throw new AdifCsvException("Unable to parse file, possibly wrong field separator");
            }
            return null;
        }

        /// <summary>
        /// Same as ProcessCsvFile but reads from a stream. The stream must be seekable because it
        /// is rewound to 0 first; this method does not restore the position afterwards.
        /// </summary>
        public static List<string[]> ProcessCsvStream(ADIF_ImportEntry importEntry, bool processOnlyHeader, Stream csvStream)
        {
            try
            {
                csvStream.Position = 0;

                AlfaCsvVisitor visitor = new AlfaCsvVisitor(importEntry, processOnlyHeader, maxCellLength);

                byte delim = (byte)',';
                if (char.TryParse(importEntry.Delimiter, out char d))
                {
                    delim = (byte)d;
                }

                CsvSyncInput.ForStream(csvStream).WithDelimiter(delim).Process(visitor);

                if (!processOnlyHeader) return visitor.Records;
            }
            catch (AdifCsvAbortException e)
            {
                LogHelper.WriteInfo(LogSubjects.ADIF, e.Message);
            }
            catch (CursivelyHeaderIsTooLongException e)
            {
                LogHelper.WriteInfo(LogSubjects.ADIF, e.Message);
                throw new AdifCsvException("Unable to parse file, possibly wrong field separator");
            }
            return null;
        }

        /// <summary>
        /// Cursively visitor that collects field strings per record, or fills the import entry's
        /// attributes from the header row and then aborts.
        /// </summary>
        public sealed class AlfaCsvVisitor : CsvReaderVisitorWithUTF8HeadersBase
        {
            public AlfaCsvVisitor(ADIF_ImportEntry importEntry, bool processHeaderOnly, int maxFieldLength)
            : base(CsvReaderVisitorWithUTF8HeadersBase.DefaultMaxHeaderCount, CsvReaderVisitorWithUTF8HeadersBase.DefaultMaxHeaderLength, false, CsvReaderVisitorWithUTF8HeadersBase.DefaultDecoderFallback)
            {
                adifImportEntry = importEntry;
                this.processOnlyHeader = processHeaderOnly;
                this.buffer = new byte[maxFieldLength];
            }

            public List<string[]> Records { get; } = new List<string[]>();

            private readonly bool processOnlyHeader;
            private readonly ADIF_ImportEntry adifImportEntry;

            /// <summary>
            /// Decoded fields of the record being read; emptied after each record is stored.
            /// </summary>
            private readonly List<string> fields = new List<string>();

            private byte[] buffer;
            /// <summary>
            /// Number of bytes of the current field held in buffer. A nonzero value means the field
            /// was delivered in more than one chunk.
            /// </summary>
            private int bufferConsumed = 0;

            protected override void VisitPartialDataFieldContents(ReadOnlySpan<byte> chunk)
            {
                // should not happen except for faulty input
                CopyToCutBuffer(chunk);
            }

            /// <summary>
            /// For a field split into "ABC" (partial) and "DEF" (end), the buffer holds 3 bytes and
            /// then 6, and chunk is replaced by those 6 bytes before decoding. Trim('\0') strips
            /// NUL characters from both ends of the decoded text.
            /// </summary>
            protected override void VisitEndOfDataField(ReadOnlySpan<byte> chunk)
            {
                if (bufferConsumed != 0)
                {
                    // for the cut case, copy the last chunk and use the cut buffer instead of the supplied chunk
                    CopyToCutBuffer(chunk);
                    chunk = new ReadOnlySpan<byte>(buffer, 0, bufferConsumed);
                }

                byte[] bytes = chunk.ToArray();
                string str = Encoding.UTF8.GetString(bytes).Trim('\0');
                fields.Add(str);

                // Resetting here makes the next field start at buffer offset 0. Stale bytes past
                // bufferConsumed are simply overwritten.
                bufferConsumed = 0; // reset in any case
            }

            protected override void VisitEndOfDataRecord()
            {
                // ToArray copies the fields before Clear, so stored records are independent.
                // Records may differ in length when rows have different field counts.
                Records.Add(fields.ToArray());
                fields.Clear();
            }

            /// <summary>
            /// Headers are already decoded by the base class. Each one becomes an attribute whose
            /// Column keeps the original text and whose DBColumn is the normalized name. If the
            /// entry or its attribute list is null, the header is skipped without an error.
            /// </summary>
            protected override void VisitEndOfHeaderRecord()
            {
                if (processOnlyHeader)
                {
                    string[] cols = Headers.ToArray<string>();
                    foreach(string s in cols)
                    {
                        ADIF_Attribute attr = new ADIF_Attribute
                        {
                            Column = s,
                            DBColumn = NormalizeColumnName(s.ToUpperInvariant())
                        };
                        adifImportEntry?.Attributes?.Add(attr);
                    }
                    /* Stop processing with special exception, because we want only header line */
                    throw new AdifCsvAbortException("Finished to read headers");
                }
            }

            /// <summary>
            /// Doubles the length until it reaches neededLength. For example, 32767 with 40000
            /// needed becomes 65534. Resize always runs, even when the length is unchanged.
            /// </summary>
            public static void EnsureCapacity<T>(ref T[] array, int neededLength)
            {
                var len = array.Length;
                while (len < neededLength) len += len;
                Array.Resize(ref array, len);
            }
            private void CopyToCutBuffer(ReadOnlySpan<byte> chunk)
            {
                // Grows the buffer before copying, so any chunk size fits and bufferConsumed
                // advances by the chunk length.
                EnsureCapacity(ref this.buffer, this.bufferConsumed + chunk.Length);
                chunk[..chunk.Length].CopyTo(new Span<byte>(this.buffer, this.bufferConsumed, chunk.Length));
                this.bufferConsumed += chunk.Length;
            }

            //Normalizes the column name (there are some unacceptable characters and also has to be uppercase.
            private string NormalizeColumnName(string aStr)
            {
                // Worked example: "START DATE/TIME [UTC]" becomes "START_DATE_TIME_[UTC]" after
                // the replacements and "START_DATE_TIME_UTC" after the brackets are removed.
                aStr = aStr.Replace(' ', '_');
                aStr = aStr.Replace('*', '_');
                aStr = aStr.Replace('.', '_');
                aStr = aStr.Replace(',', '_');
                aStr = aStr.Replace('/', '_');
                aStr = aStr.Replace('\\', '_');

                aStr = aStr.Replace('!', '_');
                aStr = aStr.Replace('-', '_');
                aStr = aStr.Replace('+', '_');

                aStr = aStr.Replace('?', '_');
                aStr = aStr.Replace('@', '_');
                aStr = aStr.Replace(':', '_');
                aStr = aStr.Replace(';', '_');

                aStr = aStr.Replace("[", "");
                aStr = aStr.Replace("]", "");

                // The name is cut to 32 characters before Trim. Spaces were already replaced, so
                // Trim only removes other whitespace such as tabs.
                if (aStr.Length > 32)
                {
                    aStr = aStr.Substring(0, 32);
                }
                return aStr.Trim();
            }
        }
        /// <summary>
        /// Header pass: fills anEntry.Attributes from the first row of the named file or of the
        /// supplied stream. Missing names and missing files are logged as warnings rather than
        /// thrown.
        /// </summary>
        public void CreateEntryAttributesFromFile(AlfaFileStream aStream, ADIF_ImportEntry anEntry)
        {
            if (string.IsNullOrEmpty(aStream.FileName) || string.IsNullOrWhiteSpace(aStream.FileName))
            {
                LogHelper.WriteWarning(LogSubjects.ADIF, "Can not process CSV import, file name is empty");
                return;
            }

            if (aStream.Stream != null)
            {
                LogHelper.WriteInfo(LogSubjects.ADIF, "Processing CSV import, from stream, file name " + aStream.FileName);
                // The stream is rewound to 0 while parsing, so its caller-visible position is
                // saved here and restored in finally, even if parsing throws.
                var tmpPos = aStream.Stream.Position;
                try
                {
                    ProcessCsvStream(anEntry, true, aStream.Stream);
                }
                finally
                {
                    aStream.Stream.Position = tmpPos;
                }                  
            }
            else
            {
                FileInfo anAlfaFI = new FileInfo(aStream.FileName);
                if (anAlfaFI.Exists)
                {
                    LogHelper.WriteInfo(LogSubjects.ADIF, "Processing CSV import, from file, file name " + aStream.FileName);
                    // The file path goes through the memory-mapped reader, while a supplied stream
                    // goes through the stream reader.
                    ProcessCsvFile(anEntry, true, anAlfaFI.FullName);
                }
                else 
                {
                    LogHelper.WriteWarning(LogSubjects.ADIF, "Can not process CSV import, file does not exist, file name " + aStream.FileName);
                }
            }
        }

        /// <summary>
        /// Lists top-level files named aName, optionally followed by digits, with the given
        /// extension, case-insensitively. With "log" and ".csv", "log.csv" and "LOG12.csv" match,
        /// but "log_a.csv" and "logbook.csv" do not. The order is whatever Directory.GetFiles
        /// returns.
        /// </summary>
        private AlfaStrArray GetImportFiles(string anImportDir, string aName, string anExtension)
        {
            string[] anAllFiles = Directory.GetFiles(anImportDir, "*", SearchOption.TopDirectoryOnly);
            AlfaStrArray filesToImport = [];

            foreach (string s in anAllFiles)
            {
                var anAlfaFI = new FileInfo(s);
                if (!anAlfaFI.Extension.Equals(anExtension, StringComparison.InvariantCultureIgnoreCase)) continue;
                // This cheap prefix check skips most files before a Regex is built for the exact
                // pattern.
                if (!anAlfaFI.Name.StartsWith(aName, StringComparison.InvariantCultureIgnoreCase)) continue;

                var reg = new Regex(@"(?i)^" + Regex.Escape(aName) + @"\d*" + Regex.Escape(anExtension) + "$");
                if (reg.IsMatch(anAlfaFI.Name))
                {
                    filesToImport.Add(anAlfaFI.FullName);
                }
            }
            return filesToImport;
        }

        /// <summary>
        /// Imports every matching file and returns the total number of rows written, or 0 when
        /// nothing matches. Each file is written in its own transaction, so files already written
        /// stay committed if a later one throws.
        /// </summary>
        public int UploadFile(string anImportDir, ADIF_ImportEntry anEntry, string aFileName, NameValueCollection aParams)
        {
            var fileInfo = new FileInfo(aFileName);
            if (fileInfo.Extension == "") throw new AlfaCoreException(string.Format(Tr.Translate("Invalid file name: {0}"), aFileName));
            var name = fileInfo.Name;
            // Replace removes every occurrence of the extension text from the name, not only the
            // trailing one.
            name = name.Replace(fileInfo.Extension, "");

            // find all files in import directory that * aFile
            var files = GetImportFiles(anImportDir, name, fileInfo.Extension);

            if (files.Count == 0)
            {
                return files.Count;
            }

            int imported = 0;

            foreach (string oneFileName in files)
            {
                List<string[]> rows = null;
                // The file is parsed completely into memory and closed before any database work
                // starts.
                using (Stream stream = File.OpenRead(oneFileName))
                {
                    AlfaFileStream anAlfaStream = new AlfaFileStream(oneFileName, stream);

                    rows = ProcessCsvStream(anEntry, false, anAlfaStream.Stream);
                }

                // A null result (header-only style abort) or a file without data rows is skipped.
                if (rows != null && rows.Count > 0)
                {
                    imported += UploadData(anEntry, rows);
                }
            }
            return imported;
        }
        /// <summary>
        /// Maps the attributes to writer fields, then writes each row. With bulk processing, 2500
        /// rows trigger ApplyBulk at 1000 and 2000, plus a final call for the remaining 500;
        /// otherwise every row is applied on its own. The transaction commits only if the whole
        /// loop completes.
        /// </summary>
        private int UploadData(ADIF_ImportEntry anEntry, List<string[]> rows)
        {
            AlfaDbWriter wr = null;
            const int commitSize = 1000;
            bool commit = false;
            int cnt = 0;
            int totalCnt = 0;

            var importInBulk = anEntry.Scheme.DbBulkProccessing;
            
            ms.DB.StartTransaction();
            try
            {
                wr = ms.DB.CreateWriter(DbWriteOperation.Insert);
                wr.Open(anEntry.TempDBTable);

                // The attribute's position is taken as the CSV column index, which matches the
                // header order produced by the header pass. DBFieldIndex is -1 when the table has
                // no such column, and such attributes are not written.
                for (int i = 0; i < anEntry.Attributes.Count; i++)
                {
                    ADIF_Attribute attr = (ADIF_Attribute)anEntry.Attributes[i];
                    if (!string.IsNullOrEmpty(attr.DBColumn))
                    {
                        attr.ColumnIndex = i;
                        attr.DBFieldIndex = wr.GetFieldIndex(attr.DBColumn);
                        if (attr.DBFieldIndex != -1)
                        {
                            attr.DBFieldType = wr.GetFieldType(attr.DBFieldIndex);
                        }
                    }
                }

                for (int r = 0; r < rows.Count; r++)
                {
                   // ReadRow depends on the ColumnIndex values set in the loop above, so the
                   // mapping must run first.
                   ArrayList anArray = ReadRow(r, rows, anEntry);

                    // Skips rows whose converted values are all null, including rows with no
                    // mapped attributes. Blank cells stay as strings, not null, so an all-blank
                    // row is still written.
                    if (IsEmptyArray(anArray)) continue;

                    wr.AddRecord();

                    int j=0;
                    for (int i = 0; i < anEntry.Attributes.Count; i++)
                    {
                        ADIF_Attribute attr = (ADIF_Attribute)anEntry.Attributes[i];
                        if (attr.ColumnIndex != -1 && attr.DBFieldIndex != -1)
                        {
                            // j moves only past values that are written, keeping it in step with
                            // the order of values ReadRow produced.
                            var fld = anArray[j++];
                            if (fld == null)
                            {
                                // A null value, from a failed conversion, is stored as an empty
                                // field.
                                wr.PutEmptyField(attr.DBFieldIndex);
                            }
                            else
                            {
                                anEntry.WriteDataField(attr, wr, fld);
                            }
                        }
                    }                        
                    cnt++;
                    totalCnt++;
                    if (importInBulk)
                    {
                        if (cnt >= commitSize)
                        {
                            wr.ApplyBulk();
                            cnt = 0;
                        }
                    }
                    else
                    {
                        wr.ApplyChanges();
                        cnt = 0;
                    }
                }

                if (cnt > 0)
                {
                    if (importInBulk)
                    {
                        wr.ApplyBulk();
                    }
                    else
                    {
                        wr.ApplyChanges();
                    }
                }

                commit = true;
            }
            finally
            {
                if (wr != null)
                {
                    wr.Close();
                }
                // commit is false when anything above threw, so the transaction ends without
                // committing and the exception continues to the caller.
                ms.DB.EndTransaction(commit);
            }
            return totalCnt;
        }
        /// <summary>
        /// Also returns true for an empty list.
        /// </summary>
        private bool IsEmptyArray(ArrayList anArray)
        {
            foreach (object o in anArray)
            {
                if (o is not null) return false;
            }
            return true;
        }
        /// <summary>
        /// Builds one converted value per attribute with a column index, in attribute order. Blank
        /// cells are passed through unchanged, and failed conversions are logged and become null.
        /// </summary>
        private ArrayList ReadRow(int row, List<string[]> rows, ADIF_ImportEntry anEntry)
        {
            // DateFormat is used as the exact pattern for date and date-time columns.
            var tn = anEntry.DateFormat;

            var anArray = new ArrayList();
            for (int i = 0; i < anEntry.Attributes.Count; i++)
            {
                ADIF_Attribute attr = (ADIF_Attribute)anEntry.Attributes[i];
                try
                {
                    int ci = attr.ColumnIndex;
                    if (ci == -1) continue;
                    string cs = rows[row][ci];

                    if (string.IsNullOrEmpty(cs) || string.IsNullOrWhiteSpace(cs))
                    {
                        anArray.Add(cs);
                        continue;
                    }

                    switch (attr.DataType)
                    {
                        case ADIF_DataType.Real:
                            // NumberStyles.Float allows a sign, a decimal point, an exponent and
                            // surrounding spaces but not thousands separators, so "1,234.5" only
                            // parses where the comma is the decimal separator.
                            var ni = anEntry.GetNumberFormat();
                            if (double.TryParse(cs, NumberStyles.Float, ni, out double d1))
                            {
                                anArray.Add(d1);
                            }
                            else
                            {
                                LogHelper.WriteDebug(LogSubjects.ADIF, $"Adif import unable to convert {cs} {attr.DataType}");
                                anArray.Add(null);
                            }
                            break;

                        case ADIF_DataType.Integer:
                            var ni2 = anEntry.GetNumberFormat();
                            if (Int32.TryParse(cs, NumberStyles.Integer, ni2, out int i1))
                            {
                                anArray.Add(i1);
                            }
                            else
                            {
                                LogHelper.WriteDebug(LogSubjects.ADIF, $"Adif import unable to convert {cs} {attr.DataType}");
                                anArray.Add(null);
                            }
                            break;

                        // Text with no zone is taken as UTC; because AdjustToUniversal is not set,
                        // the result is converted to local time.
                        case ADIF_DataType.Date:
                        case ADIF_DataType.DateTime:
                            // must specify: 9/14/2011 11:22:45 PM = new DateTime(9/14/2011 11:22:45 PM).ToString("yyyy-MM-dd HH:mm:ss.fff");
                            if (DateTime.TryParseExact(cs, tn, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTime d))
                            {
                                anArray.Add(d);
                            }
                            else
                            {
                                LogHelper.WriteDebug(LogSubjects.ADIF, $"Adif import unable to convert {cs} {attr.DataType}");
                                anArray.Add(null);
                            }
                            break;
                        // "true" or "False" parse directly. Otherwise an integer is tried: "0"
                        // gives false and "5" gives true, while "yes" logs a message and gives
                        // null.
                        case ADIF_DataType.Boolean:
                            if (string.IsNullOrWhiteSpace(cs))
                            {
                                anArray.Add(false);
                            }
                            else if (bool.TryParse(cs, out bool result1))
                            {
                                anArray.Add(result1);
                            }
                            else if (Int32.TryParse(cs, out int res))
                            {
                                if (res == 0)
                                {
                                    anArray.Add(false);
                                }
                                else
                                {
                                    anArray.Add(true);
                                }
                            }
                            else
                            {
                                LogHelper.WriteDebug(LogSubjects.ADIF, $"Adif import unable to convert {cs} {attr.DataType}");
                                anArray.Add(null);
                            }
                            break;

                        default:
                            // Line feeds become CR LF, so "a\nb" is stored as "a\r\nb".
                            var stringFix = cs.Replace("\n", "\r\n");
                            anArray.Add(stringFix);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Any exception for this attribute, such as a row shorter than the column
                    // index, is logged at debug level, and no value is added for it.
                    LogHelper.WriteDebug(LogSubjects.ADIF, e.Message, e);
                }
            }
            return anArray;
        }
    }

    /// <summary>
    /// Raised to callers when the header cannot be parsed, typically because of a wrong delimiter.
    /// </summary>
    [Serializable]
    public class AdifCsvException : Exception
    {
        public AdifCsvException(string message) : base(message)
        {
        }

        protected AdifCsvException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
    /// <summary>
    /// Used only as a signal to end a header-only parse early; the processing methods catch it and
    /// log its message.
    /// </summary>
    [Serializable]
    public class AdifCsvAbortException : Exception
    {
        public AdifCsvAbortException(string message) : base(message)
        {
        }

        protected AdifCsvAbortException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
