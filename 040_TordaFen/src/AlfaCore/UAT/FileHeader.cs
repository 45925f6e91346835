/*
 * Holds a monthly header with one long offset per day, and reads or writes it through an
 * AlfaBuffer or a binary stream. Readers rebuild the array length from the stored year and month,
 * so the writer must emit exactly that many offsets after them.
 */
using System;
using System.IO;

namespace AlfaCore.UAT
{
	public class FileHeader
	{
		public long[] Offsets;
		public override string ToString()
		{
			return String.Format("Year={0} Month={1}",Year,Month);

		}

		/// <summary>
		/// Offsets stays null until Create or a read has run, so one of them must come first.
		/// </summary>
		public int Year = int.MinValue;
		public int Month = int.MinValue;

		public FileHeader()
		{
		}

		public void Create(DateTime date)
		{
			Year = date.Year;
			Month= date.Month;
			// For February 2024 this gives 29 slots. DaysInMonth throws for a month outside 1 to
			// 12.
			int numberOfDays = DateTime.DaysInMonth(Year,Month);
			Offsets = new long[numberOfDays];
			for(int i=0;i<Offsets.Length;i++)
			{
				Offsets[i]=0;
			}
		}

		public void PutIntoBuffer(QuanoLix.AlfaBuffer aBuffer)
		{
			aBuffer.Put(Year);
			aBuffer.Put(Month);
			for(int i=0;i<Offsets.Length;i++)
				aBuffer.Put(Offsets[i]);
		}

		public void GetFromBuffer(QuanoLix.AlfaBuffer aBuffer)
		{
			Year = aBuffer.GetInt();
			Month = aBuffer.GetInt();
			int numberOfDays = DateTime.DaysInMonth(Year,Month);
			Offsets = new long[numberOfDays];
			for(int i=0;i<Offsets.Length;i++)
				Offsets[i] = aBuffer.GetLong();
		}

		public void ReadFromStream(BinaryReader aReader)
		{
			Year = aReader.ReadInt32();
			Month = aReader.ReadInt32();
			int numberOfDays = DateTime.DaysInMonth(Year,Month);
			Offsets = new long[numberOfDays];
			for(int i=0;i<Offsets.Length;i++)
				Offsets[i] = aReader.ReadInt64();		
		}

		public void WriteIntoStream(BinaryWriter aWriter)
		{
			aWriter.Write(Year);
			aWriter.Write(Month);
			for(int i=0;i<Offsets.Length;i++)
				aWriter.Write(Offsets[i]);		
		}
		//Day 1st based
		public long this[int iDay]
		{
			get
			{
				// For iDay 15 this reads Offsets[14]. A day outside the month throws
				// IndexOutOfRangeException.
				return Offsets[iDay-1];
			}
			set
			{
				Offsets[iDay-1] = value;
			}
		}
	}
}
