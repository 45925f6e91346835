/*
 * Keeps a typed list of AlfaLock objects with lookup by name, add-if-absent, a space-joined text
 * form, and buffer and stream round-tripping as a count followed by each lock.
 */
using QuanoLix;

namespace AlfaCore
{
public class AlfaLockArray : AlfaObjectArray
{

public AlfaLockArray () 
{ 
}

public AlfaLockArray (int aSize) 
		:base(aSize)
{
}

public AlfaLockArray (AlfaLock aLock)
{
	Add(aLock);
}

public new AlfaLock this[int index]
{
	get
	{
		return (AlfaLock)base[index];
	}
	set
	{
		base[index] = value;
	}
}

/// <summary>
/// Returns the first lock with that name, or null.
/// </summary>
public AlfaLock GetLock(string aStr)
{
	int index = IndexOf(aStr);
	if(index != -1)
	{
		return this[index];
	}
	return null;
}

/// <summary>
/// Returns the result of the last single Add, or 0 when anArray is empty.
/// </summary>
public int Add (AlfaLockArray anArray)
{
	int result=0;
	for(int i = 0;i<anArray.Count; i++)
	{
		result = Add(anArray[i]);
	}
	return result;
}


public bool Adjoin (AlfaLock aLock)
{
	// With an AlfaLock argument, this calls the base IndexOf rather than the string overload
	// below.
	if(IndexOf(aLock)== -1)
	{
		Add(aLock);
		return true;
	}	
	return false;
}

public void Adjoin (AlfaLockArray anArray)
{
	for(int i = 0;i< anArray.Count; i++)
	{
		Adjoin(anArray[i]);
	}
}

public int IndexOf (string aStr)
{
	for(int i = 0;i<this.Count;i++)
	{
		if(this[i].Name == aStr)
		{
			return i;
		}
	}
	return -1;
}


public override string ToString()
{		
	string print = "";
	for (int i = 0; i < this.Count; i++)
	{
		if (i > 0)
		{
			print += " " + this[i].ToString();
		}
		else
		{
			print += this[i].ToString();
		}
	}
	return print;
}

public void PutIntoBuffer(AlfaBuffer aBuffer)
{
	aBuffer.Put(Count);
	for(int i=0; i<Count;i++)
	{
		this[i].PutIntoBuffer(aBuffer);
	}
}
		
public void PutIntoStream(System.IO.BinaryWriter aWriter)
{
	aWriter.Write(Count);
	for(int i=0; i<Count;i++)
	{
		this[i].PutIntoStream(aWriter);
	}
}
	
/// <summary>
/// Clears and presizes from the count read, then reads each lock in PutIntoBuffer order.
/// GetFromStream mirrors this for PutIntoStream.
/// </summary>
public virtual void GetFromBuffer(AlfaBuffer aBuffer)
{
	Clear();
	int count = aBuffer.GetInt();
	Capacity = count;
	for(int i=0;i<count;i++)
	{
		AlfaLock alfaLock = new AlfaLock();
		alfaLock.GetFromBuffer(aBuffer);
		Add(alfaLock);
	}
}	
			
public virtual void GetFromStream(System.IO.BinaryReader aReader)
{
	Clear();
	int count = aReader.ReadInt32();
	Capacity = count;
	for(int i=0;i<count;i++)
	{
		AlfaLock alfaLock = new AlfaLock();
		alfaLock.GetFromStream(aReader);
		Add(alfaLock);
	}
}

}//end of class

}
