/*
 * Collects every user-visible original string of a model installation (meta-model objects, guide
 * pages, platform and web source code, extension assemblies, design templates and project files)
 * into the named vocabularies of an AlfaVocCompilation. ExecuteScanForOriginals drives the run:
 * for each vocabulary it creates a log dataset, marks the existing entries obsolete, points the
 * scanner's Vocabulary at it, runs the matching scans and then refreshes replaces from the
 * previous compilation. Every scan names the object it is reading with LogContext and then passes
 * each text to AddOriginal, which adds or revives the entry and stamps it with that context. The
 * context, the log source and the log dataset are static fields shared by all instances, so only
 * one scan can run at a time and each scan relies on LogContext having been called first. Source
 * code is searched as plain text, after comments are stripped, for literal assignments and
 * Translate calls.
 */
using System;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Utilities;
using QuanoLix.Widgets;
using System.Reflection;
using System.ComponentModel;
using AlfaCore.UIThemes.Models;
using AlfaLuceneService;
using ObdaLix;
using System.Linq;
using AlfaCore.Rest;
using AlfaCore.DataWorkbench;
using AlfaCore.Events;

namespace AlfaCore
{
	/// <summary>
	/// An instance holds the meta-model, its model source and view manager, and the target
	/// vocabulary. MetaModel must be set before ScanMetamodel or any scan that reads ms, and
	/// Vocabulary must be set before any string is added, since AddOriginal writes into it.
	/// </summary>
	public class AlfaTranslationScanner
	{
		/// <summary>
		/// Upper length for the copy of an original written to the log row; longer texts are cut to
		/// this many characters there, while the vocabulary still receives the full text.
		/// </summary>
		public static int MAX_EXCEL_CELL_LEN = 32767;
		/// <summary>
		/// Static log dataset for the vocabulary being scanned; while it is null, AddOriginal
		/// writes no rows. The execute methods create one per source and set it back to null after
		/// the meta-model, platform and each project scan.
		/// </summary>
		public static AlfaDataSet Log = null;
		/// <summary>
		/// All log datasets of one run, keyed by vocabulary source or project file name;
		/// ExecuteScanForOriginals replaces the dictionary on every call.
		/// </summary>
		public static Dictionary<string, AlfaDataSet> Logs = null;
		/// <summary>
		/// Value written to the Source column of each log row; only the execute methods set it,
		/// LogContext and ClearContent leave it alone.
		/// </summary>
		private static string curLogSource = "";
		/// <summary>
		/// Context comment of the form 'type:name' given to each entry's ObjectComment and source
		/// context; being static, it carries over between scans until LogContext or ClearContent
		/// changes it.
		/// </summary>
		private static string curLogComment = "";
		private static string curLogType = "";

		/// <summary>
		/// Empties type and comment between top-level scans so that strings a scan adds before its
		/// first LogContext do not inherit the previous object's context; curLogSource is kept.
		/// </summary>
		static void ClearContent()
		{
			curLogType = "";
			curLogComment = "";
		}
		/// <summary>
		/// Sets the context that AddOriginal attaches to every following string. Example:
		/// LogContext("Class", "Person") gives type "Class" and comment "Class:Person"; an empty
		/// name gives "Class:".
		/// </summary>
		static void LogContext(string aType, string aName)
		{
			curLogType = aType;
			curLogComment = aType + ":" + aName;
		}

		/// <summary>
		/// Whether the model source is the development master database; read on the first
		/// AddOriginal and cached for the instance's lifetime, so the MetaModel must already be set
		/// at that point.
		/// </summary>
		System.Nullable<bool> bIsMasterDB;

		/// <summary>
		/// Central sink for every found string: adds it to the current vocabulary with a language
		/// code chosen from accessibility and vocabulary source, stamps the returned entry with the
		/// current context, clears its obsolete state and writes a log row. Clearing the obsolete
		/// state is what keeps an entry active after the execute methods marked all entries
		/// obsolete before scanning.
		/// </summary>
		void AddOriginal(string anOriginal, AlfaAccessibility access, VocEntryTechInfo techInfo = VocEntryTechInfo.MetaModel, IxviDexInfo aTechInfo = null, bool bFromExtensions = false, bool bStandardText = false)
		{
			if (!bIsMasterDB.HasValue)
				bIsMasterDB = ms.Alias.IsDevMasterDB();
			AlfaVocEntry aResult = null;
			// Fixed default language code; it is replaced by the default culture's ConfigCulture
			// only for user-accessible texts not flagged as standard text in the METAMODEL or
			// GUIDEPAGES vocabularies. Example: a kUser report caption with bStandardText false in
			// METAMODEL takes the configured culture, the same caption at kRuntime keeps the
			// default.
			int langugage = 1033;
			if (access == AlfaAccessibility.kUser && !bStandardText)
			{
				// User Times to Change
				if (vocabulary.Source == "METAMODEL" || vocabulary.Source == "GUIDEPAGES")
					langugage = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
			}
			if (vocabulary != null)
			{
				// The vocabulary decides whether the string yields an entry; a null result means
				// nothing is stamped and no log row is written for it.
				aResult = vocabulary.AddOriginal(anOriginal, access, bIsMasterDB.Value, langugage);
				if (aResult != null)
				{
					aResult.ObjectType = curLogType;
					// Resetting the obsolete flag and date revives an entry that was marked
					// obsolete before this scan; entries no scan reaches again stay obsolete.
					aResult.Obsolete = false;
					aResult.ObsoleteDate = DateTime.MinValue;
					aResult.ObjectComment = curLogComment;
					// The tech info is stored twice: as a tag on the entry and paired with the
					// current context comment.
					aResult.AdjoinTechInfo(techInfo);
					aResult.AdjoinSourceContextAndTechInfo(curLogComment, techInfo);
				}
			}
			// Rows are written only for strings that produced an entry and only while a log
			// dataset is active.
			if (aResult != null && Log != null)
			{
				AlfaDataSetRow res = Log.AddEmptyRow();
				// Only the logged copy is shortened; the vocabulary call above already used the
				// full text.
				if (anOriginal.Length > MAX_EXCEL_CELL_LEN)
					anOriginal = anOriginal.Substring(0, MAX_EXCEL_CELL_LEN);
				res.Values[Log.GetColIndex("Original")].Set(anOriginal);
				res.Values[Log.GetColIndex("Source")].Set(curLogSource);
				res.Values[Log.GetColIndex("Context")].Set(curLogComment);
				res.Values[Log.GetColIndex("TechInfo")].Set(techInfo);
			}
		}

		/// <summary>
		/// Member-assignment keys looked for in source text; a match counts only when '=' and a
		/// string literal follow.
		/// </summary>
		private AlfaStrArray ASSIGNMENTS = new AlfaStrArray(".Text,.ToolTipText", ',');
		/// <summary>
		/// Function names whose first string-literal argument is collected from source text.
		/// </summary>
		private AlfaStrArray FUNCPARAMS = new AlfaStrArray("Translate", ',');

		/// <summary>
		/// Leaves all state unset; callers assign MetaModel and Vocabulary before scanning.
		/// </summary>
		public AlfaTranslationScanner()
		{
		}

		AlfaMetaModel mm;
		AlfaModelSource ms;
		AlfaViewManager vm;

		/// <summary>
		/// Setting the meta-model also caches its model source and view manager, which nearly every
		/// scan reads; assigning null keeps the previously cached ms and vm.
		/// </summary>
		public AlfaMetaModel MetaModel
		{
			get { return mm; }
			set
			{
				mm = value;
				if (mm != null)
				{
					ms = mm.ModelSource;
					vm = ms.ViewManager;
				}
			}
		}

		AlfaVocabulary vocabulary;
		/// <summary>
		/// Target of AddOriginal; the execute methods switch it between the compilation's
		/// vocabularies as each source is scanned.
		/// </summary>
		public AlfaVocabulary Vocabulary
		{
			get { return vocabulary; }
			set { vocabulary = value; }
		}


		#region Scan Metamodel
		/// <summary>
		/// Walks the meta-model areas in a fixed order; each scan sets its own context and calls
		/// AddOriginal, and at the end the vocabulary's accessibility is capped with kRuntime
		/// before it is returned. Most object kinds are scanned with AccessibilityUtils.Max of
		/// their own accessibility and kRuntime, while some kinds use a fixed level.
		/// </summary>
		public AlfaVocabulary ScanMetamodel()
		{
			// Clases
			for (int i = 0; i < ms.Classes.Count; i++)
				ScanClass(ms.Classes[i]);
			// Property Groups
			for (int i = 0; i < ms.ClassModelManager.PropertyGroups.Count; i++)
				ScanPropertyGroup(ms.ClassModelManager.PropertyGroups[i]);
			// Enumeraciones
			for (int i = 0; i < ms.EnumManager.Enums.Count; i++)
				ScanEnum(ms.EnumManager.Enums[i]);
			// Specific Subviews 
			ScanUserSettingsSubView();
			// Aplicaciones
			AlfaAppDefArray arAppDefs = vm.Applications;
			// Application captions are added at kDesign by ScanAppDef whatever the application's
			// own accessibility.
			for (int i = 0; i < arAppDefs.Count; i++)
				ScanAppDef(arAppDefs[i]);
			// Explorers 
			AddOriginal("Explorer", AlfaAccessibility.kRuntime);
			// The 'Explorer' text added just before carries the context left by the last
			// application scan; each explorer definition then sets its own.
			AlfaExplorerDefArray arExplDefs = vm.Explorers;
			for (int i = 0; i < arExplDefs.Count; i++)
				ScanExplorerDef(arExplDefs[i]);
			// Workspaces 
			AlfaWorkSpaceDefArray arWorkspaceDefs = vm.WorkSpaces;
			for (int i = 0; i < arWorkspaceDefs.Count; i++)
			{
				// Workspaces, views, edit views, object views, XML objects, monitors, wizards,
				// view schemes and class settings all pass AccessibilityUtils.Max of their own
				// accessibility and kRuntime.
				AlfaAccessibility access = AccessibilityUtils.Max(AlfaAccessibility.kRuntime, arWorkspaceDefs[i].Accessibility);
				ScanWorkspaceDef(arWorkspaceDefs[i], access);
			}
			// Views
			AlfaViewDefArray arViewDefs = vm.Views;
			for (int i = 0; i < arViewDefs.Count; i++)
			{
				AlfaAccessibility access = AccessibilityUtils.Max(AlfaAccessibility.kRuntime, arViewDefs[i].Accessibility);
				ScanViewDef(arViewDefs[i], access);
			}
			AlfaViewDefArray arCustomEdDefs = vm.CustomEditors;
			// Custom editors are scanned at kUser instead of combining their own accessibility.
			for (int i = 0; i < arCustomEdDefs.Count; i++)
				ScanViewDef(arCustomEdDefs[i], AlfaAccessibility.kUser);
			// Edit Views
			AlfaViewDefArray arEditViewDefs = vm.EditViews;
			for (int i = 0; i < arEditViewDefs.Count; i++)
			{
				AlfaAccessibility access = AccessibilityUtils.Max(AlfaAccessibility.kRuntime, arEditViewDefs[i].Accessibility);
				ScanViewDef(arEditViewDefs[i], access);
			}
			// Object Views
			AlfaObjectViewDefArray arObjectViewDefs = vm.ObjectViews;
			for (int i = 0; i < arObjectViewDefs.Count; i++)
			{
				AlfaAccessibility access = AccessibilityUtils.Max(AlfaAccessibility.kRuntime, arObjectViewDefs[i].Accessibility);
				ScanObjectViewDef(arObjectViewDefs[i], access);
			}
			// Presentation Objects
			AlfaPresentationDefArray arPrsntDefs = vm.Presentations;
			// Top-level presentation objects use kRuntime, while presentation objects nested in a
			// view take that view's accessibility through ScanViewDef.
			for (int i = 0; i < arPrsntDefs.Count; i++)
				ScanPresentationDef(arPrsntDefs[i], AlfaAccessibility.kRuntime);
			// Functionalities 
			AlfaBFunctionArray arFunctionalities = vm.BusinessFunctions;
			for (int i = 0; i < arFunctionalities.Count; i++)
				ScanBFunctionDef(arFunctionalities[i]);
			// XmlDef Objects
			AlfaXmlObjectArray arObjs = vm.XmlObjects;
			for (int i = 0; i < arObjs.Count; i++)
			{
				AlfaAccessibility access = AccessibilityUtils.Max(AlfaAccessibility.kRuntime, arObjs[i].Accessibility);
				ScanXmlObject(arObjs[i], access);
			}
			// StateMonitors
			AlfaStateMonitorDefArray arMonitorDefs = vm.Monitors;
			for (int i = 0; i < arMonitorDefs.Count; i++)
			{
				AlfaAccessibility access = AccessibilityUtils.Max(AlfaAccessibility.kRuntime, arMonitorDefs[i].Accessibility);
				ScanStateMonitorDefs(arMonitorDefs[i], access);
			}
			// Wizards
			for (int i = 0; i < vm.Wizards.Count; i++)
			{
				AlfaAccessibility access = AccessibilityUtils.Max(AlfaAccessibility.kRuntime, vm.Wizards[i].Accessibility);
				ScanWizard(vm.Wizards[i], access);
			}
			// ViewSchemes
			for (int i = 0; i < vm.ViewSchemes.Count; i++)
			{
				AlfaAccessibility access = AccessibilityUtils.Max(vm.ViewSchemes[i].Accessibility, AlfaAccessibility.kRuntime);
				ScanViewScheme(vm.ViewSchemes[i], access);
			}
			// External Sources
			if (ms.ExternalSourceManager != null)
			{
				// External sources are skipped entirely when the model source has no external
				// source manager.
				AlfaExternalSourceArray extSources = ms.ExternalSourceManager.Sources;
				for (int i = 0; i < extSources.Count; i++)
					ScanExternalSource(extSources[i]);
			}
			// Diagrams
			AlfaDiagramDescriptionArray arDiagramDefs = ms.DiagramManager.DiagramDefs;
			for (int i = 0; i < arDiagramDefs.Count; i++)
				ScanDiagramDescription(arDiagramDefs[i]);
			// Diagram groups are scanned after the diagram definitions; ScanDiagramGroup picks the
			// accessibility per group itself.
			AlfaDiagramGroupArray groups = ms.DiagramManager.Groups;
			for (int i = 0; i < groups.Count; i++)
				ScanDiagramGroup(groups[i]);
			// Class Settings
			for (int i = 0; i < vm.ClassSettingsArray.Count; i++)
			{
				AlfaAccessibility access = AccessibilityUtils.Max(vm.ClassSettingsArray[i].Accessibility, AlfaAccessibility.kRuntime);
				ScanClassSettings(vm.ClassSettingsArray[i], access);
			}
			// Style Groups
			ScanStyleGroups();
			// From here on ClearContent follows each scan, so the next scan never starts with the
			// previous scan's type and comment.
			ClearContent();
			// Email States
			ScanEmailStates();
			ClearContent();
			// MSTeams Event Response Types
			ScanMSTeamsEventResponseTypes();
			ClearContent();
			// Workflow States
			ScanWorkflowTemplates();
			ClearContent();
			// Report Group States
			ScanReports();
			ClearContent();
			// Publications
			ScanPublications();
			ClearContent();
			// User Profiles
			ScanUserProfiles();
			ClearContent();
			// Selectors
			ScanSelectors();
			ClearContent();
			// Widgets
			ScanWidgets();
			ClearContent();
			// IconGallery
			ScanIconGallery();
			ClearContent();
			// ReleaseStatus
			ScanReleaseStatusManager();
			ClearContent();
			// ObjectLifeCycle
			ScanObjectLifeCycleManager();
			ClearContent();
			// ObjectState
			ScanObjectStateManager();
			ClearContent();
			// Indicators
			ScanIndicatorTypes();
			ClearContent();
			// ADIF
			ScanADIFSchemes();
			ClearContent();
			// DiagramLayouter
			ScanDiagramLayouterDescriptions();
			ClearContent();
			// ScanMMConstants
			ScanMMConstants();
			ClearContent();
			// Environment Options
			ScanEnvOptions();
			ClearContent();
			ScanGPStartViews();
			ClearContent();
			// Splash Screens
			ScanSplashScreens();
			ClearContent();
			// Extensions
			ScanExtensions();
			ClearContent();
			// Events and Notifications
			ScanAEMFEvents();
			ClearContent();
			// Data Workbenches
			ScanDataWorkbenches();
			ClearContent();

			// Applied once after all meta-model scans, with kRuntime as the limit for the whole
			// vocabulary.
			vocabulary.SetMaxAccessibility(AlfaAccessibility.kRuntime);
			return vocabulary;
		}

		/// <summary>
		/// Adds the product and custom logo tooltips and the usage-terms acknowledgement button
		/// text of every GUI scheme at kRuntime, each under the context 'EnvOptions
		/// GuiScheme:name'.
		/// </summary>
		void ScanEnvOptions()
		{
			for (int i = 0; i < ms.ViewManager.GuiSchemes.Count; i++)
			{
				AlfaGuiScheme eo = ms.ViewManager.GuiSchemes[i];
				string context = "EnvOptions GuiScheme";
				LogContext(context, eo.Name);
				AddOriginal(eo.ProductLogoTooltip, AlfaAccessibility.kRuntime, VocEntryTechInfo.MetaModel, eo.TechInfo);
				AddOriginal(eo.CustomLogoTooltip, AlfaAccessibility.kRuntime, VocEntryTechInfo.MetaModel, eo.TechInfo);
				AddOriginal(eo.UsageTermsAknowledgementOptions.ButtonText, AlfaAccessibility.kRuntime, VocEntryTechInfo.MetaModel, eo.TechInfo);
			}
		}

		/// <summary>
		/// Loads the guide-pages project from the database and scans each start view's definition
		/// at kUser with the prefix 'GPStartView:name.'. A failure only reaches the debug log; the
		/// finally block still deletes the project's image folder and disposes the project.
		/// </summary>
		void ScanGPStartViews()
		{
			GPProject prj = null;
			try
			{
				prj = GPProject.GetProjectFromDb(ms);
				if (prj != null)
				{
					for (int i = 0; i < prj.StartViews.Count; i++)
					{
						GPStartView sv = prj.StartViews[i];
						string subContext = "GPStartView:" + sv.Name + ".";
						ScanViewDef(sv.ViewDef, AlfaAccessibility.kUser, subContext);
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
			}
			finally
			{
				// Cleanup runs only when the project was loaded; an error while deleting the image
				// folder is ignored so that Dispose still runs.
				if (prj != null)
				{
					if (Directory.Exists(prj.ProjectImgDir))
					{
						try
						{
							Directory.Delete(prj.ProjectImgDir, true);
						}
						catch { }
					}
					prj.Dispose();
				}
			}
		}

		/// <summary>
		/// Splash screens are read through the database, so nothing is scanned when the model
		/// source has no DB. Each splash view is scanned at kUser with user and profile names in
		/// the context prefix.
		/// </summary>
		void ScanSplashScreens()
		{
			bool bActive = ms.DB != null;
			if (!bActive)
				return;
			List<SplashScreen> splashScreens = SplashScreen.GetAllSplashScreens(ms);
			for (int i = 0; i < splashScreens.Count; i++)
			{
				SplashScreen splashScreen = splashScreens[i];
				ScanViewDef(splashScreen.ViewDef, AlfaAccessibility.kUser, String.Format("SplashScreenView User: '{0}' Profile: '{1}' ", splashScreen.UserName, splashScreen.PrfileName));
			}
		}

		/// <summary>
		/// Adds three fixed meta-model labels and the name of every format held by a newly
		/// constructed AlfaDiagramFormatArray, all at kRuntime under one context.
		/// </summary>
		public void ScanMMConstants()
		{
			string sContext = "MetaModel Constants";
			LogContext(sContext, "");
			AddOriginal("Document", AlfaAccessibility.kRuntime);
			AddOriginal("Web Link", AlfaAccessibility.kRuntime);
			AddOriginal("Default Scheme", AlfaAccessibility.kRuntime);
			AlfaDiagramFormatArray arDgrmrFrmt = new AlfaDiagramFormatArray();
			foreach (AlfaDiagramFormat item in arDgrmrFrmt)
				AddOriginal(item.Name, AlfaAccessibility.kRuntime);
		}

		/// <summary>
		/// Adds the fixed texts of the user settings subview at kDesign; texts listed twice, such
		/// as 'Change Password', are passed twice and the vocabulary's AddOriginal handles the
		/// repeat.
		/// </summary>
		void ScanUserSettingsSubView()
		{
			string sContext = "SubView";
			LogContext(sContext, "UserSettingsSubView");
			AlfaStrArray strUserSettins = new AlfaStrArray();
			strUserSettins.Add("User profile that opens per default on login.");
			strUserSettins.Add("Update");
			strUserSettins.Add("User Settings");
			strUserSettins.Add("Picture");
			strUserSettins.Add("Default User Profile");
			strUserSettins.Add("Animated Visualizations");
			strUserSettins.Add("Select the checkbox if the visualization of business graphics shall be animated.");
			strUserSettins.Add("User Personal Settings");
			strUserSettins.Add("Change Password");
			strUserSettins.Add("If you select this checkbox, the user must change his/her password during the first login. The user can subsequently change his/her password as needed by means of the Change Password functionality in the <UserName> menu.");
			strUserSettins.Add("Change Password");
			strUserSettins.Add("Click the arrow to upload a picture to Briritor. The picture can be in GIF, PNG, or JPG formats and may not be larger than 16 KB. The user can change or update the picture in the Personal Info functionality available in the <UserName> menu.");
			strUserSettins.Add("Notification Settings");
			strUserSettins.Add("Language and Regional Settings");
			strUserSettins.Add("Languages");
			strUserSettins.Add("Languages");
			for (int i = 0; i < strUserSettins.Count; i++)
				AddOriginal(strUserSettins[i], AlfaAccessibility.kDesign);
		}

		/// <summary>
		/// Enums take part only when ExtractForTranslation is set. For each item the hint is tagged
		/// MetaModel while native value and caption are tagged EnumerationValue, all with the
		/// enum's accessibility and tech info.
		/// </summary>
		void ScanEnum(AlfaEnum anEnum)
		{
			AlfaAccessibility access = anEnum.Accessibility;
			if (anEnum.ExtractForTranslation)
			{
				string sContext = "Enum";
				LogContext(sContext, anEnum.Name);
				AddOriginal(anEnum.Hint, access, VocEntryTechInfo.MetaModel, anEnum.TechInfo);
				AddOriginal(anEnum.Caption, access, VocEntryTechInfo.MetaModel, anEnum.TechInfo);
				for (int i = 0; i < anEnum.Items.Count; i++)
				{
					AddOriginal(anEnum.Items[i].Hint, access, VocEntryTechInfo.MetaModel, anEnum.TechInfo);
					AddOriginal(anEnum.Items[i].NativeValue, access, VocEntryTechInfo.EnumerationValue, anEnum.TechInfo);
					AddOriginal(anEnum.Items[i].Caption, access, VocEntryTechInfo.EnumerationValue, anEnum.TechInfo);
				}
			}
		}

		/// <summary>
		/// Classes below SYSTEMCLASS are skipped unless they also have SEMANTICCLASS or
		/// SOLUTIONCLASS as parent, and ContextClassTmp descendants are skipped in any case.
		/// Example: a class under SYSTEMCLASS and SOLUTIONCLASS is scanned; one under SYSTEMCLASS
		/// only is not.
		/// </summary>
		void ScanClass(AlfaClass aClass)
		{
			if (aClass.HasParent("SYSTEMCLASS") && !aClass.HasParent("SEMANTICCLASS") && !aClass.HasParent("SOLUTIONCLASS"))
				return;
			if (aClass.HasParent("ContextClassTmp"))
				return;
			AlfaAccessibility access = aClass.Accessibility;
			LogContext("Class", aClass.Name);
			AddOriginal(aClass.CaptionRealValue, access, VocEntryTechInfo.ObjectClassCaption, aClass.TechInfo);
			AddOriginal(aClass.CaptionPlural, access, VocEntryTechInfo.ObjectClassCaption, aClass.TechInfo);

			// Properties come first, each setting its own context, then stereotypes and
			// operations; all use the class's accessibility except properties and operations,
			// which use their own.
			for (int i = 0; i < aClass.Properties.Count; i++)
				ScanProperty(aClass, aClass.Properties[i]);

			// Each stereotype resets the context to the class name and adds only its non-empty
			// texts, with the class's tech info.
			for (int i = 0; i < aClass.Stereotypes.Count; i++)
			{
				AlfaStereotype st = aClass.Stereotypes[i];
				LogContext("Class Stereotype", aClass.Name);
				if (!string.IsNullOrEmpty(st.Caption))
					AddOriginal(st.Caption, access, VocEntryTechInfo.MetaModel, aClass.TechInfo);
				if (!string.IsNullOrEmpty(st.CaptionPlural))
					AddOriginal(st.CaptionPlural, access, VocEntryTechInfo.MetaModel, aClass.TechInfo);
				if (!string.IsNullOrEmpty(st.Description))
					AddOriginal(st.Description, access, VocEntryTechInfo.MetaModel, aClass.TechInfo);
				if (!string.IsNullOrEmpty(st.Comment))
					AddOriginal(st.Comment, access, VocEntryTechInfo.MetaModel, aClass.TechInfo);
			}

			for (int i = 0; i < aClass.Operations.Count; i++)
				ScanClassOperation(aClass, aClass.Operations[i]);
		}

		/// <summary>
		/// Property group captions carry the PropertyGroupCaption tag and the group's own
		/// accessibility.
		/// </summary>
		void ScanPropertyGroup(AlfaPropertyGroup aPropGroup)
		{
			AlfaAccessibility access = aPropGroup.Accessibility;
			LogContext("Property Group", aPropGroup.Name);
			AddOriginal(aPropGroup.Caption, access, VocEntryTechInfo.PropertyGroupCaption, aPropGroup.TechInfo);
		}

		/// <summary>
		/// Operation captions get the ObjectClassOperation tag but no tech-info object.
		/// </summary>
		void ScanClassOperation(AlfaClass aClass, ClassOperation operation)
		{
			LogContext("Class Operation", aClass.Name + "." + operation.Name);
			AlfaAccessibility access = operation.Accessibility;
			string sOperationCaption = operation.Caption;
			AddOriginal(sOperationCaption, access, VocEntryTechInfo.ObjectClassOperation);
		}

		/// <summary>
		/// Caption and hint are taken through the owning class's GetPropertyCaption and
		/// GetPropertyHint rather than from the property itself; the validator message comes
		/// straight from the property.
		/// </summary>
		void ScanProperty(AlfaClass aClass, AlfaProperty aProperty)
		{
			LogContext("Class Property", aClass.Name + "." + aProperty.Name);
			AlfaAccessibility access = aProperty.Accessibility;
			string sPropertyCaption = aClass.GetPropertyCaption(aProperty, false);
			AddOriginal(sPropertyCaption, access, VocEntryTechInfo.ObjectPropertyCaption, aProperty.TechInfo);
			sPropertyCaption = aClass.GetPropertyHint(aProperty);
			AddOriginal(sPropertyCaption, access, VocEntryTechInfo.ObjectPropertyDescription, aProperty.TechInfo);
			AddOriginal(aProperty.ValidatorMessage, access, VocEntryTechInfo.ObjectPropertyValidatorMessage, aProperty.TechInfo);
		}

		/// <summary>
		/// Application captions are added at kDesign whatever the definition's accessibility.
		/// </summary>
		void ScanAppDef(AlfaAppDef appDef)
		{
			LogContext("Application", appDef.Name);
			AddOriginal(appDef.Caption, AlfaAccessibility.kDesign, VocEntryTechInfo.MetaModel, appDef.TechInfo);
		}

		/// <summary>
		/// Explorer caption and comment are both added at kDesign, the caption tagged
		/// ExplorerCaption.
		/// </summary>
		void ScanExplorerDef(AlfaExplorerDef explDef)
		{
			LogContext("Explorer", explDef.Name);
			AddOriginal(explDef.Caption, AlfaAccessibility.kDesign, VocEntryTechInfo.ExplorerCaption, explDef.TechInfo);
			AddOriginal(explDef.Comment, AlfaAccessibility.kDesign, VocEntryTechInfo.MetaModel, explDef.TechInfo);
		}

		void ScanWorkspaceDef(AlfaWorkSpaceDef workspaceDef, AlfaAccessibility access)
		{
			LogContext("Workspace", workspaceDef.Name);
			AddOriginal(workspaceDef.Caption, access, VocEntryTechInfo.WorkspaceCaption, workspaceDef.TechInfo);
		}

		/// <summary>
		/// Adds each secondary view's caption with the owner's tech info; the prefix names the
		/// owner. Example: prefix 'Wizard  W1 ' and view 'S1' give the context 'Wizard  W1
		/// SecondaryViewDef:S1'.
		/// </summary>
		void ScanSecondaryViews(List<SecondaryViewDef> secViews, AlfaAccessibility access, string prefix = "", IxviDexInfo aTechInfo = null)
		{
			for (int ix = 0; ix < secViews.Count; ix++)
			{
				SecondaryViewDef secView = secViews[ix];
				LogContext(prefix + "SecondaryViewDef", secView.Name);
				AddOriginal(secView.Caption, access, VocEntryTechInfo.SecondaryViewCaption, aTechInfo);
			}
		}

		/// <summary>
		/// Scans a view definition and all it owns: caption (ViewCaption for filters, EditorCaption
		/// otherwise), comment, editor OK and Cancel captions, format string, controls, nested
		/// presentation objects and secondary views. The prefix goes in front of the context type
		/// so nested views show their owner.
		/// </summary>
		void ScanViewDef(AlfaViewDef viewDef, AlfaAccessibility access, string prefix = "")
		{
			LogContext(prefix + viewDef.Type.ToString(), viewDef.Name);
			AddOriginal(viewDef.Caption, access, viewDef.Type == AlfaViewDef.Types.kFilter ? VocEntryTechInfo.ViewCaption : VocEntryTechInfo.EditorCaption, viewDef.TechInfo);
			AddOriginal(viewDef.Comment, access, VocEntryTechInfo.ViewDescription, viewDef.TechInfo);
			if (viewDef.Type == AlfaViewDef.Types.kEditor)
			{
				AddOriginal(viewDef.CancelButtonCaption, access, VocEntryTechInfo.ButtonCaption, viewDef.TechInfo);
				AddOriginal(viewDef.OkButtonCaption, access, VocEntryTechInfo.ButtonCaption, viewDef.TechInfo);
			}
			string sEditorFormat = viewDef.FormatString;
			if (!string.IsNullOrEmpty(sEditorFormat))
			{
				AlfaStrArray arFormat = new AlfaStrArray();
				arFormat.Set(sEditorFormat);
				// A format that splits into two parts contributes only its second part, the open
				// format; any other format string is added whole.
				if (arFormat.Count == 2)	// two strings: closed format and open format
					AddOriginal(arFormat[1], access, VocEntryTechInfo.MetaModel, viewDef.TechInfo);
				else
					AddOriginal(sEditorFormat, access, VocEntryTechInfo.MetaModel, viewDef.TechInfo);
			}

			// Each control scan sets its own context, so the view's context is replaced from here
			// on for presentation objects and secondary views as well.
			AlfaControlDefArray arCtrlDefs = viewDef.GetAllControls();
			for (int i = 0; i < arCtrlDefs.Count; i++)
				ScanControlDef(viewDef, arCtrlDefs[i], access);

			for (int i = 0; i < viewDef.PresentationObjects.Count; i++)
				ScanPresentationDef(viewDef.PresentationObjects[i], access);

			if (viewDef.SecondaryViews != null)
				ScanSecondaryViews(viewDef.SecondaryViews, access, prefix + viewDef.Type.ToString() + " " + viewDef.Name + " ", viewDef.TechInfo);
		}

		/// <summary>
		/// Only customised filter items of the scheme contribute their caption and comment; other
		/// item kinds are skipped.
		/// </summary>
		void ScanViewScheme(AlfaViewScheme vs, AlfaAccessibility access)
		{
			AlfaViewSchemeItemArray items = vs.Items.GetAsArray();
			for (int ix = 0; ix < items.Count; ix++)
			{
				AlfaViewSchemeItem item = items[ix];
				if (item is AlfaViewCstm)
				{
					if (((AlfaViewCstm)item).Type == AlfaViewDef.Types.kFilter)
					{
						LogContext("View Scheme Item", vs.Name + "." + ((AlfaViewSchemeItem)item).Name);
						AddOriginal(((AlfaViewCstm)item).Caption, access, VocEntryTechInfo.MetaModel, vs.TechInfo);
						AddOriginal(((AlfaViewCstm)item).Comment, access, VocEntryTechInfo.MetaModel, vs.TechInfo);
					}
				}
			}
		}

		/// <summary>
		/// The format string is handled as in ScanViewDef; each extension report caption is then
		/// added with the default MetaModel tag and no tech info.
		/// </summary>
		void ScanClassSettings(AlfaClassSettings clsSet, AlfaAccessibility access)
		{
			LogContext("ClassSettings", clsSet.Name);
			string sEditorFormat = clsSet.FormatString;
			if (!string.IsNullOrEmpty(sEditorFormat))
			{
				AlfaStrArray arFormat = new AlfaStrArray();
				arFormat.Set(sEditorFormat);
				if (arFormat.Count == 2)	// two strings: closed format and open format
					AddOriginal(arFormat[1], access, VocEntryTechInfo.MetaModel, clsSet.TechInfo);
				else
					AddOriginal(sEditorFormat, access, VocEntryTechInfo.MetaModel, clsSet.TechInfo);
			}
			for (int i = 0; i < clsSet.ExtensionReports.Count; i++)
			{
				AlfaClassExtReportSettings er = clsSet.ExtensionReports[i];
				LogContext("ClassSettingsExtensionReport", clsSet.Name + "." + er.ReportName);
				AddOriginal(er.ReportCaption, access);
			}
		}

		/// <summary>
		/// Style group captions use AccessibilityUtils.Max of the group's accessibility and
		/// kRuntime and carry no tech info.
		/// </summary>
		void ScanStyleGroups()
		{
			for (int i = 0; i < ms.ThemeManager.StyleGroups.Count; i++)
			{
				UIStyleGroup sg = ms.ThemeManager.StyleGroups[i];
				AlfaAccessibility access = AccessibilityUtils.Max(sg.Accessibility, AlfaAccessibility.kRuntime);
				LogContext("StyleGroup", sg.Name);
				AddOriginal(sg.Caption, access, VocEntryTechInfo.MetaModel, null);
			}
		}

		/// <summary>
		/// Adds the wizard's texts, then walks every step from GetAllSteps adding its texts and the
		/// messages of its check entries, preconditions and cancel actions, each under a context
		/// that names wizard, step and entry. Unlike ScanViewDef, a format string that does not
		/// split into two parts adds nothing here.
		/// </summary>
		void ScanWizard(AlfaWizardDef aWizard, AlfaAccessibility access)
		{
			LogContext("Wizard", aWizard.Name);
			AddOriginal(aWizard.Caption, access, VocEntryTechInfo.WizardCaption, aWizard.TechInfo);
			AddOriginal(aWizard.Comment, access, VocEntryTechInfo.MetaModel, aWizard.TechInfo);
			AddOriginal(aWizard.ExitButtonName, access, VocEntryTechInfo.MetaModel, aWizard.TechInfo);
			AlfaStrArray arFormat = new AlfaStrArray();
			arFormat.Set(aWizard.FormatString);
			if (arFormat.Count == 2)	// two strings: closed format and open format
				AddOriginal(arFormat[1], access, VocEntryTechInfo.MetaModel, aWizard.TechInfo);
			if (aWizard.SecondaryViews != null)
				ScanSecondaryViews(aWizard.SecondaryViews, access, "Wizard  " + aWizard.Name + " ", aWizard.TechInfo);
			AlfaWizardStepArray arEntries = aWizard.GetAllSteps();
			for (int ix = 0; ix < arEntries.Count; ix++)
			{
				AlfaWizardStep wizardStep = arEntries[ix];
				LogContext("WizardView", aWizard.Name + "." + wizardStep.Name);
				AddOriginal(wizardStep.Caption, access, VocEntryTechInfo.WizardStepCaption, aWizard.TechInfo);
				AddOriginal(wizardStep.CaptionSuffix, access, VocEntryTechInfo.WizardStepCaptionSuffix, aWizard.TechInfo);
				AddOriginal(wizardStep.Comment, access, VocEntryTechInfo.WizardStepDescription, aWizard.TechInfo);
				AddOriginal(wizardStep.ExitButtonHint, access, VocEntryTechInfo.WizardStepExitButtonHint, aWizard.TechInfo);
				for (int x = 0; x < wizardStep.CheckEntries.Count; x++)
				{
					AlfaWizardCheck chkEntry = wizardStep.CheckEntries[x];
					// The entry's ToString result forms the last part of the context, so it is
					// what identifies the check entry in the log.
					LogContext("WizardViewCheckEntry", aWizard.Name + "." + wizardStep.Name + "." + chkEntry.ToString());
					AddOriginal(chkEntry.Message, access, VocEntryTechInfo.MetaModel, aWizard.TechInfo);
				}
				for (int x = 0; x < wizardStep.PreConditions.Count; x++)
				{
					AlfaWizardCondition chkEntry = wizardStep.PreConditions[x];
					LogContext("WizardViewPreCondition", aWizard.Name + "." + wizardStep.Name + "." + chkEntry.ToString());
					AddOriginal(chkEntry.Message, access, VocEntryTechInfo.MetaModel, aWizard.TechInfo);
				}
				for (int x = 0; x < wizardStep.CancelActions.Count; x++)
				{
					AlfaWizardAction cnclAction = wizardStep.CancelActions[x];
					LogContext("WizardViewCancelAction", aWizard.Name + "." + wizardStep.Name + "." + cnclAction.ToString());
					AddOriginal(cnclAction.Prompt, access, VocEntryTechInfo.MetaModel, aWizard.TechInfo);
				}

				if (wizardStep.SecondaryViews != null)
					ScanSecondaryViews(wizardStep.SecondaryViews, access, "WizardView " + aWizard.Name + "." + wizardStep.Name, aWizard.TechInfo);
			}
		}

		/// <summary>
		/// The source itself supplies its translatable strings; all are added at kRuntime without
		/// tech info.
		/// </summary>
		void ScanExternalSource(AlfaExternalSource aSource)
		{
			LogContext("ExternalSource", aSource.Name);
			AlfaStrArray aStrings = aSource.GetTranslatableStrings();
			for (int i = 0; i < aStrings.Count; i++)
				AddOriginal(aStrings[i], AlfaAccessibility.kRuntime);
		}

		/// <summary>
		/// Order of additions: open format (only when the format splits in two), profile entries,
		/// caption, buttons, cockpits, then entry and sub-entry captions. Those last captions are
		/// added under the context left by the last button or cockpit view scanned, or the object
		/// view's own context when there were none.
		/// </summary>
		void ScanObjectViewDef(AlfaObjectViewDef objectViewDef, AlfaAccessibility access)
		{
			LogContext("ObjectView", objectViewDef.Name);

			// objectView format
			string sFormat = objectViewDef.FormatString;
			var arStrings = new AlfaStrArray();
			arStrings.Set(sFormat);
			if (arStrings.Count == 2)	// two strings: closed format and open format
				AddOriginal(arStrings[1], access, VocEntryTechInfo.MetaModel, objectViewDef.TechInfo);

			// Profile
			ObjectProfileDef profileDef = objectViewDef.GetProfileDef();
			if (profileDef != null)
				ScanObjectProfile(profileDef, access, objectViewDef.TechInfo);

			// objectView Title
			AddOriginal(objectViewDef.Caption, access, VocEntryTechInfo.MetaModel, objectViewDef.TechInfo);

			// objectView buttons
			for (int i = 0; i < objectViewDef.Buttons.Count; i++)
			{
				AlfaButton button = objectViewDef.Buttons[i];
				ScanButton("ObjectView", objectViewDef.Name, button, access, objectViewDef.TechInfo);
			}
			// objectView cockpits
			for (int i = 0; i < objectViewDef.Cockpits.Count; i++)
				ScanObjectCockpit(objectViewDef.Cockpits[i], access);

			//objectView Entries 
			for (int i = 0; i < objectViewDef.Entries.Count; i++)
			{
				// Entries are visited one level deep: main entries and their direct sub-entries.
				AlfaViewEntry mainEntry = objectViewDef.Entries[i];
				AddOriginal(mainEntry.Caption, access, VocEntryTechInfo.MetaModel, objectViewDef.TechInfo);
				// sub entries
				for (int j = 0; j < mainEntry.SubEntries.Count; j++)
				{
					AlfaViewEntry subEntry = mainEntry.SubEntries[j];
					AddOriginal(subEntry.Caption, access, VocEntryTechInfo.MetaModel, objectViewDef.TechInfo);
				}
			}
		}

		/// <summary>
		/// Property entries add their caption; group entries add their caption and the captions of
		/// their direct children; other entry kinds add nothing.
		/// </summary>
		void ScanObjectProfile(ObjectProfileDef aDef, AlfaAccessibility access, IxviDexInfo techInfo = null)
		{
			for (int i = 0; i < aDef.Entries.Count; i++)
			{
				if (aDef.Entries[i] is ProfilePropertyDef)
					AddOriginal(((ProfilePropertyDef)aDef.Entries[i]).Caption, access, VocEntryTechInfo.MetaModel, techInfo);
				else if (aDef.Entries[i] is ProfileGroupDef)
				{
					ProfileGroupDef pgDef = (ProfileGroupDef)aDef.Entries[i];
					AddOriginal(pgDef.Caption, access, VocEntryTechInfo.MetaModel, techInfo);
					for (int j = 0; j < pgDef.Entries.Count; j++)
						AddOriginal(((ProfilePropertyDef)pgDef.Entries[j]).Caption, access, VocEntryTechInfo.MetaModel, techInfo);
				}
			}
		}

		/// <summary>
		/// Adds the cockpit caption without setting a context, then scans its view with an
		/// 'ObjectCockpit' prefix.
		/// </summary>
		void ScanObjectCockpit(AlfaObjectCockpitDef aDef, AlfaAccessibility access)
		{
			AddOriginal(aDef.Caption, access, VocEntryTechInfo.MetaModel, aDef.TechInfo);
			if (aDef.ViewDef != null)
				ScanViewDef(aDef.ViewDef, access, "ObjectCockpit '" + aDef.Name + "' ");
		}

		/// <summary>
		/// Presentation objects contribute only their buttons; each button scan replaces the
		/// context with 'PresentationObject.Button'.
		/// </summary>
		void ScanPresentationDef(AlfaPresentationDef aDef, AlfaAccessibility access)
		{
			LogContext("PresentationObject", aDef.Name);

			for (int i = 0; i < aDef.Buttons.Count; i++)
			{
				AlfaButton button = aDef.Buttons[i];
				ScanButton("PresentationObject", aDef.Name, button, access, aDef.TechInfo);
			}
		}

		/// <summary>
		/// Recurses through MenuItems so every nested menu button is scanned with the same owner
		/// and tech info; the caption is added only when CaptionTranslatable and the confirm
		/// message only when non-empty.
		/// </summary>
		void ScanButton(string anOwnerType, string anOwnerName, AlfaButton aButtDef, AlfaAccessibility access, IxviDexInfo aTechInfo)
		{
			LogContext(anOwnerType + ".Button", anOwnerName + "." + aButtDef.Name);
			AddOriginal(aButtDef.Hint, access, VocEntryTechInfo.ButtonHint, aTechInfo);
			if (aButtDef.CaptionTranslatable)
				AddOriginal(aButtDef.Caption, access, VocEntryTechInfo.ButtonCaption, aTechInfo);
			AddOriginal(aButtDef.OperationCaption, access, VocEntryTechInfo.ButtonOperationCaption, aTechInfo);
			if (aButtDef.ConfirmMessage != "")
				AddOriginal(aButtDef.ConfirmMessage, access, VocEntryTechInfo.ButtonConfirmMessage, aTechInfo);
			for (int i = 0; i < aButtDef.MenuItems.Count; i++)
			{
				AlfaButton item = aButtDef.MenuItems[i];
				ScanButton(anOwnerType, anOwnerName, item, access, aTechInfo);
			}
		}

		/// <summary>
		/// Caption and comment use the function's own accessibility, the caption tagged
		/// FunctionalityCaption.
		/// </summary>
		void ScanBFunctionDef(AlfaBFunction aFunc)
		{
			LogContext("BusinessFunction", aFunc.Name);
			AddOriginal(aFunc.Caption, aFunc.Accessibility, VocEntryTechInfo.FunctionalityCaption, aFunc.TechInfo);
			AddOriginal(aFunc.Comment, aFunc.Accessibility, VocEntryTechInfo.MetaModel, aFunc.TechInfo);
		}

		/// <summary>
		/// Context type is '&lt;view type&gt;.Control'. Panels and flow panels add no caption or
		/// placeholder. Caption tag: in editors Button gives ButtonCaption, Page gives
		/// EditorTabCaption and anything else EditorFieldCaption; in other views Button gives
		/// ButtonCaption and anything else FilterFieldCaption.
		/// </summary>
		void ScanControlDef(AlfaViewDef aViewDef, AlfaControlDef aControlDef, AlfaAccessibility access)
		{
			LogContext(aViewDef.Type + ".Control", aViewDef.Name + "." + aControlDef.Name);
			AddOriginal(aControlDef.Hint, access, VocEntryTechInfo.EditorOrFilterFieldDescription, aViewDef.TechInfo);
			AddOriginal(aControlDef.ValidatorMessage, access, VocEntryTechInfo.EditorOrFilterFieldValidatorMessage, aViewDef.TechInfo);
			if (aControlDef.Type != "Panel" && aControlDef.Type != "FlowPanel")
			{
				VocEntryTechInfo caption = VocEntryTechInfo.EditorFieldCaption;
				if (aViewDef.Type == AlfaViewDef.Types.kEditor)
				{
					if (aControlDef.Type == "Button")
						caption = VocEntryTechInfo.ButtonCaption;
					else if (aControlDef.Type == "Page")
						caption = VocEntryTechInfo.EditorTabCaption;
					else
						caption = VocEntryTechInfo.EditorFieldCaption;
				}
				else
				{
					if (aControlDef.Type == "Button")
						caption = VocEntryTechInfo.ButtonCaption;
					else
						caption = VocEntryTechInfo.FilterFieldCaption;
				}

				AddOriginal(aControlDef.Caption, access, caption, aViewDef.TechInfo);
				AddOriginal(aControlDef.Placeholder, access, VocEntryTechInfo.ControlPlaceHolder, aViewDef.TechInfo);
			}

			// String enum ranges are added only when RangeValuesTranslatable. A range containing
			// CRLF is passed to AlfaStrArray.Set, otherwise it is split on commas; for items with
			// '|' only the part before the first '|' is added. Example: 'Low|1,High|2' adds 'Low'
			// and 'High'.
			if (aControlDef.SubType == "StringEnum")
			{
				if (aControlDef.RangeValuesTranslatable)
				{
					string sRange = aControlDef.Range;
					if (sRange != "")
					{
						AlfaStrArray ranges = new AlfaStrArray();
						if (sRange.Contains("\r\n"))
							ranges.Set(sRange);
						else
							ranges = new AlfaStrArray(sRange, ',');

						for (int i = 0; i < ranges.Count; i++)
						{
							if (ranges[i].IndexOf('|') != -1)
							{
								AlfaStrArray vs = new AlfaStrArray(ranges[i], '|');
								AddOriginal(vs[0], access, VocEntryTechInfo.MetaModel, aViewDef.TechInfo);
							}
							else
								AddOriginal(ranges[i], access, VocEntryTechInfo.MetaModel, aViewDef.TechInfo);
						}
					}
				}
			}
			else if (aControlDef.SubType == "ExplorerObject")
			{
				// Explorer object controls carry explorer definitions as XML; each definition's
				// name is added as ExplorerCaption, and a parse error only reaches the debug log.
				ExplorerBaseDefArray arExplDefs = new ExplorerBaseDefArray();
				if (!string.IsNullOrWhiteSpace(aControlDef.XmlDef))
				{
					try
					{
						arExplDefs.ReadXml(aControlDef.XmlDef);
						for (int i = 0; i < arExplDefs.Count; i++)
						{
							ExplorerBaseDef explDef = arExplDefs[i];
							AddOriginal(explDef.Name, access, VocEntryTechInfo.ExplorerCaption, aViewDef.TechInfo);
						}
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
					}
				}
			}
			// Simple tab captions and comments come from the control's XML; a parse error here is
			// not caught in this method and goes up to the caller.
			if (aControlDef.Type == "SimpleTab")
			{
				SimpleTabItemArray tabs = new SimpleTabItemArray();
				tabs.ReadXml(aControlDef.XmlDef);
				for (int i = 0; i < tabs.Count; i++)
				{
					AddOriginal(tabs[i].Caption, access, VocEntryTechInfo.EditorTabCaption, aViewDef.TechInfo);
					AddOriginal(tabs[i].Comments, access, VocEntryTechInfo.MetaModel, aViewDef.TechInfo);
				}
			}
			// Slider "EmptyMessage"
			if (aControlDef.Type == "Slider" && !string.IsNullOrEmpty(aControlDef.XmlDef))
			{
				// Builds a specification for ScanXmlText meaning 'on Slider elements add the
				// EmptyMessage attribute'. The control's own accessibility is used here, not the
				// view's, and no tech info.
				Dictionary<string, Dictionary<string, object>> elementsToScan = new Dictionary<string, Dictionary<string, object>>();
				Dictionary<string, object> elementToScan = new Dictionary<string, object>();
				elementToScan.Add(XML_SCAN_ATTRS, new AlfaStrArray("EmptyMessage", ","));
				elementsToScan.Add("Slider", elementToScan);
				ScanXmlText(aControlDef.XmlDef, elementsToScan, aControlDef.Accessibility, null);
			}

			// ValueControlDef Message
			if (aControlDef.ValueControlDef != null)
				AddOriginal(aControlDef.ValueControlDef.Message, access, VocEntryTechInfo.MetaModel, aViewDef.TechInfo);
		}

		/// <summary>
		/// Adds the caption, then picks the strings by group and then by name: object profiles and
		/// previews, object selectors, the search manager's group names, web view manager strings,
		/// or ScanXMLObjectContent for any other name, which adds directly and leaves strs empty. A
		/// failed profile or selector parse returns without adding further strings.
		/// </summary>
		void ScanXmlObject(AlfaXmlObject anObj, AlfaAccessibility access)
		{
			LogContext("XmlObject", anObj.Name);
			AddOriginal(anObj.Caption, access, VocEntryTechInfo.MetaModel, anObj.TechInfo);
			try
			{
				LogContext("XmlObject", anObj.Name);
				AlfaStrArray strs = new AlfaStrArray();
				switch (anObj.Group)
				{
					case "ObjectProfiles":
					case "ObjectPreviews":
						ObjectProfileDef profile = new ObjectProfileDef();
						try
						{
							profile.ReadXml(anObj.XmlDef);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
							return;
						}
						strs = profile.GetTranslatableStrings();
						break;
					case "ObjectSelectors":
						ObjectSelectorDef selector = new ObjectSelectorDef();
						try
						{
							selector.ReadXml(anObj.XmlDef, null);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
							return;
						}
						strs = selector.GetTranslatableStrings();
						break;
					default:
						switch (anObj.Name)
						{
							case "SearchManager":
								strs = ms.SearchManager.GetSearchGroupNames();
								break;
							case "WebViewManager":
								strs = WebViewManager.GetTranslatableStrings(ms.Context);
								break;
							default:
								ScanXMLObjectContent(anObj);
								break;
						}
						break;
				}
				for (int i = 0; i < strs.Count; i++)
				{
					AddOriginal(strs[i], access, VocEntryTechInfo.MetaModel, anObj.TechInfo);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
			}
		}

		/// <summary>
		/// The monitor caption and every item caption use the monitor's accessibility and tech
		/// info; each item's context repeats the monitor's name.
		/// </summary>
		void ScanStateMonitorDefs(AlfaStateMonitorDef anObj, AlfaAccessibility access)
		{
			LogContext("StateMonitor", anObj.Name);
			AddOriginal(anObj.Caption, access, VocEntryTechInfo.MetaModel, anObj.TechInfo);
			for (int i = 0; i < anObj.Items.Count; i++)
			{
				AlfaStateMonitorItemDef item = anObj.Items[i];
				LogContext("StateMonitorItem", anObj.Name);
				AddOriginal(item.Caption, access, VocEntryTechInfo.MetaModel, anObj.TechInfo);
			}
		}

		/// <summary>
		/// Adds the caption, node-group captions and info messages, connection captions and custom
		/// button captions and hints, each only when non-empty. Standard buttons count only when
		/// IsDesignedShape; info messages are added without tech info.
		/// </summary>
		void ScanDiagramDescription(AlfaDiagramDescription anObj)
		{
			LogContext("DiagramDescription", anObj.Name);
			AlfaAccessibility access = anObj.Accessibility;
			AddOriginal(anObj.Caption, access, VocEntryTechInfo.MetaModel, anObj.TechInfo);
			foreach (AlfaNodeDescription node in anObj.Nodes)
			{
				foreach (AlfaNodeGroup ng in node.Groups)
				{
					if (!string.IsNullOrEmpty(ng.Caption))
						AddOriginal(ng.Caption, access, VocEntryTechInfo.MetaModel, anObj.TechInfo);
					if (!string.IsNullOrEmpty(ng.InfoMessage))
						AddOriginal(ng.InfoMessage, access);
				}
			}
			foreach (AlfaConnectionDescription conn in anObj.Connections)
			{
				if (!string.IsNullOrEmpty(conn.Caption))
					AddOriginal(conn.Caption, access, VocEntryTechInfo.MetaModel, anObj.TechInfo);
			}
			foreach (AlfaButtonDescription btn in anObj.CustomButtons)
			{
				if (!string.IsNullOrEmpty(btn.Caption))
					AddOriginal(btn.Caption, access, VocEntryTechInfo.MetaModel, anObj.TechInfo);
				if (!string.IsNullOrEmpty(btn.Hint))
					AddOriginal(btn.Hint, access, VocEntryTechInfo.MetaModel, anObj.TechInfo);
			}
			foreach (AlfaButtonDescription btn in anObj.Buttons)
			{
				if (!btn.IsDesignedShape)
					continue;
				if (!string.IsNullOrEmpty(btn.Caption))
					AddOriginal(btn.Caption, access, VocEntryTechInfo.MetaModel, anObj.TechInfo);
				if (!string.IsNullOrEmpty(btn.Hint))
					AddOriginal(btn.Hint, access, VocEntryTechInfo.MetaModel, anObj.TechInfo);
			}
		}

		/// <summary>
		/// Only the group named 'CustomItems' adds its own caption (at kDesign) and scans its
		/// diagrams at kUser; every other group uses kDesign. A diagram sets the context only when
		/// its display name differs from its name or it has a hint or description, so otherwise its
		/// content is added under the previous context.
		/// </summary>
		void ScanDiagramGroup(AlfaDiagramGroup anObj)
		{
			AlfaAccessibility access = AlfaAccessibility.kDesign;
			if (anObj.Name == "CustomItems")
			{
				access = AlfaAccessibility.kUser;
				LogContext("DiagramGroup", anObj.Name);
				AddOriginal(anObj.Caption, AlfaAccessibility.kDesign);
			}
			for (int i = 0; i < anObj.Diagrams.Count; i++)
			{
				AlfaDiagram diagram = anObj.Diagrams[i];
				if (diagram.DisplayName != diagram.Name || !string.IsNullOrEmpty(diagram.Hint) || !string.IsNullOrEmpty(diagram.Description))
					LogContext("DiagramToolboxItem", anObj.Name + ":" + diagram.Name);
				if (diagram.DisplayName != diagram.Name)
					AddOriginal(diagram.DisplayName, access);
				if (!string.IsNullOrEmpty(diagram.Hint))
					AddOriginal(diagram.Hint, access);
				if (!string.IsNullOrEmpty(diagram.Description))
					AddOriginal(diagram.Description, access);
				ScanDiagramContent(diagram, access);
			}
		}

		/// <summary>
		/// Pools add their original content and non-empty column texts; other nodes add original
		/// content only when it is plain text; any other object is skipped.
		/// </summary>
		void ScanDiagramContent(AlfaDiagram aDiagram, AlfaAccessibility access)
		{
			foreach (AlfaDiagramObject item in aDiagram.Objects)
			{
				// swim line texts (SDPools)
				AlfaDiagramPool pool = item as AlfaDiagramPool;
				if (pool != null)
				{
					if (!string.IsNullOrEmpty(pool.OriginalContent))
						AddOriginal(pool.OriginalContent, access, VocEntryTechInfo.MetaModel, aDiagram.TechInfo);
					for (int i = 0; i < pool.Columns.Count; i++)
					{
						AlfaDiagramTableColumn poolCol = pool.Columns[i] as AlfaDiagramTableColumn;
						if (!string.IsNullOrEmpty(poolCol.Text))
						{
							AddOriginal(poolCol.Text, access, VocEntryTechInfo.MetaModel, aDiagram.TechInfo);
						}
					}
				}
				else
				{
					AlfaDiagramNodeBase node = item as AlfaDiagramNodeBase;
					if (node == null)
						continue;

					if (node.ContentType == AlfaDiagramObjectContentType.PlainText && !string.IsNullOrEmpty(node.OriginalContent))
					{
						AddOriginal(node.OriginalContent, access, VocEntryTechInfo.MetaModel, aDiagram.TechInfo);
					}
				}
			}
		}

		/// <summary>
		/// ADIF schemes come from mm.ADIFSchemes, which ExecuteScanForOriginals loads from the
		/// database before scanning. Each scheme adds header, footer, caption and description, then
		/// the comments of its items, their entries and their attributes.
		/// </summary>
		void ScanADIFSchemes()
		{
			ADIF_SchemeArray schemes = mm.ADIFSchemes;
			for (int i = 0; i < schemes.Count; i++)
			{
				ADIF_Scheme scheme = schemes[i];
				AlfaAccessibility access = scheme.Accessibility;
				LogContext("ADIF_Scheme", scheme.Name);
				AddOriginal(scheme.Header, access, VocEntryTechInfo.MetaModel, scheme.TechInfo);
				AddOriginal(scheme.Footer, access, VocEntryTechInfo.MetaModel, scheme.TechInfo);
				AddOriginal(scheme.Caption, access, VocEntryTechInfo.MetaModel, scheme.TechInfo);
				AddOriginal(scheme.Description, access, VocEntryTechInfo.MetaModel, scheme.TechInfo);
				foreach (ADIF_IBase obj in scheme.Items)
				{
					if (obj is ADIF_ImportSet)
					{
						ADIF_ImportSet iSet = obj as ADIF_ImportSet;
						AddOriginal(iSet.Comments, access, VocEntryTechInfo.MetaModel, scheme.TechInfo);
						foreach (ADIF_ImportEntry iEntry in iSet.Entries)
						{
							AddOriginal(iEntry.Comments, access, VocEntryTechInfo.MetaModel, scheme.TechInfo);
							ScanAdifEntryAttributes(iEntry.Attributes, access, scheme.TechInfo);
						}
					}
					else if (obj is ADIF_ExportSet)
					{
						ADIF_ExportSet eSet = obj as ADIF_ExportSet;
						AddOriginal(eSet.Comments, access, VocEntryTechInfo.MetaModel, scheme.TechInfo);
						foreach (ADIF_ExportEntry eEntry in eSet.Entries)
						{
							AddOriginal(eEntry.Comments, access, VocEntryTechInfo.MetaModel, scheme.TechInfo);
							ScanAdifEntryAttributes(eEntry.Attributes, access, scheme.TechInfo);
						}
					}
					else if (obj is ADIF_ImportEntry)
					{
						ADIF_ImportEntry iEntry = obj as ADIF_ImportEntry;
						AddOriginal(iEntry.Comments, access, VocEntryTechInfo.MetaModel, scheme.TechInfo);
						ScanAdifEntryAttributes(iEntry.Attributes, access, scheme.TechInfo);
					}
					else if (obj is ADIF_ExportEntry)
					{
						ADIF_ExportEntry eEntry = obj as ADIF_ExportEntry;
						AddOriginal(eEntry.Comments, access, VocEntryTechInfo.MetaModel, scheme.TechInfo);
						ScanAdifEntryAttributes(eEntry.Attributes, access, scheme.TechInfo);
					}
					// This test stands apart from the else-if chain, and workflow entries use the
					// scheme's accessibility directly.
					if (obj is ADIF_WorkflowEntry)
					{
						ADIF_WorkflowEntry wEntry = obj as ADIF_WorkflowEntry;
						AddOriginal(wEntry.Comments, scheme.Accessibility, VocEntryTechInfo.MetaModel, scheme.TechInfo);
					}
				}
			}
		}

		/// <summary>
		/// Adds the comment of every attribute with the given accessibility and tech info.
		/// </summary>
		void ScanAdifEntryAttributes(ADIF_AttributeArray attrs, AlfaAccessibility access, IxviDexInfo aTechInfo)
		{
			foreach (ADIF_Attribute attr in attrs)
			{
				AddOriginal(attr.Comments, access, VocEntryTechInfo.MetaModel, aTechInfo);
			}
		}

		/// <summary>
		/// Adds the raw names of EMailInfo.States and their title-cased forms.
		/// </summary>
		void ScanEmailStates()
		{
			string sContext = "Email States";
			LogContext(sContext, "");
			AddCodeEnumStrings(typeof(EMailInfo.States), bToTitleCase: true);
		}

		/// <summary>
		/// Fixed response texts, added as standard texts so they keep the default language code.
		/// </summary>
		void ScanMSTeamsEventResponseTypes()
		{
			string sContext = "Microsoft.Graph ResponseType";
			LogContext(sContext, "");
			AddOriginal("Accepted", AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal("Declined", AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal("Not Responded", AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal("None", AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal("Tentatively Accepted", AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal("Organizer", AlfaAccessibility.kRuntime, bStandardText: true);
		}

		/// <summary>
		/// Adds every workflow and workflow-step state name, then each design-time template's texts
		/// and button captions, its step templates' texts and button captions, and each step check
		/// message. Template, step and check texts all use the template's accessibility, tech info
		/// and standard-text flag.
		/// </summary>
		void ScanWorkflowTemplates()
		{
			string sContext = "Workflow States";
			LogContext(sContext, "");
			AddOriginal(AlfaWorkflow.States.Error.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflow.States.Finished.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflow.States.None.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflow.States.Running.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflow.States.Stopped.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflow.States.Suspended.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflow.States.Withdrawn.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);

			sContext = "WorkflowStep States";
			LogContext(sContext, "");
			AddOriginal(AlfaWorkflowStep.States.Canceled.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflowStep.States.Confirmed.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflowStep.States.Entering.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflowStep.States.Error.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflowStep.States.Exiting.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflowStep.States.Expired.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflowStep.States.Expiring.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflowStep.States.None.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflowStep.States.Pending.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflowStep.States.Refused.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflowStep.States.Refusing.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflowStep.States.Stopped.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflowStep.States.Suspended.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflowStep.States.Withdrawn.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaWorkflowStep.States.Migrated.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);

			AlfaWorkflowTemplateArray templates = ms.WorkflowManager.DesignTimeTemplates;
			for (int i = 0; i < templates.Count; i++)
			{
				AlfaWorkflowTemplate template = templates[i];
				LogContext("Workflow Template", template.Name);
				// A template counts as standard text unless it is user-accessible and not visible.
				// Example: kUser and hidden gives false, so in METAMODEL its texts take the
				// default culture's language code; kRuntime gives true.
				var markIsStandardText = template.Accessibility != AlfaAccessibility.kUser || template.Visibility == Visibility.Visible;
				AddOriginal(template.Caption, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
				AddOriginal(template.Comment, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
				AddOriginal(template.MessageForStartedWorkflow, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
				AddOriginal(template.CaptionForNewObjectRealValue, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
				AddOriginal(template.CaptionForExistingObjectRealValue, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
				AddOriginal(template.Visualization.CompleteButton.Caption, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
				AddOriginal(template.Visualization.ConfirmButton.Caption, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
				AddOriginal(template.Visualization.DelegateButton.Caption, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
				AddOriginal(template.Visualization.PerformButton.Caption, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
				AddOriginal(template.Visualization.RefuseButton.Caption, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);

				// Step templates and their checks set their own context but reuse the template's
				// settings for accessibility and standard text.
				for (int ix = 0; ix < template.StepTemplates.Count; ix++)
				{
					AlfaWorkflowStepTemplate stepTemplate = template.StepTemplates[ix];
					LogContext("Workflow Step Template", template.Name + "." + stepTemplate.Name);
					AddOriginal(stepTemplate.Caption, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
					AddOriginal(stepTemplate.Comment, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
					AddOriginal(stepTemplate.Visualization.CompleteButton.Caption, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
					AddOriginal(stepTemplate.Visualization.ConfirmButton.Caption, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
					AddOriginal(stepTemplate.Visualization.DelegateButton.Caption, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
					AddOriginal(stepTemplate.Visualization.PerformButton.Caption, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
					AddOriginal(stepTemplate.Visualization.RefuseButton.Caption, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);

					for (int ps = 0; ps < stepTemplate.Checks.Count; ps++)
					{
						AlfaWorkflowCheck check = stepTemplate.Checks[ps];
						LogContext("Workflow Check", template.Name + "." + stepTemplate.Name + "." + check.Name);
						AddOriginal(check.Message, template.Accessibility, VocEntryTechInfo.MetaModel, template.TechInfo, bStandardText: markIsStandardText);
					}
				}
			}
		}

		/// <summary>
		/// Adds every name of the enum at kRuntime tagged SourceCode; with bToTitleCase it also
		/// adds a title-cased form tagged techInfo when that differs. Example: 'NOT_SENT' becomes
		/// 'not sent' and then 'Not Sent', which is added; 'Sent' gives 'Sent' again and nothing
		/// extra.
		/// </summary>
		private void AddCodeEnumStrings(Type aEnumType, bool bToTitleCase = false, VocEntryTechInfo techInfo = VocEntryTechInfo.MetaModel)
		{
			foreach (string colName in Enum.GetNames(aEnumType))
			{
				AddOriginal(colName, AlfaAccessibility.kRuntime, VocEntryTechInfo.SourceCode);
				if (!string.IsNullOrEmpty(colName) && bToTitleCase)
				{
					try
					{
						// Title-casing follows the current culture, and a failure only writes the
						// message to the debug log.
						string sTitlecasedName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(colName.ToLower().Replace("_", " "));
						if (colName != sTitlecasedName)
							AddOriginal(sTitlecasedName, AlfaAccessibility.kRuntime, techInfo);
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Translation, ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Adds event-state names, the result-feedback texts of every event template (all under one
		/// 'Event Templates' context, each with its template's accessibility) and a fixed set of
		/// event type names at kRuntime.
		/// </summary>
		void ScanAEMFEvents()
		{
			// EventManager Specific
			LogContext("Event Manager States", "");
			AddCodeEnumStrings(typeof(EventStates), bToTitleCase: true);

			LogContext("Event Templates", "");
			foreach (var eventTemplate in ms.EventManager.EventTemplates)
			{
				AddOriginal(eventTemplate.ResultFeedbackSuccessMessage, eventTemplate.Accessibility);
				AddOriginal(eventTemplate.ResultFeedbackFailureMessage, eventTemplate.Accessibility);
				AddOriginal(eventTemplate.ResultFeedbackDownloadCaption, eventTemplate.Accessibility);
				AddOriginal(eventTemplate.ResultFeedbackLogCaption, eventTemplate.Accessibility);
				AddOriginal(eventTemplate.ResultFeedbackNavigationCaption, eventTemplate.Accessibility);
				AddOriginal(eventTemplate.ResultFeedbackNavigationTarget, eventTemplate.Accessibility);
			}

			LogContext("Event Types", "");
			AddOriginal(EventTypes.Briritor_StartAdifExport.ToString(), AlfaAccessibility.kRuntime);
			AddOriginal(EventTypes.Briritor_StartAdifImport.ToString(), AlfaAccessibility.kRuntime);
			AddOriginal(EventTypes.Briritor_StartWorkflow.ToString(), AlfaAccessibility.kRuntime);
			AddOriginal(EventTypes.Offline_Execution.ToString(), AlfaAccessibility.kRuntime);
			AddOriginal(EventTypes.Publication.ToString(), AlfaAccessibility.kRuntime);
			AddOriginal(EventTypes.RestCall.ToString(), AlfaAccessibility.kRuntime);
			AddOriginal(EventTypes.Task.ToString(), AlfaAccessibility.kRuntime);

		}

		void ScanDataWorkbenches()
		{
			var dataWorkbenches = new Dictionary<AlfaReference, DataWorkbenchDef>();
			try
			{
				// The chart count column name is added before any workbench, at kRuntime.
				LogContext("Data Workbench", "");
				AddOriginal(DataWorkbenchManager.CHART_COUNT_COLUMN_NAME, AlfaAccessibility.kRuntime, VocEntryTechInfo.MetaModel);
				var dataWorkbenchManager = ms.DataWorkbenchManager;
				var dataWorkbenchDefs = dataWorkbenchManager.DataWorkbenches;

				for (var i = 0; i < dataWorkbenchDefs.Count; i++)
				{
					var dataWorkbench = dataWorkbenchDefs[i];
					LogContext("Data Workbench", dataWorkbench.Name);
					// Dictionary.Add throws on a repeated reference; that exception ends the rest
					// of this scan through the catch below.
					dataWorkbenches.Add(dataWorkbench.Reference, dataWorkbench);
					// Same standard-text rule as workflow templates: only user-accessible, hidden
					// workbenches are non-standard.
					var markIsStandardText = dataWorkbench.Accessibility != AlfaAccessibility.kUser || dataWorkbench.Visibility == Visibility.Visible;
					AddOriginal(dataWorkbench.Caption, dataWorkbench.Accessibility, VocEntryTechInfo.MetaModel, dataWorkbench.TechInfo, bStandardText: markIsStandardText);
					AddOriginal(dataWorkbench.Description, dataWorkbench.Accessibility, VocEntryTechInfo.MetaModel, dataWorkbench.TechInfo, bStandardText: markIsStandardText);
				}

				foreach (var reportGroup in dataWorkbenchManager.ReportGroups)
				{
					LogContext("Data Workbench Report Group", reportGroup.Name);
					AddOriginal(reportGroup.Caption, reportGroup.Accessibility, VocEntryTechInfo.MetaModel);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
			}
		}

		/// <summary>
		/// Adds report state and UI behaviour names, both as enum names and in their
		/// AlfaUIReportBehaviourTypesUtils text form, then loads the report manager for runtime and
		/// scans folders and reports. Query and template scans each have their own catch so one
		/// failing report does not stop the others; the outer catch ends the whole scan.
		/// </summary>
		void ScanReports()
		{
			string sContext = "Report States";
			LogContext(sContext, "");
			AddOriginal(AlfaReport.States.Active.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaReport.States.Deleted.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaReport.States.Plan.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaReport.States.Retired.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);

			sContext = "Report UI Behaviour Types";
			LogContext(sContext, "");
			AddOriginal(AlfaUIReportBehaviourTypes.Dialog.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaUIReportBehaviourTypes.Visible.ToString(), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaUIReportBehaviourTypesUtils.ToString(AlfaUIReportBehaviourTypes.Dialog), AlfaAccessibility.kRuntime, bStandardText: true);
			AddOriginal(AlfaUIReportBehaviourTypesUtils.ToString(AlfaUIReportBehaviourTypes.Visible), AlfaAccessibility.kRuntime, bStandardText: true);

			try
			{
				AlfaReportManager manager = ms.ReportManager;
				// Reports and folders are read from the database before they are enumerated.
				manager.ReadFromDatabaseForRuntime();
				for (int i = 0; i < manager.ReportFolders.Count; i++)
				{
					AlfaReportFolder folder = manager.ReportFolders[i];
					var markIsStandardText = folder.Accessibility != AlfaAccessibility.kUser || folder.Visibility == Visibility.Visible;
					LogContext("ReportFolder", folder.Name);
					AddOriginal(folder.CaptionRealValue, folder.Accessibility, VocEntryTechInfo.MetaModel, folder.TechInfo, bStandardText: markIsStandardText);
					AddOriginal(folder.Description, folder.Accessibility, VocEntryTechInfo.MetaModel, folder.TechInfo, bStandardText: markIsStandardText);
				}

				AlfaReportArray reports = manager.Reports;
				for (int i = 0; i < reports.Count; i++)
				{
					AlfaReport report = reports[i];
					LogContext("Report", report.Name);
					var markIsStandardText = report.Accessibility != AlfaAccessibility.kUser || report.Visibility == Visibility.Visible;
					AddOriginal(report.CaptionRealValue, report.Accessibility, VocEntryTechInfo.MetaModel, report.TechInfo, bStandardText: markIsStandardText);
					AddOriginal(report.Description, report.Accessibility, VocEntryTechInfo.MetaModel, report.TechInfo, bStandardText: markIsStandardText);
					AddOriginal(report.UsageGuideline, report.Accessibility, VocEntryTechInfo.MetaModel, report.TechInfo, bStandardText: markIsStandardText);
					// The completion message is added only when it has content, unlike the other
					// report texts.
					if (report.OfflineExecutionCompletionMessage.HasContent())
						AddOriginal(report.OfflineExecutionCompletionMessage, report.Accessibility, VocEntryTechInfo.MetaModel, report.TechInfo, bStandardText: markIsStandardText);
					if (report.Query != "")
					{
						try
						{
							ScanReportQuery(report.Query, report.Accessibility, report.TechInfo);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
						}
					}
					if (!string.IsNullOrWhiteSpace(report.Template))
					{
						try
						{
							ScanReportTemplate(report);
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
						}
					}
					if (report.ViewDef != null)
						ScanViewDef(report.ViewDef, report.Accessibility, "Report '" + report.Name + "' ");
					// Secondary views use the report's accessibility and a prefix naming the
					// report.
					if (report.SecondaryViews != null)
						ScanSecondaryViews(report.SecondaryViews, report.Accessibility, "Report '" + report.Name + "' ", report.TechInfo);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
			}
		}

		/// <summary>
		/// Collects column show names from an AQL query and texts from its dataset instructions.
		/// For AQL the instructions come from AlfaSqlParser_Ext and the columns from parsing the
		/// query; for native SQL only AlfaNativeSql's instructions are used. The static overload
		/// below repeats the same extraction into a list, so both must be changed together.
		/// </summary>
		void ScanReportQuery(string anSql, AlfaAccessibility access, IxviDexInfo aTechInfo)
		{
			string instructions = "";
			if (AlfaSqlParser.IsAQL(anSql))
			{
				AlfaSqlParser_Ext.ExtractInstructions(anSql, ref instructions);
				try
				{
					AlfaSqlQuery asq = AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);
					for (int i = 0; i < asq.ShowProperties.Count; i++)
					{
						string sColumnName = asq.ShowProperties[i].ShowName;
						AddOriginal(sColumnName, access, VocEntryTechInfo.MetaModel, aTechInfo);
					}
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Translation, ex.Message);
				}
			}
			else
			{
				AlfaNativeSql asql = new AlfaNativeSql();
				asql.SetText(anSql);
				instructions = asql.Instructions;
			}

			// Each trimmed, non-comment instruction is parsed: assignment functions yield a legend
			// text (picture assignments also an alt text), and SETCOLUMNSHOWNAME with exactly two
			// arguments yields its second argument.
			if (!string.IsNullOrEmpty(instructions))
			{
				AlfaStrArray arInstructions = AlfaSql.GetInstructions(instructions);
				for (int ix = 0; ix < arInstructions.Count; ix++)
				{
					string sInstruction = arInstructions[ix];
					sInstruction = sInstruction.Trim();
					if (!string.IsNullOrEmpty(sInstruction) && !AlfaSql.IsInstructionComment(sInstruction))
					{
						AlfaDataSetInstruction datasetInstruction = new AlfaDataSetInstruction(sInstruction);
						string text = "";
						string alt = "";

						if (datasetInstruction.Function.Equals("COLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
							text = AlfaDsFilter.GetLegendTextForDatasetColorAssignmentFilter(datasetInstruction);
						else if (datasetInstruction.Function.Equals("FONTSTYLEASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
							text = AlfaDsFilter.GetLegendTextForDatasetFontStyleAssignmentFilter(datasetInstruction);
						else if (datasetInstruction.Function.Equals("LINKASSIGNMENT_EDIT", StringComparison.InvariantCultureIgnoreCase))
							text = AlfaDsFilter.GetLegendTextForDatasetLinkAssignmentFilter(datasetInstruction);
						else if (datasetInstruction.Function.Equals("FONTSTYLECOLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
							text = AlfaDsFilter.GetLegendTextForDatasetFontStyleColorAssignmentFilter(datasetInstruction);
						else if (datasetInstruction.Function.Equals("ROWCOLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
							text = AlfaDsFilter.GetLegendTextForDatasetRowColorAssignmentFilter(datasetInstruction);
						else if (datasetInstruction.Function.Equals("PICTUREASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
						{
							text = AlfaDsFilter.GetLegendTextForDatasetPictureAssignmentFilter(datasetInstruction);
							alt = AlfaDsFilter.GetAltTextForDatasetPictureAssignmentFilter(datasetInstruction);
						}
						else if (datasetInstruction.Function.Equals("SETCOLUMNSHOWNAME", StringComparison.InvariantCultureIgnoreCase) && datasetInstruction.Args.Count == 2)
							text = datasetInstruction.Args[1];

						if (text != "")
							AddOriginal(text, access, VocEntryTechInfo.MetaModel, aTechInfo);

						if (alt != "")
							AddOriginal(alt, access, VocEntryTechInfo.MetaModel, aTechInfo);

						// TRANSLATECOLUMNCONTENT: every argument after the first is split on
						// commas and each non-empty piece added. Example: arguments 'Status' and
						// 'Open,Closed' add 'Open' and 'Closed'.
						if (datasetInstruction.Function.Equals("TRANSLATECOLUMNCONTENT", StringComparison.InvariantCultureIgnoreCase))
						{
							for (int i = 1; i < datasetInstruction.Args.Count; i++)
							{
								string[] strs = datasetInstruction.Args[i].Split(new char[] { ',' });
								for (int j = 0; j < strs.Length; j++)
								{
									if (!string.IsNullOrEmpty(strs[j]))
										AddOriginal(strs[j], access, VocEntryTechInfo.MetaModel, aTechInfo);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Same extraction as the instance overload, but it appends to result and needs no scanner
		/// state, so it runs without a vocabulary; empty texts are skipped, duplicates are not
		/// filtered.
		/// </summary>
		public static void ScanReportQuery(string anSql, AlfaStrArray result, AlfaModelSource ms)
		{
			string instructions = "";
			if (AlfaSqlParser.IsAQL(anSql))
			{
				AlfaSqlParser_Ext.ExtractInstructions(anSql, ref instructions);
				try
				{
					AlfaSqlQuery asq = AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);
					for (int i = 0; i < asq.ShowProperties.Count; i++)
					{
						string sColumnName = asq.ShowProperties[i].ShowName;
						result.Add(sColumnName);
					}
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Translation, ex.Message);
				}
			}
			else
			{
				AlfaNativeSql asql = new AlfaNativeSql();
				asql.SetText(anSql);
				instructions = asql.Instructions;
			}

			if (!string.IsNullOrEmpty(instructions))
			{
				AlfaStrArray arInstructions = AlfaSql.GetInstructions(instructions);
				for (int ix = 0; ix < arInstructions.Count; ix++)
				{
					string sInstruction = arInstructions[ix];
					sInstruction = sInstruction.Trim();
					if (!string.IsNullOrEmpty(sInstruction) && !AlfaSql.IsInstructionComment(sInstruction))
					{
						AlfaDataSetInstruction datasetInstruction = new AlfaDataSetInstruction(sInstruction);
						string text = "";
						string alt = "";

						if (datasetInstruction.Function.Equals("COLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
							text = AlfaDsFilter.GetLegendTextForDatasetColorAssignmentFilter(datasetInstruction);
						else if (datasetInstruction.Function.Equals("FONTSTYLEASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
							text = AlfaDsFilter.GetLegendTextForDatasetFontStyleAssignmentFilter(datasetInstruction);
						else if (datasetInstruction.Function.Equals("LINKASSIGNMENT_EDIT", StringComparison.InvariantCultureIgnoreCase))
							text = AlfaDsFilter.GetLegendTextForDatasetLinkAssignmentFilter(datasetInstruction);
						else if (datasetInstruction.Function.Equals("FONTSTYLECOLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
							text = AlfaDsFilter.GetLegendTextForDatasetFontStyleColorAssignmentFilter(datasetInstruction);
						else if (datasetInstruction.Function.Equals("ROWCOLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
							text = AlfaDsFilter.GetLegendTextForDatasetRowColorAssignmentFilter(datasetInstruction);
						else if (datasetInstruction.Function.Equals("PICTUREASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
						{
							text = AlfaDsFilter.GetLegendTextForDatasetPictureAssignmentFilter(datasetInstruction);
							alt = AlfaDsFilter.GetAltTextForDatasetPictureAssignmentFilter(datasetInstruction);
						}
						else if (datasetInstruction.Function.Equals("SETCOLUMNSHOWNAME", StringComparison.InvariantCultureIgnoreCase) && datasetInstruction.Args.Count == 2)
							text = datasetInstruction.Args[1];

						if (text != "")
							result.Add(text);

						if (alt != "")
							result.Add(alt);

						if (datasetInstruction.Function.Equals("TRANSLATECOLUMNCONTENT", StringComparison.InvariantCultureIgnoreCase))
						{
							for (int i = 1; i < datasetInstruction.Args.Count; i++)
							{
								string[] strs = datasetInstruction.Args[i].Split(new char[] { ',' });
								for (int j = 0; j < strs.Length; j++)
								{
									if (!string.IsNullOrEmpty(strs[j]))
										result.Add(strs[j]);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates the report's handler; only handlers implementing ITranslatableReportTemplate
		/// contribute. The context is set after the handler call, and a failing
		/// GetTranslatableStrings leaves the list empty so nothing is added.
		/// </summary>
		void ScanReportTemplate(AlfaReport aReport)
		{
			if (string.IsNullOrEmpty(aReport.Template.Trim()))
				return;
			ITranslatableReportTemplate handler = aReport.CreateReportHandler(ms) as ITranslatableReportTemplate;
			if (handler == null)
				return;

			if (handler is AlfaExecutable)
				((AlfaExecutable)handler).SetContext(ms.Context);

			AlfaStrArray strings = new AlfaStrArray();
			try
			{
				strings = handler.GetTranslatableStrings(aReport);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
			}
			LogContext("Report", aReport.Name);
			for (int i = 0; i < strings.Count; i++)
				AddOriginal(strings[i], aReport.Accessibility, VocEntryTechInfo.MetaModel, aReport.TechInfo);
		}

		/// <summary>
		/// Each publication supplies its own strings; the standard-text rule matches workflow
		/// templates.
		/// </summary>
		void ScanPublications()
		{
			foreach (AlfaPublicationDef publication in ms.PublicationManager.Publications)
			{
				LogContext("Publication", publication.Name);
				var markIsStandardText = publication.Accessibility != AlfaAccessibility.kUser || publication.Visibility == Visibility.Visible;
				var translatableStrings = publication.GetAllTranslatableStrings();
				foreach (var translatableString in translatableStrings)
				{
					AddOriginal(translatableString, publication.Accessibility, VocEntryTechInfo.MetaModel, publication.TechInfo, bStandardText: markIsStandardText);
				}
			}
		}

		/// <summary>
		/// Needs a database: reads all user profile references from ALFA_USERPROFILE, loads each
		/// profile and adds its name, description and every menu item caption at kUser.
		/// </summary>
		void ScanUserProfiles()
		{
			try
			{
				bool bActive = ms.DB != null;
				if (!bActive)
					return;

				AlfaSql aSql = new AlfaSql("ALFA_USERPROFILE", "NAME", "NAME");
				AlfaDataSet profiles = ms.GetDataSet(aSql);
				for (int ix = 0; ix < profiles.Count; ix++)
				{
					AlfaUserProfile profile = ms.UserManager.ReadProfile(profiles[ix].Reference);
					LogContext("UserProfile", profile.Name);
					AddOriginal(profile.Name, AlfaAccessibility.kUser, VocEntryTechInfo.MetaModel);
					AddOriginal(profile.Description, AlfaAccessibility.kUser, VocEntryTechInfo.MetaModel);
					// Breadth-first walk: children are appended to lItems while it is iterated and
					// the loop re-reads Count, so menus of any depth are visited. Example: top
					// items A and B where A has child A1 are visited as A, B, A1.
					List<ProfileMenuItem> lItems = new List<ProfileMenuItem>();
					for (int iy = 0; iy < profile.MenuItems.Count; iy++)
						lItems.Add(profile.MenuItems[iy]);
					for (int iy = 0; iy < lItems.Count; iy++)
					{
						ProfileMenuItem item = lItems[iy];
						AddOriginal(item.Caption, AlfaAccessibility.kUser, VocEntryTechInfo.MetaModel);
						for (int iz = 0; iz < item.Items.Count; iz++)
							lItems.Add(item.Items[iz]);
					}

				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
			}
		}

		/// <summary>
		/// Queries indicator types that have a range or icons, joined to their evaluation type, and
		/// adds range legends and icon captions at kUser under a context naming both types.
		/// </summary>
		void ScanIndicatorTypes()
		{
			try
			{
				bool bActive = ms.DB != null;
				if (!bActive)
					return;

				AlfaSql aSql = new AlfaSql("IndicatorType", "IndicatorType.Name,IndicatorType.Range,IndicatorType.Icons,EvaluationType.Name", "Name");
				aSql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.RefStr";
				aSql.Where = "(OR IndicatorType.Range IS NOT NULL IndicatorType.Icons IS NOT NULL)";
				AlfaDataSet indicators = ms.GetDataSet(aSql);
				for (int ix = 0; ix < indicators.Count; ix++)
				{
					string sIndicatorTypeName = indicators.GetString(ix, "IndicatorType.Name");
					string sEvaluationType = indicators.GetString(ix, "EvaluationType.Name");

					// IndicatorType:Ranges
					string sIndicatorRange = indicators.GetString(ix, "IndicatorType.Range").Trim();
					AlfaStrArray ranges = new AlfaStrArray();
					ranges.Set(sIndicatorRange);
					// Runs backwards so that RemoveAt does not shift entries still to be checked.
					for (int iz = ranges.Count - 1; iz >= 0; iz--)
					{
						if (ranges[iz].Trim() == "")
							ranges.RemoveAt(iz);
					}
					if (ranges.Count > 0)
					{
						// A range list consisting of a single line starting with 'Number:' is
						// skipped.
						if (!(ranges.Count == 1 && ranges[0].IndexOf("Number:") == 0))
						{
							for (int i = 0; i < ranges.Count; i++)
							{
								// cut out the value (Legend|Value or Legend|Start- End)
								string sRange = ranges[i].Trim();
								// Only entries at least three characters long that start with a
								// digit are used; the text after the first '-' becomes the legend.
								// Example: '0-Low' gives 'Low'; 'Low|5' is skipped.
								if (sRange.Length >= 3 && Char.IsDigit(sRange[0]))
								{
									int ipos = sRange.IndexOf('-');
									if (ipos != -1 && ipos < sRange.Length)
									{
										sRange = sRange.Substring(ipos + 1);
										sRange = sRange.Trim();
										LogContext("IndicatorType", "EvaluationType: " + sEvaluationType + " IndicatorType: " + sIndicatorTypeName);
										AddOriginal(sRange, AlfaAccessibility.kUser, VocEntryTechInfo.MetaModel);
									}
								}
							}
						}
					}
					// IndicatorType:Ranges of icons
					string sIconsValue = indicators.GetString(ix, "IndicatorType.Icons").Trim();
					if (!string.IsNullOrWhiteSpace(sIconsValue))
					{
						var iconsXml = new IndicatorVisualization();
						iconsXml.SetIconsFromText(sIconsValue);
						for (int i = 0; i < iconsXml.Icons.Count; i++)
						{
							// Icons add their caption only when non-empty, with the picture name
							// in the context.
							IndicatorTypeIcon icon = iconsXml.Icons[i] as IndicatorTypeIcon;
							if (!string.IsNullOrEmpty(icon.caption))
							{
								string sIconName = icon.picture;
								LogContext("IndicatorType", $"EvaluationType: {sEvaluationType} IndicatorType: {sIndicatorTypeName} IconName: {sIconName}");
								AddOriginal(icon.caption, AlfaAccessibility.kUser, VocEntryTechInfo.MetaModel);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
			}
		}

		/// <summary>
		/// Group captions use the group's accessibility; icon captions use each icon's own
		/// accessibility but the group's tech info.
		/// </summary>
		void ScanIconGallery()
		{
			for (int i = 0; i < ms.ViewManager.IconGroups.Count; i++)
			{
				AlfaIconGroupDef group = ms.ViewManager.IconGroups[i];
				LogContext("IconGroup", group.Name);
				AddOriginal(group.Caption, group.Accessibility, VocEntryTechInfo.MetaModel, group.TechInfo);
				for (int j = 0; j < group.Icons.Count; j++)
				{
					AlfaIconDef icon = group.Icons[j];
					LogContext("Icon", icon.Name);
					AddOriginal(icon.Caption, icon.Accessibility, VocEntryTechInfo.MetaModel, group.TechInfo);
				}
			}
		}

		/// <summary>
		/// Selector views are scanned with the selector's accessibility; the prefix names the
		/// selector and, for class entries, also the class.
		/// </summary>
		void ScanSelectors()
		{
			for (int i = 0; i < ms.ViewManager.Selectors.Count; i++)
			{
				AlfaSelectorDef sel = ms.ViewManager.Selectors[i];
				LogContext("Selector", sel.Name);
				AddOriginal(sel.Caption, sel.Accessibility, VocEntryTechInfo.MetaModel, sel.TechInfo);
				if (sel.ViewDef != null)
					ScanViewDef(sel.ViewDef, sel.Accessibility, "Selector '" + sel.Name + "'");
				for (int j = 0; j < sel.ClassEntries.Count; j++)
				{
					AlfaSelectorClassEntry entry = sel.ClassEntries[j];
					if (entry.ViewDef != null)
						ScanViewDef(entry.ViewDef, sel.Accessibility, "Selector '" + sel.Name + "' Entry '" + entry.ClassName + "' ");
				}
			}
		}

		/// <summary>
		/// Widget caption and hint use the widget's accessibility and tech info.
		/// </summary>
		void ScanWidgets()
		{
			List<AlfaWidget> widgets = ms.ViewManager.Widgets;
			for (int i = 0; i < widgets.Count; i++)
			{
				AlfaWidget widget = widgets[i];
				LogContext("Widgets", widget.Name);
				AddOriginal(widget.Caption, widget.Accessibility, VocEntryTechInfo.MetaModel, widget.TechInfo);
				AddOriginal(widget.Hint, widget.Accessibility, VocEntryTechInfo.MetaModel, widget.TechInfo);
			}
		}

		/// <summary>
		/// Builds and initialises a fresh release status manager from the model source; each
		/// definition's context lists its class names comma-separated, and each status adds hint
		/// and name at kRuntime.
		/// </summary>
		void ScanReleaseStatusManager()
		{
			AlfaReleaseStatusManager rs = new AlfaReleaseStatusManager(ms);
			rs.Init(ms);
			for (int i = 0; i < rs.ReleaseStatusSet.Count; i++)
			{
				AlfaReleaseStatusDef rsd = (AlfaReleaseStatusDef)rs.ReleaseStatusSet[i];
				LogContext("ReleaseStatus", rsd.ClassNames.ToCommaString());
				for (int j = 0; j < rsd.Statuses.Count; j++)
				{
					AlfaReleaseStatus status = rsd.Statuses[j];
					AddOriginal(status.Hint, AlfaAccessibility.kRuntime);
					AddOriginal(status.Name, AlfaAccessibility.kRuntime);
				}
			}
		}

		/// <summary>
		/// Same pattern for object life cycles: each phase adds hint and name at kRuntime.
		/// </summary>
		void ScanObjectLifeCycleManager()
		{
			ObjectLifeCycleManager olc = new ObjectLifeCycleManager(ms);
			olc.Init(ms);
			for (int i = 0; i < olc.Elements.Count; i++)
			{
				ObjectLifeCycle ol = (ObjectLifeCycle)olc.Elements[i];
				LogContext("ObjectLifeCycle", ol.ClassNames.ToCommaString());
				for (int j = 0; j < ol.Phases.Count; j++)
				{
					AddOriginal(ol.Phases[j].Hint, AlfaAccessibility.kRuntime);
					AddOriginal(ol.Phases[j].Name, AlfaAccessibility.kRuntime);
				}
			}
		}

		/// <summary>
		/// Phases come from the model source's context; each sets its own name as context.
		/// </summary>
		void ScanObjectStateManager()
		{
			ObjectPhaseArray phases = ObjectStateManager.GetPhases(ms.Context);
			for (int ix = 0; ix < phases.Count; ix++)
			{
				LogContext("ObjectStateManager", phases[ix].Name);
				AddOriginal(phases[ix].Hint, AlfaAccessibility.kRuntime);
				AddOriginal(phases[ix].Name, AlfaAccessibility.kRuntime);
			}
		}

		/// <summary>
		/// Keys of a per-element scan specification for ScanXmlText. As an element key,
		/// ALL_ELEMENTS holds a specification that applies to every element; inside a
		/// specification, ATTRS lists attributes added whole, SPLIT_CONTENT lists attributes split
		/// on commas, and ELEMENT_CONTENT set to true adds the element's text.
		/// </summary>
		static readonly string XML_SCAN_ATTRS_ALL_ELEMENTS = "_SCAN_ATTRS_ALL_ELEMENTS";
		static readonly string XML_SCAN_ATTRS_SPLIT_CONTENT = "_SCAN_ATTRS_SPLIT_CONTENT";
		static readonly string XML_SCAN_ATTRS = "_SCAN_ATTRS";
		static readonly string XML_SCAN_ELEMENT_CONTENT = "_SCAN_ELEMENT_CONTENT";

		/// <summary>
		/// Scans the object's XmlDef with the given specification, using the object's accessibility
		/// and tech info; a missing or blank XML or specification adds nothing.
		/// </summary>
		void ScanXmlObjectContent(AlfaXmlObject xmlObj, Dictionary<string, Dictionary<string, object>> elementsToScan)
		{
			if (elementsToScan == null || xmlObj == null)
				return;
			if (!string.IsNullOrWhiteSpace(xmlObj.XmlDef))
			{
				LogContext("XmlObject", xmlObj.Name);
				string sXml = xmlObj.XmlDef.Trim();
				if (sXml != "")
					ScanXmlText(sXml, elementsToScan, xmlObj.Accessibility, xmlObj.TechInfo);
			}
		}

		/// <summary>
		/// Reads the XML forward only. For every element the ALL_ELEMENTS specification, if
		/// present, adds its listed attributes; then the specification keyed by the element's name
		/// may add the element's content, its listed attributes and its comma-split attribute
		/// values. Any exception ends the scan silently, keeping strings already added.
		/// </summary>
		void ScanXmlText(string xmlContent, Dictionary<string, Dictionary<string, object>> elementsToScan, AlfaAccessibility anAccessibility, IxviDexInfo aTechInfo)
		{
			XmlTextReader xmlReader = null;
			try
			{
				xmlReader = new XmlTextReader(new StringReader(xmlContent));
				// No resolver, so external DTDs or entities referenced by the XML are not fetched.
				xmlReader.XmlResolver = null;
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element)
					{
						string elemName = xmlReader.Name;
						Dictionary<string, object> elementToScan = new Dictionary<string, object>();
						object tmpObj;

						// The all-elements specification is looked up again for every element, so
						// its attributes are collected wherever they appear.
						if (elementsToScan.TryGetValue(XML_SCAN_ATTRS_ALL_ELEMENTS, out elementToScan)
							&& elementToScan != null)
						{
							if (elementToScan.TryGetValue(XML_SCAN_ATTRS, out tmpObj) && tmpObj is AlfaStrArray)
							{
								var attrTagNames = tmpObj as AlfaStrArray;
								if (attrTagNames != null)
								{
									for (int i = 0; i < attrTagNames.Count; i++)
									{
										var attrTagName = attrTagNames[i];
										var attrTagContent = xmlReader.GetAttribute(attrTagName);
										if (!string.IsNullOrEmpty(attrTagContent))
											AddOriginal(attrTagContent, anAccessibility, VocEntryTechInfo.MetaModel, aTechInfo);
									}
								}
							}
						}
						if (elementsToScan.TryGetValue(elemName, out elementToScan)
							&& elementToScan != null)
						{
							// Only a boolean true enables content reading; the element's text is
							// trimmed and added when non-empty.
							if (elementToScan.TryGetValue(XML_SCAN_ELEMENT_CONTENT, out tmpObj) && tmpObj is bool && (bool)tmpObj)
							{
								var sContent = xmlReader.ReadElementContentAsString().Trim();
								if (!string.IsNullOrEmpty(sContent))
									AddOriginal(sContent, anAccessibility, VocEntryTechInfo.MetaModel, aTechInfo);
							}

							if (elementToScan.TryGetValue(XML_SCAN_ATTRS, out tmpObj) && tmpObj is AlfaStrArray)
							{
								var attrTagNames = tmpObj as AlfaStrArray;
								if (attrTagNames != null)
								{
									for (int i = 0; i < attrTagNames.Count; i++)
									{
										var attrTagName = attrTagNames[i];
										var attrTagContent = xmlReader.GetAttribute(attrTagName);
										if (!string.IsNullOrEmpty(attrTagContent))
											AddOriginal(attrTagContent, anAccessibility, VocEntryTechInfo.MetaModel, aTechInfo);
									}
								}
							}
							if (elementToScan.TryGetValue(XML_SCAN_ATTRS_SPLIT_CONTENT, out tmpObj) && tmpObj is AlfaStrArray)
							{
								var attrTagNames = tmpObj as AlfaStrArray;
								if (attrTagNames != null)
								{
									for (int i = 0; i < attrTagNames.Count; i++)
									{
										var attrTagName = attrTagNames[i];
										var attrTagContent = xmlReader.GetAttribute(attrTagName);
										if (!string.IsNullOrEmpty(attrTagContent))
										{
											// Example: Values='High,Medium,Low' on a Relevance
											// element adds three separate strings.
											var attrTagContents = new AlfaStrArray(attrTagContent, ",");
											for (int j = 0; j < attrTagContents.Count; j++)
												AddOriginal(attrTagContents[j], anAccessibility, VocEntryTechInfo.MetaModel, aTechInfo);
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{ }
			finally
			{
				// The reader is closed whether the scan finished or stopped on an exception.
				if (xmlReader != null)
					xmlReader.Close();
			}
		}

		/// <summary>
		/// Maps known XML object names to scan specifications; names not listed add nothing. Each
		/// case names the elements and attributes that hold user-visible text.
		/// </summary>
		void ScanXMLObjectContent(AlfaXmlObject anObj)
		{
			if (anObj == null)
				return;
			switch (anObj.Name)
			{
				case "ReportManager":
					var repMrScnItems = new Dictionary<string, Dictionary<string, object>>();
					var elemRepScnItms = new Dictionary<string, object>();
					elemRepScnItms.Add(XML_SCAN_ATTRS, new AlfaStrArray("Caption,Description", ","));
					repMrScnItems.Add("ReportTemplate", elemRepScnItms);
					ScanXmlObjectContent(anObj, repMrScnItems);
					break;
				case "DiagramInformationFlowDef":
					var sfrDgrmScnItems = new Dictionary<string, Dictionary<string, object>>();
					var elemInfScnItms = new Dictionary<string, object>();
					elemInfScnItms.Add(XML_SCAN_ATTRS, new AlfaStrArray("Caption", ","));
					sfrDgrmScnItems.Add("UserItemSizeDef", elemInfScnItms);
					ScanXmlObjectContent(anObj, sfrDgrmScnItems);
					break;
				case "MilestoneManager":
					var obratixMgrScnItems = new Dictionary<string, Dictionary<string, object>>();
					var elemObratixMgrScnItms = new Dictionary<string, object>();
					elemObratixMgrScnItms.Add(XML_SCAN_ATTRS, new AlfaStrArray("Caption", ","));
					// Milestone captions may sit on any element, so the specification is
					// registered under the all-elements key instead of an element name.
					obratixMgrScnItems.Add(XML_SCAN_ATTRS_ALL_ELEMENTS, elemObratixMgrScnItms);
					ScanXmlObjectContent(anObj, obratixMgrScnItems);
					break;
				case "ITMapDef":
					var iTMapDefScnItems = new Dictionary<string, Dictionary<string, object>>();
					var elemelemITMapDefScnItms = new Dictionary<string, object>();
					elemelemITMapDefScnItms.Add(XML_SCAN_ATTRS_SPLIT_CONTENT, new AlfaStrArray("Values", ","));
					iTMapDefScnItems.Add("Relevance", elemelemITMapDefScnItms);
					ScanXmlObjectContent(anObj, iTMapDefScnItems);
					break;
				case "ResourceManager":
					var resMgrScnItems = new Dictionary<string, Dictionary<string, object>>();
					var elemResMgrScnItms = new Dictionary<string, object>();
					elemResMgrScnItms.Add(XML_SCAN_ATTRS, new AlfaStrArray("ButtonCaption", ","));
					resMgrScnItems.Add("Stereotype", elemResMgrScnItms);
					ScanXmlObjectContent(anObj, resMgrScnItems);
					break;
				// VocXml is the only case that reads element content: the text of each 'Entry'
				// element.
				case "VocXml":
					Dictionary<string, Dictionary<string, object>> VocXmlItems = new Dictionary<string, Dictionary<string, object>>();
					var elemVocXmlScnItms = new Dictionary<string, object>();
					elemVocXmlScnItms.Add(XML_SCAN_ELEMENT_CONTENT, true);
					VocXmlItems.Add("Entry", elemVocXmlScnItms);
					ScanXmlObjectContent(anObj, VocXmlItems);
					break;
				// Adds fixed 'Add' and 'Delete' texts, then ObjectAssociation attributes
				// (VoteElements split on commas, the others whole) and ObjectAssociationGroup
				// caption and tooltip.
				case "ObjectAssociationsConfig":
					LogContext("XmlObject", anObj.Name);
					AddOriginal("Add", anObj.Accessibility);
					AddOriginal("Delete", anObj.Accessibility);
					Dictionary<string, Dictionary<string, object>> ObjAsscItems = new Dictionary<string, Dictionary<string, object>>();
					var elemObjAssImpItms = new Dictionary<string, object>();
					elemObjAssImpItms.Add(XML_SCAN_ATTRS_SPLIT_CONTENT, new AlfaStrArray("VoteElements", ","));
					elemObjAssImpItms.Add(XML_SCAN_ATTRS, new AlfaStrArray("Caption,ConfirmMessageDelete,InteractionAddCaption,InteractionDeleteCaption,InteractionAddTooltip,InteractionDeleteTooltip", ","));
					ObjAsscItems.Add("ObjectAssociation", elemObjAssImpItms);
					elemObjAssImpItms = new Dictionary<string, object>();
					elemObjAssImpItms.Add(XML_SCAN_ATTRS, new AlfaStrArray("Caption,Tooltip", ","));
					ObjAsscItems.Add("ObjectAssociationGroup", elemObjAssImpItms);
					ScanXmlObjectContent(anObj, ObjAsscItems);
					break;
				// Four page elements of the feedback configuration each list the attributes that
				// carry their labels, titles and placeholders.
				case "AlfaFeedbackBotConfig":
					var feedbackBotScnItems = new Dictionary<string, Dictionary<string, object>>();
					var feedbackUsrMsgs = new Dictionary<string, object>
					{
						{ XML_SCAN_ATTRS, new AlfaStrArray("IntroTitle,IntroDescription,SpecificFeedbackTitle,SpecificFeedbackDescription,ContactOptionTitle,ContactOptionDescription", ",") }
					};
					feedbackBotScnItems.Add("FeedbackHomePage", feedbackUsrMsgs);

					feedbackUsrMsgs = new Dictionary<string, object>();
					var contactUsTextFields = "Title,TypeLabel,Description,UserNameLabel,UserPhoneLabel,UserEmailLabel,TypeComboDefaultText";
					contactUsTextFields += ",CommentsLabel,CommentsPlaceholder,UserEmailPlaceHolder,UserPhonePlaceHolder,ContactPreferenceText";
					contactUsTextFields += ",ContactPreferenceEmailText,ContactPreferencePhoneText,AdditionalText,UserDataCheckText";
					feedbackUsrMsgs.Add(XML_SCAN_ATTRS, new AlfaStrArray(contactUsTextFields, ","));
					feedbackBotScnItems.Add("ContactUsPage", feedbackUsrMsgs);

					feedbackUsrMsgs = new Dictionary<string, object>
					{
						{ XML_SCAN_ATTRS, new AlfaStrArray("Text,Title", ",") }
					};
					feedbackBotScnItems.Add("ThanksPage", feedbackUsrMsgs);

					feedbackUsrMsgs = new Dictionary<string, object>();
					feedbackUsrMsgs.Add(XML_SCAN_ATTRS, new AlfaStrArray("Title,RatingLabel,CommentsLabel,CommentsPlaceholder,UserDataCheckText", ","));
					feedbackBotScnItems.Add("SpecificFeedbackPage", feedbackUsrMsgs);

					ScanXmlObjectContent(anObj, feedbackBotScnItems);
					break;
			}
		}

		/// <summary>
		/// Builds a layouter manager from the model source; only descriptions with a non-empty
		/// caption are added at kRuntime, and failures go to the debug log.
		/// </summary>
		public void ScanDiagramLayouterDescriptions()
		{
			try
			{
				DiagramLayouterManager dlm = new DiagramLayouterManager(ms);
				dlm.Init(ms);
				for (int i = 0; i < dlm.LayoutDefs.Count; i++)
				{
					ObdaLixDescr bd = dlm.LayoutDefs[i];
					if (bd.Caption != "")
					{
						LogContext("ObdaLixDescr", bd.Name);
						AddOriginal(bd.Caption, AlfaAccessibility.kRuntime);
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
			}
		}

		/// <summary>
		/// Scans the guide-pages project into the current vocabulary and returns it. The project
		/// returns text and context pairs built with '.' between entries and ':' between context
		/// parts; each pair sets the context before its text is added at kUser. Cleanup in finally
		/// matches ScanGPStartViews.
		/// </summary>
		public AlfaVocabulary ScanGuidePages()
		{
			GPProject prj = null;
			try
			{
				prj = GPProject.GetProjectFromDb(ms);
				if (prj != null)
				{
					string context = "GPProject";
					LogContext(context, prj.Name);
					string sEntrySeparatorChars = ".";
					string sContextSeparatorChars = ":";
					var sContext = context + sContextSeparatorChars + prj.Name;

					var strngsNdConctxts = prj.GetStringsForTranslationWithContext(sContext, sEntrySeparatorChars, sContextSeparatorChars);

					foreach (var strngNdConctxt in strngsNdConctxts)
					{
						LogContext(strngNdConctxt.ContextType, strngNdConctxt.ContextName);
						AddOriginal(strngNdConctxt.Text, AlfaAccessibility.kUser, strngNdConctxt.EntryTechInfo);
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
			}
			finally
			{
				if (prj != null)
				{
					if (Directory.Exists(prj.ProjectImgDir))
					{
						try
						{
							Directory.Delete(prj.ProjectImgDir, true);
						}
						catch { }
					}
					prj.Dispose();
				}
			}
			return vocabulary;
		}

		/// <summary>
		/// Reads the configured extensions; for each one loads its assembly, creates every type
		/// implementing AlfaCore.IAlfaTranslationScanner through a parameterless constructor and
		/// adds the strings it returns with their own accessibility. An error in one extension is
		/// logged and the next extension is tried.
		/// </summary>
		void ScanExtensions()
		{
			try
			{
				AlfaExtensionManager manager = new AlfaExtensionManager(ms);
				manager.ReadXml();
				for (int i = 0; i < manager.Extensions.Count; i++)
				{
					AlfaExtension ext = manager.Extensions[i];
					try
					{
						if (string.IsNullOrWhiteSpace(ext.Assembly))
							throw new AlfaSystemException(string.Format(Tr.Translate("The extension {0} has not been defined."), ext.Name));

						Assembly assembly = ms.AssemblyManager.GetAssembly(ext.Assembly);
						if (assembly == null)
							throw new AlfaSystemException(string.Format(Tr.Translate("The extension {0} has not been found."), ext.Name));

						foreach (Type type in assembly.GetTypes())
						{
							if (type.GetInterface("AlfaCore.IAlfaTranslationScanner") != null)
							{
								IAlfaTranslationScanner aTranslationScanner = type.InvokeMember(
									"",
									System.Reflection.BindingFlags.CreateInstance | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
									null, null, null) as IAlfaTranslationScanner;
								// When the created object is not a scanner the method returns at
								// once, so later types and extensions are not visited.
								if (aTranslationScanner == null)
									return;
								if (aTranslationScanner is AlfaExecutable)
									((AlfaExecutable)aTranslationScanner).SetContext(ms.Context);

                                TranslatableStringArray strArray = aTranslationScanner.GetTranslatableStrings();
								for (int ix = 0; ix < strArray.Count; ix++)
								{
									var translString = strArray[ix];
									// The owner name serves as both context type and name, giving
									// a comment such as 'Owner:Owner'.
									LogContext(translString.OwnerName, translString.OwnerName);
									AddOriginal(translString.Text, translString.Accessibility, VocEntryTechInfo.MetaModel, null, bFromExtensions: true);
								}
							}
						}
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
			}
		}
		#endregion

		#region Methods That Execute Scanning
		/// <summary>
		/// Builds a compilation with five fixed vocabularies and scans in order: meta-model and
		/// guide pages when bScanMM, platform and web code when their folders are given, the
		/// projects, and design templates when platformDir is given. Each vocabulary is marked
		/// obsolete and cleared of contexts before scanning, so only strings found again end up
		/// active; replaces are then refreshed from the previous compilation read through manager.
		/// </summary>
		public static AlfaVocCompilation ExecuteScanForOriginals(AlfaTranslationManager manager, bool bScanMM, string platformDir, string webDir, List<NamedTObject<FileInfo>> projects)
		{
			AlfaTranslationScanner scanner = new AlfaTranslationScanner();
			AlfaVocCompilation compilation = new AlfaVocCompilation();
			compilation.CreateVocIfNotExists("METAMODEL");
			compilation.CreateVocIfNotExists("GUIDEPAGES");
			compilation.CreateVocIfNotExists("PLATFORM");
			compilation.CreateVocIfNotExists("DesignTemplates");
			compilation.CreateVocIfNotExists("ITPlan");
			compilation.DesignTemplateStrings = new AlfaDesignTemplateOriginals();
			List<string> vocabulariesWithFastScan = new List<string>();
			// MAIN Log
			Logs = new Dictionary<string, AlfaDataSet>();
			// Previous Compilation: used to add infos on replaces, Okay and Translation Check
			AlfaVocCompilation prevComp = null;
			if (manager != null)
			{
				// The previous compilation also gets all five vocabularies so that the later
				// RefreshReplaces lookups by name always find one.
				prevComp = manager.ReadOriginals(null, false, false, AlfaTranslationManager.ScanExecutedBy.Undefined, true);
				prevComp.CreateVocIfNotExists("METAMODEL");
				prevComp.CreateVocIfNotExists("GUIDEPAGES");
				prevComp.CreateVocIfNotExists("PLATFORM");
				prevComp.CreateVocIfNotExists("DesignTemplates");
				prevComp.CreateVocIfNotExists("ITPlan");
			}

			if (bScanMM)
			{
				// MetaModel
				scanner.MetaModel = new AlfaMetaModel(manager.MS);
				// ADIF schemes are loaded here because ScanADIFSchemes reads them from the
				// meta-model; scanning the meta-model needs manager and its model source.
				scanner.MetaModel.ADIFSchemes = ADIF_SchemeManager.ReadFromDatabase(manager.MS.Context);
				// Each source gets its own log dataset with the same four columns, registered in
				// Logs under the vocabulary name.
				Log = new AlfaDataSet("", "");
				Log.AddColumn("Source", AlfaValueType.String, false);
				Log.AddColumn("Original", AlfaValueType.String, false);
				Log.AddColumn("Context", AlfaValueType.String, false);
				Log.AddColumn("TechInfo", AlfaValueType.String, false);
				Log.CreateDefaultInfo();

				Logs.Add("METAMODEL", Log);
				curLogSource = "METAMODEL";
				scanner.Vocabulary = compilation["METAMODEL"];
				// Obsolete first, then ScanMetamodel revives what it finds through AddOriginal;
				// clearing contexts leaves only the contexts of this run.
				scanner.Vocabulary.Entries.Obsolete();
				scanner.Vocabulary.Entries.ClearSourceContextAndTechInfo();
				vocabulariesWithFastScan.Add(scanner.Vocabulary.Source);
				scanner.ScanMetamodel();


				// Fill here with text from prev vocs : what we have up to now! ...
				if (prevComp != null)
					scanner.Vocabulary.Entries.RefreshReplaces(prevComp["METAMODEL"].Entries);


				// Mark all originals in the DEV MasterDB as IsMasterOriginal=true originals
				if (manager.MS.Alias.IsDevMasterDB())
					scanner.Vocabulary.SetIsMasterOriginal(true);

				// Guide pages reuse the same scanner and model source but write into the
				// GUIDEPAGES vocabulary and log.
				Log = new AlfaDataSet("", "");
				Log.AddColumn("Source", AlfaValueType.String, false);
				Log.AddColumn("Original", AlfaValueType.String, false);
				Log.AddColumn("Context", AlfaValueType.String, false);
				Log.AddColumn("TechInfo", AlfaValueType.String, false);
				Log.CreateDefaultInfo();

				Logs.Add("GUIDEPAGES", Log);
				curLogSource = "GUIDEPAGES";
				scanner.Vocabulary = compilation["GUIDEPAGES"];
				scanner.Vocabulary.Entries.Obsolete();
				scanner.Vocabulary.Entries.ClearSourceContextAndTechInfo();
				vocabulariesWithFastScan.Add(scanner.Vocabulary.Source);
				scanner.ScanGuidePages();

				// Fill here with text from prev vocs : what we have up to now! ...
				if (prevComp != null)
					scanner.Vocabulary.Entries.RefreshReplaces(prevComp["GUIDEPAGES"].Entries);

				// Mark all originals in the DEV MasterDB as IsMasterOriginal=true originals
				if (manager.MS.Alias.IsDevMasterDB())
					scanner.Vocabulary.SetIsMasterOriginal(true);


				Log = null;
			}

			// Platform and web code share the PLATFORM vocabulary but log under different sources;
			// the source value also decides whether ScanInFile_VS80 records design-template class
			// files.
			if (platformDir != "" || webDir != "")
			{
				Log = new AlfaDataSet("", "");
				Log.AddColumn("Source", AlfaValueType.String, false);
				Log.AddColumn("Original", AlfaValueType.String, false);
				Log.AddColumn("Context", AlfaValueType.String, false);
				Log.AddColumn("TechInfo", AlfaValueType.String, false);
				Log.CreateDefaultInfo();

				Logs.Add("PLATFORM", Log);
				scanner.Vocabulary = compilation["PLATFORM"];
				scanner.Vocabulary.Entries.Obsolete();
				scanner.Vocabulary.Entries.ClearSourceContextAndTechInfo();
				vocabulariesWithFastScan.Add(scanner.Vocabulary.Source);

				// Platform Folder
				if (platformDir != "")
				{
					// Platform
					curLogSource = "PLATFORM";
					// Project scans run before ScanEnumDescriptions and the constants, and they
					// fill classFileNamesDTO, which ScanDesignTemplates later reads from this same
					// scanner.
					scanner.ScanInFolder_VS80(Path.Combine(platformDir, "WindowsApps"));
					scanner.ScanInFolder_VS80(Path.Combine(platformDir, "ConsoleApps"));
					scanner.ScanInFolder_VS80(Path.Combine(platformDir, "Core"));
					scanner.ScanEnumDescriptions(Path.Combine(platformDir, "WindowsApps"));
					scanner.ScanEnumDescriptions(Path.Combine(platformDir, "ConsoleApps"));
					scanner.ScanEnumDescriptions(Path.Combine(platformDir, "Core"));
					scanner.AddPlatformConstants();
					scanner.AddPlatformFreeStrings();
					scanner.AddPlatformInternalEnums();
				}

				// WebAppsFolder
				if (webDir != "")
				{
					// Web
					curLogSource = "PLATFORM_WEB";
					scanner.ScanInFolder_VS80(webDir);

					// Also scans every .cs file below the web folder directly, including files
					// already read through one of its projects.
					DirectoryInfo folder = new DirectoryInfo(webDir);
					FileInfo[] files = folder.GetFiles("*.cs", SearchOption.AllDirectories);
					for (int ix = 0; ix < files.Length; ix++)
						scanner.ScanInFile_VS80(files[ix].FullName);
				}

				// Fill here with text from prev vocs : what we have up to now! ...
				if (prevComp != null)
					scanner.Vocabulary.Entries.RefreshReplaces(prevComp["PLATFORM"].Entries);
				// Platform entries are set to kRuntime and marked as master originals, whatever
				// accessibility the scan gave them.
				scanner.Vocabulary.SetAccessibility(AlfaAccessibility.kRuntime);
				scanner.Vocabulary.SetIsMasterOriginal(true);
				Log = null;
			}

			if (projects != null)
			{
				var itPlanVoc = compilation.GetVocabulary("ITPlan");
				if (itPlanVoc == null)
				{
					itPlanVoc = new AlfaVocabulary("ITPlan");
					compilation.AddVocabulary(itPlanVoc);
				}

				// The projects scan leaves scanner.Vocabulary on ITPlan, which the refresh below
				// relies on; the returned compilation is the same object.
				compilation = ExecuteScanProjectsForOriginals(projects, compilation, scanner, Logs);
				// Fill here with text from prev vocs : what we have up to now! ...
				if (prevComp != null)
				{
					scanner.Vocabulary.Entries.RefreshReplaces(prevComp["ITPlan"].Entries);
				}
			}

			if (platformDir != "")
			{
				Log = new AlfaDataSet("", "");
				Log.AddColumn("Source", AlfaValueType.String, false);
				Log.AddColumn("Original", AlfaValueType.String, false);
				Log.AddColumn("Context", AlfaValueType.String, false);
				Log.AddColumn("TechInfo", AlfaValueType.String, false);
				Log.CreateDefaultInfo();

				Logs.Add("DesignTemplates", Log);
				scanner.Vocabulary = compilation["DesignTemplates"];
				scanner.Vocabulary.Entries.Obsolete();
				scanner.Vocabulary.Entries.ClearSourceContextAndTechInfo();
				vocabulariesWithFastScan.Add(scanner.Vocabulary.Source);

				// DesignTemplates
				curLogSource = "DesignTemplates";
				// The previous run's design-template originals are the starting list, so entries
				// already known are updated by identifier rather than created anew.
				AlfaDesignTemplateOriginals rntOriginals = new AlfaDesignTemplateOriginals();
				if (prevComp != null)
					rntOriginals = prevComp.DesignTemplateStrings;
				AlfaDesignTemplateOriginals scannedOriginals = scanner.ScanDesignTemplates(rntOriginals);
				if (prevComp != null)
				{
					// The scanned list then replaces the previous compilation's list before its
					// DesignTemplates entries are used for the refresh.
					scannedOriginals.UpdateReferences(rntOriginals, false);
					prevComp.DesignTemplateStrings = scannedOriginals;
					scanner.Vocabulary.Entries.RefreshReplaces(prevComp["DesignTemplates"].Entries);
				}
				compilation.DesignTemplateStrings = scannedOriginals;
				scanner.Vocabulary.SetAccessibility(AlfaAccessibility.kRuntime);
				scanner.Vocabulary.SetIsMasterOriginal(true);
			}

			compilation.RescanStrings();
			return compilation;
		}

		/// <summary>
		/// Scans each project file into the ITPlan vocabulary, creating it when missing, with one
		/// log dataset per project keyed by file name; Dictionary.Add throws if two projects share
		/// a file name. A scanner must be supplied, and the same compilation is returned.
		/// </summary>
		public static AlfaVocCompilation ExecuteScanProjectsForOriginals(List<NamedTObject<FileInfo>> projects, AlfaVocCompilation origComp, AlfaTranslationScanner scanner = null, Dictionary<string, AlfaDataSet> Logs = null)
		{
			if (Logs == null)
				Logs = new Dictionary<string, AlfaDataSet>();
			bool bFastTranslationOfVoc = false;

			var itPlanVoc = origComp.GetVocabulary("ITPlan");
			if (itPlanVoc == null)
			{
				itPlanVoc = new AlfaVocabulary("ITPlan");
				origComp.AddVocabulary(itPlanVoc);
			}
			scanner.Vocabulary = origComp.GetVocabulary("ITPlan");
			scanner.Vocabulary.Entries.Obsolete();
			scanner.Vocabulary.Entries.ClearSourceContextAndTechInfo();

			for (int i = 0; i < projects.Count; i++)
			{
				FileInfo fi = projects[i].Object;
				// The project's display name becomes the log source for the rows of this project.
				curLogSource = projects[i].Name;
				Log = new AlfaDataSet("", "");
				Log.AddColumn("Source", AlfaValueType.String, false);
				Log.AddColumn("Original", AlfaValueType.String, false);
				Log.AddColumn("Context", AlfaValueType.String, false);
				Log.AddColumn("TechInfo", AlfaValueType.String, false);
				Log.CreateDefaultInfo();
				Logs.Add(fi.Name, Log);
				scanner.ScanInProject_VS80(fi.FullName);
				Log = null;
			}
			// All ITPlan entries end up at kRuntime and marked as master originals.
			scanner.Vocabulary.SetAccessibility(AlfaAccessibility.kRuntime);
			scanner.Vocabulary.SetIsMasterOriginal(true);
			if (bFastTranslationOfVoc)
				origComp.RescanStrings();
			return origComp;
		}
		#endregion


		#region Scan Solutions for Strings
		/// <summary>
		/// Scans every .csproj below the folder; a failing project is logged and the rest continue.
		/// DirectoryInfo.GetFiles throws when the folder is missing, and that is not caught here.
		/// </summary>
		void ScanInFolder_VS80(string aFolder)
		{
			DirectoryInfo folder = new DirectoryInfo(aFolder);
			FileInfo[] files = folder.GetFiles("*.csproj", SearchOption.AllDirectories);
			for (int ix = 0; ix < files.Length; ix++)
			{
				try
				{
					ScanInProject_VS80(files[ix].FullName);
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
				}
			}
		}

		/// <summary>
		/// Loads the design solutions, then scans every loaded assembly whose name starts with one
		/// of the three listed prefixes and adds the DescriptionAttribute text of each enum member
		/// at kDesign. Known platform message enums get their own context type; any other enum uses
		/// 'Enumeration Description'.
		/// </summary>
		void ScanEnumDescriptions(string aFolder)
		{
			ms.AssemblyManager.LoadSolutions_Design();
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (var aAssembly in assemblies)
			{
				try
				{
					var assemb_nm = aAssembly.GetName().Name;
					if (!assemb_nm.StartsWith("Briritor.Extensions") && !assemb_nm.StartsWith("ITPlan") && !assemb_nm.StartsWith("Alfa"))
						continue;
					foreach (Type type in aAssembly.GetTypes())
					{
						if (!type.IsEnum)
							continue;
						foreach (MemberInfo mInfo in type.GetMembers())
						{
							// GetMembers also returns members without a description; only those
							// carrying a DescriptionAttribute are used.
							DescriptionAttribute desc = (DescriptionAttribute)(mInfo.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault());
							if (desc != null)
							{
								if (type == typeof(AlfaError))
									LogContext("Platform Errors", type.Name);
								else if (type == typeof(AlfaLog))
									LogContext("Platform Log Messages", type.Name);
								else if (type == typeof(AlfaInfo))
									LogContext("Platform Information Messages", type.Name);
								else if (type == typeof(AlfaUIControlTexts))
									LogContext("UI Control Texts", type.Name);
								else if (type == typeof(AlfaNotificationText))
									LogContext("Notification Texts", type.Name);
								else
									LogContext("Enumeration Description", type.Name);
								AddOriginal(desc.Description, AlfaAccessibility.kDesign);
							}
						}
					}
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Translation, ex.Message, ex);
				}
			}
		}

		/// <summary>
		/// Builds or updates the design-template originals and adds the active ones to the
		/// vocabulary. With bRescanSourceCode it loads solutions, finds translatable
		/// design-template types, and creates DisplayName, Description and Group originals for each
		/// attributed field, merging them into rntOriginals by identifier. Without it only the
		/// given list is added.
		/// </summary>
		public AlfaDesignTemplateOriginals ScanDesignTemplates(AlfaDesignTemplateOriginals rntOriginals, bool bRescanSourceCode = true)
		{
			if (rntOriginals == null)
				rntOriginals = new AlfaDesignTemplateOriginals();
			if (bRescanSourceCode)
			{
				// Preload all Assemblies
				ms.AssemblyManager.LoadSolutions_Design();
				// Collect Types by requesting the Design Template Info Attribute
				AlfaObjectArray created = new AlfaObjectArray();
				Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
				foreach (Assembly assembly in assemblies)
				{
					try
					{
						foreach (Type type in assembly.GetTypes())
						{
							object[] infoObjsCI = type.GetCustomAttributes(typeof(AlfaClassAttribute), true);
							if (infoObjsCI != null && infoObjsCI.Length > 0)
							{
								for (int s = 0; s < infoObjsCI.Length; s++)
								{
									AlfaClassAttribute infoObj = (AlfaClassAttribute)infoObjsCI[s];
									// A type counts when any of its AlfaClassAttribute instances
									// is a translatable 'AlfaDesignTemplate'; the break keeps the
									// type from being listed twice.
									if (infoObj.ClassType == "AlfaDesignTemplate" && infoObj.Translatable)
									{
										created.Add(type);
										break;
									}
								}
							}
						}
					}
					catch (Exception ex1)
					{
						// An assembly whose types cannot be read is logged and skipped; the other
						// assemblies are still scanned.
						LogHelper.WriteDebug(LogSubjects.Translation, "ScanDesignTemplates processing " + assembly.FullName + " - " + ex1.Message, ex1);
						continue;
					}
				}
				// Collect Original Strings and Technical Infos from the DT Member Attribute
				for (int s = 0; s < created.Count; s++)
				{
					Type type = (Type)created[s];
					FieldInfo[] infoObjsMemFI = type.GetFields();
					if (infoObjsMemFI != null)
					{
						for (int i = 0; i < infoObjsMemFI.Length; i++)
						{
							FieldInfo fi = infoObjsMemFI[i];
							object[] infoObjsMem = fi.GetCustomAttributes(typeof(AlfaDMemberAttribute), true);
							if (infoObjsMem != null && infoObjsMem.Length > 0)
							{
								for (int k = 0; k < infoObjsMem.Length; k++)
								{
									AlfaDMemberAttribute infoObjMem = (AlfaDMemberAttribute)infoObjsMem[k];
									bool bObsolete = false;
									// A member shown neither in expand nor in web-only mode is
									// recorded as obsolete with the current time, so it stays in
									// the list but is not added to the vocabulary below.
									if (!infoObjMem.ShowInExpand && !infoObjMem.ShowInWebOnly)
									{
										bObsolete = true;
									}
									string classFileName = "";
									// The file name comes from classFileNamesDTO, filled by
									// ScanDTClassDefinitions during the source scan; a class not
									// seen there gets an empty name.
									if (classFileNamesDTO[type.Name] != null)
										classFileName = (string)classFileNamesDTO[type.Name];
									AlfaDesignTemplateOriginal originalEntry = new AlfaDesignTemplateOriginal(type.Name, fi.Name, "DisplayName", infoObjMem.DisplayName, classFileName);
									if (bObsolete)
									{
										originalEntry.Obsolete = bObsolete;
										originalEntry.ObsoleteDate = DateTime.Now;
									}
									// Entries are matched by Identifier: a match is updated in
									// place, otherwise the new entry is appended. Description and
									// Group below follow the same steps.
									AlfaDesignTemplateOriginal entry = rntOriginals.Entries.Find(e => e.Identifier == originalEntry.Identifier);
									if (entry == null)
										rntOriginals.Add(originalEntry);
									else
										entry.UpdateOriginalEntry(originalEntry);
									originalEntry = new AlfaDesignTemplateOriginal(type.Name, fi.Name, "Description", infoObjMem.Description, classFileName);
									if (bObsolete)
									{
										originalEntry.Obsolete = bObsolete;
										originalEntry.ObsoleteDate = DateTime.Now;
									}
									entry = rntOriginals.Entries.Find(e => e.Identifier == originalEntry.Identifier);
									if (entry == null)
										rntOriginals.Add(originalEntry);
									else
										entry.UpdateOriginalEntry(originalEntry);
									originalEntry = new AlfaDesignTemplateOriginal(type.Name, fi.Name, "Group", infoObjMem.Group, classFileName);
									if (bObsolete)
									{
										originalEntry.Obsolete = bObsolete;
										originalEntry.ObsoleteDate = DateTime.Now;
									}
									entry = rntOriginals.Entries.Find(e => e.Identifier == originalEntry.Identifier);
									if (entry == null)
										rntOriginals.Add(originalEntry);
									else
										entry.UpdateOriginalEntry(originalEntry);
								}
							}
						}
					}
				}
			}

			// Add the original strings to the translation memory
			for (int i = 0; i < rntOriginals.Count; i++)
			{
				// Every non-obsolete entry in the list is added, including entries from
				// rntOriginals that this rescan did not touch.
				AlfaDesignTemplateOriginal originalEntry = rntOriginals.Entries[i];
				if (!originalEntry.Obsolete)
				{
					LogContext("DesignTemplate", originalEntry.ClassName);
					AddOriginal(originalEntry.Original, originalEntry.Accessibility, originalEntry.TechInfo);
				}
			}
			return rntOriginals;
		}

		/// <summary>
		/// Adds the two life-cycle shift constants and the person proxy category names at kRuntime.
		/// </summary>
		private void AddPlatformConstants()
		{
			LogContext("Platform Constants", "");
			AddOriginal(ObjectLifeCycleManager.SHIFTAMOUNT, AlfaAccessibility.kRuntime);
			AddOriginal(ObjectLifeCycleManager.SHIFTDATE, AlfaAccessibility.kRuntime);
			AddOriginal(AlfaPersonProxy.Categories.Assignments.ToString(), AlfaAccessibility.kRuntime);
			AddOriginal(AlfaPersonProxy.Categories.General.ToString(), AlfaAccessibility.kRuntime);
			AddOriginal(AlfaPersonProxy.Categories.Monitors.ToString(), AlfaAccessibility.kRuntime);
			AddOriginal(AlfaPersonProxy.Categories.Workflows.ToString(), AlfaAccessibility.kRuntime);
		}

		/// <summary>
		/// Fixed texts added at kRuntime under one context.
		/// </summary>
		private void AddPlatformFreeStrings()
		{
			LogContext("Platform Free Strings", "");
			AddOriginal("Line", AlfaAccessibility.kRuntime);
			AddOriginal("Col", AlfaAccessibility.kRuntime);
			AddOriginal("Message", AlfaAccessibility.kRuntime);
		}

		/// <summary>
		/// Adds every VocEntryTechInfo name, plus 'MetaModel (Extensions)' after MetaModel, then
		/// the description of every REST endpoint method, all at kRuntime tagged SourceCode.
		/// </summary>
		private void AddPlatformInternalEnums()
		{
			string sOwnerName = "VocEntryTechInfo";
			LogContext("Platform Internal Enum", sOwnerName);
			foreach (string colName in Enum.GetNames(typeof(VocEntryTechInfo)))
			{
				AddOriginal(colName, AlfaAccessibility.kRuntime, VocEntryTechInfo.SourceCode);
				if (colName == VocEntryTechInfo.MetaModel.ToString())
					AddOriginal(colName + " (Extensions)", AlfaAccessibility.kRuntime, VocEntryTechInfo.SourceCode);
			}

			LogContext("REST Endpoint Methods", "");
			foreach (RestEndPointMethods val in Enum.GetValues(typeof(RestEndPointMethods)))
			{
				string description = val.GetDescription();
				AddOriginal(description, AlfaAccessibility.kRuntime, VocEntryTechInfo.SourceCode);
			}

		}

		/// <summary>
		/// Collects every .cs file below the project folder, drops those named by Compile Remove
		/// entries of the project XML and scans the rest. Only Remove attributes are read; Compile
		/// Include entries do not add files.
		/// </summary>
		private void ScanInProject_VS80(string projFile)
		{
			FileInfo fi = new FileInfo(projFile);
			string mainDir = fi.DirectoryName;
			AlfaStrArray files = new AlfaStrArray();
			foreach (var pFile in Directory.GetFiles(mainDir, "*.cs", SearchOption.AllDirectories))
			{
				var rltvPth = pFile;
				var dir = "";
				// pFile is a full path, so GetSourceFile splits it into directory and name, and
				// Path.Combine with a rooted dir ignores mainDir; the result equals pFile unless
				// the name is AssemblyInfo.cs.
				if (GetSourceFile(ref rltvPth, ref dir))
				{
					var sourceFile = Path.Combine(mainDir, dir);
					sourceFile = Path.Combine(sourceFile, rltvPth);
					files.Add(sourceFile);
				}
			}
			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(fi.OpenRead());
				// No resolver, so the project file's XML cannot pull in external resources.
				reader.XmlResolver = null;
				while (reader.Read())
				{
					// Both start and end tags are named 'Compile'; end tags have no Remove
					// attribute, so GetSourceFile returns false for them.
					if (reader.Name == "Compile")
					{
						string include = reader.GetAttribute("Remove");
						string dir = "";
						if (GetSourceFile(ref include, ref dir))
						{
							string sourceFile = Path.Combine(mainDir, dir);
							sourceFile = Path.Combine(sourceFile, include);
							files.Remove(sourceFile);
						}
					}
				}
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}

			// scan csFiles
			for (int ix = 0; ix < files.Count; ix++)
			{
				ScanInFile_VS80(files[ix]);
			}
		}

		/// <summary>
		/// Splits a backslash path into its directory part, appended to dir with trailing
		/// backslash, and the file name, left in include. Returns false for null or empty paths,
		/// paths starting with Properties, Web References, bin or obj, and AssemblyInfo.cs.
		/// Example: 'Forms\Main\View.cs' gives dir 'Forms\Main\' and include 'View.cs'.
		/// </summary>
		private bool GetSourceFile(ref string include, ref string dir)
		{
			if (include == null || include == "")
				return false;
			if (include.IndexOf("Properties\\") == 0 || include.IndexOf("Web References\\") == 0
				|| include.IndexOf("bin\\") == 0 || include.IndexOf("obj\\") == 0)
				return false;

			for (int i = include.IndexOf('\\'); i >= 0; i = include.IndexOf('\\'))
			{
				dir = dir + include.Substring(0, i + 1);
				include = include.Substring(i + 1);
			}
			if (include == "AssemblyInfo.cs")
				return false;
			return true;
		}

		/// <summary>
		/// Skips missing files and files containing the skip marker; a Designer.cs file is also
		/// skipped when its matching .cs has the marker. Comments are stripped before searching for
		/// assignments and Translate calls, and design-template class names are recorded unless the
		/// source is the web folder.
		/// </summary>
		private void ScanInFile_VS80(string csFileName)
		{
			if (!File.Exists(csFileName))
				return;
			LogContext("CSFile", csFileName);

			string text = ReadFileContent(csFileName);
			if (text.Contains(AlfaSourceCodeAttribute.SKIPTRANSLATIONSCAN))
				return;
			// CS.Designer file for a windows form => check if the cs file contains the attribute declaration
			if (csFileName.EndsWith(".Designer.cs", StringComparison.InvariantCultureIgnoreCase))
			{
				string csFileName2 = csFileName.Replace(".Designer.cs", ".cs");
				if (File.Exists(csFileName2) && ReadFileContent(csFileName2).Contains(AlfaSourceCodeAttribute.SKIPTRANSLATIONSCAN))
					return;
			}
			// Line comments go first, then block comments; text inside removed comments is never
			// searched.
			text = RemoveFirstTypeComments(text);
			text = RemoveSecondTypeComments(text);

			for (int i = 0; i < ASSIGNMENTS.Count; i++)
				ScanStringAssignment(text, ASSIGNMENTS[i]);
			for (int i = 0; i < FUNCPARAMS.Count; i++)
				ScanForFuncParam(text, FUNCPARAMS[i]);
			if (curLogSource != "PLATFORM_WEB")
			{
				try
				{
					// Errors while recording class files are ignored so they cannot stop the
					// file's string scan.
					ScanDTClassDefinitions(text, csFileName);
				}
				catch (Exception)
				{ }
			}
		}

		/// <summary>
		/// Reads the whole file with one Read call sized to its length and decodes it as UTF-8.
		/// </summary>
		private string ReadFileContent(string csFileName)
		{
			FileStream fs = new FileStream(csFileName, FileMode.Open, FileAccess.Read);
			int len = (int)fs.Length;
			byte[] ba = new byte[len];
			fs.Read(ba, 0, len);
			fs.Close();
			return System.Text.Encoding.UTF8.GetString(ba);
		}

		/// <summary>
		/// Finds each occurrence of key; when the next non-space character is '=', the string
		/// literal after it is added at kDesign tagged SourceCode. Example with '.Text':
		/// 'label.Text = "Save";' adds 'Save', while 'label.TextAlign = x' is skipped because 'A'
		/// follows the key.
		/// </summary>
		private void ScanStringAssignment(string aText, string key)
		{
			string nextText = aText;
			while (true)
			{
				int keyPos = nextText.IndexOf(key);
				if (keyPos == -1)
					return;
				nextText = nextText.Substring(keyPos + key.Length);
				nextText = RemoveWhitespacesAtBeg(nextText);
				if (nextText.Length == 0)
					return;
				if (nextText[0] == '=')
				{
					nextText = nextText.Substring(1);
					string strData = DetectStringData(nextText);
					// When the right side is not a literal, DetectStringData returns an empty
					// string, which is still passed to AddOriginal.
					AddOriginal(strData, AlfaAccessibility.kDesign, VocEntryTechInfo.SourceCode);
				}
			}
		}
		/// <summary>
		/// Maps design-template class names to the source file that declares them; filled by
		/// ScanDTClassDefinitions, read by ScanDesignTemplates. A later file overwrites an earlier
		/// one for the same class name.
		/// </summary>
		public Hashtable classFileNamesDTO = new Hashtable();
		/// <summary>
		/// Runs only on files mentioning AlfaClassAttribute.DesignTemplate and then records every
		/// 'public class' in the file. Example: 'public class MyTpl : Base' records MyTpl.
		/// </summary>
		private void ScanDTClassDefinitions(string aText, string fileName)
		{
			if (!aText.Contains("AlfaClassAttribute.DesignTemplate"))
				return;
			string nextText = aText;
			while (true)
			{
				string key = "public class ";
				int keyPos = nextText.IndexOf(key);
				if (keyPos == -1)
					return;
				nextText = nextText.Substring(keyPos + key.Length);
				nextText = RemoveWhitespacesAtBeg(nextText);
				if (nextText.Length == 0)
					return;
				string sClassDef = DetectClassName(nextText);
				if (!string.IsNullOrEmpty(sClassDef))
				{
					string sClassName = sClassDef.Split(':')[0].Trim();
					if (!string.IsNullOrEmpty(sClassName))
						classFileNamesDTO[sClassName] = fileName;
				}
			}
		}

		/// <summary>
		/// Finds each occurrence of key followed by '(' and adds the first argument when it is a
		/// string literal; a leading '$' is dropped so interpolated strings are taken verbatim.
		/// Example: 'Tr.Translate("Open")' adds 'Open'; 'Translate(name)' yields an empty string,
		/// which is filtered out.
		/// </summary>
		private void ScanForFuncParam(string aText, string key)
		{
			string nextText = aText;
			while (true)
			{
				int keyPos = nextText.IndexOf(key);
				if (keyPos == -1)
					return;
				nextText = nextText.Substring(keyPos + key.Length);
				nextText = RemoveWhitespacesAtBeg(nextText);
				if (nextText.Length == 0)
					return;
				if (nextText[0] == '(')
				{
					nextText = nextText.Substring(1);
					if (nextText[0] == '$')
						nextText = nextText.Substring(1);
					string strData = DetectStringData(nextText);
					if (!strData.Equals(""))
						AddOriginal(strData, AlfaAccessibility.kDesign, VocEntryTechInfo.SourceCode);
				}
			}
		}

		/// <summary>
		/// Strips leading spaces, then newlines, then spaces again; any other character, such as a
		/// tab or carriage return, stops the stripping. Example: '  \n  =' becomes '='.
		/// </summary>
		private string RemoveWhitespacesAtBeg(string aStr)
		{
			aStr = RemoveCharsAtBeg(aStr, ' ');
			aStr = RemoveCharsAtBeg(aStr, '\n');
			return RemoveCharsAtBeg(aStr, ' ');
		}
		/// <summary>
		/// FirstCharNot gives the first index that is not aChar; 0 means nothing to strip, so the
		/// string, including an empty one, is returned unchanged.
		/// </summary>
		private string RemoveCharsAtBeg(string aStr, char aChar)
		{
			int i = FirstCharNot(aStr, aChar);
			if (i <= 0)
				return aStr;
			return aStr.Substring(i);
		}
		private int FirstCharNot(string aStr, char aChar)
		{
			for (int i = 0; i < aStr.Length; i++)
			{
				if (!aStr[i].Equals(aChar))
					return i;
			}
			// When every character equals aChar the result is Length, so the caller returns an
			// empty string.
			return aStr.Length;
		}
		/// <summary>
		/// Reads one string literal or a '+' chain of literals and joins their contents. Example: '
		/// "Hello " + "World");' gives 'Hello World'. It stops at the first non-literal and returns
		/// what it has; each literal ends at the next quote character.
		/// </summary>
		private string DetectStringData(string aText)
		{
			string str = "";
			string nextText = aText;
			while (true)
			{
				nextText = RemoveWhitespacesAtBeg(nextText);
				if (nextText.Length == 0)
					return str;
				if (nextText[0] != '"')
					return str;
				nextText = nextText.Substring(1);
				int pos = nextText.IndexOf("\"");
				if (pos == -1)
					return str;
				str += nextText.Substring(0, pos);
				nextText = nextText.Substring(pos + 1);
				nextText = RemoveWhitespacesAtBeg(nextText);
				if (nextText.Length == 0)
					return str;
				if (nextText[0] != '+')
					return str;
				nextText = nextText.Substring(1);
			}
		}

		/// <summary>
		/// Returns the text before the earliest of ':', '{', ';' or a space, trimmed at the end;
		/// empty when none of them occurs. Example: 'Foo: Bar {' gives 'Foo'.
		/// </summary>
		private string DetectClassName(string aText)
		{
			string str = "";
			string nextText = aText;
			nextText = nextText.TrimStart();
			if (nextText.Length == 0)
				return str;

			List<int> allPossPos = new List<int>();
			int pos = nextText.IndexOf(":");
			if (pos > -1)
				allPossPos.Add(pos);
			pos = nextText.IndexOf("{");
			if (pos > -1)
				allPossPos.Add(pos);
			pos = nextText.IndexOf(";");
			if (pos > -1)
				allPossPos.Add(pos);
			pos = nextText.IndexOf(" ");
			if (pos > -1)
				allPossPos.Add(pos);
			if (allPossPos.Count > 0)
				pos = allPossPos.Min();
			else
				pos = -1;
			if (pos == -1)
				return str;

			str += nextText.Substring(0, pos);
			str = str.TrimEnd();
			return str;
		}

		/// <summary>
		/// Removes each '//' comment up to and including its newline. A '//' right after ':' is
		/// kept with the text around it, so scheme separators in string literals survive. If the
		/// last comment has no newline, everything from it on is dropped. Example: 'a // c\nb'
		/// gives 'a b'.
		/// </summary>
		private string RemoveFirstTypeComments(string aStr)
		{
			string str = "";
			while (true)
			{
				int pos = aStr.IndexOf("//");
				if (pos == -1)
				{
					str += aStr;
					break;
				}
				if (pos > 0 && aStr[pos - 1] == ':')
				{
					str += aStr.Substring(0, pos + 2);
					aStr = aStr.Substring(pos + 2);
					continue;
				}
				str += aStr.Substring(0, pos);
				pos = aStr.IndexOf("\n", pos);
				if (pos == -1)
					break;
				aStr = aStr.Substring(pos + 1);
			}
			return str;
		}

		private string RemoveSecondTypeComments(string aStr)
		{
			string str = "";
			int pos = aStr.IndexOf("/*");
			if (pos != -1)
			{
				str += aStr.Substring(0, pos);
				pos = aStr.IndexOf("*/", pos);
				if (pos != -1)
					str += RemoveSecondTypeComments(aStr.Substring(pos + 2));
			}
			else
				str = aStr;
			return str;
		}
		#endregion
	}
}
