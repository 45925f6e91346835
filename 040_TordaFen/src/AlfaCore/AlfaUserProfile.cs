/*
 * Holds one user profile and moves it between datasets, model instances and XML. Values come in
 * through ReadFromDataSet, ReadFromInstance or ReadXml and go out through SaveIntoInstance or
 * WriteXml. On the dataset and instance paths, the seven base properties are always read or
 * written, and the optional ones only when the column or class property exists; GetClassProperties
 * lists those same names for the query. The menu is kept as an XML string in the MENU property,
 * parsed by ReadMenuXml and produced by GetMenuXmlString. The file for HelpIndex is looked up on
 * first request and cached in helpFile until ReadFromInstance clears it.
 */
using System;
using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// A user profile (instance of ALFA_USERPROFILE): the view scheme, guide page, GUI scheme and
	/// navigation menu a user works with, and the help and bot options that go with them.
	/// </summary>
	public partial class AlfaUserProfile : IDefAttributes, IIxviDexInfo, IComparable<AlfaUserProfile>, IComparable
	{
		/// <summary>Meta-model class holding the profiles.</summary>
		public const string AlfaClass = "ALFA_USERPROFILE";

		/// <summary>Kinds of profile, as stored in the TYPE property (same values as <see cref="UserProfileType"/>).</summary>
		public enum Types
		{
			/// <summary>
			/// The numbers are given explicitly so that they line up with the integers kept in
			/// TYPE.
			/// </summary>
			ReadOnly = 0,
			Standard = 1,
			Designer = 2,
			Anonymous = 3,
		}

		/// <summary>The clients a profile is offered on (APPLICABLE_TYPE).</summary>
		public enum ApplicableTypes
		{
			/// <summary>
			/// All is 0, so it is also what ParseApplicableType returns for a missing, empty or
			/// unknown name.
			/// </summary>
			All = 0,
			Browser = 1,
			App = 2,
		}

		/// <summary>
		/// The name, description and reference setters turn null into an empty value, so readers of
		/// these fields need no null checks.
		/// </summary>
		private string name = "";
		private string description = "";
		private AlfaReference reference = new AlfaReference();
		/// <summary>
		/// menu is only ever cleared and refilled, never replaced, so references taken from Menu,
		/// MenuItems or NewMenuClasses stay valid after the profile is read again.
		/// </summary>
		private ProfileMenu menu = new ProfileMenu();
		private AlfaStrArray allowedGuideViews = new AlfaStrArray();
		/// <summary>
		/// null means the help file has not been looked up yet. "" means it was looked up and there
		/// is none, so GetHelpFile does not ask the help manager again.
		/// </summary>
		private string helpFile = null;

		/// <summary>
		/// Starts from the property defaults: a ReadWrite profile for all clients, with the four
		/// Enable flags and StandardHelpVisible on.
		/// </summary>
		public AlfaUserProfile()
		{
		}

		/// <summary>Copy of aSource; menu and lists are copied through the menu xml.</summary>
		public AlfaUserProfile(AlfaUserProfile aSource)
		{
			name = aSource.name;
			description = aSource.description;
			// The reference is built anew from the source's, and the guide views go into a fresh
			// array, so later edits to either profile's lists do not reach the other.
			reference = new AlfaReference(aSource.reference);
			Changed = aSource.Changed;
			Type = aSource.Type;
			ApplicableType = aSource.ApplicableType;
			IsAdmin = aSource.IsAdmin;
			IsExpand = aSource.IsExpand;
			Anonymous = aSource.Anonymous;
			ViewScheme = aSource.ViewScheme;
			GuiSchemeName = aSource.GuiSchemeName;
			// The resolved GUI scheme object itself is shared with the source, not duplicated.
			GuiScheme = aSource.GuiScheme;
			GuidePage = aSource.GuidePage;
			allowedGuideViews = new AlfaStrArray();
			allowedGuideViews.AddRange(aSource.allowedGuideViews);
			Workflow = aSource.Workflow;
			UseAria = aSource.UseAria;
			SelfAdmin = aSource.SelfAdmin;
			HelpIndex = aSource.HelpIndex;
			CustomHelpIndex = aSource.CustomHelpIndex;
			WfActivitiesExplorer = aSource.WfActivitiesExplorer;
			StandardHelpVisible = aSource.StandardHelpVisible;
			EnableCheckFeedbackSameObject = aSource.EnableCheckFeedbackSameObject;
			EnableCIHideButton = aSource.EnableCIHideButton;
			EnableCIMove = aSource.EnableCIMove;
			EnablePageAddContent = aSource.EnablePageAddContent;
			EnableCreatedPages = aSource.EnableCreatedPages;
			AutomatedHelpIndex = aSource.AutomatedHelpIndex;
			AutomatedHelpEnabled = aSource.AutomatedHelpEnabled;
			HelpBotEnabled = aSource.HelpBotEnabled;
			FeedbackBotEnabled = aSource.FeedbackBotEnabled;
			UserActivityType = aSource.UserActivityType;
			// Writing the source menu to XML and reading it back gives this profile its own menu
			// items. helpFile stays null, so the help file is looked up again on first use, and
			// TechInfo starts as a new empty instance.
			ReadMenuXml(aSource.GetMenuXmlString());
		}

		#region IDefAttributes
		public string Name { get { return name; } set { name = value ?? ""; } }
		public bool Changed { get; set; }
		public AlfaReference Reference { get { return reference; } set { reference = value ?? new AlfaReference(); } }
		public bool CachedDef { get; set; }
		#endregion

		public string Description { get { return description; } set { description = value ?? ""; } }
		public UserProfileType Type { get; set; } = UserProfileType.ReadWrite;
		public ApplicableTypes ApplicableType { get; set; } = ApplicableTypes.All;
		public bool IsAdmin { get; set; }
		public bool IsExpand { get; set; }
		public bool Anonymous { get; set; }
		public string ViewScheme { get; set; } = "";
		public string GuiSchemeName { get; set; } = "";
		/// <summary>The GUI scheme resolved from <see cref="GuiSchemeName"/>, set by the reader of the profile.</summary>
		public AlfaGuiScheme GuiScheme { get; set; }
		public string GuidePage { get; set; } = "";
		public AlfaStrArray AllowedGuideViews { get { return allowedGuideViews; } set { allowedGuideViews = value ?? new AlfaStrArray(); } }
		public string Workflow { get; set; } = "";
		public bool UseAria { get; set; }
		/// <summary>Whether the users of the profile administer their own data (SELFADMIN).</summary>
		public bool SelfAdmin { get; set; }
		public string HelpIndex { get; set; } = "";
		public string CustomHelpIndex { get; set; } = "";
		/// <summary>The explorer that the profile's workflow activity links open.</summary>
		public string WfActivitiesExplorer { get; set; } = "";
		/// <summary>Whether the link to the standard online help is shown.</summary>
		public bool StandardHelpVisible { get; set; } = true;
		public string AutomatedHelpIndex { get; set; } = "";
		public bool AutomatedHelpEnabled { get; set; }
		public bool HelpBotEnabled { get; set; }
		public bool FeedbackBotEnabled { get; set; }
		public bool EnableCheckFeedbackSameObject { get; set; }
		/// <summary>Whether content items may be hidden (switched off by class content-area settings).</summary>
		public bool EnableCIHideButton { get; set; } = true;
		/// <summary>Whether content items may be moved in a view.</summary>
		public bool EnableCIMove { get; set; } = true;
		/// <summary>Whether content may be added to pages.</summary>
		public bool EnablePageAddContent { get; set; } = true;
		/// <summary>Whether users may create their own pages.</summary>
		public bool EnableCreatedPages { get; set; } = true;
		public FunctionUsageType UserActivityType { get; set; }

		public string XmlElementTag { get { return "UserProfile"; } }

		public ProfileMenu Menu { get { return menu; } }
		public ProfileMenuItemArray MenuItems { get { return menu.Items; } }
		public AlfaStrArray NewMenuClasses { get { return menu.NewMenuClasses; } }

		/// <summary>Administrative and designer profiles may use the expand functions.</summary>
		public bool HasExpandCapabilities()
		{
			// An administrative profile gets the expand functions whatever its type; otherwise
			// only the DESIGNER type does.
			return IsAdmin || Type == UserProfileType.DESIGNER;
		}

		/// <summary>A guide view is allowed when the profile restricts none or lists it.</summary>
		public bool IsGuideViewAllowed(string aViewName)
		{
			// An empty list means no restriction. With the list ["Start"], "Start" is allowed and
			// "Report" is not.
			return allowedGuideViews.Count == 0 || allowedGuideViews.Contains(aViewName);
		}

		/// <summary>The help file of the profile's help index, looked up once.</summary>
		public string GetHelpFile(AlfaModelSource ms)
		{
			// Once filled, the cached value is kept; setting HelpIndex afterwards does not refresh
			// it, but ReadFromInstance does reset it.
			if (helpFile == null)
				helpFile = string.IsNullOrEmpty(HelpIndex) ? "" : (AlfaHelpManager.GetHelpFile(ms, "", HelpIndex) ?? "");
			return helpFile;
		}

		/// <summary>The help file of the profile's custom help index (a user link or a help index).</summary>
		public string GetCustomHelpFile(AlfaModelSource ms)
		{
			if (string.IsNullOrEmpty(CustomHelpIndex))
				return "";
			return AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, CustomHelpIndex);
		}

		/// <summary>The automated help file of the profile, or "" when it has none.</summary>
		public string GetAutomatedHelpFile(AlfaModelSource ms)
		{
			if (string.IsNullOrEmpty(AutomatedHelpIndex))
				return "";
			// The automated help index is first turned into a URL the same way as the custom help
			// link, then handed to AutomatedHelp to find the actual file.
			string file = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, AutomatedHelpIndex);
			return AutomatedHelp.GetAutomatedHelpFile(ms, file);
		}

		/// <summary>The properties read for profiles: those of the class ALFA_USERPROFILE that this class knows.</summary>
		public static string GetClassProperties(AlfaModelSource ms)
		{
			// These seven are read on every path. When the class is not found in the model, only
			// they are returned.
			string props = "NAME,DESCRIPTION,TYPE,MENU,GUIDE_PAGE,VIEW_SCHEME,ADMINISTRATIVE";
			AlfaClass cls = ms.FindClassByName(AlfaClass);
			if (cls == null)
				return props;
			// Optional names are appended in the array's order. If the class has only ANONYMOUS
			// and SELFADMIN, the result ends in ",ADMINISTRATIVE,ANONYMOUS,SELFADMIN".
			foreach (string p in OptionalProperties)
			{
				if (cls.HasProperty(p))
					props += "," + p;
			}
			return props;
		}

		/// <summary>
		/// The read and save methods test the same 22 names one by one, so a new optional property
		/// has to be added here and in each of them.
		/// </summary>
		private static readonly string[] OptionalProperties = new string[]
		{
			"ANONYMOUS", "USEARIA", "HELP_INDEX", "APPLICABLE_TYPE", "GUI_SCHEME", "ALLOWED_GUIDE_VIEWS", "IS_EXPAND",
			"WORKFLOW", "CUSTOM_HELP_INDEX", "CHECKFEEDBACK_ENABLED", "ENABLE_CI_HIDE_BUTTON", "ENABLE_CI_MOVE",
			"ENABLE_PAGE_ADD_CONTENT", "ENABLE_CREATED_PAGES", "AUTOMATED_HELP_INDEX", "AUTOMATED_HELP_ENABLED", "FAQBOT_ENABLED", "FEEDBACKBOT_ENABLED", "USER_ACTIVITY_TYPE",
			"WF_ACTIVITIES_EXPLORER", "STANDARD_HELP_VISIBLE", "SELFADMIN",
		};

		public void ReadFromDataSet(AlfaDataSet ds, int iRow)
		{
			// The mandatory columns are read without checks; the row must have been fetched with
			// at least the properties from GetClassProperties.
			reference = new AlfaReference(ds[iRow].Reference);
			name = ds.GetString(iRow, "NAME");
			description = ds.GetString(iRow, "DESCRIPTION");
			Type = (UserProfileType)ds.GetInt(iRow, "TYPE");
			GuidePage = ds.GetString(iRow, "GUIDE_PAGE");
			ViewScheme = ds.GetString(iRow, "VIEW_SCHEME");
			IsAdmin = ds.GetBool(iRow, "ADMINISTRATIVE");
			ReadMenuXml(ds.GetString(iRow, "MENU"));
			// An optional column that is absent leaves the property at its current value. For a
			// new profile, that is the default set by the property initializer.
			if (ds.Columns.Contains("ANONYMOUS")) Anonymous = ds.GetBool(iRow, "ANONYMOUS");
			if (ds.Columns.Contains("USEARIA")) UseAria = ds.GetBool(iRow, "USEARIA");
			if (ds.Columns.Contains("SELFADMIN")) SelfAdmin = ds.GetBool(iRow, "SELFADMIN");
			if (ds.Columns.Contains("HELP_INDEX")) HelpIndex = ds.GetString(iRow, "HELP_INDEX");
			if (ds.Columns.Contains("APPLICABLE_TYPE")) ApplicableType = ParseApplicableType(ds.GetString(iRow, "APPLICABLE_TYPE"));
			if (ds.Columns.Contains("GUI_SCHEME")) GuiSchemeName = ds.GetString(iRow, "GUI_SCHEME");
			if (ds.Columns.Contains("ALLOWED_GUIDE_VIEWS")) AllowedGuideViews = ds.GetStrArray(iRow, "ALLOWED_GUIDE_VIEWS");
			if (ds.Columns.Contains("IS_EXPAND")) IsExpand = ds.GetBool(iRow, "IS_EXPAND");
			if (ds.Columns.Contains("WORKFLOW")) Workflow = ds.GetString(iRow, "WORKFLOW");
			if (ds.Columns.Contains("CUSTOM_HELP_INDEX")) CustomHelpIndex = ds.GetString(iRow, "CUSTOM_HELP_INDEX");
			if (ds.Columns.Contains("WF_ACTIVITIES_EXPLORER")) WfActivitiesExplorer = ds.GetString(iRow, "WF_ACTIVITIES_EXPLORER");
			if (ds.Columns.Contains("STANDARD_HELP_VISIBLE")) StandardHelpVisible = ds.GetBool(iRow, "STANDARD_HELP_VISIBLE");
			if (ds.Columns.Contains("CHECKFEEDBACK_ENABLED")) EnableCheckFeedbackSameObject = ds.GetBool(iRow, "CHECKFEEDBACK_ENABLED");
			if (ds.Columns.Contains("ENABLE_CI_HIDE_BUTTON")) EnableCIHideButton = ds.GetBool(iRow, "ENABLE_CI_HIDE_BUTTON");
			if (ds.Columns.Contains("ENABLE_CI_MOVE")) EnableCIMove = ds.GetBool(iRow, "ENABLE_CI_MOVE");
			if (ds.Columns.Contains("ENABLE_PAGE_ADD_CONTENT")) EnablePageAddContent = ds.GetBool(iRow, "ENABLE_PAGE_ADD_CONTENT");
			if (ds.Columns.Contains("ENABLE_CREATED_PAGES")) EnableCreatedPages = ds.GetBool(iRow, "ENABLE_CREATED_PAGES");
			if (ds.Columns.Contains("AUTOMATED_HELP_INDEX")) AutomatedHelpIndex = ds.GetString(iRow, "AUTOMATED_HELP_INDEX");
			if (ds.Columns.Contains("AUTOMATED_HELP_ENABLED")) AutomatedHelpEnabled = ds.GetBool(iRow, "AUTOMATED_HELP_ENABLED");
			if (ds.Columns.Contains("FAQBOT_ENABLED")) HelpBotEnabled = ds.GetBool(iRow, "FAQBOT_ENABLED");
			if (ds.Columns.Contains("FEEDBACKBOT_ENABLED")) FeedbackBotEnabled = ds.GetBool(iRow, "FEEDBACKBOT_ENABLED");
			if (ds.Columns.Contains("USER_ACTIVITY_TYPE")) UserActivityType = (FunctionUsageType)ds.GetInt(iRow, "USER_ACTIVITY_TYPE");
			// Changed is cleared last because the profile now matches what is stored.
			Changed = false;
		}

		public void ReadFromInstance(AlfaInstance anInst, AlfaModelSource ms)
		{
			AlfaContext cx = ms.Context;
			AlfaClass cls = anInst.Class;
			reference = new AlfaReference(anInst.Reference);
			name = cx.GetStrValue(anInst, "NAME");
			description = cx.GetStrValue(anInst, "DESCRIPTION");
			Type = (UserProfileType)cx.GetIntValue(anInst, "TYPE");
			GuidePage = cx.GetStrValue(anInst, "GUIDE_PAGE");
			ViewScheme = cx.GetStrValue(anInst, "VIEW_SCHEME");
			IsAdmin = cx.GetBoolValue(anInst, "ADMINISTRATIVE");
			ReadMenuXml(cx.GetStrValue(anInst, "MENU"));
			// With no class to ask, every optional property is treated as present and read.
			Func<string, bool> has = p => cls == null || cls.HasProperty(p);
			if (has("ANONYMOUS")) Anonymous = cx.GetBoolValue(anInst, "ANONYMOUS");
			if (has("USEARIA")) UseAria = cx.GetBoolValue(anInst, "USEARIA");
			if (has("SELFADMIN")) SelfAdmin = cx.GetBoolValue(anInst, "SELFADMIN");
			if (has("HELP_INDEX")) HelpIndex = cx.GetStrValue(anInst, "HELP_INDEX");
			if (has("APPLICABLE_TYPE")) ApplicableType = ParseApplicableType(cx.GetStrValue(anInst, "APPLICABLE_TYPE"));
			if (has("GUI_SCHEME"))
			{
				GuiSchemeName = cx.GetStrValue(anInst, "GUI_SCHEME");
				// The resolved scheme may belong to the previous name, so it is dropped; GuiScheme
				// has to be resolved again from GuiSchemeName.
				GuiScheme = null;
			}
			if (has("ALLOWED_GUIDE_VIEWS")) AllowedGuideViews = cx.GetStrArrayValue(anInst, "ALLOWED_GUIDE_VIEWS");
			if (has("IS_EXPAND")) IsExpand = cx.GetBoolValue(anInst, "IS_EXPAND");
			if (has("WORKFLOW")) Workflow = cx.GetStrValue(anInst, "WORKFLOW");
			if (has("CUSTOM_HELP_INDEX")) CustomHelpIndex = cx.GetStrValue(anInst, "CUSTOM_HELP_INDEX");
			if (has("WF_ACTIVITIES_EXPLORER")) WfActivitiesExplorer = cx.GetStrValue(anInst, "WF_ACTIVITIES_EXPLORER");
			if (has("STANDARD_HELP_VISIBLE")) StandardHelpVisible = cx.GetBoolValue(anInst, "STANDARD_HELP_VISIBLE");
			if (has("CHECKFEEDBACK_ENABLED")) EnableCheckFeedbackSameObject = cx.GetBoolValue(anInst, "CHECKFEEDBACK_ENABLED");
			if (has("ENABLE_CI_HIDE_BUTTON")) EnableCIHideButton = cx.GetBoolValue(anInst, "ENABLE_CI_HIDE_BUTTON");
			if (has("ENABLE_CI_MOVE")) EnableCIMove = cx.GetBoolValue(anInst, "ENABLE_CI_MOVE");
			if (has("ENABLE_PAGE_ADD_CONTENT")) EnablePageAddContent = cx.GetBoolValue(anInst, "ENABLE_PAGE_ADD_CONTENT");
			if (has("ENABLE_CREATED_PAGES")) EnableCreatedPages = cx.GetBoolValue(anInst, "ENABLE_CREATED_PAGES");
			if (has("AUTOMATED_HELP_INDEX")) AutomatedHelpIndex = cx.GetStrValue(anInst, "AUTOMATED_HELP_INDEX");
			if (has("AUTOMATED_HELP_ENABLED")) AutomatedHelpEnabled = cx.GetBoolValue(anInst, "AUTOMATED_HELP_ENABLED");
			if (has("FAQBOT_ENABLED")) HelpBotEnabled = cx.GetBoolValue(anInst, "FAQBOT_ENABLED");
			if (has("FEEDBACKBOT_ENABLED")) FeedbackBotEnabled = cx.GetBoolValue(anInst, "FEEDBACKBOT_ENABLED");
			if (has("USER_ACTIVITY_TYPE")) UserActivityType = (FunctionUsageType)cx.GetIntValue(anInst, "USER_ACTIVITY_TYPE");
			// The help index may have changed, so the cached help file is dropped and GetHelpFile
			// looks it up again.
			helpFile = null;
			Changed = false;
		}

		/// <summary>Writes the profile into anInst; properties the class lacks are skipped.</summary>
		public void SaveIntoInstance(AlfaInstance anInst)
		{
			AlfaClass cls = anInst.Class;
			// As in ReadFromInstance, a null class counts as having every property, so all
			// optional values are written.
			Func<string, bool> has = p => cls == null || cls.HasProperty(p);
#pragma warning disable CS0618 // Type or member is obsolete
			anInst.PutValue("NAME", name);
			anInst.PutValue("DESCRIPTION", description);
			anInst.PutValue("TYPE", (int)Type);
			anInst.PutValue("GUIDE_PAGE", GuidePage ?? "");
			anInst.PutValue("VIEW_SCHEME", ViewScheme ?? "");
			anInst.PutValue("ADMINISTRATIVE", IsAdmin);
			anInst.PutValue("MENU", GetMenuXmlString());
			if (has("ANONYMOUS")) anInst.PutValue("ANONYMOUS", Anonymous);
			if (has("USEARIA")) anInst.PutValue("USEARIA", UseAria);
			if (has("SELFADMIN")) anInst.PutValue("SELFADMIN", SelfAdmin);
			if (has("HELP_INDEX")) anInst.PutValue("HELP_INDEX", HelpIndex ?? "");
			// The enum is stored by member name, for example "Browser", which ParseApplicableType
			// reads back without regard to case.
			if (has("APPLICABLE_TYPE")) anInst.PutValue("APPLICABLE_TYPE", ApplicableType.ToString());
			if (has("GUI_SCHEME")) anInst.PutValue("GUI_SCHEME", GuiSchemeName ?? "");
			if (has("ALLOWED_GUIDE_VIEWS")) anInst.PutValue("ALLOWED_GUIDE_VIEWS", allowedGuideViews);
			if (has("IS_EXPAND")) anInst.PutValue("IS_EXPAND", IsExpand);
			if (has("WORKFLOW")) anInst.PutValue("WORKFLOW", Workflow ?? "");
			if (has("CUSTOM_HELP_INDEX")) anInst.PutValue("CUSTOM_HELP_INDEX", CustomHelpIndex ?? "");
			if (has("WF_ACTIVITIES_EXPLORER")) anInst.PutValue("WF_ACTIVITIES_EXPLORER", WfActivitiesExplorer ?? "");
			if (has("STANDARD_HELP_VISIBLE")) anInst.PutValue("STANDARD_HELP_VISIBLE", StandardHelpVisible);
			if (has("CHECKFEEDBACK_ENABLED")) anInst.PutValue("CHECKFEEDBACK_ENABLED", EnableCheckFeedbackSameObject);
			if (has("ENABLE_CI_HIDE_BUTTON")) anInst.PutValue("ENABLE_CI_HIDE_BUTTON", EnableCIHideButton);
			if (has("ENABLE_CI_MOVE")) anInst.PutValue("ENABLE_CI_MOVE", EnableCIMove);
			if (has("ENABLE_PAGE_ADD_CONTENT")) anInst.PutValue("ENABLE_PAGE_ADD_CONTENT", EnablePageAddContent);
			if (has("ENABLE_CREATED_PAGES")) anInst.PutValue("ENABLE_CREATED_PAGES", EnableCreatedPages);
			if (has("AUTOMATED_HELP_INDEX")) anInst.PutValue("AUTOMATED_HELP_INDEX", AutomatedHelpIndex ?? "");
			if (has("AUTOMATED_HELP_ENABLED")) anInst.PutValue("AUTOMATED_HELP_ENABLED", AutomatedHelpEnabled);
			if (has("FAQBOT_ENABLED")) anInst.PutValue("FAQBOT_ENABLED", HelpBotEnabled);
			if (has("FEEDBACKBOT_ENABLED")) anInst.PutValue("FEEDBACKBOT_ENABLED", FeedbackBotEnabled);
			if (has("USER_ACTIVITY_TYPE")) anInst.PutValue("USER_ACTIVITY_TYPE", (int)UserActivityType);
#pragma warning restore CS0618 // Type or member is obsolete
			// The reference is taken from the instance after the writes, so a profile saved for
			// the first time picks up the instance's reference.
			reference = new AlfaReference(anInst.Reference);
			Changed = false;
		}

		/// <summary>The shown (translated) name of an ApplicableTypes member name.</summary>
		public static string GetApplicableTypeTranslation(string aTypeName)
		{
			return Tr.Translate(aTypeName);
		}

		private static ApplicableTypes ParseApplicableType(string s)
		{
			ApplicableTypes t;
			// Null, "" or an unknown name all make TryParse fail, which gives All (0); "app" or
			// "APP" gives App.
			return Enum.TryParse(s, true, out t) ? t : default(ApplicableTypes);
		}

		/// <summary>Replaces the menu with the one in aXml (written by <see cref="GetMenuXmlString"/>); an empty string clears it.</summary>
		public void ReadMenuXml(string aXml)
		{
			// Clearing first means an empty string, or XML without a Menu element, leaves the menu
			// empty rather than unchanged.
			menu.Clear();
			if (string.IsNullOrWhiteSpace(aXml))
				return;
			using (XmlReader r = XmlReader.Create(new StringReader(aXml)))
			{
				while (r.Read())
				{
					// Everything before the first Menu element is skipped, and reading stops after
					// it, so only one menu is taken.
					if (r.NodeType == XmlNodeType.Element && r.Name == "Menu")
					{
						menu.ReadXml(r);
						break;
					}
				}
			}
		}

		public string GetMenuXmlString()
		{
			StringWriter sw = new StringWriter();
			// The writer is closed at the end of the using block, before sw is read.
			using (AlfaXmlWriter w = new AlfaXmlWriter(sw))
			{
				menu.WriteXml(w);
			}
			return sw.ToString();
		}

		/// <summary>The technical info of the profile (tags, workspaces...).</summary>
		public IxviDexInfo TechInfo { get; private set; } = new IxviDexInfo(true, true);

		#region IAlfaXmlSerializable
		/// <summary>
		/// Reads the attributes and child elements that WriteXml writes. Properties WriteXml does
		/// not emit, such as the custom and automated help settings, bot flags, Enable flags and
		/// SelfAdmin, keep whatever this profile already holds.
		/// </summary>
		public void ReadXml(XmlReader xmlReader)
		{
			// Moves past the XML declaration, whitespace and comments to the first element; if
			// there is none, the profile is left untouched.
			while (xmlReader.NodeType != XmlNodeType.Element && xmlReader.Read())
			{
			}
			if (xmlReader.NodeType != XmlNodeType.Element)
				return;
			name = xmlReader.GetAttribute("Name") ?? "";
			description = xmlReader.GetAttribute("Description") ?? "";
			UserProfileType t;
			// A missing or unknown Type leaves the current Type in place. A missing
			// ApplicableType, in contrast, resets to All.
			if (Enum.TryParse(xmlReader.GetAttribute("Type"), true, out t))
				Type = t;
			ApplicableType = ParseApplicableType(xmlReader.GetAttribute("ApplicableType"));
			ViewScheme = xmlReader.GetAttribute("ViewScheme") ?? "";
			GuidePage = xmlReader.GetAttribute("GuidePage") ?? "";
			GuiSchemeName = xmlReader.GetAttribute("GuiScheme") ?? "";
			Workflow = xmlReader.GetAttribute("Workflow") ?? "";
			HelpIndex = xmlReader.GetAttribute("HelpIndex") ?? "";
			// Only the exact text "true", which XmlConvert.ToString writes, counts as set; "True"
			// or "1" reads as false.
			IsAdmin = xmlReader.GetAttribute("Administrative") == "true";
			IsExpand = xmlReader.GetAttribute("IsExpand") == "true";
			Anonymous = xmlReader.GetAttribute("Anonymous") == "true";
			UseAria = xmlReader.GetAttribute("UseAria") == "true";
			// The menu and TechInfo are reset before the children are read, so an element without
			// Menu or tech-info children ends with both empty.
			menu.Clear();
			TechInfo = new IxviDexInfo(true, true);
			if (xmlReader.IsEmptyElement)
				return;
			// Child elements may come in any order. The first end tag met at this level is the
			// profile's own, and it ends the read.
			while (xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.EndElement)
					return;
				if (xmlReader.NodeType != XmlNodeType.Element)
					continue;
				if (xmlReader.Name == "Menu")
					menu.ReadXml(xmlReader);
				else if (xmlReader.Name == IxviDexInfo.XMLTAG)
					TechInfo.ReadXml(xmlReader);
				else if (xmlReader.Name == "AllowedGuideView")
				{
					// Each entry is appended to the list as it stands; the list is not cleared
					// before reading. Only the Name attribute counts, and any content of the
					// element is skipped.
					allowedGuideViews.Add(xmlReader.GetAttribute("Name") ?? "");
					if (!xmlReader.IsEmptyElement)
						xmlReader.Skip();
				}
				else
					xmlReader.Skip();
			}
		}

		/// <summary>Reads a profile written by <see cref="WriteXml(AlfaXmlWriter)"/>.</summary>
		public void ReadXml(string aXml)
		{
			// Unlike ReadMenuXml, an empty string changes nothing here, not even the menu.
			if (string.IsNullOrWhiteSpace(aXml))
				return;
			using (XmlReader r = XmlReader.Create(new StringReader(aXml)))
			{
				ReadXml(r);
			}
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			// The output order is attributes, then one AllowedGuideView per entry, then the menu,
			// then the tech info. The element name equals XmlElementTag.
			xmlWriter.WriteStartElement("UserProfile");
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Description", description);
			xmlWriter.WriteAttributeString("Type", Type.ToString());
			xmlWriter.WriteAttributeString("ApplicableType", ApplicableType.ToString());
			xmlWriter.WriteAttributeString("ViewScheme", ViewScheme ?? "");
			xmlWriter.WriteAttributeString("GuidePage", GuidePage ?? "");
			xmlWriter.WriteAttributeString("GuiScheme", GuiSchemeName ?? "");
			xmlWriter.WriteAttributeString("Workflow", Workflow ?? "");
			xmlWriter.WriteAttributeString("HelpIndex", HelpIndex ?? "");
			// XmlConvert writes lowercase "true" and "false", which is the form ReadXml compares
			// against.
			xmlWriter.WriteAttributeString("Administrative", XmlConvert.ToString(IsAdmin));
			xmlWriter.WriteAttributeString("IsExpand", XmlConvert.ToString(IsExpand));
			xmlWriter.WriteAttributeString("Anonymous", XmlConvert.ToString(Anonymous));
			xmlWriter.WriteAttributeString("UseAria", XmlConvert.ToString(UseAria));
			foreach (string v in allowedGuideViews)
			{
				xmlWriter.WriteStartElement("AllowedGuideView");
				xmlWriter.WriteAttributeString("Name", v);
				xmlWriter.WriteEndElement();
			}
			menu.WriteXml(xmlWriter);
			TechInfo.WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}
		#endregion

		/// <summary>Profiles sort by name.</summary>
		public int CompareTo(AlfaUserProfile other)
		{
			// A null profile sorts before any profile. Names compare in the current culture, so
			// "admin" and "Basic" order alphabetically as users expect.
			return other == null ? 1 : string.Compare(name, other.name, StringComparison.CurrentCulture);
		}

		int IComparable.CompareTo(object obj)
		{
			// Any object that is not a profile becomes null through the as-cast, so the profile
			// compares greater than it (1).
			return CompareTo(obj as AlfaUserProfile);
		}

		public override string ToString()
		{
			// Lists that show profiles display their name.
			return name;
		}
	}
}
