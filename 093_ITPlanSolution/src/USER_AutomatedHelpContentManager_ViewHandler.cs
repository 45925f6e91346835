/*
 * Supplies the lists of a help content view: one list offers component types by translated
 * caption, and a second offers the classes that have definitions of the selected types. Both list
 * handlers rebuild the caption-to-type map with LoadTypes and read the view context's "Types"
 * value, so the stored captions must match the translated keys in that map. The class list is
 * gathered from the model's report, workbench and view managers, then translated and deduplicated,
 * and the stored "Class" is preselected. The button handler marks the first presentation object
 * with the tag "Y".
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class USER_AutomatedHelpContentManager_ViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Maps translated captions to internal type keys; it is keyed by caption because the
        /// stored "Types" value holds captions.
        /// </summary>
        private Dictionary<string, string> dicTypes = new Dictionary<string, string>();
        /// <summary>
        /// Replaced on each OnGetTypes call with the split "Types" value.
        /// </summary>
        private AlfaStrArray selectedTypes = new AlfaStrArray();
        public USER_AutomatedHelpContentManager_ViewHandler() { }

        /// <summary>
        /// Clears and refills the map on each call, so captions follow the current translation.
        /// Dictionary.Add throws if two captions translate to the same text, and the calling
        /// handler's catch then reports it on the view.
        /// </summary>
        void LoadTypes()
        {
            dicTypes.Clear();

            dicTypes.Add(SolTr.Translate("Object Cockpit"), "Cockpit");
            dicTypes.Add(SolTr.Translate("Object View"), "ObjectView");
            dicTypes.Add(SolTr.Translate("User Profile"), "Profile");
            dicTypes.Add(SolTr.Translate("Custom Report"), "Report");
            dicTypes.Add(SolTr.Translate("Graphic View"), "GraphicView");
            dicTypes.Add(SolTr.Translate("Guide Page"), "GuidePage");
            dicTypes.Add(SolTr.Translate("Guide View"), "GuideView");
            dicTypes.Add(SolTr.Translate("Wizard"), "Wizard");
            dicTypes.Add(SolTr.Translate("Editor"), "Editor");
            dicTypes.Add(SolTr.Translate("Data Workbench"), "DataWorkbench");
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                LoadTypes();
                // One "Name" column whose rows are the captions in the map's enumeration order.
                AlfaDataSet ds = new AlfaDataSet("Name");
                var test = dicTypes.GetEnumerator();
                while (test.MoveNext())
                {
                    ds.AddEmptyRow();
                    ds.SetValue(ds.Count - 1, "Name", test.Current.Key);
                }
                AlfaReference userRef = Cntx.GetCurrentUser().Reference;
                string sTypes = Cntx.GetStrValue(aView.ContextReference, "Types");
                // A value containing a line break is split on line breaks only, e.g.
                // "Wizard\r\nEditor"; otherwise it is split on commas, e.g. "Wizard,Editor".
                if(sTypes.Contains("\r\n"))
                {
                    selectedTypes = new AlfaStrArray(sTypes, "\r\n");
                }
                else
                {
                    selectedTypes = new AlfaStrArray(sTypes, ",");
                }
                // Clears any selection first, then selects each stored caption.
                ds.SelectAll(false);
                for (int i = 0; i < selectedTypes.Count; i++)
                {
                    ds.Select(selectedTypes[i], true);
                }
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetClass(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                LoadTypes();
                AlfaDataSet ds = new AlfaDataSet("Name", "Name");
                AlfaStrArray classesNames = new AlfaStrArray();
                // Like OnGetTypes, a line break anywhere makes the "Types" value split on line
                // breaks only; otherwise it splits on commas.
                string sTypes = Cntx.GetStrValue(aView.ContextReference, "Types");
                AlfaStrArray types = sTypes.Contains("\r\n") ? new AlfaStrArray(sTypes, "\r\n") : new AlfaStrArray(sTypes, ",");
                if (types != null)
                {
                    for (int i = 0; i < types.Count; i++)
                    {
                        string sType = "";
                        // Unknown names leave sType null and are skipped.
                        dicTypes.TryGetValue(types[i], out sType);
                        if (!string.IsNullOrEmpty(sType))
                        {
                            // Each type key adds the class names its definitions apply to,
                            // skipping empty names and duplicates. Keys with no branch here,
                            // namely Profile, GuidePage and GuideView, add no classes.
                            if (sType == "Report")
                            {
                                // Reports are read from the database only when none are loaded
                                // yet.
                                if (Cntx.ModelSource.ReportManager.Reports.Count == 0)
                                    Cntx.ModelSource.ReportManager.ReadFromDatabase();
                                for (int j = 0; j < Cntx.ModelSource.ReportManager.Reports.Count; j++)
                                {
                                    AlfaReport report = Cntx.ModelSource.ReportManager.Reports[j];
                                    if (!string.IsNullOrEmpty(report.ApplyToClass))
                                    {
                                        if (!classesNames.Contains(report.ApplyToClass))
                                            classesNames.Add(report.ApplyToClass);
                                    }
                                }
                            }
                            if (sType == "DataWorkbench")
                            {
                                for (int j = 0; j < Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.Count; j++)
                                {
                                    AlfaCore.DataWorkbench.DataWorkbenchDef wb = Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches[j];
                                    if (!string.IsNullOrEmpty(wb.ClassName))
                                    {
                                        if (!classesNames.Contains(wb.ClassName))
                                            classesNames.Add(wb.ClassName);
                                    }
                                }
                            }
                            // Collects the classes of the cockpits defined inside each object
                            // view.
                            if (sType == "Cockpit")
                            {
                                //check if a class in the list is a cockpit
                                for (int j = 0; j < Cntx.ModelSource.ViewManager.ObjectViews.Count; j++)
                                {

                                    AlfaObjectViewDef cockpitsView = Cntx.ModelSource.ViewManager.ObjectViews[j];
                                    for (int k = 0; k < cockpitsView.Cockpits.Count; k++)
                                    {

                                        AlfaObjectCockpitDef cockpit = cockpitsView.Cockpits[k];
                                        if (!string.IsNullOrEmpty(cockpit.ClassName))
                                        {
                                            if (!classesNames.Contains(cockpit.ClassName))
                                                classesNames.Add(cockpit.ClassName);
                                        }
                                    }
                                }
                            }
                            if (sType == "ObjectView")
                            {
                                for (int j = 0; j < Cntx.ModelSource.ViewManager.ObjectViews.Count; j++)
                                {

                                    AlfaObjectViewDef objView = Cntx.ModelSource.ViewManager.ObjectViews[j];
                                    if (!string.IsNullOrEmpty(objView.ClassName))
                                    {
                                        if (!classesNames.Contains(objView.ClassName))
                                            classesNames.Add(objView.ClassName);
                                    }
                                }
                            }
                            // Only views of type GraphicView count.
                            if (sType == "GraphicView")
                            {
                                //check if a class in the list is a view
                                for (int j = 0; j < Cntx.ModelSource.ViewManager.Views.Count; j++)
                                {

                                    AlfaViewDef viewDef = Cntx.ModelSource.ViewManager.Views[j];
                                    if (viewDef.Type == AlfaViewDef.Types.GraphicView)
                                    {
                                        if (!string.IsNullOrEmpty(viewDef.ClassName))
                                        {
                                            if (!classesNames.Contains(viewDef.ClassName))
                                                classesNames.Add(viewDef.ClassName);
                                        }
                                    }
                                }
                            }
                            if (sType == "Wizard")
                            {
                                for (int j = 0; j < Cntx.ModelSource.ViewManager.Wizards.Count; j++)
                                {
                                    AlfaWizardDef viewDef = Cntx.ModelSource.ViewManager.Wizards[j];

                                    if (!string.IsNullOrEmpty(viewDef.ClassName))
                                    {
                                        if (!classesNames.Contains(viewDef.ClassName))
                                            classesNames.Add(viewDef.ClassName);
                                    }
                                }
                            }
                            if (sType == "Editor")
                            {
                                //check if a class in the list is a view
                                for (int j = 0; j < Cntx.ModelSource.ViewManager.CustomEditors.Count; j++)
                                {
                                    AlfaViewDef viewDef = Cntx.ModelSource.ViewManager.CustomEditors[j];

                                    if (!string.IsNullOrEmpty(viewDef.ClassName))
                                    {
                                        if (!classesNames.Contains(viewDef.ClassName))
                                            classesNames.Add(viewDef.ClassName);
                                    }
                                }
                            }
                            ds.Sort();
                        }
                    }
                }
                // Resolves each collected name to a class; names whose class is not found are
                // dropped.
                AlfaStrArray classesCaptions = new AlfaStrArray();
                for (int i = 0; i < classesNames.Count; i++)
                {
                    string schemaName = "";
                    // Splits a possibly schema-qualified name so that only the short class name is
                    // used for the lookup.
                    string shortClassName = AlfaClass.ParseClassName(classesNames[i], ref schemaName);
                    AlfaClass classDef = Cntx.ModelSource.FindClassByName(shortClassName);
                    if (classDef != null)
                    {
                        // A blank row is added once, just before the first class row, so an empty
                        // class list has no blank row.
                        if (ds.Count == 0)
                        {
                            ds.AddEmptyRow();
                            ds.SetValue(ds.Count - 1, "Name", "");
                        }
                        // Deduplication compares the translated caption against the captions
                        // already added.
                        string sClassName = classDef.Name;
                        if (!string.IsNullOrEmpty(classDef.Caption))
                        {
                            sClassName = classDef.Caption;
                        }
                        sClassName = Tr.TranslateMM(sClassName);
                        if (!classesCaptions.Contains(sClassName))
                        {
                            ds.AddEmptyRow();
                            ds.SetValue(ds.Count - 1, "Name", sClassName);
                            classesCaptions.Add(sClassName);
                        }
                    }
                }
                // Sorted after all rows are added; the stored "Class" value is then selected.
                ds.Sort();
                string selectedClass = Cntx.GetStrValue(aView.ContextReference, "Class");
                ds.Select(selectedClass, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Sets the Tag of the view's first data-set presentation object to "Y". Errors are
        /// rethrown to the caller instead of going to the view's error state.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnButtonClick(AlfaView aView, AlfaControl aCtrl)
        {
            try
            {
                AlfaPresentationObject presObj = aView.GetFirstDataSetPresentationObject();
                presObj.Tag = "Y";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
