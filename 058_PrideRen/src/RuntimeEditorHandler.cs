/*
 * Handles the events of the runtime editor view and rebuilds the dynamic selector for
 * reference-property lookup controls. OnEnterView stores a class handler and the edited instance
 * for the view's base reference. The selector event reads the property bound to the control and
 * builds one class entry for each allowed target class. It writes the resulting ObjectSelectorDef
 * markup into the single XML object found under
 * RuntimeObjectCreationViewHelper.RuntimeEditor_DynamicSelectorDefName, then re-initialises the
 * control. CreateDefaultSelector supplies entries for classes whose selector name contains a
 * colon.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Handler class for the runtime editor view. Methods are bound to view events through their
    /// TorlafenMethod attributes, so each attribute string must stay equal to the name the view
    /// definition registers.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class RuntimeEditorHandler : AlfaExecutable
    {
        #region Private members

        /// <summary>
        /// Set in OnEnterView from the view's base reference, together with baseInst; entering the
        /// view again with another reference replaces both.
        /// </summary>
        private IClassHandler _classHandler;
        private ClassOperation _classOper;
        private AlfaInstance baseInst;

        #endregion
        

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // Runs on each view entry, so the handler and instance always belong to the reference
            // the view currently shows.
            _classHandler = Cntx.ModelSource.Solution.CreateClassHandler(aView.BaseReference);
            baseInst = Cntx.GetInstance(aView.BaseReference);
        }


        /// <summary>
        /// Empty body: the event is accepted and the data set is left as it was passed in.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDataSet anObject)
        {
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
        {
            
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView (IAlfaView aView, bool bRes)
        {
            
        }

        /// <summary>
        /// The event name is "OnGetControlData" but the method name differs. Lookup controls
        /// register "OnGetSelectorData" under that event, so this attribute pairing must match the
        /// TorlafenMethod built in SetControlDef.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetSelectorData(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The builder records its own failures in the view's error state; this catch discards
            // anything thrown while doing that, such as a failed cast to AlfaView or a missing
            // data set.
            try
            {
                UpdateSelectableClassesForSelectorControl(aView, aCtrl);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns without any change when the control has no property name, the view has no base
        /// reference, or the class or the property cannot be found.
        /// </summary>
        private void UpdateSelectableClassesForSelectorControl(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (string.IsNullOrEmpty(aCtrl.PropertyName))
                {
                    return;
                }

                if (AlfaReference.IsNullOrEmpty(aView.BaseReference))
                {
                    return;
                }

                AlfaClass cls = Cntx.FindClassById(aView.BaseReference.ClassId);
                if (cls == null)
                {
                    return;
                }

                AlfaProperty prop = cls.GlobalProperties.Find(aCtrl.PropertyName);
                if (prop == null)
                {
                    return;
                }

                string selfClassStr = "";

                // Current value of the reference property on the edited object; when nothing is
                // selected yet, selfClsRef is empty and selfClassStr stays "".
                AlfaReference selfClsRef = Cntx.GetRefValue(aView.BaseReference, aCtrl.PropertyName);
                if (!AlfaReference.IsNullOrEmpty(selfClsRef))
                {
                    AlfaClass selfClass = Cntx.ModelSource.FindClassById(selfClsRef.ClassId);
                    if (selfClass != null)
                    {
                        selfClassStr = selfClass.Name;
                    }
                }

                AlfaXmlObject stXmlObj = Cntx.ModelSource.ViewManager.XmlObjects.FindByName(
                    RuntimeObjectCreationViewHelper.RuntimeEditor_DynamicSelectorDefName);
                string stDef = "";

                //If der exist trail char it would be problematic!!!!
                string ctrlCaption = cls.GetPropertyCaption(prop, true);

                if (stXmlObj != null)
                {
                    // Opens the root element with the property caption; class entries are appended
                    // inside it and the element is closed after the loop.
                    stDef = "<ObjectSelectorDef Name = \"Selector\" Caption = \"" + ctrlCaption +
                            "\" Pages = \"SimplePage\"> \r\n";

                    // TypeInfo holds the names of the classes the reference may point to, and
                    // entries are emitted in their sorted order.
                    AlfaStrArray aClassNames = prop.TypeInfo;
                    AlfaClassSettings sett = Cntx.ModelSource.Solution.GetClassSettings(selfClassStr, false);

                    //Should be sorted!!!!
                    aClassNames.Sort();

                    // Each target class takes one of three routes: a selector defined in metadata
                    // (name without ':'), a default selector built from an XML object (name with
                    // ':'), or a fallback from the class settings. Classes with no settings
                    // produce no entry.
                    for (int i = 0; i < aClassNames.Count; i++)
                    {
                        // Stays true unless a selector entry with a DataSetDef was written, in
                        // which case the settings-based fallback below is skipped.
                        bool bCustomEntry = true;
                        string stEntry = "";

                        sett = Cntx.ModelSource.Solution.GetClassSettings(aClassNames[i], false);
                        if (sett != null)
                        {
                            string selectorDefName = sett.Selector;
                            if (!string.IsNullOrEmpty(selectorDefName))
                            {
                                // Alias resolution happens before the colon test, so an alias can
                                // resolve to either form.
                                selectorDefName = Cntx.ModelSource.ViewManager.GetSelectorAliasName(selectorDefName);
                            }

                            if (!selectorDefName.Contains(":")) // Selector is defined in the metadata
                            {
                                AlfaSelectorDef sEntry = Cntx.ModelSource.ViewManager.GetSelectorDef(selectorDefName);
                                if (sEntry != null && sEntry.ClassEntries.Count > 0)
                                {
                                    stEntry = "";
                                    if (sEntry.ClassEntries[0].DataSetDef != null)
                                    {
                                        // Only the first class entry of the selector is used; its
                                        // string form fills Name, and its DataSetDef supplies the
                                        // search, show and sort properties.
                                        stEntry += "<Class Name = \"" + sEntry.ClassEntries[0] + "\" \r\n";
                                        stEntry += "	SearchProperty = \"" + sEntry.ClassEntries[0].DataSetDef.SearchProperties + "\" \r\n";
                                        stEntry += "	ShowProperties = \"" + sEntry.ClassEntries[0].DataSetDef.ShowProperties + "\" \r\n";
                                        stEntry += "	SortProperties = \"" + sEntry.ClassEntries[0].DataSetDef.SortProperties + "\" > \r\n";
                                        stEntry += "</Class>";

                                        bCustomEntry = false;
                                    }

                                    stDef += stEntry;
                                }
                            }
                            else if (!string.IsNullOrEmpty(selectorDefName))
                            {
                                // Example: "StandardSelector:CustSel" contains ':' and is handed
                                // to CreateDefaultSelector, which reads the XML object "CustSel".
                                AlfaSelectorDef createdSelDef = CreateDefaultSelector(selectorDefName);
                                if (createdSelDef != null && createdSelDef.ClassEntries.Count > 0)
                                {
                                    // The default selector comes from a generic definition, so its
                                    // first entry is renamed to the current target class before
                                    // being formatted.
                                    createdSelDef.ClassEntries[0].ClassName = aClassNames[i];
                                    stEntry = "";
                                    if (createdSelDef.ClassEntries[0].DataSetDef != null)
                                    {
                                        stEntry += "<Class Name = \"" + createdSelDef.ClassEntries[0] + "\" \r\n";
                                        stEntry += "	SearchProperty = \"" +
                                                   createdSelDef.ClassEntries[0].DataSetDef.SearchProperties + "\" \r\n";
                                        stEntry += "	ShowProperties = \"" +
                                                   createdSelDef.ClassEntries[0].DataSetDef.ShowProperties + "\" \r\n";
                                        stEntry += "	SortProperties = \"" +
                                                   createdSelDef.ClassEntries[0].DataSetDef.SortProperties + "\" > \r\n";
                                        stEntry += "</Class>";

                                        bCustomEntry = false;
                                    }

                                    stDef += stEntry;
                                }
                            }

                            if (bCustomEntry)
                            {
                                stEntry = "";
                                // Fallback entry; the class's PreviewProperties feed the
                                // ShowProperties attribute.
                                stEntry += "<Class Name = \"" + aClassNames[i] + "\" \r\n";
                                stEntry += "	SearchProperty = \"" + sett.SearchProperties + "\" \r\n";
                                stEntry += "	ShowProperties = \"" + sett.PreviewProperties + "\" \r\n";
                                stEntry += "	SortProperties = \"" + sett.SortProperties + "\" > \r\n";
                                stEntry += "</Class>";

                                stDef += stEntry;
                            }
                        }
                    }

                    stDef += "</ObjectSelectorDef> \r\n";

                    // Controls whose ObjectSelector is "StandardSelector:" plus this object's name
                    // read this markup, which is replaced on every call.
                    stXmlObj.XmlDef = stDef;

                    try
                    {
                        if (!AlfaReference.IsNullOrEmpty(selfClsRef))
                        {
                            AlfaRefImage refImage =
                                Cntx.ModelSource.GetRefImage(selfClsRef); //will cache the images to optimize access

                            // Shows the image of the current value in the control. A failure here
                            // is only logged, so the selector is still re-initialised below.
                            aCtrl.RefImage = refImage;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, ex.Message);
                    }

                    // Update selector

                    //before locking the selector clear ProxySelector value by setting this value to null
                    ((AlfaControl)aCtrl).Suggestor = null;
                    ((AlfaControl)aCtrl).Init((AlfaView)aView);
                }
            }
            catch (Exception ex)
            {
                ((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(ex, AppError.Error);
            }
        }
        /// <summary>
        /// Parses a selector name of the form "prefix:name" into a selector def for the generic
        /// search view and drops explorers over excluded classes. Returns null when the XML object
        /// is missing, parsing throws, or no class entries remain.
        /// </summary>
        private AlfaSelectorDef CreateDefaultSelector(string aSelectorName)
        {
            AlfaStrArray xmlObjectNames = new AlfaStrArray(aSelectorName, ':');

            // Splits at ':', so "StandardSelector:CustSel" yields "CustSel"; a name without a
            // colon is used whole.
            if (xmlObjectNames.Count>1)
            {
                aSelectorName = xmlObjectNames[1];
            }
            AlfaXmlObject xmlObj = Cntx.ModelSource.ViewManager.GetXmlObjectDef(aSelectorName);
            if (xmlObj == null)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(xmlObj.RedirectTo))
            {
                // Follows a single RedirectTo; a redirect target that redirects again is not
                // followed further.
                xmlObj = Cntx.ModelSource.ViewManager.GetXmlObjectDef(xmlObj.RedirectTo);
            }
            if (xmlObj == null)
            {
                return null;
            }

            try
            {
                ObjectSelectorDef objSelector = new ObjectSelectorDef();
                objSelector.ReadXml(xmlObj.XmlDef, Cntx.ModelSource);
                objSelector.ViewName = "SRCH_GenericSearch";

                xmlObjectNames = new AlfaStrArray();
                var selectorDef = objSelector.CreateNewSelectorDef(Cntx.ModelSource, xmlObjectNames);

                for (var i = 0; i < selectorDef.ClassEntries.Count; i++) //select only available explorers
                {
                    var entry = selectorDef.ClassEntries[i];

                    if (entry.Explorers != null)
                    {
                        // Iterates backwards so that RemoveAt does not shift explorers that have
                        // not been checked yet.
                        for (var j = entry.Explorers.Count - 1; j >= 0; j--)
                        {
                            var explorer =(ExplorerBaseDef) entry.Explorers[j];
                            if (Cntx.ModelSource.Solution.IsAnyClassExcluded(explorer.BaseClasses))
                            {
                                entry.Explorers.RemoveAt(j);
                            }
                        }
                    }
                }

                if (selectorDef.ClassEntries.Count == 0) return null;

                // The caller reads only the first class entry, so the selector-level view def is
                // copied onto it.
                selectorDef.ClassEntries[0].ViewDef = selectorDef.ViewDef;

                return selectorDef;
            }
            catch
            {
                // Any parse or build failure yields null, and the caller then falls back to the
                // class settings entry.
                return null;
            }
        }
    
    }
}
