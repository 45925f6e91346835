/*
 * Holds three lists read from a DataSetConfig XML element: source definitions that say how to
 * fetch a dataset from the model, templates listing target columns and where their values come
 * from, and display info descriptions. Every lookup is a linear scan by name, and the first entry
 * of each list serves as its default. ReadXml fills the lists; GetDataSet queries the context for
 * a source's columns; CreateDataSet builds an empty dataset from a template; PutValues copies a
 * source row into a target row following each column's source specification; CreateDataSetInfo
 * builds display info. SetUserConfiguration swaps in filtered user templates and infos, and
 * CreateConfig derives a config from an existing dataset.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;

using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
    public class DataSetConfig
    {
        /// <summary>
        /// Needed by the GetDataSet overloads and CreateDataSet. Configs built by CreateConfig hold
        /// null here.
        /// </summary>
        private IAlfaContext cntx=null;
        /// <summary>
        /// These untyped lists are cast on every read, so anything other than the expected type
        /// causes an InvalidCastException at lookup.
        /// </summary>
        private ArrayList sources=new ArrayList();
        private ArrayList templates=new ArrayList();
        private ArrayList infos=new ArrayList();

        public DataSetConfig(IAlfaContext aCntx)
        {
            this.cntx=aCntx;
        }
        /// <summary>
        /// The first source read acts as the default. Null when no source exists.
        /// </summary>
        public DataSetSourceDef DefaultSource
        {
            get
            {
                if(sources.Count == 0)return null;
                return (DataSetSourceDef)sources[0];
            }
        }
        public ConfigDataSetInfo DefaultInfo
        {
            get
            {
                if(infos.Count == 0)return null;
                return (ConfigDataSetInfo)infos[0];
            }
        }
        public DataSetTemplate DefaultTemplate
        {
            get
            {
                if(templates.Count == 0)return null;
                return (DataSetTemplate)templates[0];
            }
        }
        /// <summary>
        /// Info is preferred over source. When neither exists, ds is left unchanged.
        /// </summary>
        public void CreateDefaultDataSetInfo(AlfaDataSet ds)
        {
            if(DefaultInfo != null)
            {
                ds.Info=DefaultInfo.InfoFromDataSet(ds);
            }
            else
            {
                if(DefaultSource != null)
                    DefaultSource.CreateDataSetInfo(ds);
            }
        }
        /// <summary>
        /// Finds the template by the target dataset's name and the source definition by the source
        /// dataset's name. If either is missing, nothing is copied and no error is raised.
        /// </summary>
        public void PutValues(AlfaDataSet dsTarget, AlfaDataSetRow aRowTarget, AlfaDataSet dsSource, int iRowSource)
        {
            //get default definitions
            DataSetTemplate tm=GetTemplate(dsTarget.Name);
            DataSetSourceDef dsDef=GetSource(dsSource.Name);
            if(tm == null || dsDef == null)return;

            PutValues(dsTarget, aRowTarget, tm, dsSource, iRowSource, dsDef);
        }
        /// <summary>
        /// Same as the overload above, but the template and source definition are named explicitly
        /// rather than taken from the datasets.
        /// </summary>
        public void PutValues(AlfaDataSet dsTarget, AlfaDataSetRow aRowTarget, string aTargetTemplate, AlfaDataSet dsSource, int iRowSource, string dsDefSource)
        {
            //get default definitions
            DataSetTemplate tm=GetTemplate(aTargetTemplate);
            DataSetSourceDef dsDef=GetSource(dsDefSource);
            if(tm == null || dsDef == null)return;

            PutValues(dsTarget, aRowTarget, tm, dsSource, iRowSource, dsDef);
        }
        /// <summary>
        /// Worked example: column SourceName "Emp:Name;Title" with source "Emp" splits into
        /// "Emp:Name" and "Title". The first matches the source prefix and reads property Name; the
        /// second has no prefix and reads Title. Each matching entry calls Set on the same target
        /// cell in turn.
        /// </summary>
        private void PutValues(AlfaDataSet dsTarget, AlfaDataSetRow aRowTarget, DataSetTemplate dsTarget_Template, 
			AlfaDataSet dsSource, int iRowSource, DataSetSourceDef dsDefSource)
        {
            //set default values
            for(int i=0; i < dsTarget_Template.Columns.Count; i++)
            {
                DataSetColTemplate cln=dsTarget_Template.Columns[i];
				// Columns without a source specification are left untouched.
				if(cln.SourceName == "")continue;
				//IF THE COLUMN IS NOT DEFINED IN THE TARGET DATASET should be INTERRUPT (is legal - must process all dataset columns)!!!
				int idx = dsTarget.Columns.IndexOf(cln.ColName);
				// Template columns missing from the target dataset are skipped, so the remaining
				// columns are still filled.
				if(idx == -1)continue;

                AlfaStrArray aValSource=new AlfaStrArray(cln.SourceName,';');
                for(int j=0; j < aValSource.Count; j++)
                {
                    if(aValSource[j]=="")continue;
                    AlfaStrArray aParsedVal=new AlfaStrArray(aValSource[j],':');
                    string sSrcPropName="";
                    // A single part has no source prefix and applies to every source. With a
                    // prefix, only entries naming this source are used, and only the first two
                    // parts are read.
                    if(aParsedVal.Count == 1)
                    {
                        sSrcPropName=aParsedVal[0];
                    }
                    else
                    {
                        if(aParsedVal[0] != dsDefSource.Name)continue;
                        sSrcPropName=aParsedVal[1];
                    }
                    // A comma lists several properties, e.g. "FirstName,LastName", whose values
                    // GetCombinedString joins with a space.
                    if (sSrcPropName.IndexOf(",") == -1)
                    {
                        aRowTarget[idx].Set(dsSource.GetValue(iRowSource, sSrcPropName));
                    }
                    else
                    {
                        aRowTarget[idx].Set(dsSource.GetCombinedString(iRowSource, sSrcPropName, " ", true));
                    }
                }
            }
        }
        /// <summary>
        /// The template name is used to look up a source definition, so sources and templates are
        /// matched by sharing a name. Null when no such source exists.
        /// </summary>
        public AlfaDataSet GetDataSet(string aTemplateName, AlfaRefArray refs)
        {
            DataSetSourceDef dsDef=GetSource(aTemplateName);
            if(dsDef != null)
            {
                AlfaDataSet ds=null;
                ds=cntx.GetDataSet(refs,dsDef.DataSetColumns, dsDef.SortProps);
                ds.Name=aTemplateName;
                return ds;
            }
            return null;
        }
        /// <summary>
        /// Queries one class with the source's columns and sort properties. whereSql is put into
        /// the query as given.
        /// </summary>
        public AlfaDataSet GetDataSet(string aTemplateName, string aClassName, string whereSql)
        {
            DataSetSourceDef dsDef=GetSource(aTemplateName);
            if(dsDef != null)
            {
                AlfaSql dsSql=new AlfaSql(aClassName, dsDef.DataSetColumns, dsDef.SortProps);
                dsSql.Where=whereSql;
                AlfaDataSet ds=cntx.GetDataSet(dsSql);
                ds.Name=aTemplateName;
                return ds;
            }
            return null;
        }
        public AlfaDataSet GetDataSet(string aTemplateName,AlfaReference aBaseReference, AlfaReference aContextReference)
        {
            DataSetSourceDef dsDef=GetSource(aTemplateName);
            if(dsDef != null)
            {
                return GetDataSet(dsDef, aBaseReference, aContextReference);
            }
            return null;
        }
        /// <summary>
        /// ClassName may list several classes separated by commas. Each class contributes rows
        /// either through a parametrized SQL query or by following the Relation property from the
        /// base instance. Each later result is merged into the first with AddDataSet. An unknown
        /// class name aborts with an exception.
        /// </summary>
        public AlfaDataSet GetDataSet(DataSetSourceDef dsDef, AlfaReference aBaseReference, AlfaReference aContextReference)
        {
            AlfaDataSet ds=null;
            //acquire ref. values
            AlfaStrArray classArray = new AlfaStrArray(dsDef.ClassName, ',');
            for (int iClass = 0; iClass < classArray.Count; iClass++)
            {
                AlfaClass aClassRes = cntx.ModelSource.FindClassByName((string)classArray[iClass]);
                if (aClassRes == null)
                {
                    // The message shows the whole ClassName list, not just the single entry that
                    // failed.
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("The dataset definition is not correct. The class {0} does not exist."), dsDef.ClassName));
                }

                if (dsDef.SqlBased)
                {
                    AlfaSql dsSql=new AlfaSql(aClassRes.Name, dsDef.DataSetColumns, dsDef.SortProps);
                    // DataSetSql becomes the where clause, with both references supplied as its
                    // parameters.
                    dsSql.Where = AlfaSql.GetParametrizedSql(cntx, dsDef.DataSetSql, aBaseReference, aContextReference);
                    AlfaDataSet ds2=cntx.GetDataSet(dsSql);
                    if(ds == null)
                        ds=ds2;
                    else
                        ds.AddDataSet(ds2,true);
                }
                else
                {
                    AlfaRefArray refs=null;
                    // The relation is looked up on the class of the base reference. If that class
                    // lacks it, this class entry adds nothing.
                    AlfaProperty aProp=cntx.ModelSource.FindClassById(aBaseReference.ClassId).GlobalProperties.Find(dsDef.Relation);
                    if (aProp != null)
                    {
                        AlfaInstance aInst=cntx.GetInstance(aBaseReference);
                        // A container relation yields a list of references. A single-reference
                        // relation yields at most one, and an empty reference moves on to the next
                        // class.
                        if (aProp.IsContainer())
                        {
                            refs=cntx.GetRefArrayValue(aInst,dsDef.Relation);
                        }
                        else
                        {
                            refs = new AlfaRefArray();
                            AlfaReference aRef=cntx.GetRefValue(aInst,dsDef.Relation);
                            if (aRef.IsEmpty)continue;
                            refs.Add(aRef);
                        }
                        // RemoveIfClass prunes the references against the current class id. If
                        // none remain, no query is run for this class.
                        refs.RemoveIfClass(aClassRes.Id, false);
                        if(refs.Count != 0)
                        {
                            AlfaDataSet ds2=cntx.GetDataSet(refs,dsDef.DataSetColumns, dsDef.SortProps);
                            if(ds == null)
                                ds=ds2;
                            else
                                ds.AddDataSet(ds2,true);
                        }
                    }
                }
            }
            // No class contributed rows or a query, so there is no dataset to name.
            if(ds == null)return null;
            ds.Name=dsDef.Name;

            // Rights are applied only after all classes have been merged.
            if(dsDef.UseRoles)
                ds.ApplyRights();

            return ds;
        }
        /// <summary>
        /// Always returns a dataset. Without a matching template it has no columns; otherwise
        /// columns follow template order with their type and sort flag.
        /// </summary>
        public AlfaDataSet CreateDataSet(string aName)
        {
            AlfaDataSet ds=cntx.CreateDataSet("","");
            ds.Name=aName;
            DataSetTemplate dsTm=GetTemplate(aName);
            if(dsTm != null)
            {
                for(int i=0; i < dsTm.Columns.Count; i++)
                {
                    DataSetColTemplate dsClnInfo=dsTm.Columns[i];
                    ds.AddColumn(dsClnInfo.ColName, dsClnInfo.ValueType, dsClnInfo.AsSort);
                }
            }
            return ds;
        }
        /// <summary>
        /// Both the template and the info must exist, otherwise null is returned.
        /// </summary>
        public AlfaDataSetInfo CreateDataSetInfo(string aTemplateName, string anInfoName)
        {
            DataSetTemplate tm=GetTemplate(aTemplateName);
            ConfigDataSetInfo dsi=GetInfo(anInfoName);
            if(tm != null && dsi != null)
            {
                return tm.CreateDataSetInfo(dsi);
            }
            return null;
        }
        /// <summary>
        /// Trace: "EmployeeInfo" has "Info" at index 8 = 12 - 4, so the source name is "Employee".
        /// "InfoX" has it at 0, not 1, so the whole name is used. Plain "Info" gives the empty
        /// source name.
        /// </summary>
        public AlfaDataSetInfo CreateDataSetInfo(AlfaDataSet ds, string anInfoName)
        {
            string sName=anInfoName;
            int iName=sName.LastIndexOf("Info");
            if(iName != -1 && iName == sName.Length-4)
            {
                //remove suffix Info
                return CreateDataSetInfo(ds,anInfoName,sName.Substring(0,iName));
            }
            else
                return CreateDataSetInfo(ds, anInfoName, sName);
        }
        /// <summary>
        /// Sort columns from the source are adjoined to ds before the info lookup, so ds can be
        /// changed even when null is returned.
        /// </summary>
        public AlfaDataSetInfo CreateDataSetInfo(AlfaDataSet ds, string anInfoName, string aSrcName)
        {
            DataSetSourceDef src=GetSource(aSrcName);
            if(src != null)
            {
                ds.SortColumns.Adjoin(new AlfaStrArray(src.UserSortProps,','));
            }
            ConfigDataSetInfo dsi=GetInfo(anInfoName);
            if(dsi != null)
            {
                return dsi.InfoFromDataSet(ds);
            }
            return null;
        }
        /// <summary>
        /// Exact, case-sensitive name match. Returns the first hit.
        /// </summary>
        public DataSetTemplate GetTemplate(string aName)
        {
            for(int i=0;i < templates.Count; i++)
            {
                DataSetTemplate tm=(DataSetTemplate)templates[i];
                if(tm.Name == aName)return tm;
            }
            return null;
        }
        /// <summary>
        /// Matches the whole ClassName string, so a source listing several comma-separated classes
        /// matches only that exact list. GetSourceForClass does the same.
        /// </summary>
        public DataSetSourceDef GetSourceByClassName(string aClassName)
        {
            for(int i=0;i < sources.Count; i++)
            {
                DataSetSourceDef dsd=(DataSetSourceDef)sources[i];
                if(dsd.ClassName == aClassName)return dsd;
            }
            return null;
        }
        public DataSetSourceDef GetSource(string aName)
        {
            for(int i=0;i < sources.Count; i++)
            {
                DataSetSourceDef dsd=(DataSetSourceDef)sources[i];
                if(dsd.Name == aName)return dsd;
            }
            return null;
        }
        /// <summary>
        /// Compares the part before the first ':' with source names. A specification without ':' is
        /// compared as a whole.
        /// </summary>
        public DataSetSourceDef GetSourceForColumn(DataSetColTemplate aCln)
        {
            AlfaStrArray aParsedVal=new AlfaStrArray(aCln.SourceName,':');
            if(aParsedVal.Count == 0)return null;

            for(int i=0;i < sources.Count; i++)
            {
                DataSetSourceDef dsd=(DataSetSourceDef)sources[i];
                if(dsd.Name == aParsedVal[0])return dsd;
            }
            return null;
        }
        /// <summary>
        /// Requires the "source:property" form, and the property must appear in that source's
        /// comma-separated ShowProps. Only the first source with the name is checked. For
        /// "Emp:Name;Title" the second part is "Name;Title", which is not a single ShowProps entry.
        /// </summary>
        public bool IsSourcePropertyValid(DataSetColTemplate aCln)
        {
            AlfaStrArray aParsedVal=new AlfaStrArray(aCln.SourceName,':');
            if(aParsedVal.Count < 2)return false;

            for(int i=0;i < sources.Count; i++)
            {
                DataSetSourceDef dsd=(DataSetSourceDef)sources[i];
                if(dsd.Name == aParsedVal[0])
                {
                    AlfaStrArray aProps=new AlfaStrArray(dsd.ShowProps,',');
                    if(aProps.IndexOf(aParsedVal[1]) == -1)
                        return false;
                    else
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// An info column is valid when any current template has a column of that name.
        /// SetUserConfiguration replaces the templates first, so infos are checked against the
        /// user's already filtered templates.
        /// </summary>
        public bool IsSourcePropertyValid(ConfigDataSetColInfo aCln)
        {
            for(int i=0;i < templates.Count; i++)
            {
                DataSetTemplate tmp=(DataSetTemplate)templates[i];
                DataSetColTemplate clnTmp=tmp.Columns.FindByName(aCln.ColName);
                if(clnTmp != null)
                {
                    return true;
                }
            }
            return false;
        }
        public DataSetSourceDef GetSourceForClass(string aClassName)
        {
            for(int i=0;i < sources.Count; i++)
            {
                DataSetSourceDef dsd=(DataSetSourceDef)sources[i];
                if(dsd.ClassName == aClassName)return dsd;
            }
            return null;
        }
        public ConfigDataSetInfo GetInfoForSource(string aSrcName)
        {
            string sInfoName=aSrcName + "Info";
            for(int i=0;i < infos.Count; i++)
            {
                ConfigDataSetInfo dsd=(ConfigDataSetInfo)infos[i];
                if(dsd.Name == sInfoName)return dsd;
            }
            return null;
        }
        public ConfigDataSetInfo GetInfo(string aName)
        {
            for(int i=0;i < infos.Count; i++)
            {
                ConfigDataSetInfo dsd=(ConfigDataSetInfo)infos[i];
                if(dsd.Name == aName)return dsd;
            }
            return null;
        }
        public ArrayList Sources
        {
            get
            {
                return sources;
            }
        }
        public ArrayList Templates
        {
            get
            {
                return templates;
            }
        }
        public ArrayList Infos
        {
            get
            {
                return infos;
            }
        }
        /// <summary>
        /// The user's template and info objects are added directly, and their column lists are
        /// trimmed in place. Sources are left as they are.
        /// </summary>
        public void SetUserConfiguration(DataSetConfig dsUsrDef, AlfaModelSource aMS)
        {
            //custom conf if diff,
            templates.Clear();
            for(int i=0; i < dsUsrDef.templates.Count; i++)
            {
                DataSetTemplate newDS=(DataSetTemplate)dsUsrDef.templates[i];
                //test fields
                for(int cln=0; cln < newDS.Columns.Count; cln++)
                {
                    DataSetColTemplate newDSCln=(DataSetColTemplate)newDS.Columns[cln];
                    if(!IsSourcePropertyValid(newDSCln))
                    {
                        newDS.Columns.RemoveAt(cln);
                        // Stepping back after RemoveAt makes the loop test the column that shifted
                        // into this index.
                        cln--;
                    }
                }
                templates.Add(newDS);
            }
            infos.Clear();
            for(int i=0; i < dsUsrDef.infos.Count; i++)
            {
                ConfigDataSetInfo newDS=(ConfigDataSetInfo)dsUsrDef.infos[i];
                //test fields
                for(int cln=0; cln < newDS.Columns.Count; cln++)
                {
                    ConfigDataSetColInfo newDSCln=(ConfigDataSetColInfo)newDS.Columns[cln];
                    if(!IsSourcePropertyValid(newDSCln))
                    {
                        newDS.Columns.RemoveAt(cln);
                        cln--;
                    }
                }
                infos.Add(newDS);
            }
        }

        //STRING
        public void ReadXml(string aStr)
        {
            // An empty string leaves the config unchanged. Lists are appended, not cleared, so
            // reading twice accumulates entries.
            if(aStr == "")return;
            XmlTextReader reader=null;
            StringReader sr = null;
            try
            {
                sr=new StringReader(aStr);
                reader = new XmlTextReader(sr);
                // With no resolver, external entities and DTDs are not fetched.
                reader.XmlResolver = null;
                while (reader.Read()) 
                { 
                    switch (reader.NodeType) 
                    { 
                        case XmlNodeType.Element: // The node is an element. 
                            if(reader.Name == "DataSetConfig")
                            {
                                ReadXml(reader);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Ends at the first end tag met at this level, which normally follows
                            // the DataSetConfig element that the inner ReadXml consumed.
                            return;
                    }
                }
            }
            finally
            {
                if(sr != null)sr.Close(); 
                if(reader != null)reader.Close(); 
            }
        }
        public void ReadXml(XmlTextReader reader)
        {
            // A self-closing DataSetConfig has no children; reading on would consume the following
            // nodes.
            if(reader.IsEmptyElement)return;
            // Children may come in any order. Each child's ReadXml is expected to leave the reader
            // on that child's own end, so the EndElement case here sees the closing DataSetConfig
            // tag.
            while (reader.Read()) 
            { 
                switch (reader.NodeType) 
                { 
                    case XmlNodeType.Element: // The node is an element. 
                        if(reader.Name == "DataSetInfo")
                        {
                            ConfigDataSetInfo dsi=new ConfigDataSetInfo();
                            dsi.ReadXml(reader);
                            infos.Add(dsi);
                        }
                        if(reader.Name == "DataSetSourceDef")
                        {
                            DataSetSourceDef dsd=new DataSetSourceDef();
                            dsd.ReadXml(reader);
                            sources.Add(dsd);
                        }
                        if (reader.Name == "DataSetTemplate")
                        {
                            DataSetTemplate dst = new DataSetTemplate();
                            dst.ReadXml(reader);
                            templates.Add(dst);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
        /// <summary>
        /// Writes sources, then templates, then infos. ReadXml does not depend on this order.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("DataSetConfig");
            //dataset sources
            for(int i=0; i < sources.Count; i++)
            {
                ((DataSetSourceDef)sources[i]).WriteXml(writer);
            }
            //templates
            for(int i=0; i < templates.Count; i++)
            {
                ((DataSetTemplate)templates[i]).WriteXml(writer);
            }
            //infos
            for(int i=0; i < infos.Count; i++)
            {
                ((ConfigDataSetInfo)infos[i]).WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        //STRING
        public string WriteXmlToString()
        {
            MemoryStream memFromWriter=new MemoryStream(1024);
            AlfaXmlWriter writer=null;
            StreamReader reader=null;
            string sMem="";
            try
            {
                writer= new AlfaXmlWriter(memFromWriter, Encoding.UTF8);
                WriteXml(writer);
                // Flushing must happen before rewinding, or buffered output would be missing from
                // the string.
                writer.Flush();

                memFromWriter.Position=0;
                reader=new StreamReader(memFromWriter,Encoding.UTF8);
                sMem=reader.ReadToEnd();
            }
            finally
            {
                if(writer != null)writer.Close();
                if(reader != null)reader.Close();
            }
            return sMem;
        }
        
		/// <summary>
		/// Builds a config with a null context, no sources, one unnamed template and one info.
		/// Column types are read from the first row, and columns found in SortColumns are marked
		/// for sorting.
		/// </summary>
		public static DataSetConfig CreateConfig(AlfaDataSet ds)
		{
			DataSetConfig cfg = new DataSetConfig(null);
			DataSetTemplate dst = new DataSetTemplate();
			cfg.templates.Add(dst);
			// definition created based on dataset columns
			AlfaDataSetRow row=null;
			bool bAddedRow=false;
			if(ds.Count == 0)
			{
				// An empty dataset gets a temporary row so that column types can be read from its
				// cells.
				row=ds.AddEmptyRow();
				bAddedRow=true;
			}
			else
				row=ds[0];
			for(int i=0; i < ds.Columns.Count; i++)
			{
				string sCln=ds.Columns[i];
				AlfaValueType type=row[i].Type;
				bool bAsSort=false;
				if(ds.SortColumns.IndexOf(sCln) != -1)
					bAsSort=true;
				dst.AddColumn(sCln, type, bAsSort);
			}
			if(bAddedRow)
				ds.Rows.Clear();

			//info
			AlfaDataSetInfo info=ds.Info;
			// The default info is used only to build the config info; ds.Info is not assigned.
			if(info == null)
			{
				//generate default info
				info=new AlfaDataSetInfo();
				for(int i=0; i < ds.Columns.Count; i++)
				{
					string sCln=ds.Columns[i];
					info.CreateColInfo(sCln,i);
				}
			}
			ConfigDataSetInfo cfgDataSetInfo=new ConfigDataSetInfo();
			cfg.infos.Add(cfgDataSetInfo);
			
			cfgDataSetInfo.Build(ds,info);

			return cfg;
		}
		
		//STRING
        public string GetXmlString()
        {
            MemoryStream memFromWriter=new MemoryStream(1024);
            AlfaXmlWriter writer=null;
            try
            {
                writer= new AlfaXmlWriter(memFromWriter, Encoding.UTF8);
                WriteXml(writer);
                writer.Flush();
            }
			catch(Exception ex)
            {
				Console.WriteLine(ex);
				if(writer != null)writer.Close();
                return "";
            }
            memFromWriter.Position=0;
            StreamReader sd=new StreamReader(memFromWriter,Encoding.UTF8);
            string sMem=sd.ReadToEnd();
            sd.Close();
            return sMem;
        }
    }
}
