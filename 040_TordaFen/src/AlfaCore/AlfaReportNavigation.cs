/*
 * Holds the Classes and Views attribute strings of a ReportNavigation element. ReadXml fills them
 * from a reader placed on that element and leaves the reader on its end tag.
 */
using System.Xml;

namespace AlfaCore
{
	public class AlfaReportNavigation
	{
		public AlfaReportNavigation()
		{
		}

		private string classes = "";
		public string Classes
		{
			get
			{
				return classes;
			}
			set
			{
				classes = value;			
			}
		}

		private string views = "";
		public string Views
		{
			get
			{
				return views;
			}
			set
			{
				views = value;			
			}
		}


		internal void ReadXml(XmlReader reader)
		{
			//Read all the attributes of the element
			for(int i=0;i<reader.AttributeCount;++i)
			{
				reader.MoveToAttribute(i);
				switch(reader.Name)
				{
					case "Classes":
						classes = reader.Value;
						break;
					case "Views":
						views = reader.Value;
						break;
				}
			}
			reader.MoveToElement ();
			// A self-closing element has no end tag, so returning here keeps the loop below from
			// reading past it into the nodes that follow.
			if(reader.IsEmptyElement)		
				return;
			
			// Go to the closing tag
			while(reader.Read())
			{
				if(reader.NodeType == XmlNodeType.EndElement && reader.Name == "ReportNavigation" )
					break; // end of this element
			}
			return ;			
		}
	}
}
