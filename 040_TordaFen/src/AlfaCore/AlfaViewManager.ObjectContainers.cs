using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using QuanoLix;
using QuanoLix.Widgets;

namespace AlfaCore
{
	/// <summary>
	/// The state, the containers and the object bookkeeping of the view manager: where the
	/// definitions of the model source (table ALFA_GUIDEF) are held, changed, added and removed.
	/// </summary>
	public partial class AlfaViewManager : AlfaViewManagerDefs, ModelSource.ModelSourceServices.IViewDefinitionsProviderService
	{
		/// <summary>
		/// The meta-model class whose instances store the view definitions, one row per definition.
		/// </summary>
		public const string VIEW_CLASS = "ALFA_GUIDEF";

		/// <summary>
		/// The element that wraps a whole view model in XML (see WriteXml).
		/// </summary>
		private const string XMLTAG_VIEWMODEL = "BriritorViewModel";

		protected AlfaModelSource ms;
		protected QuanoLix.AlfaAppEnvDef appEnv;
		/// <summary>
		/// Definitions created at run time (never saved). Name lookups search them first.
		/// </summary>
		protected DynamicViewManager dvManager = new DynamicViewManager();
		/// <summary>
		/// Set for a full save: the view table is emptied first and every definition is written again.
		/// </summary>
		private bool bEmptyBySave;
		private bool bUseViewMap;
		private QuanoLix.AlfaViewMap viewMap = new QuanoLix.AlfaViewMap("General_ViewMap");

		/// <summary>
		/// Raised after a save into the database has been committed.
		/// </summary>
		public event EventHandler<EventArgs> OnSavedIntoDatabase;

		/// <summary>
		/// A manager bound to no model source, e.g. to read definitions from XML (ReadXml).
		/// </summary>
		public AlfaViewManager()
			: this(null)
		{
		}

		public AlfaViewManager(AlfaModelSource aModelSource)
			: base()
		{
			this.ms = aModelSource;
			this.appEnv = new QuanoLix.AlfaAppEnvDef();
		}

		#region Properties

		public AlfaModelSource ModelSource { get { return this.ms; } }

		/// <summary>
		/// Ticks (DateTime.Now) of the last load from the database; 0 until the first load.
		/// </summary>
		public long LoadTimeStamp { get; private set; }

		public bool EmptyBySave
		{
			get { return this.bEmptyBySave; }
			set { this.bEmptyBySave = value; }
		}

		/// <summary>
		/// When set, name lookups map names through the aliases of the view schemes (GetObjectAlias).
		/// </summary>
		public bool UseViewMap
		{
			get { return this.bUseViewMap; }
			set { this.bUseViewMap = value; }
		}

		public AlfaAppDefArray Applications { get { return this.applications; } }
		public AlfaExplorerDefArray Explorers { get { return this.explorers; } }
		public AlfaWorkSpaceDefArray WorkSpaces { get { return this.workSpaces; } }
		public AlfaViewDefArray Views { get { return this.views; } }
		public AlfaViewDefArray EditViews { get { return this.editViews; } }
		public AlfaViewDefArray CustomEditors { get { return this.customEditors; } }
		public AlfaClassSettingsArray ClassSettingsArray { get { return this.classSetArray; } }
		public AlfaPresentationDefArray Presentations { get { return this.presentations; } }
		public AlfaStateMonitorDefArray Monitors { get { return this.monitors; } }
		public AlfaXmlObjectArray XmlObjects { get { return this.xmlObjects; } }
		public AlfaBFunctionArray BusinessFunctions { get { return this.businessFunctions; } }
		public AlfaObjectViewDefArray ObjectViews { get { return this.objectViews; } }
		public AlfaTextTemplateArray TextTemplates { get { return this.textTemplates; } }
		public AlfaWizardDefArray Wizards { get { return this.wizards; } }
		public AlfaIconGroupDefArray IconGroups { get { return this.iconGroups; } }
		public AlfaViewSchemeArray ViewSchemes { get { return this.viewSchemes; } }
		public AlfaSolutionManagerDefArray SolutionManagers { get { return this.solManagers; } }
		public AlfaSelectorDefArray Selectors { get { return this.selectors; } }
		public DecisionTreeDefArray DecisionTrees { get { return this.decisionTrees; } }
		public VisualizationItemArray VisualizationItems { get { return this.visualizationItems; } }
		public AlfaGuiSchemeArray GuiSchemes { get { return this.guiSchemes; } }
		public AlfaConditionDefArray Conditions { get { return this.conditions; } }
		public AlfaActionDefArray Actions { get { return this.actions; } }
		public AlfaWidgetArray Widgets { get { return this.widgets; } }
		public GuidedDataViewDefArray GuidedDataViews { get { return this.guidedDataViews; } }
		public CategorizedVisualItemArray CategorizedVisualItems { get { return this.categorizedVisualItems; } }

		/// <summary>
		/// References of the stored definitions removed since the last save; the next partial
		/// save deletes their rows.
		/// </summary>
		public AlfaRefArray RemovedObjects { get { return this.removedObjects; } }

		#endregion

		#region Runtime ids

		/// <summary>
		/// A process-wide increasing id for run-time instances of views.
		/// </summary>
		public static ulong GetNextRuntimeID()
		{
			lock (LockObject)
			{
				rtID++;
				return rtID;
			}
		}

		#endregion

		#region Object bookkeeping

		/// <summary>
		/// Marks a definition as changed so that the next save writes it.
		/// </summary>
		public void ChangeObject(AlfaObjectDef anObj)
		{
			if (anObj != null)
			{
				anObj.Changed = true;
			}
		}

		/// <summary>
		/// Files a definition into the container of its kind.
		/// </summary>
		public void AddObject(AlfaObjectDef anObj)
		{
			lock (LockObject)
			{
				this.AddDefObject(anObj);
			}
		}

		/// <summary>
		/// Records a stored definition for deletion at the next save. The containers are not
		/// touched (see RemoveObjectFromArray); a definition never saved has nothing to delete.
		/// </summary>
		public void RemoveObject(AlfaObjectDef anObj)
		{
			if (anObj == null || AlfaReference.IsNullOrEmpty(anObj.Reference))
			{
				return;
			}
			if (!this.removedObjects.Contains(anObj.Reference))
			{
				this.removedObjects.Add(anObj.Reference);
			}
		}

		/// <summary>
		/// Takes a definition out of the container of its kind.
		/// </summary>
		public void RemoveObjectFromArray(AlfaObjectDef anObj)
		{
			if (anObj == null)
			{
				return;
			}
			lock (LockObject)
			{
				IList container = this.GetAllContainers()[anObj.GetDefContainer()] as IList;
				if (container != null)
				{
					container.Remove(anObj);
				}
			}
		}

		/// <summary>
		/// Finds a stored definition by name and definition type (DefTypes).
		/// </summary>
		public AlfaObjectDef GetObject(string aName, string aType)
		{
			return this.FindViewObject(aType, aName);
		}

		/// <summary>
		/// Adds a definition that lives only at run time; it is found by name before the stored ones.
		/// </summary>
		public void AddDynamicObject(AlfaObjectDef anObj)
		{
			this.dvManager.AddObject(anObj);
		}

		public AlfaObjectDef GetDynamicObject(string aName, string aContName)
		{
			return this.dvManager.GetObject(aName, aContName);
		}

		/// <summary>
		/// The environment definition first, then the contents of every container, in the order
		/// of GetAllContainers. Null entries are kept; callers skip them.
		/// </summary>
		public List<AlfaObjectDef> GetAllObjectsInSingleArray()
		{
			List<AlfaObjectDef> result = new List<AlfaObjectDef>();
			if (this.appEnv != null)
			{
				result.Add(this.appEnv);
			}
			AlfaNameObjectCollection containers = this.GetAllContainers();
			for (int i = 0; i < containers.Count; i++)
			{
				IList container = containers[i] as IList;
				if (container == null)
				{
					continue;
				}
				foreach (object item in container)
				{
					result.Add(item as AlfaObjectDef);
				}
			}
			return result;
		}

		/// <summary>
		/// Empties every container and the lists of removed and created objects, and starts a new
		/// environment definition.
		/// </summary>
		public void Clear()
		{
			lock (LockObject)
			{
				AlfaNameObjectCollection containers = this.GetAllContainers();
				for (int i = 0; i < containers.Count; i++)
				{
					IList container = containers[i] as IList;
					if (container != null)
					{
						container.Clear();
					}
				}
				this.removedObjects.Clear();
				this.createdObjects.Clear();
				this.readErrors.Clear();
				this.AllPresentations.Clear();
				this.appEnv = new QuanoLix.AlfaAppEnvDef();
			}
		}

		/// <summary>
		/// Sorts every container by definition name (case-insensitive).
		/// </summary>
		public void Sort()
		{
			lock (LockObject)
			{
				AlfaNameObjectCollection containers = this.GetAllContainers();
				for (int i = 0; i < containers.Count; i++)
				{
					ArrayList container = containers[i] as ArrayList;
					if (container != null)
					{
						container.Sort(DefNameComparer.Instance);
					}
				}
			}
		}

		/// <summary>
		/// Maps container names (the keys of GetAllContainers) to definition types (DefTypes).
		/// </summary>
		public static Hashtable CreateVMTypeHash()
		{
			Hashtable typeHash = new Hashtable();
			AlfaNameObjectCollection containers = new AlfaViewManagerDefs().GetAllContainers();
			for (int i = 0; i < containers.Count; i++)
			{
				string containerName = containers.GetKey(i);
				typeHash[containerName] = DefTypes.GetDefTypeByContainer(containerName);
			}
			return typeHash;
		}

		public IEnumerable<AlfaWidget> GetWidgetsOfType(AlfaWidget.Types aType, bool bPublicOnly)
		{
			return this.widgets.OfType<AlfaWidget>().Where(w => w.Type == aType && (!bPublicOnly || w.IsPublic)).ToList();
		}

		/// <summary>
		/// The XML definition a presentation object keeps of its content ("" when it has none).
		/// </summary>
		public string GetPresentationObjectXmlDef(AlfaPresentationDef aDef)
		{
			if (aDef == null || aDef.XmlDef == null)
			{
				return "";
			}
			return aDef.XmlDef;
		}

		#endregion

		#region Aliases

		/// <summary>
		/// Maps a definition name to the target that a view-map entry of a view scheme gives for
		/// it (object type and name, e.g. "View", "Selector"); the name itself when UseViewMap is
		/// off or no entry maps it.
		/// </summary>
		public string GetObjectAlias(string aType, string aName)
		{
			if (!this.bUseViewMap || string.IsNullOrEmpty(aName))
			{
				return aName;
			}
			for (int i = 0; i < this.viewSchemes.Count; i++)
			{
				AlfaViewMap map = this.viewSchemes[i].ViewMap;
				if (map == null)
				{
					continue;
				}
				AlfaViewMapEntry entry = map.GetViewMapEntry(aType, aName);
				if (entry != null && !string.IsNullOrEmpty(entry.Target))
				{
					return entry.Target;
				}
			}
			return aName;
		}

		/// <summary>
		/// The view map of all view schemes together (see CreateGeneralViewMap); empty until it is
		/// created.
		/// </summary>
		public QuanoLix.AlfaViewMap ViewMap
		{
			get { return this.viewMap; }
		}

		/// <summary>
		/// Builds the general view map from the view maps of all view schemes, in the order of
		/// the schemes; for a kind and name mapped by several schemes the first one wins.
		/// </summary>
		public void CreateGeneralViewMap()
		{
			lock (LockObject)
			{
				QuanoLix.AlfaViewMap map = new QuanoLix.AlfaViewMap("General_ViewMap");
				for (int i = 0; i < this.viewSchemes.Count; i++)
				{
					map.Merge(this.viewSchemes[i].ViewMap);
				}
				this.viewMap = map;
			}
		}

		/// <summary>
		/// Numbers the definitions: every definition without a runtime id gets the next one
		/// (GetNextRuntimeID), so that its rendered controls can be told apart.
		/// </summary>
		public void EnumerateObjects()
		{
			lock (LockObject)
			{
				foreach (AlfaObjectDef def in this.GetAllObjectsInSingleArray())
				{
					if (def != null && string.IsNullOrEmpty(def.RunTimeId))
					{
						def.SetRunTimeId(GetNextRuntimeID());
					}
				}
			}
		}

		public string GetSelectorAliasName(string aSelectorName)
		{
			return this.GetObjectAlias("Selector", aSelectorName);
		}

		#endregion

		#region Unique names

		/// <summary>
		/// The name itself when no definition in the container has it (case-insensitive), else the
		/// name followed by the first free number (Name1, Name2 ...).
		/// </summary>
		private static string GetUniqueName(IList aContainer, string aName)
		{
			HashSet<string> names = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
			foreach (object item in aContainer)
			{
				AlfaObjectDef def = item as AlfaObjectDef;
				if (def != null && def.Name != null)
				{
					names.Add(def.Name);
				}
			}
			if (!names.Contains(aName))
			{
				return aName;
			}
			int n = 1;
			while (names.Contains(aName + n))
			{
				n++;
			}
			return aName + n;
		}

		public string GetViewUniqueName(string aName) { return GetUniqueName(this.views, aName); }
		public string GetEditViewUniqueName(string aName) { return GetUniqueName(this.editViews, aName); }
		public string GetCustomEditorUniqueName(string aName) { return GetUniqueName(this.customEditors, aName); }
		public string GetExplorerUniqueName(string aName) { return GetUniqueName(this.explorers, aName); }
		public string GetWorkSpaceUniqueName(string aName) { return GetUniqueName(this.workSpaces, aName); }
		public string GetStyleObjectUniqueName(string aName) { return GetUniqueName(this.styles, aName); }
		public string GetClassSettingsUniqueName(string aName) { return GetUniqueName(this.classSetArray, aName); }

		#endregion

		#region Renaming

		/// <summary>
		/// Renames a class in the class settings, the selectors and the view schemes that name it.
		/// </summary>
		public void RenameClass(string anOldName, string aNewName)
		{
			for (int i = 0; i < this.classSetArray.Count; i++)
			{
				AlfaClassSettings cs = this.classSetArray[i];
				if (cs.ClassName == anOldName)
				{
					cs.ClassName = aNewName;
					ChangeObject(cs);
				}
			}
			for (int i = 0; i < this.selectors.Count; i++)
			{
				if (this.selectors[i].RenameClass(anOldName, aNewName)) ChangeObject(this.selectors[i]);
			}
			for (int i = 0; i < this.viewSchemes.Count; i++)
			{
				if (this.viewSchemes[i].RenameClass(anOldName, aNewName)) ChangeObject(this.viewSchemes[i]);
			}
		}

		/// <summary>
		/// Renames the class settings named by the class customizations of the view schemes.
		/// </summary>
		public void RenameClassSettings(string aClassName, string anOldName, string aNewName)
		{
			for (int i = 0; i < this.viewSchemes.Count; i++)
			{
				if (this.viewSchemes[i].RenameClassSettings(aClassName, anOldName, aNewName)) ChangeObject(this.viewSchemes[i]);
			}
		}

		#endregion

		#region Read XML

		/// <summary>
		/// Reads a whole view model (as written by WriteXml) into the containers.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name != XMLTAG_VIEWMODEL)
				{
					this.ReadXmlElement(reader, false, true);
				}
			}
		}

		/// <summary>
		/// Reads the definition at the reader's current element. The environment definition is
		/// read into the manager's own; any other kind is created by its element name, then added
		/// as a run-time definition (bDynamic) or into the containers (bAdd). Returns null for an
		/// element that is no definition, or when the reader is not on an element.
		/// </summary>
		public AlfaObjectDef ReadXmlElement(XmlReader reader, bool bDynamic, bool bAdd)
		{
			if (reader.NodeType != XmlNodeType.Element)
			{
				return null;
			}
			if (this.appEnv != null && reader.Name == this.appEnv.XmlElementTag)
			{
				this.appEnv.ReadXml(reader);
				return this.appEnv;
			}
			Func<AlfaObjectDef> factory;
			if (!DefFactories.TryGetValue(reader.Name, out factory))
			{
				return null;
			}
			AlfaObjectDef anObj = factory();
			anObj.ReadXml(reader);
			if (bDynamic)
			{
				this.dvManager.AddObject(anObj);
			}
			else if (bAdd)
			{
				this.AddObject(anObj);
			}
			return anObj;
		}

		private static Dictionary<string, Func<AlfaObjectDef>> defFactories;

		/// <summary>
		/// Definition constructors by XML element name, one per kind that AddDefObject files.
		/// </summary>
		private static Dictionary<string, Func<AlfaObjectDef>> DefFactories
		{
			get
			{
				lock (LockObject)
				{
					if (defFactories == null)
					{
						Func<AlfaObjectDef>[] creators = new Func<AlfaObjectDef>[]
						{
							() => new AlfaViewDef(),
							() => new AlfaAppDef(),
							() => new AlfaClassSettings(),
							() => new AlfaBFunction(),
							() => new AlfaObjectViewDef(),
							() => new GuidedDataViewDef(),
							() => new AlfaPresentationDef(),
							() => new AlfaViewScheme(),
							() => new AlfaExplorerDef(),
							() => new AlfaIconGroupDef(),
							() => new AlfaStateMonitorDef(),
							() => new AlfaSolutionManagerDef(),
							() => new AlfaStyleObject(),
							() => new AlfaTextTemplate(),
							() => new AlfaWizardDef(),
							() => new AlfaWorkSpaceDef(),
							() => new AlfaXmlObject(),
							() => new AlfaSelectorDef(),
							() => new DecisionTreeDef(),
							() => new VisualizationItem(),
							// Copy constructor: the string one is built for net48 only. ReadXml then
							// overwrites the copied settings.
							() => new AlfaGuiScheme(AlfaGuiScheme.CurrentScheme),
							() => new AlfaConditionDef(),
							() => new AlfaActionDef(),
							() => new AlfaWidget(),
							() => new CategorizedVisualItem(),
						};
						Dictionary<string, Func<AlfaObjectDef>> map = new Dictionary<string, Func<AlfaObjectDef>>();
						foreach (Func<AlfaObjectDef> creator in creators)
						{
							string tag = creator().XmlElementTag;
							if (!map.ContainsKey(tag))
							{
								map.Add(tag, creator);
							}
						}
						defFactories = map;
					}
					return defFactories;
				}
			}
		}

		/// <summary>
		/// Orders definitions by name, case-insensitively; non-definitions and nulls go last.
		/// </summary>
		private sealed class DefNameComparer : IComparer
		{
			public static readonly DefNameComparer Instance = new DefNameComparer();

			public int Compare(object x, object y)
			{
				AlfaObjectDef dx = x as AlfaObjectDef;
				AlfaObjectDef dy = y as AlfaObjectDef;
				if (dx == null) return dy == null ? 0 : 1;
				if (dy == null) return -1;
				return string.Compare(dx.Name, dy.Name, StringComparison.InvariantCultureIgnoreCase);
			}
		}

		#endregion
	}
}
