// Stand-in for InstallShield's Msi.Record (InstallShield.Interop.Msi, not served by NuGet): only
// the members this product calls.
using System;
using System.Collections.Generic;

namespace InstallShield.Interop
{
    public static partial class Msi
    {
        /// <summary>
        /// A message record: field 0 is the format text, fields 1 and up fill its [1], [2]...
        /// </summary>
        public sealed class Record : IDisposable
        {
            private readonly int fieldCount;
            private readonly Dictionary<int, string> fields = new Dictionary<int, string>();

            public Record(int fieldCount)
            {
                if (fieldCount < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(fieldCount));
                }
                this.fieldCount = fieldCount;
            }

            public void SetString(int field, string value)
            {
                if (field < 0 || field > fieldCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(field));
                }
                fields[field] = value;
            }

            public void Dispose()
            {
                fields.Clear();
            }

            internal int CreateMsiRecord()
            {
                int recordHandle = NativeMethods.MsiCreateRecord((uint)fieldCount);
                if (recordHandle == 0)
                {
                    throw new InvalidOperationException("Windows Installer could not create a record.");
                }

                foreach (var pair in fields)
                {
                    NativeMethods.MsiRecordSetString(recordHandle, (uint)pair.Key, pair.Value ?? string.Empty);
                }
                return recordHandle;
            }
        }
    }
}
