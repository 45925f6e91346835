/*
 * Resolves per-session solution state for a model source: the current view scheme, class settings
 * looked up through that scheme, user-dependent display modes, selection tracking for presentation
 * objects, and dispatch of class operations to class handlers. Most class-level getters go through
 * GetClassSettings and the generic GetClassSettingsAttrValue, which treat an unset attribute as
 * absent and fall back to a default, the bare class name, the global pseudo-class
 * "ALFA_GLOBAL_CLASS_SETTINGS" or the model class itself. Resolved class settings are cached per
 * class name for the current scheme only, and the cache is emptied by Clear and by every change of
 * the scheme. Indicator visualizations are loaded lazily from the database on first use. Init must
 * run after the model source has storage: it calls Clear and then initializes each manager against
 * the model source.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore.ClassModel;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using static QuanoLix.AlfaClassSettings;
using AlfaCore;
using StringExtensions = QuanoLix.Utilities.StringExtensions;

namespace AlfaCore
{
	/// <summary>
	/// Implements several model-source service interfaces over one shared AlfaModelSource, so every
	/// lookup reads the model, the view manager and the user of that one source.
	/// </summary>
	public class AlfaSolution: AlfaCore.ModelSource.ModelSourceServices.IAlfaClassSettingsService,
                               AlfaCore.ModelSource.ModelSourceServices.IClassOperationSettingService,
                               AlfaCore.ModelSource.ModelSourceServices.IClassOperationService,
                               AlfaCore.ModelSource.ModelSourceServices.IWorkSpaceValidatorService,
                               AlfaCore.ModelSource.ModelSourceServices.IIndicatorVisualizationService
	{
        // BEG CLASS_HANDLER
        public const string CLASS_HANDLER = "ClassHandler";
		/// <summary>
		/// Method type searched on each parent class after an instance is created; see
		/// AfterCreateInstance.
		/// </summary>
		public const string CLASS_AFTERCREATEINSTANCE_METHOD = "OnAfterCreateInstance";
		public const string CLASS_OPERATION_START_METHOD = "OnStartOperation";
		public const string CLASS_OPERATION_END_METHOD = "OnEndOperation";
        // END

        AlfaRefArray objClipboard = new AlfaRefArray();
		/// <summary>
		/// Starts as true and is only stored here and returned by ReadContext; Clear does not reset
		/// it.
		/// </summary>
		bool bReadContext = true;
		QuanoLix.AlfaBFunction curFunction;
		QuanoLix.AlfaViewScheme curViewScheme;
		AlfaReleaseStatusManager relStatusManager;
		QuanoLix.AlfaViewMap viewMap;
		Hashtable viewSettings = new Hashtable();
		/// <summary>
		/// Keys are presentation object IDs; a present key means the selector is open, and the
		/// stored value itself is never read.
		/// </summary>
		Hashtable inplaceSelectorHash = new Hashtable();
		/// <summary>
		/// Maps a presentation object ID to the last selected explorer node ID.
		/// </summary>
		Hashtable explorerHash = new Hashtable();
        /// <summary>
        /// Cache of resolved settings for the current view scheme, keyed by the full class name
        /// (class or class:stereotype); it must be emptied whenever curViewScheme changes, or
        /// entries from the old scheme would be returned.
        /// </summary>
        private ConcurrentDictionary<string, AlfaClassSettings> _classSettings = new();

        AlfaNameObjectCollection vars = new AlfaNameObjectCollection();
		/// <summary>
		/// A new GUID per solution instance; Clear and Init leave it unchanged, and only the setter
		/// replaces it.
		/// </summary>
		string persInfoGuid = AlfaGuid.New();
		AlfaModelSource ms;
		/// <summary>
		/// Free key/value store for callers; a missing key reads back as null because Hashtable
		/// returns null for unknown keys.
		/// </summary>
		Hashtable settingsHash = new Hashtable();
		AlfaCustomUnitManager unitManager;
		/// <summary>
		/// Wrapped in Lazy so that the database query runs on first use and not while the model
		/// source may still lack storage.
		/// </summary>
		Lazy<Dictionary<string, IndicatorVisualization>> indicatorsHash;
		AppBookMark curBookmark;

		/// <summary>
		/// Creates the managers empty; they are bound to the model content only when Init runs.
		/// </summary>
		public AlfaSolution(AlfaModelSource aMS)
		{
			ms = aMS;
			relStatusManager = new AlfaReleaseStatusManager();
			unitManager = new AlfaCustomUnitManager();
			solutionViewManager = new SolutionViewManager();
			platformConfig = new AlfaPlatformConfiguration();
			objectColorMap = new ObjectColorMap();
			objectLifeCycleManager = new ObjectLifeCycleManager(aMS);
			diagramLayouterManager = new DiagramLayouterManager(aMS);

			// Init would be called later in Load and/or when ms has a valid underlying storage
			indicatorsHash = InitialzeIndicatorsHash(aMS);
		}

        /// <summary>
        /// Builds a factory that queries every indicator type joined to its evaluation type and
        /// keys each visualization by "EvaluationName/IndicatorName". ExecutionAndPublication makes
        /// concurrent first readers wait for a single run; if the query throws, Lazy caches that
        /// exception and rethrows it on every access until Clear installs a new Lazy.
        /// </summary>
        static Lazy<Dictionary<string, IndicatorVisualization>> InitialzeIndicatorsHash(AlfaModelSource ms)
        {
            return new Lazy<Dictionary<string, IndicatorVisualization>>(() =>
            {
                var res = new Dictionary<string, IndicatorVisualization>();
                AlfaSql sql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name,IndicatorType.Icons,IndicatorType.HideNumbers");
                // The inner join drops indicator types that have no matching evaluation type.
                sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
                AlfaDataSet ds = ms.GetDataSet(sql);
                for (int i = 0; i < ds.Count; i++)
                {
                    string sIcons = ds.GetString(i, "IndicatorType.Icons");
                    IndicatorVisualization iv = new IndicatorVisualization();
                    // The key uses untranslated names (false), while TranslatedName uses the
                    // translated ones; callers of GetIndicatorVisualization must pass the
                    // untranslated form, for example "Risk/Traffic Light".
                    iv.Name = ds.GetString(i, "EvaluationType.Name", false) + "/" + ds.GetString(i, "IndicatorType.Name", false);
                    iv.TranslatedName = ds.GetString(i, "EvaluationType.Name", true) + "/" + ds.GetString(i, "IndicatorType.Name", true);
                    iv.SetIconsFromText(sIcons);
                    iv.IndTypeRef = ds[i].Reference;
                    iv.HideNumbers = ds.GetBool(i, "IndicatorType.HideNumbers");
                    // Two rows yielding the same key overwrite each other, and the row read last
                    // wins.
                    res[iv.Name] = iv;
                }
                return res;
            }, LazyThreadSafetyMode.ExecutionAndPublication);
        }
        /// <summary>
        /// Drops all per-session state and cached lookups. The release status, unit, solution view
        /// and platform managers, the view map, bReadContext, the object view mode, the browser,
        /// the client application and the GUID are not touched here.
        /// </summary>
        public void Clear()
		{
			curFunction = null;
			curViewScheme = null;
			objClipboard.Clear();
			viewSettings.Clear();
			inplaceSelectorHash.Clear();
			explorerHash.Clear();
			vars.Clear();
			curBookmark = null;
			objectColorMap.Clear();
			// A new Lazy is installed, so the next indicator lookup queries the database again
			// instead of returning the old dictionary.
			indicatorsHash = InitialzeIndicatorsHash(ms);
			settingsHash.Clear();
			objectLifeCycleManager.Clear();
			diagramLayouterManager.Clear();
            _classSettings.Clear();
        }

		/// <summary>
		/// Reloads everything from the model source; it should be called once the model source has
		/// valid storage, because each manager's Init reads from it.
		/// </summary>
		public void Init()
		{
			// Clear runs first so caches built against earlier model content are gone before the
			// managers reload.
			Clear();

			relStatusManager.Init(ms);
			unitManager.Init(ms);
			solutionViewManager.Init(ms);
			platformConfig.Init(ms);
			objectColorMap.Init(ms);
			objectLifeCycleManager.Init(ms);
			diagramLayouterManager.Init(ms);
		}

		public InternetBrowser Browser
		{
			get { return internetBrowser; }
			set { internetBrowser = value; }
		}

		public QuanoLix.AlfaClientApplication ClientApplication
		{
			get { return clientApplication; }
			set { clientApplication = value; }
		}

		public ObjectColorMap ObjectColorMap => objectColorMap;

		public string PersonalInfoGuid
		{
			get { return persInfoGuid; }
			set { persInfoGuid = value; }
		}

		public AppBookMark CurrentBookMark
		{
			get { return curBookmark; }
			set { curBookmark = value; }
		}

		public AlfaNameObjectCollection Variables => vars;

        /// <summary>
        /// Returns whatever the variable collection yields for the key; nothing is looked up beyond
        /// vars.
        /// </summary>
        public object this[string aKey] => vars[aKey];

        public AlfaPlatformConfiguration PlatformConfiguration => platformConfig;

        public bool ReadContext
		{
			get { return bReadContext; }
			set { bReadContext = value; }
		}

        public AlfaViewMap ViewMap
        {
            get { return viewMap; }
            set { viewMap = value; }
        }


        AlfaPlatformConfiguration platformConfig;
		ObjectColorMap objectColorMap;
		SolutionViewManager solutionViewManager;
		ObjectLifeCycleManager objectLifeCycleManager;
		DiagramLayouterManager diagramLayouterManager;
		InternetBrowser internetBrowser;
		AlfaClientApplication clientApplication;
		ObjectViewMode objectViewMode;

		public QuanoLix.AlfaBFunction CurrentFunction
		{
			get { return curFunction; }
			set { curFunction = value; }
		}

		public QuanoLix.AlfaViewScheme CurrentViewScheme
		{
			get { return curViewScheme; }
			set
			{
				// Resets the class settings cache, because its entries were resolved against the
				// previous scheme.
				curViewScheme = value;
                _classSettings.Clear();
            }
		}

		/// <summary>
		/// Resolves the scheme by name through the view manager; whatever GetViewScheme returns,
		/// null included, becomes current and the cache is emptied.
		/// </summary>
		public void SetCurrentViewScheme(string aViewScheme)
		{
			curViewScheme = ms.ViewManager.GetViewScheme(aViewScheme);
			_classSettings.Clear();
        }
		public AlfaReleaseStatusManager ReleaseStatusManager => relStatusManager;
		public ObjectLifeCycleManager ObjectLifeCycleManager => objectLifeCycleManager;
		public DiagramLayouterManager DiagramLayouterManager => diagramLayouterManager;
		public SolutionViewManager SolutionViewManager => solutionViewManager;
		public AlfaCustomUnitManager CustomUnitManager => unitManager;
        public AlfaRefArray ObjectClipboard => objClipboard;

        public ObjectViewMode ObjectViewMode
        {
            get { return objectViewMode; }
            set { objectViewMode = value; }
        }

        /// <summary>
        /// Picks the first non-Default mode in this order: the user's own setting, the default user
        /// settings, the alias setting, and finally GraphLinb, so the result is never Default.
        /// </summary>
        public QuanoLix.BusinessGraphicMode BusinessGraphicMode
		{
			get
			{
				QuanoLix.BusinessGraphicMode m = QuanoLix.BusinessGraphicMode.Default;
				// When there is no user, or the user's value is Default, the default user settings
				// are read instead.
				if (ms.User != null && ms.User.UserSettings.BusinessGraphicMode != QuanoLix.BusinessGraphicMode.Default)
				{
					m = ms.User.UserSettings.BusinessGraphicMode;
				}
				else
				{
					m = AlfaUserSettings.GetDefaultUserSettings(ms).BusinessGraphicMode;
				}

				// The alias is consulted only when both user-level sources left the value at
				// Default.
				if (m == QuanoLix.BusinessGraphicMode.Default) m = ms.Alias.BusinessGraphicMode;

				if (m == QuanoLix.BusinessGraphicMode.Default) m = QuanoLix.BusinessGraphicMode.GraphLinb;

				return m;
			}
		}

		/// <summary>
		/// Unlike BusinessGraphicMode there is no final fallback here, so Default is returned when
		/// both the user and the default user settings leave it at Default.
		/// </summary>
		public WFGuiVersion WFGuiVersion
		{
			get
			{
				WFGuiVersion m = WFGuiVersion.Default;
				if (ms.User != null && ms.User.UserSettings.WFGuiVersion != WFGuiVersion.Default)
				{
					m = ms.User.UserSettings.WFGuiVersion;
				}
				else
				{
					m = AlfaUserSettings.GetDefaultUserSettings(ms).WFGuiVersion;
				}

				return m;
			}
		}

		/// <summary>
		/// Same two-level lookup as WFGuiVersion; Default can be returned.
		/// </summary>
		public CollaborationMode CollaborationMode
		{
			get
			{
				CollaborationMode m = CollaborationMode.Default;
				if (ms.User != null && ms.User.UserSettings.Collaboration != CollaborationMode.Default)
				{
					m = ms.User.UserSettings.Collaboration;
				}
				else
				{
					m = AlfaUserSettings.GetDefaultUserSettings(ms).Collaboration;
				}

				return m;
			}
		}

        /// <summary>
        /// Same two-level lookup, after which Default becomes No, so callers never see Default.
        /// </summary>
        public ValidateObjectsByAccess ValidateObjectsByAccess
		{
			get
			{
				ValidateObjectsByAccess m = ValidateObjectsByAccess.Default;
				if (ms.User != null && ms.User.UserSettings.ValidateObjectsByAccess != ValidateObjectsByAccess.Default)
				{
					m = ms.User.UserSettings.ValidateObjectsByAccess;
				}
				else
				{
					m = AlfaUserSettings.GetDefaultUserSettings(ms).ValidateObjectsByAccess;
				}

				if (m == ValidateObjectsByAccess.Default) m = ValidateObjectsByAccess.No;

				return m;
			}
		}

		public IncludeFilterSummary IncludeFilterSummary
		{
			get
			{
				IncludeFilterSummary m = IncludeFilterSummary.Default;
				if (ms.User != null && ms.User.UserSettings.IncludeFilterSummary != IncludeFilterSummary.Default)
				{
					m = ms.User.UserSettings.IncludeFilterSummary;
				}
				else
				{
					m = AlfaUserSettings.GetDefaultUserSettings(ms).IncludeFilterSummary;
				}

				if (m == IncludeFilterSummary.Default) m = IncludeFilterSummary.No;

				return m;
			}
		}

		/// <summary>
		/// Same two-level lookup; a value still at Default becomes WidescreenX4.
		/// </summary>
		public PowerPointExportFormat PowerPointExportFormat
		{
			get
			{
				PowerPointExportFormat m = PowerPointExportFormat.Default;
				if (ms.User != null && ms.User.UserSettings.PowerPointExportFormat != PowerPointExportFormat.Default)
				{
					m = ms.User.UserSettings.PowerPointExportFormat;
				}
				else
				{
					m = AlfaUserSettings.GetDefaultUserSettings(ms).PowerPointExportFormat;
				}

				if (m == PowerPointExportFormat.Default) m = PowerPointExportFormat.WidescreenX4;

				return m;
			}
		}

		/// <summary>
		/// Builds a new array of the release status errors followed by the unit manager errors;
		/// changing it does not touch the managers' own lists.
		/// </summary>
		public QuanoLix.AlfaStrArray GetErrors()
		{
			var all = new AlfaStrArray(relStatusManager.ErrorMessages);
			all.AddRange(unitManager.ErrorMessages);

			return all;
		}

		public void ClearErrors()
		{
			relStatusManager.ErrorMessages.Clear();
			unitManager.ErrorMessages.Clear();
		}

		/// <summary>
		/// A null ID counts as not open, so callers need no null check.
		/// </summary>
		public bool IsInplaceSelectorOpen(string poID)
		{
			if (poID == null) return false;

			object o = inplaceSelectorHash[poID];
			if (o != null) return true;

			return false;
		}

		/// <summary>
		/// Opening an ID twice or closing one that is not tracked does nothing, so calls need not
		/// be balanced.
		/// </summary>
		public void TrackInplaceSelector(string poID, bool bOpen)
		{
			if (poID == null) return;

			if (bOpen)
			{
				if (!inplaceSelectorHash.ContainsKey(poID))
				{
					inplaceSelectorHash.Add(poID, true);
				}
			}
			else
			{
				if (inplaceSelectorHash.ContainsKey(poID))
				{
					inplaceSelectorHash.Remove(poID);
				}
			}
		}

		/// <summary>
		/// Overwrites any earlier node for the same ID; a null node ID is stored as-is and then
		/// reads back as "".
		/// </summary>
		public void TrackExplorerSelection(string poID, string aNodeID)
		{
			if (poID == null) return;

			if (!explorerHash.ContainsKey(poID))
			{
				explorerHash.Add(poID, aNodeID);
			}
			else explorerHash[poID] = aNodeID;
		}

		/// <summary>
		/// Returns "" for a null ID, for an unknown ID, or whenever a bookmark is current.
		/// </summary>
		public string GetExplorerSelection(string poID)
		{
			if (poID == null) return "";

			// While a bookmark is active the tracked selection is ignored, even though it stays
			// stored.
			if (curBookmark != null) return "";

			object o = explorerHash[poID];
			if (o != null) return (string)o;

			return "";
		}

		/// <summary>
		/// Without a current scheme an empty array is returned rather than null.
		/// </summary>
		public QuanoLix.AlfaClassSettingsArray GetAllClassSettings()
		{
			if (curViewScheme != null)
				return ms.ViewManager.GetClassSettingsArray(curViewScheme);

			return new QuanoLix.AlfaClassSettingsArray();
		}

        /// <summary>
        /// Resolves against the current scheme and records the result in the cache. TryAdd leaves
        /// an existing entry in place, and a null result is stored but skipped by the cache lookup,
        /// so such a class is resolved again on each call.
        /// </summary>
        public AlfaClassSettings GetClassSettings(string aFullClassName, bool bMatchClassStereotype = false)
        {
            var cs = GetClassSettings(curViewScheme, aFullClassName, bMatchClassStereotype);
            _classSettings.TryAdd(aFullClassName, cs);
            return cs;
        }
        /// <summary>
        /// Resolution order: cache (current scheme only), scheme customization of the full name,
        /// then, unless a strict stereotype match is requested, the default for class plus
        /// stereotype, and finally each parent from GetAllParents, where a scheme customization is
        /// checked before that parent's default. The first non-null hit wins, and null means
        /// nothing matched.
        /// </summary>
        public AlfaClassSettings GetClassSettings(AlfaViewScheme aScheme, string aFullClassName,

                                                                    bool bMatchClassStereotype = false)
		{
            // The cache is keyed only by class name and holds the current scheme's settings, so it
            // is read only for the current scheme and not for a strict stereotype match. The cache
            // is cleared whenever the current scheme changes.
            if (aScheme == curViewScheme && !bMatchClassStereotype && _classSettings.TryGetValue(aFullClassName, out var cs) && cs is not null)
                return cs;

			// A customization counts only when its ClassSettings name is non-empty; otherwise the
			// more general lookups below apply.
			if (aScheme != null)
			{
				AlfaClassCstm cstm = aScheme.GetClassCustomization(aFullClassName);
				if (cstm != null && cstm.ClassSettings != "")
				{
					cs = ms.ViewManager.GetClassSettings(cstm);
					if (cs != null) return cs;
				}
			}

			// A strict stereotype match accepts only a customization of the exact full name, so
			// defaults and parents are never used for it.
			if (bMatchClassStereotype) return null;

			string sStereotype = "";
			// Splits a full name such as "Task:Review" into the class "Task" and the stereotype
			// "Review"; a plain name leaves the stereotype as "".
			string sClassName = AlfaClass.ParseClassName(aFullClassName, ref sStereotype);

			if (sStereotype != "")
			{
				// A stereotyped name first tries the view manager's default settings for that
				// class and stereotype before falling back to class-level settings.
				cs = ms.ViewManager.ClassSettingsArray.FindDefaultByClass(sClassName, sStereotype);
				if (cs != null) return cs;
			}

			AlfaClass o = ms.FindClassByName(sClassName);
			if (o == null) return null;

			// An unknown class ends the search with null, even if settings exist under that name.
			AlfaClassArray parents = new AlfaClassArray();
			o.GetAllParents(parents);
			for (int i = 0; i < parents.Count; i++)
			{
				if (aScheme != null)
				{
					AlfaClassCstm cstm = aScheme.GetClassCustomization(parents[i].Name);
					if (cstm != null && cstm.ClassSettings != "")
					{
						// For parents the settings are fetched by customization name and settings
						// name, while the full-name branch above passes the customization object
						// itself.
						cs = ms.ViewManager.GetClassSettings(cstm.Name, cstm.ClassSettings);
						if (cs != null) return cs;
					}
				}

				cs = ms.ViewManager.ClassSettingsArray.FindDefaultByClass(parents[i].Name);
				if (cs != null) return cs;
			}

			return null;
		}

        /// <summary>
        /// Joins class and stereotype into the full-name form and resolves it through the caching
        /// overload.
        /// </summary>
        public AlfaClassSettings GetClassSettings(string aClassName, string aStereotypeName)
		{
			return GetClassSettings(AlfaClass.ToFullClassName(aClassName, aStereotypeName));
		}

		public AlfaClassSettings GetDefaultClassSettings(string aClassName)
		{
			return ms.ViewManager.GetDefaultClassSettings(aClassName);
		}

		/// <summary>
		/// Finds the content area whose name equals ownerName and then the button whose operation
		/// name equals aBtnName; a missing settings object, content area or button yields null.
		/// </summary>
		public ClassButtonSettings GetContentAreaClassPOSettings(string aClassName,
																 string aBtnName,
																 string ownerName)
		{
			AlfaClassSettings clsSettings = this.GetClassSettings(aClassName);
			ClassContentAreaSettings ownerCA = clsSettings?.ContentAreas?.Find(ca => ca.Name.Equals(ownerName));
			return ownerCA?.ButtonSettings?.Find(btn => btn.OperName.Equals(aBtnName));
		}

		/// <summary>
		/// Reads the attribute through attrGetter and casts it to T before checking attrCond, so
		/// val is filled even when the condition fails; the return value alone tells whether val is
		/// usable.
		/// </summary>
		private bool GetClassSettingsAttrValue<T>(AlfaClassSettings cs,
												  Func<AlfaClassSettings, object> attrGetter,
												  Func<AlfaClassSettings, bool> attrCond,
												  out T val)
		{
			if (cs != null)
			{
				// The cast needs the getter's boxed value to be a T; a different runtime type
				// throws InvalidCastException here.
				val = (T)attrGetter(cs);
				return attrCond(cs);
			}

			val = default;
			return false;
		}

		/// <summary>
		/// Returns the attribute when settings exist and attrCond accepts them, otherwise
		/// defaultValue. The getters below use this with a condition that rejects unset values
		/// (blank strings, Undefined, Transparent, empty lists), so an unset attribute reads as the
		/// caller's default.
		/// </summary>
		public T GetClassSettingsAttrValue<T>(string aClassName,
											  Func<AlfaClassSettings, object> attrGetter,
											  Func<AlfaClassSettings, bool> attrCond,
											  T defaultValue,
											  bool bMatchClassStereotype = false)
		{
			var cs = GetClassSettings(aClassName, bMatchClassStereotype);
			if (cs != null && GetClassSettingsAttrValue(cs, attrGetter, attrCond, out T val))
				return val;

			return defaultValue;
		}

		/// <summary>
		/// Undefined or missing settings give SimpleEditor.
		/// </summary>
		public DefaultEditorType GetClassDefaultEditorType(string aClassName)
		{
			return GetClassSettingsAttrValue(aClassName,
											 cs => cs.DefaultEditorType,
											 cs => cs.DefaultEditorType != DefaultEditorType.Undefined,
											 DefaultEditorType.SimpleEditor);
		}

		public string GetClassDefaultEditViewName(string aClassName)
		{
			// SimpleEditor is also the default when no setting is defined. A class without an
			// edit view then reaches .Name on null here.
			if (GetClassDefaultEditorType(aClassName) == DefaultEditorType.SimpleEditor)
				return GetClassEditor(aClassName).Name;

			return GetClassWizard(aClassName);
		}

		public string GetClassContentArea(string aClassName)
		{
			return GetClassSettingsAttrValue(aClassName,
											 cs => cs.ObjectView,
											 cs => !string.IsNullOrWhiteSpace(cs.ObjectView),
											 "");
		}

		public string GetClassGraphicView(string aClassName)
		{
			return GetClassSettingsAttrValue(aClassName,
											 cs => cs.GraphicView,
											 cs => !string.IsNullOrWhiteSpace(cs.GraphicView),
											 "");
		}

		public string GetClassGuidedDataView(string aClassName)
		{
			return GetClassSettingsAttrValue(aClassName,
											 cs => cs.GuidedDataView,
											 cs => !string.IsNullOrWhiteSpace(cs.GuidedDataView),
											 "");
		}

		/// <summary>
		/// For a Runtime default editor, a class handler may generate the edit view for this
		/// operation and instance; in every other case the configured class editor is returned,
		/// which may be null.
		/// </summary>
		public QuanoLix.AlfaViewDef GetEditInfo(ClassOperation anOper, AlfaInstance anInst)
		{
			if (anInst.Reference.IsEmpty) return null;

			string sClassName = anInst.ClassAndStereotypeName;
			if (sClassName == "") return null;

			if (anInst is not null)
			{
				var edtSett = GetClassDefaultEditorType(sClassName);
				// Only Runtime editors ask the class handler for a runtime editor. If no
				// handler exists, or for any other editor type, the configured edit view is used.
				if (edtSett == DefaultEditorType.Runtime)
				{
					IClassHandler handler = ms.Solution.CreateClassHandler(anInst.Class);
					if (handler != null)
					{
						return handler.GenerateRuntimeEditor(anOper, anInst);
					}
				}
			}

			// Reached also when the handler is missing, so Runtime classes without a handler use
			// their configured edit view.
			return ms.Solution.GetClassEditor(sClassName);
		}

		/// <summary>
		/// Looks up the edit view name from the settings and turns it into a definition through the
		/// view manager; no name means null.
		/// </summary>
		public QuanoLix.AlfaViewDef GetClassEditor(string aClassName)
		{
			var edtName = GetClassSettingsAttrValue(aClassName,
													 cs => cs.EditView,
													 cs => !string.IsNullOrWhiteSpace(cs.EditView),
													 "");
			if (!string.IsNullOrWhiteSpace(edtName))
				return ms.ViewManager.GetEditViewDef(edtName);

			return null;
		}

		/// <summary>
		/// Same pattern as GetClassEditor, but through CustomEditor and GetCustomEditorDef.
		/// </summary>
		public AlfaViewDef GetClassCustomEditor(string aClassName)
		{
			var edtName = GetClassSettingsAttrValue(aClassName,
													 cs => cs.CustomEditor,
													 cs => !string.IsNullOrWhiteSpace(cs.CustomEditor),
													 "");
			if (!string.IsNullOrWhiteSpace(edtName))
				return ms.ViewManager.GetCustomEditorDef(edtName);

			return null;
		}

		public string GetClassSelector(string aClassName)
		{
			return GetClassSettingsAttrValue(aClassName,
											 cs => cs.Selector,
											 cs => !string.IsNullOrWhiteSpace(cs.Selector),
											 "");
		}

		public string GetClassMappingProperty(string aClassName)
		{
			return GetClassSettingsAttrValue(aClassName,
											 cs => cs.MappingProperty,
											 cs => !string.IsNullOrWhiteSpace(cs.MappingProperty),
											 "");
		}

		/// <summary>
		/// Returns "" whenever the class itself is unknown to the model, even if settings exist for
		/// the name.
		/// </summary>
		public string GetClassVisualizationItem(string aClassName)
		{
			string sStereotype = "";
			aClassName = AlfaClass.ParseClassName(aClassName, ref sStereotype);

			AlfaClass o = ms.FindClassByName(aClassName);
			// The stereotyped branch resolves the rebuilt "class:stereotype" name, while the plain
			// branch uses the model class's own name.
			if (o == null) return "";

			if (sStereotype != "")
			{
				AlfaClassSettings cs = GetClassSettings(aClassName + ":" + sStereotype, false);
				if (cs != null && cs.VisualizationItem != "") return cs.VisualizationItem;
			}
			else
			{
				AlfaClassSettings cs = GetClassSettings(o.Name, false);
				if (cs != null && cs.VisualizationItem != "") return cs.VisualizationItem;
			}

			return "";
		}

		/// <summary>
		/// Returns a new empty array when no settings exist, so callers can iterate without a null
		/// check.
		/// </summary>
		public QuanoLix.AlfaStrArray GetClassExcludedProperties(string aClassName)
		{
			AlfaClassSettings cs = GetClassSettings(aClassName);
			if (cs != null)
				return cs.GetExcludedProperties();

			return new QuanoLix.AlfaStrArray();
		}

		/// <summary>
		/// Falls back when the settings give no image properties: "Name" if the class has such a
		/// property, else the first simple global property, else "".
		/// </summary>
		public string GetClassImageProperties(string aClassName)
		{
			string s = GetClassSettingsAttrValue(aClassName,
											 cs => cs.ImageProperties,
											 cs => !string.IsNullOrWhiteSpace(cs.ImageProperties),
											 "");
			if (!string.IsNullOrWhiteSpace(s))
				return s;

			AlfaClass o = ms.FindClassByName(aClassName);
			if (o == null) return "";

			// Takes the first entry of GlobalProperties for which IsSimple holds, so the order of
			// that collection decides the result.
			AlfaProperty prop = o.GetProperty("Name");
			if (prop != null) return "Name";

			for (int i = 0; i < o.GlobalProperties.Count; i++)
			{
				prop = o.GlobalProperties[i];
				if (prop.IsSimple()) return prop.Name;
			}

			return "";
		}

		/// <summary>
		/// Falls back when the settings give no preview properties: the existing ones among Name,
		/// NAME, Description, DESCRIPTION and Stereotype, comma-joined, else the first simple
		/// global property, else "".
		/// </summary>
		public string GetClassPreviewProperties(string aClassName)
		{
			string s = GetClassSettingsAttrValue(aClassName,
												 cs => cs.PreviewProperties,
												 cs => !string.IsNullOrWhiteSpace(cs.PreviewProperties),
												 "");
			if (!string.IsNullOrWhiteSpace(s))
				return s;

			AlfaClass o = ms.FindClassByName(aClassName);
			if (o == null) return "";

			QuanoLix.AlfaStrArray list = new QuanoLix.AlfaStrArray();
			// Both casings are checked, so a class having both Name and NAME lists both; a class
			// with only Name and Stereotype yields "Name,Stereotype".
			if (o.HasProperty("Name")) list.Add("Name");
			if (o.HasProperty("NAME")) list.Add("NAME");
			if (o.HasProperty("Description")) list.Add("Description");
			if (o.HasProperty("DESCRIPTION")) list.Add("DESCRIPTION");
			if (o.HasProperty("Stereotype") && !list.Contains("Stereotype")) list.Add("Stereotype");

			if (list.Count > 0) return list.ToCommaString();

			for (int i = 0; i < o.GlobalProperties.Count; i++)
			{
				AlfaProperty prop = o.GlobalProperties[i];
				if (prop.IsSimple()) return prop.Name;
			}

			return "";
		}

		/// <summary>
		/// The only fallback is "Name" when the class has that property; otherwise "".
		/// </summary>
		public string GetClassSortProperties(string aClassName)
		{
			string s = GetClassSettingsAttrValue(aClassName,
												 cs => cs.SortProperties,
												 cs => !string.IsNullOrWhiteSpace(cs.SortProperties),
												 "");
			if (!string.IsNullOrWhiteSpace(s))
				return s;

			AlfaClass o = ms.FindClassByName(aClassName);
			if (o == null) return "";

			AlfaProperty prop = o.GetProperty("Name");
			if (prop != null) return "Name";

			return "";
		}

		public string GetClassFormatString(string aClassName)
		{
			return GetClassSettingsAttrValue(aClassName,
											 cs => cs.FormatString,
											 cs => !string.IsNullOrWhiteSpace(cs.FormatString),
											 "");
		}

		public string GetClassWizard(string aClassName)
		{
			return GetClassSettingsAttrValue(aClassName,
											 cs => cs.Wizard,
											 cs => !string.IsNullOrWhiteSpace(cs.Wizard),
											 "");
		}

		/// <summary>
		/// Transparent counts as no color, so a setting explicitly set to Transparent looks the
		/// same as no setting.
		/// </summary>
		public System.Drawing.Color GetClassBackgroundColor(string aClassName)
		{
			return GetClassSettingsAttrValue(aClassName,
											 cs => cs.BackColor,
											 cs => cs.BackColor != Color.Transparent,
											 Color.Transparent);
		}

		public System.Drawing.Color GetClassForegroundColor(string aClassName)
		{
			return GetClassSettingsAttrValue(aClassName,
											 cs => cs.ForeColor,
											 cs => cs.ForeColor != Color.Transparent,
											 Color.Transparent);
		}

		public string GetClassPic(string aClassName)
		{
			return GetClassSettingsAttrValue(aClassName,
											 cs => cs.Picture,
											 cs => !string.IsNullOrWhiteSpace(cs.Picture),
											 string.Empty);
		}

		/// <summary>
		/// Maps each reference to the picture of its class; the class lookup and the settings
		/// lookup run once per class ID, not once per reference. A reference whose class ID is
		/// unknown maps to null.
		/// </summary>
		public Dictionary<AlfaReference, string> GetClassPics(IEnumerable<AlfaReference> refs)
		{
			string getPicByClassId(int classId)
			{
				var clsNm = this.ms.FindClassById(classId)?.Name;
				if (clsNm is null)
					return null;

				return this.GetClassPic(clsNm);
			}

			// Distinct removes repeated references within the group, so ToDictionary below does
			// not meet the same reference twice.
			IEnumerable<KeyValuePair<AlfaReference, string>> pairWithPic(int classId, IEnumerable<AlfaReference> refs)
			{
				string pic = getPicByClassId(classId);

				return refs.Distinct()
						   .Select(r => new KeyValuePair<AlfaReference, string>(r, pic));
			}

			// For three references, two with class ID 5 and one with class ID 7, there are two
			// groups and so two picture lookups, and the dictionary holds three entries.
			return refs.GroupBy(r => r.ClassId)
					   .SelectMany(g => pairWithPic(g.Key, g))
					   .ToDictionary(r => r.Key, r => r.Value);
		}

		/// <summary>
		/// Order: the class property settings, gated by their visibility conditions when a base
		/// reference is given; then the model class's own access right; and NoAccess when the class
		/// is unknown.
		/// </summary>
		public PropAccessRight GetClassPropertyAccessRight(string aClassName,
																string aPropName,
																AlfaReference baseRef = null)
		{
			var cs = FindClassPropSettings(aClassName, aPropName);
			if (cs != null)
			{
				// Conditions are evaluated only for a granted right and a real base reference; if
				// they fail, the right drops to NoAccess, and without a base reference the
				// configured right is returned as is.
				if (cs.AccessRight != PropAccessRight.NoAccess && !AlfaReference.IsNullOrEmpty(baseRef))
				{
					var co = IsClassPropertyVisibleByClassSettingsVisibilityConditions(aClassName, aPropName, baseRef);
					if (co)
						return cs.AccessRight;

					return PropAccessRight.NoAccess;
				}
				else
					return cs.AccessRight;
			}

			// Any stereotype is dropped, because the model property rights belong to the plain
			// class.
			string sStereotype = "";
			aClassName = AlfaClass.ParseClassName(aClassName, ref sStereotype);

			AlfaClass o = ms.FindClassByName(aClassName);
			if (o != null)
				return o.GetPropAccessRight(aPropName);

			return PropAccessRight.NoAccess;
		}

        /// <summary>
        /// Returns true when no property settings exist, when the conditions pass, or when
        /// evaluating them throws; only a completed, failing evaluation hides the property.
        /// </summary>
        public bool IsClassPropertyVisibleByClassSettingsVisibilityConditions(string aClassName, string aPropName, AlfaReference baseRef = null)
        {
			var cs = FindClassPropSettings(aClassName, aPropName);
			if (cs != null)
			{
				try
				{
					// Conditions always receive a reference, so a missing one becomes
					// AlfaReference.Empty.
					if (AlfaReference.IsNullOrEmpty(baseRef))
						baseRef = AlfaReference.Empty;

					return ms.ExecuteConditions(cs.VisibilityConditions, string.Format(Tr.Translate("Class Setting {0} Property {1}"), aClassName, aPropName), new AlfaNameValueCollection(), baseRef, AlfaReference.Empty, false).IsOk;
				}
				catch (Exception ex)
				{
					// The exception is logged and the property stays visible through the final
					// return true.
					LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
				}
			}
			else
				return true;

			return true;
        }

        /// <summary>
        /// An empty or null caption in the settings falls through to the model class caption, and
        /// bReturnNameIfCaptionEmpty is passed on to it.
        /// </summary>
        public string GetClassPropertyCaption(string aClassName, string aPropName,
										 bool bReturnNameIfCaptionEmpty = true)
		{
			var cs = FindClassPropSettings(aClassName, aPropName);
			if (cs != null && !string.IsNullOrEmpty(cs.Caption))
				return cs.Caption;

			string sStereotype = "";
			aClassName = AlfaClass.ParseClassName(aClassName, ref sStereotype);

			AlfaClass o = ms.FindClassByName(aClassName);
			if (o != null)
				return o.GetPropertyCaption(aPropName, bReturnNameIfCaptionEmpty);

			return "";
		}

		public string GetClassPropertyHint(string aClassName,
												string aPropName)
		{
			var cs = FindClassPropSettings(aClassName, aPropName);
			if (cs != null && !string.IsNullOrEmpty(cs.Hint))
				return cs.Hint;

			string sStereotype = "";
			aClassName = AlfaClass.ParseClassName(aClassName, ref sStereotype);

			AlfaClass o = ms.FindClassByName(aClassName);
			if (o != null)
				return o.GetPropertyHint(aPropName);

			return "";
		}

		/// <summary>
		/// A null EnableForDataCaptureTemplates means the setting is unset, so the model class
		/// decides; an unknown class gives false.
		/// </summary>
		public bool EnablePropertyForDataCaptureTemplates(string aClassName,
														  string aPropName)
		{
			var cs = FindClassPropSettings(aClassName, aPropName);
			if (cs != null)
			{
				if (cs.EnableForDataCaptureTemplates != null)
					return cs.EnableForDataCaptureTemplates.Value;
			}

			string sStereotype = "";
			aClassName = AlfaClass.ParseClassName(aClassName, ref sStereotype);

			AlfaClass o = ms.FindClassByName(aClassName);
			if (o != null)
				return o.EnablePropertyForDataCaptureTemplates(aPropName);

			return false;
		}

		/// <summary>
		/// Order: the selector in the property settings, then the model property's own selector,
		/// then the class selector of the property's first type in TypeInfo; otherwise "".
		/// </summary>
		public string GetClassPropertySelector(string aClassName, string aPropName,
											   Func<AlfaProperty> propProvider)
		{
			var cs = FindClassPropSettings(aClassName, aPropName);

			if (cs != null &&
				!string.IsNullOrWhiteSpace(cs.Selector))
				return cs.Selector;

			var prop = propProvider();
			if (prop != null)
			{
				var selName = prop.Selector;
				if (!string.IsNullOrEmpty(selName))
					return selName;

				// Only the first declared type is used, so a property with several types takes the
				// selector of the first.
				var type = prop.TypeInfo?.FirstOrDefault();
				if (string.IsNullOrEmpty(type))
					return string.Empty;

				return GetClassSelector(type);
			}

			return string.Empty;
		}

		/// <summary>
		/// Settings decide when HideSelector is set; otherwise the model property decides, and
		/// without a model property the selector is hidden.
		/// </summary>
		public bool ShouldHideClassPropertySelector(string aClassName, string aPropName,
													Func<AlfaProperty> propProvider)
		{
			var prop = FindClassPropSettings(aClassName, aPropName);
			if (prop != null)
			{
				if (prop.HideSelector != null)
					return prop.HideSelector.Value;
			}

			var mdlProp = propProvider();
			return mdlProp?.HideSelector ?? true;
		}

		/// <summary>
		/// Throws if aClassName is null, because Split is called without a check.
		/// </summary>
		public ClassOperation GetClassOperation(string aClassName, ButtonOperation aOperType)
		{
            // Keeps the part before the first colon, so "Task:Review" searches the operations of
            // "Task".
            aClassName = aClassName.Split(":")[0];

            AlfaClass o = ms.FindClassByName(aClassName);
			if (o == null) return null;

			return o.Operations.Find(op => op.Type == aOperType);
		}

		/// <summary>
		/// Searches the operation settings of the full name and, if the name has a stereotype, of
		/// the plain class; returns null when neither defines the operation.
		/// </summary>
		private QuanoLix.ClassOperSettings GetDefinedClassOperationSettings(string aClassName, string anOperName)
		{
			// The condition makes the helper return the Operations list only when it contains the
			// operation, otherwise an empty array, so the Find after it yields null in that case.
			var sett = GetClassSettingsAttrValue(aClassName,
												 cs => cs.Operations,
												 cs => cs.Operations.Find(o => o.OperName == anOperName) != null,
												 new ClassOperSettingsArray())
					   .Find(o => o.OperName == anOperName);

			if (sett != null)
				return sett;

			string sStereotype = "";
			aClassName = AlfaClass.ParseClassName(aClassName, ref sStereotype);

			// Only a stereotyped name gets this second lookup, so "Task:Review" also tries "Task",
			// while "Task" is not looked up twice.
			if (StringExtensions.IsDefined(sStereotype))
			{
				sett = GetClassSettingsAttrValue(aClassName,
												 cs => cs.Operations,
												 cs => cs.Operations.Find(o => o.OperName == anOperName) != null,
												 new ClassOperSettingsArray())
					   .Find(o => o.OperName == anOperName);

				if (sett != null)
					return sett;
			}

			return null;
		}

		/// <summary>
		/// Never returns null: defined settings, the model operation of the class, the global
		/// settings pseudo-class, the global model class and finally HiddenButById are tried in
		/// that order.
		/// </summary>
		public QuanoLix.ClassOperSettings GetClassOperationSettings(string aClassName, string anOperName)
		{
			var retVal = GetDefinedClassOperationSettings(aClassName, anOperName);
			if (retVal != null)
				return retVal;


			// Settings are built from the model operation, copying access, caption and location.
			var cls = ms.FindClassByName(aClassName);
			if (cls != null)
			{
				var op = cls.Operations.Find(op => op.Name == anOperName);
				if (op != null)
					return new ClassOperSettings
					{
						AccessRight = op.Access,
						Caption = op.Caption,
						Location = op.Location
					};
			}


			// "ALFA_GLOBAL_CLASS_SETTINGS" is resolved like any class name, so its settings come
			// from the current scheme too.
			retVal = GetClassSettingsAttrValue("ALFA_GLOBAL_CLASS_SETTINGS",
											 cs => cs.Operations,
											 cs => cs.Operations.Find(o => o.OperName == anOperName) != null,
											 new ClassOperSettingsArray())
					   .Find(o => o.OperName == anOperName);
			if (retVal != null)
				return retVal;

			// Settings built from the global model class copy access, caption and operation name.
			var globalClass = ms.FindClassByName("ALFA_GLOBAL_CLASS_SETTINGS");
			if (globalClass != null)
			{
				var op = globalClass.Operations.Find(op => op.Name == anOperName);
				if (op != null)
					return new ClassOperSettings
					{
						AccessRight = op.Access,
						Caption = op.Caption,
						OperName = op.Name
					};
			}

			// When nothing defines the operation, its button is hidden.
			return new ClassOperSettings
			{
				AccessRight = ButtonAccessRight.HiddenButById
			};
		}

		public bool IsClassOperationSettingExist(string aClassName, string anOperName)
		{
			return GetDefinedClassOperationSettings(aClassName, anOperName) != null;
		}

		/// <summary>
		/// Searches button settings for the given presentation object in three sources: the class's
		/// settings; then the presentation items' classes (when the button has no class name) or
		/// the button's own class; and then the global settings if still no matching presentation
		/// settings are found. The first hit is returned; otherwise null.
		/// </summary>
		public QuanoLix.ClassButtonSettings GetClassPOButtonSettings(string aClassName,
															 QuanoLix.AlfaButton aBtn,
															 string aPOName, string ownerType,
															 string ownerName,
															 bool bMatchClassStereotype = false)
		{
			var poSetsArray = GetClassSettingsAttrValue(aClassName,
														cs => cs.POSettings,
														cs => cs.POSettings.Find(o => o.Name == aPOName) != null,
														new ClassPOSettingsArray());
			// Names are compared here without regard to case, while the condition above compares
			// exactly, so the list is returned only when some entry matches with exact case.
			var poSets = poSetsArray.FindAll(itm => string.Equals(itm.Name, aPOName, StringComparison.OrdinalIgnoreCase));

			ClassButtonSettings btnSetting = null;
			// The lambda reads the captured poSets variable, so each reassignment below changes
			// what the next call searches.
			Func<ClassButtonSettings> btnSettsGetter = () =>
			{
				if (poSets == null)
					return null;

				foreach (var itm in poSets)
				{
					// Within each presentation settings entry the most specific match wins:
					// operation, owner type and owner name; then operation and owner type with an
					// empty owner name; then operation only with both owner fields empty.
					if ((btnSetting = itm.ButtonSettings.Find(o => o.OperName == aBtn.Name && o.OwnerType == ownerType && o.OwnerName == ownerName)) != null)
						return btnSetting;
					else if ((btnSetting = itm.ButtonSettings.Find(o => o.OperName == aBtn.Name && o.OwnerType == ownerType && string.IsNullOrEmpty(o.OwnerName))) != null)
						return btnSetting;
					else if ((btnSetting = itm.ButtonSettings.Find(o => o.OperName == aBtn.Name && string.IsNullOrEmpty(o.OwnerType) && string.IsNullOrEmpty(o.OwnerName))) != null)
						return btnSetting;
				}

				return null;
			};

			if ((btnSetting = btnSettsGetter()) != null)
				return btnSetting;

			// A button without its own class name borrows the settings of the first presentation
			// item class that has matching presentation settings.
			if (StringExtensions.IsEmptyOrNull(aBtn.ClassName))
			{
				QuanoLix.AlfaPresentationDef pos = this.ms.ViewManager.GetPresentationDef(aPOName);
				if (pos != null)
				{
					for (int i = 0; i < pos.Items.Count; i++)
					{
						poSetsArray = GetClassSettingsAttrValue(pos.Items[i].ClassName,
																cs => cs.POSettings,
																cs => cs.POSettings.Find(o => o.Name == aPOName) != null,
																new ClassPOSettingsArray());
						poSets = poSetsArray.FindAll(itm => string.Equals(itm.Name, aPOName, StringComparison.OrdinalIgnoreCase));

						// Stops at the first item with matches; if none has any, poSets holds the
						// empty result of the last item.
						if (poSets != null && poSets.Any())
							break;
					}
				}
			}
			else
			{
				poSetsArray = GetClassSettingsAttrValue(aBtn.ClassName,
														cs => cs.POSettings,
														cs => cs.POSettings.Find(o => o.Name == aPOName) != null,
														new ClassPOSettingsArray());
				poSets = poSetsArray.FindAll(itm => string.Equals(itm.Name, aPOName, StringComparison.OrdinalIgnoreCase));
			}

			if ((btnSetting = btnSettsGetter()) != null)
				return btnSetting;

			// Global settings are read only when no presentation settings were found at all; found
			// entries that merely lack the button do not trigger it.
			if (poSets == null || !poSets.Any())
			{
				poSetsArray = GetClassSettingsAttrValue("ALFA_GLOBAL_CLASS_SETTINGS",
														cs => cs.POSettings,
														cs => cs.POSettings.Find(o => o.Name == aPOName) != null,
														new ClassPOSettingsArray());
				poSets = poSetsArray.FindAll(itm => string.Equals(itm.Name, aPOName, StringComparison.OrdinalIgnoreCase));
			}

			if ((btnSetting = btnSettsGetter()) != null)
				return btnSetting;

			return null;
		}

		/// <summary>
		/// Looks for a non-empty caption of the named view: first under the full name, then under
		/// the plain class if a stereotype was given, then in the global settings; otherwise "".
		/// </summary>
		public string GetClassViewCaptionSettings(string aClassName, string aViewName)
		{
			ClassViewSettings cs = GetClassSettingsAttrValue(aClassName,
															 cs => cs.Views,
															 cs => cs.Views.Find(o => o.Name == aViewName) != null,
															 new ClassViewSettingsArray())
								   .Find(o => o.Name == aViewName);
			if (cs != null && StringExtensions.IsDefined(cs.Caption)) return cs.Caption;

			string sStereotype = "";
			aClassName = AlfaClass.ParseClassName(aClassName, ref sStereotype);

			// A set caption is required at each step, so an entry with an empty caption lets the
			// search go on to the next source.
			if (StringExtensions.IsDefined(sStereotype))
			{
				cs = GetClassSettingsAttrValue(aClassName,
												cs => cs.Views,
												cs => cs.Views.Find(o => o.Name == aViewName) != null,
												new ClassViewSettingsArray())
					   .Find(o => o.Name == aViewName);
				if (cs != null && StringExtensions.IsDefined(cs.Caption)) return cs.Caption;
			}

			cs = GetClassSettingsAttrValue("ALFA_GLOBAL_CLASS_SETTINGS",
											cs => cs.Views,
											cs => cs.Views.Find(o => o.Name == aViewName) != null,
											new ClassViewSettingsArray())
					   .Find(o => o.Name == aViewName);
			if (cs != null && StringExtensions.IsDefined(cs.Caption)) return cs.Caption;

			return "";
		}

		public string GetClassViewDescriptionSettings(string aClassName, string aViewName)
		{
			ClassViewSettings cs = GetClassSettingsAttrValue(aClassName,
															 cs => cs.Views,
															 cs => cs.Views.Find(o => o.Name == aViewName) != null,
															 new ClassViewSettingsArray())
								   .Find(o => o.Name == aViewName);
			if (cs != null && StringExtensions.IsDefined(cs.Description)) return cs.Description;

			string sStereotype = "";
			aClassName = AlfaClass.ParseClassName(aClassName, ref sStereotype);

			if (StringExtensions.IsDefined(sStereotype))
			{
				cs = GetClassSettingsAttrValue(aClassName,
												cs => cs.Views,
												cs => cs.Views.Find(o => o.Name == aViewName) != null,
												new ClassViewSettingsArray())
					   .Find(o => o.Name == aViewName);
				if (cs != null && StringExtensions.IsDefined(cs.Description)) return cs.Description;
			}

			cs = GetClassSettingsAttrValue("ALFA_GLOBAL_CLASS_SETTINGS",
											cs => cs.Views,
											cs => cs.Views.Find(o => o.Name == aViewName) != null,
											new ClassViewSettingsArray())
					   .Find(o => o.Name == aViewName);
			if (cs != null && StringExtensions.IsDefined(cs.Description)) return cs.Description;

			return "";
		}

		/// <summary>
		/// Class settings first and global settings second; unlike the caption lookups there is no
		/// stereotype-free retry, and the result may be null.
		/// </summary>
		public ClassContentAreaSettings GetClassContentAreaSettings(string aClassName, string caName)
		{
			ClassContentAreaSettings cs = GetClassSettingsAttrValue(aClassName,
																	cs => cs.ContentAreas,
																	cs => cs.ContentAreas.Find(o => o.Name == caName) != null,
																	new ClassContentAreaSettingsArrays())
										  .Find(cs => cs.Name == caName);
			if (cs != null) return cs;

			cs = GetClassSettingsAttrValue("ALFA_GLOBAL_CLASS_SETTINGS",
											cs => cs.ContentAreas,
											cs => cs.ContentAreas.Find(o => o.Name == caName) != null,
											new ClassContentAreaSettingsArrays())
										  .Find(cs => cs.Name == caName);
			return cs;
		}

		public ClassViewSettings GetClassViewSettings(string aClassName, string viewName)
		{
			ClassViewSettings cs = GetClassSettingsAttrValue(aClassName,
																	cs => cs.Views,
																	cs => cs.Views.Find(o => o.Name == viewName) != null,
																	new ClassViewSettingsArray())
										  .Find(cs => cs.Name == viewName);
			if (cs != null) return cs;

			cs = GetClassSettingsAttrValue("ALFA_GLOBAL_CLASS_SETTINGS",
											cs => cs.Views,
											cs => cs.Views.Find(o => o.Name == viewName) != null,
											new ClassViewSettingsArray())
										  .Find(cs => cs.Name == viewName);
			return cs;
		}

		public ClassReportSettings GetClassReportSettings(string aClassName, string repName)
		{
			ClassReportSettings cs = GetClassSettingsAttrValue(aClassName,
																cs => cs.Reports,
																cs => cs.Reports.Find(o => o.Name == repName) != null,
																new ClassReportSettingsArray())
									 .Find(cs => cs.Name == repName);
			if (cs != null) return cs;

			cs = GetClassSettingsAttrValue("ALFA_GLOBAL_CLASS_SETTINGS",
											cs => cs.Reports,
											cs => cs.Reports.Find(o => o.Name == repName) != null,
											new ClassReportSettingsArray())
									 .Find(cs => cs.Name == repName);
			return cs;
		}

		/// <summary>
		/// Class settings first and global settings second; null when neither defines the editor.
		/// </summary>
		public ClassEditorSettings GetClassEditorSettings(string aClassName, string edtName)
		{
			// The name passes through TrimEnd with "_Customized" before matching, so entries are
			// looked up by the trimmed name.
			edtName = edtName.TrimEnd("_Customized");

			ClassEditorSettings cs = GetClassSettingsAttrValue(aClassName,
																cs => cs.Editors,
																cs => cs.Editors.Find(o => o.Name == edtName) != null,
																new ClassEditorSettingsArray())
									 .Find(cs => cs.Name == edtName);
			if (cs != null) return cs;

			cs = GetClassSettingsAttrValue("ALFA_GLOBAL_CLASS_SETTINGS",
											cs => cs.Editors,
											cs => cs.Editors.Find(o => o.Name == edtName) != null,
											new ClassEditorSettingsArray())
									 .Find(cs => cs.Name == edtName);
			return cs;
		}

		public ClassCustomEditorSettings GetClassCustomEditorSettings(string aClassName, string edtName)
		{
			ClassCustomEditorSettings cs = GetClassSettingsAttrValue(aClassName,
																cs => cs.CustomEditors,
																cs => cs.CustomEditors.Find(o => o.Name == edtName) != null,
																new ClassCustomEditorSettingsArray())
										   .Find(cs => cs.Name == edtName);
			if (cs != null) return cs;

			cs = GetClassSettingsAttrValue("ALFA_GLOBAL_CLASS_SETTINGS",
											cs => cs.CustomEditors,
											cs => cs.CustomEditors.Find(o => o.Name == edtName) != null,
											new ClassCustomEditorSettingsArray())
										   .Find(cs => cs.Name == edtName);
			return cs;
		}

		/// <summary>
		/// Class settings first and global settings second; null when neither defines the
		/// workspace.
		/// </summary>
		public ClassObjectViewWorkspaceSettings GetClassWorkspaceSettings(string aClassName, string wsName)
		{
			var cs = GetClassSettingsAttrValue(aClassName,
																cs => cs.Workspaces,
																cs => cs.Workspaces.Find(o => o.Name == wsName) != null,
                                                                           new List<ClassObjectViewWorkspaceSettings>())
										   .Find(cs => cs.Name == wsName);

			if (cs != null) return cs;

			cs = GetClassSettingsAttrValue("ALFA_GLOBAL_CLASS_SETTINGS",
											cs => cs.Workspaces,
											cs => cs.Workspaces.Find(o => o.Name == wsName) != null,
											new List<ClassObjectViewWorkspaceSettings>())
										   .Find(cs => cs.Name == wsName);
			return cs;
		}

		/// <summary>
		/// A settings object with an empty report list counts as unset and yields a new empty
		/// array.
		/// </summary>
		public AlfaStrArray GetClassChartViewSupplementaryReports(string aClassName)
		{
			return GetClassSettingsAttrValue(aClassName,
											 cs => cs.SupplementaryReports,
											 cs => cs.SupplementaryReports.Count > 0,
											 new AlfaStrArray());
		}

		/// <summary>
		/// Only a customization of this exact name in the current scheme is checked: no cache, no
		/// stereotype stripping and no parent walk. Without a scheme or customization the class is
		/// not excluded.
		/// </summary>
		public bool IsClassExcluded(string aClassName)
		{
			if (curViewScheme != null)
			{
				AlfaClassCstm cstm = curViewScheme.GetClassCustomization(aClassName);
				if (cstm != null)
				{
					QuanoLix.AlfaClassSettings cs;
					cs = cs = ms.ViewManager.GetClassSettings(cstm);
					if (cs != null)
						return cs.IsExlcuded;
				}
			}

			return false;
		}

		/// <summary>
		/// A class with no resolved settings is never searchable.
		/// </summary>
		public bool IsClassSearchable(string aClassName)
		{
			QuanoLix.AlfaClassSettings cs = GetClassSettings(aClassName, false);
			return cs != null && cs.Searchable;
		}

		/// <summary>
		/// A view object is excluded if it is itself hidden, if any of its base classes is
		/// excluded, or, for view definitions, if the current scheme excludes the view by name.
		/// </summary>
		public bool IsViewExcluded(QuanoLix.AlfaObjectDef aViewObj)
		{
			// A hidden workspace is excluded at once; a visible one has no base classes here and
			// reaches the final return false.
			if (aViewObj is QuanoLix.AlfaWorkSpaceDef && !((QuanoLix.AlfaWorkSpaceDef)aViewObj).Visible)
				return true;

			var vbcs = new QuanoLix.AlfaStrArray();

			if (aViewObj is QuanoLix.AlfaAppDef)
			{
				QuanoLix.AlfaAppDef app = (QuanoLix.AlfaAppDef)aViewObj;
				if (!app.Visible) return true;
				vbcs = app.BaseClasses;
			}
			else if (aViewObj is QuanoLix.AlfaExplorerDef)
			{
				QuanoLix.AlfaExplorerDef explorer = (QuanoLix.AlfaExplorerDef)aViewObj;
				if (!explorer.Visible) return true;
				vbcs = explorer.BaseClasses;
			}
			else if (aViewObj is QuanoLix.AlfaViewDef)
			{
				QuanoLix.AlfaViewDef view = (QuanoLix.AlfaViewDef)aViewObj;
				if (!view.Visible) return true;
				vbcs = view.BaseClasses;
			}
			else if (aViewObj is QuanoLix.AlfaObjectViewDef)
			{
				QuanoLix.AlfaObjectViewDef objView = (QuanoLix.AlfaObjectViewDef)aViewObj;
				// An object view contributes at most its own class name as base class.
				if (!string.IsNullOrEmpty(objView.ClassName)) vbcs.Add(objView.ClassName);
			}

			for (int i = 0; i < vbcs.Count; i++)
			{
				string sClass = vbcs[i];
				if (IsClassExcluded(sClass))
					return true;
			}

			// The scheme's view exclusion list applies only to view definitions and only when a
			// scheme is current.
			if (aViewObj is QuanoLix.AlfaViewDef)
			{
				bool vbExcluded = false;
				if (curViewScheme != null)
				{
					vbExcluded = curViewScheme.IsViewExcluded(aViewObj.Name);
				}

				return vbExcluded;
			}

			return false;
		}

		/// <summary>
		/// An unknown graphic view name counts as excluded.
		/// </summary>
		public bool IsViewExcluded(string aViewName)
		{
			QuanoLix.AlfaViewDef view = ms.ViewManager.GetGraphicViewDef(aViewName);
			return view == null || IsViewExcluded(view);
		}

		/// <summary>
		/// Any failure of the lookup is logged and null is returned.
		/// </summary>
		public QuanoLix.AlfaViewMapEntry GetViewMapEntry(string aType, string aName)
		{
			try
			{
				return ms.ViewManager.ViewMap.GetViewMapEntry(aType, aName);
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
			}

			return null;
		}

		public bool IsAnyClassExcluded(QuanoLix.AlfaStrArray anArray)
		{
			for (int i = 0; i < anArray.Count; i++)
			{
				string sClass = anArray[i];
				if (IsClassExcluded(sClass))
					return true;
			}

			return false;
		}

		/// <summary>
		/// The first call runs the indicator query; unknown keys give null.
		/// </summary>
		public IndicatorVisualization GetIndicatorVisualization(string aKey)
		{
			if (indicatorsHash.Value.TryGetValue(aKey, out var iv))
				return iv;

			return null;
		}

		/// <summary>
		/// Replaces any earlier value stored under the same key.
		/// </summary>
		public void SetSettings(string aKey, Object aSettings)
		{
			settingsHash[aKey] = aSettings;
		}

		public Object GetSettings(string aKey)
		{
			return settingsHash[aKey];
		}

		/// <summary>
		/// Builds a one-row dataset with the properties to preview for an instance: properties from
		/// the settings (stereotyped name first, then plain class), filtered to those that support
		/// SQL search, else the default name and description columns, plus Stereotype. Values are
		/// then translated, some columns merged, and indicator type details added for indicator
		/// classes. Returns null when the query finds no row.
		/// </summary>
		public AlfaDataSet GetPreviewDataSet(AlfaInstance anInst)
		{
			AlfaClass oClass = anInst.Class;
			AlfaStrArray vbProps = new AlfaStrArray();

			AlfaClassSettings cs = GetClassSettings(anInst.ClassAndStereotypeName);
			// Settings without preview properties for the stereotyped name fall back to the plain
			// class's settings.
			if (cs == null || string.IsNullOrEmpty(cs.PreviewProperties)) cs = GetClassSettings(anInst.Class.Name);

			if (cs != null && !string.IsNullOrEmpty(cs.PreviewProperties))
			{
				vbProps = new AlfaStrArray(cs.PreviewProperties, ',');

				// The loop runs backwards so that RemoveAt does not shift entries that are still
				// to be checked.
				for (int i = vbProps.Count - 1; i >= 0; i--)
				{
					AlfaProperty prop = oClass.GetProperty(vbProps[i]);
					if (prop == null || !prop.SupportsSqlSearch())
						vbProps.RemoveAt(i);
				}
			}

			// If every configured property was filtered out, the default names are used just as if
			// none had been configured.
			if(vbProps.Count == 0)
			{
				if (oClass.HasProperty("Name")) vbProps.Add("Name");
				if (oClass.HasProperty("NAME")) vbProps.Add("NAME");
				if (oClass.HasProperty("Description")) vbProps.Add("Description");
				if (oClass.HasProperty("DESCRIPTION")) vbProps.Add("DESCRIPTION");
			}

			// Stereotype is added even when configured properties were used, so its caption can be
			// translated below.
			if (oClass.HasProperty("Stereotype") && !vbProps.Contains("Stereotype")) vbProps.Add("Stereotype");

			AlfaSql oSql = new AlfaSql(oClass.Name, vbProps.ToCommaString());
			// The instance reference is formatted straight into the filter string.
			oSql.Where = String.Format("REFSTR = '{0}'", anInst.Reference);
			AlfaDataSet ds = ms.GetDataSet(oSql);
			if (AlfaDataSet.IsNullOrEmpty(ds)) return null;

			//properties with enumerated types needs to be manually translated
			for (int i = 0; i < vbProps.Count; i++)
			{
				// The loop index serves as the column index for TranslateEnumValues, so the
				// dataset columns must follow the order of vbProps; a stereotype value is replaced
				// by the translated caption of the matching class stereotype.
				AlfaProperty prop = oClass.GetProperty(vbProps[i]);
				if (prop.IsReference()) continue;
				if (!string.IsNullOrEmpty(prop.EnumInfo))
				{
					ds.TranslateEnumValues(i);
				}
				else if (prop.Name == "Stereotype")
				{
					// Row 0 is read because the query filters on one reference.
					AlfaStrValue sv = (AlfaStrValue)ds.GetValue(0, "Stereotype");
					if (sv != null && sv.Defined())
					{
						string s = sv.Datum;
						if (!string.IsNullOrEmpty(s))
						{
							AlfaStereotype ster = oClass.Stereotypes.Find(s);
							if(ster != null) sv.TranslatedDatum = Tr.TranslateMM(ster.Caption);
						}
					}
				}
				else if (prop.TranslatableMM)
				{
					AlfaValue val = ds.GetValue(0, prop.Name);
					if (!AlfaValue.IsNullOrEmpty(val))
					{
						AlfaValue.TranslateMM(val);
					}
				}
			}

			// Version is merged into Name with a translated "v." between them, for example "Plan"
			// and "2" become "Plan v. 2".
			if (ds.Columns.IndexOf("Name") != -1 && ds.Columns.IndexOf("Version") != -1)
			{
				ds.JoinColumns("Name,Version", "Name", " " + Tr.Translate("v.") + " ");
			}

			// This runs after the version merge, so LevelID "1.2" with that name gives "1.2 Plan
			// v. 2".
			if (ds.Columns.IndexOf("LevelID") != -1 && ds.Columns.IndexOf("Name") != -1)
			{
				ds.JoinColumns("LevelID,Name", "Name", " ");
			}

			// Indicator type details are added only for classes listed in
			// QueryPropertyIndicatorClasses.
			if (AlfaQueryProperty.QueryPropertyIndicatorClasses.Contains(oClass.Name))
				AddIndicatorTypePreview(anInst, ds);

			return ds;
		}

		/// <summary>
		/// A class with stereotypes is offered only as its "class:stereotype" variants, each
		/// captioned with the stereotype caption; the bare class is listed only when it has no
		/// stereotypes. Excluded or non-searchable entries are skipped.
		/// </summary>
		public AlfaValArray GetAllSearchableClasses()
		{
			AlfaValArray list = new AlfaValArray();
			for (int i = 0; i < ms.Classes.Count; i++)
			{
				AlfaClass oClass = ms.Classes[i];
				// Each variant is checked separately, so a stereotype can be searchable while a
				// sibling stereotype of the same class is not.
				if (oClass.Stereotypes.Count > 0)
				{
					for (int j = 0; j < oClass.Stereotypes.Count; j++)
					{
						string s = oClass.Name + ":" + oClass.Stereotypes[j].Name;
						if (ms.Solution.IsClassExcluded(s)) continue;
						if (!ms.Solution.IsClassSearchable(s)) continue;

						AlfaStrValue sv = new AlfaStrValue();
						sv.Datum = s;
						sv.TranslatedDatum = Tr.TranslateMM(oClass.Stereotypes[j].Caption);
						list.Add(sv);
					}
				}
				else
				{
					if (ms.Solution.IsClassExcluded(oClass.Name)) continue;
					if (!ms.Solution.IsClassSearchable(oClass.Name)) continue;

					AlfaStrValue sv = new AlfaStrValue();
					sv.Datum = oClass.Name;
					sv.TranslatedDatum = Tr.TranslateMM(oClass.Caption);
					list.Add(sv);
				}
			}

			return list;
		}

		/// <summary>
		/// Keeps global properties that are sortable, not private and searchable, in their original
		/// order.
		/// </summary>
		public AlfaPropertyArray GetSearchableProperties(AlfaClass aClass)
		{
			AlfaPropertyArray list = new AlfaPropertyArray();
			AlfaPropertyArray props = aClass.GlobalProperties;
			for (int j = 0; j < props.Count; j++)
			{
				AlfaProperty prop = props[j];
				if (prop != null && prop.IsSortable && !prop.IsPrivate && prop.Searchable)
				{
					list.Add(prop);
				}
			}

			return list;
		}

		/// <summary>
		/// Returns the names of the properties in the class settings whose Group contains the given
		/// group name; no settings or no matches give an empty array.
		/// </summary>
		public QuanoLix.AlfaStrArray GetPropertiesByGroupFromClassSettings(string sClassName, string sPropGrpName)
		{
			var grpProperties = new AlfaStrArray();
			var cls = GetClassSettings(sClassName);

			if (cls == null)
				return grpProperties;

            cls.Properties.ForEach(item =>
            {
                // A null or empty group list excludes the property.
                if (item.Group is null || !item.Group.Any() || !item.Group.Contains(sPropGrpName)) 
					return;

                grpProperties.Add(item.PropName);
            });
            return grpProperties;
		}

		/// <summary>
		/// Adds translated description and range columns of the instance's indicator type to row 0;
		/// without an indicator type reference or instance the dataset stays unchanged.
		/// </summary>
		void AddIndicatorTypePreview(AlfaInstance anInst, AlfaDataSet ds)
		{
			AlfaRefValue rv = anInst.GetRefValue("IndicatorType");
			if (AlfaValue.IsNullOrEmpty(rv)) return;

			AlfaInstance inst = ms.GetInstance(rv.Datum);
			if (inst == null) return;

			// The columns are filled under internal names and renamed to translated captions only
			// after the values are written.
			ds.AddColumn("INDTYPEDESCR", AlfaValueType.Text, false);
			ds.AddColumn("INDTYPERANGE", AlfaValueType.Text, false);

			//Translation reqiured
			AlfaTextValue tv = (AlfaTextValue)inst.GetTextValue("Description");
			if (tv != null) ds.PutValue(0, "INDTYPEDESCR", tv.ToTranslatedString());

			tv = (AlfaTextValue)inst.GetTextValue("Range");
			if (tv != null) ds.PutValue(0, "INDTYPERANGE", tv.ToTranslatedString());

			// Renaming last keeps the PutValue calls independent of the current language.
			ds.RenameColumn("INDTYPEDESCR", Tr.Translate("Indicator Type Description"));
			ds.RenameColumn("INDTYPERANGE", Tr.Translate("Indicator Type Range"));
		}
		/// <summary>
		/// The settings' property list is returned only when HasProperty finds aPropName in it;
		/// otherwise the empty default array gives null. A case-insensitive match is preferred, and
		/// if none is found in a returned list, its first entry is used.
		/// </summary>
		public QuanoLix.AlfaClassPropSettings FindClassPropSettings(string aClassName, string aPropName)
		{
			var toRet = GetClassSettingsAttrValue(aClassName,
											cs => cs.Properties,
											cs => cs.Properties.HasProperty(aPropName),
											new AlfaClassPropSettingsArray());

			// Names differing only in case match, so "name" finds the settings of "Name".
			var findRes = toRet.Find(prop => string.Equals(prop.PropName, aPropName, StringComparison.OrdinalIgnoreCase));
			if (findRes == null && toRet.Count > 0)
				findRes = toRet.First();

			return findRes;
		}

		/// <summary>
		/// For each parent class from GetAllParents that has a code executor and a method of type
		/// OnAfterCreateInstance, runs that method with the new instance as its only argument, in
		/// the order of the parents array.
		/// </summary>
		public void AfterCreateInstance(AlfaInstance anInst)
		{
			AlfaClassArray parents = new AlfaClassArray();
			anInst.Class.GetAllParents(parents);
			for (int i=0; i < parents.Count; i++)
			{
				QuanoLix.AlfaCodeExecutor ce = parents[i].CodeExecutor;
				if (ce != null)
				{
					AlfaMethod oper = parents[i].FindMethodByType(CLASS_AFTERCREATEINSTANCE_METHOD);
					if (oper != null)
					{
						Object[] args = { anInst };
						ce.Execute(ms.Context, oper.MethodInfo, args);
					}
				}
			}
		}

		/// <summary>
		/// Creation is delegated to ClassOperationCodeHandler; the name and reference overloads
		/// return null for an unknown class.
		/// </summary>
		public IClassHandler CreateClassHandler(AlfaClass aClass)
		{
			return AlfaCore.ClassModel.ClassOperationCodeHandler.CreateClassHandler(this.ms, aClass);
		}

		public IClassHandler CreateClassHandler(AlfaReference aRef)
		{
			AlfaClass oClass = this.ms.FindClassById(aRef.ClassId);
			if (oClass == null)
				return null;

			return AlfaCore.ClassModel.ClassOperationCodeHandler.CreateClassHandler(this.ms, oClass);
		}

		public IClassHandler CreateClassHandler(string aClassName)
		{
			AlfaClass oClass = this.ms.FindClassByName(aClassName);
			if (oClass == null)
				return null;

			return AlfaCore.ClassModel.ClassOperationCodeHandler.CreateClassHandler(this.ms, oClass);
		}

		/// <summary>
		/// Without a handler every operation counts as enabled.
		/// </summary>
		public bool IsClassOperationEnabled(ClassOperation oper, AlfaClass operOwner)
		{
			IClassHandler handler = AlfaCore.ClassModel.ClassOperationCodeHandler.CreateClassHandler(this.ms, operOwner);
			if (handler == null)
				return true;

			return handler.IsClassOperationEnabled(oper, operOwner);
		}

		public (AlfaViewType, string) GetClassOperationView(ClassOperation oper, AlfaClass operOwner)
		{
			IClassHandler handler = AlfaCore.ClassModel.ClassOperationCodeHandler.CreateClassHandler(this.ms, operOwner);
			if (handler != null)
				return handler.GetClassOperationView(oper, operOwner);
			else
				return (AlfaViewType.None, string.Empty);
		}

		/// <summary>
		/// The end info is created before the handler runs and is returned even without a handler,
		/// so the caller always gets an object to pass to ExecuteEndClassOperation.
		/// </summary>
		public ClassOperationEndInfo ExecuteClassOperation(ClassOperationStartInfo startInfo)
		{
			ClassOperationEndInfo endInfo = new ClassOperationEndInfo(startInfo.Class, startInfo.Operation, startInfo.Instance);
			IClassHandler handler = AlfaCore.ClassModel.ClassOperationCodeHandler.CreateClassHandler(this.ms, startInfo.Class);
			if (handler != null)
				handler.StartClassOperation(startInfo, endInfo);
			return endInfo;
		}

		/// <summary>
		/// Without a handler no confirmation is requested: (false, "") is returned.
		/// </summary>
		public (bool, string) EvaluateClassOperationConfirmMessage(ClassOperationStartInfo startInfo)
		{
			ClassOperationEndInfo endInfo = new ClassOperationEndInfo(startInfo.Class, startInfo.Operation, startInfo.Instance);
			IClassHandler handler = AlfaCore.ClassModel.ClassOperationCodeHandler.CreateClassHandler(this.ms, startInfo.Class);
			if (handler != null)
				return handler.EvaluateClassOperationConfirmMessage(startInfo);
			return (false, "");
		}

		public void ExecuteEndClassOperation(ClassOperationEndInfo endInfo)
		{
			IClassHandler handler = AlfaCore.ClassModel.ClassOperationCodeHandler.CreateClassHandler(this.ms, endInfo.Class);
			if (handler != null)
				handler.EndClassOperation(endInfo);
		}

		/// <summary>
		/// Returns "" for an unknown class, the plain name for a class without stereotypes, and
		/// "class:stereotype" when the operation owner's handler supplies a stereotype; otherwise
		/// the plain name.
		/// </summary>
		public string GetDefaultStereotypeIfAny(ClassOperation oper, AlfaClass operOwner, string aClassName)
		{
			AlfaClass oClass = this.ms.FindClassByName(aClassName);
			if (oClass == null)
				return "";

			if (!oClass.HasStereotypes)
				return aClassName;

			string stereotype = "";
			IClassHandler handler = AlfaCore.ClassModel.ClassOperationCodeHandler.CreateClassHandler(this.ms, operOwner);
			if (handler != null)
				stereotype = handler.GetDefaultStereotype(oper, oClass);

			if (StringExtensions.IsDefined(stereotype))
				return aClassName + ":" + stereotype;

			return aClassName;
		}

		/// <summary>
		/// The class check comes first: class settings are tested when they exist, otherwise the
		/// model class; a failing check returns false, and only then does the object itself decide.
		/// </summary>
		public bool IsMatchWorkspaces(QuanoLix.IIxviDexInfo anObj, string aClassName = "")
		{
			if (!string.IsNullOrWhiteSpace(aClassName))
			{
				AlfaClassSettings cs = GetClassSettings(aClassName, false);
				if (cs != null && !ms.LicenseManager.IsMatchWorkspaces(cs))
					return false;

				if (cs == null)
				{
					var c = ms.FindClassByName(aClassName);
					if (c != null && !ms.LicenseManager.IsMatchWorkspaces(c))
						return false;
				}
			}

			return ms.LicenseManager.IsMatchWorkspaces(anObj);
		}

		public (AlfaViewType, string) GetClassNavigationView(string aClassName)
		{
			var cs = GetClassSettings(aClassName);
			return GetClassNavigationView(cs);
		}

		public (AlfaViewType, string) GetClassNavigationView(AlfaClassSettings cs)
		{
			// Without settings, the object view is returned with an empty name, and the link
			// builder then yields "".
			if (cs == null)
				return (AlfaViewType.ObjectView, "");

			// The guided data view is used only when the settings prefer it and actually name one;
			// otherwise the object view name is returned, which may be empty.
			if (cs.DefaultObjectNavigationViewType == ObjectNavigationViewType.GuidedData &&
				!cs.GuidedDataView.IsEmptyOrNull())
				return (AlfaViewType.GuidedDataView, cs.GuidedDataView);

			return (AlfaViewType.ObjectView, cs.ObjectView);
		}

		/// <summary>
		/// An empty view name gives "" and not a link.
		/// </summary>
		public string GetClassNavigationViewLink(string aClassName)
		{
			(var vt, var vn) = GetClassNavigationView(aClassName);
			if (vn.IsEmptyOrNull())
				return "";

			return AlfaObjectDef.CreateViewLink(vt, vn);
		}
		/// <summary>
		/// Collects the properties shown in the group named by the view entry. Explicitly added
		/// properties come first; each global property then joins if its local settings, or when
		/// those have no groups or deny access, its model groups contain the view name. Class
		/// settings override: NoAccess removes the property, and a non-empty group list replaces
		/// the earlier decision. The result lists added properties in their given order, then the
		/// rest in collection order.
		/// </summary>
		public List<AlfaProperty> GetGroupProperties(AlfaClass aClass, AlfaClassSettings anClassSettings, AlfaViewEntry anViewEntry)
		{
			var toRet = new List<AlfaProperty>();
			var curClass = aClass;
			var curSettings = anClassSettings;
			var viewName = anViewEntry.Name;

			// These seed the list, but the class settings step below can still remove them.
			if (anViewEntry.AddedGrpProperties.Any())
				anViewEntry.AddedGrpProperties.ForEach(item =>
				{
					var prop = curClass.GetProperty(item);

					if (prop is not null)
						toRet.Add(prop);
				});

			foreach (var prop in curClass.GlobalProperties)
			{
				var propLocalSettings = curClass.GetCreatePropertyLocalSettings(prop.Name);
				// Local settings count only when they name groups and grant access; otherwise the
				// model property's own groups apply.
				if (propLocalSettings != null && propLocalSettings.Group.Any() && propLocalSettings.AccessRight != PropAccessRight.NoAccess)
				{
					if (propLocalSettings.Group.Contains(viewName))
					{
						toRet.Add(prop);
					}
				}
				else if (prop.Group.Contains(viewName))
				{
					toRet.Add(prop);
				}

				// RemoveByName drops every earlier entry of the name, including one seeded from
				// AddedGrpProperties, before the settings' group list decides again.
				if (curSettings is not null && curSettings.Properties.HasProperty(prop.Name))
				{
					var cpSett = curSettings.Properties.GetProperty(prop.Name);
                    if (cpSett is not null)
                    {
                        if (cpSett.AccessRight == PropAccessRight.NoAccess)
                            RemoveByName(prop.Name);
                        else if (cpSett.Group.Any())
                        {
                            RemoveByName(prop.Name);
                            if (cpSett.Group.Contains(viewName))
                                toRet.Add(prop);
                        }
                    }
				}
			}
			// Distinct removes the duplicates left when a property was both added explicitly and
			// matched by group.
			toRet = toRet.Distinct().ToList();
			var additionalRegsSoFar = toRet.ToList();
			toRet.Clear();
			// For added names "B","A" and found properties A, B, C, the result is B, A, C; added
			// names with no found property are skipped.
			foreach (string item in anViewEntry.AddedGrpProperties)
			{
				var propN = additionalRegsSoFar.FindIndex(p => p.Name == item);
				if (propN < 0)
					continue;

				AlfaProperty prop = additionalRegsSoFar[propN];
				toRet.Add(prop);
				additionalRegsSoFar.RemoveAt(propN);
			}

			foreach (var prop in additionalRegsSoFar)
				toRet.Add(prop);

			return toRet;

			// Declared after the return, but callable from the loop above because it is a local
			// function that captures toRet.
			void RemoveByName(string aPropName)
			{
				toRet.RemoveAll(p => p.Name == aPropName);
			}
		}
	}
}
