/*
 * Resolves named view, workspace, template, tree, icon, explorer, presentation, monitor and
 * solution-manager definitions, works out per-class display defaults, and carries a rename through
 * every container that refers to the renamed object. Most single-object getters take LockObject,
 * ask dvManager for the name under a container key first, then map the name through GetObjectAlias
 * and search the local collection. GetObjectViewAllViews and GetObjectViewEntry also look inside
 * referenced workspaces, one level deep, through GetWorkSpaceDef. The class defaults walk the
 * classes that GetAllParents fills in and take the first settings with a non-empty value. The
 * rename methods rewrite matching names and call ChangeObject on each container they alter.
 */
using System;
using QuanoLix;
using Microsoft.AspNetCore.Http;
using MibeNor;
using AlfaCore.ModelSource.ModelSourceServices;
using ObdaLix;

namespace AlfaCore;

public partial class AlfaViewManager : AlfaViewManagerDefs, AlfaCore.ModelSource.ModelSourceServices.IViewDefinitionsProviderService {
	
	/// <summary>
	/// Collects the graphic views an object view shows, both its own graphic view entries and those
	/// listed in each workspace it names. Entries whose names resolve to nothing are skipped, and a
	/// workspace that cannot be found adds nothing.
	/// </summary>
	public AlfaViewDefArray GetObjectViewAllViews(AlfaObjectViewDef aDef) {
		AlfaViewDefArray	resultArr = new AlfaViewDefArray();
		
		for (int n = 0; n<aDef.Entries.Count; n++) {
			AlfaViewEntry aEntry = aDef.Entries[n];
			
			if (aEntry.IsGraphicView ) {
			    AlfaViewDef view = GetGraphicViewDef(aEntry.Name);
			    if (view!=null) resultArr.Add(view);
			} else if (aEntry.IsWorkspace ) {
			    AlfaWorkSpaceDef ws = GetWorkSpaceDef(aEntry.Name);
				if (ws ==null) continue;
				for (int i=0; i<ws.Entries.Count; i++) {
					if (ws.Entries[i].IsGraphicView) {
						AlfaViewDef view = GetGraphicViewDef(ws.Entries[i].Name);
						if (view != null) resultArr.Add(view);
					}
				}	
			}
		}
		// A view may be listed directly and also through a workspace, or by more than one
		// workspace, so duplicates are removed before returning.
		resultArr.RemoveDuplications();
		return resultArr;
	}
	
    /// <summary>
    /// Unlike the object-view version, only the cockpit's own graphic view entries are resolved;
    /// workspaces are not expanded and no duplicates are removed.
    /// </summary>
    public  AlfaViewDefArray	GetObjectCockpitAllViews(AlfaObjectCockpitDef aDef)  {
		AlfaViewDefArray	resultArr = new AlfaViewDefArray();
		for (int n = 0; n<aDef.Entries.Count; n++) {
			AlfaViewEntry aEntry = aDef.Entries[n];

			if (aEntry.IsGraphicView) {
				AlfaViewDef view = GetGraphicViewDef(aEntry.Name);
				if (view!=null) resultArr.Add(view);
			}
		}
		return resultArr;
	}
 
    /// <summary>
    /// Searches the object view's own entries first, then each referenced workspace in entry order,
    /// and returns the first match. A direct entry therefore wins over one of the same type and
    /// name inside a workspace; null means no match anywhere.
    /// </summary>
    public AlfaViewEntry GetObjectViewEntry(AlfaObjectViewDef aDef, AlfaViewEntry.Types aType, string aName)  {
		AlfaViewEntry aEntry = aDef.Entries.Find(aType, aName);
		if (aEntry != null) return aEntry;
		
		for (int n = 0; n < aDef.Entries.Count; n++) {
			if (aDef.Entries[n].IsWorkspace) {	
				AlfaWorkSpaceDef ws = GetWorkSpaceDef(aDef.Entries[n].Name);
				if (ws != null) {
					aEntry = ws.Entries.Find(aType, aName);
					if (aEntry != null) return aEntry;
				}
			}
		}
		return null;
	}
	
    /// <summary>
    /// Returns the workspaces the object view references, in entry order, leaving out names that
    /// GetWorkSpaceDef cannot resolve.
    /// </summary>
    public AlfaWorkSpaceDefArray GetObjectViewAllWorkspaces(AlfaObjectViewDef aDef) {
		AlfaWorkSpaceDefArray	resultArr = new AlfaWorkSpaceDefArray();
		for (int n = 0; n<aDef.Entries.Count; n++)
			if (aDef.Entries[n].IsWorkspace) {
				AlfaWorkSpaceDef ws = GetWorkSpaceDef(aDef.Entries[n].Name);
				if (ws != null) resultArr.Add(ws);
			}
		return resultArr;
	}
 	/// <summary>
 	/// Each getter of this form asks dvManager first, then looks up the alias-mapped name locally.
 	/// The explicit cast throws InvalidCastException if dvManager returns an object of another type
 	/// under this key.
 	/// </summary>
 	public QuanoLix.GuidedDataViewDef GetGuidedDataViewDef(string aName) {
        lock(LockObject) {
            QuanoLix.GuidedDataViewDef aDef = null;
            aDef = (QuanoLix.GuidedDataViewDef) dvManager.GetObject(aName, "GuidedDataViews");
            if(aDef != null) return aDef;
            // aName is overwritten with its alias, so the local search below uses the alias and
            // not the name the caller passed.
            aName = GetObjectAlias("GuidedDataView", aName);
            aDef = guidedDataViews.FindByName(aName);
            if(aDef != null) return aDef;
            return null;
        }
    }
 	public QuanoLix.AlfaTextTemplate GetTextTemplate(string aName) {
        lock(LockObject) {
            QuanoLix.AlfaTextTemplate aDef = null;
            aDef = (QuanoLix.AlfaTextTemplate) dvManager.GetObject(aName, "TextTemplates");
            if(aDef != null) return aDef;
            aName = GetObjectAlias("TextTemplate", aName);
            aDef = textTemplates.FindByName(aName);
            if(aDef != null) return aDef;
            return null;
        }
    }
 	public QuanoLix.DecisionTreeDef GetDecisionTreeDef(string aName) {
        lock(LockObject) {
            QuanoLix.DecisionTreeDef aDef = null;
            aDef = (QuanoLix.DecisionTreeDef) dvManager.GetObject(aName, "DecisionTrees");
            if(aDef != null) return aDef;
            aName = GetObjectAlias("DecisionTree", aName);
            aDef = decisionTrees.FindByName(aName);
            if(aDef != null) return aDef;
            return null;
        }
    }
 	public QuanoLix.VisualizationItem GetVisualizationItem(string aName) {
        lock(LockObject) {
            QuanoLix.VisualizationItem aDef = null;
            aDef = (QuanoLix.VisualizationItem) dvManager.GetObject(aName, "VisualizationItems");
            if(aDef != null) return aDef;
            aName = GetObjectAlias("VisualizationItem", aName);
            // Visualization items are fetched through the collection's indexer rather than
            // FindByName.
            aDef = visualizationItems[aName];
            if(aDef != null) return aDef;
            return null;
        }
    }
 	public QuanoLix.CategorizedVisualItem GetCateorizedVisualItem(string aName) {
        lock(LockObject) {
            QuanoLix.CategorizedVisualItem aDef = null;
            aDef = (QuanoLix.CategorizedVisualItem) dvManager.GetObject(aName, "CategorizedVisualItems");
            if(aDef != null) return aDef;
            aName = GetObjectAlias("CategorizedVisualItem", aName);
            aDef = categorizedVisualItems[aName];
            if(aDef != null) return aDef;
            return null;
        }
    }
 	public QuanoLix.AlfaIconGroupDef GetIconGroupDef(string aName) {
        lock(LockObject) {
            QuanoLix.AlfaIconGroupDef aDef = null;
            aDef = (QuanoLix.AlfaIconGroupDef) dvManager.GetObject(aName, "IconGroups");
            if(aDef != null) return aDef;
            // The alias category "IconGroupDef" is not the same string as the container key
            // "IconGroups".
            aName = GetObjectAlias("IconGroupDef", aName);
            aDef = iconGroups.FindByName(aName);
            if(aDef != null) return aDef;
            return null;
        }
    }
 	public QuanoLix.AlfaExplorerDef GetExplorerDef(string aName) {
        lock(LockObject) {
            QuanoLix.AlfaExplorerDef aDef = null;
            aDef = (QuanoLix.AlfaExplorerDef) dvManager.GetObject(aName, "Explorers");
            if(aDef != null) return aDef;
            aName = GetObjectAlias("Explorer", aName);
            aDef = explorers.FindByName(aName);
            if(aDef != null) return aDef;
            return null;
        }
    }
 	public QuanoLix.AlfaWorkSpaceDef GetWorkSpaceDef(string aName) {
        lock(LockObject) {
            QuanoLix.AlfaWorkSpaceDef aDef = null;
            aDef = (QuanoLix.AlfaWorkSpaceDef) dvManager.GetObject(aName, "Workspaces");
            if(aDef != null) return aDef;
            aName = GetObjectAlias("WorkSpace", aName);
            aDef = workSpaces.FindByName(aName);
            if(aDef != null) return aDef;
            return null;
        }
    }
 	public QuanoLix.AlfaPresentationDef GetPresentationDef(string aName) {
        lock(LockObject) {
            QuanoLix.AlfaPresentationDef aDef = null;
            aDef = (QuanoLix.AlfaPresentationDef) dvManager.GetObject(aName, "Presentations");
            if(aDef != null) return aDef;
            // Presentations use the alias category "PO".
            aName = GetObjectAlias("PO", aName);
            aDef = presentations.FindByName(aName);
            if(aDef != null) return aDef;
            return null;
        }
    }
	
	/// <summary>
	/// Lists every monitor name in collection order, whether or not the monitor has properties.
	/// </summary>
	public QuanoLix.AlfaStrArray GetAllMonitorNames() {
		AlfaStrArray	resultArr = new AlfaStrArray();
		for (int n = 0; n<monitors.Count; n++) resultArr.Add(monitors[n].Name);
		return resultArr;
	}

	/// <summary>
	/// Only monitors whose Properties string is non-empty are listed.
	/// </summary>
	public QuanoLix.AlfaStrArray GetAllMonitorNamesDefined() {
		AlfaStrArray	resultArr = new AlfaStrArray();
		for (int n = 0; n<monitors.Count; n++) {
			AlfaStateMonitorDef 	aDef = monitors[n];
			if (aDef.Properties != "") resultArr.Add(aDef.Name);
		}
		return resultArr;
	}

	/// <summary>
	/// An empty group name matches every template; any other value must equal the template's Group
	/// exactly.
	/// </summary>
	public AlfaStrArray GetTextTemplateNames(string aGroupName)  {
		AlfaStrArray	resultArr = new AlfaStrArray();
		for (int n=0; n<textTemplates.Count; n++) {
			AlfaTextTemplate aDef = textTemplates[n];
			if (aGroupName == "" || aDef.Group == aGroupName) resultArr.Add(aDef.Name);
		}
		return resultArr;
	}
	
	/// <summary>
	/// A tree matches when its ClassName equals aClassName exactly and its stereotype list has the
	/// same count and contains each requested stereotype. For example, requested {A, B} matches a
	/// tree with {B, A} but not one with {A, B, C} (count differs) or {A, C}. Because only counts
	/// and containment are checked, a request of {A, A} also matches a tree with {A, B}.
	/// </summary>
	public AlfaStrArray GetDecisionTreeNames(string aClassName, QuanoLix.AlfaStrArray stereotypes) {
		AlfaStrArray	resultArr = new AlfaStrArray();
		for (int n=0; n<decisionTrees.Count; n++) {
			QuanoLix.DecisionTreeDef aDef = decisionTrees[n];
			
			if ( aDef.ClassName!=aClassName || aDef.Stereotypes.Count!=stereotypes.Count) continue;
			bool	inList = true;
			for (int k=0; k<stereotypes.Count; k++) 
				if (!aDef.Stereotypes.Contains(stereotypes[k])) {
						inList = false; break;
				}
			if (!inList) continue;
			resultArr.Add(aDef.Name);
		}	
		return resultArr;
	}

    /// <summary>
    /// No alias step here: after dvManager, the name is searched in monitors as given.
    /// </summary>
    public AlfaStateMonitorDef GetMonitorDef(string aName) {
        lock(LockObject) {
            QuanoLix.AlfaStateMonitorDef aDef = null;
            aDef = (QuanoLix.AlfaStateMonitorDef) dvManager.GetObject(aName, "Monitors");
            if(aDef != null) return aDef;
            aDef = monitors.FindByName(aName);
            if(aDef != null) return aDef;
            return null;
        }
    }
 
	/// <summary>
	/// Lookup by reference only searches the local monitors collection and skips dvManager.
	/// </summary>
	public AlfaStateMonitorDef GetMonitorDef(AlfaReference aRef) {
        lock(LockObject) {
            AlfaStateMonitorDef aDef = monitors.FindByReference(aRef);
            if(aDef != null) return aDef;
            return null;
        }
    }
	
    /// <summary>
    /// Solution managers are keyed by class name, with no alias step.
    /// </summary>
    public AlfaSolutionManagerDef GetSolutionManagerDef(string aClassName) {
        lock(LockObject) {
            QuanoLix.AlfaSolutionManagerDef aDef = null;
            aDef = (QuanoLix.AlfaSolutionManagerDef) dvManager.GetObject(aClassName, "SolutionManagers");
            if(aDef != null) return aDef;
            aDef = solManagers.Find(aClassName);
            if(aDef != null) return aDef;
            return null;
        }
    }

	/// <summary>
	/// ParseClassName may hand back a property name through aPropName. When it does, a default
	/// specific to that class and property is tried first; otherwise, or if none exists, the
	/// class-level defaults of each class from GetAllParents are tried in order. Null is returned
	/// when the class is unknown or no default is found.
	/// </summary>
	public AlfaClassSettings GetDefaultClassSettings(string aClassName)  {
		string	aPropName = "";	
		aClassName = AlfaClass.ParseClassName(aClassName, ref aPropName);
		AlfaClass	aClass = ms.FindClassByName(aClassName);
		if (aClass == null) return null;

		if (aPropName != "") {
			AlfaClassSettings	resultObj = classSetArray.FindDefaultByClass(aClassName, aPropName);
			if (resultObj != null) return resultObj;
		}

		AlfaClassArray		arr = new AlfaClassArray();
		aClass.GetAllParents(arr);
		for (int n = 0; n<arr.Count; n++) {
			AlfaClassSettings	resultObj = classSetArray.FindDefaultByClass(arr[n].Name, "");
			if(resultObj != null) return resultObj;
		}

		return null;
	} 
		 
 	/// <summary>
 	/// For each class from GetAllParents, the settings come from GetDefaultClassSettings, which
 	/// walks that class's own parents again. So a setting can come from a further ancestor. A
 	/// setting whose EditView names a view that GetEditViewDef cannot resolve is passed over, and
 	/// the search moves to the next class.
 	/// </summary>
 	public AlfaViewDef GetDefaultClassEditView(string aClassName) {
		AlfaClass	aClass = ms.FindClassByName(aClassName);
		if (aClass == null) return null;

		AlfaClassArray		arr = new AlfaClassArray();
		aClass.GetAllParents(arr);
		for (int n = 0; n<arr.Count; n++) {
			AlfaClassSettings	resultObj = GetDefaultClassSettings(arr[n].Name);
			if(resultObj != null && resultObj.EditView != "") {
				AlfaViewDef	aDef = GetEditViewDef(resultObj.EditView);
				if (aDef != null) return aDef;
			} 
		}
		return null;
	} 
		 
 	/// <summary>
 	/// Only the first settings GetDefaultClassSettings finds are used; if their CustomEditor is
 	/// empty the result is null, without looking at other classes.
 	/// </summary>
 	public AlfaViewDef GetDefaultClassCustomEditor(string aClassName) {
		AlfaViewDef	resultObj = null;
		AlfaClassSettings aDef = GetDefaultClassSettings(aClassName);
		if (aDef != null && aDef.CustomEditor != "") resultObj = GetCustomEditorDef(aDef.CustomEditor);
		return resultObj;
	} 

 	/// <summary>
 	/// The first non-empty SortProperties along the parent walk wins; failing that, "Name" is used
 	/// if the class has a property of that name, else an empty string.
 	/// </summary>
 	public string GetDefaultSortProperties(string aClassName) {
		AlfaClass	aClass = ms.FindClassByName(aClassName);
		if (aClass == null) return "";

		AlfaClassArray		arr = new AlfaClassArray();
		aClass.GetAllParents(arr);
		for (int n = 0; n<arr.Count; n++) {
			AlfaClassSettings	resultObj = GetDefaultClassSettings(arr[n].Name);
			if(resultObj != null && resultObj.SortProperties != "") return resultObj.SortProperties;
		}
		
		if (aClass.GetProperty("Name") != null) return "Name";  
		
		return "";
	}
	
 	/// <summary>
 	/// Falls back in three steps: a configured ImageProperties, then a property called "Name", then
 	/// the first simple global property, in GlobalProperties order. An unknown class or no match
 	/// gives an empty string.
 	/// </summary>
 	public string GetDefaultImageProperties(string aClassName) {
		AlfaClass	aClass = ms.FindClassByName(aClassName);
		if (aClass == null) return "";

		AlfaClassArray		arr = new AlfaClassArray();
		aClass.GetAllParents(arr);
		for (int n = 0; n<arr.Count; n++) {
			AlfaClassSettings	resultObj = GetDefaultClassSettings(arr[n].Name);
			if(resultObj != null && resultObj.ImageProperties != "") return resultObj.ImageProperties;
		}
		
		if (aClass.GetProperty("Name") != null) return "Name";  
		
		for (int n=0; n<aClass.GlobalProperties.Count; n++) {
			AlfaProperty aProp = aClass.GlobalProperties[n];
			if (aProp.IsSimple() ) return aProp.Name;
		}
		return "";
	}
	
 	/// <summary>
 	/// Same lookup as the name-based overload, but the class is found by id.
 	/// </summary>
 	public string GetDefaultImageProperties(int aClassId) {
		AlfaClass	aClass = ms.FindClassById(aClassId);
		if (aClass == null) return "";

		AlfaClassArray		arr = new AlfaClassArray();
		aClass.GetAllParents(arr);
		for (int n = 0; n<arr.Count; n++) {
			AlfaClassSettings	resultObj = GetDefaultClassSettings(arr[n].Name);
			if(resultObj != null && resultObj.ImageProperties != "") return resultObj.ImageProperties;
		}
		
		if (aClass.GetProperty("Name") != null) return "Name";  
		
		for (int n=0; n<aClass.GlobalProperties.Count; n++) {
			AlfaProperty aProp = aClass.GlobalProperties[n];
			if (aProp.IsSimple() ) return aProp.Name;
		}
		return "";
	}
	
 	/// <summary>
 	/// Unlike the sort and image defaults, there is no property-based fallback: without a
 	/// configured FormatString the result is empty.
 	/// </summary>
 	public string GetDefaultFormatString(string aClassName) {
		AlfaClass	aClass = (AlfaClass)ms.FindClassByName(aClassName);
		if (aClass == null) return "";

		AlfaClassArray		arr = new AlfaClassArray();
		aClass.GetAllParents(arr);
		for (int n = 0; n<arr.Count; n++) {
			AlfaClassSettings	resultObj = GetDefaultClassSettings(arr[n].Name);
			if(resultObj != null && resultObj.FormatString != "") return resultObj.FormatString;
		}
		
		return "";
	}

	/// <summary>
	/// Cleans every view and edit view in place. Assembly bindings are cleared unless the assembly
	/// name contains "SITM", and class names that ms cannot find are cleared. Methods whose Type
	/// contains "VIEW" are stripped from the view, and those containing "CTRL" from each of its
	/// controls.
	/// </summary>
	private void RemoveMethods41() {
		for (int n = 0; n<views.Count; n++) {
			AlfaViewDef	aDef = views[n];
			if (aDef.AssemblyName != "" && aDef.AssemblyName.IndexOf("SITM") ==-1) {
				aDef.AssemblyName = "";
				aDef.AssemblyClass = "";
			}
			if (aDef.ClassName != "" && ms.FindClassByName(aDef.ClassName) == null) aDef.ClassName = "";
			
			// Iterating backwards keeps RemoveAt from shifting an unvisited method into the index
			// just checked.
			for (int k=aDef.Methods.Count-1; k>=0; k--) {
				if (aDef.Methods[k].Type.IndexOf("VIEW")!=-1) aDef.Methods.RemoveAt(k);
			}
			AlfaControlDefArray cArr = aDef.GetAllControls();
			for (int k=0; k<cArr.Count; k++) {
				AlfaControlDef		cDef = cArr[k];
				for (int i=cDef.Methods.Count-1; i>=0; i--) {
					if (cDef.Methods[i].Type.IndexOf("CTRL")!=-1) cDef.Methods.RemoveAt(i);
				}
			}
		}
		// Edit views get exactly the same treatment as the views above.
		for (int n = 0; n<editViews.Count; n++) {
			AlfaViewDef	aDef = editViews[n];

			if (aDef.AssemblyName != "" && aDef.AssemblyName.IndexOf("SITM") ==-1) {
				aDef.AssemblyName = "";
				aDef.AssemblyClass = "";
			}
			if (aDef.ClassName != "" && ms.FindClassByName(aDef.ClassName) == null) aDef.ClassName = "";
			for (int k=aDef.Methods.Count-1; k>=0; k--) {
				if (aDef.Methods[k].Type.IndexOf("VIEW")!=-1) aDef.Methods.RemoveAt(k);
			}
			AlfaControlDefArray cArr = aDef.GetAllControls();
			for (int k=0; k<cArr.Count; k++) {
				AlfaControlDef		cDef = cArr[k];
				for (int i=cDef.Methods.Count-1; i>=0; i--) {
					if (cDef.Methods[i].Type.IndexOf("CTRL")!=-1) cDef.Methods.RemoveAt(i);
				}
			}
		}
	}

    /// <summary>
    /// Dispatches on the runtime type of the renamed object. A view rename is only carried through
    /// when it comes from the "Views" container. Class-settings renames pass an empty first
    /// argument. The object-view rename reads the new name from the object itself, so aNewName is
    /// not passed on.
    /// </summary>
    public void RenameObject(IDefAttributes anObj, string aContName, string anOldName, string aNewName) {

        if(anObj is AlfaViewDef) {
            if(aContName == "Views") RenameView(anOldName, aNewName, (AlfaViewDef) anObj);
        }
        else if(anObj is AlfaClassSettings) RenameClassSettings("", anOldName, aNewName);
        else if(anObj is AlfaObjectViewDef) RenameObjectView((AlfaObjectViewDef) anObj, anOldName);
        else if(anObj is AlfaPresentationDef) RenamePresentationObject(anOldName, aNewName);
        else if(anObj is AlfaWorkSpaceDef) RenameWorkSpace(anOldName, aNewName);
    }

    /// <summary>
    /// Object-view entries are renamed only when they are workspace entries. Explorer node entries
    /// are matched on name alone, whatever their type. ChangeObject can run more than once for the
    /// same container when several entries match.
    /// </summary>
    public void RenameWorkSpace(string anOldName, string aNewName) {
        for(int n = 0; n < objectViews.Count; n++) {
            AlfaObjectViewDef aDef = objectViews[n];
            for(int k = 0; k < aDef.Entries.Count; k++) {
                AlfaViewEntry aEntry = aDef.Entries[k];
                if(aEntry.IsWorkspace && aEntry.Name == anOldName) {
                    aEntry.Name = aNewName;
                    ChangeObject(aDef);
                }
            }
        }
        for(int n = 0; n < explorers.Count; n++) {
            AlfaExplorerDef explDef = explorers[n];
            for(int k = 0; k < explDef.Nodes.Count; k++) {
                // The cast assumes every node in Nodes is an AlfaExplNodeDef; any other node type
                // throws InvalidCastException.
                AlfaExplNodeDef nodeDef = (AlfaExplNodeDef) explDef.Nodes[k];
                for(int i = 0; i < nodeDef.Entries.Count; i++) {
                    AlfaViewEntry aEntry = nodeDef.Entries[i];
                    if(aEntry.Name == anOldName) {
                        aEntry.Name = aNewName;
                        ChangeObject(explDef);
                    }
                }
            }
        }

        // Each view scheme reports whether it changed, and only changed schemes are marked.
        for(int n = 0; n < viewSchemes.Count; n++) {
            if(viewSchemes[n].RenameWorkSpace(anOldName, aNewName)) ChangeObject(viewSchemes[n]);
        }
    }

    public void RenameView(string anOldName, string aNewName, AlfaViewDef aDef) {
        // Only graphic views map to a specific entry type. For any other design type, viewType
        // stays at the enum's default value, and only entries of that default type are renamed.
        AlfaViewEntry.Types viewType = default(AlfaViewEntry.Types);
        if(aDef.DesignType == AlfaViewDef.DesignTypes.GraphicView) viewType = AlfaViewEntry.Types.GraphicView;

        for(int n = 0; n < objectViews.Count; n++) {
            AlfaObjectViewDef aODef = objectViews[n];
            for(int k = 0; k < aODef.Entries.Count; k++) {
                AlfaViewEntry aEntry = aODef.Entries[k];
                if(aEntry.Type == viewType && aEntry.Name == anOldName) {
                    aEntry.Name = aNewName;
                    ChangeObject(aODef);
                }
            }
        }

        for(int n = 0; n < workSpaces.Count; n++) {
            AlfaWorkSpaceDef wsDef = workSpaces[n];
            for(int k = 0; k < wsDef.Entries.Count; k++) {
                AlfaViewEntry aEntry = wsDef.Entries[k];
                if(aEntry.Type == viewType && aEntry.Name == anOldName) {
                    aEntry.Name = aNewName;
                    ChangeObject(wsDef);
                }
            }
        }

        for(int n = 0; n < viewSchemes.Count; n++) {
            if(viewSchemes[n].RenameView(anOldName, aNewName, aDef.Type)) ChangeObject(viewSchemes[n]);
        }

        // Class settings are updated according to the kind of view renamed: instance editors
        // update EditView, and custom editors update CustomEditor. Other view types leave the
        // settings untouched.
        for(int n = 0; n < classSetArray.Count; n++) {
            AlfaClassSettings aDef1 = classSetArray[n];
            if(aDef.Type == AlfaViewDef.Types.InstanceEditor && aDef1.EditView == anOldName) {
                aDef1.EditView = aNewName;
                ChangeObject(aDef1);
            } else if(aDef.Type == AlfaViewDef.Types.CustomEditor && aDef1.CustomEditor == anOldName) {
                aDef1.CustomEditor = aNewName;
                ChangeObject(aDef1);
            }
        }
    }

    /// <summary>
    /// The object view already carries its new name, so that is copied into each of its cockpits,
    /// class settings and view schemes that still hold the old name.
    /// </summary>
    public void RenameObjectView(AlfaObjectViewDef aDef, string anOldName) {

        string aNewName = aDef.Name;

        for(int n = 0; n < aDef.Cockpits.Count; n++) {
            AlfaObjectCockpitDef aCDef = aDef.Cockpits[n];
            // Cockpits are updated in place without a ChangeObject call of their own.
            aCDef.ObjectView = aNewName;
        }

        for(int n = 0; n < classSetArray.Count; n++) {
            AlfaClassSettings aDef1 = classSetArray[n];
            if(aDef1.ObjectView == anOldName) {
                aDef1.ObjectView = aNewName;
                ChangeObject(aDef1);
            }
        }

        for(int n = 0; n < viewSchemes.Count; n++) {
            if(viewSchemes[n].RescanObjectViewName(anOldName, aNewName)) ChangeObject(viewSchemes[n]);
        }
    }

    /// <summary>
    /// Presentation names are only referenced from view schemes, so those are the only containers
    /// rewritten.
    /// </summary>
    public void RenamePresentationObject(string anOldName, string aNewName) {
        for(int n = 0; n < viewSchemes.Count; n++) {
            if(viewSchemes[n].RenamePresentationObject(anOldName, aNewName)) ChangeObject(viewSchemes[n]);
        }
    }

    /// <summary>
    /// Clears the original-image extension hash first. It then hands each image collection of the
    /// model source's IconManager to the two-argument overload, together with its target path. The
    /// help content images use a relative folder literal rather than an AlfaRunTimeEnv path.
    /// </summary>
    public static void DownloadIcons(AlfaModelSource ms) {
        AlfaRunTimeEnv.ClearOriginalImagesFileExtentionsHash();
        AlfaIconManager aMan = ms.IconManager;
        DownloadIcons(AlfaRunTimeEnv.SmallIconsPhysPath, aMan.SmallIcons);
        DownloadIcons(AlfaRunTimeEnv.LargeIconsPhysPath, aMan.LargeIcons);
        DownloadIcons(AlfaRunTimeEnv.FreeIconsPhysPath, aMan.FreeIcons);
        DownloadIcons(AlfaRunTimeEnv.OriginalImagesPhysPath, aMan.OriginalImages);
        DownloadIcons("HelpContentImages\\", aMan.HelpContentImages);
        DownloadIcons(AlfaRunTimeEnv.SvgImagesPhysPath, aMan.SvgImages);
    }
}
