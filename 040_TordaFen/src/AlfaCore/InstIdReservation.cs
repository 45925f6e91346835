/*
 * Records a request to reserve instance ids for one class. It holds a class id, how many ids
 * (default 1), and an instance id that starts at -1 until set. Buffer and stream forms both write
 * classId, count and instId in that order. InstIdReservationArray holds these records, finds the
 * first one for a class, and round-trips the list through a buffer as a count followed by each
 * record.
 */
using QuanoLix;

namespace AlfaCore
{
public class InstIdReservation
{
	private int classId;
	private int count = 1;
	private long instId = -1;
	
	public InstIdReservation()
	{
	}
	
	public InstIdReservation(int aClassId)
	{
		classId = aClassId;
	}
	
	public InstIdReservation(int aClassId, int aCount)
	{
		classId = aClassId;
		count = aCount;
	}
	
	public int ClassId
	{
		get
		{
			return classId;
		}
		set
		{
			classId = value;
		}
	}
	
	public int Count
	{
		get
		{
			return count;
		}
		set
		{
			count = value;
		}
	}
	
	public long InstanceId
	{
		get
		{
			return instId;
		}
		set
		{
			instId = value;
		}
	}
	
	public void PutIntoBuffer(AlfaBuffer aBuffer)
	{
		aBuffer.Put(classId);
		aBuffer.Put(count);
		aBuffer.Put(instId);
	}
	
	public void PutIntoStream(System.IO.BinaryWriter aWriter)
	{
		aWriter.Write(classId);
		aWriter.Write(count);
		aWriter.Write(instId);
	}
	
	public void GetFromBuffer(AlfaBuffer aBuffer)
	{
		classId = aBuffer.GetInt();
		count = aBuffer.GetInt();
		instId = aBuffer.GetLong();
	}
	
	/// <summary>
	/// Reads the same three fields, in the order PutIntoStream writes them.
	/// </summary>
	public void GetFromStreamComplete(System.IO.BinaryReader aReader)
	{
		classId = aReader.ReadInt32();
		count = aReader.ReadInt32();
		instId = aReader.ReadInt64();
	}
	
	public override string ToString()
	{
		return classId.ToString() + ", " + count.ToString() + ", " + instId.ToString();
	}
	
} // end of class

public class InstIdReservationArray : AlfaObjectArray
{
	public InstIdReservationArray()
	{
	}
	
	public InstIdReservationArray(int iSize)
		:base(iSize)
	{
	}
	
	public InstIdReservationArray(AlfaInstArray anArray)
	{
		for(int i=0;i<anArray.Count;i++)
		{
			this.Add(anArray[i]);
		}
	}
	
	public InstIdReservation this[int index]
	{
		get
		{
			return (InstIdReservation)base[index];
		}
		set
		{
			base[index] = value;
		}
	}
	
	public void Set(InstIdReservationArray anArray)
	{
		Clear();
		for(int i=0;i<anArray.Count;i++)
		{
			Add(anArray[i]);
		}
	}
	
	/// <summary>
	/// Returns the first reservation with the given class id, or null when none has it.
	/// </summary>
	public InstIdReservation FindByClassId(int aClassId)
	{
		for(int i=0;i<this.Count;i++)
		{
			if(this[i].ClassId == aClassId)
			{
				return this[i];
			}
		}
		return null;
	}
	
	public void PutIntoBuffer(AlfaBuffer aBuffer)
	{
		aBuffer.Put(Count);
		for(int i=0;i<this.Count;i++)
		{
			this[i].PutIntoBuffer(aBuffer);
		}
	}
	
	/// <summary>
	/// Clears and presizes from the count read, then reads each reservation in PutIntoBuffer order.
	/// </summary>
	public void GetFromBuffer(AlfaBuffer aBuffer)
	{
		Clear();
		int count = aBuffer.GetInt();
		Capacity = count;
		for(int i=0;i<count;i++)
		{
			InstIdReservation reservation = new InstIdReservation();
			reservation.GetFromBuffer(aBuffer);
			Add(reservation);
		}
	}
	
} // end of class

} // end of namespace
