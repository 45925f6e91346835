/*
 * Drives an admin view for reviewing lead-language instances. OnGetClasses fills the Class list
 * with Artifact subclasses, and class:stereotype pairs, that have lead-language capture enabled or
 * instances with a lead language. OnGetCultures fills the Culture list, and OnGetSelectorData
 * rebuilds the object selector of the edtArtifact control for the chosen class. OnButtonClick
 * copies the Culture, Class and selected object values from the controls into the first
 * presentation object's context, and OnGetReference reads the stored ObjectReference string back
 * into a control. The row Tag set by OnGetClasses carries the plain class name that
 * UpdateSelectableClasses reads, so the selector reflects a class only after the Class list has
 * been filled and a row selected.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;
using System.Collections.Generic;

namespace ITPlanSolution
{
    [AlfaClassAttribute("ViewHandler")]
    public class ADMIN_InstanceLeadlanguageReviewViewHandler : AlfaExecutable
    {
        public ADMIN_InstanceLeadlanguageReviewViewHandler() : base()
        {
            // With selectCulture false, the finally block of OnGetCultures keeps the blank-row
            // selection instead of reselecting lastCulture.
            selectCulture = false;
        }

        [AlfaMethodAttribute("ViewHandler", "OnButtonClick")]
        public void OnButtonClick(AlfaView aView, PrideRen.AlfaControl aCtrl)
        {
            try
            {
                aView.Tag = "B";

                try
                {
                    // An empty Culture selection clears the stored Culture value instead of
                    // storing an empty one. Any exception here, such as a missing control, is
                    // ignored so the remaining values are still processed.
                    if(string.IsNullOrEmpty(aView.FindControlByName("Culture").Data))
                    {
                        Cntx.ClearValue(aView.GetFirstPresentationObject().ContextReference, "Culture");
                    }
                }
                catch (Exception)
                {
                }

                // Unlike Culture, Class is looked up by property and checked for null, so a
                // missing control leaves the stored Class value untouched.
                var classCtrl = aView.FindControlByProperty("Class");
                if (classCtrl != null && string.IsNullOrEmpty(classCtrl.Data))
                {
                    Cntx.ClearValue(aView.GetFirstPresentationObject().ContextReference, "Class");   
                }

                try
                {
                    // A failure reading the selected reference, such as a missing control or no
                    // RefImage, falls to the catch, which clears ObjectRef so a stale reference is
                    // not kept.
                    AlfaReference objectReferenceSelected = aView.FindControlByProperty("ObjectRef").RefImage.Reference;
                    Cntx.PutValue(aView.GetFirstPresentationObject().ContextReference, "ObjectRef", objectReferenceSelected);
                }
                catch (Exception)
                {
                    Cntx.ClearValue(aView.GetFirstPresentationObject().ContextReference, "ObjectRef");
                }

                try
                {
                    // The text of edtRefstr is stored under ObjectReference, the key
                    // OnGetReference reads back. On failure the key is cleared.
                    string strObjectReferenceSelected = aView.FindControlByName("edtRefstr").Data;
                    Cntx.PutValue(aView.GetFirstPresentationObject().ContextReference, "ObjectReference", strObjectReferenceSelected);
                }
                catch (Exception)
                {
                    Cntx.ClearValue(aView.GetFirstPresentationObject().ContextReference, "ObjectReference");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        [AlfaMethodAttribute("ViewHandler", "OnGetControlData")]
        public void OnGetReference(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The view is cast to AlfaView to reach its first presentation object, so any
                // other IAlfaView implementation fails with an InvalidCastException.
                string stRefSelected = Cntx.GetStrValue(((AlfaView)aView).GetFirstPresentationObject().ContextReference, "ObjectReference");
                aCtrl.Data = stRefSelected;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites the XML definition of the object selector used by edtArtifact so that it lists
        /// only the class chosen in the Class control, then reinitialises edtArtifact. It returns
        /// quietly when either control is missing or no class row is selected. It disables
        /// edtArtifact when the selected row has no class tag, as with the blank first row. Errors
        /// are stored in the first data-set presentation object's ErrorState rather than thrown.
        /// </summary>
        public void UpdateSelectableClasses(IAlfaView aView)
        {
            try
            {
                bool isDefaultEmptyValue = false;

                AlfaControl objControl = (AlfaControl)aView.FindControl("edtArtifact");

                if (objControl == null)
                    return;

                AlfaControl classControl = (AlfaControl)aView.FindControl("Class");

                if (classControl == null)
                {
                    return;
                }
                if (classControl.DataSet == null || classControl.DataSet.SelectedIndexes.Count == 0)
                {
                    return;
                }

                // Tag holds the plain class name set by OnGetClasses, so a class:stereotype row
                // yields its base class. The blank row has no Tag and leaves selectedClass empty.
                object tagObj = classControl.DataSet[classControl.DataSet.SelectedIndexes[0]].Tag;
                string selectedClass = "";

                if (tagObj != null)
                {

                    selectedClass = (string)tagObj;

                }
                
                string selectorName = objControl.ControlDef.ObjectSelector;


                // Only the segment after the first colon is kept, e.g. "A:B" gives "B" and "A:B:C"
                // also gives "B".
                if (selectorName.Contains(":"))
                {
                    selectorName = selectorName.Split(':')[1];
                }

                // If no XML object has that name, nothing is rebuilt and edtArtifact keeps its
                // current selector and enabled state.
                AlfaXmlObject xmlObject = Cntx.ModelSource.ViewManager.XmlObjects.FindByName(selectorName);

                string selectorDef = "";
                string objectCaption = AlfaCore.Tr.Translate("Object");
                AlfaStrArray classNames = new AlfaStrArray();

                if (xmlObject != null)
                {
                    // The caption is the translated word Object, inserted into the attribute as it
                    // stands.
                    selectorDef = "<ObjectSelectorDef Name = \"Selector\" Caption = \"" + objectCaption + "\" Pages = \"SimplePage\"> \r\n";

                    if (!string.IsNullOrEmpty(selectedClass))
                    {
                        classNames.Add(selectedClass);
                        
                    }
                    else
                    {
                        isDefaultEmptyValue = true;
                    }

                    classNames.RemoveDuplications();
                    classNames.Sort();

                    for (int i = 0; i < classNames.Count; i++)
                    {
                        string subClass = "";
                        // A class without settings contributes no Class element, leaving an
                        // ObjectSelectorDef with no classes.
                        AlfaClassSettings settings = Cntx.ModelSource.Solution.GetClassSettings(classNames[i]);

                        if (settings != null)
                        {

                            // There are three sources for the search, show and sort properties. A
                            // selector named without a colon is looked up directly and its first
                            // class entry is copied. A colon-qualified selector is rebuilt through
                            // CreateDefaultSelector with its first entry renamed to this class.
                            // With no selector, the class settings' own properties are used.
                            if (!string.IsNullOrEmpty(settings.Selector) && !settings.Selector.Contains(":"))
                            {
                                AlfaSelectorDef simpleSelector = Cntx.ModelSource.ViewManager.GetSelectorDef(settings.Selector);

                                if (simpleSelector != null && simpleSelector.ClassEntries.Count > 0)
                                {
                                    subClass = "";
                                    subClass += "<Class Name = \"" + simpleSelector.ClassEntries[0] + "\" \r\n";
                                    subClass += "\tSearchProperty = \"" + simpleSelector.ClassEntries[0].DataSetDef.SearchProperties + "\" \r\n";
                                    subClass += "\tShowProperties = \"" + simpleSelector.ClassEntries[0].DataSetDef.ShowProperties + "\" \r\n";
                                    subClass += "\tSortProperties = \"" + simpleSelector.ClassEntries[0].DataSetDef.SortProperties + "\" > \r\n";
                                    subClass += "</Class>";

                                    selectorDef += subClass;
                                }
                            }
                            else if (!string.IsNullOrEmpty(settings.Selector))
                            {
                                AlfaSelectorDef selectorDefinition = CreateDefaultSelector(settings.Selector);

                                if (selectorDefinition != null && selectorDefinition.ClassEntries.Count > 0)
                                {
                                    // The first entry is renamed to the selected class before its
                                    // properties are written out.
                                    selectorDefinition.ClassEntries[0].ClassName = classNames[i];
                                    subClass = "";
                                    subClass += "<Class Name = \"" + selectorDefinition.ClassEntries[0] + "\" \r\n";
                                    subClass += "\tSearchProperty = \"" + selectorDefinition.ClassEntries[0].DataSetDef.SearchProperties + "\" \r\n";
                                    subClass += "\tShowProperties = \"" + selectorDefinition.ClassEntries[0].DataSetDef.ShowProperties + "\" \r\n";
                                    subClass += "\tSortProperties = \"" + selectorDefinition.ClassEntries[0].DataSetDef.SortProperties + "\" > \r\n";
                                    subClass += "</Class>";

                                    selectorDef += subClass;
                                }
                            }
                            else
                            {
                                subClass = "";
                                subClass += "<Class Name = \"" + classNames[i] + "\" \r\n";
                                subClass += "\tSearchProperty = \"" + settings.SearchProperties + "\" \r\n";
                                subClass += "\tShowProperties = \"" + settings.PreviewProperties + "\" \r\n";
                                subClass += "\tSortProperties = \"" + settings.SortProperties + "\" > \r\n";
                                subClass += "</Class>";

                                selectorDef += subClass;
                            }

                        }
                    }



                    selectorDef += "</ObjectSelectorDef> \r\n";

                    xmlObject.XmlDef = selectorDef;

                    // The suggestor is dropped before Init, so the control is reinitialised
                    // without the one built for the previous definition.
                    objControl.Suggestor = null;
                    objControl.Init((AlfaView)aView);

                    // Disabled when no class was chosen, since the selector then holds no Class
                    // element.
                    if (objControl != null)
                        objControl.Enabled = !isDefaultEmptyValue;

                }
            }
            catch (Exception exc)
            {
                ((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(exc, AppError.Error);
            }
        }
        /// <summary>
        /// Resolves a selector name, possibly of the form prefix:name, to an AlfaSelectorDef built
        /// from its XML object definition. One RedirectTo hop is followed. A missing definition,
        /// any exception while parsing or building, or a result with no class entries all yield
        /// null.
        /// </summary>
        private AlfaSelectorDef CreateDefaultSelector(string aSelectorName) // creates default selector if not exist
        {
            AlfaStrArray selectorClassNames = new AlfaStrArray(aSelectorName, ':');
            if (selectorClassNames.Count > 1)
                aSelectorName = selectorClassNames[1];

            AlfaXmlObject xmlObjectDef = Cntx.ModelSource.ViewManager.GetXmlObjectDef(aSelectorName);

            if (xmlObjectDef == null)
                return null;

            if (!string.IsNullOrEmpty(xmlObjectDef.RedirectTo))
                xmlObjectDef = Cntx.ModelSource.ViewManager.GetXmlObjectDef(xmlObjectDef.RedirectTo);

            if (xmlObjectDef == null)
                return null;

            try
            {
                ObjectSelectorDef objSelectorDef = new ObjectSelectorDef();
                objSelectorDef.ReadXml(xmlObjectDef.XmlDef, Cntx.ModelSource);

                objSelectorDef.ViewName = "SRCH_GenericSearch";

                // The split array is reused as a fresh, empty class-name list for
                // CreateNewSelectorDef.
                selectorClassNames = new AlfaStrArray();
                AlfaSelectorDef selectorDef = objSelectorDef.CreateNewSelectorDef(Cntx.ModelSource, selectorClassNames);

                for (int i = 0; i < selectorDef.ClassEntries.Count; i++)
                {
                    AlfaSelectorClassEntry classEntry = selectorDef.ClassEntries[i];

                    if (classEntry.Explorers != null)
                    {
                        // Explorers are walked from the end so that RemoveAt(j) does not shift
                        // entries still to be visited. An explorer is dropped when any of its base
                        // classes is excluded in the solution.
                        for (int j = classEntry.Explorers.Count - 1; j >= 0; j--)
                        {
                            ExplorerBaseDef explorer = (ExplorerBaseDef)classEntry.Explorers[j];
                            if(Cntx.ModelSource.Solution.IsAnyClassExcluded(explorer.BaseClasses))
                            {
                                classEntry.Explorers.RemoveAt(j);
                            }
                        }
                    }
                }


                if (selectorDef.ClassEntries.Count == 0)
                {
                    return null;
                }

                // The selector's ViewDef is copied onto the first entry, the only entry
                // UpdateSelectableClasses reads.
                selectorDef.ClassEntries[0].ViewDef = selectorDef.ViewDef;
                return selectorDef;
            }
            catch
            {
                return null;
            }
        }

        [AlfaMethodAttribute("ViewHandler", "OnGetControlData")]
        public void OnGetSelectorData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // UpdateSelectableClasses already reports its own errors to ErrorState. Anything
                // else thrown here is discarded so that loading control data continues.
                UpdateSelectableClasses(aView);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// When true, OnGetCultures reselects lastCulture after filling the list. The constructor
        /// sets it false.
        /// </summary>
        private bool selectCulture;
        /// <summary>
        /// Maps each displayed caption, either the class caption or
        /// "classCaption:stereotypeCaption", to its name form, "Name" or "Name:Stereotype". It is
        /// rebuilt on each OnGetClasses call and keeps the first name for a repeated caption.
        /// </summary>
        Dictionary<string, string> classes = new Dictionary<string, string>();

        /// <summary>
        /// Lists, under a blank first row, every table-backed descendant of Artifact for which
        /// lead-language object capture is enabled or which has instances with a lead language. A
        /// class without stereotypes is checked once with an empty stereotype. A class with
        /// stereotypes is checked per stereotype and listed once per qualifying stereotype as
        /// "Caption:StereotypeCaption". The first row whose caption equals the stored Class value
        /// is selected, otherwise the blank row is.
        /// </summary>
        [AlfaMethodAttribute("ViewHandler", "OnGetControlData")]
        public void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {

                // The stored value is compared against display captions, not against class names.
                string strClass = Cntx.GetStrValue(aView.ContextReference, "Class", false);


                AlfaDataSet aDS = new AlfaDataSet();
                aDS.AddColumn("Name", AlfaValueType.String, true);
                // Row 0 stays blank and is the fallback selection.
                aDS.AddEmptyRow();

                bool isSelected = false;

                classes.Clear();
                
                // If no Artifact class is found, the call on it throws, the error goes to
                // ErrorState, and the control's data set is not replaced.
                AlfaClass artifactClass = Cntx.FindClassByName("Artifact");
                AlfaClassArray allClasses = new AlfaClassArray();
                artifactClass.GetAllChildren(allClasses);

                for (int i = 0; i < allClasses.Count; i++)
                {
                    AlfaClass cl = allClasses[i];

                    if (cl.HasTable == true)
                    {
                        if (cl.Stereotypes.Count == 0)  //class without st
                        {
                            bool isActivated = LeadLanguageManager.ClassConfigurationEnableLeadLanguageObjectCapture(Cntx, cl.Name, "");
                            bool isInstance = false;
                            // The instance check runs only when capture is not enabled, since
                            // either one qualifies the class.
                            if(!isActivated)
                            {
                                isInstance = LeadLanguageManager.ClassInstancesWithLeadLanguage(Cntx, cl.Name, "");                             
                            }

                            if(isActivated || isInstance)
                            {
                                string clCaption = AlfaCore.Tr.TranslateMM(cl.Caption);

                                if (string.IsNullOrEmpty(clCaption))
                                {
                                    clCaption = AlfaCore.Tr.TranslateMM(cl.Name);
                                }

                                if(!classes.ContainsKey(clCaption))
                                {
                                    classes.Add(clCaption, cl.Name);
                                }

                                aDS.AddEmptyRow();
                                aDS.PutValue(aDS.Count - 1, "Name", clCaption);
                                aDS[aDS.Count - 1].Tag = cl.Name;

                                // The !isSelected check keeps the first match when two rows share
                                // a caption.
                                if (strClass == clCaption && !isSelected)
                                {
                                    aDS.Select(aDS.Count - 1, true);
                                    isSelected = true;
                                }
                            }

                        }

                        for (int j = 0; j < cl.Stereotypes.Count; j++)
                        {
                            bool isActivated = LeadLanguageManager.ClassConfigurationEnableLeadLanguageObjectCapture(Cntx, cl.Name, cl.Stereotypes[j].Name);
                            bool isInstance = false;

                            if(!isActivated)
                            {
                                isInstance = LeadLanguageManager.ClassInstancesWithLeadLanguage(Cntx, cl.Name, cl.Stereotypes[j].Name);
                            }
                            

                            if (isActivated || isInstance)
                            {
                                string clCaption = AlfaCore.Tr.TranslateMM(cl.Caption);
                                string stCaption = AlfaCore.Tr.TranslateMM(cl.Stereotypes[j].Caption);

                                if (string.IsNullOrEmpty(clCaption))
                                {
                                    clCaption = AlfaCore.Tr.TranslateMM(cl.Name);
                                }

                                if (string.IsNullOrEmpty(stCaption))
                                {
                                    stCaption = AlfaCore.Tr.TranslateMM(cl.Stereotypes[j].Name);
                                }

                                if(!classes.ContainsKey(clCaption + ":" + stCaption))
                                {
                                    classes.Add(clCaption + ":" + stCaption, cl.Name + ":" + cl.Stereotypes[j].Name);
                                }

                                aDS.AddEmptyRow();
                                aDS.PutValue(aDS.Count - 1, "Name", clCaption + ":" + stCaption);
                                // The tag is the class name without the stereotype. So for a class
                                // C with stereotype S, the row shows "CCaption:SCaption" but
                                // UpdateSelectableClasses builds the selector for C alone.
                                aDS[aDS.Count - 1].Tag = cl.Name;
                                

                                if (strClass == clCaption + ":" + stCaption && !isSelected)
                                {
                                    aDS.Select(aDS.Count - 1, true);
                                    isSelected = true;
                                }
                            }
                        }
                    }

                 }

                if (!isSelected)
                    aDS.Select(0, true);

                // The selection is made before sorting, using the rows' insertion positions.
                aDS.Sort();

                aCtrl.DataSet = aDS;
            }
            catch (Exception exc)
            {
                ((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(exc, AppError.Error);
            }
        }


        /// <summary>
        /// Builds the Culture list: a blank selected row, a translated None row, then each
        /// multi-culture whose base culture equals the default base culture or which is flagged
        /// IsInstTrans. The finally block hands the list to the control even if reading cultures
        /// fails, keeping whatever rows were already added.
        /// </summary>
        [AlfaMethodAttribute("ViewHandler", "OnGetControlData")]
        public void OnGetCultures(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaDataSet aDS = new AlfaDataSet();
            aDS.AddColumn("Name", AlfaValueType.String, true);

            aDS.AddEmptyRow();
            aDS.Select(0, true);

            try
            {
                aDS.AddEmptyRow();
                aDS.PutValue(aDS.Count - 1, "Name", Tr.Translate("None"));

                int defaultCulture = Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;
                // A default base culture of 127 is treated as 1033. With that default, cultures
                // whose base is 1033 are matched, along with any IsInstTrans ones.
                if (defaultCulture == 127)
                {
                    defaultCulture = 1033;
                }


                for (int i = 0; i < Cntx.ModelSource.MultiCultureManager.MMCultures.Count; i++)
                {
                    AlfaMMCulture aMMCul = (AlfaMMCulture)Cntx.ModelSource.MultiCultureManager.MMCultures[i];
                    if (aMMCul.BaseCulture == defaultCulture || aMMCul.IsInstTrans)
                    {
                        aDS.AddEmptyRow();
                        aDS.PutValue(aDS.Count - 1, "Name", aMMCul.Name);
                    }
                }

              

            }
            catch (Exception exc)
            {
                ((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(exc, AppError.Error);
            }
            finally
            {
                // Only when selectCulture is true and lastCulture is non-empty is the initial
                // blank-row selection replaced by the row matching lastCulture.
                if (selectCulture && !string.IsNullOrEmpty(lastCulture))
                {
                    aDS.SelectAll(false);
                    aDS.Select(lastCulture, true);
                }
                aDS.Sort();
                aCtrl.DataSet = aDS;

            }

        }

        /// <summary>
        /// Culture name that OnGetCultures reselects when selectCulture is true. It starts empty.
        /// </summary>
        string lastCulture = "";
    }
}
