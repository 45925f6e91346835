using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaViewManager
	{
		/// <summary>
		/// Reads the business functions of a view model file (as the admin designer writes it: the
		/// AlfaBFunction elements in a BriritorViewModel element) into BusinessFunctions; other
		/// definitions in the file are passed over.
		/// </summary>
		public void ReadBusinessModelXml(XmlReader reader)
		{
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == AlfaBFunction.XMLTAG)
				{
					AlfaBFunction function = new AlfaBFunction();
					function.ReadXml(reader);
					this.AddObject(function);
				}
			}
		}
	}
}
