namespace ITPlanSolution {
    using System;
    using System.Collections;

    using QuanoLix;
    using AlfaCore;
    using PrideRen;

	/// <summary>
	/// Builds a combined selector from all searchable Artifact leaf classes when the view names no
	/// start class; otherwise defers to the standard selector.
	/// </summary>
	[AlfaClass("ViewHandler")]
    public class ArtifactObjectSelector : StandardObjectSelector {
		protected Hashtable selectorHash = new Hashtable();

		public ArtifactObjectSelector() {}

        /*
         * OnEnterView: Called by the architecture when a view containing this object is initialized
         * Parameters: 
         *      aView       the current view; the same object as 'this->View' (the presentation object's view attribute)
         * Returns: nothing
         * Side effects: varies by handler object
         * Called services: none
         * Exceptions: none expected
         *
         * Always invokes the method of the parent class. This updates the 
         * selector definition in the general UI search/selector screen.
         */
        [AlfaMethod("ViewHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView) {
			try {
				view			= (AlfaView)aView;
				cntxInst		= Cntx.GetInstance(aView.ContextReference);
				// Without a context instance nothing can be resolved, so the view keeps its
				// existing selector definition.
				if (cntxInst == null) {
					return;
				}

				selInfo			= aView.SelectorInfo;
				className		= aView.SelectorInfo.StartClass;
				if (!string.IsNullOrEmpty(className)) {
					// standard selector. Many code paths in StandardObjectSelector.OnEnterView
					base.OnEnterView(aView);
					return;
				}

				// selected class not specified.
				selInfo.SelectorDef.ClassEntries.Clear();
				AlfaStrArray distStereotypes = new AlfaStrArray();
				AlfaClass artifactClass = Cntx.ModelSource.FindClassByName("Artifact");
				if (artifactClass != null) {
					AlfaClassArray descendants = new AlfaClassArray();
					artifactClass.GetAllEndChildren(descendants);
					for (int i = 0; i < descendants.Count; i++) {
						AlfaClass planClass = descendants[i];
						// Classes without a table or excluded by the solution cannot be searched
						// and are skipped.
						if (!planClass.HasTable || Cntx.ModelSource.Solution.IsClassExcluded(planClass.Name)) {
							continue;
						}
						AlfaStrArray names = new AlfaStrArray();
						// Stereotyped names come first as "Class:Stereotype", then the plain class
						// name is appended, so both stereotype-specific and class-wide settings
						// are checked.
						if (planClass.HasStereotypes) {
							names = planClass.Stereotypes.GetNames();
							names.AddPrefix(planClass.Name + ":");
						}
						names.Add(planClass.Name);
						for (int k = 0; k < names.Count; k++) {
							AlfaClassSettings classSettings = Cntx.ModelSource.Solution.GetClassSettings(names[k], false);
							if (classSettings != null && classSettings.Searchable && classSettings.Selector != "") {
								// determine if plan class has planning type-specific selector settings:
								AlfaXmlObject xmlObject = null;
								// A selector setting such as "A:B" uses the part after the colon
								// as the XML definition name; a value without a colon is used
								// whole.
								AlfaStrArray tmpList = new AlfaStrArray(classSettings.Selector, ':');
								if (tmpList.Count > 1) {
									xmlObject = (AlfaXmlObject)Cntx.ModelSource.ViewManager.GetXmlObjectDef(tmpList[1]);
								}
								else {
									xmlObject = (AlfaXmlObject)Cntx.ModelSource.ViewManager.GetXmlObjectDef(tmpList[0]);
								}
								if (xmlObject != null) {
									ObjectSelectorDef selDef = new ObjectSelectorDef();
									selDef.ViewName = "ArtifactObjectSelector";
									selDef.ReadXml(xmlObject.XmlDef, Cntx.ModelSource);
									AlfaSelectorDef newSelDef = selDef.CreateNewSelectorDef(Cntx.ModelSource, distStereotypes);
									for (int j = 0; j < newSelDef.ClassEntries.Count; j++) {
										AlfaSelectorClassEntry entry = newSelDef.ClassEntries[j];
										// The first definition that supplies a class wins; later
										// entries for the same class name are ignored.
										if (selInfo.SelectorDef.ClassEntries.FindByClassName(entry.ClassName) == null) {
											selInfo.SelectorDef.ClassEntries.Add(entry);
											selInfo.SelectableClasses.Adjoin(entry.ClassName);
										}
									}
								}
							}
						}
					}
				}
				// Runs after the entries are collected so the standard selector initializes
				// against the combined definition.
				base.OnEnterView(aView);
			}
			catch (Exception e) {
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
    }
}
