/*
 * Describes one database view: its display and technical names, its query in native SQL or AQL,
 * and the flags used when generating SQL from AQL. The definition round-trips through XML
 * attributes plus two optional child elements. In the database, that XML sits in the XMLDEF column
 * beside NAME, ISCREATED and SEQ_ORDER. AlfaDbViewArray keeps views in order and finds them by
 * name, which the manager relies on for merging and saving.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;


using QuanoLix;

namespace AlfaCore
{
	public class AlfaDbView:IComparable,IAlfaXmlSerializable,IAlfaDesignLightInfo,IIxviDexInfo,IDefAttributes
	{
		#region class public members
		public const string XMLTAG="AlfaDbView";

		public enum Types
		{

            NativeSql,
            AQL

		};
        /// <summary>
        /// Selects which of Query and AQLQuery CreateView uses; the other one is ignored.
        /// </summary>
        public Types Type { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public AlfaReference Reference { get; set; }= AlfaReference.Empty;
		
		public string Name { get; set; } = "";
		public string Description { get; set; } = "";
		public string Group { get; set; } = "";
		public string TechName { get; set; } = "";
		public string Query { get; set; } = "";
        public string AQLQuery { get; set; } = "";


        public IxviDexInfo TechInfo { get; set; } = new IxviDexInfo(false, true);

        /// <summary>
        /// New views start as CUSTOM; this value decides how MergeContent and RemoveConfiguration
        /// handle the view.
        /// </summary>
        public AlfaAccessibility Accessibility { get; set; }= AlfaAccessibility.CUSTOM;

		public bool FilterShowProperties { get; set; }
		public bool ExcludeReferenceProperties { get; set; }
		public bool ExcludeBooleanProperties { get; set; }
		public bool ExcludeColorProperties { get; set; }
		public bool ExcludeIcons { get; set; }
		public bool ExcludeLastUpdate { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string LastError { get; set; } = "";
		public Visibility Visibility { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsCreated { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string XmlElementTag { get { return XMLTAG; } }

        public string BaseClass { get; set; } = "";

        public AlfaReportClassPropertiesUsageInfo ClassPropertiesUsageInfo { get; set; } = new AlfaReportClassPropertiesUsageInfo();

        [Newtonsoft.Json.JsonIgnore]
        public int SeqOrder { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool Changed { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool CachedDef { get; set; }
        public bool ApplicableForAlfaBot { get; set; }
		#endregion

        #region XmlSerializable members

		/// <summary>
		/// Attributes are read before the empty-element check because they sit on the start tag.
		/// Missing string attributes become empty strings, and missing boolean attributes leave the
		/// current value. Type becomes AQL only when the value is "AQL" in any letter case; a
		/// missing or different value gives NativeSql.
		/// </summary>
		public void ReadXml(XmlReader xmlReader)
		{

			Name=xmlReader.GetAttribute("Name");
			if(Name==null)Name="";

			Group=xmlReader.GetAttribute("Group");
			if(Group==null)Group="";

			TechName=xmlReader.GetAttribute("TechName");
			if(TechName==null)TechName="";


			Description=xmlReader.GetAttribute("Description");
			if(Description==null)Description="";


			Query=xmlReader.GetAttribute("Query");
			if(Query==null)Query="";

			AQLQuery=xmlReader.GetAttribute("AQLQuery");
			if(AQLQuery==null)AQLQuery="";

            string s=xmlReader.GetAttribute("Type");
			if(!string.IsNullOrEmpty(s) && s.ToUpper() == "AQL")
			{
				Type=Types.AQL;
			}
			else
			{
				Type=Types.NativeSql;
			}


			Accessibility=AccessibilityUtils.Parse(xmlReader.GetAttribute("Accessibility"));
			Visibility=VisibilityUtils.Parse(xmlReader.GetAttribute("Visibility"));

			s=xmlReader.GetAttribute("FilterShowProperties");
			if(s!=null)FilterShowProperties=XmlConvert.ToBoolean(s);

			s=xmlReader.GetAttribute("ExcludeReferenceProperties");
			if(s!=null)ExcludeReferenceProperties=XmlConvert.ToBoolean(s);

			s=xmlReader.GetAttribute("ExcludeBooleanProperties");
			if(s!=null)ExcludeBooleanProperties=XmlConvert.ToBoolean(s);

			s=xmlReader.GetAttribute("ExcludeColorProperties");
			if(s!=null)ExcludeColorProperties=XmlConvert.ToBoolean(s);

			s=xmlReader.GetAttribute("ExcludeIcons");
			if(s!=null)ExcludeIcons=XmlConvert.ToBoolean(s);

			s=xmlReader.GetAttribute("ExcludeLastUpdate");
			if(s!=null)ExcludeLastUpdate=XmlConvert.ToBoolean(s);

			BaseClass=xmlReader.GetAttribute("BaseClass");
			if(BaseClass==null)BaseClass="";

			s=xmlReader.GetAttribute("ApplicableForAlfaBot");
			if(s!=null)ApplicableForAlfaBot=XmlConvert.ToBoolean(s);

			if(xmlReader.IsEmptyElement)return;

			while(xmlReader.Read())
			{
				if(xmlReader.NodeType==XmlNodeType.Element)
				{
					switch(xmlReader.Name)
					{
						case IxviDexInfo.XMLTAG:
							// TechInfo is read into the existing object, while the usage info is
							// replaced by a fresh object before it is read.
							TechInfo.ReadXml(xmlReader);
							break;

                        case AlfaReportClassPropertiesUsageInfo.XMLTAG:
                            ClassPropertiesUsageInfo=new AlfaReportClassPropertiesUsageInfo();
                            ClassPropertiesUsageInfo.ReadXml(xmlReader);
                            break;
					}
				}
				else if(xmlReader.NodeType==XmlNodeType.EndElement)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Writes every attribute, including empty ones; the usage info element is written only
		/// when HasContent reports content.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);

			xmlWriter.WriteAttributeString("Name",Name);
			xmlWriter.WriteAttributeString("Group",Group);
			xmlWriter.WriteAttributeString("TechName",TechName);
			xmlWriter.WriteAttributeString("Description",Description);

			xmlWriter.WriteAttributeString("Query",Query);
            xmlWriter.WriteAttributeString("AQLQuery", AQLQuery);
			
			xmlWriter.WriteAttributeString("Type",Type.ToString());
			
			xmlWriter.WriteAttributeString("Accessibility",Accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility",Visibility.ToString());
			xmlWriter.WriteAttributeString("FilterShowProperties", XmlConvert.ToString(FilterShowProperties));
			xmlWriter.WriteAttributeString("ExcludeReferenceProperties", XmlConvert.ToString(ExcludeReferenceProperties));
			xmlWriter.WriteAttributeString("ExcludeBooleanProperties", XmlConvert.ToString(ExcludeBooleanProperties));
			xmlWriter.WriteAttributeString("ExcludeColorProperties", XmlConvert.ToString(ExcludeColorProperties));
			xmlWriter.WriteAttributeString("ExcludeIcons", XmlConvert.ToString(ExcludeIcons));
			xmlWriter.WriteAttributeString("ExcludeLastUpdate", XmlConvert.ToString(ExcludeLastUpdate));

			xmlWriter.WriteAttributeString("BaseClass",BaseClass);
            xmlWriter.WriteAttributeString("ApplicableForAlfaBot", XmlConvert.ToString(ApplicableForAlfaBot));

            TechInfo.WriteXml(xmlWriter);

            if (ClassPropertiesUsageInfo.HasContent())
            {
                ClassPropertiesUsageInfo.WriteXml(xmlWriter);
            }

			xmlWriter.WriteEndElement();
		}
        #endregion

        #region : IComparable

        /// <summary>
        /// A view equals an AlfaReference with the same Reference, a string equal to its Name, or
        /// another view with the same Name. The hash code uses only Name.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AlfaReference)
            {
                return Reference.Equals(obj);
            }
            if (obj is string)
            {
                return Name.Equals((string)obj);
            }
            return obj is AlfaDbView && Name.Equals(((AlfaDbView)obj).Name);
        }

        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name.ToString();
        }

        /// <summary>
        /// Compares against a reference or a name in the same way as Equals. Any other argument is
        /// cast to AlfaDbView and compared by SeqOrder, so an argument of another type throws
        /// InvalidCastException.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj is AlfaReference)
            {
                return this.Reference.CompareTo(obj);
            }
            if (obj is string)
            {
                return Name.CompareTo((string)obj);
            }

            return SeqOrder.CompareTo(((AlfaDbView)obj).SeqOrder);
        }
        #endregion

        #region Database Read/Write
        /// <summary>
        /// Loads the definition from XMLDEF and the creation state from ISCREATED, and returns the
        /// row's SEQ_ORDER to the caller.
        /// </summary>
        public int ReadFromDatabase(AlfaDataSet ds, int iRow)
		{
			Reference=ds[iRow].Reference;

			string xmlData=ds.GetString(iRow,"XMLDEF");
			XmlSerializableUtils.ReadXml(this,XMLTAG,xmlData);

			IsCreated=ds.GetBool(iRow,"ISCREATED");
			return ds.GetInt(iRow,"SEQ_ORDER");
		}

		/// <summary>
		/// Takes the instance's Reference, so a newly created instance gives the view the Reference
		/// that later saves use to update it. The whole definition is serialized into XMLDEF.
		/// </summary>
		public void SaveIntoDatabase(AlfaInstance anInst, int seqOrder)
		{
			Reference=anInst.Reference;

			anInst.PutValue("NAME",Name);
			anInst.PutValue("ISCREATED",IsCreated);
			anInst.PutValue("SEQ_ORDER",seqOrder);
			
			string xmlData=XmlSerializableUtils.WriteXml(this);

			anInst.PutValue("XMLDEF",xmlData);

			
		}

		#endregion



	}

	public class AlfaDbViewArray:List<AlfaDbView>
	{
		public AlfaDbViewArray()
		{
		}

		public AlfaDbViewArray(int iCount):base(iCount)
		{
		}

		/// <summary>
		/// Passes each group name that is not blank to AlfaStrArray.Adjoin.
		/// </summary>
		public AlfaStrArray GetAllGroups()
		{
			AlfaStrArray groups=new AlfaStrArray();

			this.ForEach(view=>
				{
					if(!string.IsNullOrWhiteSpace(view.Group))
					{
						groups.Adjoin(view.Group);
					}
				}
				);

			return groups;
		}

		/// <summary>
		/// Appends _1, _2 and so on until no view has the name. With Sales and Sales_1 taken, Sales
		/// gives Sales_2; a name that is free comes back unchanged.
		/// </summary>
		public string GetUniqueName(string aName)
		{
			int i=1;
			string tmp=aName;

			while(this.Find(v=>v.Name==tmp)!=null)
			{
				tmp=aName+"_"+(i++);
			}

			return tmp;
		}

		/// <summary>
		/// Returns the first view whose name matches exactly, or null when none does.
		/// </summary>
		public AlfaDbView this[string aName]
		{
			get
			{
				return this.Find(v => v.Name == aName);

			}
		}
	}


}
