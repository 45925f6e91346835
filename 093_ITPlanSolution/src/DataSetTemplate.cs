/*
 * Holds a named, ordered list of column templates, read from and written to a DataSetTemplate XML
 * element. It also turns a ConfigDataSetInfo into an AlfaDataSetInfo by mapping each info column
 * name, nested ones included, to the index of the template column with that name. Captions and
 * show names are translated on the way.
 */
using System;
using System.Xml;

using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
    public class DataSetTemplate
    {
        private DataSetColTemplateArray columns=new DataSetColTemplateArray();
        /// <summary>
        /// Set only by the constructor or ReadXml, since Name has no setter.
        /// </summary>
        string name="";
        public DataSetTemplate(string aName)
        {
            this.name=aName;
        }
        public DataSetTemplate()
        {
        }
        public string Name
        {
            get
            {
                return name;
            }
        }
        public DataSetColTemplateArray Columns
        {
            get
            {
                // Returns the live array, so callers such as DataSetConfig.SetUserConfiguration
                // can remove columns from it.
                return (DataSetColTemplateArray)columns;
            }
        }
        /// <summary>
        /// Duplicate names are not checked. Because equality goes by name, later lookups return the
        /// first column with that name.
        /// </summary>
        public void AddColumn(string aColName, AlfaValueType aValueType)
        {
            DataSetColTemplate clnTemp=new DataSetColTemplate(aColName, aValueType);
            columns.Add(clnTemp);
        }
        public void AddColumn(string aColName, AlfaValueType aValueType, string aSourceName)
        {
            DataSetColTemplate clnTemp=new DataSetColTemplate(aColName, aValueType, aSourceName);
            columns.Add(clnTemp);
        }
        public void AddColumn(string aColName, AlfaValueType aValueType, bool bAsSort)
        {
            DataSetColTemplate clnTemp=new DataSetColTemplate(aColName, aValueType, bAsSort);
            columns.Add(clnTemp);
        }
        public void AddColumn(string aColName, AlfaValueType aValueType, bool bAsSort, string aSourceName)
        {
            DataSetColTemplate clnTemp=new DataSetColTemplate(aColName, aValueType, bAsSort, aSourceName);
            columns.Add(clnTemp);
        }
		/// <summary>
		/// Compares the full SourceName string, so "Name" does not find a column whose source is
		/// "Emp:Name".
		/// </summary>
		public DataSetColTemplate FindColumnBySource(string aSrcName)
		{
			for(int i=0; i < Columns.Count; i++)
			{
				DataSetColTemplate dst=Columns[i];
				if(dst.SourceName == aSrcName)return dst;
			}
			return null;
		}
        
        public void ReadXml(XmlTextReader reader)
        {
            //read attributes
            for(int i=0; i < reader.AttributeCount;i++)
            {
                reader.MoveToAttribute(i);
                if(reader.Name == "Name")
                {
                    name=reader.Value;
                }
            }
            reader.MoveToElement();

            // Checked after the attributes are read, so a self-closing template keeps its name but
            // gets no columns.
            if(reader.IsEmptyElement)return;
            // Returns on the first end tag, which is this template's own as long as column
            // elements are self-closing, as DataSetColTemplate.WriteXml writes them.
            while (reader.Read()) 
            { 
                switch (reader.NodeType) 
                { 
                    case XmlNodeType.Element: // The node is an element. 
                        if(reader.Name == "DataSetColTemplate")
                        {
                            DataSetColTemplate dsctemp=new DataSetColTemplate();
                            dsctemp.ReadXml(reader);
                            columns.Add(dsctemp);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("DataSetTemplate");
            writer.WriteAttributeString("Name",name);
            for(int i=0;i < columns.Count;i++)
            {
                ((DataSetColTemplate)columns[i]).WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        /// <summary>
        /// Copies caption, row numbering and fixed column count, then builds one column info per
        /// top-level info column, with its nested columns added recursively.
        /// </summary>
        public AlfaDataSetInfo CreateDataSetInfo(ConfigDataSetInfo dsi)
        {
            AlfaDataSetInfo retAInfo=new AlfaDataSetInfo();
            retAInfo.Caption = Tr.TranslateMM(dsi.Caption);
            retAInfo.ShowRowNumbers = dsi.ShowRowNumbers;
            retAInfo.FixedColCount = dsi.FixedColCount;
            for(int c=0; c < dsi.Columns.Count; c++)
            {
                ConfigDataSetColInfo dsiCln=(ConfigDataSetColInfo)dsi.Columns[c];
                int idx=-1;
                if(dsiCln.ColName != "")
                    idx = columns.IndexOf(dsiCln.ColName);
                AlfaDataSetColInfo newCol=retAInfo.CreateColInfo(Tr.TranslateMM(dsiCln.ShowName), idx,dsiCln.Width,dsiCln.ReadOnly);
                newCol.Height=dsiCln.Height;
                CreateColInfo(dsiCln, newCol);
            }
            return retAInfo;
        }
        //creates column info recursively
        private void CreateColInfo(ConfigDataSetColInfo dscInfo, AlfaDataSetColInfo aColInfo)
        {
            // Unlike the top level, nested columns always look up their name, so an empty name is
            // searched for as it stands. The recursion goes as deep as the info nesting.
            for(int cc=0; cc < dscInfo.Columns.Count; cc++)
            {
                ConfigDataSetColInfo dsiClnC=(ConfigDataSetColInfo)dscInfo.Columns[cc];
                int idxC=columns.IndexOf(dsiClnC.ColName);
                AlfaDataSetColInfo newColC=aColInfo.CreateColInfo(Tr.TranslateMM(dsiClnC.ShowName), idxC, dsiClnC.Width,dsiClnC.ReadOnly);
                newColC.Height=dsiClnC.Height;
                CreateColInfo(dsiClnC, newColC);
            }
        }
    }
}
