/*
 * Turns the XML object RefApiObjectConfig into a tree of settings objects. The object is fetched
 * from the context's view manager and has server variables applied before parsing.
 * RefApiObjectConfig.ReadXml(IAlfaContext) wraps the text in an XmlTextReader and hands the root
 * element to its protected overload, which builds one RefApiClassConfig per Config child. Each
 * settings class parses the same way: it reads the current element's attributes by name, moves
 * back to the element, returns if the element is self-closing, and otherwise reads children until
 * the first end element, handing known child elements to their own ReadXml. Lookups by class name,
 * config name or mapped attribute name are linear, case-insensitive, and return the first match or
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNor;
using PrideRen;
using System.Xml;
using QuanoLix;
using System.Web; 
using System.IO;
using AlfaCore;

namespace ITPlanSolution
{
	// ************************************************************************************
	// ************************************************************************************
	/// <summary>
	/// Represent the "Selector" Xml tag definition in PelleTro xml object "RefApiObjectConfig"
	/// </summary>
	public class RefApiObjectSelector
	{
		/// <summary> Value of XML tag this class represents </summary>
		public const string XMLTAG = "Selector";

		private string searchAttr = "";
		private string searchParam = "";
		private string limitParam = "";
		private string offsetParam = "";
		/// <summary>
		/// Filled only from Column child elements, each parsed as a RefApiObjectAttrDef, in
		/// document order.
		/// </summary>
		private List<RefApiObjectAttrDef> columns = new List<RefApiObjectAttrDef>();		
		private string startsOp = "";
		private string containsOp = "";
		/// <summary>
		/// Rows per portion; ReadXml accepts only 2 to 999 from data_portion and resets anything
		/// else to 100, so data_portion="1000" yields 100.
		/// </summary>
		private int dataPortion = 100;
		/// <summary>
		/// ReadXml accepts 10 to 1000 inclusive from search_limit, but an out-of-range value falls
		/// back to 30, not to this initial 300. So search_limit="5" gives 30, while a missing
		/// attribute keeps 300.
		/// </summary>
		private int searchLimit = 300;
		private string path = "";


		///  CONSTRUCTOR
		/// <summary> Public constructor </summary> 
		public RefApiObjectSelector()
		{
		}

		public string Path { get { return path; } set { path = value; } }

		public int DataPortion { get => dataPortion; set => dataPortion = value; }

		public int SearchLimit { get => searchLimit; set => searchLimit = value; }

		public string SearchAttr { get => searchAttr; set => searchAttr = value; }
		public string SearchParam { get => searchParam; set => searchParam = value; }
		public string OffsetParam { get => offsetParam; set => offsetParam = value; }
		public string LimitParam { get => limitParam; set => limitParam = value; }
		public List<RefApiObjectAttrDef> Columns { get => columns; set => columns = value; }
		public string StartsOp { get => startsOp; set => startsOp = value; }
		public string ContainsOp { get => containsOp; set => containsOp = value; }

		/// <summary>
		/// Reads this class definition from Xml
		/// </summary>
		/// <param name="reader">Xml reader</param>
		public void ReadXml(XmlTextReader reader)
		{
			// read attributes of current tag
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				// Positions the reader on attribute i so Name and Value describe that attribute;
				// attribute names not listed below are ignored.
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "data_portion":
						try
						{
							// int.Parse throws on empty, non-numeric or overflowing text; the
							// empty catch then leaves the previous value, so data_portion="abc"
							// keeps 100.
							dataPortion = int.Parse(reader.Value);
							// Both bounds matter: 2 and 999 are kept, while 1 or 1000 are replaced
							// with 100.
							if (dataPortion < 2 || dataPortion >= 1000)
							{ 
								dataPortion = 100;
							}
						}
						catch
						{ }
						break;
					case "search_limit":
						try
						{
							// Parse failures are swallowed as for data_portion, so a bad value
							// keeps the current limit.
							searchLimit = int.Parse(reader.Value);
							if(searchLimit < 10 || searchLimit > 1000)
							{ searchLimit = 30; }
						}
						catch
						{ }
						break;
					case "path":
						path = reader.Value;
						break;
					case "search_attr":
						searchAttr = reader.Value;
						break;
					case "search_param":
						searchParam = reader.Value;
						break;
					case "starts_op":
						startsOp = reader.Value;
						break;
					case "contains_op":
						containsOp = reader.Value;
						break;
					case "offset_param":
						offsetParam = reader.Value;
						break;
					case "limit_param":
						limitParam = reader.Value;
						break;
				}
			}

			// Returns from the attribute to the element node, so IsEmptyElement is evaluated for
			// the element itself.
			reader.MoveToElement();
			// A self-closing Selector has no children and no end element, so reading on would
			// consume the parent's nodes.
			if(reader.IsEmptyElement)
			{ return; }

			// Text, whitespace and comment nodes fall through the switch unhandled; each Column's
			// ReadXml consumes up to its own close before the loop continues.
			while(reader.Read())
			{ 
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						if(reader.Name == "Column")
						{
							RefApiObjectAttrDef column = new RefApiObjectAttrDef();
							column.ReadXml(reader);
							columns.Add(column);
						}
						break;
					// The first end element seen here is this element's close; the reader is left
					// on it for the caller's loop.
					case XmlNodeType.EndElement: return;
				}
			}
		}
	}

	// ************************************************************************************
	// ************************************************************************************
	/// <summary>
	/// Represent the "Navigation" Xml tag definition in PelleTro xml object "RefApiObjectConfig"
	/// </summary>
	public class RefApiObjectNavigation
	{
		/// <summary> Value of XML tag this class represents </summary>
		public const string XMLTAG = "Navigation";

		private string navParam = "";
		/// <summary>
		/// Filled from Attribute child elements, unlike Selector, which collects Column children.
		/// </summary>
		private List<RefApiObjectAttrDef> keys = new List<RefApiObjectAttrDef>();
		private string path = "";

		///  CONSTRUCTOR
		/// <summary> Public constructor </summary> 
		public RefApiObjectNavigation()
		{
		}

		public string Path { get { return path; } set { path = value; } }
		public string NavParam { get => navParam; set => navParam = value; }
		public List<RefApiObjectAttrDef> Keys { get => keys; set => keys = value; }

		/// <summary>
		/// Reads this class definition from Xml
		/// </summary>
		/// <param name="reader">Xml reader</param>
		public void ReadXml(XmlTextReader reader)
		{
			// read attributes of current tag
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{             
					case "path":
						path = reader.Value;
						break;
					case "nav_param":
						navParam = reader.Value;
						break;
				}
			}

			reader.MoveToElement();
			if(reader.IsEmptyElement)
			{ return; }

			while(reader.Read())
			{ 
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						if(reader.Name == "Attribute")
						{
							RefApiObjectAttrDef keyDef = new RefApiObjectAttrDef();
							keyDef.ReadXml(reader);
							keys.Add(keyDef);
						}
						break;
					// Returns on the Navigation end tag, leaving the reader there for the
					// enclosing Config loop.
					case XmlNodeType.EndElement: return;
				}
			}
		}
	}

	// ************************************************************************************
	// ************************************************************************************
	/// <summary>
	/// Represent the "Authorization" Xml tag definition in PelleTro xml object "RefApiObjectConfig"
	/// </summary>
	public class RefApiObjectAuthorization
	{
		/// <summary> Value of XML tag this class represents </summary>
		public const string XMLTAG = "Authorization";
		/// <summary> Value of XML tag subelement this class represents </summary>
		private const string XMLTAG_PARAM = "Parameter";

		/// <summary>
		/// Keeps the enum's default value unless a request_type attribute parses successfully.
		/// </summary>
		private AlfaHttpVerb requestType;
		/// <summary>
		/// Filled by ReadParameter from Parameter children; a parameter's value defaults to an
		/// empty string.
		/// </summary>
		private AlfaNameValueCollection parameters = new AlfaNameValueCollection();
		private string path = "";
		private string apiKey = "";
		private string headerKey = "";
		/// <summary>
		/// Defaults to true; the need_request attribute can turn it off.
		/// </summary>
		private bool bNeedRequest = true;


		///  CONSTRUCTOR
		/// <summary> Public constructor </summary> 
		public RefApiObjectAuthorization()
		{
		}

		public AlfaHttpVerb RequestType { get => requestType; set => requestType = value; }
		public AlfaNameValueCollection Parameters { get => parameters; set => parameters = value; }
		public string Path { get => path; set => path = value; }
		public string ApiKey { get => apiKey; set => apiKey = value; }
		/// <summary>
		/// If set, the result of sucecssful authentication is put in a header with key from HeaderKey
		/// </summary>
		public string HeaderKey { get => headerKey; set => headerKey = value; }
		public bool NeedRequest { get => bNeedRequest; set => bNeedRequest = value; }

		/// <summary>
		/// Reads this class definition from Xml
		/// </summary>
		/// <param name="reader">Xml reader</param>
		public void ReadXml(XmlTextReader reader)
		{
			// read attributes of current tag
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "request_type":
						try
						{
							// This Enum.Parse overload is case-sensitive; an unknown or empty name
							// throws, and the empty catch leaves requestType unchanged.
							requestType = (AlfaHttpVerb)Enum.Parse(typeof(AlfaHttpVerb), reader.Value);
						}
						catch { }
						break;
					case "path":
						path = reader.Value;
						break;
					case "api_key":
						apiKey = reader.Value;
						break;
					case "header_key":
						headerKey = reader.Value;
						break;
					case "need_request":
						try
						{
							// XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; any other
							// text throws and is swallowed, keeping the current value.
							bNeedRequest = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;
				}
			}

			reader.MoveToElement();
			if(reader.IsEmptyElement)
			{ return; }

			while(reader.Read())
			{ 
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						if(reader.Name == XMLTAG_PARAM)
						{
							// ReadParameter reads only the Parameter's attributes and leaves the
							// reader on that element.
							ReadParameter(reader);
						}
						break;
					case XmlNodeType.EndElement: return;
				}
			}
		}

		/// <summary>
		/// Reads parameters from Xml
		/// </summary>
		/// <param name="reader">Xml reader</param>
		private void ReadParameter(XmlTextReader reader)
		{
			// Get attributes 
			string paramName = ""; 
			string paramValue = "";

			// read attributes of current tag
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "name":
						paramName = reader.Value;
						break;
					case "value":
						paramValue = reader.Value;
						break;
				}
			}

			// Moves back to the element so the surrounding loop continues reading from the
			// Parameter node.
			reader.MoveToElement();

			// if attributes exist, set them in output collection
			if (!String.IsNullOrEmpty(paramName))
			{
				// Parameters with a missing or empty name attribute are dropped; a named one
				// without a value is stored with an empty string.
				parameters[paramName] = paramValue;
			}
		}
	}

	/// <summary>
	/// Represent the PelleTro xml object "RefApiObjectConfig"
	/// </summary>
	public class RefApiObjectConfig
	{
		/// <summary>
		/// Used both as the XML object name passed to GetXmlObjectDef and as the expected root
		/// element name.
		/// </summary>
		private const string XMLTAG = "RefApiObjectConfig";
		// ****** ATTR ******
		private List<RefApiClassConfig> classes = new List<RefApiClassConfig>();

		/// CONSTRUCTOR
		/// <summary> Public constructor </summary> 
		public RefApiObjectConfig()
		{
		}

		/// <summary>
		/// Check if there's any server var in the xml 
		/// </summary>
		/// <param name="aCntx">Briritor context</param>
		public void CheckServerVarsXml(IAlfaContext aCntx)
		{
			string aObjectName = XMLTAG;
			AlfaXmlObject xmlDef = aCntx.ModelSource.ViewManager.GetXmlObjectDef(aObjectName);
			// A missing or empty definition returns quietly, so an absent configuration is not
			// treated as an error.
			if (xmlDef == null || xmlDef.XmlDef == "")
			{ return; }

			//check server var in xml
			string str = xmlDef.XmlDef;
			List<string> availableVars = new List<string>();
			List<string> applicableVars = new List<string>();
			List<string> unresolvedVars = new List<string>();
			// ApplyServerVarsToXml fills the three lists; only unresolvedVars is used afterwards.
			str = aCntx.ModelSource.ApplyServerVarsToXml(str, availableVars, applicableVars, unresolvedVars, false);

			if (unresolvedVars.Count > 0)
			{
				// Joins the names with ", ", so unresolved ["A","B"] becomes "A, B".
				string s = "";
				for (int i = 0; i < unresolvedVars.Count; i++)
				{
					if (i > 0)
					{
						s += ", ";
					}

					s += unresolvedVars[i];
				}

				// The template is translated before formatting, so the variable names are inserted
				// into the translated text.
				s = String.Format(SolTr.Translate("There are unresolved server variables ('{0}') in the XML object RefApiObjectConfig. Please inform your solution designer."), s);
				// Throwing stops the caller; it is the only check that reports unresolved
				// variables, because ReadXml below applies the same substitution without raising.
				throw new AlfaSolutionException(s);
			}
		}
		/// <summary>
		/// Reads this class definition from an Xml
		/// </summary>
		/// <param name="aCntx">Briritor context</param>
		public void ReadXml(IAlfaContext aCntx)
		{
			string aObjectName = XMLTAG;
			AlfaXmlObject xmlDef = aCntx.ModelSource.ViewManager.GetXmlObjectDef(aObjectName);
			if (xmlDef == null || xmlDef.XmlDef == "")
			{ return; }

			//check server var in xml
			string str = xmlDef.XmlDef;
			List<string> availableVars = new List<string>();
			List<string> applicableVars = new List<string>();
			List<string> unresolvedVars = new List<string>();
			// Server variables are substituted into the text before parsing; the unresolved list
			// is filled here but never checked.
			str = aCntx.ModelSource.ApplyServerVarsToXml(str, availableVars, applicableVars, unresolvedVars, false);

			XmlTextReader reader = null;
			StringReader stringReader = null;
			try
			{
				stringReader = new StringReader(str);
				reader = new XmlTextReader(stringReader);
				// With no resolver, the reader does not fetch external resources such as
				// referenced DTDs.
				reader.XmlResolver = null;
				// Scans for the root element; nodes before it, such as the declaration or
				// comments, are skipped.
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (reader.Name == XMLTAG)
							{
								// The protected overload consumes the root's children and stops on
								// the root's end tag.
								ReadXml(reader);
							}
							break;
						// Ends parsing at the first end element reached at this level, normally
						// the root's close.
						case XmlNodeType.EndElement: return;
					}
				}

			}
			finally
			{
				// The finally block closes both readers even when parsing throws, for example an
				// XmlException on malformed text.
				if (stringReader != null)
				{
					stringReader.Close();
				}
				if (reader != null)
				{
					reader.Close();
				}
			}
		}
		/// <summary>
		/// Expects the reader on the root element; root attributes are not read.
		/// </summary>
		protected void ReadXml(XmlTextReader reader)
		{
			if(reader.IsEmptyElement)
			{ return; }

			while(reader.Read())
			{ 
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						// Config children are appended in document order; the list is never
						// cleared, so each further call to ReadXml(IAlfaContext) appends another
						// set.
						if(reader.Name == "Config")
						{
							RefApiClassConfig refConfig = new RefApiClassConfig();
							refConfig.ReadXml(reader);
							classes.Add(refConfig);
						}
						break;
					case XmlNodeType.EndElement: return;
				}
			}
		}
		/// <summary>
		/// Compares ClassName with an invariant, case-insensitive match; the earliest matching
		/// config wins, and null means no config for that class.
		/// </summary>
		public RefApiClassConfig FindClassConfigByClassName(string aClassName)
		{
			for(int i = 0; i < classes.Count; i++)
			{
				if(classes[i].ClassName.Equals(aClassName, StringComparison.InvariantCultureIgnoreCase))
				{ return classes[i]; }
			}

			return null;
		}
		/// <summary>
		/// Same search as above, on the config's name attribute instead of its class attribute.
		/// </summary>
		public RefApiClassConfig FindClassConfigByName(string aName)
		{
			for(int i = 0; i < classes.Count; i++)
			{
				if(classes[i].Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
				{ return classes[i]; }
			}

			return null;
		}
		/// <summary>
		/// Returns names in list order, including an empty string for any Config without a name
		/// attribute.
		/// </summary>
		public AlfaStrArray GetConfigNames()
		{
			AlfaStrArray result = new AlfaStrArray();
			for(int i = 0; i < classes.Count; i++)
			{ result.Adjoin(classes[i].Name); }

			return result;
		}
	}
	// ************************************************************************************
	// ************************************************************************************
	/// <summary>
	/// Represent the *Config XML tag xml content below RefApiObjectConfig
	/// </summary>
	public class RefApiClassConfig
	{
		/// <summary> Value of XML tag this class represents </summary>
		public const string XMLTAG = "Config";

		/// <summary>
		/// A config is inactive unless its active attribute says otherwise.
		/// </summary>
		private bool bActive = false;
		private string className = "";
		private string name = "";
		private string service = "";
		private string api = "";
		/// <summary>
		/// These defaults are not set by ReadXml, so they change only through their properties.
		/// </summary>
		private string errorObjectName = "error";
		private string errorMessageAttribute = "message";
		/// <summary>
		/// The four sections start as empty instances, so callers get default settings rather than
		/// null when an element is missing.
		/// </summary>
		private RefApiObjectAuthorization authorization = new RefApiObjectAuthorization();
		private RefApiObjectSelector selector = new RefApiObjectSelector();
		private RefApiObjectMapping mapping = new RefApiObjectMapping();
		private RefApiObjectNavigation navigation = new RefApiObjectNavigation();
		/// <summary>
		/// Stays null unless a Proxy child element is present.
		/// </summary>
		private AlfaHttpProxy proxy;

		///  CONSTRUCTOR
		/// <summary> Public constructor </summary> 
		public RefApiClassConfig()
		{
		}

		public string ClassName { get => className; set => className = value; }
		public string Name { get => name; set => name = value; }
		public AlfaHttpProxy Proxy { get => proxy; set => proxy = value; }
		public string Service { get => service; set => service = value; }
		public string ErrorObjectName { get => errorObjectName; set => errorObjectName = value; }
		public string ErrorMessageAttribute { get => errorMessageAttribute; set => errorMessageAttribute = value; }

		public bool IsActive { get => bActive; set => bActive = value; }
		public string Api { get => api; set => api = value; }

		public RefApiObjectAuthorization Authorization { get => authorization; set => authorization = value; }
		public RefApiObjectSelector Selector { get => selector; set => selector = value; }
		public RefApiObjectMapping Mapping { get => mapping; set => mapping = value; }
		public RefApiObjectNavigation Navigation { get => navigation; set => navigation = value; }


		/// <summary>
		/// Reads this class definition from Xml
		/// </summary>
		/// <param name="reader">Xml reader</param>
		public void ReadXml(XmlTextReader reader)
		{
			// read attributes of current tag
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "name":
						name = reader.Value;
						break;
					case "class":
						className = reader.Value;
						break;
					case "active":
						// Unlike other boolean attributes, this conversion is not wrapped in try,
						// so invalid active text throws out of ReadXml.
						bActive = XmlConvert.ToBoolean(reader.Value);
						break;
					case "service":
						service = reader.Value;
						break;
					case "api":
						api = reader.Value;
						break;
				}
			}

			reader.MoveToElement();
			if(reader.IsEmptyElement)
			{ return; }

			while(reader.Read())
			{ 
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						// Each known child replaces the whole section object, so a repeated
						// element means the last one wins; unknown child names are ignored.
						if(reader.Name == RefApiObjectMapping.XMLTAG)
						{
							RefApiObjectMapping mapping = new RefApiObjectMapping();
							mapping.ReadXml(reader);
							this.mapping = mapping;
						}
						else if(reader.Name == "Proxy")
						{
							AlfaHttpProxy httpProxy = new AlfaHttpProxy();
							// Parsing of the Proxy element is left entirely to
							// AlfaHttpProxy.ReadXml, which must consume it up to its own end tag.
							httpProxy.ReadXml(reader);
							this.proxy = httpProxy;
						}
						else if(reader.Name == RefApiObjectAuthorization.XMLTAG)
						{
							RefApiObjectAuthorization auth = new RefApiObjectAuthorization();
							auth.ReadXml(reader);
							this.authorization = auth;
						}
						else if(reader.Name == RefApiObjectSelector.XMLTAG)
						{
							RefApiObjectSelector selec = new RefApiObjectSelector();
							selec.ReadXml(reader);
							this.selector = selec;
						}
						else if(reader.Name == RefApiObjectNavigation.XMLTAG)
						{
							RefApiObjectNavigation nav = new RefApiObjectNavigation();
							nav.ReadXml(reader);
							this.navigation = nav;
						}
						break;
					// Returns on the Config end tag so the root loop can move on to the next
					// Config.
					case XmlNodeType.EndElement: return;
				}
			}
		}
	}

	// ************************************************************************************
	// ************************************************************************************
	/// <summary>
	/// Represent the "Mapping" Xml tag definition in PelleTro xml object "RefApiObjectConfig"
	/// </summary>
	public class RefApiObjectMapping
	{
		/// <summary> Value of XML tag this class represents </summary>
		public const string XMLTAG = "Mapping";

		private List<RefApiObjectAttrDef> attributes = new List<RefApiObjectAttrDef>();
		/// <summary>
		/// Both phase values are stored as given; an absent attribute leaves an empty string.
		/// </summary>
		private string lcPhase1 = "";
		private string lcPhase2 = "";

		public RefApiObjectMapping()
		{
		}

		public string LCPhase1 { get => lcPhase1; set => lcPhase1 = value; }
		public string LCPhase2 { get => lcPhase2; set => lcPhase2 = value; }
		/// <summary>
		/// Get-only, so the list can be modified in place but not replaced.
		/// </summary>
		public List<RefApiObjectAttrDef> Attributes { get => attributes; }

		/// <summary>
		/// Reads this class definition from Xml
		/// </summary>
		/// <param name="reader">Xml reader</param>
		public void ReadXml(XmlTextReader reader)
		{
			// read attributes of current tag
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "lc_phase1":
						lcPhase1 = reader.Value;
						break;
					case "lc_phase2":
						lcPhase2 = reader.Value;
						break;
				}
			}

			reader.MoveToElement();
			if(reader.IsEmptyElement)
			{ return; }

			while(reader.Read())
			{ 
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						// Only Attribute children become mapping entries, in document order.
						if(reader.Name == "Attribute")
						{
							RefApiObjectAttrDef attrDef = new RefApiObjectAttrDef();
							attrDef.ReadXml(reader);
							attributes.Add(attrDef);
						}
						break;
					case XmlNodeType.EndElement: return;
				}
			}
		}
		/// <summary>
		/// Matches the attr value of the external side, case-insensitive, returning the earliest
		/// entry or null.
		/// </summary>
		public RefApiObjectAttrDef FindAttributeDefByRefName(string aName)
		{
			for(int i = 0; i < attributes.Count; i++)
			{
				if(attributes[i].Attribute.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
				{ return attributes[i]; }
			}

			return null;
		}
		/// <summary>
		/// Matches the property attribute instead; for an entry attr="id" property="Code", this
		/// finds it by "code" and the previous method by "ID".
		/// </summary>
		public RefApiObjectAttrDef FindAttributeDefByBriritorName(string aName)
		{
			for(int i = 0; i < attributes.Count; i++)
			{
				if(attributes[i].AlfaProperty.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
				{ return attributes[i]; }
			}

			return null;
		}
		/// <summary>
		/// Collects the attr names of entries marked key="true", in order; for entries id (key) and
		/// name, the result holds only "id".
		/// </summary>
		public AlfaStrArray GetKeyAttributes()
		{
			AlfaStrArray result = new AlfaStrArray();
			for(int i = 0; i < attributes.Count; i++)
			{ 
				if(attributes[i].Key)
				{ result.Adjoin(attributes[i].Attribute); }
			}

			return result;
		}
	}

	// ************************************************************************************
	// ************************************************************************************
	/// <summary>
	/// Represent the "Attribute" Xml tag definition in PelleTro xml object "RefApiObjectConfig"
	/// </summary>
	public class RefApiObjectAttrDef
	{
		/// <summary> Value of XML tag this class represents </summary>
		public const string XMLTAG = "Attribute";
		/// <summary>
		/// Element name of Selector children, which RefApiObjectSelector matches with a literal
		/// string.
		/// </summary>
		public const string XMLTAG_COLUMN = "Column";

		private bool bKey = false;
		private string attr = "";
		private string alfaProperty = "";
		private string caption = "";

		/// <summary>
		/// Reads this class definition from Xml
		/// </summary>
		/// <param name="reader">Xml reader</param>
		internal void ReadXml(XmlTextReader reader)
		{
			// read attributes of current tag
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "attr":
						attr = reader.Value;
						break;
					case "caption":
						caption = reader.Value;
						break;
					case "property":
						alfaProperty = reader.Value;
						break;
					case "key":
						try
						{
							// Invalid key text is swallowed, leaving the entry as a non-key.
							bKey = XmlConvert.ToBoolean(reader.Value);
						}
						catch { }
						break;
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{ return; }

			// Any content is skipped up to the first end element, which for text-only content is
			// this element's own close.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.EndElement: return;
				}
			}
		}

		public string Attribute { get => attr; set => attr = value; }
		public string Caption { get => caption; set => caption = value; }
		public string AlfaProperty { get => alfaProperty; set => alfaProperty = value; }
		public bool Key { get => bKey; set => bKey = value; }
	}

	// ************************************************************************************
	// ************************************************************************************
	/// <summary>
	/// Context used during a selection
	/// </summary>
	public class RefApiSelectorContext
	{
		private RefApiClassConfig classConfig;
		/// <summary>
		/// Starts empty and is not filled in this class; it can be replaced through the
		/// InstanceKeys property.
		/// </summary>
		private AlfaNameObjectCollection instanceKeys = new AlfaNameObjectCollection();

		public RefApiSelectorContext(RefApiClassConfig aClassConfig)
		{
			// The given class config is stored by reference, so later changes to that object are
			// seen through ClassConfig.
			this.classConfig = aClassConfig;
		}
		public RefApiClassConfig ClassConfig { get => classConfig; set => classConfig = value; }
		public AlfaNameObjectCollection InstanceKeys { get => instanceKeys; set => instanceKeys = value; }
	}
}
