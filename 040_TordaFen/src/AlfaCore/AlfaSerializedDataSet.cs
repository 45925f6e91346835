using System;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// A buffer holding a serialized data set, together with the data set (DS) it is written
    /// from or read into. Knowing that data set lets column infos be stored as an index into
    /// its columns instead of in full.
    /// </summary>
    public class AlfaSerializedDataSet : AlfaBuffer
    {
        /// <summary>Marks a null column info in the buffer.</summary>
        const int NullColInfo = -1;
        /// <summary>Marks a column info written in full, followed by its stream version.</summary>
        const int InlineColInfo = -2;
        /// <summary>The stream version in which a full column info is written.</summary>
        const byte InlineColInfoVersion = 10;

        /// <summary>
        /// An empty buffer to serialize aDs into.
        /// </summary>
        public AlfaSerializedDataSet(AlfaDataSet aDs) : base()
        {
            DS = aDs;
        }

        /// <summary>
        /// A buffer over serialized bytes; DS is set by whoever deserializes it.
        /// </summary>
        public AlfaSerializedDataSet(byte[] aMemory) : base(aMemory)
        {
        }

        public AlfaDataSet DS { get; set; }

        /// <summary>
        /// Creates the data set that is read from aBuffer next. When the buffer belongs to a
        /// data set, the new one works with the same model source.
        /// </summary>
        public static AlfaDataSet CreateDataSet(AlfaBuffer aBuffer)
        {
            AlfaDataSet ds = new AlfaDataSet();
            AlfaSerializedDataSet sds = aBuffer as AlfaSerializedDataSet;
            if (sds != null && sds.DS != null && sds.DS.ModelSource != null)
                ds.ModelSource = sds.DS.ModelSource;
            return ds;
        }

        /// <summary>
        /// Writes a column info as its index among all columns of the buffer's data set. A
        /// column info that is not one of them, or a buffer without a data set, gets the column
        /// info written in full, so that GetColInfoFromIndexInBuffer can always read it back.
        /// </summary>
        public static void PutColInfoAsIndexToBuffer(AlfaDataSetColInfo aColInfo, AlfaBuffer aBuffer)
        {
            if (aColInfo == null)
            {
                aBuffer.Put(NullColInfo);
                return;
            }
            AlfaDataSetColInfoArray columns = GetAllColumns(aBuffer);
            int index = columns == null ? -1 : columns.IndexOf(aColInfo);
            if (index >= 0)
            {
                aBuffer.Put(index);
            }
            else
            {
                aBuffer.Put(InlineColInfo);
                aBuffer.Put(InlineColInfoVersion);
                aColInfo.PutIntoBuffer(aBuffer);
            }
        }

        /// <summary>
        /// Reads a column info written by PutColInfoAsIndexToBuffer. An index is looked up among
        /// all columns of the buffer's data set, whose header must have been read already.
        /// </summary>
        public static AlfaDataSetColInfo GetColInfoFromIndexInBuffer(AlfaBuffer aBuffer)
        {
            int index = aBuffer.GetInt();
            if (index == NullColInfo)
                return null;
            if (index == InlineColInfo)
            {
                byte version = aBuffer.GetByte();
                AlfaDataSetColInfo colInfo = new AlfaDataSetColInfo();
                colInfo.GetFromBuffer(aBuffer, version);
                return colInfo;
            }
            AlfaDataSetColInfoArray columns = GetAllColumns(aBuffer);
            if (columns == null || index < 0 || index >= columns.Count)
                throw new AlfaCoreException(Tr.Translate("The serialized column information refers to a column that does not exist in the data set."));
            return columns[index];
        }

        static AlfaDataSetColInfoArray GetAllColumns(AlfaBuffer aBuffer)
        {
            AlfaSerializedDataSet sds = aBuffer as AlfaSerializedDataSet;
            if (sds == null || sds.DS == null || sds.DS.Info == null)
                return null;
            return sds.DS.Info.GetAllColumns();
        }
    }
}
