/*
 * Holds one usage record (object type, object name, user ID, key, usage type and date) and moves
 * it in and out of either an AlfaBuffer or a binary stream. Each writer and its matching reader
 * visit the fields in the same order, so any change to one must be mirrored in the other. The date
 * travels as year, month and day only.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Data;
using QuanoLix;

namespace AlfaCore.UAT
{
	public class Entry
	{
		ObjectTypes objType;
		string key = "";
		string objName = "";
		string userID = "";
		/// <summary>
		/// DateTime.MinValue writes out as year 1, month 1, day 1, which reads back as the same
		/// value.
		/// </summary>
		DateTime date = DateTime.MinValue;
		FunctionUsageType type = FunctionUsageType.Viewer;

		public Entry()
		{
		}

		/// <summary>
		/// Key is not set here and stays empty until assigned through the Key property.
		/// </summary>
		public Entry(ObjectTypes anObjType,string anObjName,string anUserID,DateTime aDate, FunctionUsageType aType)
		{
			objType = anObjType;
			objName = anObjName;
			userID = anUserID;
			type = aType;
			date = aDate;
		}

		public string Key
		{
			get { return key; }
			set { key = value; }
		}

		public ObjectTypes ObjectType
		{
			get { return objType; }
			set { objType = value; }
		}

		public string ObjectName
		{
			get { return objName; }
			set { objName = value; }
		}
		
		public string UserID
		{
			get { return userID; }
			set { userID = value; }
		}

		public FunctionUsageType Type
		{
			get { return type; }
			set { type = value; }
		}

		public DateTime Date
		{
			get { return date; }
			set { date = value; }
		}

		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			aBuffer.Put(key);
			aBuffer.Put((byte)objType);
			aBuffer.Put(objName);
			aBuffer.Put(userID);
			aBuffer.Put((int)type);
			// Only the calendar date is stored, so a value read back always has a time of
			// midnight.
			aBuffer.Put(date.Year);
			aBuffer.Put(date.Month);
			aBuffer.Put(date.Day);
		}

		public void GetFromBuffer(AlfaBuffer aBuffer)
		{
			key = aBuffer.GetString();
			objType = (ObjectTypes)(byte)aBuffer.ReadByte();
			objName = aBuffer.GetString();
			userID = aBuffer.GetString();
			type = (FunctionUsageType)(byte)aBuffer.GetInt();
			int year = aBuffer.GetInt();
			int month = aBuffer.GetInt();
			int day = aBuffer.GetInt();
			// The DateTime constructor throws ArgumentOutOfRangeException if the three parts do
			// not form a real date, for example month 13.
			date = new DateTime(year,month,day);
		}

		public void WriteIntoStream(BinaryWriter aWriter)
		{
			aWriter.Write(key);
			aWriter.Write((byte)objType);
			aWriter.Write(objName);
			aWriter.Write(userID);
			// The usage type is written as a four-byte int, and ReadFromStream reads the same
			// width back.
			aWriter.Write((int)type);
			aWriter.Write(date.Year);
			aWriter.Write(date.Month);
			aWriter.Write(date.Day);
		}

		public void ReadFromStream(BinaryReader aReader)
		{
			key = aReader.ReadString();
			objType = (ObjectTypes)aReader.ReadByte();
			objName = aReader.ReadString();
			userID = aReader.ReadString();
			type = (FunctionUsageType)(byte)aReader.ReadInt32();
			int year = aReader.ReadInt32();
			int month = aReader.ReadInt32();
			int day = aReader.ReadInt32();
			date = new DateTime(year,month,day);		
		}
	}
}
