/*
 * Loads resource stereotype definitions from an XML definition held in the model and builds SQL
 * that lists resource rows linked to a given requestor or provider object. The constructor looks
 * up the ITResource class and calls ReadXml. ReadXml fills the inherited stereotypes list and
 * then, in its finally block, the provider and requestor class arrays. The dataset methods build
 * one SELECT per class in those arrays, join them with UNION ALL and run the query, so they return
 * null while the matching array is empty.
 */
namespace ITPlanSolution {
	using System;
    using System.IO;
    using System.Xml;

    using Syncfusion.XlsIO;

	using QuanoLix;
	using AlfaCore;
	using ObdaLix;
	using ZendeLin;
	using PrideRen;
	using MibeNor;

    public class ResourceManager : SolutionStereotypeManager {
		/// <summary>
		/// Classes named by sub-stereotypes, filled at the end of ReadXml;
		/// GetResourceDataSetByRequestor builds one SELECT per entry.
		/// </summary>
		private AlfaStrArray providerClasses = new AlfaStrArray();
		/// <summary>
		/// Classes named by top-level stereotypes; GetResourceDataSetByProvider builds one SELECT
		/// per entry.
		/// </summary>
		private AlfaStrArray requestorClasses = new AlfaStrArray();

		public ResourceManager(IAlfaContext aCntx) : base(aCntx) {
			baseClass = Cntx.FindClassByName("ITResource");

			// Any exception from ReadXml is swallowed here, so a faulty definition leaves whatever
			// stereotypes were read before the failure, with the class arrays still built from
			// them.
			try {
				ReadXml();
			}
			catch(Exception ) {}
		}

		public void ReadXml() {
			stereotypes.Clear();
			providerClasses.Clear();

			// The same string is both the key used to fetch the stored definition and the element
			// name matched inside the XML.
			string filename = "ResourceManager";
			AlfaXmlObject xmlObj = Cntx.ModelSource.ViewManager.GetXmlObjectDef(filename);

			if(xmlObj == null || xmlObj.XmlDef == "")
				return;

			MemoryStream ms = null;
			XmlTextReader r = null;

			try {
				// The text is written into a memory stream, flushed and rewound to position 0;
				// without the flush and rewind the reader would find no data.
				ms = new MemoryStream();
				StreamWriter w = new StreamWriter(ms);
				w.Write(xmlObj.XmlDef);
				w.Flush();
				ms.Position = 0;

				r = new XmlTextReader(ms);

				// An element named like the definition passes the reader to the reader overload of
				// ReadXml; the first end element the loop sees returns at once, and the finally
				// block still runs.
				while (r.Read()) {
					switch (r.NodeType) {
						case XmlNodeType.Element:
							if(r.Name == filename)
								ReadXml(r);
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally {
				// The finally block runs on every exit, including that early return and
				// exceptions, so the class arrays always reflect the stereotypes parsed so far.
				if(ms != null)
					ms.Close();

				for (int i = 0; i < stereotypes.Count; i++) {
					ArtifactStereotype st = stereotypes[i];

					if(!string.IsNullOrEmpty( st.ClassName))
						requestorClasses.Adjoin(st.ClassName);

					for (int j = 0; j < st.SubStereotypes.Count; j++) {
						string cls = st.SubStereotypes[j].ClassName;

						if(!string.IsNullOrEmpty(cls))
							providerClasses.Adjoin(cls);
					}
				}
			}
		}

		public AlfaStrArray ProviderClasses { get { return  providerClasses; } }

		public AlfaStrArray RequestorClasses { get { return  requestorClasses; } }

		
		
		/// <summary>
		/// Two passes: an exact match on class and stereotype name wins. Only if none exists is a
		/// stereotype of that class with an empty name returned as the class default. For class X
		/// and stereotype Y, (X,Y) beats (X,""); with only (X,"") that one is returned, otherwise
		/// null.
		/// </summary>
		public ArtifactStereotype GetRequestorStereotype(string aClassName, string aStereotype) {
			for (int i = 0; i < stereotypes.Count; i++) {
				ArtifactStereotype st = stereotypes[i];

				if(st.ClassName.Equals(aClassName) && st.Name.Equals(aStereotype))
					return st;
			}

			for (int i = 0; i < stereotypes.Count; i++) {
				ArtifactStereotype st = stereotypes[i];

				if(st.ClassName.Equals(aClassName) && string.IsNullOrEmpty(st.Name))
					return st;
			}

			return null;
		}

		/// <summary>
		/// For provider classes A and B the query is "SELECT…A", a line break, "UNION ALL", another
		/// line break, then "SELECT…B". Every SELECT is built from the same anItemProps, which
		/// keeps the column layouts equal, as UNION ALL needs.
		/// </summary>
		public AlfaDataSet GetResourceDataSetByRequestor(AlfaReference aRequestor, AlfaStrArray anItemProps) {
			string res = "";

			for (int i = 0; i < providerClasses.Count; i++) {
				string sql = GetResourceSqlByRequestor(providerClasses[i], aRequestor, anItemProps);

				if(res != "")
					res = res + "\r\n" +"UNION ALL"  + "\r\n";

				res = res + sql;
			}

			if(string.IsNullOrEmpty(res))
				return null;

			AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(res);
			// The RefStr column becomes the row references and is then dropped, so callers see
			// only properties and joined columns.
			ds.SetRowReferenceFromColumn("ITResource.RefStr");
			ds.RemoveColumn("ITResource.RefStr");

			AlfaClass cls = Cntx.FindClassByName("ITResource");

			for (int i = 0; i < ds.Count; i++) {
				// Stereotype names are turned into ITResource stereotype indices; rows with an
				// empty name keep their default stereotype.
				string stt = ds.GetString(i, "ITResource.Stereotype");

				if(!string.IsNullOrEmpty(stt))
					ds[i].Stereotype = cls.GetStereotypeIndex(stt);
			}

			ds.RemoveColumn("ITResource.Stereotype");

			return ds;
		}

		/// <summary>
		/// Mirrors GetResourceDataSetByRequestor, iterating requestor classes and matching
		/// resources by provider.
		/// </summary>
		public AlfaDataSet GetResourceDataSetByProvider(AlfaReference aProvider, AlfaStrArray anItemProps) {
			string res = "";

			for (int i = 0; i < requestorClasses.Count; i++) {
				string sql = GetResourceSqlByProvider(requestorClasses[i], aProvider, anItemProps);

				if(res != "")
					res = res + "\r\n" +"UNION ALL"  + "\r\n";

				res = res + sql;
			}

			if(string.IsNullOrEmpty(res))
				return null;

			AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(res);
			ds.SetRowReferenceFromColumn("ITResource.RefStr");
			ds.RemoveColumn("ITResource.RefStr");

			AlfaClass cls = Cntx.FindClassByName("ITResource");

			for (int i = 0; i < ds.Count; i++) {
				string stt = ds.GetString(i, "ITResource.Stereotype");

				if(!string.IsNullOrEmpty(stt))
					ds[i].Stereotype = cls.GetStereotypeIndex(stt);
			}

			ds.RemoveColumn("ITResource.Stereotype");

			return ds;
		}

		public string GetResourceSqlByRequestor(string aClassName, AlfaReference aRequestor, AlfaStrArray aResourceProps) {
			AlfaClass prCls = Cntx.FindClassByName(aClassName);

			string fld = "";
			AlfaClass rsrcCls = Cntx.FindClassByName("ITResource");

			// Each requested property found on ITResource becomes "RSRC.field alias,"; unknown
			// names are skipped. Translatable properties under instance translation read the base
			// column first and fall back to the culture column.
			for (int i = 0; i < aResourceProps.Count; i++) {
				AlfaProperty prp = rsrcCls.GetProperty(aResourceProps[i]);

				if(prp == null)
					continue;

				if(prp.IsTranslatable && Cntx.ModelSource.IsDataTranslated && rsrcCls.EnableInstanceTranslation)
					fld += string.Format("COALESCE(RSRC.{0}, RSRC.{0}_{1}) \"ITResource.{2}\"", rsrcCls.DBFieldName(prp), Cntx.ModelSource.DataCulture, prp.Name) + ",";
				else
					fld += string.Format("RSRC.{0} \"ITResource.{1}\"", rsrcCls.DBFieldName(prp), prp.Name) + ",";
			}

			string currencyStr = "ITResource.Rate";
			int index = fld.IndexOf(currencyStr);

			if(index != -1)
				fld = fld.Insert(index + currencyStr.Length + 1, ",CUR.SYMBOL \"ITResource.Currency\"");


			// The object name uses the culture column with a fallback to the base name. If the
			// class has a Version property, a space and the version are appended, with nested
			// CONCAT on Oracle and + otherwise. Name "Srv" with a null version yields "Srv ".
			string objectNameStr = "OBJ.NAME";

			if(Cntx.ModelSource.IsDataTranslated)
				objectNameStr = string.Format("COALESCE(OBJ.NAME_{0}, OBJ.NAME)", Cntx.ModelSource.DataCulture);

			if(prCls != null && prCls.HasProperty("Version")) {
				if(Cntx.ModelSource.DatabaseDriver == AlfaDbDriverType.Oracle)
					objectNameStr = "CONCAT(CONCAT(" + objectNameStr + ", N' '), COALESCE(OBJ.VERSION, N''))";
				else
					objectNameStr = "(" + objectNameStr + " + N' ' + COALESCE(OBJ.VERSION, N''))";
			}

			string res = "";

			// With a known class, the inner join keeps only resources whose provider exists in
			// that table. An unknown class selects resources without a provider, using NULL object
			// columns so the column layout matches the other SELECTs.
			if(prCls != null) {
				res =
				"SELECT RSRC.REFSTR \"ITResource.RefStr\", RSRC.STEREOTYPE \"ITResource.Stereotype\", " + fld + "OBJ.REFSTR \"Object.RefStr\", " + objectNameStr + " \"Object.Name\", " +
				"CSTT.NAME \"CostType.Name\", CUR.REFSTR \"Currency.Ref\" FROM ITRESOURCE RSRC\r\n" +
				"INNER JOIN {0} OBJ ON RSRC.PROVIDER = OBJ.REFSTR\r\n" +
				"LEFT JOIN COSTTYPE CSTT ON RSRC.COSTTYPE = CSTT.REFSTR\r\n" +
				"LEFT JOIN CURRENCY CUR ON RSRC.CURRENCY = CUR.REFSTR\r\n" +
				"WHERE RSRC.REQUESTOR = '{1}'";

				// The requestor reference is passed through GetSqlString before being placed
				// inside the quotes.
				res = string.Format(res, prCls.DBTableName, AlfaSql.GetSqlString(Convert.ToString(aRequestor)));
			} else {
				res =
				"SELECT RSRC.REFSTR \"ITResource.RefStr\",RSRC.STEREOTYPE \"ITResource.Stereotype\", " + fld + "NULL AS \"Object.RefStr\",  NULL AS \"Object.Name\", " +
				"CSTT.NAME \"CostType.Name\", CUR.REFSTR \"Currency.Ref\" FROM ITRESOURCE RSRC\r\n" +
				"LEFT JOIN COSTTYPE CSTT ON RSRC.COSTTYPE = CSTT.REFSTR\r\n" +
				"LEFT JOIN CURRENCY CUR ON RSRC.CURRENCY = CUR.REFSTR\r\n" +
				"WHERE RSRC.REQUESTOR = '{0}' AND RSRC.PROVIDER IS NULL";
				
				res = string.Format(res, AlfaSql.GetSqlString(Convert.ToString(aRequestor)));
			}

			return res;
		}

		/// <summary>
		/// Same construction as GetResourceSqlByRequestor with the roles swapped: it joins on
		/// REQUESTOR and filters on PROVIDER. For an unknown class it selects resources with no
		/// requestor.
		/// </summary>
		public string GetResourceSqlByProvider(string aClassName, AlfaReference aProvider, AlfaStrArray aResourceProps) {
			AlfaClass reqCls = Cntx.FindClassByName(aClassName);
			string fld = "";

			AlfaClass rsrcCls = Cntx.FindClassByName("ITResource");

			for (int i = 0; i < aResourceProps.Count; i++) {
				AlfaProperty prp = rsrcCls.GetProperty(aResourceProps[i]);

				if(prp == null)
					continue;

				if(prp.IsTranslatable && Cntx.ModelSource.IsDataTranslated && rsrcCls.EnableInstanceTranslation)
					fld += string.Format("COALESCE(RSRC.{0}, RSRC.{0}_{1}) \"ITResource.{2}\"", rsrcCls.DBFieldName(prp), Cntx.ModelSource.DataCulture, prp.Name) + ",";
				else
					fld += string.Format("RSRC.{0} \"ITResource.{1}\"", rsrcCls.DBFieldName(prp), prp.Name) + ",";
			}

			string currencyStr = "ITResource.Rate";
			int index = fld.IndexOf(currencyStr);

			if(index != -1)
				fld = fld.Insert(index + currencyStr.Length + 1, ",CUR.SYMBOL \"ITResource.Currency\"");

			string objectNameStr = "OBJ.NAME";

			if(Cntx.ModelSource.IsDataTranslated)
				objectNameStr = string.Format("COALESCE(OBJ.NAME_{0}, OBJ.NAME)", Cntx.ModelSource.DataCulture);

			if(reqCls != null && reqCls.HasProperty("Version")) {
				if(Cntx.ModelSource.DatabaseDriver == AlfaDbDriverType.Oracle)
					objectNameStr = "CONCAT(CONCAT(" + objectNameStr + ", N' '), COALESCE(OBJ.VERSION, N''))";
				else
					objectNameStr = "(" + objectNameStr + " + N' ' + COALESCE(OBJ.VERSION, N''))";
			}

			string res = "";

			if(reqCls != null) {
				res =
				"SELECT RSRC.REFSTR \"ITResource.RefStr\",RSRC.STEREOTYPE \"ITResource.Stereotype\", " + fld + "OBJ.REFSTR \"Object.RefStr\", " + objectNameStr + " \"Object.Name\", " +
				"CSTT.NAME \"CostType.Name\", CUR.REFSTR \"Currency.Ref\" FROM ITRESOURCE RSRC\r\n" +
				"INNER JOIN {0} OBJ ON RSRC.REQUESTOR = OBJ.REFSTR\r\n" +
				"LEFT JOIN COSTTYPE CSTT ON RSRC.COSTTYPE = CSTT.REFSTR\r\n" +
				"LEFT JOIN CURRENCY CUR ON RSRC.CURRENCY = CUR.REFSTR\r\n" +
				"WHERE RSRC.PROVIDER = '{1}'";

				res = string.Format(res, reqCls.DBTableName, AlfaSql.GetSqlString(Convert.ToString(aProvider)));
			} else {
				res =
				"SELECT RSRC.REFSTR \"ITResource.RefStr\", RSRC.STEREOTYPE \"ITResource.Stereotype\", " + fld + " NULL AS \"Object.RefStr\", NULL AS \"Object.Name\", " +
				"CSTT.NAME \"CostType.Name\", CUR.REFSTR \"Currency.Ref\" FROM ITRESOURCE RSRC\r\n" +
				"LEFT JOIN COSTTYPE CSTT ON RSRC.COSTTYPE = CSTT.REFSTR\r\n" +
				"LEFT JOIN CURRENCY CUR ON RSRC.CURRENCY = CUR.REFSTR\r\n" +
				"WHERE RSRC.PROVIDER = '{0}' AND RSRC.REQUESTOR IS NULL";

				res = string.Format(res, AlfaSql.GetSqlString(Convert.ToString(aProvider)));
			}

			return res;
		}

		/// <summary>
		/// Takes the CostType name from the stereotype and looks it up by name in COSTTYPE; the
		/// first matching reference is stored. An empty name or no match leaves the instance
		/// unchanged.
		/// </summary>
		public void SetDefaultCostType(AlfaInstance anInst, ArtifactStereotype aSt) {
			string nm = aSt.GetStringProperty("CostType");

			if(string.IsNullOrEmpty(nm))
				return;

			string sql = string.Format("SELECT REFSTR FROM COSTTYPE WHERE NAME = N'{0}'", AlfaSql.GetSqlString(nm));
			AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);

			if(!AlfaDataSet.IsNullOrEmpty(ds))
				anInst.PutValue("CostType", ds.GetReference(0, "REFSTR"));
		}
	}
}
