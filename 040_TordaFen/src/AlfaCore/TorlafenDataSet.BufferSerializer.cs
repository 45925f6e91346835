using QuanoLix;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;

namespace AlfaCore
{
    public partial class AlfaDataSet : IDisposable
    {
        public partial class AlfaDataSetBufferSerializer : IDisposable
        {
            /// <summary>
            /// Static entry point that creates a serializer, writes the data set into the buffer
            /// and returns the serializer, so the caller owns it and must dispose it to release its
            /// rows buffer.
            /// </summary>
            public static AlfaDataSetBufferSerializer Serialize(AlfaDataSet ds, AlfaBuffer aBuffer, bool bEnableRowsSegment = false, int? aRowsSegmentSize = null)
            {
                // The single segment size is passed as both constructor arguments; without a size,
                // the constructor defaults apply.
                var s = aRowsSegmentSize != null ? new AlfaDataSetBufferSerializer(aRowsSegmentSize.Value, aRowsSegmentSize.Value) : new AlfaDataSetBufferSerializer();
                s.SerializeImpl(ds, aBuffer, bEnableRowsSegment);
                return s;
            }

            /// <summary>
            /// Reads the stream header. The leading int must match FormatIndicator and the version
            /// byte must fall in 2..10. Any other value throws, so an older or foreign stream is
            /// rejected before any field is read.
            /// </summary>
            static byte ReadSerializedStreamVersion(AlfaBuffer aBuffer)
            {
                // The int and the version byte are consumed even when the check fails, so the
                // buffer position is not restored on error.
                if (aBuffer.GetInt() == FormatIndicator)
                {
                    var formatVersion = aBuffer.GetByte();
                    if (formatVersion >= 2 && formatVersion <= 10)
                    {
                        return formatVersion;
                    }
                }
                throw new AlfaSerializationException(Tr.Translate("The serialized data set is not compatible with the current version of the application."));
            }

            /// <summary>
            /// Deserializes a dataset from a buffer.
            /// <para>
            /// If <paramref name="aFirstRecordOffset"/> and/or <paramref name="aRecordsCount"/> are provided, the method will deserialize only the rows from the buffer whose indexes are in the range [aFirstRecordOffset, aFirstRecordOffset+aRecordsCount-1].<br/>
            /// If <paramref name="aFirstRecordOffset"/> and <paramref name="aRecordsCount"/> are both <see langword="null"/>, the method will deserialize all rows in the buffer. <br/>
            /// If only <paramref name="aFirstRecordOffset"/> is provided and <paramref name="aRecordsCount"/> is <see langword="null"/>, the method will deserialize all rows from the buffer starting from the row at <paramref name="aFirstRecordOffset"/>. <br/>
            /// If only <paramref name="aRecordsCount"/> is provided and <paramref name="aFirstRecordOffset"/> is <see langword="null"/>, the method will deserialize the first <paramref name="aRecordsCount"/> rows from the buffer.
            /// </para>
            /// <para>
            /// By default, a root dataset may be rendered as a "tabs" view or, if it has the view role client-side, as a multirow view. <br/>
            /// Depending on which option is used, the amount of data in the dataset may be quite significant if all rows are deserialized, even when using a view. <br/>
            /// <paramref name="aFirstRecordOffset"/> and <paramref name="aRecordsCount"/> may be used to control the amount of rows deserialized from the dataset, allowing to only load the rows requested.
            /// </para>
            /// <para>
            /// Only the root dataset should be deserialized in this manner by setting <paramref name="aFirstRecordOffset"/>/<paramref name="aRecordsCount"/>. Child datasets should always be deserialized in full.
            /// </para>
            /// </summary>
            /// <param name="ds">The dataset to store the deserialized contents of the buffer into.</param>
            /// <param name="aBuffer">The buffer to deserialize the dataset from.</param>
            /// <param name="aFirstRecordOffset">The index of the first row to deserialize. If <see langword="null"/>, start deserializing from the first row in the buffer. Offset is zero-based.</param>
            /// <param name="aRecordsCount">The number of rows to deserialize. If <see langword="null"/>, deserialize all rows from <paramref name="aFirstRecordOffset"/> to the end of the buffer.</param>
            /// <param name="aRowsBufferProvider">A factory method for the buffer to use to store the deserialized rows in memory. If omitted, using an in-memory buffer.</param>
            /// <returns>The total number of rows in the serialized dataset, read from the buffer.</returns>
            public static int Deserialize(AlfaDataSet ds, AlfaBuffer aBuffer, int? aFirstRecordOffset = null, int? aRecordsCount = null, Func<long, int, byte[]> aRowsBufferProvider = null)
            {
                // A fresh serializer is used for each call. It is not returned, so nothing here
                // disposes it.
                var s = new AlfaDataSetBufferSerializer();
                return s.DeserializeImpl(ds, aBuffer, aFirstRecordOffset, aRecordsCount, aRowsBufferProvider);
            }

            public static AlfaSerializedDataSet GetSerializedDataSet(AlfaDataSet aDs)
            {
                // The serialized data set is itself the target buffer, which is why it is passed
                // to Serialize as a TorlafenBuffer.
                AlfaSerializedDataSet aSds = new AlfaSerializedDataSet(aDs);
                Serialize(aDs, aSds).Dispose();
                return aSds;
            }

            /// <summary>
            /// Deserializes a dataset from a serialized dataset.
            /// <para>
            /// (See <see cref="Deserialize(TorlafenDataSet, TorlafenBuffer, int?, int?, Func{long, int, byte[]})"/> for usage of <paramref name="aFirstRecordOffset"/>/<paramref name="aRecordsCount"/>).
            /// </para>
            /// </summary>
            /// <param name="aSerializedDataSet">The serialized dataset to deserialize from.</param>
            /// <param name="aTargetDataSet">The target dataset to deserialize into.</param>
            /// <param name="aFirstRecordOffset">See <see cref="Deserialize(TorlafenDataSet, TorlafenBuffer, int?, int?, Func{long, int, byte[]})"/></param>
            /// <param name="aRecordsCount">See <see cref="Deserialize(TorlafenDataSet, TorlafenBuffer, int?, int?, Func{long, int, byte[]})"/></param>
            /// <param name="aRowsBufferProvider">A factory method for the buffer to use to store the deserialized rows in memory. If omitted, using an in-memory buffer.</param>
            /// <returns>The total number of rows in the serialized dataset.</returns>
            public static int DeserializeDataSet(AlfaSerializedDataSet aSerializedDataSet, AlfaDataSet aTargetDataSet, int? aFirstRecordOffset = null, int? aRecordsCount = null, Func<long, int, byte[]> aRowsBufferProvider = null)
            {
                // The target is attached to the serialized wrapper before the rows are read, so
                // the wrapper refers to the data set being filled.
                aSerializedDataSet.DS = aTargetDataSet;
                return Deserialize(aTargetDataSet, aSerializedDataSet, aFirstRecordOffset, aRecordsCount, aRowsBufferProvider);
            }

            /// <summary>
            /// Standard dispose pattern. Only the managed RowsBuffer is released, and only once.
            /// The flag makes repeated Dispose calls a no-op.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        if (RowsBuffer != null)
                        {
                            RowsBuffer.Dispose();
                            // Cleared after disposing so that a later dispose or access cannot
                            // reach the disposed buffer.
                            RowsBuffer = null;
                        }
                    }

                    disposedValue = true;
                }
            }

            public void Dispose()
            {
                // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
                Dispose(disposing: true);
            }
        }

        /// <summary>
        /// Describes a view to resolve: the view type and name plus filter data passed along with
        /// it.
        /// </summary>
        protected class FindResolutionViewData
        {
            public AlfaViewType ViewType;
            public string ViewName;
            public string FilterData;
        }

        /// <summary>
        /// Enumerates all references in the dataset including both direct and indirect references to all nested levels.
        /// </summary>
        public IEnumerable<AlfaReference> AllReferences
        {
            // Depth-first, pre-order walk over the row tree. It uses an explicit stack of
            // enumerators rather than recursion, so deep nesting cannot overflow the call stack. A
            // parent's reference is yielded before those of its children.
            get
            {
                // An empty root yields nothing. Nested rows are only reached through root rows.
                if (rows.Count == 0)
                {
                    yield break;
                }

                var rowIterators = new Stack<IEnumerator<AlfaDataSetRow>>();
                rowIterators.Push(rows.GetEnumerator());

                while (rowIterators.Count > 0 && rowIterators.Peek() is var currentRowIterator)
                {
                    // When a level is exhausted it is popped and the walk resumes with the
                    // parent's next row.
                    if (!currentRowIterator.MoveNext())
                    {
                        rowIterators.Pop();
                        continue;
                    }

                    AlfaDataSetRow row = currentRowIterator.Current;
                    var reference = row.Reference;
                    // The row may not have a reference but still contain child references further down the hierarchy.
                    if (!AlfaReference.IsNullOrEmpty(reference))
                    {
                        yield return reference;
                    }

                    AlfaDataSetRowArray childRows = row.Rows;
                    // Null or empty child collections are skipped, so no enumerator is pushed that
                    // would immediately be popped again.
                    if (childRows?.Count > 0)
                    {
                        rowIterators.Push(childRows.GetEnumerator());
                    }
                }
            }
        }
    }

}
