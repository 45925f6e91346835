/*
 * Holds the settings for calling the Technopedia service and for mapping its data onto model
 * classes. They are read from the "TechnopediaConfig" XML object after server variables are
 * substituted into it. CheckServerVarsXml only checks that substitution and throws if any variable
 * stays unresolved. ReadXml(IAlfaContext) performs the substitution, ignores unresolved names and
 * parses the result, so missing variables are reported only through CheckServerVarsXml.
 * GetMergeProperties combines built-in per-class defaults with the parsed ClassMapping entries.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
	/// Summary description for TechnopediaConfig.
	/// </summary>
	public class TechnopediaConfig
	{
		/// <summary>
		/// These defaults stay in force for any attribute absent from the XML.
		/// </summary>
		bool bActive = false;
		string service = "http://api.technopedia.com";
		string api = "/api/v1/";
		string authorization = "apikey YOUR_USER:YOUR_API_KEY";
		int dataPortion = 100;
		int searchLimit = 300;
		string categorySource = "BRIRITOR";
		string certificatePath = "";
		List<TechnopediaClassMapping> classes = new List<TechnopediaClassMapping>();
		int timeout = 30;
		AlfaHttpProxy proxy = null;
		AlfaStrArray tpSyncScope = new AlfaStrArray();
		int defaultGADatePeriod = 0;

		public TechnopediaConfig()
		{
		}
		
		public AlfaStrArray TPSyncScope
		{
			get { return tpSyncScope; }
		}
		public int DefaultGADatePeriod
        {
			get { return defaultGADatePeriod; }
			set { defaultGADatePeriod = value; }
        }
		public int Timeout
        {
			get { return timeout; }
			set { timeout = value; }
        }
		public string CertificatePath
        {
			get { return certificatePath; }
			set { certificatePath = value; }
        }
		public AlfaHttpProxy Proxy
		{
			get { return proxy; }
			set { proxy = value; }
		}
		public string Service
		{
			get { return service; }
			set { service = value; }
		}
		public bool IsActive
		{
			get { return bActive; }
			set { bActive = value; }
		}
		public string Api
		{
			get { return api; }
			set { api = value; }
		}
		public string CategorySource
		{
			get { return categorySource; }
			set { categorySource = value; }
		}
		public string Authorization
		{
			get { return authorization; }
			set { authorization = value; }
		}
		public int DataPortion
		{
			get { return dataPortion; }
			set { dataPortion = value; }
		}
		public int SearchLimit
		{
			get { return searchLimit; }
			set { searchLimit = value; }
		}

		public void CheckServerVarsXml(IAlfaContext aCntx)
        {
			string name = "TechnopediaConfig";
			AlfaXmlObject db = aCntx.ModelSource.ViewManager.GetXmlObjectDef(name);
			if (db == null || db.XmlDef == "")
				return;
			string XMLcontent = db.XmlDef;
			List<string> cmdNames = new List<string>();
			List<string> cmdTypes = new List<string>();
			List<string> unresolvedVariables = new List<string>();
			// Here the substituted text is used only to collect unresolved names. Those names are
			// joined with ", " into the message, so ["A","B"] gives "A, B".
			XMLcontent = aCntx.ModelSource.ApplyServerVarsToXml(XMLcontent, cmdNames, cmdTypes, unresolvedVariables, false);
			if (unresolvedVariables.Count > 0)
			{
				string sNames = "";
				for (int i = 0; i < unresolvedVariables.Count; i++)
				{
					if (i > 0)
						sNames += ", ";
					sNames += unresolvedVariables[i];
				}
				sNames = String.Format(SolTr.Translate("There are unresolved server variables ('{0}') in the XML object TechnopediaConfig. Please inform your solution designer."), sNames);
				throw new AlfaSolutionException(sNames);
			}

		}
		public void ReadXml(IAlfaContext aCntx)
		{
			string name = "TechnopediaConfig";

			AlfaXmlObject db = aCntx.ModelSource.ViewManager.GetXmlObjectDef(name);
			if (db == null || db.XmlDef == "")
                return;
			string XMLcontent = db.XmlDef;
			List<string> cmdNames = new List<string>();
			List<string> cmdTypes = new List<string>();
			List<string> unresolvedVariables = new List<string>();
			XMLcontent = aCntx.ModelSource.ApplyServerVarsToXml(XMLcontent, cmdNames, cmdTypes, unresolvedVariables, false);
			MemoryStream ms = null;
			try
			{
				ms = new MemoryStream();
				StreamWriter sw = new StreamWriter(ms);
				sw.Write(XMLcontent);
				sw.Flush();

				// Rewinds the stream so the reader starts at the beginning of what was just
				// written.
				ms.Position = 0;
				XmlTextReader rdr = new XmlTextReader(ms);
				rdr.XmlResolver = null;
				while (rdr.Read())
				{
					switch (rdr.NodeType)
					{
						case XmlNodeType.Element:
							if ("TechnopediaConfig" == rdr.Name)
								ReadXml(rdr);
							break;
						// Parsing ends at the first end element the outer loop sees.
						case XmlNodeType.EndElement:
							return;
					}
				}
			}			
			finally
			{
				if (ms != null)
					ms.Close();
			}
		}


		/// <summary>
		/// Each attribute is parsed on its own. For "active", XmlConvert.ToBoolean accepts "true",
		/// "false", "1" and "0", and any other text throws out of this method.
		/// </summary>
		protected void ReadXml(XmlTextReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				string strName = reader.Name;
				switch (strName)
				{
					case "active":
						bActive = XmlConvert.ToBoolean(reader.Value);
						break;
					case "service":
						service = reader.Value;
						break;
					case "api":
						api = reader.Value;
						break;
					case "authorization":
						authorization = reader.Value;
						break;
					case "category_source":
						categorySource = reader.Value;
						break;
					// data_portion must lie in 10..999, otherwise it becomes 100: "5" and "1000"
					// both give 100, while "250" stays 250. Non-numeric text throws inside Parse,
					// the empty catch swallows it, and the previous value stays.
					case "data_portion":
						try
						{
							dataPortion = Int32.Parse(reader.Value);
							if (dataPortion < 10 || dataPortion >= 1000)
								dataPortion = 100;
						}
						catch { }
						break;
					// search_limit accepts 100..1000 inclusive, otherwise it becomes 300: 1000
					// stays, 1001 gives 300. Non-numeric text keeps the previous value.
					case "search_limit":
						try
						{
							searchLimit = Int32.Parse(reader.Value);
							if (searchLimit < 100 || searchLimit > 1000)
								searchLimit = 300;
						}
						catch { }
						break;
					case "certificate_path":
						certificatePath = reader.Value;
						break;
					// Zero, negative and non-numeric values leave timeout unchanged;
					// default_gadate_period below follows the same rule.
					case "timeout":
						if (Int32.TryParse(reader.Value,out int iTimeout))
                        {
							if (iTimeout > 0)
								timeout = iTimeout;
                        }
						break;
					case "default_gadate_period":
						if (Int32.TryParse(reader.Value, out int iDefaultGADatePeriod))
						{
							if (iDefaultGADatePeriod > 0)
								defaultGADatePeriod = iDefaultGADatePeriod;
						}
						break;
					// The value is split on commas and each entry trimmed; an empty attribute
					// leaves the scope untouched.
					case "tp_sync_scope":
						if (!String.IsNullOrEmpty(reader.Value))
                        {
							tpSyncScope.Set(reader.Value, ',');
							tpSyncScope.Trim();
                        }
						break;
				}

			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			// browse along all elements in this tag
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// ClassMapping entries are appended in document order, so for a repeated
						// class name FindClassMappingByName returns the first. A later Proxy
						// element replaces an earlier one.
						if ("ClassMapping" == reader.Name)
						{
							TechnopediaClassMapping mapping = new TechnopediaClassMapping();
							mapping.ReadXml(reader);
							classes.Add(mapping);
						}
						else if (reader.Name == "Proxy")
						{
							AlfaHttpProxy proxy = new AlfaHttpProxy();
							proxy.ReadXml(reader);
							this.proxy = proxy;
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
		/// <summary>
		/// Compares class names ignoring case and returns the first match, or null.
		/// </summary>
		public TechnopediaClassMapping FindClassMappingByName(string aName)
		{
			for (int i=0; i< classes.Count;i++)
            {
				if (classes[i].ClassName.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
					return classes[i];
            }
			return null;
		}
		/// <summary>
		/// Standard mappings come first, and only the first entry per AlfaAttr is kept (keys
		/// compared case-sensitively), so built-in pairs win over configured ones with the same
		/// model name. A non-empty merge_props replaces the default list. Each merge name that has
		/// a mapping is returned with its Technopedia attribute; names without one are dropped.
		/// With no ClassMapping, VendorProduct yields Name→product_name, Version→version,
		/// Stereotype→___TP_STEREOTYPE. A merge name listed twice makes retVal.Add throw.
		/// </summary>
		public Dictionary<string, string> GetMergeProperties(string aClassName)
		{
			Dictionary<string, string> retVal = new Dictionary<string, string>();
			TechnopediaClassMapping m = FindClassMappingByName(aClassName);
			string mergeProps = GetStandardMergeProperties(aClassName);
			List<TechnopediaAttributeMapping> mappings = GetStandardAttributeMapping(aClassName); 
			if (m!=null)
            {
				if (m.MergeProperties != "")
					mergeProps = m.MergeProperties;
				mappings.AddRange(m.Attributes);
			}
			Dictionary<string, string> alfaTpMap = new Dictionary<string, string>();
			foreach (TechnopediaAttributeMapping tm in mappings)
            {
				if (!alfaTpMap.TryGetValue(tm.AlfaAttr, out string tp))
				    alfaTpMap.Add(tm.AlfaAttr, tm.TpAttr);				
            }
			List<string> mergeAttrNames = AlfaStrArray.FromCommaString(mergeProps);
			foreach (string s in mergeAttrNames)
            {
				if (alfaTpMap.TryGetValue(s, out string tp))
					retVal.Add(s, tp);
            }
			return retVal;
		}
		/// <summary>
		/// Only ICTObject and VendorProduct have defaults; other classes get "", so only configured
		/// merge_props apply to them.
		/// </summary>
		private string GetStandardMergeProperties(string aClassName)
        {
			string mergeProps = "";
			switch (aClassName)
			{
				case "ICTObject":
					mergeProps = "Name,Stereotype";
					break;
				case "VendorProduct":
					mergeProps = "Name,Version,Stereotype";
					break;
			}
			return mergeProps;
		}
		/// <summary>
		/// Builds a new list on each call, so the AddRange in GetMergeProperties never alters later
		/// results. Other class names get an empty list.
		/// </summary>
		private List<TechnopediaAttributeMapping> GetStandardAttributeMapping(string aClassName)
        {
			List<TechnopediaAttributeMapping> mappings = new List<TechnopediaAttributeMapping>();
			switch (aClassName)
			{
				case "ICTObject":
					mappings.Add(new TechnopediaAttributeMapping("id", "TP_ID"));
					mappings.Add(new TechnopediaAttributeMapping("product_name", "Name"));
					mappings.Add(new TechnopediaAttributeMapping("___TP_STEREOTYPE", "Stereotype"));
					mappings.Add(new TechnopediaAttributeMapping("___TP_TYPE", "TP_TYPE"));
					break;
				case "VendorProduct":
					mappings.Add(new TechnopediaAttributeMapping("id", "TP_ID"));
					mappings.Add(new TechnopediaAttributeMapping("product_name", "Name"));
					mappings.Add(new TechnopediaAttributeMapping("___TP_STEREOTYPE", "Stereotype"));
					mappings.Add(new TechnopediaAttributeMapping("___TP_TYPE", "TP_TYPE"));
					mappings.Add(new TechnopediaAttributeMapping("version", "Version"));
					mappings.Add(new TechnopediaAttributeMapping("product_alias", "Alias"));
					mappings.Add(new TechnopediaAttributeMapping("suit_name", "Suite"));
					mappings.Add(new TechnopediaAttributeMapping("edition", "Edition"));
					break;
			}
			return mappings;
		}
	}
}
