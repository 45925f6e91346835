/*
 * Holds the per-item presentation settings of a class settings entry as lists, plus editor
 * options, and copies a whole entry through Set. Each list field starts as an empty list, and each
 * setter replaces null with a new empty list, so the getters never return null and callers can
 * enumerate them without checks. Set, which the copy constructor of AlfaClassSettings also calls,
 * first takes over the base object's fields, then the scalar settings of the other parts, and last
 * builds new lists filled with the source's entries.
 */
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// The per-item settings of a class's presentation (its views, presentation objects, operations,
	/// content areas, reports, editors, workspaces and properties) and its editor options.
	/// </summary>
	public partial class AlfaClassSettings
	{
		/// <summary>
		/// Every list field is created here and only ever replaced by a non-null list, which Set
		/// relies on when it calls AddRange on the source's lists.
		/// </summary>
		private ClassViewSettingsArray views = new ClassViewSettingsArray();
		private ClassPOSettingsArray poSettings = new ClassPOSettingsArray();
		private ClassOperSettingsArray operations = new ClassOperSettingsArray();
		private ClassContentAreaSettingsArrays contentAreas = new ClassContentAreaSettingsArrays();
		private ClassReportSettingsArray reports = new ClassReportSettingsArray();
		private ClassEditorSettingsArray editors = new ClassEditorSettingsArray();
		private ClassCustomEditorSettingsArray customEditors = new ClassCustomEditorSettingsArray();
		private List<ClassObjectViewWorkspaceSettings> workspaces = new List<ClassObjectViewWorkspaceSettings>();
		private AlfaClassPropSettingsArray properties = new AlfaClassPropSettingsArray();
		private AlfaClassPropGroupsArray propertyGroups = new AlfaClassPropGroupsArray();
		private AlfaViewEntryArray systemContentRepoItems = new AlfaViewEntryArray();
		private AlfaStrArray supplementaryReports = new AlfaStrArray();
		private AlfaClassExtReportSettingsArray extensionReports = new AlfaClassExtReportSettingsArray();
		private AlfaStrArray previewPropertyGroup = new AlfaStrArray();
		/// <summary>
		/// A reference type (its setter uses ??), so it is shared, not copied, when Set assigns it.
		/// </summary>
		private AlfaGuiScheme.EditorRenderingOptioins editorStyle = new AlfaGuiScheme.EditorRenderingOptioins(true);

		public ClassViewSettingsArray Views
		{
			get { return views; }
			// Assigning null gives an empty list instead; reading Views after "Views = null"
			// yields a list with Count 0.
			set { views = value ?? new ClassViewSettingsArray(); }
		}

		/// <summary>The settings of the presentation objects (and their buttons) shown for the class.</summary>
		public ClassPOSettingsArray POSettings
		{
			get { return poSettings; }
			set { poSettings = value ?? new ClassPOSettingsArray(); }
		}

		public ClassOperSettingsArray Operations
		{
			get { return operations; }
			set { operations = value ?? new ClassOperSettingsArray(); }
		}

		public ClassContentAreaSettingsArrays ContentAreas
		{
			get { return contentAreas; }
			set { contentAreas = value ?? new ClassContentAreaSettingsArrays(); }
		}

		public ClassReportSettingsArray Reports
		{
			get { return reports; }
			set { reports = value ?? new ClassReportSettingsArray(); }
		}

		public ClassEditorSettingsArray Editors
		{
			get { return editors; }
			set { editors = value ?? new ClassEditorSettingsArray(); }
		}

		public ClassCustomEditorSettingsArray CustomEditors
		{
			get { return customEditors; }
			set { customEditors = value ?? new ClassCustomEditorSettingsArray(); }
		}

		/// <summary>
		/// Unlike the other lists this is a plain List, so Set copies it through the List
		/// constructor rather than AddRange.
		/// </summary>
		public List<ClassObjectViewWorkspaceSettings> Workspaces
		{
			get { return workspaces; }
			set { workspaces = value ?? new List<ClassObjectViewWorkspaceSettings>(); }
		}

		/// <summary>The class's settings of single properties (caption, access, groups ...).</summary>
		public AlfaClassPropSettingsArray Properties
		{
			get { return properties; }
			set { properties = value ?? new AlfaClassPropSettingsArray(); }
		}

		public AlfaClassPropGroupsArray PropertyGroups
		{
			get { return propertyGroups; }
			set { propertyGroups = value ?? new AlfaClassPropGroupsArray(); }
		}

		/// <summary>The content repository entries (data workbenches, views ...) the class offers itself.</summary>
		public AlfaViewEntryArray SystemContentRepoItems
		{
			get { return systemContentRepoItems; }
			set { systemContentRepoItems = value ?? new AlfaViewEntryArray(); }
		}

		/// <summary>The names of the reports offered beside the class's chart view.</summary>
		public AlfaStrArray SupplementaryReports
		{
			get { return supplementaryReports; }
			set { supplementaryReports = value ?? new AlfaStrArray(); }
		}

		public AlfaClassExtReportSettingsArray ExtensionReports
		{
			get { return extensionReports; }
			set { extensionReports = value ?? new AlfaClassExtReportSettingsArray(); }
		}

		/// <summary>The property groups whose properties the preview of an object shows.</summary>
		public AlfaStrArray PreviewPropertyGroup
		{
			get { return previewPropertyGroup; }
			set { previewPropertyGroup = value ?? new AlfaStrArray(); }
		}

		/// <summary>The view opened by the "new object" button of a selector when no object is found.</summary>
		public string NewObjectButtonView { get; set; } = "";

		/// <summary>Hides the profile button of the class's objects.</summary>
		public bool SuppressProfile { get; set; }

		/// <summary>Prevents inline editing in object views; null leaves the GUI scheme's setting in force.</summary>
		public bool? PreventInplaceEditing { get; set; }

		/// <summary>The editor type of the class; Default leaves the decision to the solution.</summary>
		public DefaultEditorType DefaultEditorType { get; set; } = DefaultEditorType.Undefined;

		/// <summary>Editor rendering options; they replace the GUI scheme's only when OverrideGuiScheme is set.</summary>
		public AlfaGuiScheme.EditorRenderingOptioins EditorStyle
		{
			get { return editorStyle; }
			// Null is replaced by new options built the same way as the field's initial value.
			set { editorStyle = value ?? new AlfaGuiScheme.EditorRenderingOptioins(true); }
		}

		public ObjectNavigationViewType DefaultObjectNavigationViewType { get; set; } = ObjectNavigationViewType.ObjectData;

		/// <summary>Takes over every setting of aSource; the lists are copied, their entries shared.</summary>
		public void Set(AlfaClassSettings aSource)
		{
			// The self check matters: without it, Set(this) would replace views with a new empty
			// list and then AddRange from aSource.views, which is that same new empty list, so
			// every list would end up empty.
			if (aSource == null || ReferenceEquals(aSource, this))
				return;

			// The base fields are copied as fields, so the names, accessibility, visibility and
			// XML definition of both entries match afterwards.
			name = aSource.name;
			accessibility = aSource.accessibility;
			visibility = aSource.visibility;
			xmlDef = aSource.xmlDef;
			techComment = aSource.techComment;
			tag = aSource.tag;
			bCachedDef = aSource.bCachedDef;
			// The reference is taken over as well; if both entries sit in one
			// AlfaClassSettingsArray, FindByReference returns whichever comes first in list order.
			reference = aSource.reference;
			techInfo = aSource.techInfo;
			// Copied as the raw comma string; GetExcludedProperties splits it again on demand.
			excludedProperties = aSource.excludedProperties;

			// Scalar settings of the main part and of the DataCapture and NewObjects parts; they
			// go through the properties, whose setters in those parts only store the value.
			Guid = aSource.Guid;
			ClassName = aSource.ClassName;
			Stereotype = aSource.Stereotype;
			// IsDefault is copied unchanged, so a copy added to the same array may make two
			// entries default for one class and stereotype until RescanDefault clears the flag of
			// the later one.
			IsDefault = aSource.IsDefault;
			IsExlcuded = aSource.IsExlcuded;
			ObjectView = aSource.ObjectView;
			ExcludedViews = aSource.ExcludedViews;
			EditView = aSource.EditView;
			GraphicView = aSource.GraphicView;
			GuidedDataView = aSource.GuidedDataView;
			CustomEditor = aSource.CustomEditor;
			Selector = aSource.Selector;
			Wizard = aSource.Wizard;
			Workflow = aSource.Workflow;
			VisualizationItem = aSource.VisualizationItem;
			FormatString = aSource.FormatString;
			Picture = aSource.Picture;
			ImageProperties = aSource.ImageProperties;
			PreviewProperties = aSource.PreviewProperties;
			SearchProperties = aSource.SearchProperties;
			SortProperties = aSource.SortProperties;
			SearchProperty = aSource.SearchProperty;
			MappingProperty = aSource.MappingProperty;
			BackColor = aSource.BackColor;
			ForeColor = aSource.ForeColor;
			ConsiderInRecentObjects = aSource.ConsiderInRecentObjects;
			ConsiderInNewObjects = aSource.ConsiderInNewObjects;
			EnableForDataCaptureTemplate = aSource.EnableForDataCaptureTemplate;
			Searchable = aSource.Searchable;
			HideEditButtonInGDVConfig = aSource.HideEditButtonInGDVConfig;
			AllowWriteByRestApi = aSource.AllowWriteByRestApi;
			AllowReadByRestApi = aSource.AllowReadByRestApi;

			// Settings declared in this part; PreventInplaceEditing keeps null when the source has
			// null, leaving the GUI scheme's setting in force.
			NewObjectButtonView = aSource.NewObjectButtonView;
			SuppressProfile = aSource.SuppressProfile;
			PreventInplaceEditing = aSource.PreventInplaceEditing;
			DefaultEditorType = aSource.DefaultEditorType;
			DefaultObjectNavigationViewType = aSource.DefaultObjectNavigationViewType;
			// Both entries refer to the same options object afterwards, so a change made through
			// one entry's EditorStyle shows in the other.
			editorStyle = aSource.editorStyle;

			// Each list is a new instance, so adding or removing entries in this copy leaves
			// aSource's lists unchanged, while the entries themselves stay shared objects.
			views = new ClassViewSettingsArray();
			views.AddRange(aSource.views);
			poSettings = new ClassPOSettingsArray();
			poSettings.AddRange(aSource.poSettings);
			operations = new ClassOperSettingsArray();
			operations.AddRange(aSource.operations);
			contentAreas = new ClassContentAreaSettingsArrays();
			contentAreas.AddRange(aSource.contentAreas);
			reports = new ClassReportSettingsArray();
			reports.AddRange(aSource.reports);
			editors = new ClassEditorSettingsArray();
			editors.AddRange(aSource.editors);
			customEditors = new ClassCustomEditorSettingsArray();
			customEditors.AddRange(aSource.customEditors);
			// The List copy constructor copies the source's entries into a new list, just as
			// AddRange does for the others.
			workspaces = new List<ClassObjectViewWorkspaceSettings>(aSource.workspaces);
			properties = new AlfaClassPropSettingsArray();
			properties.AddRange(aSource.properties);
			propertyGroups = new AlfaClassPropGroupsArray();
			propertyGroups.AddRange(aSource.propertyGroups);
			systemContentRepoItems = new AlfaViewEntryArray();
			systemContentRepoItems.AddRange(aSource.systemContentRepoItems);
			supplementaryReports = new AlfaStrArray();
			supplementaryReports.AddRange(aSource.supplementaryReports);
			extensionReports = new AlfaClassExtReportSettingsArray();
			extensionReports.AddRange(aSource.extensionReports);
			previewPropertyGroup = new AlfaStrArray();
			// Every list field of this part is rebuilt here; after Set returns none of them is the
			// same list object as in aSource.
			previewPropertyGroup.AddRange(aSource.previewPropertyGroup);
		}
	}
}
