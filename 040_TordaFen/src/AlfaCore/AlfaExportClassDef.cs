using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// One class of an instance export definition: the query that picks its instances (all
	/// instances of the class when empty), the properties written for them, the reference
	/// properties whose targets are exported too (so that the references hold after an import),
	/// and the view export definitions published with them.
	/// </summary>
	public class AlfaExportClassDef
	{
		public const string XMLTAG="ExportClass";
		private string className="";
		private AlfaClass aClass=null;
		private string sql="";
		private AlfaStrArray propertiesToExport=new AlfaStrArray();
		private AlfaStrArray integrityRefProps=new AlfaStrArray();
		private AlfaRefArray views=new AlfaRefArray();

		public AlfaExportClassDef()
		{
		}

		public string ClassName
		{
			get { return className; }
			set { className=value; }
		}

		/// <summary>
		/// The class of ClassName, as the definition's last Rescan found it.
		/// </summary>
		public AlfaClass Class
		{
			get { return aClass; }
		}

		public string Sql
		{
			get { return sql; }
			set { sql=value; }
		}

		public AlfaStrArray PropertiesToExport
		{
			get { return propertiesToExport; }
		}

		public string PropertiesToExportAsString
		{
			get { return propertiesToExport.ToCommaString(); }
			set { propertiesToExport=new AlfaStrArray(value,','); }
		}

		public AlfaStrArray IntegrityRefProps
		{
			get { return integrityRefProps; }
		}

		public string IntegrityRefPropsAsString
		{
			get { return integrityRefProps.ToCommaString(); }
			set { integrityRefProps=new AlfaStrArray(value,','); }
		}

		public AlfaRefArray Views
		{
			get { return views; }
			set { views=value; }
		}

		/// <summary>
		/// Finds the class in the model; properties the class no longer holds are dropped. Returns
		/// false when the class itself is gone.
		/// </summary>
		public bool Rescan(AlfaModelSource aMS)
		{
			aClass=aMS.FindClassByName(className);
			if (aClass==null) return false;
			for (int i=propertiesToExport.Count-1; i>=0; i--)
				if (aClass.GetProperty(propertiesToExport[i])==null) propertiesToExport.RemoveAt(i);
			for (int i=integrityRefProps.Count-1; i>=0; i--)
				if (aClass.GetProperty(integrityRefProps[i])==null) integrityRefProps.RemoveAt(i);
			return true;
		}

		/// <summary>
		/// The properties written for an instance of the class: the chosen ones, or all persistent
		/// properties where none is chosen.
		/// </summary>
		public AlfaStrArray GetPropertiesToWrite()
		{
			if (propertiesToExport.Count>0) return propertiesToExport;
			AlfaStrArray props=new AlfaStrArray();
			for (int i=0; i<aClass.GlobalProperties.Count; i++)
				if (aClass.GlobalProperties[i].IsPersistent) props.Add(aClass.GlobalProperties[i].Name);
			return props;
		}

		/// <summary>
		/// The instances the class entry exports: those of its query, then the targets of its
		/// integrity reference properties.
		/// </summary>
		public void CollectInstances(AlfaModelSource aMS, AlfaRefArray aResult)
		{
			AlfaDataSet ds;
			if (sql!="")
				ds=aMS.GetDataSet(sql);
			else
				ds=aMS.GetDataSet(new AlfaSql(className,""));
			AlfaRefArray refs=ds.GetRowsReferences();
			for (int i=0; i<refs.Count; i++)
				aResult.Adjoin(refs[i]);
			if (integrityRefProps.Count==0 || refs.Count==0) return;
			AlfaDataSet refDs=aMS.GetDataSet(refs,integrityRefProps.ToCommaString());
			for (int n=0; n<integrityRefProps.Count; n++)
			{
				AlfaRefArray targets=refDs.GetColumnRefArray(integrityRefProps[n]);
				for (int i=0; i<targets.Count; i++)
					if (!targets[i].IsEmpty) aResult.Adjoin(targets[i]);
			}
		}

		public void ReadXml(XmlReader reader)
		{
			for (int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "ClassName": className=reader.Value; break;
					case "Sql": sql=reader.Value; break;
					case "PropertiesToExport": PropertiesToExportAsString=reader.Value; break;
					case "IntegrityRefProps": IntegrityRefPropsAsString=reader.Value; break;
					case "Views": views=new AlfaRefArray(); views.Set(reader.Value,','); break;
				}
			}
			reader.MoveToElement();
		}
	}
}
