/*
 * Holds a thanks page's logo flag, text and title, filled from the attributes of one element;
 * WriteXml writes nothing.
 */
using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaThanksPage:IAlfaXmlSerializable
	{
		public const string XMLTAG="ThanksPage";
		private bool bShowLogo=false;
		private string sText="";
		private string sTitle="";

		public string XmlElementTag{get{return XMLTAG;}} 
		public bool ShowLogo 
		{
			get {return bShowLogo;}
			set {bShowLogo=value;}
		}
		public string Text 
		{
			get {return sText;}
			set {sText=value;}
		}
		public string Title
		{
			get {return sTitle;}
			set {sTitle=value;}
		}

		public AlfaThanksPage() {}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
		}

		/// <summary>
		/// Attributes with other names are ignored. A ShowLogo value that XmlConvert rejects, such
		/// as "yes", is swallowed and the previous setting kept. The reader is returned to the
		/// element afterwards so the caller can continue from there.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			for (int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "ShowLogo":
						try 
						{
							bShowLogo=XmlConvert.ToBoolean(reader.Value);
						}
						catch (Exception) {}
						break;
					case "Text":
						Text=reader.Value;
						break;
					case "Title":
						Title=reader.Value;
						break;
				}
			}
			reader.MoveToElement();
		}
	}
}
