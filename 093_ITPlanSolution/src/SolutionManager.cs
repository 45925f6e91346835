/*
 * The base class for solution managers, and a subclass that configures itself from a named XML
 * definition. SolutionXmlManager.Init fetches the definition named by xmlObjectName and parses it.
 * Subclasses set xmlObjectName and xmlObjectTag and override ReadAttributes and ReadXmlElement to
 * take values from the matching element.
 */
#region Using directives

using System.IO;
using System.Xml;
using QuanoLix;
using AlfaCore;

#endregion

namespace ITPlanSolution
{
	///<summary>
	/// All solution managers have to inherit from this class.
	///</summary>
	public abstract class SolutionManager: AlfaExecutable
	{
		public SolutionManager()
		{
		}

		public SolutionManager(IAlfaContext aCntx) : base()
		{
			SetContext(aCntx);
		}

		[AlfaMethodAttribute("SolutionManagerHandler", "OnGetDefaultXmlDef")]
		public virtual string GetDefaultXmlDef()
		{
			return "";
		}
	}

	///<summary>
	/// Use this class to provide solutions with preference dialogs.
	///</summary>
	public abstract class SolutionXmlManager: SolutionManager
	{
		protected string xmlObjectName = "";
		protected string xmlObjectTag = "";

		public SolutionXmlManager(IAlfaContext aCntx): base(aCntx)
		{
		}

		public virtual void Init()
		{
			// Any failure in lookup, cast or parsing is caught and ignored, leaving the manager
			// with the values it already had.
			try
			{
				if (xmlObjectName == "")
				{
					return;
				}

				AlfaXmlObject xmlObject = (AlfaXmlObject) Cntx.ModelSource.ViewManager.GetXmlObjectDef(xmlObjectName);
				if (xmlObject != null)
				{
					ReadXml(xmlObject.XmlDef);
				}
			}
			catch
			{
			}
		}
		
		protected virtual void ReadXml(string aDef)
		{
			if (aDef == "" || xmlObjectTag == "")
			{
				return;
			}

			XmlTextReader reader = null;
			StringReader strReader = null;
			try
			{
				strReader = new StringReader(aDef);
				reader = new XmlTextReader(strReader);
				// With no resolver, external DTDs and entities are not fetched.
				reader.XmlResolver = null;
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (reader.Name == xmlObjectTag)
							{
								ReadXml(reader);
							}
							break;
						case XmlNodeType.EndElement:
							return; // Do not deal with siblings.
					}
				}
			}
			finally
			{
				strReader?.Close();
				reader?.Close();
			}

		}

		protected virtual void ReadAttributes(XmlTextReader reader)
		{
		}

		protected virtual void ReadXml(XmlTextReader reader)
		{
			// Read attributes.
			ReadAttributes(reader);

			reader.MoveToElement(); // Moves the reader back to the element node.
			if (reader.IsEmptyElement)
			{
				return;
			}

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// The loop stops at the first end tag, so an override that does not read a
						// non-empty child through its own end tag lets that tag end the whole
						// element.
						ReadXmlElement(reader);
						break;
					case XmlNodeType.EndElement:
						return; // Do not deal with siblings.
				}
			}
		}

		protected virtual void ReadXmlElement(XmlTextReader reader)
		{
		}
		
	}
}
