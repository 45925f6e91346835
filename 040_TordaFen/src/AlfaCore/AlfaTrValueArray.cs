using System;
using System.Text;

using QuanoLix;
using System.IO;

namespace AlfaCore
{
	/// <summary>
	/// Implements an array of AlfaTrValue objects
	/// </summary>
	public class AlfaTrValueArray : QuanoLix.AlfaObjectArray
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public AlfaTrValueArray() : base() {}
        
		/// <summary>
		/// Constructor with initialization
		/// </summary>
		/// <param name="iCount">Capacity to be used in construction</param>
		public AlfaTrValueArray(int iCount) : base(iCount) {}

		/// <summary>
		/// Cloning constructor 
		/// </summary>
		/// <param name="anArray">An array of strings to be used for construction</param>
		public AlfaTrValueArray(AlfaTrValueArray anArray) : base(anArray.Capacity)
		{
			foreach (AlfaTrValue v in anArray)
			{
				this.Add(new AlfaTrValue(v.Datum, v.CultureID));
			}
		}

		#region Accessors
		/// <summary>
		/// Accessor for the items of the array
		/// </summary>
		public new AlfaTrValue this [int index]
		{
			set	{ base[index] = value; }
			get	{ return (AlfaTrValue)base[index];	}
		}
		#endregion Accessors

		#region Functions
        /// <summary>
        /// Adds an AlfaTrValue with a string and a culture
        /// </summary>
        /// <param name="aTrVal">String translation to be added</param>
        /// <param name="culture">Corresponding cultureID</param>
        public void Add(string aTrVal, int culture)
		{
			Add(new AlfaTrValue(aTrVal, culture));
		}

		/// <summary>
		/// Override the ADD method to ensure uniqueness of added translations
		/// </summary>
		/// <param name="aTrVal">AlfaTrValue object, to be added</param>
		public void Add(AlfaTrValue aTrVal)
		{
			if (Contains(aTrVal.CultureID))
				Remove(aTrVal.CultureID);

			base.Add(aTrVal);
		}

		/// <summary>
		///	Tries to find an AlfaTrValue with the specified culture
		/// </summary>
        /// <param name="culture">culture index of the desired AlfaTrValue</param>
        /// <returns>AlfaTrValue with the specified culture or null</returns>
        public AlfaTrValue FindByCulture(int culture)
		{
			int index = IndexOf(culture);
			if (index > -1)
                return this[index];
			return null;
		}

        /// <summary>
        /// RemoveByCulture an AlfaTrValue with a specific culture.
        /// </summary>
        /// <param name="culture">specific culture to remove translation for</param>
        /// <returns>True if translation by culture has been found and removed</returns>
        public bool RemoveByCulture(int culture)
        {
            int index = this.IndexOf(culture);
            if (index > -1)
            {
                this.RemoveAt(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads an array from a buffer
        /// </summary>
        /// <param name="aBuffer">Buffer, to be used as a source for reading</param>
        public void GetFromBuffer(AlfaBuffer aBuffer)
		{
			int iCount = aBuffer.GetInt();
			for (int i = 0; i < iCount; i++)
			{
				string aTrVal = aBuffer.GetString();
				int cultureID = aBuffer.GetInt();
				this.Add(aTrVal, cultureID);
			}
		}

		/// <summary>
		/// Reads an array from a stream
		/// </summary>
		/// <param name="aReader">BinaryReader, to be used as a source for reading</param>
		public void GetFromStream(BinaryReader aReader)
		{
			int iCount = aReader.ReadInt32();
			for (int i = 0; i < iCount; i++)
			{
				string datum = aReader.ReadString();
				int cuturreID = aReader.ReadInt32();

				AlfaTrValue aTrVal = new AlfaTrValue(datum, cuturreID);
				this.Add(aTrVal);
			}
		}
		/// <summary>
		/// Saves into a buffer
		/// </summary>
		/// <param name="aBuffer">Buffer that will be used for writing</param>
		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			aBuffer.Put(this.Count);
			for (int i=0; i<this.Count; i++)
			{
				AlfaTrValue aTrVal = this[i];
				aBuffer.Put(aTrVal.Datum);
				aBuffer.Put(aTrVal.CultureID);
			}
		}

		/// <summary>
		/// Saves into a stream
		/// </summary>
		/// <param name="aWriter">BinaryWriter that will be used for writing</param>
		public void PutIntoStream(BinaryWriter aWriter)
		{
			aWriter.Write(this.Count);
			for (int i=0; i<this.Count; i++)
			{
				AlfaTrValue aTrVal = this[i];
				aWriter.Write(aTrVal.Datum);
				aWriter.Write(aTrVal.CultureID);
			}
		}

		#endregion Functions
	}
}
