/*
 * Keeps a typed list of AlfaInstance objects on top of AlfaObjectArray. It adds copying,
 * add-if-absent, lookup by a reference's instance, class and company ids, sorting by named
 * properties, and buffer round-tripping as a count followed by each instance's complete data.
 */
using System;
using QuanoLix;

namespace AlfaCore
{
public class AlfaInstArray : AlfaObjectArray
{
public AlfaInstArray() 
{ 
}

public AlfaInstArray(int iSize) 
		:base(iSize)
{
}
		
/// <summary>
/// Copies element references one by one, so both arrays share the same AlfaInstance objects.
/// </summary>
public AlfaInstArray(AlfaInstArray anArray)
{
	for(int i =0;i<anArray.Count;i++)
	{
		this.Add(anArray[i]);
	}		
}


public AlfaInstance this[int index]
{
	get
	{
		return (AlfaInstance)base[index];
	}
	set
	{
		base[index] = value;
	}
}

/// <summary>
/// Clears first, so passing this same array in would leave it empty.
/// </summary>
public void Set(AlfaInstArray anArray)
{
	Clear();
	for(int i=0;i<anArray.Count;i++)
	{
		Add(anArray[i]);
	}
}

/// <summary>
/// Adds only when IndexOf finds no match and reports whether it added.
/// </summary>
public bool Adjoin(AlfaInstance anInst)
{
	if(IndexOf(anInst)== -1)
	{
		Add(anInst);
		return true;
	}
	return false;
}

/// <summary>
/// Scans in order and returns the first element whose id, classId and companyId all equal the
/// reference's. Returns null when none match.
/// </summary>
public AlfaInstance Find(AlfaReference aRef)
{
	for(int i=0;i<this.Count;i++)
	{
		if(
			this[i].id == aRef.InstanceId &&
			this[i].classId == aRef.ClassId &&
			this[i].companyId ==aRef.CompanyId)
		{
			return this[i];
		}
	}
	return null;
}

public bool Contains (AlfaReference aRef)
{
	if(Find(aRef) != null)
	{
		return true;
	}
	return false;
}

public void SortByProperties(string aSortProps)
{
	AlfaInstancePropComparer comparer = new AlfaInstancePropComparer(aSortProps);
	this.Sort(comparer);
}

public void PutIntoBufferComplete(AlfaBuffer aBuffer)
{
	aBuffer.Put(Count);
	for(int i=0; i<this.Count;i++)
	{
		this[i].PutIntoBufferComplete(aBuffer);
	}	
}

/// <summary>
/// Reads in the same order PutIntoBufferComplete writes: the count, then that many complete
/// instances. Existing contents are dropped first.
/// </summary>
public void GetFromBufferComplete(AlfaBuffer aBuffer)
{
	Clear();
	int count = aBuffer.GetInt();
	Capacity = count;
	for(int i=0;i<count;i++)
	{
		AlfaInstance inst = new AlfaInstance();
		inst.GetFromBufferComplete(aBuffer);
		Add(inst);
	}	
}

}//end of class

}
