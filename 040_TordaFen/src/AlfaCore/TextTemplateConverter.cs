/*
 * Fills a named text template with parameter values and returns the finished text and caption.
 * Loading a template picks the locale-specific text and caption when one matches the locale, falls
 * back to the template defaults otherwise, and applies server variables at once. Callers then set
 * values through the indexer and register objects under prefixes with AddObjectPrefix. Convert and
 * ConvertCaption switch the model culture to the current locale while they run, then expand
 * placeholders either in plain text or in the text nodes and attributes of an XML/HTML document. A
 * placeholder is looked up first in the parameters, then as a navigation link, a named query or an
 * object property.
 */
using System.Collections;
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using QuanoLix;
using System.Web;

namespace AlfaCore
{
	public class TextTemplateConverter
	{
		/// <summary>
		/// Model source used for every template lookup, culture switch, server-variable
		/// replacement, query and property read.
		/// </summary>
		AlfaModelSource			ms;
		/// <summary>
		/// Null means no template is loaded; localeTemplate stays null when the default text is in
		/// use.
		/// </summary>
		AlfaTextTemplate		textTemplate = null;
		AlfaLocaleTextTemplate	localeTemplate = null;

		public bool				IsHtml { get; set; }

		/// <summary>
		/// Working copies of text and caption, already with server variables applied; the
		/// placeholders in them are expanded only on conversion.
		/// </summary>
		string					text = "";
		string					caption = "";
		/// <summary>
		/// Placeholder values keyed by name; values are read back through ToString.
		/// </summary>
		Hashtable				parameters = new Hashtable();
		string					currentLocale = "";
		/// <summary>
		/// Prefix to AlfaReference map, used by FindObject and passed as SQL parameters to template
		/// queries.
		/// </summary>
		Hashtable				objHash = new Hashtable();
		
        public TextTemplateConverter(AlfaModelSource aMs)
		{
			ms = aMs;
		}

		public TextTemplateConverter(AlfaModelSource aMs, string aName)
		{
			ms = aMs;
			LoadTemplate(aName, "");
		}

		public TextTemplateConverter( AlfaModelSource aMs, string aName, string aLocale)
		{
			ms = aMs;
			LoadTemplate(aName, aLocale);
		}

		/// <summary>
		/// Resets the text, caption and locale but keeps parameters and registered objects, so they
		/// survive a switch to another template.
		/// </summary>
		public void LoadTemplate(string aName, string aLocale)
		{
			text = "";
			caption = "";
			localeTemplate = null;
			currentLocale = "";
			// When no template is found, SetLocale leaves text and caption empty and IsHtml
			// unchanged.
			textTemplate = ms.ViewManager.GetTextTemplate(aName);
			SetLocale(aLocale);
		}

		public void SetLocale(string aLocale)
		{
			// Reloads text and caption from the template, discarding earlier changes made through
			// Text or Caption; with no template loaded only currentLocale changes.
			localeTemplate = null;
			currentLocale = aLocale;
			if (textTemplate != null)
			{
				IsHtml = textTemplate.IsHtml;
				localeTemplate = textTemplate.LocaleTexts.FindByName(aLocale);
				if (localeTemplate != null)
				{
					text = localeTemplate.Text;
					caption = localeTemplate.Caption;
				}
				else
				{
					text = textTemplate.Text;
					caption = textTemplate.Caption;
				}

				//Replace server variables
				ReplaceServerVariables();
			}
		}

		/// <summary>
		/// Works on the current working copies, so calling it after assigning Text also applies
		/// server variables to the new text.
		/// </summary>
		public void ReplaceServerVariables()
		{
			string tempText = caption;
			caption = ms.ApplyServerVarsTo(tempText, false);

			tempText = Text;
			Text = ms.ApplyServerVarsTo(tempText, false);
		}

		public string Text
		{
			get	{ return text; }
			set	{ text = value; }
		}

		public string Caption
		{
			// The getter returns the expanded caption, running ConvertCaption on every read, so it
			// can throw on malformed braces; the setter stores raw template text.
			get { return ConvertCaption(); }
			set	{ caption = value; }
		}

		public string CurrentLocale
		{
			get { return currentLocale; }
			set { currentLocale = value; }
		}

		public Hashtable ObjectHash
		{
			get { return objHash; }
		}

		public void AddObjectPrefix(AlfaReference aRef, string aPrefix)
		{
			objHash[aPrefix] = aRef;
		}

		/// <summary>
		/// An empty key yields "" in HTML mode and throws otherwise; an absent key, or one set to
		/// null, yields null, which GetParameterValue takes as a cue to try its other lookups.
		/// </summary>
		public string this[string key] 
		{
			get
			{
				if (key == "")
				{
					if (IsHtml)
                        return "";
					else
	                    throw new ArgumentOutOfRangeException("key", Tr.Translate("The key cannot be an empty string in TextTemplateConverter."));
				}
				Object o = parameters[key];
				if (o != null)
					return o.ToString();
				else
					return null;
			}
			set
			{
				if (key == "")
                    throw new ArgumentOutOfRangeException("key", Tr.Translate("The key cannot be an empty string in TextTemplateConverter."));
				parameters[key] = value;
			}
		}

		public void ClearParameters()
		{
			parameters.Clear();
		}

		/// <summary>
		/// Unlike ClearParameters this also drops the template and registered objects; IsHtml is
		/// left as it is.
		/// </summary>
		public void Clear()
		{
			textTemplate = null;
			localeTemplate = null;
			text = "";
			caption = "";
			parameters.Clear();
			currentLocale = "";
            objHash.Clear();
		}

		/// <summary>
		/// Returns -1 for an empty locale or for a name CultureInfo rejects (the exception is only
		/// logged), so conversion then runs in the current culture; "de-DE" gives 1031.
		/// </summary>
		private int GetLocaleId(string aLocale)
		{
			int locale = -1;
			if ( aLocale != "")
			{
				try 
				{
					CultureInfo ci = new CultureInfo(aLocale);
					locale = ci.LCID;
				}
				catch( Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.Exception, e.Message);
				}
			}
			return locale;
		}

		public string Convert()
		{
			int prevLocale = GetLocaleId(currentLocale);
			if (prevLocale != -1)
			{
				// SetMMCulture returns the previous culture id, which the finally block restores
				// even when conversion throws.
				prevLocale = ms.SetMMCulture(prevLocale);
				Tr.AdjoinRuntimeTranslation(ms, prevLocale);
			}

			try
			{
				string templateName = GetTextTemplateName();
				
				if (IsHtml)
				{
					// The serialized XML is HTML-decoded once before it is returned.
					return HttpUtility.HtmlDecode(ConvertHtml(this.text, templateName));
				}
				else
				{
					return	ConvertText(this.text, templateName);
				}


			}
			finally
			{
				if (prevLocale != -1)
					ms.SetMMCulture(prevLocale);
			}
		}

		public string ConvertCaption()
		{
			int prevLocale = GetLocaleId(currentLocale);
			if (prevLocale != -1)
			{
				prevLocale = ms.SetMMCulture(prevLocale);
				Tr.AdjoinRuntimeTranslation(ms, prevLocale);
			}

			try
			{
				string templateName = GetTextTemplateName();
				// Error messages for the caption name the template with a translated suffix, for
				// example "Welcome (Caption)".
				templateName = templateName + " (" + Tr.Translate("Caption") + ")";
				// The caption is always expanded as plain text, even for HTML templates.
				return ConvertText(this.caption, templateName);
			}
			finally
			{
				if (prevLocale != -1)
					ms.SetMMCulture(prevLocale);
			}
		}

		/// <summary>
		/// "Unknown" when no template is loaded; a locale variant adds its display name in
		/// parentheses.
		/// </summary>
		public string GetTextTemplateName()
		{
			string templateName = "Unknown";
			if (textTemplate != null)
				templateName = textTemplate.Name;
			if (localeTemplate != null)
			{
				templateName += " (" + localeTemplate.DisplayName + ")";
			}
			return templateName;
		}

		/// <summary>
		/// A doubled brace is a literal brace: "a{{b}}" gives "a{b}" and "{x}" becomes the value of
		/// parameter x. An unmatched brace throws TordaFenException.
		/// </summary>
		private string ConvertText(string aText, string templateName)
		{
			// pos marks the start of literal text not yet copied to s; with x set to "1",
			// "a{{b}}{x}" gives "a{b}1".
			int				pos = 0;
			string			s = "";
			int				length = aText.Length;
			bool			variableOpened = false;
			int	i;
			for (i=0; i<length; i++)
			{
				if(aText[i] == '{')
				{
					// A brace as the last character, or any brace inside an open placeholder,
					// throws, so placeholders cannot nest.
					if(variableOpened || i == length-1)
                        throw new AlfaCoreException(string.Format(Tr.Translate("Invalid symbol {{ in position {0} in the text template '{1}'"), i.ToString(), templateName));
					
					s = s + aText.Substring(pos, i-pos);
					// Reading i+1 is in range because the check above excludes the last position.
					if (aText[i+1] == '{')
					{
						s = s + "{";
						i++;
					}
					else
					{
						variableOpened = true;
					}
					// After a doubled brace i already points at the second brace, so pos skips
					// both.
					pos = i + 1;
				}
				else if(aText[i] == '}')
				{
					if(!variableOpened)
					{
						// A single closing brace outside a placeholder throws; only "}}" is
						// accepted there.
						if (i < length-1 && aText[i+1] == '}')
						{
							s = s + aText.Substring(pos, i-pos);
							s = s + "}";
							i++;
							pos = i + 1;
						}
						else
						{
                            throw new AlfaCoreException(string.Format(Tr.Translate("Invalid symbol {{ in position {0} in the text template '{1}'"), i.ToString(), templateName));
						}
					}
					else
					{
						// The name is taken untrimmed; "{}" gives an empty name, which the indexer
						// rejects with an exception in text mode.
						string parameterName = aText.Substring(pos, i-pos);
						pos = i + 1;
						string parameterValue = GetParameterValue(parameterName);
						s = s + parameterValue;
						variableOpened = false;
					}
				}
			}
			if(variableOpened)
                throw new AlfaCoreException(string.Format(Tr.Translate("Unexpected end of text (no closing brace) in text template {0}."), templateName));
			// Copies any literal tail after the last brace.
			if(pos != i)
			{
				s = s + aText.Substring(pos, i-pos);
			}

			return s;
		}

		/// <summary>
		/// Lets callers validate template text before saving it; unlike ConvertHtml, parse errors
		/// are wrapped in AlfaCoreException.
		/// </summary>
		public static void CheckHtml(string aText)
		{
			// Parses the text as XML; anything not well-formed, such as HTML with unclosed tags,
			// is reported as TordaFenException.
			XmlDocument doc = new XmlDocument();
			byte[] encodedString = Encoding.UTF8.GetBytes(aText);
			try
			{
				using (MemoryStream ms = new MemoryStream(encodedString))
				{
					doc.Load(ms);
				}
			}
			catch (Exception ex)
			{
				throw new AlfaCoreException(String.Format(Tr.Translate("XML Document cannot be parsed: {0}"), ex.Message));
			}
		}

		/// <summary>
		/// Parses the whole text as one XML document, replaces placeholders in place and serializes
		/// it again with AlfaXmlWriter; XML that does not parse makes Load throw here.
		/// </summary>
		private string ConvertHtml(string aText, string templateName)
		{
			XmlDocument doc = new XmlDocument();

			using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(aText)))
			{
				doc.Load(ms);
				XmlElement root = doc.DocumentElement;
				ConvertHtmlElement(root);
			}
			
			using (MemoryStream ms = new MemoryStream())
			{
				using (AlfaXmlWriter xw = new AlfaXmlWriter(ms, Encoding.UTF8))
				{
					using (StreamReader sr = new StreamReader(ms, Encoding.UTF8))
					{
						doc.WriteTo(xw);
						xw.Flush();
						// The writer leaves the stream at its end, so it is rewound before reading
						// the result back.
						ms.Position = 0;
						return sr.ReadToEnd();
					}
				}
			}
		}

		/// <summary>
		/// Only the first child of each element is treated as text: in &lt;p&gt;Hi
		/// &lt;b&gt;{x}&lt;/b&gt; {y}&lt;/p&gt;, {x} is replaced by recursing into b, but {y} after
		/// b stays as written.
		/// </summary>
		private void ConvertHtmlElement(XmlElement anElement)
		{
				if (anElement.FirstChild != null)
				{
					if (anElement.FirstChild.NodeType == XmlNodeType.Text)
					{
						XmlNode textNode = anElement.FirstChild;
						textNode.Value = GetHtmlParameterValue(textNode.Value);
					}
				}
				XmlAttributeCollection atts = anElement.Attributes;
				for(int i=0; i<atts.Count; i++)
				{
					XmlAttribute att = atts[i];
					// Attributes that are empty or whitespace-only are left unchanged.
					if(!string.IsNullOrWhiteSpace(att.Value))
					{
						att.Value = GetHtmlParameterValue(att.Value);
					}
				}
				XmlNodeList children = anElement.ChildNodes;
				for(int i=0; i<children.Count; i++)
				{
					XmlNode child = children[i];
					if(child.NodeType == XmlNodeType.Element)
					{
						XmlElement childElem = child as XmlElement;
						ConvertHtmlElement(childElem);
					}
				}			
		}

		/// <summary>
		/// A value is replaced only when, after trimming, it is exactly one "{name}"; "Dear {x}"
		/// stays literal, and whitespace-only text becomes "".
		/// </summary>
		private string GetHtmlParameterValue(string value)
		{
			if(string.IsNullOrWhiteSpace(value))
				return "";

			string parameterName = value.Trim();
			if(parameterName.StartsWith("{") && parameterName.EndsWith("}"))
				{
					parameterName = parameterName.Substring(1, parameterName.Length-2);
					return GetParameterValue(parameterName);
				}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// In HTML mode an "HtmlEncoded:" entry is returned raw, a plain entry with a "Link:"
		/// prefix is also raw, and other entries are HTML-encoded; a null result falls through to
		/// the colon-separated lookups below.
		/// </summary>
		private string GetParameterValue(string aParam)
		{
			string value = null;
			if (IsHtml)
			{
				value = this["HtmlEncoded:" + aParam];
				if (value != null)
				{
					return value;
				}
				value = this[aParam];
				if (value != null)
				{
					if(aParam.StartsWith("Link:"))
					{
						return value;
					}
					char[] separator = { '\r', '\n' };
					if (value.IndexOfAny(separator) >= 0)
					{
						// Multi-line values are split into lines by SetFromText, each line encoded
						// and joined with <br>.
						AlfaStrArray valueArray = new AlfaStrArray();
						valueArray.SetFromText(value);
						StringBuilder	result = new StringBuilder();
						for (int i = 0; i < valueArray.Count; i++)
						{
							if (i > 0)
							{
								result.Append("<br>");
							}
							result.Append(WebUtility.HtmlEncode(valueArray[i]));

						}

						value = result.ToString();
					}
					else
					{
						value = WebUtility.HtmlEncode(value);
					}
				}
			}
			else
			{
				value = this[aParam];
			}


			if (value == null)
			{
				// Recognised forms are NavigationWebLink:Type:View:Object:Profile, Query:Name and
				// Prefix:Property; anything else, or a lookup that finds nothing, yields "".
				AlfaStrArray	pp = new AlfaStrArray(aParam, ':');
				if (pp.Count > 0)
				{
					String par0 = pp[0];
					if (par0 == "NavigationWebLink")
					{
						BookmarkType	bType = BookmarkType.Unknown;
						string	view = "";
						AlfaReference	objRef = AlfaReference.Empty;
						string	profile = "";
						if (pp.Count > 1)
						{
							try
							{
								// A type that cannot be parsed stays Unknown, which
								// CreateNavigationLink turns into "".
								bType = (BookmarkType)Enum.Parse(typeof(BookmarkType), pp[1]);
							}
							catch (Exception e)
							{
							    LogHelper.WriteDebug(LogSubjects.Exception, e.Message);
							}
						}
						if (pp.Count > 2)
						{
							view = pp[2];
						}
						if (pp.Count > 3)
						{
							objRef = FindObject(pp[3]);
						}
						if (pp.Count > 4)
						{
							profile = pp[4];
						}
						return CreateNavigationLink(bType, view, objRef, profile);
					}
					else if (par0 == "Query")
					{
						if (pp.Count > 1)
						{
							string queryName = pp[1];
							AlfaTextTemplateQuery query = textTemplate.Queries.FindByName(queryName);
							if ((query != null)&&(query.Query != ""))
							{
								// Each registered object becomes two parameters with the
								// upper-cased prefix, so prefix "order" gives ":ORDER" and
								// "@ORDER" with the same SQL value.
								NameValueCollection	qparams = new NameValueCollection();
								IDictionaryEnumerator iter = objHash.GetEnumerator();
								while(iter.MoveNext())
								{
									string key = (string)iter.Key;
									key = key.ToUpperInvariant();
									string val = ((AlfaReference)iter.Value).ToSqlString();
									qparams.Add(":" + key, val);
									qparams.Add("@" + key, val);
								}
								GeneralQueryExecutor qExecutor = new GeneralQueryExecutor(ms);
								AlfaDataSet dataSet = qExecutor.ExecuteQuery(query.Query, "", AlfaReference.Empty, AlfaReference.Empty, qparams, null);
								if (!AlfaDataSet.IsNullOrEmpty(dataSet))
								{
									StringBuilder	result = new StringBuilder();
									if (dataSet.Columns.Count > 0)
									{
										string	commas = dataSet.Columns.ToCommaString();
										for(int i=0; i<dataSet.Count; i++)
										{
											// Each row is shown as its column values joined by
											// spaces, rows separated by CRLF in text and <br> in
											// HTML, encoded unless the query returns HTML.
											string	item = dataSet.GetRefImage(i, commas, " ").Image;
											if (!IsHtml)
											{
												if (i > 0)
												{
													result.Append("\r\n");
												}
												result.Append(item);
											}
											else
											{
												if (i > 0)
												{
													result.Append("<br>");
												}
												if (!query.ReturnsHTML)
												{
													result.Append(System.Net.WebUtility.HtmlEncode(item));
												}
												else
												{
													result.Append(item);
												}
											}
										}
									}
									return result.ToString();
								}
							}
						}
					}
					else if (pp.Count == 2)
					{
						string prop = pp[1];

                        // RefImage gives the object's reference image, and the $ class keywords
                        // are mapped to model names; other names are read as properties.
                        AlfaReference objRef = FindObject(par0);
						if (objRef != null)
						{
							value = "";
							if (prop == "RefImage")
							{
								value = ms.GetRefImage(objRef).Image;
							}
							else
							{
								prop = CheckClassKeywords(prop);

								AlfaValue val = ms.GetValue(objRef, prop);
								if (val != null)
								{
									value = val.ToTranslatedString();
								}
							}

							if(!string.IsNullOrEmpty(value) && IsHtml)
							{
								value = WebUtility.HtmlEncode(value);
							}

							return value;
						}
					}
				}
				return "";
			}

			return value;
		}

		/// <summary>
		/// Maps the four $-prefixed keywords to the angle-bracket names passed to GetValue; other
		/// names pass through unchanged.
		/// </summary>
		private string CheckClassKeywords(string aPropName)
		{
			switch(aPropName)
			{
				case "$ClassName": aPropName = "<ClassName>"; break;
				case "$ClassCaption": aPropName = "<ClassCaption>"; break;
				case "$StereotypeName": aPropName = "<StereotypeName>"; break;
				case "$StereotypeCaption": aPropName = "<StereotypeCaption>"; break;
			}

			return aPropName;
		}
		

		/// <summary>
		/// An exact prefix match wins; otherwise the name is taken as a class name and the first
		/// registered object of that class is returned, in Hashtable order, which is unspecified
		/// when several objects share a class.
		/// </summary>
		private AlfaReference FindObject(String aClassName)
		{
			AlfaReference objRef = (AlfaReference)objHash[aClassName];
			if (objRef != null)
				return objRef;
			AlfaClass aClass = ms.FindClassByName(aClassName);
			int classId = -1;
			if (aClass != null)
				classId = aClass.Id;
			if (classId == -1)
				return null;

			IDictionaryEnumerator iter = objHash.GetEnumerator();
			while (iter.MoveNext())
			{
				objRef = (AlfaReference)iter.Value;
				if (objRef.ClassId == classId)
				{
					return objRef;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns "" for Unknown; otherwise serializes a bookmark, captioned with the object's
		/// class caption when a reference is given, into a stored web message and wraps its URL in
		/// a WorkMessage express view link.
		/// </summary>
		public string CreateNavigationLink(BookmarkType aType, string aView, AlfaReference aRef, string aProfile)
		{
			if (aType == BookmarkType.Unknown)
			{
				return "";
			}
			string	objCaption = "";
			AppBookMark	bm = new AppBookMark();

            if (aRef != null && !aRef.IsEmpty)
            {
                bm.BaseReference = aRef.ToString();
                objCaption = ms.Context.GetClassCaption(aRef);
            }
            bm.Profile = aProfile;
            bm.BookmarkType = aType;
            bm.View = aView;
            bm.Caption = objCaption;
            
            string url = AppBookMarkManager.CreateWebMessage(ms, "TemplateMessage",  bm.WriteXml());
            
            return ms.CreateExpressViewLink("WorkMessage", url);
		}
	}
}
