using System;
using System.IO;
using System.Xml;

using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Defines information for maintenance of assignments.
	/// </summary>
	public class AssignmentConfigDef
	{
		/// <summary>
		/// These defaults stay in force when no definition is stored or an attribute is missing or
		/// unparsable.
		/// </summary>
		private bool bSingleReminderMail = false;
		/// <summary>
		/// Comma-separated class names; empty means "every class derived from Artifact" in
		/// IsNotifyResponsibleClass.
		/// </summary>
		private string notifyResponsibleClasses = "";
		private int notifyResponsiblePeriod = 7;

		/// <summary>
		/// Constructor.
		/// </summary>
		public AssignmentConfigDef()
		{
		}

		/// <summary>
		/// Class that should have notification of being responsible for an assignment-object
		/// </summary>
		public string NotifyResponsibleClasses
		{
			get { return this.notifyResponsibleClasses; }
		}

		/// <summary>
		/// Number of days between the notifications about responsible persons for Artifacts.
		/// </summary>
		public int NotifyResponsiblePeriod
		{
			get { return this.notifyResponsiblePeriod; }
		}

		public bool SingleReminderMail
		{
			get { return this.bSingleReminderMail; }
		}

		/// <summary>
		/// Stops at the first end element or at end of input, so only the leading
		/// "AssignmentConfigDef" element is applied.
		/// </summary>
		public void ReadXml( string aDef )
		{
			if( aDef == "" )
				return;

			System.IO.StringReader sr = null;
			XmlTextReader reader = null;
			try
			{
				sr = new System.IO.StringReader( aDef );
				reader = new XmlTextReader(sr);
				reader.XmlResolver = null;
				bool bRead = true;
				while( bRead )
				{
					if( !reader.Read() )
						return;

					switch (reader.NodeType)
					{
						case System.Xml.XmlNodeType.Element:  // The node is an element.
							if( reader.Name == "AssignmentConfigDef" )
							{
								ReadXml(reader);
							}
							break;

						case System.Xml.XmlNodeType.EndElement:
							// no more parts
							bRead = false;
							break;
					}
				}
			}
			finally
			{
				if( sr != null )
				{ 
					sr.Close();
				}
				if( reader != null )
				{ 
					reader.Close(); 
				}
			}
		}

		/// <summary>
		/// Bad numeric or boolean values are swallowed so one broken attribute keeps its default
		/// without losing the others.
		/// </summary>
		private void ReadXml(XmlTextReader reader)
		{
			for(int i = 0; i < reader.AttributeCount; i++ ) 
			{
				reader.MoveToAttribute(i);
				if( reader.Name == "NotifyResponsibleClasses" )
				{
					this.notifyResponsibleClasses = reader.Value;
				}
				else if( reader.Name == "NotifyResponsiblePeriod")
				{
					try
					{
						this.notifyResponsiblePeriod = System.Xml.XmlConvert.ToInt32(reader.Value);
					}
					catch
					{}
				}
				else if( reader.Name == "SingleReminderMail")
				{
					try
					{
						this.bSingleReminderMail = System.Xml.XmlConvert.ToBoolean(reader.Value);
					}
					catch
					{}
				}
			}
			reader.MoveToElement();
		}

		/// <summary>
		/// Gets the definition from database. It creates the object. If it does't exists, it is returned with default values.
		/// </summary>
		public static AssignmentConfigDef GetFromDB( AlfaCore.IAlfaContext aCntx )
		{
			AssignmentConfigDef retObj = new AssignmentConfigDef();
			QuanoLix.AlfaXmlObject xmlObj = (QuanoLix.AlfaXmlObject)aCntx.ModelSource.ViewManager.GetXmlObjectDef("AssignmentConfigDef");
			if( xmlObj != null )
			{
				retObj.ReadXml( xmlObj.XmlDef );
			}
			return retObj;
		}

		/// <summary>
		/// An unknown class id gives false. With a class list configured, only an exact name match
		/// counts, e.g. "Server,Document" matches class "Server" but not a subclass of it. With no
		/// list, any class with parent "Artifact" counts.
		/// </summary>
		public static bool IsNotifyResponsibleClass( AlfaCore.IAlfaContext aCntx, QuanoLix.AlfaReference aRef )
		{
			AlfaCore.AlfaClass aClass = aCntx.ModelSource.FindClassById(aRef.ClassId);
			if( aClass == null )
				return false;

			QuanoLix.AlfaStrArray classNameArr = new QuanoLix.AlfaStrArray( AssignmentConfigDef.GetFromDB(aCntx).NotifyResponsibleClasses, ',' );
			if (classNameArr.Count > 0)
			{
			  return (classNameArr.Contains(aClass.Name));
			}
			else
			{
			  if (aClass.HasParent("Artifact"))
	  		  return  true;
			}
			return false;
		}
	}
}
