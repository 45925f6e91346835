/*
 * A compliance remark with a name and group, read from XML attributes, plus a helper that marks
 * HTML checkboxes as checked and optionally disabled. RemarkArray finds a remark by its group.
 */
using System;
using System.Xml;
using QuanoLix;
using AlfaCore;
namespace ITPlanCompliance
{
	/// <summary>
	/// This class handles remarks.
	/// </summary>
	public class Remark
	{
		private string name = "";
		private string group = "";

		public Remark()
		{
		}

		public String Name
		{
			get{ return name;}
			set{ name = value;}
		}

		public String Group
		{
			get{ return group;}
			set{ group = value;}
		}

		public void ReadXml(XmlTextReader reader)
		{
			for(int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch(reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;
					case "Group":
						group = reader.Value;
						break;
				}
			}
			reader.MoveToElement();
			if(reader.IsEmptyElement)
				return;
			do
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.EndElement:
						return;
				}
			}
			while(reader.Read());
		}

		/// <summary>
		/// Plain text replacement: with bReadOnly, every exact `&lt;input type="checkbox"` gains
		/// "disabled". Each ';'-separated value then turns id="a" into id="a" checked, so "a;b"
		/// checks ids a and b. Ids written with other quoting or spacing are not matched.
		/// </summary>
		public String SetValues(string aHtml, string aVals, bool bReadOnly)
		{
			if(bReadOnly)
				aHtml = aHtml.Replace("<input type=\"checkbox\"", "<input type=\"checkbox\" disabled ");
			AlfaStrArray vals = new AlfaStrArray(aVals, ';');
			for(int zu = 0; zu < vals.Count; zu ++)
			{
				string av = "id=\"" + vals[zu] + "\"";
				string nv = "id=\"" + vals[zu] + "\" checked ";
				aHtml = aHtml.Replace(av, nv);
			}
			return aHtml;
		}
	}

	/// <summary>
	/// This class is Remark Array.
	/// </summary>
	public class RemarkArray : QuanoLix.AlfaObjectArray
	{
		public RemarkArray() : base(4)
		{
		}

		public Remark this[int index]
		{
			get{return (Remark)base[index];}
			set{base[index] = value;}
		}

		public Remark FindByGroup(string aGroupName)
		{
			for(int zu = 0; zu < Count; zu++)
			{
				// Case-sensitive match; a null aGroupName matches nothing and the result is null.
				if(this[zu].Group.Equals(aGroupName))
					return this[zu];
			}
			return null;
		}
	}
}
