/*
 * Reads ClassEntry elements from the solution XML, indexes them by class name, and answers which
 * architecture classes can be added for a given class and which connection stereotype applies.
 * Init clears both collections, lets the base class run, then indexes the ClassEntry objects that
 * ReadXmlElement collected, so lookups only work after Init. The button methods fill the "&New"
 * button's menu with one "Add …" child per usable architecture class, followed by project or
 * demand context actions. The dataset methods group fetched objects by translated class caption
 * and make their names more readable. UpdateSelectorInfo restricts the object selector for the
 * generated "AddCustom_" buttons.
 */
namespace ITPlanSolution {

	using System;
using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using QuanoLix;
	using QuanoLix.Utilities;
	using AlfaCore;
	using PrideRen;

	[AlfaClass("ViewHandler")]
	public class AffectedArchManager : SolutionXmlManager {

		/// <summary>
		/// Parsed entries in document order; Init rebuilds entryDict from this list.
		/// </summary>
		private List<ClassEntry> entries = new List<ClassEntry>();

		/// <summary>
		/// Maps each name in an entry's ClassNames to that entry; if two entries list the same
		/// name, the later one wins because Init assigns through the indexer.
		/// </summary>
		private Dictionary<string, ClassEntry> entryDict = new Dictionary<string, ClassEntry>();

		public AffectedArchManager(IAlfaContext aCntx) : base(aCntx) {
			this.xmlObjectName = "AffectedArchManager";
			this.xmlObjectTag = "AffectedArchManager";
		}

		/// <summary>
		/// Both collections are cleared first, so calling Init again does not leave stale or
		/// duplicated entries.
		/// </summary>
		public override void Init() {
			entries.Clear();
			entryDict.Clear();
			base.Init();
			foreach (ClassEntry entry in entries) {
				foreach (string className in entry.ClassNames) {
					entryDict[className] = entry;
				}
			}
		}

		/// <summary>
		/// Elements with any other name are ignored.
		/// </summary>
		protected override void ReadXmlElement(System.Xml.XmlTextReader reader) {
			if (reader.Name == "ClassEntry") {
				ClassEntry entry = new ClassEntry();
				entry.ReadXml(reader);
				entries.Add(entry);
			}
		}

		/// <summary>
		/// An unknown class gives an empty array rather than null, so callers such as UpdateButtons
		/// can simply test Count.
		/// </summary>
		public AlfaStrArray GetArchitectureClasses(string aClassName) {
			ClassEntry entry = GetEntry(aClassName);
			if (entry == null) return new AlfaStrArray();
			return new AlfaStrArray(entry.ArchitectureClasses);
		}

		/// <summary>
		/// An unknown class gives an empty string rather than null.
		/// </summary>
		public string GetConnectionStereotype(string aClassName) {
			ClassEntry entry = GetEntry(aClassName);
			if (entry == null) return "";
			return entry.ConnectionStereotype;
		}

		/// <summary>
		/// Tries the exact name first. If that fails and the name parses into a class plus a
		/// non-empty stereotype, it retries with the bare class name, so a stereotyped name falls
		/// back to its plain class's entry. Without a stereotype, a miss returns null.
		/// </summary>
		public ClassEntry GetEntry(string aClassName) {
			if (!entryDict.TryGetValue(aClassName, out ClassEntry entry)) {
				string stereotype = "";
				string className = AlfaClass.ParseClassName(aClassName, ref stereotype);
				if (!stereotype.IsEmptyOrNull()) {
					// A failed TryGetValue leaves entry null, which is what the caller receives.
					entryDict.TryGetValue(className, out entry);
				}
			}
			return entry;
		}
		/// <summary>
		/// Creates the same structure as found inside the method Cntx.GetObjectsByFilter.
		/// </summary>
		public AlfaDataSet CreateEmptyObjectDataSet() {
			AlfaDataSet dsObjects = Cntx.CreateDataSet();
			// RebuildArchitectureDataSet groups rows on this caption column; Name, Version and
			// LevelID feed its display-name logic.
			dsObjects.AddColumn("<ClassStereotypeCaption>", AlfaValueType.String, true);
			dsObjects.AddColumn("Name", AlfaValueType.String, true);
			dsObjects.AddColumn("ID", AlfaValueType.String, false);
			dsObjects.AddColumn("Version", AlfaValueType.String, false);
			dsObjects.AddColumn("LevelID", AlfaValueType.String, false);

			return dsObjects;
		}

		/// <summary>
		/// Sorts before grouping, so the row indices in indexDict refer to the sorted order;
		/// sorting ds afterwards would make them wrong. Returns the sorted distinct captions and,
		/// for each caption, the rows that belong to it.
		/// </summary>
		public (AlfaStrArray classCaptions, Dictionary<string, AlfaIntArray> indexDict) FillObjectDataSet(AlfaDataSet ds, AlfaRefArray objRefs) {
			Cntx.FillDataSet(ds, objRefs);
			ds.Sort();
			AlfaStrArray classCaptions = new AlfaStrArray();

			Dictionary<string, AlfaIntArray> indexDict = RebuildArchitectureDataSet(ds, classCaptions);

			return (classCaptions, indexDict);
		}

		Dictionary<string, AlfaIntArray> RebuildArchitectureDataSet(AlfaDataSet ds, AlfaStrArray classCaptions) {
			Dictionary<string, AlfaIntArray> indexDict = new Dictionary<string, AlfaIntArray>();

			// Example: rows 0 and 1 with caption "Application" and row 2 with "Service" give
			// indexDict {Application: [0, 1], Service: [2]} and classCaptions [Application,
			// Service].
			for (int r = 0; r < ds.Count; r++) {
				string classCaption = ds.GetString(r, "<ClassStereotypeCaption>");
				// Rows are grouped after translation, so two raw captions that translate to the
				// same text end up in one group.
				classCaption = Tr.TranslateMM(classCaption);
				// The first row seen for a caption also adds that caption to classCaptions, so
				// each caption appears there only once.
				if (!indexDict.TryGetValue(classCaption, out AlfaIntArray arr)) {
					classCaptions.Add(classCaption);
					arr = new AlfaIntArray();
					indexDict.Add(classCaption, arr);
				}
				
				arr.Add(r);

				string name = ds.GetString(r, "Name");
				string version = ds.GetString(r, "Version");
				// Version takes precedence: Name "CRM" with Version "2.0" becomes "CRM 2.0", and
				// LevelID is then ignored.
				if (version != "") {
					name = name + " " + version;
					ds.PutValue(r, "Name", name);
					continue;
				}
				string levelId = ds.GetString(r, "LevelID");
				// Without a version, a LevelID is put in front: "L1" and "Sales" become "L1
				// Sales"; rows with neither value keep their name.
				if (levelId != "") {
					name = levelId + " " + name;
					ds.PutValue(r, "Name", name);
					continue;
				}
			}

			// Only the caption list is sorted; each index list stays in ascending row order.
			classCaptions.Sort();
			return indexDict;
		}

		/// <summary>
		/// Does nothing without architecture classes or without a "&amp;New" button. Otherwise it
		/// builds one custom button for each architecture class that is not excluded and resolves
		/// to a known class, then rebuilds the "&amp;New" menu with those buttons first, sorted by
		/// caption.
		/// </summary>
		public void UpdateButtons(AlfaPresentationObject anObject, AlfaStrArray architectureClasses) {
			if (architectureClasses.Count == 0) return;
			AlfaButton newButton = anObject.FindButtonByName("&New");
			if (newButton == null) return;

			anObject.CustomizedButtons.Add(newButton);

			AlfaButtonArray childButtons = new AlfaButtonArray();
			foreach (string className in architectureClasses) {
				if (Cntx.ModelSource.Solution.IsClassExcluded(className)) continue; // Ignore excluded classes like ValueType architecture object here....

				string stereotype = "";
				string aClassName = AlfaClass.ParseClassName(className, ref stereotype);

				AlfaClass cls = Cntx.FindClassByName(aClassName);
				if (cls == null) continue;

				string caption;
				if (stereotype.IsEmptyOrNull()) {
					caption = cls.Caption;
				} else {
					// A stereotyped name is skipped unless the class defines that exact
					// stereotype; its caption then comes from the stereotype rather than from the
					// class.
					if (!cls.HasStereotypes) continue;
					AlfaStereotype classStereotype = cls.Stereotypes.Find(stereotype);
					if (classStereotype == null) continue;
					caption = classStereotype.Caption;
				}

				AlfaButton btn = new AlfaButton(ButtonOperation.Custom);
				// IsDynamicAddButton and UpdateSelectorInfo recognise these buttons by the
				// "AddCustom_" prefix, so the prefix must stay the same in all three places.
				btn.Name = "AddCustom_" + className;
				btn.Transaction = true;
				btn.ApplyTo = "BaseInstance";
				btn.RescanAfterExecution = true;
				btn.Caption = String.Format(SolTr.Translate("Add {0}") + "...", Tr.TranslateMM(caption));
				btn.Visible = true;
				btn.DisableInShowMode = true;
				btn.ViewMode = AppViewMode.Both;
				btn.EditAfterCreate = false;

				// The full name, stereotype included, is kept here because UpdateSelectorInfo
				// reads it back to restrict the selector.
				btn.SelectedClass = className;
				btn.StereotypesDesign = stereotype;

				childButtons.Add(btn);
				anObject.CustomizedButtons.Add(btn);
			}

			// When no class qualified, the existing menu items are left as they are.
			if (childButtons.Count == 0) return;

			childButtons.SortByCaption();

			//First remove dynamic buttons:
			for (int i = newButton.MenuItems.Count - 1; i >= 0; i--) {
				if (newButton.MenuItems[i].Parameters == "ARCH") {
					newButton.MenuItems.RemoveAt(i);
				}
			}

			// Children are created from index 0, so the architecture buttons come before any
			// remaining menu items.
			int index = 0;
			foreach (AlfaButton childButton in childButtons) {
				AlfaButton newChildButton = newButton.CreateChildButton(index++);
				newChildButton.Set(childButton);
			}

			newButton.SetId(newButton.Id); // Dirty, in order to refresh the buttons in the UI...
		}

		/// <summary>
		/// Adds connection-specific actions after the existing "&amp;New" menu items. The button is
		/// registered in CustomizedButtons only if no "&amp;New" is there yet, so running after
		/// UpdateButtons does not add it twice.
		/// </summary>
		public void UpdateContextButtons(AlfaPresentationObject anObject, AlfaStrArray architectureClasses, string connectionClass, bool singleObject) {
			if (architectureClasses.Count == 0) return;
			AlfaButton newButton = anObject.FindButtonByName("&New");
			if (newButton == null) return;

			if (anObject.CustomizedButtons.FindByName("&New") == null) {
				anObject.CustomizedButtons.Add(newButton);
			}

			bool bHasAppClass = false;
			AlfaStrArray asAppClasses = AlfaStrArray.FromCommaString("Application,Application:Application");
			// bHasAppClass becomes true only when a usable, non-excluded entry is exactly
			// "Application" or "Application:Application"; the loop stops at the first match.
			foreach (string className in architectureClasses) {
				if (Cntx.ModelSource.Solution.IsClassExcluded(className)) continue; // Ignore excluded classes like ValueType architecture object here....

				string stereotype = "";
				string aClassName = AlfaClass.ParseClassName(className, ref stereotype);

				if (Cntx.FindClassByName(aClassName) == null) continue;

				if (asAppClasses.Contains(className)) {
					bHasAppClass = true;
					break;
				} 
			}

			AlfaButtonArray contextButtons = new AlfaButtonArray();
			if (!connectionClass.IsEmptyOrNull()) {
				AlfaButtonArray archButtons = CreateContextButtons(connectionClass, singleObject, bHasAppClass);
				if (archButtons.Count > 0) {
					// A leading separator divides the context actions from the menu items already
					// present.
					archButtons.Insert(0, CreateSeparatorButton());
					contextButtons.AddRange(archButtons);
					anObject.CustomizedButtons.AddRange(archButtons);
				}
			}

			// Numbering starts at the current item count, so the context actions are appended
			// after the existing items.
			int index = newButton.MenuItems.Count;
			foreach (AlfaButton contextButton in contextButtons) {
				AlfaButton newChildButton = newButton.CreateChildButton(index++);
				newChildButton.Set(contextButton);
			}

			newButton.SetId(newButton.Id); // Dirty, in order to refresh the buttons in the UI...
		}

		private AlfaButton CreateSeparatorButton() {
			// A button with no operation and the caption "-" serves as a menu divider.
			return new AlfaButton(ButtonOperation.None) { Caption = "-" };
		}

		/// <summary>
		/// Only "ProjectArch" and "DemandArch" produce buttons; any other value returns an empty
		/// array. For ProjectArch with an application class the order is: three application
		/// buttons, separator, three project buttons, separator, Remove All.
		/// </summary>
		private AlfaButtonArray CreateContextButtons(string connectionClass, bool singleObject, bool bHasAppClass) {
			AlfaButtonArray contextButtons = new AlfaButtonArray();

			if (connectionClass.IsEmptyOrNull()) return contextButtons;

			// A single object is targeted as BaseInstance; otherwise the actions apply to the
			// selection.
			string applyTo = singleObject ? "BaseInstance" : "Selection";

			string applyToClass = "";
			if (connectionClass == "ProjectArch") {
				applyToClass = "Project";
				if (bHasAppClass) {
					AddAppButtons(contextButtons, applyTo, applyToClass);
					contextButtons.Add(CreateSeparatorButton());
				}
				AddProjectRelatedButtons(contextButtons, applyTo);
				AddRemoveAll(contextButtons, applyTo, applyToClass);
			} else if (connectionClass == "DemandArch") {
				applyToClass = "Demand";
				if (bHasAppClass) {
					AddAppButtons(contextButtons, applyTo, applyToClass);
					contextButtons.Add(CreateSeparatorButton());
				}
				AddDemandRelatedButtons(contextButtons, applyTo);
				AddRemoveAll(contextButtons, applyTo, applyToClass);
			}

			// The input and output variants always apply to a Selection of Application, whatever
			// the arguments. Only the business-process variant uses applyTo and applyToClass.
			void AddAppButtons(AlfaButtonArray buttons, string applyTo, string applyToClass) {
				buttons.Add(new AlfaButton(ButtonOperation.Custom) {
					Name = "AddApplicationsViaInputs",
					Transaction = true,
					ApplyTo = "Selection",
					ApplyToClass = "Application",
					RescanAfterExecution = true,
					Caption = SolTr.Translate("Add Existing Application via Inputs") + "...",
					Visible = true,
					DisableInShowMode = true,
					ViewMode = AppViewMode.Both,
					EditAfterCreate = false,
					ClassName = "Application",
					ObjectSelector = "SimpleSelector:EMPTY_SelectorDef"
				});
				buttons.Add(new AlfaButton(ButtonOperation.Custom) {
					Name = "AddApplicationsViaOutputs",
					Transaction = true,
					ApplyTo = "Selection",
					ApplyToClass = "Application",
					RescanAfterExecution = true,
					Caption = SolTr.Translate("Add Existing Application via Outputs") + "...",
					Visible = true,
					DisableInShowMode = true,
					ViewMode = AppViewMode.Both,
					EditAfterCreate = false,
					ClassName = "Application",
					ObjectSelector = "SimpleSelector:EMPTY_SelectorDef"
				});
				buttons.Add(new AlfaButton(ButtonOperation.Custom) {
					Name = "AddApplicationsViaProcess",
					Transaction = true,
					ApplyTo = applyTo,
					ApplyToClass = applyToClass,
					RescanAfterExecution = true,
					Caption = SolTr.Translate("Add Existing Application via Business Process") + "...",
					Visible = true,
					DisableInShowMode = true,
					ViewMode = AppViewMode.Both,
					EditAfterCreate = false,
					ClassName = "Application",
					ObjectSelector = "APP_VIA_PROC_Selector:APP_VIA_PROC_SelectorDef"
				});
			}

			// Every button here targets Project, whatever connection applyTo comes from.
			void AddProjectRelatedButtons(AlfaButtonArray buttons, string applyTo) {
				buttons.Add(new AlfaButton(ButtonOperation.RunCommand) {
					Name = "AddAllDemandElements",
					Transaction = true,
					ApplyTo = applyTo,
					ApplyToClass = "Project",
					RescanAfterExecution = true,
					Caption =  SolTr.Translate("Assign All Architecture Elements from Demands"),
					Visible = true,
					DisableInShowMode = true,
					ViewMode = AppViewMode.Both,
					EditAfterCreate = false
				});
				buttons.Add(new AlfaButton(ButtonOperation.Custom) {
					Name = "AddAllElementsFromProject",
					Transaction = true,
					ApplyTo = applyTo,
					ApplyToClass = "Project",
					RescanAfterExecution = true,
					Caption = SolTr.Translate("Assign All Architecture Elements from Project") + "...",
					Visible = true,
					DisableInShowMode = true,
					ViewMode = AppViewMode.Both,
					EditAfterCreate = false,
					ClassName = "Project",
					ObjectSelector = "PRJ_Selector:PRJ_SelectorDef"
				});
				buttons.Add(new AlfaButton(ButtonOperation.RunCommand) {
					Name = "AddAllParentElements",
					Transaction = true,
					ApplyTo = applyTo,
					ApplyToClass = "Project",
					RescanAfterExecution = true,
					Caption = SolTr.Translate("Assign All Architecture Elements from Parent"),
					Visible = true,
					DisableInShowMode = true,
					ViewMode = AppViewMode.Both,
					EditAfterCreate = false
				});
			}

			// Adds a single custom button that selects Demand objects through its own selector.
			void AddDemandRelatedButtons(AlfaButtonArray buttons, string applyTo) {
				buttons.Add(new AlfaButton(ButtonOperation.Custom) {
					Name = "AddAllElementsFromDemand",
					Transaction = true,
					ApplyTo = applyTo,
					ApplyToClass = "Demand",
					RescanAfterExecution = true,
					Caption = SolTr.Translate("Assign All Architecture Elements from Project") + "...",
					Visible = true,
					DisableInShowMode = true,
					ViewMode = AppViewMode.Both,
					EditAfterCreate = false,
					ClassName = "Demand",
					ObjectSelector = "StandardSelector:DEM_SelectorDef"
				});
			}

			// Adds its own separator first and asks for confirmation before running.
			void AddRemoveAll(AlfaButtonArray buttons, string applyTo, string applyToClass) {
				buttons.Add(CreateSeparatorButton());
				buttons.Add(new AlfaButton(ButtonOperation.RunCommand) {
					Name = "RemoveAll",
					Transaction = true,
					ApplyTo = applyTo,
					ApplyToClass = applyToClass,
					RescanAfterExecution = true,
					Caption = SolTr.Translate("Remove All Assigned Architecture Elements") + "...",
					ConfirmMessage = SolTr.Translate("Would you like to remove all assigned architecture elements?"),
					Visible = true,
					DisableInShowMode = true,
					ViewMode = AppViewMode.Both,
					EditAfterCreate = false
				});
			}

			return contextButtons;
		}

		/// <summary>
		/// Returns Business Support (<object.name> v.<object.version>)/(<xobject.levelid> <xobject.name>)/<yobject.name>
		/// </summary>
		public static string GetBusinessSupportImage(IAlfaContext aCntx, AlfaReference bsRef) {
			// Each part is appended only when its dataset has a row. Example: Object "CRM" v."2",
			// XObject "L1" "Sales", YObject "Retail" give "CRM v.2/L1 Sales/Retail". A missing
			// Object row leaves a leading "/", and an unknown instance gives "???".
			AlfaInstance bsInst = aCntx.GetInstance(bsRef);
			if (bsInst != null) {
				AlfaReference objRef = aCntx.GetRefValue(bsInst, "Object");
				AlfaReference xRef = aCntx.GetRefValue(bsInst, "XObject");
				AlfaReference yRef = aCntx.GetRefValue(bsInst, "YObject");

				string result = "";

				AlfaDataSet ds = aCntx.GetDataSet(objRef, "Name,Version", "");
				if (ds.Count > 0) {
					result = ds.GetRefImage(0, "Name,Version", " v.").Image;
				}

				ds = aCntx.GetDataSet(xRef, "LevelID,Name", "");
				if (ds.Count > 0) {
					result = result + "/" + ds.GetRefImage(0, "LevelID,Name", " ").Image;
				}

				ds = aCntx.GetDataSet(yRef, "Name", "");
				if (ds.Count > 0) {
					result = result + "/" + ds.GetString(0, "Name");
				}
				return result;
			}
			return "???";
		}

		/// <summary>
		/// Creates a sub-row under aRow, or a top-level row in dsRes when aRow is null, and copies
		/// the reference, name and ID from row anIndex of dsObjects. dsRes must have Name and ID
		/// columns.
		/// </summary>
		public AlfaDataSetRow CreateSubRowWithBasicValues(AlfaDataSet dsRes, AlfaDataSetRow aRow, AlfaDataSet dsObjects, int anIndex) {
			AlfaDataSetRow subRow;

			if (aRow != null) {
				subRow = aRow.CreateSubRow();
			} else {
				subRow = dsRes.AddEmptyRow();
			}
			AlfaReference elementRef = dsObjects[anIndex].Reference;
			subRow.Reference = elementRef;
			string elementClassName = Cntx.GetClassName(elementRef);
			// For these three business-support classes the composed path from
			// GetBusinessSupportImage replaces the stored name.
			if (elementClassName.Equals("StrategicBusinessSupport") || elementClassName.Equals("TacticalBusinessSupport") || elementClassName.Equals("BusinessSupport")) {
				string image = AffectedArchManager.GetBusinessSupportImage(Cntx, elementRef);
				subRow[dsRes.GetColIndex("Name")].Set(image);
			} else {
				subRow[dsRes.GetColIndex("Name")].Set(dsObjects.GetString(anIndex, "Name"));
			}
			subRow[dsRes.GetColIndex("ID")].Set(dsObjects.GetString(anIndex, "ID"));
			return subRow;
		}

		public bool IsDynamicAddButton(AlfaButton aBtn) {
			return aBtn.Name.StartsWith("AddCustom_");
		}

		/// <summary>
		/// Applies only to buttons made by UpdateButtons and only when selector info exists. It
		/// limits selection to the button's SelectedClass, and when stereotypes are set it adds a
		/// Stereotype filter for both the full name and the bare class name.
		/// </summary>
		public void UpdateSelectorInfo(AlfaActionInfo anInfo) {
			if (anInfo.Button.Name.StartsWith("AddCustom_") && anInfo.SelectorInfo != null) {
				anInfo.SelectorInfo.SelectableClasses.Set(anInfo.Button.SelectedClass);
				if (anInfo.Button.Stereotypes.Count != 0) {
					// Doubles single quotes so that the value stays inside the SQL string literal:
					// O'Neil becomes O''Neil.
					string stereotypeValue = anInfo.Button.Stereotypes.ToString().Replace("'", "''");
					anInfo.SelectorInfo.AddClassSql(anInfo.Button.SelectedClass, "Stereotype = '" + stereotypeValue + "'");
					string className = "";
					string stereotype = "";
					className = AlfaClass.ParseClassName(anInfo.Button.SelectedClass, ref stereotype);
					if (!string.IsNullOrEmpty(stereotype)) {
						anInfo.SelectorInfo.AddClassSql(className, "Stereotype = '" + stereotypeValue + "'");
					}
				}
			}
		}

		// ClassEntry capsules infos which define addable architecture classes per checked item classes.
		// - ClassNames: specifies one ore more classes this entry is for (e.g. DemandArch, DemandRequest,...).
		// - ArchitectureClasses: specifies the addable architecture classes, e.g. (BusinessFunction, BusinessProcess,...).
		// - ConnectionStereotype: specifies the stereotype of the association class e.g. ITPlanSol.
		public class ClassEntry {
			public const string XMLTAG = "ClassEntry";
			public string XmlElementTag => XMLTAG;

			public AlfaStrArray ClassNames { get; set; } = new AlfaStrArray();
			public AlfaStrArray ArchitectureClasses { get; set; } = new AlfaStrArray();
			public string ConnectionStereotype { get; set; } = "";

			public ClassEntry() {
			}

			// Sample:
			// <ClassEntry ArchitectureClasses="BusinessFunction,BusinessProcess,BusinessSupport,BusinessDomain,BusinessService,LandscapeArea,Landscape,Service,Organization,ITFrame:Service,ITComponent:Application,AppInterface,DataObject,Infrastructure:ITPlatform,Network,InfraSoftware:Platform,ITFrame:Platform,Device,SystemSoftware,Service:Technology,Platform,Service:Application,Application:Application" ClassNames="DemandArch" /> 
			// or:
			// <ClassEntry ArchitectureClasses="BusinessFunction,BusinessProcess,BusinessSupport,BusinessDomain,BusinessService,LandscapeArea,Landscape,Service,Organization,ITFrame:Service,ITComponent:Application,AppInterface,DataObject,Infrastructure:ITPlatform,Network,InfraSoftware:Platform,ITFrame:Platform,Device,SystemSoftware,Service:Technology,Platform,Service:Application,Application:Application,WorkOrder" ClassNames="ProjectArch" />
			public void ReadXml(System.Xml.XmlReader reader) {
				// An empty or whitespace-only list attribute keeps the default empty array.
				// ConnectionStereotype is assigned even when it is empty.
				for (int i = 0; i < reader.AttributeCount; i++) {
					reader.MoveToAttribute(i);
					if (reader.Name == "ArchitectureClasses") {
						string saCSV = reader.Value.Trim();
						if (!string.IsNullOrEmpty(saCSV)) ArchitectureClasses = AlfaStrArray.FromCommaString(saCSV);
					} else if (reader.Name == "ClassNames") {
						string saCSV = reader.Value.Trim();
						if (!string.IsNullOrEmpty(saCSV)) ClassNames = AlfaStrArray.FromCommaString(saCSV);
					} else if (reader.Name == "ConnectionStereotype") {
						ConnectionStereotype = reader.Value.Trim();
					}
				}

				reader.MoveToElement(); // Moves back to element if in Attribute
				// A self-closing element has no end tag to look for, so the reader stays on it.
				if (reader.IsEmptyElement) return;
				// Otherwise the reader moves forward, skipping any child content, until it reaches
				// the matching ClassEntry end tag or the input ends.
				while (true) {
					if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == XMLTAG) {
						return;
					} else {
						if (!reader.Read()) {
							return;
						}
					}
				}
			}
		}
	}
}
