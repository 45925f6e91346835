using System.IO;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaClassArray
	{
		/// <summary>Calls the action for each class, in order.</summary>
		public void ForEach(System.Action<AlfaClass> action)
		{
			for (int i = 0; i < Count; i++)
				action(this[i]);
		}

		/// <summary>
		/// Writes the classes into a database archive stream: the count, then each class's XML
		/// definition (its WriteXml), in list order. Inferred from the archive manager, which writes
		/// the class list before the instances of each class, like the other PutIntoStream members.
		/// </summary>
		public void PutIntoStream(BinaryWriter aWriter)
		{
			aWriter.Write(Count);
			for (int i = 0; i < Count; i++)
				aWriter.Write(XmlSerializableUtils.WriteXml(this[i]));
		}

		/// <summary>
		/// Reads what PutIntoStream wrote: the count, then each class from its XML definition; the
		/// classes are added to this list in the stored order.
		/// </summary>
		public void GetFromStream(BinaryReader aReader)
		{
			int count = aReader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				AlfaClass aClass = new AlfaClass();
				aClass.ReadXml(AlfaClass.XMLTAG, aReader.ReadString());
				Add(aClass);
			}
		}
	}
}
