using QuanoLix;

namespace TordaFen
{
	/// <summary>
	/// A directed, named edge from one node to another. ToId is the serialized form of To.
	/// </summary>
	public class TorlafenDataNetLink
	{
		internal string propName="";
		internal TorlafenDataNetNode from;
		internal TorlafenDataNetNode to;
		internal object tag;
		internal int toId;

		public TorlafenDataNetLink()
		{
		}
		public TorlafenDataNetLink(string aPropName)
		{
			propName = aPropName;
		}
		public object Tag
		{
			get { return tag;}
			set { tag = value;}
		}
		public TorlafenDataNetNode From
		{
			get { return from;}
			set { from = value;}
		}
		public TorlafenDataNetNode To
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
		/// Refreshes toId from To first, so To must be set. The write order must match
		/// GetFromBuffer.
		/// </summary>
		internal void PutIntoBuffer(TorlafenBuffer aBuffer)
		{
			toId = to.id;
			aBuffer.Put(toId);
			aBuffer.Put(propName);
		}
		/// <summary>
		/// Only the target id is restored here. From and To are left to the caller.
		/// </summary>
		internal void GetFromBuffer(TorlafenBuffer aBuffer)
		{
			toId = aBuffer.GetInt();
			propName = aBuffer.GetString();
		}
	}
}
