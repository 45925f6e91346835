/*
 * Decides whether a stream's content matches the file extension it claims, returning true on a
 * match or whenever no check can be made. Validate(Stream, string) maps the extension to
 * SupportedExtension and then sends each type down one path. Compound-file types go to
 * ValidateCfb, Open XML types to ValidateOfficeXFile, and text-like types to ValidateTxt,
 * ValidateJson or ValidateWsdl. Every other type is checked against byte signatures in a
 * 40000-byte prefix. Unknown extensions, streams that cannot be read or seeked, empty prefix reads
 * and exceptions in the prefix and text paths all yield DefaultReturn, so those files pass.
 * ValidateCfb, ValidateTxt, ValidateXml, ValidateJson, ValidateWsdl and the prefix path set the
 * shared stream's Position back before returning.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace QuanoLix.Utilities
{
    /// <summary>
    /// Holds no state of its own; all members are static, and the only data shared between them is
    /// the caller's stream and its Position.
    /// </summary>
    public static class FileTypeValidator
    {
        /// <summary>
        /// Result given whenever a file cannot be checked: an unknown extension, a stream that
        /// cannot be read or seeked, an empty prefix read, or an exception in the prefix or text
        /// checks. Because it is true, such files are accepted.
        /// </summary>
        internal const bool DefaultReturn = true;

        /// <summary>
        /// Size of the prefix buffer used by the signature checks, and the most bytes ValidateTxt
        /// reads to look for an XML declaration or byte order mark. The farthest signature, six
        /// bytes at offset 29152, ends at byte 29158, inside this limit.
        /// </summary>
        private const int BytesToRead = 40000;

        /// <summary>
        /// Extensions the validator recognises, matched by name and case-insensitively in
        /// IsExtensionSupported. The zero value, unknown, stands for anything unrecognised, and
        /// Validate passes such files through.
        /// </summary>
        public enum SupportedExtension
        {
            unknown,
            xls,
            xlsx,
            doc,
            docx,
            ppt,
            pptx,
            mpp,
            mpt,
            vsd,
            vsdx,
            pdf,
            png,
            jpeg,
            /// <summary>
            /// Shares ValidateJpeg with jpeg; the two spellings are checked identically.
            /// </summary>
            jpg,
            csv,
            txt,
            json,
            wsdl,
            zip,
            pub
        }

        /// <summary>
        /// Entry point; the extension may carry leading or trailing dots. Returns the verdict of
        /// the check for that type, or DefaultReturn when no check can run.
        /// </summary>
        public static bool Validate(Stream fileStream, string extension)
        {
            var supportedExtension = IsExtensionSupported(extension);

            if (supportedExtension == SupportedExtension.unknown)
            {
                return DefaultReturn;
            }

            // Remembered so that the prefix path can restore the caller's position in its finally
            // block.
            var initStreamPosition = fileStream.Position;

            // Every check below seeks within the stream, so both capabilities are required.
            // Otherwise control falls through to the warning and the pass-through result at the
            // end.
            if (fileStream.CanRead && fileStream.CanSeek)
            {
                switch (supportedExtension)
                {
                    case SupportedExtension.xls:
                    case SupportedExtension.doc:
                    case SupportedExtension.ppt:
                    case SupportedExtension.mpp:
                    case SupportedExtension.vsd:
                    case SupportedExtension.pub:
                        // These formats are judged by the container format that
                        // CFB.GetCfbFileFormat reports rather than by leading bytes; the reported
                        // format must equal this extension.
                        return ValidateCfb(fileStream, supportedExtension);
                    case SupportedExtension.mpt:
                        // Templates are judged as their project format, so an mpt file must be
                        // reported as mpp or contain the mpp text marker.
                        return ValidateCfb(fileStream, SupportedExtension.mpp);
                    case SupportedExtension.xlsx:
                        // The four Open XML types differ only in the search string handed to
                        // ZipUtils: xl, word, ppt or visio.
                        return ValidateOfficeXFile(fileStream, "xl");
                    case SupportedExtension.docx:
                        return ValidateOfficeXFile(fileStream, "word");
                    case SupportedExtension.pptx:
                        return ValidateOfficeXFile(fileStream, "ppt");
                    case SupportedExtension.vsdx:
                        return ValidateOfficeXFile(fileStream, "visio");
                    case SupportedExtension.json:
                        return ValidateJson(fileStream);
                    case SupportedExtension.txt:
                        return ValidateTxt(fileStream);
                    case SupportedExtension.csv:
                        // csv has no check of its own and goes through the same text scan as txt,
                        // so any text free of disallowed control characters passes.
                        return ValidateTxt(fileStream);
                    case SupportedExtension.wsdl:
                        return ValidateWsdl(fileStream);
                    default:
                        // Only zip, pdf, png, jpeg and jpg reach this branch. The buffer is
                        // zero-filled past whatever Read returns, so every fixed-offset copy made
                        // from it stays inside its 40000 bytes.
                        var dataBytes = new byte[BytesToRead];
                        try
                        {
                            // Only a zero count counts as nothing to check. A short file leaves
                            // trailing zeros in the buffer: a 10-byte file, for example, has zeros
                            // at offset 30 and so cannot match the signature checked there.
                            var readBytes = fileStream.Read(dataBytes, 0, BytesToRead);
                            // Position is set again in finally, and that value, the caller's
                            // original position, is what the caller ends up with.
                            fileStream.Position = 0;
                            if (readBytes > 0)
                            {
                                return Validate(dataBytes, supportedExtension);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteError(
                                LogSubjects.System,
                                "Exception in validating of file by extension.",
                                ex);
                            // Read and signature errors are logged, and the file passes through
                            // instead of being rejected.
                            return DefaultReturn;
                        }
                        finally
                        {
                            fileStream.Position = initStreamPosition;
                        }
                        // Reached only when Read returned zero bytes; the empty stream then gets
                        // the same warning and pass-through result as an unreadable one.
                        break;
                }
            }

            LogHelper.WriteWarning(
                LogSubjects.System,
                "Unable to Validate File by extension. Stream not readable. Passing through.");
            return DefaultReturn;
        }

        /// <summary>
        /// Picks the signature check for types validated by leading bytes. The caller always passes
        /// the full 40000-byte buffer, so every offset used below fits inside it. Any other
        /// extension that reaches this method is logged and passed through.
        /// </summary>
        private static bool Validate(byte[] fileBytes, SupportedExtension extension)
        {
            switch (extension)
            {
                case SupportedExtension.zip:
                    return ValidateZip(fileBytes);
                case SupportedExtension.pdf:
                    return ValidatePdf(fileBytes);
                case SupportedExtension.png:
                    return ValidatePng(fileBytes);
                case SupportedExtension.jpeg:
                case SupportedExtension.jpg:
                    return ValidateJpeg(fileBytes);
                default:
                    LogHelper.WriteInfo(
                        LogSubjects.System,
                        $"Extension {extension} can not be validated, passing through.");
                    return DefaultReturn;
            }
        }

        /// <summary>
        /// Accepts the buffer if any listed signature sits at its offset. Three four-byte
        /// signatures and an eight-byte one are tested at offset 0, then one signature each at
        /// offsets 30, 526 and 29152. The first match returns true; no match returns false.
        /// </summary>
        private static bool ValidateZip(byte[] fileBytes)
        {
            byte[] zipFixedContentBytes = { 0x50, 0x4B, 0x03, 0x04 };
            byte[] zipEmptyvContentBytes = { 0x50, 0x4B, 0x05, 0x06 };
            byte[] zipSpannedContentBytes = { 0x50, 0x4B, 0x07, 0x08 };
            byte[] zipContextBytes = { 0x50, 0x4B, 0x03, 0x04, 0x14, 0x00, 0x01, 0x00 };
            byte[] zipFixedContent2Bytes = { 0x50, 0x4B, 0x4C, 0x49, 0x54, 0x45 };
            byte[] zipFixedContent3Bytes = { 0x50, 0x4B, 0x53, 0x70, 0x58 };
            byte[] zipFixedContent4Bytes = { 0x57, 0x69, 0x6E, 0x5A, 0x69, 0x70 };

            var offsetBytes = 0;
            var bytesToTest = new byte[zipFixedContentBytes.Length];
            // CopyBytes returns either the requested count or 0, so the length test below fails
            // only when the copy threw.
            var readBytes = fileBytes.CopyBytes(
                bytesToTest,
                offsetBytes,
                zipFixedContentBytes.Length);
            if (readBytes == zipFixedContentBytes.Length)
            {
                // ZIP file formats
                if (zipFixedContentBytes.SequenceEqual(
                    bytesToTest.Take(zipFixedContentBytes.Length)))
                {
                    // NOTE Usually the 0x04034b50
                    return true;
                }

                if (zipEmptyvContentBytes.SequenceEqual(
                    bytesToTest.Take(zipEmptyvContentBytes.Length)))
                {
                    // NOTE Unusual yet valid empty ZIP file, contains end of central directory only
                    return true;
                }

                if (zipSpannedContentBytes.SequenceEqual(
                    bytesToTest.Take(zipSpannedContentBytes.Length)))
                {
                    // NOTE Unusually spanned ZIP file, often a disk (*.z01), 
                    //  this will only match the first segment
                    return true;
                }
            }

            // Encrypted ZIP format
            offsetBytes = 0;
            bytesToTest = new byte[zipContextBytes.Length];
            readBytes = fileBytes.CopyBytes(
                bytesToTest,
                offsetBytes,
                zipContextBytes.Length);
            if (readBytes == zipContextBytes.Length)
            {
                if (zipContextBytes.SequenceEqual(
                    bytesToTest.Take(zipContextBytes.Length)))
                {
                    // NOTE Usually the 0x04034b50
                    return true;
                }
            }

            // PKLITE archive
            offsetBytes = 30;
            // This signature is not at the start of the file: with the 40000-byte buffer, bytes 30
            // to 35 are compared.
            bytesToTest = new byte[zipFixedContent2Bytes.Length];
            readBytes = fileBytes.CopyBytes(
                bytesToTest,
                offsetBytes,
                zipFixedContent2Bytes.Length);
            if (readBytes == zipFixedContent2Bytes.Length)
            {
                if (zipFixedContent2Bytes.SequenceEqual(
                    bytesToTest.Take(zipFixedContent2Bytes.Length)))
                {
                    return true;
                }
            }

            // PKSFX self-extracting archive
            offsetBytes = 526;
            bytesToTest = new byte[zipFixedContent3Bytes.Length];
            readBytes = fileBytes.CopyBytes(
                bytesToTest,
                offsetBytes,
                zipFixedContent3Bytes.Length);
            if (readBytes == zipFixedContent3Bytes.Length)
            {
                if (zipFixedContent3Bytes.SequenceEqual(
                    bytesToTest.Take(zipFixedContent3Bytes.Length)))
                {
                    return true;
                }
            }

            // WinZip self-extracting archive
            offsetBytes = 29152;
            // The farthest check compares bytes 29152 to 29157. A file shorter than that has zeros
            // there and cannot match.
            bytesToTest = new byte[zipFixedContent4Bytes.Length];
            readBytes = fileBytes.CopyBytes(
                bytesToTest,
                offsetBytes,
                zipFixedContent4Bytes.Length);
            if (readBytes == zipFixedContent4Bytes.Length)
            {
                if (zipFixedContent4Bytes.SequenceEqual(
                    bytesToTest.Take(zipFixedContent4Bytes.Length)))
                {
                    return true;
                }
            }

            // No signature matched at any tested offset, so the content is rejected as a zip.
            return false;
        }

        /// <summary>
        /// Works on the stream itself rather than a prefix. The format reported by
        /// CFB.GetCfbFileFormat must equal the expected extension. For mpp only, a mismatch gets a
        /// second chance: the whole stream is scanned as UTF-8 text for the MSProject marker.
        /// </summary>
        private static bool ValidateCfb(
            Stream data,
            SupportedExtension extensionType)
        {
            var fileFormat = CFB.GetCfbFileFormat(data);
            // Rewinds to byte 0, not to the caller's position, so the fallback scan and any later
            // reader start at the beginning.
            data.Position = 0;
            if (fileFormat == extensionType)
            {
                return true;
            }

            if (extensionType == SupportedExtension.mpp)
            {
                // leaveOpen is true, so disposing the reader does not close the caller's stream.
                // The 4096-size buffer only sets how the stream is read in chunks.
                using (var reader = new StreamReader(
                    data,
                    Encoding.UTF8,
                    false,
                    1024 * 4,
                    true))
                {
                    // ReadToEnd holds the entire remaining file in one string for this search, and
                    // a match anywhere in it is enough.
                    if (reader.ReadToEnd().Contains("MSProject"))
                    {
                        data.Position = 0;
                        return true;
                    }

                    // Rewinds after a miss as well, so a false result also leaves the stream at
                    // its start.
                    data.Position = 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the search string distinguishes xlsx, docx, pptx and vsdx here; ZipUtils's answer
        /// is returned unchanged.
        /// </summary>
        private static bool ValidateOfficeXFile(
            Stream fileStream,
            string searchString)
        {
            return ZipUtils
                .OfficeXDocumentContainTargetSearchString(
                    fileStream, searchString);
        }

        /// <summary>
        /// Accepts only when the first four bytes equal the fixed signature; nothing after them is
        /// examined.
        /// </summary>
        private static bool ValidatePdf(byte[] fileBytes)
        {
            byte[] pdfFixedContentBytes = { 0x25, 0x50, 0x44, 0x46 };
            var offsetBytes = 0;
            var bytesToTest = new byte[pdfFixedContentBytes.Length];
            var readBytes = fileBytes.CopyBytes(
                bytesToTest,
                offsetBytes,
                pdfFixedContentBytes.Length);
            if (readBytes == pdfFixedContentBytes.Length)
            {
                if (pdfFixedContentBytes.SequenceEqual(
                    bytesToTest.Take(pdfFixedContentBytes.Length)))
                {
                    // NOTE Valid PDF
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same shape as ValidatePdf but with an eight-byte signature at offset 0. A file shorter
        /// than eight bytes leaves zero padding in those positions and fails.
        /// </summary>
        private static bool ValidatePng(byte[] fileBytes)
        {
            byte[] pdfFixedContentBytes = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }; //iVBORw0KGgoA
            var offsetBytes = 0;
            var bytesToTest = new byte[pdfFixedContentBytes.Length];
            var readBytes = fileBytes.CopyBytes(
                bytesToTest,
                offsetBytes,
                pdfFixedContentBytes.Length);
            if (readBytes == pdfFixedContentBytes.Length)
            {
                if (pdfFixedContentBytes.SequenceEqual(
                    bytesToTest.Take(pdfFixedContentBytes.Length)))
                {
                    // NOTE Valid PNG
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the first four bytes once and compares them with five signatures that share their
        /// first three bytes and differ only in the fourth; any match accepts. readBytes is either
        /// 4 or 0, so all of the length guards pass or fail together.
        /// </summary>
        private static bool ValidateJpeg(byte[] fileBytes)
        {
            byte[] fixedContent1Bytes = { 0xFF, 0xD8, 0xFF, 0xE0 };
            byte[] fixedContent2Bytes = { 0xFF, 0xD8, 0xFF, 0xE1 };
            byte[] fixedContent3Bytes = { 0xFF, 0xD8, 0xFF, 0xE2 };
            byte[] fixedContent4Bytes = { 0xFF, 0xD8, 0xFF, 0xE3 };
            byte[] fixedContent5Bytes = { 0xFF, 0xD8, 0xFF, 0xE8 };

            var offsetBytes = 0;
            var bytesTotTest = new byte[fixedContent1Bytes.Length];
            var readBytes = fileBytes.CopyBytes(
                bytesTotTest,
                offsetBytes,
                fixedContent1Bytes.Length);

            if (readBytes == fixedContent1Bytes.Length)
            {
                if (fixedContent1Bytes.SequenceEqual(
                    bytesTotTest.Take(fixedContent1Bytes.Length)))
                {
                    // NOTE Valid JPEG
                    return true;
                }
            }
            if (readBytes == fixedContent2Bytes.Length)
            {
                if (fixedContent2Bytes.SequenceEqual(
                    bytesTotTest.Take(fixedContent2Bytes.Length)))
                {
                    // NOTE Valid JPEG
                    return true;
                }
            }
            if (readBytes == fixedContent3Bytes.Length)
            {
                if (fixedContent3Bytes.SequenceEqual(
                    bytesTotTest.Take(fixedContent3Bytes.Length)))
                {
                    // NOTE Valid JPEG
                    return true;
                }
            }
            if (readBytes == fixedContent4Bytes.Length)
            {
                if (fixedContent4Bytes.SequenceEqual(
                    bytesTotTest.Take(fixedContent4Bytes.Length)))
                {
                    // NOTE Valid JPEG
                    return true;
                }
            }
            if (readBytes == fixedContent5Bytes.Length)
            {
                if (fixedContent5Bytes.SequenceEqual(
                    bytesTotTest.Take(fixedContent5Bytes.Length)))
                {
                    // NOTE Valid JPEG
                    return true;
                }
            }
            // None of the five variants of the fourth byte matched.
            return false;
        }

        /// <summary>
        /// Checks txt and csv files. A leading XML declaration hands the file to ValidateXml.
        /// Otherwise a byte order mark picks the decoding, with UTF-8 as the default, and the
        /// decoded characters are scanned. The scan fails on any control character other than CR,
        /// LF, tab and the listed separators. An empty stream or an exception returns
        /// DefaultReturn.
        /// </summary>
        private static bool ValidateTxt(Stream fileStream)
        {
            // Sized to the whole stream, but at most BytesToRead bytes are filled. The rest is
            // never examined, since every prefix check here uses at most five bytes.
            var fileBytes = new byte[fileStream.Length];
            var txtEncoding = Encoding.UTF8;
            long initStreamPosition = fileStream.Position;
            try
            {
                // For example, a 120-byte file reads all 120 bytes, while a 1 MB file reads only
                // its first 40000.
                var byteCount = fileBytes.Length < BytesToRead ? fileBytes.Length : BytesToRead;
                // NOTE Copy Maximum of Allowed Bytes to Decide Encoding.
                if (fileStream.Read(fileBytes, 0, byteCount) > 0)
                {
                    #region XML File check

                    int offsetBytes = 0;
                    byte[] xmlFixedContentBytes = { 0x3C, 0x3F, 0x78, 0x6D, 0x6C }; //'<?xml'
                    byte[] tempFixedContentBytes = new byte[xmlFixedContentBytes.Length];
                    // For a file under five bytes the copy throws, CopyBytes returns 0, and the
                    // XML check is skipped.
                    var copyByteCount = fileBytes.CopyBytes(
                        tempFixedContentBytes,
                        offsetBytes,
                        xmlFixedContentBytes.Length);
                    if (copyByteCount == xmlFixedContentBytes.Length)
                    {
                        // Valid XML file
                        if (xmlFixedContentBytes.SequenceEqual(
                            tempFixedContentBytes.Take(xmlFixedContentBytes.Length)))
                        {
                            // With an XML declaration, the result depends only on whether the
                            // whole document parses; the control-character scan is skipped.
                            return ValidateXml(fileStream);
                        }
                    }
                    #endregion XML File check

                    #region TXT files

                    // Undoes the prefix Read, so that when no byte order mark is found, decoding
                    // starts at byte 0.
                    fileStream.Position = 0;

                    // UTF32 Encoding Big-Endian
                    byte[] byteOrderMarkUtf32BigEndian = new UTF32Encoding(true, true).GetPreamble();
                    // Both UTF-32 marks are four bytes long, so one four-byte copy serves both
                    // comparisons.
                    byte[] byteOrderMarkUtf32LittleEndian = new UTF32Encoding().GetPreamble();
                    tempFixedContentBytes = new byte[byteOrderMarkUtf32BigEndian.Length];
                    copyByteCount = fileBytes.CopyBytes(
                        tempFixedContentBytes,
                        offsetBytes,
                        byteOrderMarkUtf32BigEndian.Length);
                    if (copyByteCount == byteOrderMarkUtf32BigEndian.Length)
                    {
                        // Valid TXT file
                        if (byteOrderMarkUtf32BigEndian.SequenceEqual(
                            tempFixedContentBytes.Take(byteOrderMarkUtf32BigEndian.Length)))
                        {
                            // The UTF-32 cases rewind to 0 rather than skip the mark, so the
                            // reader also decodes the mark. That character is a format character,
                            // not a control character, so it does not fail the scan.
                            txtEncoding = new UTF32Encoding(true, true);
                            fileStream.Position = 0;
                        }

                        // UTF32 LittleEndian Encoding
                        // Valid TXT file
                        if (copyByteCount == byteOrderMarkUtf32LittleEndian.Length &&
                            byteOrderMarkUtf32LittleEndian.SequenceEqual(
                            tempFixedContentBytes.Take(byteOrderMarkUtf32LittleEndian.Length)))
                        {
                            txtEncoding = new UTF32Encoding();
                            fileStream.Position = 0;
                        }
                    }

                    // UTF 8
                    var byteOrderMarkUtf8 = System.Text.Encoding.UTF8.GetPreamble();
                    tempFixedContentBytes = new byte[byteOrderMarkUtf8.Length];
                    copyByteCount = fileBytes.CopyBytes(
                        tempFixedContentBytes,
                        offsetBytes,
                        byteOrderMarkUtf8.Length);
                    if (copyByteCount == byteOrderMarkUtf8.Length)
                    {
                        // Valid TXT file
                        if (byteOrderMarkUtf8.SequenceEqual(
                            tempFixedContentBytes.Take(byteOrderMarkUtf8.Length)))
                        {
                            txtEncoding = Encoding.UTF8;
                            // Places the reader just past the three-byte UTF-8 mark, so the mark
                            // is not decoded.
                            fileStream.Position = byteOrderMarkUtf8.Length;
                        }
                    }

                    // UTF16 LittleEndian
                    var byteOrderMarkUtf16 = System.Text.Encoding.Unicode.GetPreamble();
                    var byteOrderMarkUtf16BigEndian =
                        System.Text.Encoding.BigEndianUnicode.GetPreamble();
                    // Both UTF-16 marks are two bytes long, so one two-byte copy serves both
                    // tests. The little-endian test is skipped once UTF-32 is chosen, because the
                    // UTF-32 little-endian mark begins with the UTF-16 little-endian mark and
                    // would otherwise be re-read as UTF-16.
                    tempFixedContentBytes = new byte[byteOrderMarkUtf16.Length];
                    copyByteCount = fileBytes.CopyBytes(
                        tempFixedContentBytes,
                        offsetBytes,
                        byteOrderMarkUtf16.Length);
                    // Valid TXT file
                    if (!(txtEncoding is UTF32Encoding) &&
                        copyByteCount == byteOrderMarkUtf16.Length &&
                        byteOrderMarkUtf16.SequenceEqual(
                        tempFixedContentBytes.Take(byteOrderMarkUtf16.Length)))
                    {
                        txtEncoding = Encoding.Unicode;
                        // Skips past the two-byte mark.
                        fileStream.Position = byteOrderMarkUtf16.Length;
                    }

                    // UTF16 BigEndian
                    // Valid TXT file
                    if (copyByteCount == byteOrderMarkUtf16BigEndian.Length &&
                        byteOrderMarkUtf16BigEndian.SequenceEqual(
                        tempFixedContentBytes.Take(byteOrderMarkUtf16BigEndian.Length)))
                    {
                        txtEncoding = Encoding.BigEndianUnicode;
                        // No UTF-32 mark starts with these two bytes, so this test needs no UTF-32
                        // guard.
                        fileStream.Position = byteOrderMarkUtf16BigEndian.Length;
                    }

                    #endregion TXT files

                    // leaveOpen keeps the caller's stream usable after the reader is disposed at
                    // the end of this block.
                    using var reader = new BinaryReader(fileStream, txtEncoding, leaveOpen: true);
                    int readCount = 0;
                    // ReadChars takes an int, so longer streams are capped. For these encodings
                    // the character count never exceeds the byte count, so a smaller file is read
                    // to its end.
                    if (fileStream.Length > int.MaxValue)
                    {
                        readCount = int.MaxValue - 1;
                    }
                    else
                    {
                        readCount = (int)fileStream.Length;
                    }

                    // Stops at the end of the stream or after readCount characters, whichever
                    // comes first.
                    var content = reader.ReadChars(readCount);
                    foreach (char letter in content)
                    {
                        // For example, a tab passes. A NUL character fails, as happens when UTF-16
                        // text without a byte order mark is decoded as UTF-8.
                        if (System.Char.GetUnicodeCategory(letter) ==
                            System.Globalization.UnicodeCategory.Control)
                        {
                            switch (letter)
                            {
                                case '\r':  // Carraige Return
                                case '\n':  // New Line
                                case '\t':  // Tab
                                case (char)0x0085:  // \N{NEXT LINE} 		NEL	133
                                case (char)0x2028:  // \N{LINE SEPARATOR} 	LS	8232
                                case (char)0x2029:  // \N{PARAGRAPH SEPARATOR} 	PS	8233
                                    break;
                                default:
                                    LogHelper.WriteInfo(
                                        LogSubjects.System,
                                        $"Validation of text failed with encoding " +
                                        $"code page {txtEncoding.CodePage} " +
                                        $"and name {txtEncoding.EncodingName}, content {content}");
                                    // A single disallowed character is enough to reject the file.
                                    return false;
                            }
                        }
                    }

                    // Every character was either printable or one of the allowed separators.
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteError(
                    LogSubjects.System,
                    "Exception in validating of file by extension.",
                    ex);
                // Decoding and I/O errors pass the file through instead of rejecting it.
                return DefaultReturn;
            }
            finally
            {
                fileStream.Position = initStreamPosition;
            }

            // Reached when the first Read returns zero bytes, meaning the stream is empty from its
            // current position; such files pass.
            return DefaultReturn;
        }

        /// <summary>
        /// Loads the whole stream from byte 0 as an XmlDocument. Well-formedness is the only test,
        /// and any load exception gives false. The caller's position is put back in finally.
        /// </summary>
        private static bool ValidateXml(Stream fileStream)
        {
            long initStreamPosition = fileStream.Position;
            try
            {
                var xml = new XmlDocument();
                fileStream.Position = 0;
                xml.Load(fileStream);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                fileStream.Position = initStreamPosition;
            }
        }

        /// <summary>
        /// Copies the entire stream from byte 0 into memory and parses it with JToken.Parse, so the
        /// root does not have to be an object or array. Parse errors are logged and give false, and
        /// the caller's position is restored.
        /// </summary>
        private static bool ValidateJson(Stream fileStream)
        {
            long initStreamPosition = fileStream.Position;

            try
            {
                fileStream.Position = 0;

                Stream newStream = new MemoryStream();
                fileStream.CopyTo(newStream);

                newStream.Position = 0;

                // The true flag lets a byte order mark override the UTF-8 default.
                using var reader = new StreamReader(newStream, System.Text.Encoding.UTF8, true);
                _ = JToken.Parse(reader.ReadToEnd());

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.System, ex.Message, ex);
                return false;
            }
            finally
            {
                fileStream.Position = initStreamPosition;
            }
        }

        /// <summary>
        /// Requires the stream to parse as XML and to contain at least one element named types,
        /// message, portType or binding, either bare or with the wsdl prefix. GetElementsByTagName
        /// matches the qualified name, so these names under any other prefix do not count. A parse
        /// failure gives false.
        /// </summary>
        private static bool ValidateWsdl(Stream fileStream)
        {
            long initStreamPosition = fileStream.Position;

            try
            {
                var xml = new XmlDocument();
                fileStream.Position = 0;
                xml.Load(fileStream);

                var types = xml.GetElementsByTagName("types");
                var typesCustom = xml.GetElementsByTagName("wsdl:types");

                var message = xml.GetElementsByTagName("message");
                var messageCustom = xml.GetElementsByTagName("wsdl:message");

                var portType = xml.GetElementsByTagName("portType");
                var portTypeCustom = xml.GetElementsByTagName("wsdl:portType");

                var binding = xml.GetElementsByTagName("binding");
                var bindingCustom = xml.GetElementsByTagName("wsdl:binding");

                bool typeFlag = false;
                bool messageFlag = false;
                bool portTypeFlag = false;
                bool bindingFlag = false;

                if (types.Count > 0 || typesCustom.Count > 0)
                {
                    typeFlag = true;
                }
                if (message.Count > 0 || messageCustom.Count > 0)
                {
                    messageFlag = true;
                }
                if (portType.Count > 0 || portTypeCustom.Count > 0)
                {
                    portTypeFlag = true;
                }
                if (binding.Count > 0 || bindingCustom.Count > 0)
                {
                    bindingFlag = true;
                }

                // One of the four sections is enough; for example, a document with only a
                // wsdl:message element passes.
                if (typeFlag || messageFlag || portTypeFlag || bindingFlag)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                fileStream.Position = initStreamPosition;
            }
        }

        /// <summary>
        /// Copies bytesToCopy bytes from offset into the start of bytesToTest and returns that
        /// count. It returns 0 instead if Buffer.BlockCopy throws, as it does when offset plus
        /// count runs past either array. Callers compare the result with the expected length to
        /// skip checks that do not fit.
        /// </summary>
        private static int CopyBytes(
            this byte[] fileBytes,
            byte[] bytesToTest,
            int offset,
            int bytesToCopy)
        {
            try
            {
                Buffer.BlockCopy(fileBytes, offset, bytesToTest, 0, bytesToCopy);
                return bytesToCopy;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Strips leading and trailing dots and parses case-insensitively, so ".PDF", "pdf." and
        /// "Pdf" all give pdf; anything else gives unknown. A null extension throws here, before
        /// the stream is touched.
        /// </summary>
        private static SupportedExtension IsExtensionSupported(string extension)
        {
            var trimmedExtension = extension.Trim('.');

            if (Enum.TryParse<SupportedExtension>(trimmedExtension, true, out var supportedExtension))
            {
                return supportedExtension;
            }

            return SupportedExtension.unknown;
        }
    }
}
