using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace QuanoLix.Utilities
{
    /// <summary>
    /// Reads the directory of a Compound File Binary (CFB, OLE2) file and tells which Office
    /// format it holds, from the names of the streams and storages in it (FileTypeValidator
    /// compares the result with the extension of an upload).
    /// </summary>
    internal static class CFB
    {
        private static readonly byte[] Signature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        private const int HeaderSize = 512;
        private const int DirEntrySize = 128;
        private const uint MaxRegularSector = 0xFFFFFFFA;

        /// <summary>
        /// The format of the compound file in data, read from its current position: doc (a
        /// "WordDocument" stream), xls ("Workbook" or "Book"), ppt ("PowerPoint Document"), vsd
        /// ("VisioDocument"), pub ("Quill" storage), mpp (a project stream "   1..." storage);
        /// unknown when data is not a compound file or holds none of these.
        /// </summary>
        public static FileTypeValidator.SupportedExtension GetCfbFileFormat(Stream data)
        {
            byte[] file;
            try
            {
                file = ReadAll(data);
            }
            catch (IOException)
            {
                return FileTypeValidator.SupportedExtension.unknown;
            }

            ICollection<string> names = ReadDirectoryNames(file);
            if (names.Contains("WordDocument"))
                return FileTypeValidator.SupportedExtension.doc;
            if (names.Contains("Workbook") || names.Contains("Book"))
                return FileTypeValidator.SupportedExtension.xls;
            if (names.Contains("PowerPoint Document"))
                return FileTypeValidator.SupportedExtension.ppt;
            if (names.Contains("VisioDocument"))
                return FileTypeValidator.SupportedExtension.vsd;
            if (names.Contains("Quill"))
                return FileTypeValidator.SupportedExtension.pub;
            foreach (string name in names)
            {
                // MS Project keeps its data in storages named "   1", "   112", "   114" ...
                if (name.Length > 3 && name.StartsWith("   1", StringComparison.Ordinal))
                    return FileTypeValidator.SupportedExtension.mpp;
            }
            return FileTypeValidator.SupportedExtension.unknown;
        }

        private static byte[] ReadAll(Stream data)
        {
            using (var ms = new MemoryStream())
            {
                data.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>The names of all directory entries; empty for a file that is no valid compound file.</summary>
        private static ICollection<string> ReadDirectoryNames(byte[] file)
        {
            var names = new HashSet<string>(StringComparer.Ordinal);
            if (file.Length < HeaderSize)
                return names;
            for (int i = 0; i < Signature.Length; i++)
            {
                if (file[i] != Signature[i])
                    return names;
            }

            int sectorShift = BitConverter.ToUInt16(file, 0x1E);
            if (sectorShift != 9 && sectorShift != 12)
                return names;
            int sectorSize = 1 << sectorShift;
            uint firstDirSector = BitConverter.ToUInt32(file, 0x30);
            List<uint> fat = ReadFat(file, sectorSize);

            var visited = new HashSet<uint>();
            uint sector = firstDirSector;
            while (sector <= MaxRegularSector && visited.Add(sector))
            {
                long offset = (long)(sector + 1) * sectorSize;
                if (offset + sectorSize > file.Length)
                    break;
                for (int e = 0; e < sectorSize / DirEntrySize; e++)
                {
                    int entry = (int)offset + e * DirEntrySize;
                    int nameLength = BitConverter.ToUInt16(file, entry + 0x40);
                    byte type = file[entry + 0x42];
                    // Type 0 marks an unused entry; the length counts the terminating zero.
                    if (type == 0 || nameLength < 2 || nameLength > 64)
                        continue;
                    names.Add(Encoding.Unicode.GetString(file, entry, nameLength - 2));
                }
                if (sector >= fat.Count)
                    break;
                sector = fat[(int)sector];
            }
            return names;
        }

        /// <summary>The file allocation table, read through the header's DIFAT and the DIFAT sector chain.</summary>
        private static List<uint> ReadFat(byte[] file, int sectorSize)
        {
            var fatSectors = new List<uint>();
            for (int i = 0; i < 109; i++)
            {
                uint s = BitConverter.ToUInt32(file, 0x4C + i * 4);
                if (s <= MaxRegularSector)
                    fatSectors.Add(s);
            }
            uint difat = BitConverter.ToUInt32(file, 0x44);
            var visited = new HashSet<uint>();
            while (difat <= MaxRegularSector && visited.Add(difat))
            {
                long offset = (long)(difat + 1) * sectorSize;
                if (offset + sectorSize > file.Length)
                    break;
                int perSector = sectorSize / 4 - 1;
                for (int i = 0; i < perSector; i++)
                {
                    uint s = BitConverter.ToUInt32(file, (int)offset + i * 4);
                    if (s <= MaxRegularSector)
                        fatSectors.Add(s);
                }
                difat = BitConverter.ToUInt32(file, (int)offset + perSector * 4);
            }

            var fat = new List<uint>();
            foreach (uint s in fatSectors)
            {
                long offset = (long)(s + 1) * sectorSize;
                if (offset + sectorSize > file.Length)
                    break;
                for (int i = 0; i < sectorSize / 4; i++)
                    fat.Add(BitConverter.ToUInt32(file, (int)offset + i * 4));
            }
            return fat;
        }
    }
}
