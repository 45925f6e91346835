/*
 * Edits a property-grid string that points a control at a source: a business function or explorer
 * name, a page view, a configured report or a data workbench. OnEnterView must run first, because
 * it stores the model source, the grid and the descriptor that owns the edited member, and every
 * other method reads them. OnGetSourceTypes fills the list of source types and preselects one from
 * the current value and the user's mode. OnGetSourceObjects fills the objects of the chosen type.
 * OnExitView turns the selected object back into a string and writes it into the grid member.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Each public handler is registered through an AlfaMethod attribute and reports any exception
    /// to the view as a warning instead of letting it escape.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class PropGridControlSourceEditorHandler : AlfaExecutable 
    {
        /// <summary>
        /// Set in OnEnterView; reached for the view, report and workbench managers and for class
        /// lookup.
        /// </summary>
        protected AlfaModelSource ms;
        /// <summary>
        /// The property grid that opened this editor; it supplies the value being edited and the
        /// member that receives the new one.
        /// </summary>
        protected AlfaPresentationPropertyGrid grid;
        /// <summary>
        /// Owner of the edited member; GetViewDef and OnExitView depend on it.
        /// </summary>
        protected AlfaObjDescriptor descriptor;    
        /// <summary>
        /// Set to true only for developers in OnGetSourceTypes and never set back, so it stays true
        /// for the rest of this handler's life; GetAllPOs reads it.
        /// </summary>
        private bool bEnabledBF = false;
        
        public PropGridControlSourceEditorHandler() : base()
        {
        }    

        /// <summary>
        /// If the activator is not a property grid, grid is null and the next line throws; the
        /// exception is shown as a warning, and ms has already been set by then.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                ms = Cntx.ModelSource;                
                grid = aView.Activator as AlfaPresentationPropertyGrid;
                descriptor = ((AlfaObjPropDescriptor)grid.CurrentMember).Owner as AlfaObjDescriptor; 
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Warning);
            }            
        }        

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetSourceTypes(IAlfaView aView, IAlfaControl aCtrl)        
        {
            try
            {
                // Returns the view definition or null and has no side effect here.
                GetViewDef();
                // A one-column dataset; each row's Tag holds the key that OnGetSourceObjects
                // checks.
                aCtrl.DataSet = Cntx.CreateDataSet("Name", "");

                AlfaDataSetRow rowBF = aCtrl.DataSet.AddRow(Tr.Translate("Business Functions/Explorers"));
                rowBF.Tag = "PO";
                AlfaDataSetRow rowRep = aCtrl.DataSet.AddRow(Tr.Translate("Configured Reports"));
                rowRep.Tag = "Report";
                AlfaDataSetRow rowView = aCtrl.DataSet.AddRow(Tr.Translate("Page Views"));
                rowView.Tag = "View";
                AlfaDataSetRow rowWorkbench = null;
                // The workbench row exists only for guide pages and cockpits; otherwise
                // rowWorkbench stays null, so every later use is guarded by UseWorkbenches again.
                if (UseWorkbenches())
                {
                    rowWorkbench = aCtrl.DataSet.AddRow(Tr.Translate("Workbenches"));
                    rowWorkbench.Tag = "WB";
                }
                aCtrl.DataSet.TranslateMMStrings("Name");

                // A value that is not a string becomes null here and is handled like an empty
                // value.
                string value = grid.CurrentEditedValue as string;
                // Non-developers cannot pick the business function row, and GetAllPOs will list
                // only entries that match the current value.
                if (ms.ExpandManager.IsDeveloper)
                {
                    bEnabledBF = true;
                }
                else
                {
                    rowBF.IsSelectable = false;
                }
                // With no current value there is nothing to parse: developers start on business
                // functions and everyone else on reports, and the method returns before the
                // expand-mode rules.
                if (string.IsNullOrWhiteSpace(value))
                {
                    if (ms.ExpandManager.IsDeveloper)
                    {
                        rowBF.IsSelected = true;                         
                    }
                    else
                    {
                        rowRep.IsSelected = true;                        
                        rowBF.IsSelectable = false;
                    }
                    return;
                }

                // In expand mode, a view owned by a cockpit that has an object view locks out
                // business functions. A view owned by a report locks them out too, opens page
                // views and preselects reports.
                if (ms.ExpandManager.IsExpand)
                {
                    if (GetObjectViewDef() != null)
                    {
                        rowBF.IsSelectable = false;
                        rowBF.IsSelected = false;
                    }
                    if (GetReport() != null)
                    {
                        rowBF.IsSelectable = false;
                        rowView.IsSelectable = true;
                        rowRep.IsSelected = true;
                    }
                    if (UseWorkbenches())
                    {
                        rowWorkbench.IsSelectable = true;
                    }
                }
                // ParseViewLink takes the value by reference and returns its link type; the switch
                // then adds a selection to any made above without clearing them.
                AlfaViewType vt = AlfaObjectDef.ParseViewLink(ref value);                
                switch (vt)
                { 
                    // None means a plain name with no link prefix, which is how OnExitView stores
                    // presentation names.
                    case AlfaViewType.None: rowBF.IsSelected = true; break;
                    case AlfaViewType.GraphicView: rowView.IsSelected = true; break;
                    case AlfaViewType.Report: rowRep.IsSelected = true; break;
                    // A workbench link on a view that is neither a guide page nor a cockpit
                    // selects no row.
                    case AlfaViewType.DataWorkbench: if (UseWorkbenches()) rowWorkbench.IsSelected = true; break;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Warning);
            }
        }

        /// <summary>
        /// Shares the OnGetControlData registration with OnGetSourceTypes and fills the object list
        /// from the type chosen in the rdbType control.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetSourceObjects(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.DataSet = Cntx.CreateDataSet("Name", "");
                IAlfaControl cmt = aView.FindControl("rdbType");
                // If the type control is missing or nothing is selected in it, the object list
                // stays empty.
                if (cmt == null)
                    return;
                // A direct cast, so a value that is not a string throws and becomes a warning;
                // null is turned into "" so the Equals checks in the fillers do not compare
                // against null.
                string value = (string)grid.CurrentEditedValue;
                if (string.IsNullOrWhiteSpace(value))
                    value = "";

                AlfaDataSet ds = cmt.DataSet;
                if (ds.SelectedIndexes.Count == 0)
                    return;

                // Only the first selected type row counts, and a tag not listed below leaves the
                // list empty.
                string sT = ds.Rows[ds.SelectedIndexes[0]].Tag.ToString();
                if (sT == "PO")
                {
                    GetAllPOs(aCtrl.DataSet, value);
                }
                else
                 if (sT == "View")
                {
                    GetAllViews(aCtrl.DataSet, value);
                }
                else 
                if (sT == "Report")
                {
                    GetAllReports(aCtrl.DataSet, value);
                }
                else
                if (sT == "WB")
                {
                    GetAllWorkbenches(aCtrl.DataSet, value);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Warning);
            }
        }
        /// <summary>
        /// Gives the object view of the cockpit that owns the edited view, or null for any other
        /// owner or when there is no view.
        /// </summary>
        private AlfaObjectViewDef GetObjectViewDef()
        {
            AlfaObjectViewDef res = null;
            AlfaViewDef vd = GetViewDef();
            if (vd != null)
            {
                if (vd.OwnerTag is AlfaObjectCockpitDef)
                {                   
                    AlfaObjectCockpitDef cp = (vd.OwnerTag as AlfaObjectCockpitDef);
                    res = ms.ViewManager.GetObjectViewDef(cp.ObjectView);
                }
            }
            return res;
        }

        /// <summary>
        /// Null when the descriptor is null or is not a view control descriptor, and every helper
        /// below then takes its "no view" branch.
        /// </summary>
        private AlfaViewDef GetViewDef()
        { 
            if (descriptor is AlfaViewControlDescriptor)
            {
                return (descriptor as  AlfaViewControlDescriptor).ViewDef;
            }
            return null;
        }

        /// <summary>
        /// False when there is no view definition.
        /// </summary>
        private bool IsGuidePage()
        {
            AlfaViewDef vd = GetViewDef();
            if (vd != null)
            {
                return vd.IsGuidePageView;
            }
            return false;
        }

        /// <summary>
        /// A view counts as a cockpit when its owner is an AlfaObjectCockpitDef.
        /// </summary>
        private bool IsCockpit()
        {
            AlfaViewDef vd = GetViewDef();
            if (vd != null)
            {
                if (vd.OwnerTag is AlfaObjectCockpitDef)
                {
                    return true ; 
                }
            }
            return false;
        }
        
        /// <summary>
        /// The report that owns the edited view, or null.
        /// </summary>
        private AlfaReport GetReport()
        {
            AlfaReport res = null; 
            AlfaViewDef vd = GetViewDef();
            if (vd != null)
            {
                if (vd.OwnerTag is AlfaReport)
                {
                    res = (vd.OwnerTag as AlfaReport);                   
                }
            }
            return res;
        }

        /// <summary>
        /// Decides whether the workbench type is offered and whether a workbench link can be
        /// preselected.
        /// </summary>
        private bool UseWorkbenches()
        {
            return IsGuidePage() || IsCockpit();
        }

        /// <summary>
        /// Lists the global presentations first and then those of the edited view. Unless
        /// bEnabledBF is set, only entries whose name equals the current value are added, so a
        /// non-developer sees at most the current one. A name found in both lists gives two rows,
        /// and both are selected.
        /// </summary>
        private void GetAllPOs(AlfaDataSet ds, string aValue)
        {
            AlfaViewManager mgr = ms.ViewManager;
            for (int i = 0; i < mgr.Presentations.Count; i++)
            {
                AlfaPresentationDef pODef = mgr.Presentations[i];
                if (bEnabledBF || pODef.Name.Equals(aValue))
                { 
                   AlfaDataSetRow row = ds.AddEmptyRow();
                   row.Values[0].Set(pODef.Name);
                   row.Tag = pODef;
                   if (pODef.Name.Equals(aValue))
                   {
                       row.IsSelected = true;
                   }
                }
            }
            // View-local presentations exist only when the descriptor belongs to a view control.
            AlfaViewDef vd = GetViewDef();
            if (vd != null)
            {
                for (int i = 0; i < vd.PresentationObjects .Count; i++)
                {
                    AlfaPresentationDef pODef = vd.PresentationObjects[i];
                    if (bEnabledBF || pODef.Name.Equals(aValue))
                    {
                        AlfaDataSetRow row = ds.AddEmptyRow();
                        row.Values[0].Set(pODef.Name);
                        row.Tag = pODef;
                        if (pODef.Name.Equals(aValue))
                        {
                            row.IsSelected = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// On a cockpit, only graphic views reachable from object views of the cockpit's class are
        /// offered; otherwise every view the manager knows is listed.
        /// </summary>
        private void GetAllViews(AlfaDataSet ds, string aValue)
        {
            AlfaViewManager mgr = ms.ViewManager;
            string sClassName = "";
            AlfaObjectViewDef od = GetObjectViewDef();
            if (od != null)
            {
                sClassName = od.ClassName;
                AlfaStrArray names = new AlfaStrArray();
                // Gathers object entries directly from each matching object view, and also those
                // found one level down inside any workspace that the object view references.
                for (int i = 0; i < mgr.ObjectViews.Count; i++)
                {
                    if (mgr.ObjectViews[i].ClassName.Equals(sClassName))
                    {
                        AlfaObjectViewDef oViewDef = mgr.ObjectViews[i];
                        for (int j = 0; j < oViewDef.Entries.Count; j++)
                        {
                            AlfaViewEntry entry = oViewDef.Entries[j];
                            if (entry.Type == AlfaViewEntry.Types.Object)
                            {                               
                                names.Adjoin(entry.Name);
                            }
                            else
                            if (entry.Type == AlfaViewEntry.Types.Workspace)
                            {
                                AlfaWorkSpaceDef wsDef = mgr.GetWorkSpaceDef(entry.Name);
                                if (wsDef != null)
                                {
                                    for (int k = 0; k < wsDef.Entries.Count; k++)
                                    {
                                        if (wsDef.Entries[k].Type == AlfaViewEntry.Types.Object)
                                        {
                                            names.Adjoin(wsDef.Entries[k].Name);
                                        }                                         
                                    }
                                }
                            }
                            
                        }
                    }
                }
                // Sorted names give a stable alphabetical list; names with no graphic view
                // definition are skipped below.
                names.Sort();
                for (int i=0;i<names.Count; i++)
                { 
                    AlfaViewDef vDef = mgr.GetGraphicViewDef(names[i]);
                    if (vDef != null)
                    {
                        AlfaDataSetRow row = ds.AddEmptyRow();
                        if (!string.IsNullOrWhiteSpace(vDef.Caption))
                        {
                            // For example, a view named Orders with the caption Open orders
                            // appears as "Orders - Open orders".
                            row.Values[0].Set(vDef.Name + " - " + vDef.Caption);
                        }
                        else
                        {
                            row.Values[0].Set(vDef.Name);
                        }
                        row.Tag = vDef;
                        // The current value is a view link, so each name is wrapped the same way
                        // before it is compared.
                        if (AlfaObjectDef.CreateViewLink(AlfaViewType.GraphicView, vDef.Name).Equals(aValue))
                        {
                            row.IsSelected = true;
                        }
                    }
                }
                // The cockpit branch ends here even when it found no names, so the full list is
                // never shown for a cockpit.
                return;
            }
            
            for (int i = 0; i < mgr.Views.Count; i++)
            {
                AlfaViewDef vDef = mgr.Views[i];
                AlfaDataSetRow row = ds.AddEmptyRow();
                if (!string.IsNullOrWhiteSpace(vDef.Caption))
                {
                    row.Values[0].Set(vDef.Name + " - " + vDef.Caption);
                }
                else
                {
                    row.Values[0].Set(vDef.Name);                    
                }
                row.Tag = vDef;
                if (AlfaObjectDef.CreateViewLink(AlfaViewType.GraphicView, vDef.Name).Equals(aValue))
                {
                    row.IsSelected = true;
                }
            }
             
        }

        /// <summary>
        /// Reports that run offline are never offered. With a cockpit class, a report also has to
        /// pass the class filter; without one, every other report is listed.
        /// </summary>
        private void GetAllReports(AlfaDataSet ds, string aValue)
        {
            string sClassName = ""; 
            AlfaObjectViewDef od = GetObjectViewDef();
            if (od != null)
            {
                sClassName = od.ClassName;               
            }
            
            for (int i = 0; i < ms.ReportManager.Reports.Count; i++)
            {
                AlfaReport rep = ms.ReportManager.Reports[i];
                if (rep.ExecuteOffline)
                   continue;
                // A report with no base classes counts as unfiltered and is always shown.
                // Otherwise it needs a base class that HasBaseClass accepts for the cockpit class,
                // or an ApplyToClass equal to that class.
                bool bIsEmptyClassFilter = string.IsNullOrEmpty(sClassName);
                if (!bIsEmptyClassFilter)
                {
                    bIsEmptyClassFilter = (rep.BaseClasses.Count==0);
                }
                if (bIsEmptyClassFilter || HasBaseClass(rep.BaseClasses, sClassName) || rep.ApplyToClass.Equals(sClassName))
                { 
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    if (!string.IsNullOrWhiteSpace(rep.Caption))
                    {
                        row.Values[0].Set(rep.Name + " - " + rep.Caption);
                    }
                    else
                    {
                        row.Values[0].Set(rep.Name);
                    }
                    row.Tag = rep;
                    if (AlfaObjectDef.CreateViewLink(AlfaViewType.Report, rep.Name).Equals(aValue))
                    {
                        row.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Lists every workbench without filtering and selects the one whose link equals the
        /// current value.
        /// </summary>
        private void GetAllWorkbenches(AlfaDataSet ds, string aValue)
        {
            for (int i = 0; i < ms.DataWorkbenchManager.DataWorkbenches.Count; i++)
            {
                AlfaCore.DataWorkbench.DataWorkbenchDef DWDef = ms.DataWorkbenchManager.DataWorkbenches[i];
                {
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    if (!string.IsNullOrWhiteSpace(DWDef.Caption))
                    {
                        row.Values[0].Set(DWDef.Name + " - " + DWDef.Caption);
                    }
                    else
                    {
                        row.Values[0].Set(DWDef.Name);
                    }
                    row.Tag = DWDef;
                    if (AlfaObjectDef.CreateViewLink(AlfaViewType.DataWorkbench, DWDef.Name).Equals(aValue))
                    {
                        row.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// False when the class name is unknown to the model source; otherwise true as soon as
        /// HasParent accepts any one of the given names.
        /// </summary>
        private bool HasBaseClass(AlfaStrArray aClassNames, string aClassName)
        {
            AlfaClass cls = ms.FindClassByName(aClassName);
            if (cls == null)
            {
                return false;
            }
            for (int i = 0; i < aClassNames.Count; i++)
            { 
                if(cls.HasParent(aClassNames[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes nothing when the dialog is not confirmed or nothing is selected, so the old value
        /// stays as it was.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes)
            {
                try
                {
                    // If the cmbObjects control is missing, the "as" cast yields null and the
                    // property access throws, which is reported as a warning.
                    AlfaDataSet ad = (aView.FindControl("cmbObjects") as AlfaControl).DataSet;
                    if (AlfaDataSet.IsNullOrEmpty(ad) || ad.SelectedIndexes.Count == 0)
                        return;
                    // The row Tag carries the definition object placed there by the list fillers,
                    // and its type decides how the string is built.
                    object objDef = ad.Rows[ad.SelectedIndexes[0]].Tag;
                    string value = "";
                    if (objDef is AlfaViewDef)
                    {
                        value = AlfaObjectDef.CreateViewLink(AlfaViewType.GraphicView, (objDef as AlfaViewDef).Name);
                    }
                    else
                      if (objDef is AlfaPresentationDef)
                    {
                        // Presentation names are stored as they are, with no link wrapper, and
                        // OnGetSourceTypes reads them back as link type None.
                        value = (objDef as AlfaPresentationDef).Name;
                    }
                    else
                      if (objDef is AlfaCore.AlfaReport)
                    {
                        value = AlfaObjectDef.CreateViewLink(AlfaViewType.Report, (objDef as AlfaCore.AlfaReport).Name);
                    }
                    else
                      if (objDef is AlfaCore.DataWorkbench.DataWorkbenchDef)
                    {
                        value = AlfaObjectDef.CreateViewLink(AlfaViewType.DataWorkbench, (objDef as AlfaCore.DataWorkbench.DataWorkbenchDef).Name);
                    }

                    // A tag of any other type falls through and writes an empty string.
                    grid.CurrentMember.SetValue(descriptor, value);
                }
                catch (Exception ex)
                {
                    aView.ErrorState.Set(ex, AppError.Warning);
                }
            }            
        }
    }    
}
