/*
 * Holds one saved bookmark: the user, module, view, explorer and reference strings that point at a
 * place in the application, plus context instances, local variables, typed context values and
 * named contexts. ReadXml(string) wraps the text in a stream and hands each AlfaBookMark element
 * to ReadXml(reader), which reads the attributes and then calls ReadLocalVar and ReadContextValue
 * for nested elements. WriteXml writes the same attribute names and child elements back out, and
 * WriteXml() returns that output as a string. UpgradeBookmarkTo50 rewrites older reference and
 * view fields into the BookmarkType, View and ReportReference fields that are read from the Type,
 * View and ReportReference attributes. AlfaLocalVars converts local variables to and from a
 * delimited key/value string.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Text;

using System.Security.Cryptography;
using System.Collections.Specialized;
using Microsoft.Extensions.Logging;
using QuanoLix;
using Cursively;



namespace AlfaCore
{
	/// <summary>
	/// Summary description for AppBookMark.
	/// </summary>
	public partial class AppBookMark : IDefAttributes, IAlfaXmlSerializable
	{
		/// <summary>
		/// Element name that both ReadXml overloads look for and that WriteXml opens and closes.
		/// </summary>
		public const string XMLTAG = "AlfaBookMark";


		/// <summary>
		/// Runtime flag only; neither ReadXml nor WriteXml touches it, so it is not kept when the
		/// bookmark is serialized.
		/// </summary>
		private bool bNavigated = false;
		private ArrayList runTimeSettings = null; // AlfaNameValue list of form e.g. AlfaVirtualClassPropA.AlfaVirtualInstancePropX
        /// <summary>
        /// Read from the ObjectViewMode or PresentationMode attribute and always written back as
        /// ObjectViewMode.
        /// </summary>
        private ObjectViewMode objectViewMode = ObjectViewMode.Normal;
		private object tag = null;

		/// <summary>
		/// Stays Unknown until the Type attribute parses or UpgradeBookmarkTo50 picks a type; the
		/// subFunction fallback in the upgrade only runs while it is still Unknown.
		/// </summary>
		private BookmarkType bookmarkType = BookmarkType.Unknown;
        private bool bUseRecipientProfile = false;

		//workbench given properties
		private AlfaNameValueCollection baseObjectData = null;
       
        public string XmlElementTag
        {
            get { return XMLTAG; }
        }
        
        public bool IsDataWorkbench
        {
            get;
            set;
        }

		//max allowed subfolder for 3 levels
		 public static int MaximumAllowedSubfoldersDepths
        { get { return MAX_SUBFOLDER_LEVELS_COUNT; } }
        /// <summary>
        /// Backs MaximumAllowedSubfoldersDepths; nothing in this class checks folder depth against
        /// it.
        /// </summary>
        private const int MAX_SUBFOLDER_LEVELS_COUNT = 3;

		////////////////////////// public //////////////////////////////////////

        //only desktop web context
        public AlfaReference Reference { get; set; } = AlfaReference.Empty;

		public AppBookMark()
		{
		}

		/// <summary>
		/// Has information been changed? For Debugging
		/// </summary>
		public bool Changed
		{
			get;
            set;
		}

        public bool CachedDef
        {
            get;
            set;
        }

		public int PreferredViewWidth
		{
			get;set;
		}

		public int PreferredViewHeight
		{
			get;set;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Caption 
		{
			get { return caption; }
			set { caption = value; }
		}

		public string AccessType
		{
			get { return accessType; }
			set { accessType = value; }
		}				

		public string UserType
		{
			get { return userType; }
			set { userType = value; }
		}		

		public AlfaReference BookmarkRef
		{
			get { return bmRef; }
			set { bmRef = value; }
		}

		public string Guid
		{
			get { return guid; }
			set { guid = value; }
		}

		public AlfaReference User
		{
			get { return user; }
			set { user = value; }
		}

		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}

		public string Profile
		{
			get { return profile; }
			set { profile = value; }
		}

		public string Module 
		{
			get { return module; }
			set { module = value; }
		}

		public string Function
		{
			get { return function; }
			set { function = value; }
		}

		public string SubFunction
		{
			get { return subFunction; }
			set { subFunction = value; }
		}

		public string Explorer
		{
			get { return explorer; }
			set { explorer = value; }
		}

		public string ObjectView
		{
			get { return objectView; }
			set { objectView = value; }
		}

		/// <summary>
		/// Identifies the Desktop context.
		/// </summary>
		public string Cockpit
		{
			get { return cockpit; }
			set { cockpit = value; }
		}

		public string ObjectViewEntry
		{
			get { return objectViewEntry; }
			set { objectViewEntry = value; }
		}

		public string CurrentView
		{
			get { return currentView; }
			set { currentView = value; }
		}

		public string BaseReference
		{
			get { return baseRef; }
			set { baseRef = value; }
		}

		public string ViewBaseReference
		{
			get { return viewBaseRef; }
			set { viewBaseRef = value; }
		}

		public string Path
		{
			get { return path; }
			set { path = value; }
		}

		/// <summary>
		/// Starts true and is changed only through this setter; the XML methods neither read nor
		/// write it.
		/// </summary>
		public bool IsValid
		{
			get { return bValid; }
			set { bValid = value; }
		}

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public bool PropogateDown
		{
			get { return bPropogateDown; }
			set { bPropogateDown = value; }
		}


        

		public string Comments
		{
			get { return comments; }
			set { comments = value; }
		}

		public string NoAutoTranslateName
		{
			get { return noAutoTranslateName; }
			set { noAutoTranslateName = value; }
		}

		public string NoAutoTranslateDesc
		{
			get { return noAutoTranslateDesc; }
			set { noAutoTranslateDesc = value; }
		}


        

		public string Translations
		{
			get { return translations; }
			set { translations = value; }
		}

		/// <summary>
		/// Read-only reference to the list that ReadXml clears and refills, so callers holding it
		/// see the refill.
		/// </summary>
		public AlfaInstArray ContextInstances
		{
			get { return contextInstances; }
		}

		public string ContextArgs
		{
			get { return contextArgs; }
			set { contextArgs = value; }
		}

		public int Version
		{
			get { return version; }
			set { version = value; }
		}

		public bool Navigated
		{
			get { return bNavigated; }
			set { bNavigated = value; }
		}


		/// <summary>
		/// RunTimeSettings consist of AlfaNameValues:
		/// Name = "AlfaVirtualClassPropertyA.AlfaVirtualInstancePropertyX" 
		/// Value = "AlfaVirtualClassPropertyA.AlfaVirtualInstancePropertyX"
		/// </summary>
		public ArrayList RunTimeSettings
		{
			get { return runTimeSettings; }
			set { runTimeSettings = value; }
		}

		public int Culture
		{
			get { return culture; }
			set { culture = value; }
		}

		/// <summary>
		/// Read-only; ReadLocalVar adds to this collection and WriteXml emits one LocalVar element
		/// per entry.
		/// </summary>
		public AlfaLocalVars LocalVars
		{
			get { return localVars; }
		}

		public BookmarkSource Source 
		{
			get { return source; }
			set { source = value; }
		}

		public AlfaHashTable ContextValueHash
		{
			get { return cntxValueHash; }
			set { cntxValueHash = value; }
		}

		/// <summary>
		/// BookmarkType determines what the BaseReference, View, Explorer values determines.
		/// </summary>
		public BookmarkType BookmarkType
		{
			get { return bookmarkType; }
			set { bookmarkType = value; }
		}

		public string View
		{
			get { return view; }
			set { view = value; }
		}

		public object ViewObject { get; set; }

		/// <summary>
		/// A view scheme determines how the view will be presented (e.g. web server initiated AQP uses W3Standard while workbench uses Simple).
		/// </summary>
		public string ViewScheme
		{
			get { return viewScheme; }
			set { viewScheme = value; }
		}

		public string ReportReference
		{
			get { return reportReference; }
			set { reportReference = value; }
		}

		public AlfaReference FolderRef
		{
			get { return folderRef; }
			set { folderRef = value; }
		}

		public DateTime CreationDate
		{
			get { return creationDate; }
			set { creationDate = value; }
		}

		public string CreateCaption
		{
			get { return createCaption; }
			set { createCaption = value; }
		}

		/// <summary>
		/// This hashtable contains AppBookMarkContext's. Its keys are the Context names and its values are the Context values (strings).
		/// These contexts will be used to resolve smart contexted reference values.
		/// </summary>
		public Hashtable Contexts
		{
			// Filled from BookmarkContext elements during ReadXml (a later key overwrites an
			// earlier one) and written back as BookmarkContext elements.
			get { return contexts; }
		}

        /// <summary>
        /// Determines if the bookmark can be propogated to another user. If true, the bookmark will be modified for the receiving user and passed on.
        /// A subsequent change made to the bookmark(e.g. update) when propogating will cause the bookmark to be updated to the
        /// same folder path on any user to whom it was propogated to.
        /// </summary>
        /// <example>Consider bookmark MyBookmark exists as User MYUSER under path Bookmarks.Admin. MyBookmark references a
        /// Bookmark class MyBrowser instance. If user SiteX receives the bookmark, it will be created as a context
        /// bookmark relative to user SiteX ($(USERNAME$) -> SiteX). If user MYUSER then makes a change to MyBookmark, 
        /// then the ChangeVersion on the bookmark of user SiteX will be incremented. If MyBookmark is deleted,  user SiteX's MyBookmark 
        /// with also be deleted.</example>
        public bool UseRecipientProfile
        {
            get { return bUseRecipientProfile; }
            set { bUseRecipientProfile = value; }
        }

		public string BookmarkUrl
		{
			get { return bookmarkUrl; }
			set { bookmarkUrl = value; }
		}

		public string ViewCaption
		{
			get { return viewCaption; }
			set { viewCaption = value; }
		}

		/// <summary>
		/// Data sent from a workbench will include the actual class name;
		/// </summary>
		public string BaseClassName
		{
			get { return baseClassName; }
			set { baseClassName = value; }
		}
		
		/// <summary>
		/// Data sent from a workbench will include the AlfaNameValueCollection object containing all cell data;
		/// In the form : AlfaNameValueCollection(string DataElementName, string DataElementValue)
		/// </summary>
		public AlfaNameValueCollection BaseObjectData
		{
			get { return baseObjectData; }
			set { baseObjectData = value; }
		}


		public int Page
		{
			get { return page; }
			set { page = value; }
		}

		/// <summary>
		/// The page field starts at -1, which means no page was chosen. WriteXml still writes -1,
		/// and reading it back keeps this false.
		/// </summary>
		public bool PageSet
		{
			get { return !(page == -1); }
		}

		/// <summary>
		/// WorkMessage access is never a visitor. WebMessage and ExternalAccess count as visitors
		/// only when UserType is empty or ANONYMOUS, ignoring case. Every other access type returns
		/// false, so ExternalAccess with UserType "ADMIN" gives false.
		/// </summary>
		public bool IsVisitor()
		{
			if (this.AccessType.Equals("WorkMessage", StringComparison.InvariantCultureIgnoreCase))
				return false;
			if (this.AccessType.Equals("WebMessage", StringComparison.InvariantCultureIgnoreCase))
				if (this.UserType == "" || this.UserType.Equals("ANONYMOUS", StringComparison.InvariantCultureIgnoreCase))
					return true;
			if (this.AccessType.Equals("ExternalAccess", StringComparison.InvariantCultureIgnoreCase))
				if (this.UserType == "" || this.UserType.Equals("ANONYMOUS", StringComparison.InvariantCultureIgnoreCase))
					return true;
			return false;
		}

		/// <summary>
		/// Case-insensitive match on the same ExternalAccess value that IsVisitor checks.
		/// </summary>
		public bool IsExternalAccess()
		{
			return this.AccessType.Equals("ExternalAccess", StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// This Bookmark object inherits from IAlfaXmlSerializable
		/// It reads the bookmark from the passed XML string.
		/// </summary>
		public void ReadXml( AlfaModelSource ms, string aStr )
		{
			// Declared outside the try so the finally block can close it.
			MemoryStream ms1 = null;
			try
			{
				XmlTextReader reader1 = null;
				ms1 = new MemoryStream();
				// The string is written to a memory stream so XmlTextReader can parse it. Position
				// must be reset to 0 after the flush, or the reader starts at the end and sees no
				// nodes.
				StreamWriter sw = new StreamWriter(ms1);
				sw.Write(aStr);
				sw.Flush();
				ms1.Position = 0;
				reader1 = new XmlTextReader(ms1);
				// Walks the whole document and reads every AlfaBookMark element into this same
				// object, so later elements overwrite the fields they carry.
				while (reader1.Read())
				{
					switch (reader1.NodeType)
					{
						case XmlNodeType.Element:
							// Add the bookmark from the string
							if (reader1.Name == XMLTAG)
							{
								ReadXml(ms, reader1);
							}
							break;
						case XmlNodeType.EndElement:
							break;
					}
				}
			}
			finally
			{
				ms1?.Close();
			}
		}

        /// <summary>
        /// Reads the bookmark attributes and its nested elements from the xml reader.
        /// </summary>
		public void ReadXml( AlfaModelSource ms, XmlReader reader )
		{
			
			// Attributes are matched by exact, case-sensitive name, and unknown names are ignored.
			// The two size attributes are checked before the else-if chain and are set only when
			// the value parses as an integer, so a bad size leaves the old value in place.
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "PreferredViewWidth" && Int32.TryParse(reader.Value, out int value))
				{
					PreferredViewWidth = value;
				}
				if (reader.Name == "PreferredViewHeight" && Int32.TryParse(reader.Value, out int value1))
				{
					PreferredViewHeight = value1;
				}
				if (reader.Name == "User")
				{
					user = new AlfaReference(reader.Value);
				}
				else if (reader.Name == "Profile")
				{
					profile = reader.Value;
				}
				else if (reader.Name == "Caption")
				{
					caption = reader.Value;
				}
				else if (reader.Name == "Name")
				{
					name = reader.Value;
				}
				else if (reader.Name == "Module")
				{
					module = reader.Value;
				}
				else if (reader.Name == "Function")
				{
					function = reader.Value;
				}
				else if (reader.Name == "SubFunction")
				{
					subFunction = reader.Value;
				}
				else if (reader.Name == "Explorer")
				{
					explorer = reader.Value;
				}
				else if (reader.Name == "ObjectView")
				{
					objectView = reader.Value;
				}
				else if (reader.Name == "Cockpit")
				{
					cockpit = reader.Value;
				}
				else if (reader.Name == "ObjectViewEntry")
				{
					objectViewEntry = reader.Value;
				}
				else if (reader.Name == "BaseReference")
				{
					baseRef = reader.Value;
				}
				else if (reader.Name == "Path")
				{
					path = reader.Value;
				}
				else if (reader.Name == "Version")
				{
					// Int32.Parse throws FormatException on a non-numeric Version, and the
					// exception leaves ReadXml.
					version = Int32.Parse(reader.Value);
				}				
				else if (reader.Name == "CurrentView")
				{
					currentView = reader.Value;
				}
				else if (reader.Name == "ViewBaseReference")
				{
					viewBaseRef = reader.Value;
				}
				else if (reader.Name == "ContextArgs")
				{
					contextArgs = reader.Value;
				}
				else if (reader.Name == "Culture")
				{
					// XmlConvert.ToInt32 throws on text that is not an integer, so a bad Culture
					// or Page stops the read.
					culture = XmlConvert.ToInt32(reader.Value);
				}
				else if (reader.Name == "Page")
				{
					page = XmlConvert.ToInt32(reader.Value);
				}
				else if (reader.Name == "ObjectViewMode" || reader.Name == "PresentationMode")			
				{
					try
					{
						// Enum.Parse here is case-sensitive. If parsing fails, only the exact text
						// "Normal" maps to Normal and anything else becomes Maximized, so "normal"
						// ends up Maximized.
						this.objectViewMode = (ObjectViewMode) Enum.Parse(typeof(ObjectViewMode), reader.Value);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Bookmark, ex.Message, ex);
						if (reader.Value.Equals(ObjectViewMode.Normal.ToString()))
							objectViewMode = ObjectViewMode.Normal;
						else
							// Everything else: (maximized, Presentation, WebClient)
							objectViewMode = ObjectViewMode.Maximized;
					}			
				}
				else if (reader.Name == "Type")			
				{
					try
					{
						// A Type or Source value that does not parse is logged at debug level and
						// leaves the field at its current value, Unknown or Application by
						// default.
						this.bookmarkType = (BookmarkType) Enum.Parse(typeof(BookmarkType), reader.Value);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Bookmark, ex.Message, ex);
					}			
				}
				else if (reader.Name == "Source")			
				{
					try
					{
						this.source = (BookmarkSource) Enum.Parse(typeof(BookmarkSource), reader.Value);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Bookmark, ex.Message, ex);
					}			
				}
				else if (reader.Name == "View")
				{
					view = reader.Value;
				}
				else if (reader.Name == "ViewScheme")
				{
					viewScheme = reader.Value;
				}	
				else if (reader.Name == "ReportReference")
				{
					reportReference = reader.Value;
				}
                
			}

            // Keep only the last two parts of a multi-level object view name
            if (objectView != "")
            {
                // Only the last two colon-separated segments are kept, so "A:B:C" becomes "B:C",
                // while "B:C" or a name with no colon stays as it is.
                AlfaStrArray views = new AlfaStrArray(objectView, ':');
                if (views.Count > 1)
                    objectView = views[views.Count - 2] + ":" + views[views.Count - 1];
            }

			// Empty Element has all been deserialized
			reader.MoveToElement();
			// MoveToElement brings the reader back from the last attribute so IsEmptyElement
			// describes the element itself. A self-closing bookmark has no children, and returning
			// here leaves contextInstances untouched.
			if (reader.IsEmptyElement)
				return;

			// Elements can be nested
			contextInstances.Clear();
            // The first EndElement met here ends the read, so each child reader must consume its
            // own element up to and including its end tag, or the bookmark read stops early.
            while (reader.Read())
			{
				switch (reader.NodeType)
				{
						// Find all Instances
					case XmlNodeType.Element:
						if (reader.Name == "AlfaInstance")
						{
							AlfaInstance alfaInst = new AlfaInstance();
							alfaInst.ReadXml(reader, ms, "ID");
							bool b = false;
							// Keeps only the first instance per class id, so a second AlfaInstance
							// of a class already in the list is read and then dropped.
							for (int j = 0; j < contextInstances.Count; j++)
								if (contextInstances[j].ClassId == alfaInst.Class.Id)
								{
									b = true;
									break;
								}
							if (!b)
								contextInstances.Add(alfaInst);
						}
						if (reader.Name == "LocalVar")
						{
							ReadLocalVar(reader);
						}
						if (reader.Name == "CntxValue")
						{
							ReadContextValue(reader);
						}
						if (reader.Name == "BookmarkContext")
						{
							BookmarkContext bkCnt = new BookmarkContext();
							bkCnt.ReadXml(reader);
							// Indexer assignment, so a repeated key replaces the earlier value
							// instead of throwing.
							this.contexts[bkCnt.Key] = bkCnt.Value;
						}
						break;
					case XmlNodeType.EndElement:			
						return;
				}
			}
		}

		/// <summary>
		/// Public so other readers can load a LocalVar element. It stores the pair only when both
		/// Key and Value are non-empty, and an existing key is overwritten.
		/// </summary>
		public void ReadLocalVar(XmlReader reader)
		{
			string key = "";
			string value = "";
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Key")
				{
					key = reader.Value;
				}
				else if (reader.Name == "Value")
				{
					value = reader.Value;
				}
			}
			if (key != "" && value != "")
			{
				localVars[key] = value;
			}

			// Empty Element has all been deserialized
			reader.MoveToElement();
			// Same pattern as the bookmark reader: a self-closing element is finished, otherwise
			// the reader skips ahead to the first end tag.
			if (reader.IsEmptyElement)
				return;

			// Elements can be nested
			while (reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.EndElement:			
						return;
				}
			}
		}


		/// <summary>
		/// Reads one CntxValue element into cntxValueHash. The Type attribute is parsed ignoring
		/// case, and a bad type stays Unknown.
		/// </summary>
		private void ReadContextValue(XmlReader reader)
		{
			string name = "";
            AlfaValueType type = AlfaValueType.Unknown;
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;
					case "Type":
						try
						{
							type = (AlfaValueType) Enum.Parse(typeof(AlfaValueType), reader.Value, true);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Bookmark, ex.Message, ex);
						}
						break;
				}
			}
			// Skipped when the name is empty, the type is unknown, or the name is already present.
			// The first value read for a name wins, and duplicates never reach Add, which could
			// otherwise throw on a repeated key.
			if (name != "" && type != AlfaValueType.Unknown && !cntxValueHash.ContainsKey(name))
			{
				// MakeValue builds a value object of the parsed type, which then reads its own
				// datum from the reader before being stored.
				AlfaValue val = AlfaValue.MakeValue(type);
				val.ReadXmlDatum(reader);
				cntxValueHash.Add(name, val);
			}

			// Empty Element has all been deserialized
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;

			// Elements can be nested
			while (reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.EndElement:			
						return;
				}
			}
		}

		/// <summary>
		///  Convert this object to an xml writer
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			// Most string attributes are written only when non-empty, which matches ReadXml
			// leaving them at their empty defaults. Version, Culture, Page, ObjectViewMode, Type,
			// Source, View and ViewScheme are always written.
			xmlWriter.WriteStartElement(XMLTAG);
			// Write the property / attributes
			if (!user.IsEmpty)
				xmlWriter.WriteAttributeString("User", user.ToString());
			if (profile != "")
				xmlWriter.WriteAttributeString("Profile", profile);
			if (caption != "")
				xmlWriter.WriteAttributeString("Caption", caption);
			if (Module != "")
				xmlWriter.WriteAttributeString("Module", module);
			if (function != "")
				xmlWriter.WriteAttributeString("Function", function);
			if (subFunction != "")
				xmlWriter.WriteAttributeString("SubFunction", subFunction);
			if (explorer != "")
				xmlWriter.WriteAttributeString("Explorer", explorer);
			if (objectView != "")
				xmlWriter.WriteAttributeString("ObjectView", objectView);
			if (cockpit != "")
				xmlWriter.WriteAttributeString("Cockpit", cockpit);
			if (objectViewEntry != "")
				xmlWriter.WriteAttributeString("ObjectViewEntry", objectViewEntry);
			if (baseRef != "")
				xmlWriter.WriteAttributeString("BaseReference", baseRef);
			if (path != "")
				xmlWriter.WriteAttributeString("Path", path);
			// A size of 0 is left out, and ReadXml then keeps the default 0, so the round trip
			// keeps the value.
			if (PreferredViewWidth != 0)
				xmlWriter.WriteAttributeString("PreferredViewWidth", XmlConvert.ToString(PreferredViewWidth));
			if (PreferredViewHeight != 0)
				xmlWriter.WriteAttributeString("PreferredViewHeight", XmlConvert.ToString(PreferredViewHeight));
			xmlWriter.WriteAttributeString("Version", version.ToString());
			if (currentView != "")
				xmlWriter.WriteAttributeString("CurrentView", currentView);
			if (viewBaseRef != "")
				xmlWriter.WriteAttributeString("ViewBaseReference", viewBaseRef);
			if (contextArgs != "")
				xmlWriter.WriteAttributeString("ContextArgs", contextArgs);
			xmlWriter.WriteAttributeString("Culture", XmlConvert.ToString(culture));
			xmlWriter.WriteAttributeString("Page", XmlConvert.ToString(page));
			// Enum.GetName gives the member name that ReadXml's Enum.Parse accepts back.
			xmlWriter.WriteAttributeString("ObjectViewMode", Enum.GetName(typeof(ObjectViewMode), objectViewMode));
			
			//newer
			xmlWriter.WriteAttributeString("Type", Enum.GetName(typeof(BookmarkType), this.bookmarkType));
			xmlWriter.WriteAttributeString("Source", Enum.GetName(typeof(BookmarkSource), this.source));
			xmlWriter.WriteAttributeString("View", this.view);
			xmlWriter.WriteAttributeString("ViewScheme", this.viewScheme);
			if (reportReference != "")
				xmlWriter.WriteAttributeString("ReportReference", reportReference);

			// Write Instances
			for (int i = 0; i < contextInstances.Count; i++)
			{
				AlfaInstance alfaInstance = (AlfaInstance) contextInstances[i];
				// Only the class's global properties are passed on, so each instance is written
				// with that property subset.
				AlfaStrArray str = alfaInstance.Class.GetGlobalPropertiesNames();
				alfaInstance.WriteXml(xmlWriter, str, true);
			}

			// Write Local Vars
			for (int i = 0; i < localVars.Count; i++)
			{
				xmlWriter.WriteStartElement("LocalVar");
				// Key and value are taken by the same index, so each pair stays together in the
				// output.
				xmlWriter.WriteAttributeString("Key", localVars.Keys[i]);
				xmlWriter.WriteAttributeString("Value", (string) localVars[i]);
				xmlWriter.WriteEndElement();
			}

			if (cntxValueHash.Count > 0)
			{
				IDictionaryEnumerator enumerator = cntxValueHash.GetEnumerator();
				while (enumerator.MoveNext())
				{
					xmlWriter.WriteStartElement("CntxValue");
					xmlWriter.WriteAttributeString("Name", (string)enumerator.Key);
					AlfaValue obj = (AlfaValue) enumerator.Value;
					// A null entry still gets a CntxValue element with its Name but no Type. On
					// reading, a missing Type stays Unknown and the entry is skipped.
					if (obj != null)
					{
						xmlWriter.WriteAttributeString("Type", Enum.GetName(typeof(AlfaValueType), obj.Type));
						obj.WriteXmlDatum(xmlWriter);
					}
					xmlWriter.WriteEndElement();
				}
			}

			if (contexts.Count > 0)
			{
				IDictionaryEnumerator enumerator = contexts.GetEnumerator();
				while (enumerator.MoveNext())
				{
					// Each Key/Value pair of contexts is wrapped in a BookmarkContext so it is
					// written in the same form that ReadXml parses back.
					BookmarkContext bkCnt = new BookmarkContext((string)enumerator.Key, (string)enumerator.Value);
					bkCnt.WriteXml(xmlWriter);
				}
			}

			// Write Closing Tag
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Writes using XmlWriter to a var, not a file
		/// </summary>
		public string WriteXml()
		{
			// The writer is flushed before Position is reset to 0, because unflushed output would
			// not be in the stream when the reader runs.
			MemoryStream ms = new MemoryStream();
			AlfaXmlWriter writer = new AlfaXmlWriter(ms, Encoding.UTF8);
			this.WriteXml(writer);
			writer.Flush();
			ms.Position = 0;
			StreamReader sr = new StreamReader(ms, Encoding.UTF8);
			string outStr = sr.ReadToEnd();
			sr.Close();
			writer.Close();
			return outStr;
		}

		/// <summary>
		/// Converts an older bookmark to version 5. The steps run in order, and later view matches
		/// overwrite earlier ones: if objectView is "ObjectView:X" and currentView is
		/// "GraphicView:Y", the result is GraphicView with view "Y".
		/// </summary>
		public void UpgradeBookmarkTo50(AlfaModelSource aMS)
		{
			this.version = 5;

			AlfaReference baseRef = new AlfaReference(this.baseRef);
			// With no base reference and a path like "ALFA_PATH:a|b|c", the last folder segment
			// "c" becomes the base reference.
			if (baseRef.IsEmpty && this.path.StartsWith("ALFA_PATH:"))
			{
				AlfaStrArray foldersPath = new AlfaStrArray(this.path.Replace("ALFA_PATH:", ""), '|');
				if (foldersPath.Count > 0)
				{
					baseRef = new AlfaReference(foldersPath[foldersPath.Count - 1]);
					this.baseRef = baseRef.ToString();
				}
			}
			if (this.viewBaseRef != "")
			{
				AlfaReference vBaseRef = new AlfaReference(this.viewBaseRef);
				if (!vBaseRef.IsEmpty)
				{
					AlfaClass vBaseClass = aMS.FindClassById(vBaseRef.ClassId);
					// A view base that is an ALFA_REPORT instance makes this a Report bookmark and
					// returns at once, skipping all later view detection. Any other valid view
					// base replaces baseRef.
					if (vBaseClass != null && vBaseClass.Name == "ALFA_REPORT")
					{
						bookmarkType = AlfaCore.BookmarkType.Report;
						reportReference = vBaseRef.ToString();
						return;
					}
					else
					{
						this.baseRef = vBaseRef.ToString();
					}
				}
			}
			if (this.objectView != "")
			{
				if (this.objectView.StartsWith("ObjectView:"))
				{
					view = this.objectView.Replace("ObjectView:", "");
					bookmarkType = AlfaCore.BookmarkType.ObjectView;
				}
				if (this.objectView.StartsWith("GraphicView:"))
				{
					view = this.objectView.Replace("GraphicView:", "");
					bookmarkType = AlfaCore.BookmarkType.GraphicView;
				}
			}
			if (this.objectViewEntry != "" && this.objectViewEntry.StartsWith("GraphicView:"))
			{
				view = this.objectViewEntry.Replace("GraphicView:", "");
				bookmarkType = AlfaCore.BookmarkType.GraphicView;
			}
			if (this.currentView != "" && this.currentView.StartsWith("GraphicView:"))
			{
				view = this.currentView.Replace("GraphicView:", "");
				bookmarkType = AlfaCore.BookmarkType.GraphicView;
			}
			// Only used when no earlier step (or the stored Type) set a type. The subFunction is
			// checked first as a graphic view definition, then as an explorer definition.
			if (bookmarkType == BookmarkType.Unknown && this.subFunction != "")
			{
				if (aMS.ViewManager.GetGraphicViewDef(this.subFunction) != null)
				{
					bookmarkType = AlfaCore.BookmarkType.GraphicView;
					view = this.subFunction;
				}
				else if (aMS.ViewManager.GetExplorerDef(this.subFunction) != null)
				{
					bookmarkType = AlfaCore.BookmarkType.Explorer;
					explorer = this.subFunction;
				}
			}
		}
		
		/// <summary>
		/// Optimized way to get config name without creating all the instances for the context bookmark
		/// </summary>
		public static string GetViewConfigName(AlfaModelSource ms, AlfaReference bmkRef)
		{
			// Stays empty when the bookmark has no VIEW_CONFIG reference or the referenced
			// instance cannot be found.
			string retval = "";
			AlfaContext cntx = new AlfaContext(ms);
			// Reads the one reference property straight from the bookmark reference instead of
			// building a bookmark and its context instances.
			AlfaReference cfgRef = cntx.GetRefValue(bmkRef, ConfigPropName);
			if (!cfgRef.IsEmpty)
			{
				AlfaInstance cfgInst = ms.GetInstance(cfgRef);
				if (cfgInst != null)
					retval = cntx.GetStrValue(cfgRef, "CONFIG_NAME");
			}
			return retval;
		}


		///////////////////////// private ////////////////////////////////////////

		// constants
		public static string BookmarkClass = "ALFA_SHORTCUT";
		/// <summary>
		/// Class and folder names shared with bookmark callers; they are public static fields, not
		/// constants, so they can be reassigned at run time.
		/// </summary>
		public static string BookmarkClass_Editor = "BMK_Editor";
		public static string FolderClass = "ALFA_SHORTCUT_FOLDER";
		public static string FolderClass_Editor = "ALFA_SHORTCUT_FOLDER_Editor";
		public static string BMK_Administration = "BMK_Administration";
		public static string CreateNewSubFolder = "CreateNewSubFolder";
		public static string FavoritesFolder_SharedByMe = "FavoritesFolder_SharedByMe";
		public static string FavoritesFolder_SharedByOthers = "FavoritesFolder_SharedByOthers";
		public static string Bookmark_SharedByMe = "Bookmark_SharedByMe";
		public static string Bookmark_SharedByOthers = "Bookmark_SharedByOthers";
		/// <summary>
		/// Name of the reference property that GetViewConfigName reads from a bookmark instance.
		/// </summary>
		public static string ConfigPropName = "VIEW_CONFIG";
		public static string Bookmark_BriritorPublicFolder = "PublicFavorites";

		// members - Must be Private in order to use Properties
		private AlfaReference bmRef = AlfaReference.Empty;
		private string guid = "";
		private string caption = "";
		private string name = "";
		private AlfaReference user = AlfaReference.Empty;
		private string profile = "";
		private string module = "";
		private string function = "";
		private string subFunction = "";
		private string explorer = "";
		private string objectView = "";
		private string objectViewEntry = "";
		private string cockpit = "";
		private string baseRef = ""; //For Explorers and object views, RID is the whole reference. For Explorers still in deprecated format, RID is derived from the subFunction.		
		private string path = "";
		private bool bPropogateDown = true;
		private bool bValid = true;
		private AlfaInstArray contextInstances = new AlfaInstArray();
		private string contextArgs = "";
		/// <summary>
		/// Default version for a new bookmark; UpgradeBookmarkTo50 sets it to 5.
		/// </summary>
		private int version = 2;
		private AlfaLocalVars localVars = new AlfaLocalVars();
		private string currentView = ""; // scheme specific view def reference (e.g. Graph Def Reference, OV Reference)
		private string viewBaseRef = "";
		private string comments = "";
		private string noAutoTranslateName = ""; // BMKNoAutoTranslateName in LDAP
		private string noAutoTranslateDesc = ""; // BMKNoAutoTranslateDesc in LDAP
		private AlfaHashTable cntxValueHash= new AlfaHashTable();
		private int culture = AlfaMultiCultureManager.Invariant;
		private BookmarkSource source = BookmarkSource.Application;
		private string view = "";
		private string viewScheme = "";
		private string reportReference = "";
		private string createCaption = "";
		private AlfaReference folderRef = AlfaReference.Empty;
		private DateTime creationDate = DateTime.MinValue;
		/// <summary>
		/// Public field alongside the read-only Contexts property, so code can also reach the table
		/// directly.
		/// </summary>
		public Hashtable contexts = new Hashtable();
		private string accessType = "";
		private string userType = "";
		private string userName = "";
		private string bookmarkUrl = "";
		private string viewCaption = "";
		private string baseClassName = "";
		/// <summary>
		/// -1 marks "no page", which PageSet checks.
		/// </summary>
		private int page = -1;
		private string translations = "";
	}

	/// <summary>
	/// Summary description for AppBookmarkArray.
	/// </summary>
	public class AppBookMarkArray : AlfaObjectArray
	{
		public AppBookMarkArray() : base(4){}
		public AppBookMarkArray(int aSize) : base(aSize){}

		/// <summary>
		/// Typed indexer over the base array; reading an element that is not an AppBookMark throws
		/// InvalidCastException.
		/// </summary>
		public AppBookMark this[int index]
		{
			get { return (AppBookMark) base[index]; }
			set { base[index] = value; }
		}
	}

	/// <summary>
	/// AlfaLocalVars is a NameValueCollection of Properties used in the envelope AlfaLocalVar
	/// </summary>
	public class AlfaLocalVars: NameValueCollection
	{
		public AlfaLocalVars()
		{}

		/// <summary>
		/// Replaces this collection's contents with the given collection's entries, in the same
		/// index order.
		/// </summary>
		public void Set(AlfaLocalVars aCollection)
		{
			Clear();
			for (int i = 0; i < aCollection.Count; i++)
				Add(aCollection.Keys[i], aCollection[i]);
		}

		/// <summary>
		/// Parses "a=1&amp;b=2" into a=1 and b=2. Pieces that do not split into exactly two parts,
		/// such as "c" or "d=1=2", are skipped. A repeated key keeps its last value because the
		/// indexer replaces it.
		/// </summary>
		public void SetFromString(string aStr)
		{
			Clear();
			AlfaStrArray vars = new AlfaStrArray(aStr, '&');
			for (int i = 0; i < vars.Count; i++)
			{
				AlfaStrArray vals = new AlfaStrArray(vars[i], '=');
				if (vals.Count == 2)
				{
					this[vals[0]] = vals[1];
				}
			}
		}

		/// <summary>
		/// Joins pairs as key, aDel2, value, with aDel1 between pairs. ToString("&amp;", "=") gives
		/// "a=1&amp;b=2", which SetFromString reads back when no key or value contains a delimiter.
		/// </summary>
		public string ToString(string aDel1, string aDel2)
		{
			string buffer = "";
			for (int i = 0; i < this.Count; i++)
			{
				if (buffer != "")
					buffer += aDel1;
				buffer += this.GetKey(i) + aDel2 + this[i];
			}

			return buffer;
		}
	}
}
