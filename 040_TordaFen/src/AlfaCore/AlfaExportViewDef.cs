/*
 * Holds an export view definition as plain strings, plus a reference to a stored instance of the
 * class named by AlfaClassName, and copies it to and from that instance. UpdateInstance either
 * creates a new instance or loads the referenced one for update, then writes every field onto it.
 * ReadFromInstance does the reverse and records the reference, so a later UpdateInstance targets
 * the same instance. SaveContextInstance turns a context instance's defined property values into
 * ContextXml, and RestoreContextInstance replays that XML onto an instance of ContextClass.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaExportViewDef: IComparable
	{
		public static string AlfaClassName="ALFA_VIEWEXPORTDEF";
		/// <summary>
		/// While this stays Empty, UpdateInstance treats the definition as new and creates an
		/// instance instead of updating one.
		/// </summary>
		private AlfaReference reference=AlfaReference.Empty;
		private string view="";
		private string name="";
		private string title="";
		private string comments="";
		private string baseClass="";
		private string contextClass="";
		private string contextXml="";

		public AlfaExportViewDef()
		{
		}

		public string Name
		{
			get { return name; }
			set { name=value; }
		}

		public string Title
		{
			get { return title; }
			set { title=value; }
		}

		public string View
		{
			get { return view;}
			set { view=value;}
		}

		public string Comments
		{
			get {return comments;}
			set {comments=value;}
		}

		public string BaseClass
		{
			get { return baseClass; }
			set { baseClass=value; }
		}

		public string ContextClass
		{
			get {return contextClass;}
			set {contextClass=value;}
		}

		public string ContextXml
		{
			get {return contextXml;}
			set {contextXml=value;}
		}

		public AlfaReference Reference
		{
			get { return reference; }
			set { reference=value; }
		}

		/// <summary>
		/// Orders definitions by Name using string.CompareTo. The cast throws InvalidCastException
		/// when anObj is another type.
		/// </summary>
		public int CompareTo(Object anObj)
		{
			AlfaExportViewDef aOther=(AlfaExportViewDef)anObj;
			return name.CompareTo(aOther.name);
		}

		public AlfaInstance UpdateInstance(AlfaModelSource aMS)
		{
			AlfaClass aClass=aMS.FindClassByName(AlfaClassName);
			if (aClass==null) throw new AlfaCoreException(string.Format(Tr.Translate("Cannot find the class {0}"),AlfaClassName));
			AlfaInstance aInst=null;
			// Only a new definition is checked for a duplicate name and base class. An update of
			// an existing reference skips the check.
			if (reference.IsEmpty)
			{
				AlfaSql aSql=new AlfaSql(AlfaClassName,"");
				// The filter uses the prefix form (AND a b). QuoteLiteral doubles single quotes,
				// so a name O'Hara becomes O''Hara and stays inside the literal.
				aSql.Where="(AND NAME = '"+QuoteLiteral(name)+"' BASECLASS = '"+QuoteLiteral(baseClass)+"')";
				AlfaDataSet anInstances=aMS.GetDataSet(aSql);
				if (anInstances.Count!=0) throw new AlfaCoreException(Tr.Translate("An instance with the same name and base class already exists."));
				aInst=aMS.CreateInstance(aClass);
			}
			else
			{
				AlfaInstRef aRef=new AlfaInstRef(reference);
				// GetInstanceForUpdate fills aRef, and the instance is read from aRef afterwards.
				aMS.GetInstanceForUpdate(aRef);
				aInst=aRef.Instance;
			}
			// All seven fields are written on both paths, so empty strings here overwrite stored
			// values.
			aInst.PutValue("VIEW",view);
			aInst.PutValue("NAME",name);
			aInst.PutValue("COMMENTS",comments);
			aInst.PutValue("BASECLASS",baseClass);
			aInst.PutValue("CONTEXTCLASS",contextClass);
			aInst.PutValue("CONTEXTXML",contextXml);
			aInst.PutValue("TITLE",title);
			return aInst;
		}

		/// <summary>
		/// A null value yields an empty literal instead of throwing.
		/// </summary>
		private static string QuoteLiteral(string aValue)
		{
			return aValue==null ? "" : aValue.Replace("'","''");
		}

		/// <summary>
		/// The reference is taken before the fields are read. Properties that are missing or
		/// undefined leave the current field values untouched, so a reused object can keep values
		/// from an earlier read.
		/// </summary>
		public void ReadFromInstance(AlfaModelSource aMS, AlfaReference aRef)
		{
			AlfaInstance anInst=aMS.GetInstance(aRef);
			if (anInst==null) throw new AlfaCoreException(Tr.Translate("The instance has not been found."));
			reference=aRef;
			AlfaStrValue aStrValue=anInst.GetStrValue("VIEW");
			if (aStrValue!=null)
				if (aStrValue.Defined()) view=aStrValue.Datum;
			aStrValue=anInst.GetStrValue("NAME");
			if (aStrValue!=null)
				if (aStrValue.Defined()) name=aStrValue.Datum;
			aStrValue=anInst.GetStrValue("TITLE");
			if (aStrValue!=null)
				if (aStrValue.Defined()) title=aStrValue.Datum;
			aStrValue=anInst.GetStrValue("BASECLASS");
			if (aStrValue!=null)
				if (aStrValue.Defined()) baseClass=aStrValue.Datum;
			aStrValue=anInst.GetStrValue("CONTEXTCLASS");
			if (aStrValue!=null)
				if (aStrValue.Defined()) contextClass=aStrValue.Datum;
			// COMMENTS and CONTEXTXML are text values, so they are read through ToString rather
			// than Datum.
			AlfaTextValue aTextValue=anInst.GetTextValue("COMMENTS");
			if (aTextValue!=null)
				if (aTextValue.Defined()) comments=aTextValue.ToString();
			aTextValue=anInst.GetTextValue("CONTEXTXML");
			if (aTextValue!=null)
				if (aTextValue.Defined()) contextXml=aTextValue.ToString();
		}

		/// <summary>
		/// contextXml is cleared first, so an exception during writing leaves it empty rather than
		/// stale. Properties are walked from last to first, and index i is used for both the
		/// class's GlobalProperties and the instance's Properties, so the two lists must line up.
		/// Undefined values are left out.
		/// </summary>
		public void SaveContextInstance(AlfaInstance anInst)
		{
			contextXml="";
			MemoryStream aMS=new MemoryStream();
			AlfaXmlWriter aWriter=new AlfaXmlWriter(aMS,System.Text.Encoding.UTF8);
			try
			{
				aWriter.WriteStartElement("AlfaInstance");
				for (int i=anInst.Class.GlobalProperties.Count-1; i>=0; i--)
				{
					AlfaProperty aProp=anInst.Class.GlobalProperties[i];
					if (anInst.Properties[i].Defined())
						anInst.WritePropertyValue(aWriter,aProp.Name,anInst.Properties[i]);
				}
				aWriter.WriteEndElement();
				aWriter.Flush();
				// The stream is rewound after Flush so the reader starts at the beginning of what
				// was written.
				aMS.Position=0;
				StreamReader aSReader=new StreamReader(aMS,System.Text.Encoding.UTF8);
				contextXml=aSReader.ReadToEnd();
			}
			finally
			{
				aWriter.Close();
			}
		}

		/// <summary>
		/// Returns null when ContextClass or ContextXml is empty. Otherwise the values are loaded
		/// onto the first existing instance of the class, or onto a temporary instance when none
		/// exists.
		/// </summary>
		public AlfaInstance RestoreContextInstance(AlfaModelSource aMS)
		{
			if (contextClass=="" || contextXml=="") return null;
			AlfaClass aClass=aMS.FindClassByName(contextClass);
			if (aClass==null) throw new AlfaCoreException(string.Format(Tr.Translate("Cannot find the class {0}"),contextClass));
			AlfaInstance anInst=null;
			AlfaInstArray anInstances=new AlfaInstArray();
			aMS.GetClassInstances(aClass,anInstances);
			if (anInstances.Count==0)
				anInst=aMS.CreateTmpInstance(aClass);
			else
				anInst=anInstances[0];
			XmlTextReader aReader=null;
			try
			{
				MemoryStream aMS1=new MemoryStream(1024);
				byte[] aBytes=System.Text.Encoding.UTF8.GetBytes(contextXml);
				aMS1.Write(aBytes,0,aBytes.Length);
				aMS1.Seek(0,SeekOrigin.Begin);
				aReader=new XmlTextReader(aMS1);
				// DTDs are prohibited and no resolver is set, so the stored text cannot pull in
				// external entities.
				aReader.DtdProcessing=DtdProcessing.Prohibit;
				aReader.XmlResolver=null;
				while(aReader.Read())
				{
					switch(aReader.NodeType)
					{
						case XmlNodeType.Element:
							switch(aReader.Name)
							{
								// Only AlfaPropertyValue elements are applied. The AlfaInstance
								// root and any other elements are passed over, and each property
								// element is read from the reader's current position.
								case "AlfaPropertyValue":
									anInst.ReadPropertyValueXml(aReader);
									break;
							}
							break;

						case XmlNodeType.EndElement:
							break;
					}
				}
			}
			finally
			{
				if (aReader!=null) aReader.Close();
			}
			return anInst;
		}
	}
}
