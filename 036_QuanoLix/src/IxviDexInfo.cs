using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;


namespace QuanoLix
{
	/// <summary>
	/// Technical record of a repository object. The same fields go out as XML, JSON or binary, and
	/// each format has its own rules for what is written and how names are hidden.
	/// </summary>
	[Serializable]
	public class IxviDexInfo : IAlfaXmlSerializable, IAlfaJsonSerializable
	{
		public	const	string	XMLTAG		=	"IxviDexInfo";
		[JsonIgnore]
		public string XmlElementTag
		{
			get
			{ return (XMLTAG);}
		}

		private	bool			bWarning	=	false;
		/// <summary>
		/// Both dates default to today at midnight, so a fresh record counts as created and updated
		/// today, and ChangeTechInfo on it does nothing until the date changes.
		/// </summary>
		private	DateTime		techCreationDate = DateTime.Today;
		private	DateTime		techLastUpdate	=	DateTime.Today;
		private	string			techVersion		=	"1.0";
		private	string			techCreator		= "Briritor";
		private	string			techAuthor		=	"Briritor";
		private	string			techNotes		=	"";
		private	AlfaStrArray	tags			=	new AlfaStrArray();
		private AlfaStrArray    workspaces      =   new AlfaStrArray();
		private string			systemTag		=	"";
		/// <summary>
		/// Fallback user name when the calling thread has no TORLAFEN_CURRENT_USER slot value. It
		/// is static, so it is shared by all threads and instances.
		/// </summary>
		public	static	string	CurrentUser		=	"Briritor";

		public string  Configuration { get; set; } = "";
        public bool    bIncludeWorkspace { get; set; } = true;
		[JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public bool AllowUpdateWorkspaces { get; set; } = true;
		public IxviDexInfo()
		{
			SupportWorkspaces = true;
			SupportTags = true;
		}

		public IxviDexInfo(bool bSupportWorkspaces, bool bSupportTags = true)
		{
			SupportWorkspaces = bSupportWorkspaces;
			SupportTags = bSupportTags;
		}

		/// <summary>
		/// initializes instance from a source
		/// </summary>
		/// <param name="srcInfo">source object to read from</param>
		public IxviDexInfo(IxviDexInfo srcInfo)
		{
			// Copy goes through the XML form, so only what WriteXml writes and ReadXml reads is
			// carried over. SupportTags and SupportWorkspaces are XmlIgnore and must be copied by
			// hand after it.
			XmlSerializableUtils.Copy(srcInfo, XMLTAG, this);
			SupportTags = srcInfo.SupportTags;
			SupportWorkspaces = srcInfo.SupportWorkspaces;
		}

		public	bool	Warning
		{
			get
			{ return(bWarning); }
			set
			{ bWarning	=	value; }
		}
		public	DateTime	TechCreationDate
		{
			get
			{ return(techCreationDate); }
			set
			{ techCreationDate	=	value; }
		}
		public	DateTime	TechLastUpdate
		{
			get
			{ return(techLastUpdate); }
			set
			{ techLastUpdate	=	value; }
		}
		public	string	TechVersion
		{
			get
			{ return(techVersion); }
			set
			{ techVersion	=	value; }
		}

		/// <summary>
		/// Propert of the initial creator of the object in Noah. Setter is for DB read/write so that user names could be anonymized.
		/// Please NEVER use setter to change user names after initial creation but use <see cref="ChangeTechInfoAsCreated(bool)"/>.
		/// </summary>
		public	string	TechCreator
		{
			get
			{ return(techCreator); }
			set
			{ techCreator	=	value; }
		}

		/// <summary>
		/// Propert of the updator of the object in Noah. Setter is for DB read/write so that user names could be anonymized.
		/// Please NEVER use setter to change user names after initial creation. See <see cref="TechCreator"/>
		/// </summary>
		public	string	TechAuthor
		{
			get
			{ return(techAuthor); }
			set
			{ techAuthor	=	value; }
		}
		public	string	TechNotes
		{
			get
			{ return(techNotes); }
			set
			{ techNotes	=	value; }
		}
		public	AlfaStrArray	Tags
		{
			get
			{ return(tags); }
			set
			{ tags	=	value; }
		}
		public	string	SystemTag
		{
			get
			{ return(systemTag); }
			set
			{ systemTag	=	value; }
		}

		[JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public bool SupportTags { get; private set; }

		[JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public bool SupportWorkspaces { get; private set;}

		public AlfaStrArray Workspaces
		{
			get { return (workspaces); }
			set { workspaces = value; }
		}

		/// <summary>
		/// is set during version update to determine some matches.
		/// Never ever use the setter to do jobs.
		/// do not need to be serialized
		/// </summary>
		public bool? IsMatchWorkspaces { get; set; }

		/// <summary>
		/// changes info in a definite way (should be used
		/// by the administrator in definite conditions)
		/// </summary>
		public	void	ChangeTechInfo()
		{
			// At most one update per calendar day. A second change on the same day keeps the
			// earlier author and does not add the current tag or workspaces again.
			if(techLastUpdate == DateTime.Today)
				return;

			techLastUpdate	=	DateTime.Today;
			SetAuthor();
			AddExtensionOrTag();
		}

		/// <summary>
		/// Use for renaming of objects from the tables etc. That will update TechCreator, TechAuthor as well as <see cref="TechLastUpdate"/> and <see cref="TechCreationDate"/>.
		/// Prefer this instead of setting property <see cref="TechCreator"/> directly (that setter should be used for DB reads/writes only, not wanting to anonymize names.)
		/// Use ONLY when FIRST crearing an object, NOT WHEN CHANGE IN PLACE.
		/// </summary>
		/// <param name="bClearWorkSpaces"></param>
		public void ChangeTechInfoAsCreated(bool bClearWorkSpaces = false)
		{
			// Creation and update dates are reset together, so a re-created object never shows an
			// update older than its creation.
			techCreationDate = DateTime.Today;
			techLastUpdate = DateTime.Today;
            if (bClearWorkSpaces)
            {
                workspaces.Clear();
            }
			SetCreator();
			SetAuthor(); 
			AddExtensionOrTag();
		}

		/// <summary>
		/// sets creator from current data.
		/// </summary>
		private void SetCreator()
		{
			techCreator = GetUser();
		}

		/// <summary>
		/// sets author from current data.
		/// </summary>
		private void SetAuthor()
		{
			techAuthor = GetUser();
		}

		/// <summary>
		/// Computes current username from thread or from <see cref="CurrentUser"/>.
		/// </summary>
		/// <returns>current global username</returns>
		private string GetUser()
		{
			// The per-thread user wins over CurrentUser, so concurrent requests on different
			// threads can stamp different authors. A blank or whitespace slot value falls through
			// to CurrentUser.
			string name = (string) Thread.GetData(Thread.GetNamedDataSlot("ALFA_CURRENT_USER"));

			if (!string.IsNullOrWhiteSpace(name))
				return name;

			return CurrentUser;
		}

		/// <summary>
		/// Adds current tag and current managed workspace to lists of tags / workspaces, depending
		/// on what is being managed.
		/// </summary>
		private void AddExtensionOrTag()
		{
			// guard against adding "" if nothing is known
			if (SupportTags)
			{
				var tag = CurrentTag;

				// The blank check stops an empty tag from being stored when no tag is set on this
				// thread. The Contains check keeps the list free of duplicates.
				if (!string.IsNullOrWhiteSpace(tag) && !Tags.Contains(tag))
					Tags.Add(tag);
			}


			if (SupportWorkspaces)
			{
				if (AllowUpdateWorkspaces)
				{
					var workspaceArray = CurrentWorkspaces_DesignTime;

                    if (workspaceArray != null && workspaceArray.Count > 0)
					    Workspaces.Adjoin(workspaceArray); 
				}
				else
				{
					// Suppressing the workspace update is a one-shot: the flag switches back on
					// here, so only the next ChangeTechInfo or ChangeTechInfoAsCreated call skips
					// workspaces.
					AllowUpdateWorkspaces = true;
				}
			}
		}

		private string GetCheckAnonymizedName(string aUserName)
		{
			// Without an anonymization manager on this thread, the name is written unchanged.
			IAlfaAnonymizationManager am = Thread.GetData(Thread.GetNamedDataSlot("Anonymization")) as IAlfaAnonymizationManager;

			if (am != null)
				aUserName = am.GetAnonymizedUserName(aUserName);

			return aUserName;
		}

		public void Set(IxviDexInfo anInfo)
		{
			XmlSerializableUtils.Copy(anInfo, XMLTAG, this);
			SupportTags = anInfo.SupportTags;
			SupportWorkspaces = anInfo.SupportWorkspaces;
		}

		/// <summary>
		/// Updates the Information if the information is not current.
		/// </summary>
		/// <param name="anInfo"></param>
		public void SetFromLatest(IxviDexInfo anInfo)
		{
			// Only a strictly newer update date is taken. On equal dates this instance keeps its
			// own author, version and notes. Creator, tags and workspaces are never taken from the
			// other record.
			if (anInfo.techLastUpdate > techLastUpdate)
			{
				techLastUpdate		=	anInfo.techLastUpdate;
				techAuthor			=	anInfo.techAuthor;
				techVersion			=	anInfo.techVersion;
				techNotes			=	anInfo.techNotes;
			}
		}

		public static string CurrentTag
		{
			get 
			{
				return (string)Thread.GetData(Thread.GetNamedDataSlot("ALFA_CURRENT_Tag"));
			}
			set
			{
				Thread.SetData(Thread.GetNamedDataSlot("ALFA_CURRENT_Tag"), value);
			}
		}

		public static AlfaStrArray CurrentWorkspaces_DesignTime
		{
			get
			{ return (Thread.GetData(Thread.GetNamedDataSlot("ALFA_CURRENT_WORKSPACE")) as AlfaStrArray); }
			set { Thread.SetData(Thread.GetNamedDataSlot("ALFA_CURRENT_WORKSPACE"), value);}
		}

		public override string ToString()
		{
			return "Updated: " + techLastUpdate.ToShortDateString() + " by " + techAuthor;
		}

		#region IXmlSerializable Members

		public void ReadXml(XmlReader reader)
		{
			// The arrays are cleared first, but GetStringArray below replaces both instances.
			// Anyone holding the old Tags or Workspaces array keeps a list that is now empty and
			// detached.
			tags.Clear();
			workspaces.Clear();

			techCreationDate	= XmlSerializableUtils.GetDateTime(reader, "TechCreationDate");
			techLastUpdate		= XmlSerializableUtils.GetDateTime(reader, "TechLastUpdate");

			techVersion			= XmlSerializableUtils.GetString(reader, "TechVersion");
			techAuthor			= XmlSerializableUtils.GetString(reader, "TechAuthor");
			techCreator			= XmlSerializableUtils.GetString(reader, "TechCreator");
			techNotes			= XmlSerializableUtils.GetString(reader, "TechNotes");
			bWarning			= XmlSerializableUtils.GetBoolean(reader, "Warning", false);
			tags               = XmlSerializableUtils.GetStringArray(reader, "Tags", ',');
			workspaces         = XmlSerializableUtils.GetStringArray(reader, "Workspaces", ',');
            // Duplicates must go before the rename below, or a second copy of the old name would
            // survive the single Remove.
            workspaces.RemoveDuplications(); // we sometimes inherit duplications from the parent workspaces

            // This one workspace name is renamed on read, so older files load with the new
            // identifier. WriteXml always writes the new name.
            if (workspaces.Contains("IT Transformation Server - Accelerator"))
			{
				workspaces.Remove("IT Transformation Server - Accelerator");
				Workspaces.Add("WSP_2");
			}



			systemTag			= XmlSerializableUtils.GetString(reader, "SystemTag");
			Configuration       = XmlSerializableUtils.GetString(reader, "Configuration");

			// Records without a creator take the author instead, so TechCreator is never blank
			// after reading if an author is present.
			if (string.IsNullOrWhiteSpace(techCreator))
				techCreator = techAuthor;

			reader.MoveToElement();
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			
			// RoundtripKind keeps the DateTime Kind, so local, UTC and unspecified dates read back
			// the same way.
			xmlWriter.WriteAttributeString("TechCreationDate",	XmlConvert.ToString(this.techCreationDate, XmlDateTimeSerializationMode.RoundtripKind));
			xmlWriter.WriteAttributeString("TechLastUpdate",	XmlConvert.ToString(this.techLastUpdate, XmlDateTimeSerializationMode.RoundtripKind));

			xmlWriter.WriteAttributeString("TechVersion",		this.techVersion);
			// Author and creator are anonymized only in the written output. The in-memory fields
			// keep the real names.
			xmlWriter.WriteAttributeString("TechAuthor",		GetCheckAnonymizedName(this.techAuthor));
			xmlWriter.WriteAttributeString("TechCreator",		GetCheckAnonymizedName(this.techCreator));
			xmlWriter.WriteAttributeString("TechNotes",			this.techNotes);

			// Warning is written only when true. ReadXml defaults a missing attribute to false, so
			// both cases read back the same.
			if(this.bWarning)
				xmlWriter.WriteAttributeString("Warning",		XmlConvert.ToString(this.bWarning));

			if (tags.Count > 0)
			{
				xmlWriter.WriteAttributeString("Tags",			this.tags.ToCommaString());
			}

			// Setting bIncludeWorkspace to false leaves the Workspaces attribute out, and reading
			// that XML back gives an empty workspace list.
			if (workspaces.Count > 0 && bIncludeWorkspace)
			{
				xmlWriter.WriteAttributeString("Workspaces", this.workspaces.ToCommaString());
			}


            xmlWriter.WriteAttributeString("SystemTag", this.systemTag);
			xmlWriter.WriteAttributeString("Configuration", Configuration);
			xmlWriter.WriteEndElement();
		}
		#endregion

		public void PutIntoStream(BinaryWriter aWriter)
		{
			aWriter.Write(techCreationDate.Ticks);
			aWriter.Write(techLastUpdate.Ticks);
			aWriter.Write(techVersion);
			
			// The local names are swapped: "creator" holds the author and "writer" holds the
			// creator. The write order that follows is creator first, then author, which is the
			// order GetFromStream reads.
			string creator = techAuthor;
			creator = GetCheckAnonymizedName(creator);
			
			string writer = techCreator;
			writer = GetCheckAnonymizedName(writer);
			
			aWriter.Write(writer);
			aWriter.Write(creator);
			
			aWriter.Write(techNotes);

			// The field order here must match the read order in GetFromStream for the current
			// TorlafenDBVersion. Inserting or reordering a field breaks every stream written
			// before.
			aWriter.Write(tags.ToCommaString());
			aWriter.Write(systemTag);
			aWriter.Write(Configuration);
			aWriter.Write(workspaces.ToCommaString());
		}

		public void GetFromStream(BinaryReader aReader)
		{
			try
			{
				// A bad tick value is only logged, and the default date stays. A stream that ends
				// early is also only logged here, but it fails on the next ReadString.
				techCreationDate = new DateTime(aReader.ReadInt64());
			}
			catch (Exception exc)
			{
				LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc, false);
			}

			try
			{
				techLastUpdate	= new DateTime(aReader.ReadInt64());
			}
			catch (Exception exc)
			{
				LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc, false);
			}

			techVersion		= aReader.ReadString();	// techVersion;

			// Each version check matches the layout of the database that wrote the stream. Streams
			// from older versions lack these fields, and reading them anyway would shift every
			// later field.
			if (AlfaDBVersion.Version > 9120001)
			{
				techCreator = aReader.ReadString();
			}

			techAuthor		= aReader.ReadString();	// techAuthor;
			techNotes		= aReader.ReadString();	// techNotes;
		
			if (AlfaDBVersion.Version > 529)
			{
				tags.Clear();
				
				var tagsread = aReader.ReadString();
				tags = new AlfaStrArray(tagsread, ',');
			}

			if (AlfaDBVersion.Version > 603)
			{
				systemTag = aReader.ReadString();
			}

			// Fields that older layouts stored but that are no longer kept are read and thrown
			// away to keep the stream position aligned. Their version ranges must stay exactly as
			// they are.
			if ((AlfaDBVersion.Version > 980004) && (AlfaDBVersion.Version <= 11070003))
			{
				aReader.ReadString();
			}

			if (AlfaDBVersion.Version >= 10060003)
			{
				Configuration = aReader.ReadString();
			}

			if ((AlfaDBVersion.Version >= 10060010) && (AlfaDBVersion.Version <= 11070001))
			{
				aReader.ReadString();
			}

			if ((AlfaDBVersion.Version >= 10060015) && (AlfaDBVersion.Version <= 11070001))
			{
				aReader.ReadString();
			}

			try
			{
				// The try around the discarded Int64 only logs a failure. The reader may then sit
				// at an unknown position for the workspace read that follows.
				if ((AlfaDBVersion.Version >= 10070002) && (AlfaDBVersion.Version <= 11070001))
				{
					aReader.ReadInt64();
				}
			}
			catch(Exception exc)
			{
				LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc, false);
			}

			if (AlfaDBVersion.Version >= 11060000)
			{
				workspaces.Clear();
				var wrkspcs = aReader.ReadString();
				workspaces = new AlfaStrArray(wrkspcs, ',');
			}
		}


		#region JSON part
		/// <summary>
		/// Wrire all data to JSON presentation
		/// </summary>
		/// <param name="aWriter">JSON writer</param>
		public void WriteJson(AlfaJsonWriter aWriter)
		{
			aWriter.WriteStartObject();
			aWriter.WriteProperty("TechCreationDate", techCreationDate);
			aWriter.WriteProperty("TechLastUpdate", techLastUpdate);
			aWriter.WriteProperty("TechVersion", techVersion);
			aWriter.WriteProperty("TechCreator", techCreator);
			aWriter.WriteProperty("TechAuthor", techAuthor);
			aWriter.WriteProperty("TechNotes", techNotes);
			aWriter.WriteProperty("Warning", bWarning);
			aWriter.WriteProperty("Tags", tags);
			aWriter.WriteProperty("Workspaces", workspaces);
			// The system tag and configuration go out only in full exports. The "systemTag" key
			// starts with a lower-case letter, unlike the other keys.
			if (aWriter.Content == MMContent.All)
			{
				aWriter.WriteProperty("systemTag", systemTag);
				aWriter.WriteProperty("Configuration", Configuration);
			}
			aWriter.WriteEndObject();
		}

		/// <summary>
		/// Read necessary data from JSON
		/// </summary>
		/// <param name="aReader"></param>
		public void ReadJson(AlfaJsonReader aReader)
		{
			// Only the creation date is read back. Every other property written by WriteJson is
			// skipped, so a JSON round trip loses author, version, tags and workspaces.
			while (aReader.Read())
			{
				if (aReader.TokenType == Newtonsoft.Json.JsonToken.PropertyName)
				{
					// Key matching is case-insensitive through ToUpper. A date token that is null
					// leaves the current creation date unchanged.
					if (aReader.Value.ToString().ToUpper() == "TECHCREATIONDATE")
					{
						var result = aReader.ReadAsDateTime();
						if (result.HasValue)
							TechCreationDate = result.Value;
					}
					continue;
				}
				// Check end of object - read all child properties
				if (aReader.TokenType == Newtonsoft.Json.JsonToken.EndObject)
				{
					break;
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Filter over technical records. A string field set to "" or whitespace, and a date field left
	/// at DateTime.MinValue, both mean "no condition".
	/// </summary>
	public class IxviDexInfoFilter : IAlfaXmlSerializable
	{
		public	const	string	XMLTAG	=	"IxviDexInfoFilter";
		[JsonIgnore]
		public string XmlElementTag
		{
			get
			{ return (XMLTAG);}
		}

		/// <summary>
		/// Creator is JsonIgnore and is never written by WriteXml, though ReadXml accepts a
		/// "Creator" attribute. The creator condition is therefore lost on save.
		/// </summary>
		[JsonIgnore]
		public string Creator
		{
			get
			{ return (creator); }
			set
			{ creator = value; }
		}
		public string Author
		{
			get
			{ return (author); }
			set
			{ author = value; }
		}
		public string Version
		{
			get
			{ return (version); }
			set
			{ version = value; }
		}
		public DateTime CreatedBefore
		{
			get
			{ return (createdBefore); }
			set
			{ createdBefore = value; }
		}
		[JsonIgnore]
		public DateTime CreatedAfter
		{
			get
			{ return (createdAfter); }
			set
			{ createdAfter = value; }
		}
		public DateTime UpdatedAfter
		{
			get
			{ return (updatedAfter); }
			set
			{ updatedAfter = value; }
		}
		public DateTime UpdatedBefore
		{
			get
			{ return (updatedBefore); }
			set
			{ updatedBefore = value; }
		}
		public string Notes
		{
			get
			{ return (notes); }
			set
			{ notes = value; }
		}
		public string Name
		{
			get
			{ return (name); }
			set
			{ name = value; }
		}
		public AlfaStrArray Tags
		{
			get
			{ return (tags); }
			set
			{ tags = value; }
		}
		public AlfaStrArray Extensions { get; set; } = new AlfaStrArray();
		public AlfaStrArray Workspaces { get; set; } = new AlfaStrArray();

		[JsonIgnore]
		public string Configuration { get; set; } = "";
		[JsonIgnore]
		public string SystemTag { get; set; } = "";
		[JsonIgnore]
		public string Survey { get; set; } = "";
		[JsonIgnore]
		public bool FullIfEmpty { get; set; } = true;
		public bool UnsavedChanges
		{
			get
			{ return bUnsavedChanges; }
			set
			{ bUnsavedChanges = value; }
		}
		public string ObjectType { get; set; } = "";
		public string ObjectName { get; set; } = "";

		private	string			creator			=	"";
		private	string			author			=	"";
		private	string			version			=	"";
		private	DateTime		createdBefore	=	DateTime.MinValue;
		private	DateTime		createdAfter	=	DateTime.MinValue;
		private	DateTime		updatedAfter	=	DateTime.MinValue;
		private	DateTime		updatedBefore	=	DateTime.MinValue;
		private	string			notes			=	"";
		private	string			name			=	"";
		private	AlfaStrArray	tags			=	new AlfaStrArray();
		private bool bUnsavedChanges			= false;

		public IxviDexInfoFilter()
		{
		}

		/// <summary>
		/// Each read returns a new instance, so changing it does not affect later reads.
		/// </summary>
		[JsonIgnore]
		public static IxviDexInfoFilter Empty => new IxviDexInfoFilter();

		/// <summary>
		/// Clears the filter.
		/// </summary>
		public void	Clear()
		{
			this.creator		=	"";
			this.author			=	"";
			this.version		=	"";
			this.createdAfter	=	DateTime.MinValue;
			this.createdBefore	=	DateTime.MinValue;
			this.updatedAfter	=	DateTime.MinValue;
			this.updatedBefore	=	DateTime.MinValue;
			this.notes			=	"";
			this.name			=	"";
			this.SystemTag		=	"";
			this.Survey			=	"";
			this.tags.Clear();
			this.bUnsavedChanges = false;
			this.Extensions.Clear();
			this.Workspaces.Clear();
			Configuration       = "";
			FullIfEmpty = true;
		}

		[JsonIgnore]
		public bool IsEmpty
		{
			get
			{
				// Any non-null value set on Extensions, Survey, ObjectType or ObjectName makes the
				// filter non-empty, even though Check never tests those fields. FullIfEmpty set to
				// false also counts as non-empty.
				return
					this.creator.Equals("")					&&
					this.author.Equals("")					&&
					this.version.Equals("")					&&
					this.createdAfter	==	DateTime.MinValue	&&
					this.createdBefore	==	DateTime.MinValue	&&
					this.updatedAfter	==	DateTime.MinValue	&&
					this.updatedBefore	==	DateTime.MinValue	&&
					this.notes.Equals("")					&&
					this.name.Equals("")					&&
					this.tags.Count == 0					&&
					this.Extensions.Count == 0				&&
					this.Workspaces.Count == 0				&&
					string.IsNullOrWhiteSpace(Configuration) &&
					this.SystemTag.Equals("")				&&
					this.Survey.Equals("")					&&
					this.bUnsavedChanges == false			&&
					string.IsNullOrWhiteSpace(ObjectType)	&&
					string.IsNullOrWhiteSpace(ObjectName)	&&
					FullIfEmpty;
			}
		}

		/// <summary>
		/// Checks whether the original string matches the search pattern information.
		/// </summary>
		/// <example>
		/// If the searchPattern is *test* and the anOrig = "This is my test string",
		/// the function returns true.
		/// </example>
		/// <param name="anOrig">Original string.</param>
		/// <param name="searchPattern">Pattern to check with.</param>
		/// <returns>Flag, whether the original string corresponds to the pattern.</returns>
		public	static	bool	CheckString(string anOrig, string searchPattern)
		{
			// Trim is called without a null check, so a null pattern throws. A pattern that is
			// empty or blank matches everything.
			searchPattern = searchPattern.Trim();

			if (string.IsNullOrEmpty(searchPattern)) 
				return true;

			bool bRegEx			=	false;
			bool bWholeWordsOnly =	false;
			
			searchPattern = Utils.ConvertToRegExPattern(searchPattern, bWholeWordsOnly);

			Regex	regPattern	=	null;

			try
			{
				if (!bRegEx)
				{
					// Matching ignores case. A pattern that cannot become a regex is logged and
					// counts as no match, which rejects the object.
					regPattern = new Regex(searchPattern, RegexOptions.IgnoreCase);
				}
				else
				{
					regPattern = new Regex(searchPattern);
				}
				// IsMatch throws on a null input, and that lands in the catch, so a null field
				// fails any non-empty pattern.
				return(regPattern.IsMatch(anOrig));
			}
			catch(Exception exc)
			{
				LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc, false);
			}
			return false;
		}

		/// <summary>
		/// Returns, whether the technical information object and name satisfies the filter conditions.
		/// </summary>
		/// <param name="objTechInfo">Technical information object to check.</param>
		/// <param name="objName">Object name to check.</param>
		/// <returns>Flag, whether the information object/object name satisfies the filter.</returns>
		public bool Check(IxviDexInfo objTechInfo, string objName)
		{
			if(!CheckString(objName, this.name))
				return false;

			if(!CheckString(objTechInfo.TechCreator, this.creator))
				return false;

			if(!CheckString(objTechInfo.TechAuthor, this.author))
				return false;

			if(!CheckString(objTechInfo.TechVersion, this.version))
				return false;

			if(!CheckString(objTechInfo.TechNotes, this.notes))
				return false;

			// Tags match if they share any one tag with the object, not all of them.
			if(this.tags.Count > 0)
				if(this.tags.Intersection(objTechInfo.Tags).Count == 0)
					return false;

			if (Workspaces.Count > 0)
			{
				bool bIsCorrect = false;

				foreach (string wrkspc in Workspaces)
				{
					if (bIsCorrect)
						break;

					foreach (string techInfoWrkspc in objTechInfo.Workspaces)
					{
						// Filter workspace entries are expected as display strings ending in
						// "(id)". For example "Main (WSP_2)" matches the object workspace "WSP_2".
						// An object with no workspaces fails any workspace filter.
						if (wrkspc.EndsWith("(" + techInfoWrkspc + ")"))
						{
							bIsCorrect = true;
							break;
						}
					}



				}

				if (!bIsCorrect)
				 return false;

			}

			if (!CheckString(objTechInfo.Configuration, this.Configuration))
				return false;

            if(!CheckString(objTechInfo.SystemTag, this.SystemTag))
				return false;

			bool bIsCheck;

			bIsCheck=true;
			// Both date bounds are inclusive. A bound left at DateTime.MinValue is ignored, so a
			// bound exactly at MinValue cannot be set.
			if(this.createdAfter != DateTime.MinValue && this.createdBefore != DateTime.MinValue)
				bIsCheck = objTechInfo.TechCreationDate >= this.createdAfter && objTechInfo.TechCreationDate <= this.createdBefore;
			else if(this.createdAfter != DateTime.MinValue)
				bIsCheck = objTechInfo.TechCreationDate >= this.createdAfter;
			else if(this.createdBefore != DateTime.MinValue)
				bIsCheck = objTechInfo.TechCreationDate <= this.createdBefore;
			if(!bIsCheck)
				return false;			

			bIsCheck=true;
			if(this.updatedAfter != DateTime.MinValue && this.updatedBefore != DateTime.MinValue)
				bIsCheck = objTechInfo.TechLastUpdate >= this.updatedAfter && objTechInfo.TechLastUpdate <= this.updatedBefore;
			else if(this.updatedAfter != DateTime.MinValue)
				bIsCheck = objTechInfo.TechLastUpdate >= this.updatedAfter;
			else if (this.updatedBefore != DateTime.MinValue)
				bIsCheck = objTechInfo.TechLastUpdate <= this.updatedBefore;
			if(!bIsCheck)
				return false;

			return true;
		}

		#region IXmlSerializable Members


		/// <summary>
		/// now read from xml.
		/// </summary>
		/// <param name="xmlReader"></param>
		public void ReadXml(XmlReader xmlReader)
		{
			var att = xmlReader.GetAttribute("Creator");
			if (att != null)
				this.creator = att;

			att = xmlReader.GetAttribute("Author");
			if (att != null)
				this.author = att;

			att = xmlReader.GetAttribute("Version");
			if (att != null)
				this.version = att;

			att = xmlReader.GetAttribute("Creation");
			// "Creation" maps only to createdBefore. createdAfter is never read or written, so
			// that bound does not survive an XML round trip.
			if (att != null)
				createdBefore = XmlConvert.ToDateTime(att, XmlDateTimeSerializationMode.RoundtripKind);

			att = xmlReader.GetAttribute("From");
			if (att != null)
				updatedAfter = XmlConvert.ToDateTime(att, XmlDateTimeSerializationMode.RoundtripKind);

			att = xmlReader.GetAttribute("To");
			if (att != null)
				updatedBefore = XmlConvert.ToDateTime(att, XmlDateTimeSerializationMode.RoundtripKind);

			att = xmlReader.GetAttribute("Notes");
			if (att != null)
				this.notes = att;

			att = xmlReader.GetAttribute("Name");
			if (att != null)
				this.name = att;

			att = xmlReader.GetAttribute("Tags");
			if (att != null)
				this.tags = new AlfaStrArray(att, ',');

			Extensions = XmlSerializableUtils.GetStringArray(xmlReader, "Extensions", ',');
			Workspaces = XmlSerializableUtils.GetStringArray(xmlReader, "Workspaces", ',');

			UnsavedChanges = XmlSerializableUtils.GetBoolean(xmlReader, "UnsavedChanges", false);
			ObjectType = XmlSerializableUtils.GetString(xmlReader, "ObjectType");
			ObjectName = XmlSerializableUtils.GetString(xmlReader, "ObjectName");
		}

		/// <summary>
		/// now write to xml.
		/// </summary>
		/// <param name="xmlWriter"></param>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(IxviDexInfoFilter.XMLTAG);
			xmlWriter.WriteAttributeString("Author", this.author);
			xmlWriter.WriteAttributeString("Version", this.version);
			// MinValue bounds are written as well, and read back as MinValue, so an unused bound
			// stays "no condition" after loading.
			xmlWriter.WriteAttributeString("Creation", XmlConvert.ToString(this.createdBefore, XmlDateTimeSerializationMode.RoundtripKind));
			xmlWriter.WriteAttributeString("From", XmlConvert.ToString(this.updatedAfter, XmlDateTimeSerializationMode.RoundtripKind));
			xmlWriter.WriteAttributeString("To", XmlConvert.ToString(this.updatedBefore, XmlDateTimeSerializationMode.RoundtripKind));
			xmlWriter.WriteAttributeString("Notes", this.notes);
			xmlWriter.WriteAttributeString("Name", this.name);
			xmlWriter.WriteAttributeString("Tags", this.tags.ToCommaString());

			XmlSerializableUtils.WriteString(xmlWriter, "Extensions", Extensions.ToCommaString(), false);
			XmlSerializableUtils.WriteString(xmlWriter, "Workspaces", Workspaces.ToCommaString(), false);
			XmlSerializableUtils.WriteBoolean(xmlWriter, "UnsavedChanges", UnsavedChanges);
			XmlSerializableUtils.WriteString(xmlWriter, "ObjectType", ObjectType, false);
			XmlSerializableUtils.WriteString(xmlWriter, "ObjectName", ObjectName, false);
			xmlWriter.WriteEndElement();

		}

		#endregion

	}
}
