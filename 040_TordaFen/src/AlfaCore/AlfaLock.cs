/*
 * Describes a named lock with an owning session, a transactional flag, a creation timestamp and an
 * expiry in minutes. Equality, hashing and ordering use the name alone, so two locks with the same
 * name match whatever their session. Buffer and stream serialization write name, session, flag and
 * expiry in that order, without the timestamp. A deserialized or copied lock therefore has its own
 * construction time as its timestamp.
 */
using System;
using QuanoLix;

namespace AlfaCore
{

[Serializable()]
public class AlfaLock : IComparable
{
	private string name = "";
	private int sessionId;
	private bool bTransactional = false;
	/// <summary>
	/// Set once at construction and compared against the current time in IsExpired.
	/// </summary>
	private DateTime timeStamp = System.DateTime.Now;
	/// <summary>
	/// Minutes before the lock counts as expired. Zero or less means never.
	/// </summary>
	private double expireTime = 1;
	
	public AlfaLock()
	{
	}
	
	/// <summary>
	/// Copies all fields except the timestamp, so the copy's age restarts at construction.
	/// </summary>
	public AlfaLock(AlfaLock aLock)
	{
		name = aLock.name;
		sessionId = aLock.sessionId;
		bTransactional = aLock.bTransactional;
		expireTime = aLock.expireTime;
	}
	
	public AlfaLock(string aName)
	{
		name = aName;
	}

	public AlfaLock(string aName, double anExpireTime)
	{
		name = aName;
		expireTime = anExpireTime;
	}

	internal AlfaLock(string aName, int aSession)
	{
		name = aName;
		sessionId = aSession;
	}
	
	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}
	
	public int SessionId
	{
		get
		{
			return sessionId;
		}
		set
		{
			sessionId = value;
		}
	}	

	public double ExpireTime
	{
		get
		{
			return expireTime;
		}
		set
		{
			expireTime = value;
		}
	}

	public bool Transactional
	{
		get
		{
			return bTransactional;
		}
		set
		{
			bTransactional = value;
		}
	}
	
	public DateTime TimeStamp
	{
		get
		{
			return timeStamp;
		}
		set
		{
			timeStamp = value;
		}
	}
	
	/// <summary>
	/// Shows the time part as unpadded hour, minute, second and millisecond, and the expiry with
	/// two decimals.
	/// </summary>
	public override string ToString()
	{
		return 
			name + 
			" session=" + sessionId.ToString() + 
			" transaction=" + bTransactional.ToString() + 
			" timeStamp=" + timeStamp.ToShortDateString() + " " +
				timeStamp.Hour.ToString() + ":" + timeStamp.Minute.ToString() + ":" +
				timeStamp.Second.ToString() + ":" + timeStamp.Millisecond.ToString() +
			": expireTime=" + expireTime.ToString("F2");
	}

	public void PutIntoBuffer(AlfaBuffer aBuffer)
	{
		aBuffer.Put(name);
		aBuffer.Put(sessionId);
		aBuffer.Put(bTransactional);
		aBuffer.Put(expireTime);
	}

	/// <summary>
	/// Must read in exactly the order PutIntoBuffer writes.
	/// </summary>
	public void GetFromBuffer(AlfaBuffer aBuffer)
	{
		name = aBuffer.GetString();
		sessionId = aBuffer.GetInt();
		bTransactional = aBuffer.GetBoolean();
		expireTime = aBuffer.GetDouble();
	}
	
	public void PutIntoStream(System.IO.BinaryWriter aWriter)
	{
		aWriter.Write(name);
		aWriter.Write(sessionId);
		aWriter.Write(bTransactional);
		aWriter.Write(expireTime);
	}

	public void GetFromStream(System.IO.BinaryReader aReader)
	{
		name = aReader.ReadString();
		sessionId = aReader.ReadInt32();
		bTransactional = aReader.ReadBoolean();
		expireTime = aReader.ReadDouble();
	}

	public override bool Equals(object anObj)
	{
		if(!(anObj is AlfaLock))
		{
			return false;
		}
		AlfaLock alfaLock = (AlfaLock)anObj;
		return this.name == alfaLock.name;
	}

	public override int GetHashCode()
	{
		return name.GetHashCode();
	}	
	
	/// <summary>
	/// Casts without a type check, so a non-AlfaLock argument throws.
	/// </summary>
	public int CompareTo(object anObj)
	{
		AlfaLock alfaLock = (AlfaLock)anObj;
		return this.name.CompareTo(alfaLock.name);
	}
	
	/// <summary>
	/// For example, with the default of 1, a lock 90 seconds old has 1.5 elapsed minutes, which is
	/// more than 1, so it is expired. At exactly 1 minute it is not.
	/// </summary>
	public  bool IsExpired()
	{
		if(expireTime <= 0)
		{
			return false;
		}
		if(System.DateTime.Now.Subtract(timeStamp).TotalMinutes > expireTime)
		{
			return true;
		}
		return false;
	}

} // end of class



} // end of namespace
