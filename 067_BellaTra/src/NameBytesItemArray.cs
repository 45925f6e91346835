/*
 * An ArrayList of NameBytesItem with a typed indexer and buffer round-trip: an int count followed
 * by each item in its own format.
 */
namespace BellaTra
{
   using System.Collections;

   using QuanoLix;

	public class NameBytesItemArray:ArrayList
   {
		public NameBytesItemArray():base(2)
      {
      }

		public NameBytesItemArray(int aSize):
         base(aSize)
      {
      }

		/// <summary>
		/// This hides the base indexer, so code holding the list as an ArrayList gets untyped
		/// access with no cast.
		/// </summary>
		public new NameBytesItem this[int index]
      {
         // Throws InvalidCastException if a non-NameBytesItem was added through the base Add.
         get	{return (NameBytesItem) base[index];}
         set	{base[index] = value;}
      }

      public void GetFromBuffer(AlfaBuffer aBuffer)
	   {
         // Clearing first makes reading replace the contents rather than append to them.
         Clear();
         int aSize= aBuffer.GetInt();
         for (int aIndex= 0;aIndex < aSize;aIndex++)
         {
            NameBytesItem aNBI= new NameBytesItem();
            aNBI.GetFromBuffer(aBuffer);	
            Add(aNBI);
         }
      }

      public void PutIntoBuffer(AlfaBuffer aBuffer)
      {
			int aSize= Count;
			aBuffer.Put(aSize);

			for (int aIndex= 0;aIndex < aSize;aIndex++)
			{
				this[aIndex].PutIntoBuffer(aBuffer);
			}
      }
	}
}
