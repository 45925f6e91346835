using System;

using TorlafenCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Property-grid editor that lets the designer pick a source kind, then an item of that kind.
    /// The pick is stored as a link string on the current member.
    /// </summary>
    [TorlafenClass("EditorHandler")]
    public class PropGridControlSourceEditorHandler : TorlafenExecutable 
    {
        protected TorlafenModelSource ms;
        protected TorlafenPresentationPropertyGrid grid;
        protected TorlafenObjDescriptor descriptor;    
        private bool bEnabledBF = false;
        
        public PropGridControlSourceEditorHandler() : base()
        {
        }    

        /// <summary>
        /// Caches the model source, the grid that opened the editor and the descriptor owning the
        /// edited property. Every later handler uses these fields, so a failure here leaves them
        /// null and later calls fail into their own error state.
        /// </summary>
        [TorlafenMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(ITorlafenView aView)
        {
            try
            {
                ms = Cntx.ModelSource;                
                grid = aView.Activator as TorlafenPresentationPropertyGrid;
                descriptor = ((TorlafenObjPropDescriptor)grid.CurrentMember).Owner as TorlafenObjDescriptor; 
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ignore);
            }            
        }        

        [TorlafenMethod("EditorHandler", "OnGetControlData")]
        public void OnGetSourceTypes(ITorlafenView aView, ITorlafenControl aCtrl)        
        {
            try
            {
                // The result is discarded.
                GetViewDef();
                aCtrl.DataSet = Cntx.CreateDataSet("Name", "");

                TorlafenDataSetRow rowBF = aCtrl.DataSet.AddRow(Tr.Translate("Business Functions/Explorers"));
                rowBF.Tag = "PO";
                TorlafenDataSetRow rowRep = aCtrl.DataSet.AddRow(Tr.Translate("Configured Reports"));
                rowRep.Tag = "Report";
                TorlafenDataSetRow rowView = aCtrl.DataSet.AddRow(Tr.Translate("Page Views"));
                rowView.Tag = "View";
                TorlafenDataSetRow rowWorkbench = null;
                if (UseWorkbenches())
                {
                    rowWorkbench = aCtrl.DataSet.AddRow(Tr.Translate("Workbenches"));
                    rowWorkbench.Tag = "WB";
                }
                aCtrl.DataSet.TranslateMMStrings("Name");

                // Read as string with "as", so a non-string value becomes null and is then treated
                // like an empty value.
                string value = grid.CurrentEditedValue as string;
                // bEnabledBF is set here and read later by GetAllPOs. The source types must
                // therefore be filled before the object list, or non-developers see the same list
                // as developers.
                if (ms.ExpandManager.IsDeveloper)
                {
                    bEnabledBF = true;
                }
                else
                {
                    rowBF.IsSelectable = false;
                }
                // An empty value has no link to parse, so a default kind is chosen and the rest is
                // skipped. Developers start on business functions and everyone else on configured
                // reports.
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

                // In expand mode the source kind follows the owner of the edited view. A screen
                // owned by an object cockpit or a report cannot pick business functions, and a
                // report-owned screen starts on reports. Rows changed here can still be reselected
                // by the switch below.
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
                // ParseViewLink takes the value by ref, so after this call value holds what the
                // parser leaves of the link. Any code below that needs the stored link as the grid
                // holds it must read it before this line.
                TorlafenViewType vt = TorlafenObjectDef.ParseViewLink(ref value);                
                switch (vt)
                { 
                    case TorlafenViewType.Undefined: rowBF.IsSelected = true; break;
                    case TorlafenViewType.View: rowView.IsSelected = true; break;
                    case TorlafenViewType.Report: rowRep.IsSelected = true; break;
                    // rowWorkbench is null unless UseWorkbenches() is true, so the guard must stay
                    // even though the link parsed as a workbench.
                    case TorlafenViewType.Workbench: if (UseWorkbenches()) rowWorkbench.IsSelected = true; break;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ignore);
            }
        }

        /// <summary>
        /// Fills the item list for the kind chosen in the "rdbType" control. The list stays empty
        /// when that control is missing or nothing is selected.
        /// </summary>
        [TorlafenMethod("EditorHandler", "OnGetControlData")]
        public void OnGetSourceObjects(ITorlafenView aView, ITorlafenControl aCtrl)
        {
            try
            {
                aCtrl.DataSet = Cntx.CreateDataSet("Name", "");
                ITorlafenControl cmt = aView.FindControl("rdbType");
                if (cmt == null)
                    return;
                // A direct cast, unlike OnGetSourceTypes, so a non-string value throws and is
                // reported through ErrorState.
                string value = (string)grid.CurrentEditedValue;
                if (string.IsNullOrWhiteSpace(value))
                    value = "";

                TorlafenDataSet ds = cmt.DataSet;
                if (ds.SelectedIndexes.Count == 0)
                    return;

                // Only the first selected row counts; its Tag is one of the fixed codes set in
                // OnGetSourceTypes ("PO", "View", "Report", "WB"), so a new source kind needs a
                // matching tag there and a branch here.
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
                aView.ErrorState.Set(ex, AppError.Ignore);
            }
        }
        /// <summary>
        /// Returns the object view of the cockpit that owns the edited view, or null when the view
        /// has no cockpit owner.
        /// </summary>
        private TorlafenObjectViewDef GetObjectViewDef()
        {
            TorlafenObjectViewDef res = null;
            TorlafenViewDef vd = GetViewDef();
            if (vd != null)
            {
                if (vd.OwnerTag is TorlafenObjectCockpitDef)
                {                   
                    TorlafenObjectCockpitDef cp = (vd.OwnerTag as TorlafenObjectCockpitDef);
                    res = ms.ViewManager.GetObjectViewDef(cp.ObjectView);
                }
            }
            return res;
        }

        /// <summary>
        /// Null whenever the edited property does not belong to a view control. All the context
        /// checks then fall back to their unfiltered or "no" answers.
        /// </summary>
        private TorlafenViewDef GetViewDef()
        { 
            if (descriptor is TorlafenViewControlDescriptor)
            {
                return (descriptor as  TorlafenViewControlDescriptor).ViewDef;
            }
            return null;
        }

        private bool IsGuidePage()
        {
            TorlafenViewDef vd = GetViewDef();
            if (vd != null)
            {
                return vd.IsGuidePageView;
            }
            return false;
        }

        private bool IsCockpit()
        {
            TorlafenViewDef vd = GetViewDef();
            if (vd != null)
            {
                if (vd.OwnerTag is TorlafenObjectCockpitDef)
                {
                    return true ; 
                }
            }
            return false;
        }
        
        private TorlafenReport GetReport()
        {
            TorlafenReport res = null; 
            TorlafenViewDef vd = GetViewDef();
            if (vd != null)
            {
                if (vd.OwnerTag is TorlafenReport)
                {
                    res = (vd.OwnerTag as TorlafenReport);                   
                }
            }
            return res;
        }

        /// <summary>
        /// Workbenches are offered only on guide pages and cockpit screens.
        /// </summary>
        private bool UseWorkbenches()
        {
            return IsGuidePage() || IsCockpit();
        }

        /// <summary>
        /// Non-developers see only the entry whose name equals the current value, so they keep an
        /// existing link without being able to pick another. Names are matched case-sensitively
        /// with Equals.
        /// </summary>
        private void GetAllPOs(TorlafenDataSet ds, string aValue)
        {
            TorlafenViewManager mgr = ms.ViewManager;
            for (int i = 0; i < mgr.Presentations.Count; i++)
            {
                TorlafenPresentationDef pODef = mgr.Presentations[i];
                if (bEnabledBF || pODef.Name.Equals(aValue))
                { 
                   TorlafenDataSetRow row = ds.AddEmptyRow();
                   row.Values[0].Set(pODef.Name);
                   row.Tag = pODef;
                   if (pODef.Name.Equals(aValue))
                   {
                       row.IsSelected = true;
                   }
                }
            }
            // Presentation objects local to the edited view are appended after the global ones. A
            // name present in both lists gives two rows, and both can be marked selected.
            TorlafenViewDef vd = GetViewDef();
            if (vd != null)
            {
                for (int i = 0; i < vd.PresentationObjects .Count; i++)
                {
                    TorlafenPresentationDef pODef = vd.PresentationObjects[i];
                    if (bEnabledBF || pODef.Name.Equals(aValue))
                    {
                        TorlafenDataSetRow row = ds.AddEmptyRow();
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
        /// In a cockpit the list is limited to graphic views named by object entries of every
        /// object view of the same class. Workspace entries are searched one level deep. Without a
        /// cockpit, all views are listed.
        /// </summary>
        private void GetAllViews(TorlafenDataSet ds, string aValue)
        {
            TorlafenViewManager mgr = ms.ViewManager;
            string sClassName = "";
            TorlafenObjectViewDef od = GetObjectViewDef();
            if (od != null)
            {
                sClassName = od.ClassName;
                TorlafenStrArray names = new TorlafenStrArray();
                for (int i = 0; i < mgr.ObjectViews.Count; i++)
                {
                    if (mgr.ObjectViews[i].ClassName.Equals(sClassName))
                    {
                        TorlafenObjectViewDef oViewDef = mgr.ObjectViews[i];
                        for (int j = 0; j < oViewDef.Entries.Count; j++)
                        {
                            TorlafenViewEntry entry = oViewDef.Entries[j];
                            if (entry.Type == TorlafenViewEntry.Types.Object)
                            {                               
                                // Adjoin is used so a name reached through several entries is
                                // listed once.
                                names.Adjoin(entry.Name);
                            }
                            else
                            if (entry.Type == TorlafenViewEntry.Types.WorkSpace)
                            {
                                TorlafenWorkSpaceDef wsDef = mgr.GetWorkSpaceDef(entry.Name);
                                if (wsDef != null)
                                {
                                    for (int k = 0; k < wsDef.Entries.Count; k++)
                                    {
                                        if (wsDef.Entries[k].Type == TorlafenViewEntry.Types.Object)
                                        {
                                            names.Adjoin(wsDef.Entries[k].Name);
                                        }                                         
                                    }
                                }
                            }
                            
                        }
                    }
                }
                names.Sort();
                for (int i=0;i<names.Count; i++)
                { 
                    TorlafenViewDef vDef = mgr.GetGraphicViewDef(names[i]);
                    if (vDef != null)
                    {
                        TorlafenDataSetRow row = ds.AddEmptyRow();
                        if (!string.IsNullOrWhiteSpace(vDef.Caption))
                        {
                            row.Values[0].Set(vDef.Name + " - " + vDef.Caption);
                        }
                        else
                        {
                            row.Values[0].Set(vDef.Name);
                        }
                        row.Tag = vDef;
                        // The stored value is a link, so it is compared against a link built from
                        // the name rather than against the raw name.
                        if (TorlafenObjectDef.CreateViewLink(TorlafenViewType.View, vDef.Name).Equals(aValue))
                        {
                            row.IsSelected = true;
                        }
                    }
                }
                return;
            }
            
            for (int i = 0; i < mgr.Views.Count; i++)
            {
                TorlafenViewDef vDef = mgr.Views[i];
                TorlafenDataSetRow row = ds.AddEmptyRow();
                if (!string.IsNullOrWhiteSpace(vDef.Caption))
                {
                    row.Values[0].Set(vDef.Name + " - " + vDef.Caption);
                }
                else
                {
                    row.Values[0].Set(vDef.Name);                    
                }
                row.Tag = vDef;
                if (TorlafenObjectDef.CreateViewLink(TorlafenViewType.View, vDef.Name).Equals(aValue))
                {
                    row.IsSelected = true;
                }
            }
             
        }

        /// <summary>
        /// Reports that run offline are never listed. Outside a cockpit the class filter is empty
        /// and every other report is shown.
        /// </summary>
        private void GetAllReports(TorlafenDataSet ds, string aValue)
        {
            string sClassName = ""; 
            TorlafenObjectViewDef od = GetObjectViewDef();
            if (od != null)
            {
                sClassName = od.ClassName;               
            }
            
            for (int i = 0; i < ms.ReportManager.Reports.Count; i++)
            {
                TorlafenReport rep = ms.ReportManager.Reports[i];
                if (rep.ExecuteOffline)
                   continue;
                // Reports with no base classes count as matching any class. Otherwise a report
                // matches when the class derives from one of its base classes or when its
                // ApplyToClass is the class itself.
                bool bIsEmptyClassFilter = string.IsNullOrEmpty(sClassName);
                if (!bIsEmptyClassFilter)
                {
                    bIsEmptyClassFilter = (rep.BaseClasses.Count==0);
                }
                if (bIsEmptyClassFilter || HasBaseClass(rep.BaseClasses, sClassName) || rep.ApplyToClass.Equals(sClassName))
                { 
                    TorlafenDataSetRow row = ds.AddEmptyRow();
                    if (!string.IsNullOrWhiteSpace(rep.Caption))
                    {
                        row.Values[0].Set(rep.Name + " - " + rep.Caption);
                    }
                    else
                    {
                        row.Values[0].Set(rep.Name);
                    }
                    row.Tag = rep;
                    if (TorlafenObjectDef.CreateViewLink(TorlafenViewType.Report, rep.Name).Equals(aValue))
                    {
                        row.IsSelected = true;
                    }
                }
            }
        }

        private void GetAllWorkbenches(TorlafenDataSet ds, string aValue)
        {
            for (int i = 0; i < ms.DataWorkbenchManager.DataWorkbenches.Count; i++)
            {
                TorlafenCore.DataWorkbench.DataWorkbenchDef DWDef = ms.DataWorkbenchManager.DataWorkbenches[i];
                {
                    TorlafenDataSetRow row = ds.AddEmptyRow();
                    if (!string.IsNullOrWhiteSpace(DWDef.Caption))
                    {
                        row.Values[0].Set(DWDef.Name + " - " + DWDef.Caption);
                    }
                    else
                    {
                        row.Values[0].Set(DWDef.Name);
                    }
                    row.Tag = DWDef;
                    if (TorlafenObjectDef.CreateViewLink(TorlafenViewType.Workbench, DWDef.Name).Equals(aValue))
                    {
                        row.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the class name is not found in the model, so such a class only
        /// matches through ApplyToClass.
        /// </summary>
        private bool HasBaseClass(TorlafenStrArray aClassNames, string aClassName)
        {
            TorlafenClass cls = ms.FindClassByName(aClassName);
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
        /// Writes the value only when the dialog is confirmed. With no selected item the property
        /// is left unchanged, not cleared.
        /// </summary>
        [TorlafenMethod("EditorHandler", "OnExitView")]
        public void OnExitView(ITorlafenView aView, bool bRes)
        {
            if (bRes)
            {
                try
                {
                    TorlafenDataSet ad = (aView.FindControl("cmbObjects") as TorlafenControl).DataSet;
                    if (TorlafenDataSet.IsNullOrEmpty(ad) || ad.SelectedIndexes.Count == 0)
                        return;
                    object objDef = ad.Rows[ad.SelectedIndexes[0]].Tag;
                    string value = "";
                    // The link format follows the Tag type set by the list builders. Business
                    // functions are stored as the bare name, with no view-link prefix, which
                    // ParseViewLink reads back as Undefined.
                    if (objDef is TorlafenViewDef)
                    {
                        value = TorlafenObjectDef.CreateViewLink(TorlafenViewType.View, (objDef as TorlafenViewDef).Name);
                    }
                    else
                      if (objDef is TorlafenPresentationDef)
                    {
                        value = (objDef as TorlafenPresentationDef).Name;
                    }
                    else
                      if (objDef is TorlafenCore.TorlafenReport)
                    {
                        value = TorlafenObjectDef.CreateViewLink(TorlafenViewType.Report, (objDef as TorlafenCore.TorlafenReport).Name);
                    }
                    else
                      if (objDef is TorlafenCore.DataWorkbench.DataWorkbenchDef)
                    {
                        value = TorlafenObjectDef.CreateViewLink(TorlafenViewType.Workbench, (objDef as TorlafenCore.DataWorkbench.DataWorkbenchDef).Name);
                    }

                    // An unknown Tag type leaves value empty, and the empty string is still
                    // written.
                    grid.CurrentMember.SetValue(descriptor, value);
                }
                catch (Exception ex)
                {
                    aView.ErrorState.Set(ex, AppError.Ignore);
                }
            }            
        }
    }    
}
