/*
 * Represents one directed edge, named by a property, between two data-net nodes; it can be written
 * to and read from a buffer.
 */
using QuanoLix;

namespace AlfaCore
{
	public class AlfaDataNetLink
	{
		internal string propName="";
		internal AlfaDataNetNode from;
		internal AlfaDataNetNode to;
		internal object tag;
		internal int toId;

		public AlfaDataNetLink()
		{
		}
		public AlfaDataNetLink(string aPropName)
		{
			propName = aPropName;
		}
		public object Tag
		{
			get { return tag;}
			set { tag = value;}
		}
		public AlfaDataNetNode From
		{
			get { return from;}
			set { from = value;}
		}
		public AlfaDataNetNode To
		{
			get { return to;}
			set { to = value;}
		}
		public int ToId
		{
			get { return toId;}
			set { toId = value;}
		}
		public string PropName
		{
			get { return propName;}
			set { propName = value;}
		}
		
		/// <summary>
		/// Only the target's id and the property name are written, so To must be set. GetFromBuffer
		/// restores just toId and propName; From and To stay unset there.
		/// </summary>
		internal void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			toId = to.id;
			aBuffer.Put(toId);
			aBuffer.Put(propName);
		}
		internal void GetFromBuffer(AlfaBuffer aBuffer)
		{
			toId = aBuffer.GetInt();
			propName = aBuffer.GetString();
		}
	}
}
