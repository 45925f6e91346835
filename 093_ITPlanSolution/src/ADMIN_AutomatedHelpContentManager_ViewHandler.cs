/*
 * Supplies the list controls of a help-content administration view: a list of content types, a
 * list of classes that content of the chosen types applies to, and a delete handler that flags the
 * view's first presentation object. The type list comes from dicTypes, which maps translated
 * captions to internal type keys. The view context field "Types" stores the chosen captions,
 * separated either by line breaks or by commas. OnGetClass reads the same field and turns each
 * caption back into a type key through dicTypes. It then gathers class names from the model's
 * reports, views, wizards, editors and data workbenches and lists their translated captions. Since
 * only LoadTypes fills dicTypes and only OnGetTypes calls it, OnGetClass resolves types only after
 * OnGetTypes has run on the same instance.
 */
using System;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using ObdaLix;
using PrideRen;
using MibeNor;
using Newtonsoft.Json;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ADMIN_AutomatedHelpContentManager_ViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Maps each translated caption to an internal type key. The captions are what the view
        /// shows and stores, and the values choose the branch taken in OnGetClass.
        /// </summary>
        private Dictionary<string, string> dicTypes = new Dictionary<string, string>();
        /// <summary>
        /// Types chosen in the view, rebuilt from the context on every OnGetTypes call.
        /// </summary>
        private AlfaStrArray selectedTypes = new AlfaStrArray();
		 
      public ADMIN_AutomatedHelpContentManager_ViewHandler() { }

      /// <summary>
      /// Clears the map before refilling it, so repeated calls don't hit Add's duplicate-key
      /// exception. Add would still throw if two translated captions came out identical.
      /// </summary>
      private void LoadTypes()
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
            AlfaDataSet ds = new AlfaDataSet("Name");
            // Only the keys, which are the translated captions, become rows; the internal type
            // keys never reach the control.
            Dictionary<string, string>.Enumerator e = dicTypes.GetEnumerator();
            while (e.MoveNext())
            {
               ds.AddEmptyRow();
               ds.SetValue(ds.Count - 1, "Name", e.Current.Key);
            }
            AlfaReference cu = Cntx.GetCurrentUser().Reference;
            // The stored value is the list of selected captions. A value holding both separators
            // is split only on line breaks, so "A,B\r\nC" gives the two items "A,B" and "C".
            string selectedTypesString = Cntx.GetStrValue(aView.ContextReference, "Types", false);
            //some are separated by comma, other in new line
            if (selectedTypesString.Contains("\r\n"))
            {
               selectedTypes = new AlfaStrArray(selectedTypesString, "\r\n");
            }
            else
            {
               selectedTypes = new AlfaStrArray(selectedTypesString, ",");
            }
            // Clears any selection first, then selects each stored caption by matching it against
            // the row captions.
            ds.SelectAll(false);
            for (int i = 0; i < selectedTypes.Count; i++)
            {
               ds.Select(selectedTypes[i], true);
            }
            aCtrl.DataSet = ds;
         }
         catch (Exception exc)
         {
            aView.ErrorState.Set(exc, AppError.Error);
         }
      }

      [AlfaMethod("ViewHandler", "OnGetControlData")]
      public void OnGetClass(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            AlfaDataSet ds = new AlfaDataSet("Name", "Name");
            // Raw class names collected across all selected types; the Contains checks keep each
            // distinct string once.
            AlfaStrArray addedClasses = new AlfaStrArray();

            //get from the selected types
            string selTypesString = Cntx.GetStrValue(aView.ContextReference, "Types", false);
            //some are separated by comma, other in new line
            AlfaStrArray selTypes = new AlfaStrArray(selTypesString, selTypesString.Contains("\r\n") ? "\r\n" : ",");
            if (selTypes != null)
            {
               for (int type = 0; type < selTypes.Count; type++)
               {
                  string reportType = "";
                  // A caption that is not in dicTypes leaves reportType null, so that caption is
                  // skipped. Mapped types with no branch below, such as Profile, GuidePage and
                  // GuideView, add no classes.
                  dicTypes.TryGetValue(selTypes[type], out reportType);
                  if (!string.IsNullOrEmpty(reportType))
                  {
                     if (reportType == "Report")
                     {
                        // On an empty report list the reports are read from the database first,
                        // then added on this same call.
                        if (Cntx.ModelSource.ReportManager.Reports.Count == 0)
                        {
                           // The loop below reads Count again, so reports loaded here are included
                           // in this same call.
                           Cntx.ModelSource.ReportManager.ReadFromDatabase();
                        }
                        {
                           for (int i = 0; i < Cntx.ModelSource.ReportManager.Reports.Count; i++)
                           {
                              AlfaReport report = Cntx.ModelSource.ReportManager.Reports[i];
                              if (!string.IsNullOrEmpty(report.ApplyToClass) && !addedClasses.Contains(report.ApplyToClass))
                              {
                                 addedClasses.Add(report.ApplyToClass);
                              }
                           }
                        }
                     }
                     if (reportType == "Cockpit")
                     {
                        // Cockpit classes come from the cockpits nested in every object view, not
                        // from the object views' own class names.
                        for (int i = 0; i < Cntx.ModelSource.ViewManager.ObjectViews.Count; i++)
                        {
                           var view = Cntx.ModelSource.ViewManager.ObjectViews[i];
                           for (int j = 0; j < view.Cockpits.Count; j++)
                           {
                              var cockpit = view.Cockpits[j];
                              if (!string.IsNullOrEmpty(cockpit.ClassName) && !addedClasses.Contains(cockpit.ClassName))
                              {
                                 addedClasses.Add(cockpit.ClassName);
                              }
                           }
                        }
                     }
                     if (reportType == "ObjectView")
                     {
                        for (int i = 0; i < Cntx.ModelSource.ViewManager.ObjectViews.Count; i++)
                        {
                           AlfaObjectViewDef view = Cntx.ModelSource.ViewManager.ObjectViews[i];
                           if (!string.IsNullOrEmpty(view.ClassName) && !addedClasses.Contains(view.ClassName))
                           {
                              addedClasses.Add(view.ClassName);
                           }
                        }
                     }
                     if (reportType == "GraphicView")
                     {
                        for (int i = 0; i < Cntx.ModelSource.ViewManager.Views.Count; i++)
                        {
                           AlfaViewDef view = Cntx.ModelSource.ViewManager.Views[i];
                           // Only entries of the graphic view type count; other entries in Views
                           // are ignored.
                           if (view.Type == AlfaViewDef.Types.GraphicView)
                           {
                              if (!string.IsNullOrEmpty(view.ClassName) && !addedClasses.Contains(view.ClassName))
                              {
                                 addedClasses.Add(view.ClassName);
                              }
                           }
                        }
                     }
                     if (reportType == "Wizard")
                     {
                        for (int i = 0; i < Cntx.ModelSource.ViewManager.Wizards.Count; i++)
                        {
                           AlfaWizardDef view = Cntx.ModelSource.ViewManager.Wizards[i];
                           if (!string.IsNullOrEmpty(view.ClassName) && !addedClasses.Contains(view.ClassName))
                           {
                              addedClasses.Add(view.ClassName);
                           }
                        }
                     }
                     if (reportType == "Editor")
                     {
                        for (int i = 0; i < Cntx.ModelSource.ViewManager.CustomEditors.Count; i++)
                        {
                           AlfaViewDef view = Cntx.ModelSource.ViewManager.CustomEditors[i];
                           if (!string.IsNullOrEmpty(view.ClassName) && !addedClasses.Contains(view.ClassName))
                           {
                              addedClasses.Add(view.ClassName);
                           }
                        }
                     }
                     if (reportType == "DataWorkbench")
                     {
                        // If DataWorkbenchManager is null, the ?. yields a null count, the
                        // comparison is false and the loop does not run.
                        for (int i = 0; i < Cntx.ModelSource.DataWorkbenchManager?.DataWorkbenches.Count; i++)
                        {
                           DataWorkbenchDef dataWorkbench = Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches[i];
                           if (!string.IsNullOrEmpty(dataWorkbench.ClassName) && !addedClasses.Contains(dataWorkbench.ClassName))
                           {
                              addedClasses.Add(dataWorkbench.ClassName);
                           }
                        }
                     }
                     ds.Sort();
                  }
               }
            }

            // Second pass: several raw names can resolve to the same class or to the same
            // translated caption, so captions are deduplicated separately. For example, two
            // entries that parse to one class produce a single row.
            AlfaStrArray addedCaptions = new AlfaStrArray();
            for (int i = 0; i < addedClasses.Count; i++)
            {
               string viewName = "";
               // Only the returned class name is used; viewName is filled by the call but not read
               // afterwards. Names with no matching class in the model are dropped.
               string className = AlfaClass.ParseClassName(addedClasses[i], ref viewName);
               var alfaClass = Cntx.ModelSource.FindClassByName(className);
               if (alfaClass == null)
                  continue;
               // An empty row is added once, just before the first class that resolves, so the
               // list has a blank choice whenever it holds any class.
               if(ds.Count == 0)
               {
                  ds.AddEmptyRow();
                  ds.SetValue(ds.Count - 1, "Name", "");
               }

               // Uses the class caption when it is set, otherwise the class name, and then
               // translates the result.
               string newClassCaption = alfaClass.Name;
               if (!string.IsNullOrEmpty(alfaClass.Caption))
               {
                  newClassCaption = alfaClass.Caption;
               }
               newClassCaption = Tr.TranslateMM(newClassCaption);
               // Compared against the translated captions added so far.
               if (addedCaptions.Contains(newClassCaption))
                  continue;
               ds.AddEmptyRow();
               ds.SetValue(ds.Count - 1, "Name", newClassCaption);
               addedCaptions.Add(newClassCaption);
            }
            ds.Sort();
            // The stored "Class" value is matched against the translated captions in the rows.
            string currClass = Cntx.GetStrValue(aView.ContextReference, "Class", false);
            ds.Select(currClass, true);
            aCtrl.DataSet = ds;
         }
         catch (Exception exc)
         {
            aView.ErrorState.Set(exc, AppError.Error);
         }
      }

      /// <summary>
      /// Marks the view's first data-set presentation object by setting its Tag to "Y". Unlike the
      /// other handlers, this one passes any exception back to the caller instead of into the
      /// view's error state.
      /// </summary>
      [AlfaMethod("ViewHandler", "OnDelete")]
      public void OnButtonClick(AlfaView aView, AlfaControl aCtrl)
      {
         try
         {
            ((AlfaPresentationObject)aView.GetFirstDataSetPresentationObject()).Tag = "Y";
         }
         catch (Exception exc)
         {
            throw exc;
         }
      }
    }
}
