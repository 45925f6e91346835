/*
 * Holds one view definition and moves it between its in-memory form, XML, JSON and another
 * instance. The definition covers the view's layout, buttons, help settings, a tree of control
 * definitions, visibility rules, presentation objects, secondary views and optional dynamic code.
 * ReadXml fills the fields from an AlfaView element and WriteXml writes them back, leaving out
 * most attributes that still hold their default value. The ShouldSerialize and ShouldDeserialize
 * methods decide, by the view's Type, which properties go into JSON. Set makes a copy of another
 * view. The search helpers (FindControl, GetAllControls, ScanForQueries and the rest) start at the
 * top-level controls and call each control's own method of the same name.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Xml;
using System.Text;
using System.Collections;
using QuanoLix;
using MibeNor;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Reflection;

namespace QuanoLix
{
	public partial class AlfaViewDef : AlfaPresentationDef, IAlfaQueryScan, IAlfaDynamicCodeOwner
	{
		/// <summary>
		/// How the view's controls are laid out. XML stores the member name under the LayoutType
		/// attribute, so renaming a member breaks existing documents.
		/// </summary>
		public enum LayoutTypes : int
		{
			Absolute = 0,
			Flow = 1,
			Tabular = 2,
		}

		/// <summary>
		/// Design kind of the view, written by name as the DesignType attribute. A name that does
		/// not parse reads back as Undefined. The numbers have gaps, so a value cast from an int
		/// may not be a defined member.
		/// </summary>
		public enum DesignTypes : int
		{
			Undefined = 0,
			ReportView = 1,
			Temporary = 2,
			Selector = 3,
			GuidePageView = 4,
			GraphicView = 9,
			/// New members: kinds of their own that the callers name and no existing member holds.
			Themize = 11, System_Admin = 12, Widget = 13,
		}

		/// <summary>
		/// Runtime kind of the view, written by name as the Type attribute. The first four members
		/// take 0 to 3 by position, and the rest have explicit values with gaps. Whether the view
		/// is an InstanceEditor decides which button and caption attributes are read, written and
		/// serialized.
		/// </summary>
		public enum Types : int
		{
			GraphicView,
			InstanceEditor,
			CustomEditor,
			Widget,
			None = 9,
			PopUp = 10,
			DataNavigator = 12,
			kFilter = 13,
			kEditor = 14,
			FormView = 17,
			ViewWorkbench = 21,
			Search = 23,
			ReportView = 24,
			Generic = 27,
			// the views the presentation-model designer's menus tell apart
			GOCView = 32,
			Info = 33,
			Cockpit = 34,
			// the views the customize-view handler tells apart: a view of blocks (its presentation
			// objects are customized one by one) and a wizard view
			BLOCK = 35,
			WIZARD = 36,
		}

		/// <summary>
		/// Element name that WriteXml opens and XmlElementTag reports.
		/// </summary>
		public const string XMLTAG_ALFAVIEW = "AlfaView";
		/// <summary>
		/// Separator that AdjustViewNameToConfiguration puts between a view name and its
		/// configuration parts.
		/// </summary>
		public const string ViewConfigDelemeter = "_vcdlmtr";

		private bool bProtected;
		private int left;
		private int top;
		/// <summary>
		/// New definitions start as GraphicView. ReadXml also falls back to GraphicView when the
		/// Type attribute cannot be parsed, unless it reads CustomView.
		/// </summary>
		private Types type = Types.GraphicView;
		private DesignTypes designType = DesignTypes.Undefined;
		private bool bUseForArchive;
		private bool bInlineNavigation;
		private bool bAddCustomEditor;
		private bool bPopupWindow;
		private ViewPositionType viewPosition;
		private bool bSaveContext;
		private bool bCntxDependent;
		private AlfaPresentationType presType;
		private bool bRestrictToAdminProfiles;
		private bool bKeepTraditionalLayout;
		private AlfaDynamicCodeInfo codeInfo;

		/// <summary>
		/// Reports the same element name that WriteXml writes.
		/// </summary>
		public override string XmlElementTag => XMLTAG_ALFAVIEW;

		[JsonIgnore]
		public string OriginalName_RT
		{
			get { return origNameRT; }
			set { origNameRT = value; }
		}

		[JsonIgnore]
		public Exception Error { get; set; }

        [JsonIgnore]
        public AlfaViewEntry ViewEntry { get; set; }

        #region Properties

        /// <summary>
        /// Not read or written by the XML methods here, and Set does not copy it.
        /// </summary>
        public string ViewWidth { get; set; } = "";

		string caption = "";
		string className = "";
		string helpFile = "";
		string helpIndex = "";
		string customHelpIndex = "";
		string automatedHelpIndex = "";
		bool standardHelpVisible = true;
		AlfaStrArray baseClasses = new AlfaStrArray();
		/// <summary>
		/// Default size of a new definition is 400 wide and 300 high. WriteXml always writes X, Y,
		/// Width and Height, so these defaults only last until the first save.
		/// </summary>
		int height = 300;
		int width = 400;
		/// <summary>
		/// -1 is the starting value. It is written out unchanged, and nothing here reads it back as
		/// a special case.
		/// </summary>
		int headerHeight = -1;
		bool bVisible = true;
		ViewShowStyle showStyle = ViewShowStyle.Default;
		AlfaControlDefArray controls = new AlfaControlDefArray();
		string picture = "";

		bool bHasCancelButton = true;
		bool bHasOKButton = true;
		bool bShowHelpIconInCaption = true;

		string cancelButtonCaption = "";
		string okButtonCaption = "";
		bool bHasObjectCaption = true;
		string objectViewFilter = "";
		/// <summary>
		/// True by default, and WriteXml writes CheckRights only when it is false. A missing
		/// attribute therefore means rights are checked.
		/// </summary>
		bool bCheckRights = true;
		bool bBookmark = true;
		bool bExpressView = true;

		string formatStr = "";

		AlfaVisibilityRuleArray visibilityRules = new AlfaVisibilityRuleArray();

		AlfaPresentationDefArray presObjects = new AlfaPresentationDefArray();
		ObjectViewMode objectViewMode = ObjectViewMode.Undefined;
		FunctionUsageType usageType = FunctionUsageType.All;
		bool bShowHeader = true;

		string originalView = "";

		private string origNameRT = "";

		private List<SecondaryViewDef> secondaryViews = new List<SecondaryViewDef>();

		#endregion

		/// <summary>
		/// Both colours start as Color.Empty. This makes BColorDefined false and makes WriteXml
		/// leave out the BackColor attribute until a colour is assigned.
		/// </summary>
		public AlfaViewDef()
		{
			BColor = Color.Empty;
			FColor = Color.Empty;
		}

		/// <summary>
		/// Builds a prefix plus an id. Guide page views get "GPV_" and all other views get "V_". A
		/// non-empty Reference supplies ClassId_InstanceId, otherwise runTimeId is used. For
		/// example, a guide page view whose reference has class 5 and instance 7 gives "GPV_5_7".
		/// </summary>
		[JsonIgnore]
		public override string RunTimeIdStr
			=> (IsGuidePageView ? "GPV_" : "V_") + (!Reference.IsEmpty ? Reference.ClassId + "_" + Reference.InstanceId : runTimeId);

        /// <summary>
        /// Returns a secondary view name that no entry in secondaryViews uses yet. A free iniName
        /// is returned unchanged. A taken name such as "Main" is tried as "Main_1", "Main_2" and so
        /// on until one is free. An empty or null iniName starts from "SV_" plus this view's name,
        /// so a view "V" gets "SV_V_1" first.
        /// </summary>
        public string GetUniqueSecondaryViewName(string iniName)
        {
            if (!string.IsNullOrEmpty(iniName))
            {
                SecondaryViewDef found = secondaryViews.Find(a => a.Name == iniName);
                if (found == null) return iniName;
                iniName += "_";
            }
            else iniName = "SV_" + name + "_";
            int id = 1;
            string aName;
            do
            {
                // The post-increment means numbering starts at 1.
                aName = iniName + id++;
            } while (secondaryViews.Find(a => a.Name == aName) != null);
            return aName;
        }

        /// <summary>
        /// Appends configuration parts to a view name, each part preceded by ViewConfigDelemeter.
        /// With bDWB set, the perspective, configuration and embedded flag are always appended:
        /// "V", "C", "P", true gives "V_vcdlmtrP_vcdlmtrC_vcdlmtrTrue". Without bDWB, only a
        /// non-empty configName is appended ("V_vcdlmtrC"), and an empty one leaves the name as it
        /// is.
        /// </summary>
        public static string AdjustViewNameToConfiguration(string viewName, string configName, bool bDWB,
            string perspectiveName = "", bool bEmbedded = true)
        {
            if (bDWB) viewName += ViewConfigDelemeter + perspectiveName + ViewConfigDelemeter + configName + ViewConfigDelemeter + bEmbedded.ToString();
            else if (!string.IsNullOrEmpty(configName)) viewName += ViewConfigDelemeter + configName;

            return viewName;
        }

        [JsonIgnore]
        public bool BColorDefined
        {
            get
            {
                // Both Empty and Transparent count as no background. WriteXml still writes
                // Transparent, because it only skips Empty.
                return BColor != Color.Empty && BColor != Color.Transparent;
            }
        }

		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}

		public ObjectViewMode ObjectViewMode
		{
			get { return objectViewMode; }
			set { objectViewMode = value; }
		}

		public ViewShowStyle ShowStyle
		{
			get { return showStyle; }
			set { showStyle = value; }
		}

		[JsonIgnore]
		public bool ShowHeader
		{
			get { return bShowHeader; }
			set { bShowHeader = value; }
		}

		[JsonIgnore]
		public override object OwnerTag
		{
			get
			{
				return ownerTag;
			}

			// Passes the new tag to every presentation object before storing it here, so the
			// children and the view hold the same tag.
			set
			{
				foreach (AlfaPresentationDef aPres in presObjects)
					aPres.OwnerTag = value;

				ownerTag = value;
			}
		}

		public bool CheckRights
		{
			get { return bCheckRights; }
			set { bCheckRights = value; }
		}

		public AlfaPresentationType PresentationType
		{
			get { return presType; }
			set { presType = value; }
		}

		public bool CanCreateBookmark
		{
			get { return bBookmark; }
			set { bBookmark = value; }
		}

		public bool CanCreateExpressView
		{
			get { return bExpressView; }
			set { bExpressView = value; }
		}

		public bool SaveContext
		{
			get { return bSaveContext; }
			set { bSaveContext = value; }
		}

		public bool ContextDependent
		{
			get { return bCntxDependent; }
			set { bCntxDependent = value; }
		}

		public string ClassName
		{
			get { return className; }
			set { className = value; }
		}

		public bool Protected
		{
			get { return bProtected; }
			set { bProtected = value; }
		}

		public bool AddCustomEditor
		{
			get { return bAddCustomEditor; }
			set { bAddCustomEditor = value; }
		}

		public bool HasCancelButton
		{
			get { return bHasCancelButton; }
			set { bHasCancelButton = value; }
		}

		public bool PopupWindow
		{
			get { return bPopupWindow; }
			set { bPopupWindow = value; }
		}
		public ViewPositionType ViewPosition
		{
			get { return viewPosition; }
			set { viewPosition = value; }
		}

		public bool ShowHelpIconInCaption
		{
			get { return bShowHelpIconInCaption; }
			set { bShowHelpIconInCaption = value; }
		}

		public bool HasOKButton
		{
			get { return bHasOKButton; }
			set { bHasOKButton = value; }
		}

		public string CancelButtonCaption
		{
			get { return cancelButtonCaption; }
			set { cancelButtonCaption = value; }
		}

		public string OkButtonCaption
		{
			get { return okButtonCaption; }
			set { okButtonCaption = value; }
		}

		public bool HasObjectCaption
		{
			get { return bHasObjectCaption; }
			set { bHasObjectCaption = value; }
		}

		public string HelpFile
		{
			get { return helpFile; }
			set { helpFile = value; }
		}

		public string HelpIndex
		{
			get { return helpIndex; }
			set { helpIndex = value; }
		}
		public string AutomatedHelpIndex
		{
			get { return automatedHelpIndex; }
			set { automatedHelpIndex = value; }
		}

		public string CustomHelpIndex
		{
			get { return customHelpIndex; }
			set { customHelpIndex = value; }
		}

		public bool StandardHelpVisible
		{
			get { return standardHelpVisible; }
			set { standardHelpVisible = value; }
		}

		public Types Type
		{
			get { return type; }
			set { type = value; }
		}

		public DesignTypes DesignType
		{
			get { return designType; }
			set { designType = value; }
		}

		public LayoutTypes LayoutType { get; set; }

		public string Picture
		{
			get { return picture; }
			set { picture = value; }
		}

		public int Left
		{
			get { return left; }
			set { left = value; }
		}

		public int Top
		{
			get { return top; }
			set { top = value; }
		}

		public int Width
		{
			get { return width; }
			set { width = value; }
		}

		public int Height
		{
			get { return height; }
			set { height = value; }
		}

		public int HeaderHeight
		{
			get { return headerHeight; }
			set { headerHeight = value; }
		}

		public AlfaControlDefArray Controls
		{
			get { return controls; }
		}

		public AlfaPresentationDefArray PresentationObjects
		{
			get { return presObjects; }
		}

		public bool Visible
		{
			get { return bVisible; }
			set { bVisible = value; }
		}

		public bool UseForArchive
		{
			get { return bUseForArchive; }
			set { bUseForArchive = value; }
		}

		public bool InlineNavigation
		{
			get { return bInlineNavigation; }
			set { bInlineNavigation = value; }
		}

		public AlfaStrArray BaseClasses
		{
			get { return baseClasses; }
			set { baseClasses = value; }
		}

		public string ObjectViewFilter
		{
			get { return objectViewFilter; }
			set { objectViewFilter = value; }
		}

		public string FormatString
		{
			get { return formatStr; }
			set { formatStr = value; }
		}

		[JsonIgnore]
		public string DynamicCodeSource
		{
			// Gives an empty string when there is no code info, so callers never get null from
			// this getter.
			get
			{
				return codeInfo == null ? "" : codeInfo.SourceCode;
			}

			// The setter does nothing when codeInfo is null. Assign DynamicCode first if the
			// source must be kept.
			set
			{
				if (codeInfo != null)
					codeInfo.SourceCode = value;
			}
		}

		public AlfaDynamicCodeInfo DynamicCode
		{
			get { return codeInfo; }
			set { codeInfo = value; }
		}

		[JsonIgnore]
		public bool IsGuidePageView => designType == DesignTypes.GuidePageView;

		public bool RestrictToAdminProfiles
		{
			get { return bRestrictToAdminProfiles; }
			set { bRestrictToAdminProfiles = value; }
		}

		public bool KeepTraditionalLayout
		{
			get { return bKeepTraditionalLayout; }
			set { bKeepTraditionalLayout = value; }
		}

		public List<SecondaryViewDef> SecondaryViews
		{
			get { return secondaryViews; }
		}

        /// <summary>
        /// Exact, case-sensitive lookup of a control type name in a fixed list. Any name not in the
        /// list, null included, gives false.
        /// </summary>
        public static bool IsFilterControl(string aType)
        {
            var filterControls = new[] { "Button", "CheckBox", "CheckedComboBox", "CheckedListBox", "CheckedReorderControl", "ComboBox", "EditableComboBox", "Edit", "EditSearch", "RoleEditSearch", "TimePicker", "ListBox", "Memo", "Page", "RadioButton", "RadioButtonGroup", "ReorderControl", "FileSelector", "Slider", "StaticText" };
			return filterControls.Contains(aType);
        }

        /// <summary>
        /// Builds C# source text for a new dynamic-code class. The class name comes from the view
        /// type: GraphicView gives ViewHandler, and InstanceEditor or CustomEditor give
        /// EditorHandler. For any other type the name stays empty and is put into the text as it
        /// is.
        /// </summary>
        public string GetDynamicCodeTemplate()
		{
			string className = "";
			switch (type)
			{
				case Types.GraphicView:
					className = "ViewHandler";
					break;

				case Types.InstanceEditor:
				case Types.CustomEditor:
					className = "EditorHandler";
					break;
			}

			StringBuilder anSB = new StringBuilder();
			anSB.AppendLine("using System;");
			anSB.AppendLine("using QuanoLix;");
			anSB.AppendLine("using AlfaCore;");
			anSB.AppendLine("using PrideRen;");
			anSB.AppendLine("using BellaTra;");
			anSB.AppendLine("");

			// Each generated method has an AlfaMethodAttribute naming the class and an event. The
			// event name is a separate string from the C# method name.
			anSB.AppendLine("[AlfaClassAttribute(\"" + className + "\")]");
			anSB.AppendLine("public class " + className + " : AlfaExecutable");
			anSB.AppendLine("{");
			anSB.AppendLine("");

			// Every generated method body is an empty try block. Its catch block hands any
			// exception to the ErrorState of the view or presentation object it was given.
			anSB.AppendLine("\t[AlfaMethodAttribute(\"" + className + "\", \"OnEnterView\")]");
			anSB.AppendLine("\tpublic virtual void OnEnterView(IAlfaView aView)");
			anSB.AppendLine("\t{");
			anSB.AppendLine("\t\ttry {");
			anSB.AppendLine("\t\t}");
			anSB.AppendLine("\t\tcatch ( Exception ex ) {");
			anSB.AppendLine("\t\t\taView.ErrorState.Set(ex, AppError.Error);");
			anSB.AppendLine("\t\t}");
			anSB.AppendLine("\t}");
			anSB.AppendLine("");

			anSB.AppendLine("\t[AlfaMethodAttribute(\"" + className + "\", \"OnExitView\")]");
			anSB.AppendLine("\tpublic virtual void OnExitView(IAlfaView aView, bool bRes)");
			anSB.AppendLine("\t{");
			anSB.AppendLine("\t\ttry {");
			anSB.AppendLine("\t\t}");
			anSB.AppendLine("\t\tcatch ( Exception ex ) {");
			anSB.AppendLine("\t\t\taView.ErrorState.Set(ex, AppError.Error);");
			anSB.AppendLine("\t\t}");
			anSB.AppendLine("\t}");
			anSB.AppendLine("");

			anSB.AppendLine("\t[AlfaMethodAttribute(\"" + className + "\", \"OnGetControlData\")]");
			anSB.AppendLine("\tpublic virtual void OnExitView(IAlfaView aView, IAlfaControl aCtrl)");
			anSB.AppendLine("\t{");
			anSB.AppendLine("\t\ttry {");
			anSB.AppendLine("\t\t}");
			anSB.AppendLine("\t\tcatch ( Exception ex ) {");
			anSB.AppendLine("\t\t\taView.ErrorState.Set(ex, AppError.Error);");
			anSB.AppendLine("\t\t}");
			anSB.AppendLine("\t}");
			anSB.AppendLine("");

			anSB.AppendLine("\t[AlfaMethodAttribute(\"" + className + "\", \"OnGetPresentationData\")]");
			anSB.AppendLine("\tpublic virtual void OnExitView(AlfaPresentationObject anObject)");
			anSB.AppendLine("\t{");
			anSB.AppendLine("\t\ttry {");
			anSB.AppendLine("\t\t}");
			anSB.AppendLine("\t\tcatch ( Exception ex ) {");
			anSB.AppendLine("\t\t\tanObject.ErrorState.Set(ex, AppError.Error);");
			anSB.AppendLine("\t\t}");
			anSB.AppendLine("\t}");
			anSB.AppendLine("");

			anSB.AppendLine("}");

			return anSB.ToString();
		}

        public AlfaVisibilityRuleArray ControlVisibilityRules
        {
            get { return visibilityRules; }
        }

        public string OriginalView
        {
            get { return originalView; }
            set { originalView = value; }
        }

        public FunctionUsageType UsageType
        {
            get { return usageType; }
            set { usageType = value; }
        }

        public string ContentRepositoryConfigName { get; set; }

        /// <summary>
        /// Returns a new array of 17 basic control type names, sorted by AlfaStrArray.Sort. Each
        /// call builds a new array, so callers may change it freely.
        /// </summary>
        public static AlfaStrArray ControlTypes()
        {
            AlfaStrArray an_arr = new AlfaStrArray();
            string ctrl_arr = "Edit,Memo,CheckBox,ComboBox,ListBox,Button,Panel,Page,Tab,StaticText,InfoText,Line,Html,Diagram,UserItem,AffinityMatrix,RadioButtonGroup";
            an_arr.Set(ctrl_arr, ',');
            an_arr.Sort();
            return an_arr;
        }

        /// <summary>
        /// Passes the same Hashtable to every top-level control, so all branches share one record
        /// of what has been visited.
        /// </summary>
        public void CheckRecursion(Hashtable aStack)
        {
            for (int i = 0; i < controls.Count; i++)
                controls[i].CheckRecursion(aStack);
        }

        /// <summary>
        /// Copies the view's accessibility and visibility to each top-level control, then has that
        /// control pass the values on through its own PropagateDesignLightInfo.
        /// </summary>
        public void PropagateDesignLightInfo()
        {
            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControlDef ctrlDef = controls[i];
                ctrlDef.Accessibility = accessibility;
                ctrlDef.Visibility = visibility;
                ctrlDef.PropagateDesignLightInfo();
            }
        }

        /// <summary>
        /// Bitwise flag test. It is true when usageType and the argument share at least one bit,
        /// and an argument of zero always gives false.
        /// </summary>
        public bool HasAccessFor(FunctionUsageType anUsageType)
        {
            return (usageType & anUsageType) != 0;
        }

        /// <summary>
        /// Lists the subtypes offered for a control's Type. Panel, Button, StaticText, GroupBox,
        /// Icon and ValueControl each have their own list. Every other type gets the generic
        /// value-editor list, and Memo and ComboBox add extra entries to it. The list is sorted and
        /// then a blank entry is put at index 0, so the first choice is always "no subtype".
        /// </summary>
        public static AlfaStrArray ControlSubTypes(AlfaControlDef aControlDef)
		{
			AlfaStrArray an_types = new AlfaStrArray();
			switch (aControlDef.Type)
			{
				case "Panel":
					{
						an_types.Set("FloatingPanel", ',');
					}
					break;
				case "Button":
					{
						an_types.Set("Help,Ok,Cancel,Next,Previous,ADIF_Button,UploadFile,DownloadFile,AEMF_Button,WF_Button", ',');
					}
					break;
				case "StaticText":
					{
						an_types.Set("Anchor", ',');
					}
					break;
				case "GroupBox":
					{
						an_types.Set("Attributes,Floating", ',');
					}
					break;
				case "Icon":
					{
						an_types.Set("Icon,IconLarge,IconFree", ',');
					}
					break;
				case "ValueControl":
					{
						an_types.Set("Property,Query,ValueByQuery,Indicator,CheckEntry,AttributeQuery,DynamicWebLink,AlfaUriLink,PersonalInfo", ',');
					}
					break;
				default:
					{
						an_types.Set("Enum,StringEnum,SqlEnum,ReferenceEnum,Password,Color,InputSearch", ',');

						if (aControlDef.Type == "Memo")
						{
							an_types.Add("CodeEdit");
							an_types.Add("VocText");
						}

						if (aControlDef.Type == "ComboBox")
						{
							an_types.Add("Icon");
							an_types.Add("IconLarge");
							an_types.Add("IconFree");
						}

					}
					break;
			}
			an_types.Sort();
			an_types.Insert(0, "");
			return an_types;
		}

		/// <summary>
		/// Uses reflection to collect the public static string constants declared on
		/// PresentationSubTypes. IsLiteral keeps only const fields, so static readonly fields are
		/// skipped.
		/// </summary>
		public static AlfaStrArray PresentationSubTypes()
		{
			FieldInfo[] subTypeFld = typeof(PresentationSubTypes)
				.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
			var subTypes = new AlfaStrArray((subTypeFld.Length));
			for (int i = 0; i < subTypeFld.Length; i++)
			{
				FieldInfo f = subTypeFld[i];
				if (f.IsLiteral)
				{
					string value = (string)f.GetRawConstantValue();
					subTypes.Add(value);
				}
			}
			// Here the blank entry is inserted before the sort, so where it ends up is decided by
			// AlfaStrArray.Sort, not fixed at index 0 as in ControlSubTypes.
			subTypes.Insert(0, "");
			subTypes.Sort();
			return subTypes;
		}

		/// <summary>
		/// Fixed list with a blank first entry and no sorting, so the order shown is the order
		/// written here.
		/// </summary>
		public static AlfaStrArray HtmlSubTypes()
		{
			AlfaStrArray an_types = new AlfaStrArray("EmbeddedHtml,Url,IDocument,SolutionDocument", ',');
			an_types.Insert(0, "");
			return an_types;
		}

		/// <summary>
		/// Dock choices with a blank entry in front of "None". The blank is what GetDockControls
		/// treats as not docked.
		/// </summary>
		public static AlfaStrArray ControlDockTypes()
		{
			AlfaStrArray an_types = new AlfaStrArray("None,Fill,Right,Top,Bottom,Left", ',');
			an_types.Insert(0, "");
			return an_types;
		}

		/// <summary>
		/// Linear search by exact name. With duplicate names, the first rule in list order wins. It
		/// returns null when no rule matches.
		/// </summary>
		public AlfaVisibilityRule GetVisibilityRule(string aRuleName)
		{
			for (int i = 0; i < visibilityRules.Count; i++)
			{
				if (visibilityRules[i].Name == aRuleName)
					return visibilityRules[i];
			}
			return null;
		}

		/// <summary>
		/// Appends an increasing number until no presentation object has the name, with no
		/// separator. For example, "Chart" gives "Chart" if it is free, and otherwise "Chart1",
		/// "Chart2" and so on. The number is appended to the original name each time, not to the
		/// last attempt.
		/// </summary>
		public string GetPOUniqueName(string aName)
		{
			string anUniqueName = aName;
			int i = 1;
			while (true)
			{
				if (GetPresentationObject(anUniqueName) == null)
					return anUniqueName;

				anUniqueName = aName + i++;
			}
		}

		public AlfaPresentationDef GetPresentationObject(string aName)
		{
			for (int i = 0; i < presObjects.Count; i++)
				if (presObjects[i].Name == aName)
					return presObjects[i];

			return null;
		}

		/// <summary>
		/// Copies another view into this one. Scalar fields are assigned directly. Controls,
		/// methods, visibility rules, presentation objects, secondary views and dynamic code are
		/// cleared and rebuilt from new copies, so later edits to the copy do not touch the
		/// source's child objects. designType, LayoutType, group and FColor are not among the
		/// copied values and keep this instance's values.
		/// </summary>
		public void Set(AlfaViewDef aView)
		{
			name = aView.name;
			caption = aView.caption;
			formatStr = aView.formatStr;
			guid = aView.guid;
			className = aView.className;
			parameters = aView.parameters;
			assemblyName = aView.assemblyName;
			assemblyClass = aView.assemblyClass;
			left = aView.left;
			top = aView.top;
			height = aView.height;
			width = aView.width;
			headerHeight = aView.headerHeight;

			type = aView.type;
			subType = aView.subType;
			bCheckRights = aView.bCheckRights;
			bBookmark = aView.bBookmark;
			bExpressView = aView.bExpressView;
			bSaveContext = aView.bSaveContext;
			bCntxDependent = aView.bCntxDependent;
			picture = aView.picture;
			helpFile = aView.helpFile;
			helpIndex = aView.helpIndex;
			customHelpIndex = aView.customHelpIndex;
			standardHelpVisible = aView.standardHelpVisible;
			automatedHelpIndex = aView.automatedHelpIndex;
			showStyle = aView.showStyle;
			XmlDef = aView.XmlDef;

			// baseClasses is filled in place rather than replaced, so references to the existing
			// array stay valid.
			baseClasses.Set(aView.baseClasses);
			Protected = aView.Protected;
			bAddCustomEditor = aView.bAddCustomEditor;
			bHasCancelButton = aView.bHasCancelButton;
			bHasOKButton = aView.bHasOKButton;
			bPopupWindow = aView.bPopupWindow;
			viewPosition = aView.viewPosition;
			bShowHelpIconInCaption = aView.bShowHelpIconInCaption;
			cancelButtonCaption = aView.cancelButtonCaption;
			okButtonCaption = aView.okButtonCaption;
			bHasObjectCaption = aView.bHasObjectCaption;

			category = aView.category;
			accessibility = aView.accessibility;
			visibility = aView.visibility;
			bVisible = aView.bVisible;
			bUseForArchive = aView.bUseForArchive;
			bInlineNavigation = aView.bInlineNavigation;
			objectViewFilter = aView.objectViewFilter;
			objectViewMode = aView.objectViewMode;
			usageType = aView.usageType;
			BColor = aView.BColor;

			presType = aView.presType;
			comment = aView.comment;
			bCustomizable = aView.bCustomizable;
			bRestrictToAdminProfiles = aView.bRestrictToAdminProfiles;
			bKeepTraditionalLayout = aView.bKeepTraditionalLayout;

			controls.Clear();
			for (int i = 0; i < aView.controls.Count; i++)
			{
				AlfaControlDef an_ctrl_def = new AlfaControlDef();
				an_ctrl_def.Set(aView.controls[i]);
				controls.Add(an_ctrl_def);
			}

			methods.Clear();
			for (int i = 0; i < aView.methods.Count; i++)
				methods.Add(new AlfaMethod(aView.methods[i]));

			visibilityRules.Clear();
			for (int i = 0; i < aView.visibilityRules.Count; i++)
				visibilityRules.Add(new AlfaVisibilityRule(aView.visibilityRules[i]));

			presObjects.Clear();
			for (int i = 0; i < aView.presObjects.Count; i++)
			{
				AlfaPresentationDef anObj = new AlfaPresentationDef();
				anObj.Set(aView.presObjects[i]);
				presObjects.Add(anObj);
			}

			secondaryViews.Clear();
			for (int i = 0; i < aView.secondaryViews.Count; i++)
			{
				// Each copied secondary view is built with this view as its owner, not the source
				// view.
				SecondaryViewDef svd = new SecondaryViewDef(this, aView.secondaryViews[i]);
				secondaryViews.Add(svd);
			}

			// Reference is assigned as is, so both views end up with the same RunTimeIdStr
			// whenever it is non-empty.
			Reference = aView.Reference;

			codeInfo = null;
			if (aView.codeInfo != null)
				codeInfo = new AlfaDynamicCodeInfo(aView.codeInfo);
		}

		/// <summary>
		/// Renames a property name in every control and every visibility rule. It does not stop at
		/// the first match. It returns true if any control reported a change or any rule's Property
		/// was rewritten.
		/// </summary>
		public bool RenameProperty(string oldPropName, string newPropName)
		{
			bool hasChanged = false;

			for (int i = 0; i < controls.Count; i++)
				if (controls[i].RenameProperty(oldPropName, newPropName))
					hasChanged = true;

			for (int i = 0; i < visibilityRules.Count; i++)
			{
				AlfaVisibilityRule anRule = visibilityRules[i];
				if (anRule.Property == oldPropName)
				{
					anRule.Property = newPropName;
					hasChanged = true;
				}
			}

			return hasChanged;
		}

		/// <summary>
		/// Each top-level control gets a base name made from the prefix and its index, such as
		/// "P_0", "P_1". The same hash is passed to all of them.
		/// </summary>
		public void GenerateControlNames(string aPrefix, Hashtable aHash)
		{
			for (int i = 0; i < controls.Count; i++)
				controls[i].GenerateControlName(aPrefix + "_" + i, aHash);
		}

		public override string ToString()
		{
			return name;
		}

		/// <summary>
		/// Asks each top-level control in order to find the name and returns the first non-null
		/// result.
		/// </summary>
		public AlfaControlDef FindControl(string aName)
		{
			for (int i = 0; i < controls.Count; i++)
			{
				AlfaControlDef anAlfaControl = controls[i].FindControl(aName);
				if (anAlfaControl != null)
					return anAlfaControl;
			}
			return null;
		}

		/// <summary>
		/// Searches two times over the flattened control list. A match on SqlParamName anywhere
		/// wins over a match on Name, even one that comes earlier in the list.
		/// </summary>
		public AlfaControlDef FindControlBySqlParamName(string aParamName)
		{
			AlfaControlDefArray allCtrls = GetAllControls();
			for (int i = 0; i < allCtrls.Count; i++)
				if (allCtrls[i].SqlParamName.Equals(aParamName))
					return allCtrls[i];

			for (int i = 0; i < allCtrls.Count; i++)
				if (allCtrls[i].Name.Equals(aParamName))
					return allCtrls[i];

			return null;
		}

		/// <summary>
		/// Each top-level control adds its matching controls into one shared result array, so the
		/// order follows the control tree.
		/// </summary>
		public AlfaControlDefArray GetControlsByType(string aType)	// obtain controlDefs of a given type
		{
			AlfaControlDefArray aCtrlDefArray = new AlfaControlDefArray();

			if (controls != null)
			{
				for (int i = 0; i < controls.Count; i++)
					controls[i].GetControlsByType(aCtrlDefArray, aType);
			}

			return aCtrlDefArray;
		}

		public AlfaControlDefArray GetAllControls()	// obtain all controlDefs
		{
			AlfaControlDefArray aCtrlDefArray = new AlfaControlDefArray();

			if (controls != null)
			{
				for (int i = 0; i < controls.Count; i++)
					controls[i].GetAllControls(aCtrlDefArray);
			}

			return aCtrlDefArray;
		}

		/// <summary>
		/// Any exception while collecting is swallowed, so a partial list may come back. Paths
		/// start from an empty string at the top level.
		/// </summary>
		public List<Tuple<AlfaControlDef, string>> GetAllControlsWithPath()
		{
			List<Tuple<AlfaControlDef, string>> aLst = new List<Tuple<AlfaControlDef, string>>();
			try
			{
				if (controls != null)
					for (int i = 0; i < controls.Count; i++)
						controls[i].GetAllControlsWithPath(aLst, "");
			}
			catch { }

			return aLst;
		}

		public List<AlfaControlDef> GetAllControlsAsList()	// obtain all controlDefs
		{
			List<AlfaControlDef> aLst = new List<AlfaControlDef>();

			if (controls != null)
			{
				for (int i = 0; i < controls.Count; i++)
					controls[i].GetAllControlsAsList(aLst);
			}

			return aLst;
		}

		/// <summary>
		/// Stops at the first top-level control that reports a flow panel.
		/// </summary>
		public bool HasFlowPanel()
		{
			bool bRes = false;
			for (int i = 0; i < controls.Count; i++)
			{
				if (controls[i].HasFlowPanel())
				{
					bRes = true;
					break;
				}
			}
			return bRes;
		}

		/// <summary>
		/// Returns null when aControl is itself a top-level control, because its parent is the view
		/// and not a control. This ends the search right away. Otherwise the first non-null answer
		/// from a top-level control's own search is returned.
		/// </summary>
		public AlfaControlDef FindParentControl(AlfaControlDef aControl)
		{
			if (controls == null)
				return null;

			for (int i = 0; i < controls.Count; i++)
			{
				if (controls[i] == aControl)
					return null;

				AlfaControlDef aDef = controls[i].FindParentControl(aControl);
				if (aDef != null)
					return aDef;
			}

			return null;
		}

		/// <summary>
		/// Sets Version on every control in the flattened tree, not just the top-level ones.
		/// </summary>
		public void SetControlsVersion(int aVersion)
		{
			AlfaControlDefArray allControls = GetAllControls();
			for (int i = 0; i < allControls.Count; i++)
				allControls[i].Version = aVersion;
		}

		/// <summary>
		/// Only top-level controls are checked. A control counts as docked when Dock is anything
		/// other than an empty string.
		/// </summary>
		public AlfaControlDefArray GetDockControls()
		{
			AlfaControlDefArray result = new AlfaControlDefArray();

			if (controls == null)
				return result;

			for (int i = 0; i < controls.Count; i++)
				if (controls[i].Dock != "")
					result.Add(controls[i]);

			return result;
		}

		/// <summary>
		/// Walks the top-level controls from last to first. A direct match is removed and the
		/// method returns. Otherwise each control is asked to remove aCtrl from its own children
		/// before the walk moves on to earlier siblings.
		/// </summary>
		public void RemoveControl(AlfaControlDef aCtrl)
		{
			for (int i = controls.Count - 1; i >= 0; i--)
			{
				if (controls[i] == aCtrl)
				{
					controls.RemoveAt(i);
					return;
				}
				controls[i].RemoveControl(aCtrl);
			}
		}

		/// <summary>
		/// Compares every pair in the flattened list. Each later duplicate is reported once for
		/// every earlier control with the same name. Names A, B, A, A give pairs (0,2), (0,3) and
		/// (2,3), so "A (type)" appears three times, comma-separated. No duplicates gives an empty
		/// string.
		/// </summary>
		public String FindDuplicatedNames()
		{
			String dupNames = "";

			AlfaControlDefArray allControls = GetAllControls();
			for (int i = 0; i < allControls.Count; i++)
			{
				AlfaControlDef anAlfaControl = allControls[i];
				for (int j = i + 1; j < allControls.Count; j++)
				{
					AlfaControlDef aTestControl = allControls[j];
					if (aTestControl.Name == anAlfaControl.Name)
					{
						if (dupNames != "")
							dupNames += ",";
						dupNames += aTestControl.Name + " (" + aTestControl.Type + ")";
					}
				}
			}

			return dupNames;
		}


		/// <summary>
		/// Reads the AlfaView element at the reader. Attributes come first, then the child
		/// elements. Fields whose attributes are missing keep their previous values, except
		/// bCntxDependent and group, which are reset here first.
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			bCntxDependent = false;
			group = "";

			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);

				switch (reader.Name)
				{
					case "Name": name = reader.Value; break;
					case "Group": group = reader.Value; break;
					case "Guid": guid = reader.Value; break;
					case "Type":
						try
						{
							// Enum.Parse also accepts numeric strings. A value that fails to parse
							// is logged. "CustomView" then maps to CustomEditor and anything else
							// to GraphicView.
							type = (Types)Enum.Parse(typeof(Types), reader.Value);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);

							if (reader.Value == "CustomView")
								type = Types.CustomEditor;
							else
								type = Types.GraphicView;
						}
						break;

					case "DesignType":
						try
						{
							designType = (DesignTypes)Enum.Parse(typeof(DesignTypes), reader.Value);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
							designType = DesignTypes.Undefined;
						}
						break;

					case "SubType": subType = reader.Value; break;
					case "Picture": picture = reader.Value; break;
					case "Caption": caption = reader.Value; break;
					case "Comments": comment = reader.Value; break;
					case "Parameters": parameters = reader.Value; break;
					case "XmlDef": XmlDef = reader.Value; break;
					case "ClassName": className = reader.Value; break;
					case "AssemblyName": assemblyName = reader.Value; break;
					case "AssemblyClass": assemblyClass = reader.Value; break;
					case "HelpFile": helpFile = reader.Value; break;
					case "HelpIndex": helpIndex = reader.Value; break;
					case "CustomHelpIndex": customHelpIndex = reader.Value; break;
					case "AutomatedHelpIndex": automatedHelpIndex = reader.Value; break;
					case "StandardHelpVisible": standardHelpVisible = XmlConvert.ToBoolean(reader.Value); break;
					case "ObjectViewFilter": objectViewFilter = reader.Value; break;
					case "CheckRights": bCheckRights = XmlConvert.ToBoolean(reader.Value); break;
					case "CanCreateBookmark": bBookmark = XmlConvert.ToBoolean(reader.Value); break;
					case "CanCreateExpressView": bExpressView = XmlConvert.ToBoolean(reader.Value); break;
					case "SaveContext": bSaveContext = XmlConvert.ToBoolean(reader.Value); break;
					case "ContextDependent": bCntxDependent = XmlConvert.ToBoolean(reader.Value); break;
					case "Protected": bProtected = XmlConvert.ToBoolean(reader.Value); break;

					case "AddCustomEditor":
					// "AddCustomView" is read as another name for the same flag. WriteXml only
					// writes "AddCustomEditor".
					case "AddCustomView": bAddCustomEditor = XmlConvert.ToBoolean(reader.Value); break;

					case "HasCancelButton": bHasCancelButton = XmlConvert.ToBoolean(reader.Value); break;
					case "HasOKButton": bHasOKButton = XmlConvert.ToBoolean(reader.Value); break;
					case "PopupWindow": bPopupWindow = XmlConvert.ToBoolean(reader.Value); break;

					case "ViewPosition":
						{
							// An empty value gives None. Other values are parsed
							// case-insensitively, and that parse is not wrapped in a try block.
							if (string.IsNullOrEmpty(reader.Value))
							{
								viewPosition = ViewPositionType.None;
							}
							else
							{
								viewPosition = (ViewPositionType)Enum.Parse(typeof(ViewPositionType), reader.Value, true);
							}
						}
						break;

					case "ShowHelpIconInCaption": bShowHelpIconInCaption = XmlConvert.ToBoolean(reader.Value); break;
					case "CancelButtonCaption": cancelButtonCaption = reader.Value; break;
					case "OkButtonCaption": okButtonCaption = reader.Value; break;
					case "HasObjectCaption": bHasObjectCaption = XmlConvert.ToBoolean(reader.Value); break;

					case "X": left = XmlConvert.ToInt32(reader.Value); break;
					case "Y": top = XmlConvert.ToInt32(reader.Value); break;
					case "Width": width = XmlConvert.ToInt32(reader.Value); break;
					case "Height": height = XmlConvert.ToInt32(reader.Value); break;
					case "HeaderHeight": headerHeight = XmlConvert.ToInt32(reader.Value); break;
					case "Visible": bVisible = XmlConvert.ToBoolean(reader.Value); break;
					case "UseForArchive": bUseForArchive = XmlConvert.ToBoolean(reader.Value); break;
					case "InlineNavigation": bInlineNavigation = XmlConvert.ToBoolean(reader.Value); break;
					case "ShowStyle": showStyle = (ViewShowStyle)Enum.Parse(typeof(ViewShowStyle), reader.Value, true); break;
					case "BaseClasses": baseClasses = new AlfaStrArray(reader.Value, ','); break;
					case "Category": category = XmlConvert.ToInt32(reader.Value); break;
					case "FormatString": formatStr = reader.Value; break;
					case "OriginalView": originalView = reader.Value; break;

					case "BackColor":
						try
						{
							// If the colour text cannot be parsed, the failure is logged and
							// BColor keeps its previous value.
							BColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
						}
						break;

					case "Accessibility": accessibility = AccessibilityUtils.Parse(reader.Value); break;
					case "Visibility": visibility = VisibilityUtils.Parse(reader.Value); break;

					case "PresentationMode":
					case "ObjectViewMode":
						{
							try
							{
								// "Normal" maps to ObjectView. Any other value that does not parse
								// is logged and falls back to Cockpit.
								if (reader.Value.Equals("Normal"))
									objectViewMode = ObjectViewMode.ObjectView;
								else
									objectViewMode = (ObjectViewMode)Enum.Parse(typeof(ObjectViewMode), reader.Value, true);
							}
							catch (Exception ex)
							{
								LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);

								if (reader.Value.Equals("Normal"))
									objectViewMode = ObjectViewMode.ObjectView;
								else
									objectViewMode = ObjectViewMode.Cockpit;
							}
						}
						break;

					case "UsageType": usageType = (FunctionUsageType)Enum.Parse(typeof(FunctionUsageType), reader.Value, true); break;
					case "PresentationType": presType = (AlfaPresentationType)Enum.Parse(typeof(AlfaPresentationType), reader.Value, true); break;
					case "RestrictToAdminProfiles": bRestrictToAdminProfiles = XmlConvert.ToBoolean(reader.Value); break;
					case "KeepTraditionalLayout": bKeepTraditionalLayout = XmlConvert.ToBoolean(reader.Value); break;
					// The attribute name is spelled exactly as WriteXml writes it. Changing one
					// spelling without the other loses the flag on reload.
					case "Customizabe": bCustomizable = XmlConvert.ToBoolean(reader.Value); break;
					case "LayoutType": LayoutType = XmlSerializableUtils.GetEnum(reader, "LayoutTypes", LayoutTypes.Absolute); break;
				}
			}

			// Moves back to the element after reading the attributes, so the IsEmptyElement test
			// and the child loop start from the element itself.
			reader.MoveToElement();

			// A self-closing element stops the read here. The button fields are not adjusted and
			// the child collections are not cleared, so they keep whatever they held before.
			if (reader.IsEmptyElement)
				return;

			// This step runs after the attributes are read and overrides them. A
			// non-InstanceEditor view loses its OK and Cancel buttons and their captions, even if
			// the attributes set them. An InstanceEditor loses its object caption. WriteXml and
			// the ShouldSerialize methods use the same split.
			if (type != Types.InstanceEditor)
			{
				bHasCancelButton = false;
				bHasOKButton = false;
				cancelButtonCaption = "";
				okButtonCaption = "";
			}
			else
				bHasObjectCaption = false;

			// Collections are cleared so that reading into a reused instance replaces its children
			// instead of adding to them.
			methods.Clear();
			controls.Clear();
			visibilityRules.Clear();
			presObjects.Clear();
			secondaryViews.Clear();

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						{
							if (reader.Name.Equals("AlfaMethod"))
							{
								if (methods == null)
									methods = new AlfaMethodArray();

								AlfaMethod anAlfaMethod = new AlfaMethod();
								anAlfaMethod.ReadXml(reader);
								methods.Add(anAlfaMethod);
							}
							else if (reader.Name.Equals("AlfaControl"))
							{
								AlfaControlDef anAlfaControl = new AlfaControlDef();
								anAlfaControl.ReadXml(reader);
								controls.Add(anAlfaControl);
							}
							else if (reader.Name.Equals("VisibilityRule"))
							{
								AlfaVisibilityRule aVisibilityRule = new AlfaVisibilityRule();
								aVisibilityRule.ReadXml(reader);
								visibilityRules.Add(aVisibilityRule);
							}
							else if (reader.Name.Equals(XMLTAG))
							{
								AlfaPresentationDef anAlfaViewObject = new AlfaPresentationDef();
								anAlfaViewObject.ReadXml(reader);
								presObjects.Add(anAlfaViewObject);
							}
							else if (reader.Name.Equals("SecondaryViewDef"))
							{
								SecondaryViewDef svd = new SecondaryViewDef(this);
								svd.ReadXml(reader);
								secondaryViews.Add(svd);
							}
							else if (reader.Name.Equals("IxviDexInfo"))
								techInfo.ReadXml(reader);
							else if (reader.Name.Equals("AlfaDynamicCodeInfo"))
							{
								codeInfo = new AlfaDynamicCodeInfo();
								codeInfo.ReadXml(reader);
							}
						}
						break;

					// The first EndElement the loop meets is taken as the view's own end. Each
					// child's ReadXml must therefore read up to and including its own end element.
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Writes one AlfaView element. Most attributes are written only when they differ from
		/// their defaults or are non-empty. Some are always written, such as StandardHelpVisible,
		/// PopupWindow, the position and size values, Accessibility and UsageType. Child elements
		/// follow in a fixed order: tech info, methods, controls, visibility rules, presentation
		/// objects, secondary views and dynamic code.
		/// </summary>
		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG_ALFAVIEW);
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Type", type.ToString());
			xmlWriter.WriteAttributeString("DesignType", designType.ToString());

			if (group != "")
				xmlWriter.WriteAttributeString("Group", group);

			if (subType != "")
				xmlWriter.WriteAttributeString("SubType", subType);

			if (caption != "")
				xmlWriter.WriteAttributeString("Caption", caption);

			if (comment != "")
				xmlWriter.WriteAttributeString("Comments", comment);

			if (guid != "")
				xmlWriter.WriteAttributeString("Guid", guid);

			if (className != "")
				xmlWriter.WriteAttributeString("ClassName", className);

			if (parameters != "")
				xmlWriter.WriteAttributeString("Parameters", parameters);

			if (XmlDef != "")
                xmlWriter.WriteAttributeString("XmlDef", XmlDef);

            if (assemblyName != "")
				xmlWriter.WriteAttributeString("AssemblyName", assemblyName);

			if (assemblyClass != "")
				xmlWriter.WriteAttributeString("AssemblyClass", assemblyClass);

			if (helpFile != "")
				xmlWriter.WriteAttributeString("HelpFile", helpFile);

			if (helpIndex != "")
				xmlWriter.WriteAttributeString("HelpIndex", helpIndex);

			if (customHelpIndex != "")
				xmlWriter.WriteAttributeString("CustomHelpIndex", customHelpIndex);

			if (automatedHelpIndex != "")
				xmlWriter.WriteAttributeString("AutomatedHelpIndex", automatedHelpIndex);

				xmlWriter.WriteAttributeString("StandardHelpVisible", XmlConvert.ToString(standardHelpVisible));

			if (bProtected)
				xmlWriter.WriteAttributeString("Protected", XmlConvert.ToString(bProtected));

			if (bAddCustomEditor)
				xmlWriter.WriteAttributeString("AddCustomEditor", XmlConvert.ToString(bAddCustomEditor));

			// Writes the same split ReadXml applies. Only InstanceEditor views store the button
			// attributes, and all other views store HasObjectCaption.
			if (type == Types.InstanceEditor)
			{
				xmlWriter.WriteAttributeString("HasCancelButton", XmlConvert.ToString(bHasCancelButton));
				xmlWriter.WriteAttributeString("HasOKButton", XmlConvert.ToString(bHasOKButton));
				xmlWriter.WriteAttributeString("CancelButtonCaption", cancelButtonCaption);
				xmlWriter.WriteAttributeString("OkButtonCaption", okButtonCaption);
			}
			else
				xmlWriter.WriteAttributeString("HasObjectCaption", XmlConvert.ToString(bHasObjectCaption));

				xmlWriter.WriteAttributeString("PopupWindow", XmlConvert.ToString(bPopupWindow));

				xmlWriter.WriteAttributeString("ViewPosition", Enum.GetName(typeof(ViewPositionType), viewPosition));

				xmlWriter.WriteAttributeString("ShowHelpIconInCaption", XmlConvert.ToString(bShowHelpIconInCaption));

			// CheckRights, CanCreateBookmark and CanCreateExpressView default to true, so each is
			// written only when false. The last two are never written for an InstanceEditor.
			if (bCheckRights == false)
				xmlWriter.WriteAttributeString("CheckRights", XmlConvert.ToString(bCheckRights));

			if (type != Types.InstanceEditor && bBookmark == false)
				xmlWriter.WriteAttributeString("CanCreateBookmark", XmlConvert.ToString(bBookmark));

			if (type != Types.InstanceEditor && bExpressView == false)
				xmlWriter.WriteAttributeString("CanCreateExpressView", XmlConvert.ToString(bExpressView));

			if (bSaveContext)
				xmlWriter.WriteAttributeString("SaveContext", XmlConvert.ToString(bSaveContext));

			if (bCntxDependent)
				xmlWriter.WriteAttributeString("ContextDependent", XmlConvert.ToString(bCntxDependent));

			if (baseClasses.Count > 0)
				xmlWriter.WriteAttributeString("BaseClasses", baseClasses.ToCommaString());

			if (picture != "")
				xmlWriter.WriteAttributeString("Picture", picture);

			if (objectViewFilter != "")
				xmlWriter.WriteAttributeString("ObjectViewFilter", objectViewFilter);

			if (formatStr != "")
				xmlWriter.WriteAttributeString("FormatString", formatStr);

				xmlWriter.WriteAttributeString("Customizabe", XmlConvert.ToString(bCustomizable));

			// it is written always
				xmlWriter.WriteAttributeString("X", XmlConvert.ToString(left));

				xmlWriter.WriteAttributeString("Y", XmlConvert.ToString(top));

				xmlWriter.WriteAttributeString("Width", XmlConvert.ToString(width));

				xmlWriter.WriteAttributeString("Height", XmlConvert.ToString(height));

				xmlWriter.WriteAttributeString("HeaderHeight", XmlConvert.ToString(headerHeight));

				xmlWriter.WriteAttributeString("Visible", XmlConvert.ToString(bVisible));

			// Only Color.Empty is left out, so a Transparent background is written and read back.
			if (BColor != Color.Empty)
			{
				xmlWriter.WriteAttributeString("BackColor", ColorTranslator.ToHtml(BColor));
			}

			if (bUseForArchive)
				xmlWriter.WriteAttributeString("UseForArchive", XmlConvert.ToString(bUseForArchive));

				xmlWriter.WriteAttributeString("InlineNavigation", XmlConvert.ToString(bInlineNavigation));

				xmlWriter.WriteAttributeString("ShowStyle", Enum.GetName(typeof(ViewShowStyle), showStyle));

				xmlWriter.WriteAttributeString("ObjectViewMode", Enum.GetName(typeof(ObjectViewMode), objectViewMode));

			if (category != 0)
				xmlWriter.WriteAttributeString("Category", XmlConvert.ToString(category));

			if (originalView != "")
				xmlWriter.WriteAttributeString("OriginalView", originalView);

			xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility", visibility.ToString());
			xmlWriter.WriteAttributeString("UsageType", usageType.ToString());
			xmlWriter.WriteAttributeString("PresentationType", Enum.GetName(typeof(AlfaPresentationType), presType));
			xmlWriter.WriteAttributeString("RestrictToAdminProfiles", XmlConvert.ToString(bRestrictToAdminProfiles));
			xmlWriter.WriteAttributeString("KeepTraditionalLayout", XmlConvert.ToString(bKeepTraditionalLayout));
			xmlWriter.WriteEnum("LayoutType", LayoutType);

			techInfo.WriteXml(xmlWriter);

			if (methods != null)
				for (int i = 0; i < methods.Count; i++)
					methods[i].WriteXml(xmlWriter);

			if (controls != null)
				for (int i = 0; i < controls.Count; i++)
					controls[i].WriteXml(xmlWriter);

			for (int i = 0; i < visibilityRules.Count; i++)
				visibilityRules[i].WriteXml(xmlWriter);

			for (int i = 0; i < presObjects.Count; i++)
				presObjects[i].WriteXml(xmlWriter);

			for (int i = 0; i < secondaryViews.Count; i++)
				secondaryViews[i].WriteXml(xmlWriter);

			// Dynamic code is written only when it holds something, so an empty
			// AlfaDynamicCodeInfo does not survive a save and reload.
			if (codeInfo != null && !codeInfo.IsEmpty)
				codeInfo.WriteXml(xmlWriter);

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Writes an HTML summary with the name, caption, type and size, then one row set per
		/// top-level control. width and height are shown under the labels MinWidth and MinHeight,
		/// and each control gets its index as a string.
		/// </summary>
		public override void WriteHtmlDoc(StreamWriter wr)
		{
			wr.WriteLine("<table border='0' cellspacing='1' cellpadding='0' class='caption'>");
			wr.WriteLine("<tr><td height='20' class='header'>" + Name + "</td></tr>");
			wr.WriteLine("</table>");

			wr.WriteLine("<table width='600' cellspacing='1' cellpadding='0' border='0' class='table'>");

			WriteHtmlDocRow(wr, "Caption", caption, "");
			WriteHtmlDocRow(wr, "Type", type.ToString(), "");

			WriteHtmlDocRow(wr, "MinWidth", XmlConvert.ToString(width), "");
			WriteHtmlDocRow(wr, "MinHeight", XmlConvert.ToString(height), "");

			wr.WriteLine("</table>");

			wr.WriteLine("<table border='0' cellspacing='1' cellpadding='0' class='table'>");
			wr.WriteLine("<tr><td height='20' class='header'>Controls</td></tr>");
			wr.WriteLine("</table>");

			wr.WriteLine("<table width='600' cellspacing='1' cellpadding='0' border='0' class='table'>");
			for (int i = 0; i < controls.Count; i++)
				controls[i].WriteHtmlDoc(wr, i.ToString());

			wr.WriteLine("</table><br>");
		}

        /// <summary>
        /// Json.NET calls a ShouldSerialize method named after a property to decide whether to
        /// write that property. These five follow the same InstanceEditor split as the XML methods.
        /// </summary>
        public bool ShouldSerializeHasCancelButton()
        {
            return type == Types.InstanceEditor;
        }

        public bool ShouldSerializeHasOKButton()
        {
            return type == Types.InstanceEditor;
        }

        public bool ShouldSerializeCancelButtonCaption()
        {
            return type == Types.InstanceEditor;
        }

        public bool ShouldSerializeOkButtonCaption()
        {
            return type == Types.InstanceEditor;
        }

        public bool ShouldSerializeHasObjectCaption()
        {
            return type != Types.InstanceEditor;
        }

        /// <summary>
        /// Always true, so these properties are written to JSON whatever their values.
        /// </summary>
        public bool ShouldSerializeName()
        {
            return true;
        }
        public bool ShouldSerializeCategory()
        {
            return true;
        }


        public bool ShouldSerializeAccessibility()
        {
            return true;
        }

        public bool ShouldSerializeVisibility()
        {
            return true;
        }

        public bool ShouldSerializeXmlDef()
        {
            return true;
        }

        public bool ShouldSerializeIsCustomizable()
        {
            return true;
        }

        public bool ShouldSerializeComment()
        {
            return true;
        }

        /// <summary>
        /// All of the methods from here to ShouldSerializeZoomStep return false, so JSON output for
        /// a view never contains these properties.
        /// </summary>
        public bool ShouldSerializeActionBarStyle()
        {
            return false;
        }

        public bool ShouldSerializeAllowWizardOverload()
        {
            return false;
        }

        public bool ShouldSerializeAlternatingBackColor()
        {
            return false;
        }

        public bool ShouldSerializeAttrBColor()
        {
            return false;
        }

        public bool ShouldSerializeAttrBoxSize()
        {
            return false;
        }

        public bool ShouldSerializeButtons()
        {
            return false;
        }

        public bool ShouldSerializeCellSelectColor()
        {
            return false;
        }

        public bool ShouldSerializeContentObject()
        {
            return false;
        }

        public bool ShouldSerializeDetailsAreaHeight()
        {
            return false;
        }

        public bool ShouldSerializeDetailsRatio()
        {
            return false;
        }

        public bool ShouldSerializeDiagrams()
        {
            return false;
        }

        public bool ShouldSerializeDistanceBetweenItems()
        {
            return false;
        }

        public bool ShouldSerializeDoubleClickAction()
        {
            return false;
        }

        public bool ShouldSerializeFColor()
        {
            return false;
        }

        public bool ShouldSerializeFixedColCount()
        {
            return false;
        }

        public bool ShouldSerializeFixedRowCount()
        {
            return false;
        }

        public bool ShouldSerializeGridColor()
        {
            return false;
        }

        public bool ShouldSerializeHasActionButton()
        {
            return false;
        }

        public bool ShouldSerializeHasDeleteButton()
        {
            return false;
        }

        public bool ShouldSerializeHasDetachButton()
        {
            return false;
        }

        public bool ShouldSerializeHasDetailsArea()
        {
            return false;
        }

        public bool ShouldSerializeHasEditButton()
        {
            return false;
        }

        public bool ShouldSerializeHasExportButton()
        {
            return false;
        }

        public bool ShouldSerializeHasNavigateButton()
        {
            return false;
        }

        public bool ShouldSerializeHasShowButton()
        {
            return false;
        }

        public bool ShouldSerializeHasToolBar()
        {
            return false;
        }

        public bool ShouldSerializeHasZoomButton()
        {
            return false;
        }

        public bool ShouldSerializeIsConfigurable()
        {
            return false;
        }

        public bool ShouldSerializeItemBColor()
        {
            return false;
        }

        public bool ShouldSerializeItemBorderColor()
        {
            return false;
        }

        public bool ShouldSerializeItemHeight()
        {
            return false;
        }

        public bool ShouldSerializeItems()
        {
            return false;
        }

        public bool ShouldSerializeItemSelectColor()
        {
            return false;
        }

        public bool ShouldSerializeItemTextColor()
        {
            return false;
        }

        public bool ShouldSerializeItemWidth()
        {
            return false;
        }

        public bool ShouldSerializeLeftMargin()
        {
            return false;
        }

        public bool ShouldSerializeMaxZoom()
        {
            return false;
        }

        public bool ShouldSerializeMinZoom()
        {
            return false;
        }

        public bool ShouldSerializeOrientation()
        {
            return false;
        }

        public bool ShouldSerializeSelectPenWidth()
        {
            return false;
        }

        public bool ShouldSerializeTopMargin()
        {
            return false;
        }

        public bool ShouldSerializeZoomStep()
        {
            return false;
        }

        /// <summary>
        /// Each ShouldDeserialize method returns the same answer as the ShouldSerialize method with
        /// the matching name, so reading and writing include the same set of properties.
        /// </summary>
        public bool ShouldDeserializeHasCancelButton()
        {
            return type == Types.InstanceEditor;
        }

        public bool ShouldDeserializeHasOKButton()
        {
            return type == Types.InstanceEditor;
        }

        public bool ShouldDeserializeCancelButtonCaption()
        {
            return type == Types.InstanceEditor;
        }

        public bool ShouldDeserializeOkButtonCaption()
        {
            return type == Types.InstanceEditor;
        }

        public bool ShouldDeserializeHasObjectCaption()
        {
            return type != Types.InstanceEditor;
        }

        public bool ShouldDeserializeName()
        {
            return true;
        }
        public bool ShouldDeserializeCategory()
        {
            return true;
        }


        public bool ShouldDeserializeAccessibility()
        {
            return true;
        }

        public bool ShouldDeserializeVisibility()
        {
            return true;
        }

        public bool ShouldDeserializeXmlDef()
        {
            return true;
        }

        public bool ShouldDeserializeIsCustomizable()
        {
            return true;
        }

        public bool ShouldDeserializeComment()
        {
            return true;
        }

        /// <summary>
        /// All of the methods from here to ShouldDeserializeZoomStep return false, in step with
        /// their ShouldSerialize counterparts.
        /// </summary>
        public bool ShouldDeserializeActionBarStyle()
        {
            return false;
        }

        public bool ShouldDeserializeAllowWizardOverload()
        {
            return false;
        }

        public bool ShouldDeserializeAlternatingBackColor()
        {
            return false;
        }

        public bool ShouldDeserializeAttrBColor()
        {
            return false;
        }

        public bool ShouldDeserializeAttrBoxSize()
        {
            return false;
        }

        public bool ShouldDeserializeButtons()
        {
            return false;
        }

        public bool ShouldDeserializeCellSelectColor()
        {
            return false;
        }

        public bool ShouldDeserializeContentObject()
        {
            return false;
        }

        public bool ShouldDeserializeDetailsAreaHeight()
        {
            return false;
        }

        public bool ShouldDeserializeDetailsRatio()
        {
            return false;
        }

        public bool ShouldDeserializeDiagrams()
        {
            return false;
        }

        public bool ShouldDeserializeDistanceBetweenItems()
        {
            return false;
        }

        public bool ShouldDeserializeDoubleClickAction()
        {
            return false;
        }

        public bool ShouldDeserializeFColor()
        {
            return false;
        }

        public bool ShouldDeserializeFixedColCount()
        {
            return false;
        }

        public bool ShouldDeserializeFixedRowCount()
        {
            return false;
        }

        public bool ShouldDeserializeGridColor()
        {
            return false;
        }

        public bool ShouldDeserializeHasActionButton()
        {
            return false;
        }

        public bool ShouldDeserializeHasDeleteButton()
        {
            return false;
        }

        public bool ShouldDeserializeHasDetachButton()
        {
            return false;
        }

        public bool ShouldDeserializeHasDetailsArea()
        {
            return false;
        }

        public bool ShouldDeserializeHasEditButton()
        {
            return false;
        }

        public bool ShouldDeserializeHasExportButton()
        {
            return false;
        }

        public bool ShouldDeserializeHasNavigateButton()
        {
            return false;
        }

        public bool ShouldDeserializeHasShowButton()
        {
            return false;
        }

        public bool ShouldDeserializeHasToolBar()
        {
            return false;
        }

        public bool ShouldDeserializeHasZoomButton()
        {
            return false;
        }

        public bool ShouldDeserializeIsConfigurable()
        {
            return false;
        }

        public bool ShouldDeserializeItemBColor()
        {
            return false;
        }

        public bool ShouldDeserializeItemBorderColor()
        {
            return false;
        }

        public bool ShouldDeserializeItemHeight()
        {
            return false;
        }

        public bool ShouldDeserializeItems()
        {
            return false;
        }

        public bool ShouldDeserializeItemSelectColor()
        {
            return false;
        }

        public bool ShouldDeserializeItemTextColor()
        {
            return false;
        }

        public bool ShouldDeserializeItemWidth()
        {
            return false;
        }

        public bool ShouldDeserializeLeftMargin()
        {
            return false;
        }

        public bool ShouldDeserializeMaxZoom()
        {
            return false;
        }

        public bool ShouldDeserializeMinZoom()
        {
            return false;
        }

        public bool ShouldDeserializeOrientation()
        {
            return false;
        }

        public bool ShouldDeserializeSelectPenWidth()
        {
            return false;
        }

        public bool ShouldDeserializeTopMargin()
        {
            return false;
        }

        public bool ShouldDeserializeZoomStep()
        {
            return false;
        }

        /// <summary>
        /// Shared default size of 800 by 800 for a design view. It is a mutable static field, so a
        /// change applies to every caller.
        /// </summary>
        public static Size DefaultDesignViewSize = new Size(800, 800);

		/// <summary>
		/// Builds a tree of queries owned by this view. The root is filled from XmlDef. Each
		/// visibility rule with a query becomes a child whose caption ends in "(VisibilityRule)"
		/// and whose path is the view name followed by "VisibilityRule". Every control in the
		/// flattened tree adds its own info straight to the root. Presentation objects are added as
		/// child trees only when their scan gives something non-empty.
		/// </summary>
		public override QueryInfoObject ScanForQueries()
		{
			QueryInfoObject aQOB = new QueryInfoObject();
			aQOB.Name = this.name;
			aQOB.Owner = this;
			GetQueryInfoForXmlDef(aQOB);
			if (visibilityRules.Count > 0)
				for (int i = 0; i < visibilityRules.Count; i++)
				{
					AlfaVisibilityRule aVisibilityRule = visibilityRules[i];
					if (aVisibilityRule.Query != "")
					{
						QueryInfoObject q = new QueryInfoObject();
						q.Owner = aVisibilityRule;
						q.Name = aVisibilityRule.Name;
						q.Query = aVisibilityRule.Query;
						q.Caption = aVisibilityRule.Name + " (VisibilityRule)";
						q.Path.Add(name);
						q.Path.Add("VisibilityRule");
						aQOB.AddChildInfo(q);
					}
				}

			AlfaControlDefArray allControlDefs = GetAllControls();
			for (int i = 0; i < allControlDefs.Count; i++)
			{
				allControlDefs[i].GetQueryInfo(aQOB);
			}

			for (int i = 0; i < presObjects.Count; i++)
			{
				QueryInfoObject poInfo = presObjects[i].ScanForQueries();
				if (!QueryInfoObject.IsNullOrEmpty(poInfo))
					aQOB.AddChildInfo(poInfo);
			}
			return aQOB;
		}

		/// <summary>
		/// Returns the first non-null answer from a top-level control, in list order, or null if
		/// none gives one.
		/// </summary>
		public AlfaControlDef GetFirstPOControl()
		{
			for (int i = 0; i < controls.Count; i++)
			{
				AlfaControlDef cd = controls[i].GetFirstPOControl();
				if (cd != null)
					return cd;
			}
			return null;
		}

		/// <summary>
		/// Lazy, depth-first listing of all control definitions, with each top-level control's
		/// subtree listed in full before the next one. Changing controls while the listing runs
		/// affects the results.
		/// </summary>
		public IEnumerable<AlfaControlDef> TraverseControlDefs()
		{
            if (controls == null)
                yield break;

            foreach (var child in controls.SelectMany(cd => cd.TraverseControlDefs()))
				yield return child;
        }

        /// <summary>
        /// Expects exactly one "=" splitting ContextArgsParamName from a reference string. Any
        /// other shape, or a parse failure, gives TorlafenReference.Empty; failures are logged.
        /// </summary>
        public static AlfaReference GetRefFromContextArgs(string aStr)
        {
            // Starts as Empty, so any shape other than the expected "name=value" one, and any
            // exception, leaves Empty as the result.
            AlfaReference result = AlfaReference.Empty;
            try
            {
                //ContextArgs=quanolix:alfaevent:9867333

                AlfaStrArray aSA = new AlfaStrArray(aStr, '=');
                // For example, "ContextArgs=abc" splits into "ContextArgs" and "abc", and "abc" is
                // passed to the AlfaReference constructor. A different parameter name before the
                // "=" gives Empty.
                if (aSA.Count == 2 && aSA[0] == ContextArgsParamName)
                    result = new AlfaReference(aSA[1]);
            }
            catch(Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
            }
            return result;
        }

        /// <summary>
        /// Gathers link definitions from every control in the flattened tree, skipping null and
        /// empty ones, in tree order.
        /// </summary>
        public List<GuideViewLinkDef> GetAllViewLinkDefs()
        {
            List<GuideViewLinkDef> res = new List<GuideViewLinkDef>();
            AlfaControlDefArray ctrlDefs = GetAllControls();
            for (int i = 0; i < ctrlDefs.Count; i++)
            {
                var cd = ctrlDefs[i];
                if (cd.LinkDef != null && !cd.LinkDef.IsEmpty)
                    res.Add(cd.LinkDef);
            }
            return res;
        }

        /// <summary>
        /// Parameter name that GetRefFromContextArgs expects before the "=".
        /// </summary>
        public const string ContextArgsParamName = "ContextArgs";
    }
}
