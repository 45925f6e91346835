/*
 * Keeps a list of AlfaDataSet objects and moves it to and from an AlfaBuffer as a count followed
 * by each dataset's own record. Add returns the new item's index.
 */
using System.Collections.Generic;

namespace AlfaCore
{
    public class AlfaDataSetArray : List<AlfaDataSet>
    {
        public AlfaDataSetArray() : base() { }
        public AlfaDataSetArray(int aSize) : base(aSize) { }

        public int Add(AlfaDataSet aDataSet)
        {
            base.Add(aDataSet);
            return Count - 1;
        }

        public void PutIntoBuffer(QuanoLix.AlfaBuffer aBuffer)
        {
            int iCount = Count;
            aBuffer.Put(iCount);
            for (int i = 0; i < iCount; i++)
            {
                this[i].PutIntoBuffer(aBuffer);
            }
        }

        public virtual void GetFromBuffer(QuanoLix.AlfaBuffer aBuffer)
        {
            Clear();

            // The stored count drives the loop, and Capacity is set to it before any dataset is
            // read.
            int iCount = aBuffer.GetInt();
            Capacity = iCount;
            for (int i = 0; i < iCount; i++)
            {
                AlfaDataSet newChild = new AlfaDataSet();
                newChild.GetFromBuffer(aBuffer);
                Add(newChild);
            }
        }

    }
}
