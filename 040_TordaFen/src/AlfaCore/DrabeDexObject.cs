/*
 * Contract for an SQL object that reports its kind and execution type and writes and reads itself
 * through either a buffer or a binary stream.
 */
using System;
using QuanoLix;

namespace AlfaCore
{
	public interface DrabeDexObject
	{
		SqlObjectType Type { get; }
		AQLExecutionType ExecutionType { get; set; }
		void PutIntoBuffer(AlfaBuffer aBuffer);
		void GetFromBuffer(AlfaBuffer aBuffer);
		void PutIntoStream(System.IO.BinaryWriter aWriter);
		void GetFromStream(System.IO.BinaryReader aReader);
	}
}
