/*
 * Holds option types for product versions, server variables, SharePoint sites and mail modes.
 * Version strings are compared by folding their first three dot-separated parts into one integer,
 * and a version object round-trips through XML attributes. Server variables live in a name-keyed
 * dictionary, are persisted to XML with each entry encrypted, and are substituted into plain
 * strings (`$name`) and into XML element text and attributes (`$name` or `${name}`). SharePoint
 * site and list mappings are rewritten by applying server variables through an AlfaModelSource and
 * then URL-decoding the values. Two static helpers map mail enums to display text or translated
 * text.
 */
namespace AlfaCore
{
	#region AlfaProductVersion

	using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using QuanoLix;

	/// <summary>
	/// Five-part version number kept as mutable fields, plus static helpers that turn a version
	/// string into an integer for comparison or for casting to AlfaProductVersions.
	/// </summary>
	public class AlfaProductVersion
	{
		public const string ProductFamily = "BRIRITOR";
		public const string Version = "11.9.2";
		public const AlfaProductVersions CurrentProduct = AlfaProductVersions.V11092;
        /// <summary>
        /// Unlike CurrentProduct, this is a settable static field; the code shown only initialises
        /// it.
        /// </summary>
        public static AlfaProductVersions AdbFileProduct = AlfaProductVersions.V11092;
        /// <summary>
        /// Major defaults to 1, the same value Clear restores, so a fresh or cleared version prints
        /// as "1.0.0.0.0".
        /// </summary>
        private int _major = 1;
		private int _minor;
		private int _build;
		private int _revision;
		private int _customerRevision;



        public AlfaProductVersion()
		{
		}

        public static bool Check(string aVersion)
        {
            int cv = ParseVersion(Version);
            int av = ParseVersion(aVersion);

            return cv == av;
        }

        public static bool CheckLicesneVersion(string prodVersion, string licVersion)
        {
            return true;
        }


		public int Major
		{
			get => _major;
            set => _major = value;
        }

		public int Minor
		{
			get => _minor;
            set => _minor = value;
        }

		public int Build
		{
			get => _build;
            set => _build = value;
        }

		public int Revision
		{
			get => _revision;
            set => _revision = value;
        }

		public int CustomerRevision
		{
			get => _customerRevision;
            set => _customerRevision = value;
        }

		/// <summary>
		/// Copies all five fields from another instance; a null argument throws
		/// NullReferenceException.
		/// </summary>
		public void Set(AlfaProductVersion aVersion)
		{
            _major = aVersion._major;
			_minor = aVersion._minor;
			_build = aVersion._build;
			_revision = aVersion._revision;
			_customerRevision = aVersion._customerRevision;
		}

		public void Clear()
		{
            _major = 1;
			_minor = 0;
			_build = 0;
			_revision = 0;
			_customerRevision = 0;
		}

		/// <summary>
		/// Always emits five parts with the invariant culture, so the output does not depend on the
		/// machine's regional settings.
		/// </summary>
		public override string ToString()
		{
			CultureInfo userFormat = CultureInfo.InvariantCulture;
            return _major.ToString(userFormat) + "." +
				   _minor.ToString(userFormat) + "." +
				   _build.ToString(userFormat) + "." +
				   _revision.ToString(userFormat) + "." +
				   _customerRevision.ToString(userFormat);
		}

		/// <summary>
		/// Each present part is parsed on its own. A part that fails to parse is logged and its
		/// field keeps its previous value, as do fields for parts that are absent. The method
		/// doesn't call Clear, so "12.3" on an object holding 1.0.5.0.0 gives 12.3.5.0.0.
		/// </summary>
		public void Set(string aVersion)
		{
			CultureInfo userFormat = CultureInfo.InvariantCulture;
			AlfaStrArray vParts = new AlfaStrArray(aVersion, '.');
			if (vParts.Count > 0)
			{
				try
				{
					_major = int.Parse(vParts[0], userFormat);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
				}
			}
			// The following parts are not mandatory for version of DB (therefore do not issue exceptions)
			if (vParts.Count > 1)
			{
				try
				{
					_minor = int.Parse(vParts[1], userFormat);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
				}
			}
			if (vParts.Count > 2)
			{
				try
				{
					_build = int.Parse(vParts[2], userFormat);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
				}
			}
			if (vParts.Count > 3)
			{
				try
				{
					_revision = int.Parse(vParts[3], userFormat);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
				}
			}
			if (vParts.Count > 4)
			{
				try
				{
					_customerRevision = int.Parse(vParts[4], userFormat);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
				}
			}
		}

		/// <summary>
		/// Clear runs first, so attributes missing from the element leave fields at 1.0.0.0.0, and
		/// unparseable values are logged and keep those defaults. Attribute names must match the
		/// ones WriteXml writes, and matching is case-sensitive.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			Clear();

			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Major")
				{
					try
					{
						_major = XmlConvert.ToInt32(reader.Value);
					}
					catch (Exception e)
					{
						LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
					}
				}
				else if (reader.Name == "Minor")
				{
					try
					{
						_minor = XmlConvert.ToInt32(reader.Value);
					}
					catch (Exception e)
					{
						LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
					}
				}
				else if (reader.Name == "Build")
				{
					try
					{
						_build = XmlConvert.ToInt32(reader.Value);
					}
					catch (Exception e)
					{
						LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
					}
				}
				else if (reader.Name == "Revision")
				{
					try
					{
						_revision = XmlConvert.ToInt32(reader.Value);
					}
					catch (Exception e)
					{
						LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
					}
				}
				else if (reader.Name == "CustomerRevision")
				{
					try
					{
						_customerRevision = XmlConvert.ToInt32(reader.Value);
					}
					catch (Exception e)
					{
						LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
					}
				}
			}
			// Moves the reader back from the last attribute to the owning element, so the caller
			// resumes from the same node it passed in.
			reader.MoveToElement();
		}

        /// <summary>
        /// Writes one AlfaProductVersion element carrying five attributes whose names are the ones
        /// ReadXml looks for.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("AlfaProductVersion");
			xmlWriter.WriteAttributeString("Major", XmlConvert.ToString(_major));
			xmlWriter.WriteAttributeString("Minor", XmlConvert.ToString(_minor));
			xmlWriter.WriteAttributeString("Build", XmlConvert.ToString(_build));
			xmlWriter.WriteAttributeString("Revision", XmlConvert.ToString(_revision));
			xmlWriter.WriteAttributeString("CustomerRevision", XmlConvert.ToString(_customerRevision));
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Casts the folded integer straight to the enum, so a string that folds to a number with
		/// no matching member still yields that numeric value. Only an exception raised while
		/// parsing gives Unspecified.
		/// </summary>
		public static AlfaProductVersions GetProductVersion(string aVersion)
		{
			try
			{
				return (AlfaProductVersions) ParseVersion(aVersion);
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.General, "Product Version '" + aVersion + "'", e);
				return AlfaProductVersions.Unspecified;
			}
		}

		/// <summary>
		/// Builds the digits major + two-digit minor + build as text, then parses them. A one-digit
		/// minor is zero-padded, and parts after the third are ignored. Traced for "11.9.2": "11",
		/// then "1109", then "11092". A two-digit minor is appended as is, so "11.10.2" gives
		/// 11102.
		/// </summary>
		public static int ParseVersion(string aVersion)
		{
			AlfaStrArray vParts = new AlfaStrArray(aVersion, '.');
			string cVersion = "";
			if (vParts.Count > 0)
			{
				cVersion = vParts[0];
			}
            if (vParts.Count > 1)
            {
                // The padding keeps minor 9 below minor 10 (1109 < 1110); without it "11.9" would
                // fold to 119.
                if (vParts[1].Length == 1)
                {
                    cVersion = cVersion + "0" + vParts[1];
                }
                else
                {
                    cVersion += vParts[1];
                }
            }
			if (vParts.Count > 2)
			{
				cVersion += vParts[2];
			}
			int vPropertyVersion;
			if (int.TryParse(cVersion, out vPropertyVersion))
			{
				return vPropertyVersion;
			}
			else
			{
				// Non-numeric text, or a digit string too long for an int, returns int.MaxValue
				// instead of throwing.
				return int.MaxValue;
			}
		}

		public static string ParseVersionToDisplay(string aVersion)
		{
            return aVersion;
		}
	}

	#endregion AlfaProductVersion


    #region AlfaServerVars

    /// <summary>
    /// One named variable. ReadOnly is set by ImportReadOnlyVars, and ApplyTo checks ShowInUI when
    /// its bForUI argument is true; WriteXml stores both flags in the JSON payload.
    /// </summary>
    [Serializable]
    public class AlfaServerVar
    {
        public string Name { get; set; } = "";

        public string Value { get; set; } = "";

        public bool ReadOnly { get; set; }

        public bool ShowInUI { get; set; }
    }


    /// <summary>
	/// Server variables
	/// </summary>
	[Serializable]
	public class AlfaServerVars : IAlfaXmlSerializable
	{
		/// <summary>
		/// Keyed by AlfaServerVar.Name using the default case-sensitive string comparison; Add
		/// keeps the key and the entry's Name equal.
		/// </summary>
		private Dictionary<string, AlfaServerVar> _vars = new Dictionary<string, AlfaServerVar>();

		/// <summary>
		/// Xml tag for serializable var
		/// </summary>
		public const string XMLVARTAG = "ServerVar";

		/// <summary>
		/// Xml tag in model source file, e.g.: <ServerVars> listing all variables </ServerVars>
		/// </summary>
		public const string XMLTAG = "ServerVars";

		#region IAlfaXmlSerializable Members

		/// <summary>
		/// Loads Xml definition
		/// </summary>
		/// <param name="reader"></param>
		public void ReadXml(XmlReader reader)
		{
			// A self-closing ServerVars element has no children, and reading on would consume
			// nodes that belong to the parent.
			if (reader.IsEmptyElement)
			{
				return;
			}

			// Reads until the matching ServerVars end tag and hands each ServerVar start element
			// to ReadVarXml. Any other node is skipped.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == XMLVARTAG)
						{
							ReadVarXml(reader);
						}
						break;
					case XmlNodeType.EndElement:
						if (reader.Name == XMLTAG)
						{
							return;
						}
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Accepts three shapes. A non-blank Value item is taken as plain text. Without a Key, the
		/// CDATA content is decrypted with the default key and becomes the Value. With a Key, the
		/// Key is decrypted first, and that key then decrypts the CDATA into a JSON AlfaServerVar.
		/// A blank Name means the variable is dropped.
		/// </summary>
		public void ReadVarXml(XmlReader reader)
		{
			AlfaServerVar _var = new AlfaServerVar();
			_var.Name = XmlSerializableUtils.GetString(reader, "Name");
			if (string.IsNullOrWhiteSpace(_var.Name))
			{
				return;
			}
			_var.Value = XmlSerializableUtils.GetString(reader, "Value");
			// Whitespace-only Value counts as absent, so the code falls through to the CDATA
			// forms.
			if (!string.IsNullOrWhiteSpace(_var.Value))
			{
				Add(_var);
				return;
			}

			// Checked before reading on so that a self-closing ServerVar doesn't make the loop
			// consume the following siblings.
			if (reader.IsEmptyElement)
			{
				return;
			}

			string key = XmlSerializableUtils.GetString(reader, "Key");
			if (!string.IsNullOrWhiteSpace(key))
			{
				key = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.DecryptDataFromString(key);
			}
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.CDATA:
						string content = reader.Value;
						if (!string.IsNullOrWhiteSpace(_var.Name) && !string.IsNullOrWhiteSpace(content))
						{
							// Only Value is set here, so ReadOnly and ShowInUI stay false.
							if (string.IsNullOrWhiteSpace(key))
							{
								_var.Value = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.DecryptDataFromString(content);
								Add(_var);
							}
							else
							{
								// The deserialized object replaces _var whole, so the stored Name,
								// Value and flags come from the JSON and not from the element's
								// Name item.
								_var = JsonUtils.DeserializeObject<AlfaServerVar>(QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.DecryptDataFromString(content, key));
								Add(_var);
							}
						}
						break;
					case XmlNodeType.EndElement:
						if (reader.Name == XMLVARTAG)
						{
							return;
						}
						break;
					default:
						break;
				}
			}
		}

        /// <summary>
        /// Writes Xml definition
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);

			foreach (string varName in _vars.Keys)
			{
                AlfaServerVar vield;
                if (_vars.TryGetValue(varName, out vield))
				{
					writer.WriteStartElement(XMLVARTAG);
					// Every variable gets a fresh random key, stored encrypted under the default
					// key, and the whole variable serialized as JSON is encrypted with it. This is
					// the keyed shape ReadVarXml restores, including the flags. Name is also
					// written unencrypted.
					string listVarKey = AlfaGuid.New();
					string listVarKeyEnc = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.EncryptDataToString(listVarKey);
					string listVarValueEnc = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.EncryptDataToString(JsonUtils.SerializeObject(vield), listVarKey);
					XmlSerializableUtils.WriteString(writer, "Name", vield.Name);
					XmlSerializableUtils.WriteString(writer, "Key", listVarKeyEnc);
					writer.WriteCData(listVarValueEnc);
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Xml tag in XML model file
		/// </summary>
		public string XmlElementTag => XMLTAG;

		#endregion

        /// <summary>
        /// Clears collection
        /// </summary>
        public void Clear()
		{
			_vars.Clear();
		}

		/// <summary>
		/// Gets content of a specified variable
		/// </summary>
		/// <param name="aVarName"></param>
		/// <returns></returns>
		public string GetValue(string aVarName)
		{
            AlfaServerVar aVar;
            if (_vars.TryGetValue(aVarName, out aVar))
			{
                return aVar.Value;
			}
			// An unknown name gives an empty string, so callers can't tell a missing variable from
			// an empty one.
			return "";
		}

		/// <summary>
		/// Gets content of a specified variable
		/// </summary>
		/// <param name="aVarName"></param>
		/// <returns></returns>
		public bool TryGetValue(string aVarName, bool bAllowEmpty, out string value)
		{
			AlfaServerVar aVar;
			if (_vars.TryGetValue(aVarName, out aVar))
			{
				value = aVar.Value;
                // When the variable exists but is blank and bAllowEmpty is false, value still
                // receives the blank text while the result is false. For example, x = " " gives
                // value " " and false.
                return bAllowEmpty || !string.IsNullOrWhiteSpace(value);
            }
            value = null;
			return false;
		}

        /// <summary>
        /// Adds an undefined variable
        /// </summary>
        /// <param name="aVarName"></param>
        public void Add(string aVarName, string aVarValue)
		{
            AlfaServerVar var = new AlfaServerVar() { Name = aVarName, Value = aVarValue };
            Add(var);
        }

		/// <summary>
		/// Adds an undefined variable
		/// </summary>
		/// <param name="aVarName"></param>
		public void Add(AlfaServerVar var)
		{
			// Adding a name that already exists replaces the earlier entry, so the last one added
			// wins. A null Name throws ArgumentNullException from the dictionary.
			if (_vars.ContainsKey(var.Name))
			{
				_vars.Remove(var.Name);
			}
			_vars.Add(var.Name, var);
		}

		/// <summary>
		/// Removes a variable
		/// </summary>
		/// <param name="aVarName"></param>
		public void Remove(string aVarName)
		{
			if (_vars.ContainsKey(aVarName))
			{
				_vars.Remove(aVarName);
			}
		}

		/// <summary>
		/// Gets list of variable names
		/// </summary>
		/// <returns></returns>
		public AlfaStrArray GetVarNames()
		{
            return new AlfaStrArray(_vars.Keys);
		}

		/// <summary>
		/// Applies Sever Vars to a string (substitutes variable names with their values)
        /// Keeps $ sign if variable is not found.
		/// </summary>
		/// <param name="aString"></param>
		/// <returns></returns>
		public string ApplyTo(string aString, bool bForUI = false)
		{
			AlfaStrArray vars = GetVarNames();
			// sort string by the length of the variable, longest first, to avoid incorrect substitution
			vars.SortByLength(false);
			string retval = aString;
			bool change = true;
			// A whole pass repeats while the previous pass substituted anything, so a value that
			// itself contains $names is expanded in the next pass.
			while (change)
			{
				change = false;
                int pos = 0;
                System.Text.StringBuilder result = new System.Text.StringBuilder();
                while (pos < retval.Length)
                {
                    // Text between markers is copied unchanged; the part after the last '$' is
                    // copied at once and ends the pass.
                    int servarpos = retval.IndexOf('$', pos);
                    if (servarpos == -1)
                    {
                        result.Append(retval, pos, retval.Length - pos);
                        break;
                    }
                    else
					{
						if (servarpos > pos)
						{
							result.Append(retval, pos, servarpos - pos);
						}

                    }
                    int increment = 1;
                    string value = "$";
                    foreach (string aVarName in vars)
                    {
                        // A name matches when it starts right after the '$', with no delimiter
                        // required. With A = "x" and AB = "y", "$ABc" becomes "yc" because longer
                        // names are tried first. With only A defined, "$Apple" becomes "xpple".
                        if (retval.IndexOf(aVarName, servarpos + 1, StringComparison.Ordinal) == servarpos + 1)
                        {
                        	AlfaServerVar var;
                            if (_vars.TryGetValue(aVarName, out var))
                            {
                                // For UI output, a variable with ShowInUI false is replaced by a
                                // translated warning and its value is not shown.
                                if (bForUI && !var.ShowInUI)
                                {
                                    value = Tr.Translate("Warning: Variable content is not enabled to be shown in the user interface!");
                                }
                                else
                                {
                                    value = var.Value;
                            	}
                            }
                            else
							{
                                // substitute with empty string
                                value = "";
                            }
                            change = true;
                            increment += aVarName.Length;
                            break;
                        }
                    }
                    // When no name matches, value is still "$" and increment is 1, so the '$' is
                    // kept and scanning resumes at the next character. A match skips the '$' plus
                    // the name's length.
                    result.Append(value);
                    pos = servarpos + increment;
                }
				retval = result.ToString();
			}
			return retval;
		}

        /// <summary>
        /// Applies Sever Vars to a string (substitutes variable names with their values)
        /// Can be used for schema, manual, tasks, as well as actions.
        /// </summary>
        /// <param name="manual"></param>
        /// <param name="applied"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        public string ApplyToXml(string xmlContent, List<string> applied, List<string> errors, bool bAllowEmpty)
        {
            List<string> errorVars = new List<string>();
            return ApplyToXml(xmlContent, applied, errors, errorVars, bAllowEmpty);
        }

        public string ApplyToXml(string xmlContent, List<string> applied, List<string> errors, List<string> errorVars, bool bAllowEmpty)
        {
            // load content as XML to UTF8
            XmlDocument doc = new XmlDocument();
            // The string is encoded as UTF-8 bytes so that XmlDocument.Load reads it as UTF-8;
            // text that isn't well-formed XML throws XmlException here.
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlContent)))
			{
				doc.Load(memoryStream);

				XmlElement root = doc.DocumentElement;
				ApplyToXmlElement(root, applied, errors, errorVars, bAllowEmpty);
			}
            // write content as XML in UTF8
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
            using (AlfaXmlWriter xmlWriter = new AlfaXmlWriter(memoryStream, System.Text.Encoding.UTF8))
            using (System.IO.StreamReader resultReader = new System.IO.StreamReader(memoryStream, System.Text.Encoding.UTF8))
            {
				doc.WriteTo(xmlWriter);
				xmlWriter.Flush();
				// Flush pushes the written bytes into the stream, and rewinding to 0 lets the
				// reader return everything written.
				memoryStream.Position = 0;
				return resultReader.ReadToEnd();
            }
        }

        private void ApplyToXmlElement(XmlElement anElement, List<string> applied, List<string> errors, List<string> errorVars, bool bAllowEmpty)
        {
            // if it is the text content
            if (anElement.FirstChild != null)
            {
                // handle text entries symbolized by $
                if (anElement.FirstChild.NodeType == XmlNodeType.Text)
                {
                    XmlNode textElement = anElement.FirstChild;
                    // Only a first child that is text and starts with '$' is handled, and the rest
                    // of the text is the variable name. Text such as " $x" (not trimmed) is left
                    // alone, and "$x y" looks up the name "x y".
                    if (!string.IsNullOrWhiteSpace(textElement.Value) && textElement.Value.StartsWith("$"))
                    {
                        string name = textElement.Value.Substring(1);
                        string value = string.Empty;
                        if (TryGetValue(name, bAllowEmpty, out value))
                        {
                            textElement.InnerText = value;
                            applied.Add(name);
                        }
                        else
                        {
                            // The element's name goes to errors and the variable name goes to
                            // errorVars, so the two lists stay parallel.
                            errors.Add(anElement.Name);
                            errorVars.Add(name);
                        }
                    }
                }
                // handle entries in case when the text content is defined in CDATA tags
                else if (anElement.FirstChild.NodeType == XmlNodeType.CDATA)
                {
                    XmlNode textElement = anElement.FirstChild;
                    // CDATA uses GetValue, so a missing or blank variable leaves the text
                    // unchanged and records no error. This differs from the text-node branch.
                    if (!string.IsNullOrWhiteSpace(textElement.InnerText) && textElement.InnerText.StartsWith("$"))
                    {
                        string name = textElement.InnerText.Substring(1);
                        string value = GetValue(name);
                        if (!string.IsNullOrWhiteSpace(value))
                       {
                            textElement.InnerText = value;
                            applied.Add(name);
                        }
                    }
                }
            }
            // if attributes are defined
            XmlAttributeCollection attrList = anElement.Attributes;
            // Attributes are processed before child elements. Changing a value doesn't add or
            // remove nodes, so index-based loops stay valid.
            for (int i = 0; i < attrList.Count; i++)
            {
                XmlAttribute attr = attrList[i];
                ApplyToXmlAttribute(attr, applied, errors, errorVars, bAllowEmpty);
            }
            // call processing recursively for daugher elements
            XmlNodeList childList = anElement.ChildNodes;
            for (int i = 0; i < childList.Count; i++)
            {
                if (childList[i].NodeType == XmlNodeType.Element)
                {
                    ApplyToXmlElement(childList[i] as XmlElement, applied, errors, errorVars, bAllowEmpty);
                }
            }
        }

        private void ApplyToXmlAttribute(XmlAttribute attr, List<string> applied, List<string> errors, List<string> errorVars, bool bAllowEmpty)
        {
            // The value is trimmed first, so " $x " is treated as the whole-value form. In the
            // embedded branch the trimmed text is written back even when there are no tokens.
            var val = attr.Value.Trim();
            if (string.IsNullOrWhiteSpace(val))
            {
                return;
            }
            // if the content is the name of variable
            if (val.StartsWith("$"))
            {
                string name = val.Substring(1);
                string value = string.Empty;
                if (TryGetValue(name, bAllowEmpty, out value))
                {
                    // replace the value
                    attr.InnerText = value;
                    // Whole-value replacements record the attribute name in applied; embedded
                    // tokens record "attribute.variable".
                    applied.Add(attr.Name);
                }
                else
                {
                    errors.Add(attr.Name);
                    errorVars.Add(name);
                }
            }
            // if the content contains the name of variable in form 
            // *full path: ${path&#92;path&#92;path}\name.ext - where 
            // variable $path contains path
            else
            {
                var newVal = "";
                var start = -1;
                var end = 0;
                var last = 0;
                // Traced for "${root}\file.txt" with root = "C:\data": start 0, end 6, name
                // "root", newVal "C:\data", last 7. The next search returns -1, and the tail gives
                // "C:\data\file.txt".
                while (((start = val.IndexOf("${", last)) > -1) && (start < val.Length))
                {
                    end = val.IndexOf('}', start);
                    if (end == -1)
                    {
                        // An opening "${" without a closing '}' throws before the attribute is
                        // assigned, so the attribute keeps its original text.
                        throw new AlfaSolutionException(Tr.Translate("Syntax error"));
                    }
                    // get the variable name
                    string varName = val.Substring(start + 2, end - start - 2);
                    string value = string.Empty;
                    if (TryGetValue(varName, bAllowEmpty, out value))
                    {
                        applied.Add(attr.Name + "." + varName);
                        newVal = newVal + val.Substring(last, start - last) + value;
                    }
                    else
                    {
                        errors.Add(attr.Name + "." + varName);
                        errorVars.Add(varName);
                        // An unresolved token is copied verbatim, braces included, so "${missing}"
                        // stays in the result.
                        newVal = newVal + val.Substring(last, end - last + 1);
                    }
                    last = end + 1;
                }
                // Adds the text after the last token; with no tokens, last is 0 and this is the
                // whole trimmed value.
                newVal = newVal + val.Substring(last);
                // replace the value
                attr.InnerText = newVal;
            }
        }

        public static bool IsNameValid(string aName)
        {
            if (aName.Length ==0)
            {
                return false;
            }
            for (int i = 0; i < aName.Length; i++)
            {
                int ch = (int)aName[i];
                // Accepts only ASCII digits, upper-case letters, '_' (95) and lower-case letters
                // (97–122). An empty name is rejected above, and a null name throws
                // NullReferenceException.
                if ((ch >= 48) && (ch <= 57) ||//0-9
                    (ch >= 65) && (ch <= 90) ||//A-Z
                    (ch == 95) ||
                    (ch >= 97) && (ch <= 122))
                {
                    continue;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsValueValid(string aValue)
        {
            return true;
        }

        public bool Check(AlfaStrArray errors, bool bRemoveInvalid)
        {
            // Iterates a copied list, so calling Remove inside the loop doesn't alter the
            // enumeration. One variable can add several messages, and the result is false if any
            // variable fails.
            var retval = true;
            // validate all SVs and drop those that are invalid
            foreach (var _var in GetVarList())
            {
                string vname = _var.Name;
                string vvalue = _var.Value;
                bool valid = true;
                // validate name [a-zA-Z0-9_]*
                if (!IsNameValid(vname))
                {
                    string errMsg = string.Format(Tr.Translate("The server variable name is not valid: {0}."), vname);
                    errors.Add(errMsg);
                    valid = false;
                }
                // validate value should not be NULL
                if (vvalue == null)
                {
                    string errMsg = string.Format(Tr.Translate("The value of the server variable {0} has not been defined."), vname);
                    errors.Add(errMsg);
                    valid = false;
                }
                if (!IsValueValid(vvalue))
                {
                    string errMsg = string.Format(Tr.Translate("The value of the server variable {0} is not valid: {1}."), vname, vvalue);
                    errors.Add(errMsg);
                    valid = false;
                }
                if (!valid)
                {
                    retval = false;
                    if (bRemoveInvalid)
					{
                        Remove(vname);
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns a new list with the same AlfaServerVar objects, so editing an item changes the
        /// stored variable. Changing its Name does not move its dictionary key.
        /// </summary>
        public List<AlfaServerVar> GetVarList()
        {
            List<AlfaServerVar> retval = new List<AlfaServerVar>(_vars.Values);
            return retval;
        }

        /// <summary>
        /// Builds a plain name-to-value map from the current entries; flags are not included.
        /// </summary>
        public Dictionary<string,string> GetNameValuePairs()
        {
            Dictionary<string, string> retval = new Dictionary<string, string>();
            foreach (var _var in this.GetVarList())
            {
                retval.Add(_var.Name,_var.Value);
            }
            return retval;
        }

        /// <summary>
        /// Exports list of externally read-only configured vars to an XML file.
        /// If the XML file already exists it is overwritten.
        /// Note that values are encrypted, therefore only Briritor can read it.
        /// </summary>
        /// <param name="vars"></param>
        /// <param name="aFileName"></param>
        public static void ExportExternalVars(List<AlfaServerVar> vars, string aFileName)
        {
            // Variables with duplicate names collapse so that the last one wins, and
            // File.WriteAllText replaces any existing file.
            AlfaServerVars list = new AlfaServerVars();
            foreach (var _var in vars)
            {
                list.Add(_var);
            }
            string content = XmlSerializableUtils.WriteXml(list);
            System.IO.File.WriteAllText(aFileName, content);
        }

        /// <summary>
        /// Merges a file written by ExportExternalVars into the caller's list. A missing file
        /// throws from File.ReadAllText.
        /// </summary>
        public static void ImportReadOnlyVars(List<AlfaServerVar> vars, string aFileName)
        {
            var content = System.IO.File.ReadAllText(aFileName);
            AlfaServerVars extVars = new AlfaServerVars();
            XmlSerializableUtils.ReadXml(extVars, AlfaServerVars.XMLTAG, content);
            foreach (var extVar in extVars.GetVarList())
            {
                // Names match by exact ordinal equality. An existing entry gets the file's value
                // and is marked ReadOnly, and its ShowInUI is kept. An entry that is new is
                // appended and marked ReadOnly.
                var foundVar = vars.Find(v => v.Name == extVar.Name);
                if (foundVar != null)
                {
                    foundVar.Value = extVar.Value;
                    foundVar.ReadOnly = true;
                }
                else
                {
                    vars.Add(extVar);
                    extVar.ReadOnly = true;
                }
            }
        }



    }

    #endregion AlfaServerVars

    #region AlfaSharePointOptions

    [Serializable]
    public class AlfaSharePointOptions
    {
        /// <summary>
        /// Two tables share the same name keys: one maps a name to a site URL, the other to a list
        /// path (which may be empty).
        /// </summary>
        private System.Collections.Hashtable _siteNamesList;
        private System.Collections.Hashtable _siteListsList;

        public AlfaSharePointOptions()
        {
            _siteNamesList = new System.Collections.Hashtable();
            _siteListsList = new System.Collections.Hashtable();
        }

        /// <summary>
        /// All three parts lose trailing '/', and a null list becomes "". A name that is already
        /// present is ignored, so the first one added wins. A null name or site throws
        /// NullReferenceException.
        /// </summary>
        public void Add(string aName, string aSite, string aList)
        {
            if (aList == null)
            {
                aList = "";
            }
            aName = aName.TrimEnd('/');
            aList = aList.TrimEnd('/');
            aSite = aSite.TrimEnd('/');
            if (ContainsName(aName))
            {
                return;
            }
            _siteNamesList.Add(aName, aSite);
            _siteListsList.Add(aName, aList);
        }

        public bool ContainsName(string aName)
        {
            aName = aName.TrimEnd('/');
            return _siteNamesList.ContainsKey(aName);
        }

        /// <summary>
        /// True when some name maps to this site (trailing '/' ignored) and that name's list is
        /// empty. If several names share the site, the first one in Hashtable enumeration order
        /// decides.
        /// </summary>
        public bool IsRootSite(string aPath)
        {
            aPath = aPath.TrimEnd('/');
            System.Collections.IDictionaryEnumerator siteEnum = _siteNamesList.GetEnumerator();
            while (siteEnum.MoveNext())
            {
                if ((string)siteEnum.Value == aPath)
                {
                    System.Collections.IDictionaryEnumerator listEnum = _siteListsList.GetEnumerator();
                    while (listEnum.MoveNext())
                    {
                        if ((string)listEnum.Key == (string)siteEnum.Key)
                        {
                            return string.IsNullOrEmpty((string)listEnum.Value);
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Order follows Hashtable enumeration, which isn't the order of insertion.
        /// </summary>
        public AlfaStrArray Names
        {
            get
            {
                AlfaStrArray names = new AlfaStrArray();
                System.Collections.IDictionaryEnumerator siteEnum = _siteNamesList.GetEnumerator();
                while (siteEnum.MoveNext())
                {
                    names.Add((string)siteEnum.Key);
                }
                return names;
            }
        }

        /// <summary>
        /// Linear scan with an exact key match, without trimming '/' as Add and ContainsName do.
        /// Returns null when the name is absent.
        /// </summary>
        public string GetList(string aName)
        {
            string retval = null;

            System.Collections.IDictionaryEnumerator listEnum = _siteListsList.GetEnumerator();
            while (listEnum.MoveNext())
            {
                if ((string)listEnum.Key == aName)
                {
                    retval = (string)listEnum.Value;
                    break;
                }
            }
            return retval;
        }

        /// <summary>
        /// Same lookup as GetList but against the site table, returning null for an unknown name.
        /// </summary>
        public string GetSite(string aName)
        {
            string retval = null;

            System.Collections.IDictionaryEnumerator siteEnum = _siteNamesList.GetEnumerator();
            while (siteEnum.MoveNext())
            {
                if ((string)siteEnum.Key == aName)
                {
                    retval = (string)siteEnum.Value;
                    break;
                }
            }
            return retval;
        }

        /// <summary>
        /// New tables are built because adding to a Hashtable while enumerating it throws
        /// InvalidOperationException. Hashtable.Add throws ArgumentException if two keys become
        /// equal after substitution.
        /// </summary>
        public void ApplyServerVars(AlfaModelSource aMs)
        {
            System.Collections.Hashtable ht1 = new System.Collections.Hashtable();
            System.Collections.Hashtable ht2 = new System.Collections.Hashtable();

            System.Collections.IDictionaryEnumerator siteEnum = _siteListsList.GetEnumerator();
            while (siteEnum.MoveNext())
            {
                string skey = (string)siteEnum.Key;
                string sval = (string)siteEnum.Value;

                skey = aMs.ApplyServerVarsTo(skey, false);
                sval = aMs.ApplyServerVarsTo(sval, false);
                // Only values are URL-decoded after substitution; keys keep any percent-escapes.
                sval = System.Web.HttpUtility.UrlDecode(sval);
                ht2.Add(skey, sval);
            }
            _siteListsList = ht2;

            siteEnum = _siteNamesList.GetEnumerator();
            while (siteEnum.MoveNext())
            {
                string skey = (string)siteEnum.Key;
                string sval = (string)siteEnum.Value;

                skey = aMs.ApplyServerVarsTo(skey, false);
                sval = aMs.ApplyServerVarsTo(sval, false);
                sval = System.Web.HttpUtility.UrlDecode(sval);
                ht1.Add(skey, sval);
            }
            _siteNamesList = ht1;
        }

        /// <summary>
        /// From SharePoint folder path in form DocLib/$SitesName$/Folder1 constructs a real path
        /// sttp://sharepoint/sites/sitesname/folder1.
        /// If SharePoint folder path is not f form DocLib/$SitesName$/Folder1 returns this original value
        /// </summary>
        /// <param name="aPath"></param>
        /// <returns></returns>
        public string GetRealPath(string aPath)
        {
            string retval = string.Empty;
            // Empty segments are dropped, so leading, repeated and trailing '/' vanish here; a
            // trailing '/' is added back at the end.
            string[] parts = aPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                if (i != 0)
                {
                    retval += "/";
                }
                if (i == 1)
                {
                    retval += GetSite(parts[i]);
                    string list = GetList(parts[i]);
                    if (!string.IsNullOrEmpty(list))
                    {
                        retval += ("/" + list);
                    }
                }
                else
                {
                    retval += parts[i];
                }
            }
            if (aPath.EndsWith("/"))
            {
                retval += "/";
            }

            return retval;
        }
    }

    #endregion AlfaSharePointOptions


    /// <summary>
    /// Maps each email mode to a fixed label, either as written or passed through Tr.Translate.
    /// </summary>
    public static class EmailModes
    {
        public enum EmailModesEnum
        {
            SMTP = 0,
            MSGraphAPI = 1
        }

        public static string GetOriginal(EmailModesEnum aMode)
        {
            switch (aMode)
            {
                case EmailModesEnum.SMTP:
                    return "SMTP";
                case EmailModesEnum.MSGraphAPI:
                    return "MS Graph API";
                default:
                    // A value cast from an integer with no named member prints as that number.
                    return $"{aMode}";
            }
        }

        public static string GetTranslation(EmailModesEnum aMode)
        {
            switch (aMode)
            {
                case EmailModesEnum.SMTP:
                    return Tr.Translate("SMTP");
                case EmailModesEnum.MSGraphAPI:
                    return Tr.Translate("MS Graph API");
                default:
                    return $"{aMode}";
            }
        }
    }

    /// <summary>
    /// Display text comes from the enum's Description attributes, so renaming a member doesn't
    /// change what is shown.
    /// </summary>
    public static class SMTPSSLModes
    {
        public enum SMTPSSLModesEnum
        {
            [System.ComponentModel.Description("None")]
            None = 0,
            [System.ComponentModel.Description("SSL")]
            SSL = 1,
            [System.ComponentModel.Description("TLS")]
            TLS = 2
        }

        public static string GetOriginal(SMTPSSLModesEnum aMode)
        {
            // GetDescription comes from QuanoLix. The Description attributes above supply the
            // text it returns.
            return aMode.GetDescription();
        }
        /// <summary>
        /// The description text is the lookup key for translation, so editing a Description changes
        /// which translation is found.
        /// </summary>
        public static string GetTranslation(SMTPSSLModesEnum aMode)
        {
            return Tr.Translate(aMode.GetDescription());
        }
    }

}
