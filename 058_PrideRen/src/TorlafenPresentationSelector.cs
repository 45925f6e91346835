/*
 * Hosts a nested search view for one class entry of a selector definition and keeps the selected
 * objects grouped by class. The constructor seeds those groups from the view's existing selection,
 * filtered by the selectable class ids. RescanObject picks the current class from saved runtime
 * settings or the context variable, falling back to the start class or the first entry. It then
 * builds the search view, optionally adding a "My Objects" tab, and writes the class back into the
 * context. GetClassesForComboBox fills classHash and classCaptions, which SelectedIndex and
 * SetClass read. SetSelection replaces one class's group and publishes the merged selection to the
 * owning view.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen
{
  public class AlfaPresentationSelector : AlfaPresentationObject
  {
    /// <summary>
    /// Context variable key for the current class name in the owning view; RescanObject reads and
    /// writes it, and SetClass writes it.
    /// </summary>
    public const string CLASS_VAR = ":START_CLASS";

    /// <summary>
    /// Maps a combo caption to its AlfaSelectorClassEntry; only GetClassesForComboBox fills it, so
    /// SelectedIndex and SetClass see an empty map until it runs, and two entries with equal
    /// captions keep only the later one.
    /// </summary>
    protected System.Collections.Hashtable classHash = new System.Collections.Hashtable();
    protected AlfaView searchView;
    protected string curClass = "";
    /// <summary>
    /// Captions in combo order, sorted when the definition is Sortable; SelectedIndex returns
    /// positions in this list.
    /// </summary>
    protected QuanoLix.AlfaStrArray classCaptions = new QuanoLix.AlfaStrArray();
    /// <summary>
    /// Selected references keyed by class id, so a selection made in one class survives switching
    /// to another.
    /// </summary>
    protected Dictionary<int, AlfaRefArray> _dtselectedObjects = new Dictionary<int, AlfaRefArray>();
    public AlfaPresentationSelector(AlfaView aView, AlfaControl aControl)
    {
      view = aView;
      control = aControl;
      parent = aControl;
      ms = aView.ModelSource;
      control.PresentationObject = this;
      id = aControl.Id + "_PO";
      objDef = new QuanoLix.AlfaPresentationDef();
      objDef.Name = "PresentationObject";
      objDef.HasToolBar = false;
      selectorInfo = aView.SelectorInfo;
      // An empty id list means no filter, so every existing selected item is kept.
      AlfaIntArray selectableClassIds = GetSelectableClassIds();

      // Example: existing items of classes 5, 5 and 7 with selectable ids {5} give one group under
      // 5 holding two references; the class 7 item is dropped.
      selectorInfo.Selection.DoForEach(item => {
        int classId = item.ClassId;
        if (selectableClassIds.Count == 0 || selectableClassIds.Contains(classId))
        {
          if (!_dtselectedObjects.ContainsKey(classId))
          {
            _dtselectedObjects.Add(classId, new AlfaRefArray());
          }
          _dtselectedObjects[classId].Add(item);
        }
      });
    }

    public override void Dispose()
    {
      base.Dispose();
      // The search view is owned by this object, so it is disposed along with it.
      if (searchView != null)
      {
        searchView.Dispose();
        searchView = null;
      }
    }

    public System.Collections.Hashtable ClassHash
    {
      get
      {
        return classHash;
      }
    }

    public override void Init()
    {
      base.Init();
    }

    /// <summary>
    /// Passes the exit result to the search view and takes over its error state; with no search
    /// view the error state just stays cleared.
    /// </summary>
    public void OnExitMethod(bool bRes)
    {
      errorState.Clear();
      if (searchView != null)
      {
        searchView.OnExitMethod(bRes);
        errorState = searchView.ErrorState;
      }
    }

    public override void RescanObject()
    {
      if (selectorInfo == null)
        return;
      AlfaViewDef viewDef = null;
      // Saved runtime settings win over the context variable only when RestoreSettings is set and
      // the settings are selector settings.
      if (RestoreSettings && runTimeSettings != null && runTimeSettings.CoreSettings is SelectorRTSettings)
      {
        SelectorRTSettings rts = (SelectorRTSettings)runTimeSettings.CoreSettings;
        curClass = rts.ClassName;
      }
      else
      {
        curClass = view.GetCntxStrValue(CLASS_VAR);
        if (String.IsNullOrEmpty(curClass))
          curClass = selectorInfo.StartClass;
      }
      if (selectorInfo.SelectorDef == null)
        return;
      bool addMyObjects = false;
      // A view definition on the selector itself serves every class, so the class entry lookup and
      // the My Objects tab are skipped.
      if (selectorInfo.SelectorDef.ViewDef != null) {
        viewDef = selectorInfo.SelectorDef.ViewDef;
      } else {
        if (selectorInfo.SelectorDef.ClassEntries.Count == 0)
          return;
        else
        {
          AlfaSelectorClassEntry entry = null;
          if (!String.IsNullOrEmpty(curClass))
            entry = selectorInfo.SelectorDef.ClassEntries.FindByClassName(curClass);
          // An empty or unknown class name falls back to the first entry; for example, curClass
          // "Foo" with no matching entry becomes entries[0].ClassName.
          if (entry == null)
          {
            entry = selectorInfo.SelectorDef.ClassEntries[0];
            curClass = entry.ClassName;
          }
          if (entry.ViewDef == null)
            return;
          viewDef = entry.ViewDef;
          // The entry's definition object is renamed in place to its Guid.
          viewDef.Name = viewDef.Guid;
          curClass = entry.ClassName;
          addMyObjects = entry.AddMyObjectsTab;
        }
      }

      if (viewDef == null)
        return;
      // Storing the resolved class as StartClass lets the later read at the end of this method and
      // later rescans see the same choice.
      SelectorInfo.StartClass = curClass;

      // create searchView
      string id = viewDef.RunTimeIdStr;
      if (addMyObjects)
        viewDef = AddMyObjects(viewDef);
      searchView = new AlfaView(ms, viewDef, id);
      searchView.ViewType = QuanoLix.AlfaViewType.SelectorView;
      searchView.Globals = searchView.Globals.CreateNext("Selector");
      searchView.SelectorInfo = this.view.SelectorInfo;
      searchView.SetBaseReference(view.BaseReference);
      searchView.ShowDeveloperInfo = false;
      searchView.ContextArgs = view.ContextArgs;
      // Activators are set on the controls created by InitWithoutGetData before CompleteInit runs;
      // the preview flag and drag classes are then applied to the finished child objects.
      searchView.InitWithoutGetData();
      SetActivator(searchView);
      searchView.CompleteInit();

      SetExplorerPreviewFlag();
      SetDragClasses();

      curClass = selectorInfo.StartClass;
      if (string.IsNullOrEmpty(curClass))
      {
        curClass = "";
      }
      // Writing the class back to the context lets a later rescan without saved settings start
      // from it.
      this.view.PutCntxValue(CLASS_VAR, new AlfaStrValue(curClass));
    }

    /// <summary>
    /// Returns a copy of the definition with an extra "My Objects" page whose dataset control gets
    /// its data through OnGetRecentObjectsDataSet. The original is returned unchanged when the
    /// class has no default settings, when the page is already there, or when an exception is
    /// logged.
    /// </summary>
    private QuanoLix.AlfaViewDef AddMyObjects(QuanoLix.AlfaViewDef aViewDef)
    {
      if (this.ms.ViewManager.GetDefaultClassSettings(curClass) == null)
        return aViewDef;
      try
      {
        // копируем аViewDef, чтобы не портить настоящее определение
        QuanoLix.AlfaViewDef viewDef = new QuanoLix.AlfaViewDef();
        viewDef.Set(aViewDef);
        // создаем контрол новых объектов
        QuanoLix.AlfaControlDef myObjAdminCtrlDef = new QuanoLix.AlfaControlDef();
        myObjAdminCtrlDef.RefreshOnSubmit = true;
        myObjAdminCtrlDef.Type = "Page";
        myObjAdminCtrlDef.Name = "RecentPage_Runtime";
        myObjAdminCtrlDef.Caption = Tr.Translate("My Objects");
        QuanoLix.AlfaControlDef myObjDSCtrlDef = new QuanoLix.AlfaControlDef();
        myObjDSCtrlDef.Name = "dsRecent";
        myObjDSCtrlDef.Type = "Presentation";
        myObjDSCtrlDef.SubType = "DataSet";
        myObjDSCtrlDef.Dock = "Fill";
        myObjDSCtrlDef.TabIndex = 1;
        myObjDSCtrlDef.RefreshOnSubmit = true;
        myObjDSCtrlDef.Methods.Add(new QuanoLix.AlfaMethod("OnGetRecentObjectsDataSet", "OnGetPresentationData"));
        myObjAdminCtrlDef.Controls.Add(myObjDSCtrlDef);
        // вставляем созданный контрол куда-нибудь
        int newHeight = viewDef.Height;
        QuanoLix.AlfaControlDef myObjTab = null;
        // When the first control is not a tab, all top-level controls move into a new Base_Page
        // inside Base_Tab, and the height grows by 40 for the tab header, e.g. 300 becomes 340.
        if (viewDef.Controls[0].Type != "Tab")
        {
          newHeight += 40;
          QuanoLix.AlfaControlDef mainTab = new QuanoLix.AlfaControlDef();
          mainTab.Type = "Tab";
          mainTab.Name = "Base_Tab";
          QuanoLix.AlfaControlDef mainPage = new QuanoLix.AlfaControlDef();
          mainPage.RefreshOnSubmit = true;
          mainPage.Type = "Page";
          mainPage.Name = "Base_Page";
          mainPage.Caption = Tr.Translate("Basic Data");
          mainTab.Controls.Add(mainPage);
          for (int i = 0; i < viewDef.Controls.Count; i++)
            mainPage.Controls.Add(viewDef.Controls[i]);
          viewDef.Controls.Clear();
          viewDef.Controls.Add(mainTab);
        }
        // If a Tab comes first but other top-level controls follow it, no page is added and the
        // copy keeps its height.
        if (viewDef.Controls.Count == 1 && viewDef.Controls[0].Type == "Tab")
        {
          myObjTab = viewDef.Controls[0];
          if (myObjTab.Controls.FindByName(myObjAdminCtrlDef.Name) != null)
            return aViewDef; // уже вставляли
          myObjTab.Controls.Add(myObjAdminCtrlDef);
          // The height is raised to at least the new page's height plus 40.
          newHeight = Math.Max(newHeight, myObjAdminCtrlDef.Height + 40);
        }
        viewDef.Height = newHeight;
        return viewDef;
      }
      catch (Exception e)
      {
        LogHelper.WriteDebug(LogSubjects.General, e.Message);
      }
      return aViewDef;
    }
    /// <summary>
    /// Turns on preview for each explorer presentation object inside the search view.
    /// </summary>
    private void SetExplorerPreviewFlag()
    {
      PresentationObjectArray po = new PresentationObjectArray();
      searchView.GetChildObjects(po);
      for (int i = 0; i < po.Count; i++)
      {
        if (po[i] is AlfaPresentationExplorer)
          ((AlfaPresentationExplorer)po[i]).HasPreview = true;
      }
    }

    public override void SaveRunTimeSettings()
    { // not used
    }

    public override PORunTimeSettings RunTimeSettings
    {
      get { return runTimeSettings; }
      set { runTimeSettings = value; }
    }

    /// <summary>
    /// Lists this object first, then the search view's objects; TraverseChildObjects yields the
    /// same order lazily.
    /// </summary>
    public override void GetChildObjects(PresentationObjectArray anArray)
    {
      anArray.Add(this);
      if (searchView != null)
        searchView.GetChildObjects(anArray);
    }

    public override IEnumerable<IPresentationObject> TraverseChildObjects()
    {
      yield return this;
      if (searchView != null)
        foreach (var child in searchView.TraverseChildObjects())
          yield return child;
    }

    /// <summary>
    /// Keeps the raw names, including any stereotype part, but only those whose parsed class name
    /// exists in the model.
    /// </summary>
    public QuanoLix.AlfaStrArray GetSelectableClasses()
    {
      QuanoLix.AlfaStrArray classes = new QuanoLix.AlfaStrArray();
      if (selectorInfo == null)
        return classes;
      for (int i = 0; i < selectorInfo.SelectableClasses.Count; i++)
      {
        string className = selectorInfo.SelectableClasses[i];
        string tmp = "";
        string className1 = AlfaClass.ParseClassName(className, ref tmp);
        if (ms.FindClassByName(className1) != null)
          classes.Add(className);
      }
      return classes;
    }

    /// <summary>
    /// Uses the same filter as GetSelectableClasses but returns class ids.
    /// </summary>
    public AlfaIntArray GetSelectableClassIds()
    {
      AlfaIntArray ids = new AlfaIntArray();
      if (selectorInfo == null)
        return ids;
      for (int i = 0; i < selectorInfo.SelectableClasses.Count; i++)
      {
        string className = selectorInfo.SelectableClasses[i];
        string tmp = "";
        string className1 = AlfaClass.ParseClassName(className, ref tmp);
        AlfaClass c = ms.FindClassByName(className1);

        if (c != null)
          ids.Add(c.Id);
      }
      return ids;
    }

    public QuanoLix.AlfaStrArray GetClassNames()
    {
      QuanoLix.AlfaStrArray classNames = new QuanoLix.AlfaStrArray();
      if (selectorInfo == null || selectorInfo.SelectorDef == null)
        return classNames;
      for (int i = 0; i < selectorInfo.SelectorDef.ClassEntries.Count; i++)
        classNames.Add(selectorInfo.SelectorDef.ClassEntries[i].ClassName);
      return classNames;
    }

    /// <summary>
    /// Rebuilds both classHash and classCaptions from entries flagged ShowInComboBox. A caption is
    /// the translated stereotype caption when the name carries a stereotype the class knows,
    /// otherwise the translated class caption, or the bare parsed name if the class is not in the
    /// model.
    /// </summary>
    public QuanoLix.AlfaStrArray GetClassesForComboBox()
    {
      classHash.Clear();
      classCaptions.Clear();
      if (selectorInfo == null || selectorInfo.SelectorDef == null)
        return classCaptions;
      for (int i = 0; i < selectorInfo.SelectorDef.ClassEntries.Count; i++)
      {
        var classEntry = selectorInfo.SelectorDef.ClassEntries[i];

        if (!classEntry.ShowInComboBox)
          continue;
          
        string className = classEntry.ClassName;
        string strStereo = "";
        className = AlfaClass.ParseClassName(className, ref strStereo);
        string caption = className;
        AlfaClass cl = ms.FindClassByName(className);
        if (cl != null)
        {
          if (String.IsNullOrEmpty(strStereo))
            caption = Tr.TranslateMM(cl.Caption);
          else
          {
            AlfaStereotype stereo = cl.Stereotypes.Find(strStereo);
            if (stereo != null)
              caption = Tr.TranslateMM(stereo.Caption);
            else
              caption = Tr.TranslateMM(cl.Caption);
          }
        }

        classCaptions.Add(caption);
        classHash[caption] = classEntry;
      }

      if (selectorInfo.SelectorDef.Sortable)
        classCaptions.Sort();

      return classCaptions;
    }

    /// <summary>
    /// Finds the entry whose class name equals curClass and returns the index of its caption in
    /// classCaptions; returns -1 when nothing matches or the combo list was never built.
    /// </summary>
    public int SelectedIndex
    {
      get
      {
        if (selectorInfo == null || selectorInfo.SelectorDef == null)
          return -1;
        System.Collections.IDictionaryEnumerator enumerator = classHash.GetEnumerator();
        while (enumerator.MoveNext())
        {
          if (((AlfaSelectorClassEntry)enumerator.Value).ClassName.Equals(curClass))
            return classCaptions.IndexOf((string)enumerator.Key);
        }
        return -1;
      }
    }

    public AlfaView SearchView
    {
      get { return searchView; }
      set { searchView = value; }
    }

    public string CurrentClass
    {
      get { return curClass; }
      set { curClass = value; }
    }

    /// <summary>
    /// Switches to the entry with the given caption. The old search view is disposed first, so it
    /// stays null when the caption is unknown or no view definition is found.
    /// </summary>
    public void SetClass(string aClassCaption)
    {
      if (selectorInfo == null || selectorInfo.SelectorDef == null)
        return;
      if (searchView != null)
      {
        searchView.Dispose();
        searchView = null;
      }
      if (selectorInfo.SelectorDef.ClassEntries.Count == 0)
        return;
      AlfaSelectorClassEntry entry = (AlfaSelectorClassEntry)classHash[aClassCaption];
      if (entry == null)
        return;
      curClass = entry.ClassName;
      selectorInfo.StartClass = curClass;
      try
      {
        // A failure while updating the context is logged, and the view is still rebuilt.
        view.PutCntxValue(CLASS_VAR, new AlfaStrValue(curClass));
        view.UpdateContextInstance();
      }
      catch (Exception e)
      {
        LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
      }

      AlfaViewDef viewDef = null;
      if (selectorInfo.SelectorDef.ViewDef != null)
      {
        viewDef = selectorInfo.SelectorDef.ViewDef;
      }
      else
      {
        viewDef = entry.ViewDef;
        if (viewDef != null)
          viewDef.Name = viewDef.Guid;
      }

      if (viewDef == null)
        return;
      if (entry.AddMyObjectsTab)
        viewDef = AddMyObjects(viewDef);


      // Here the runtime id is prefixed with this object's id.
      searchView = new AlfaView(ms, viewDef, id + viewDef.RunTimeIdStr);
      searchView.ViewType = QuanoLix.AlfaViewType.SelectorView;
      searchView.Globals = searchView.Globals.CreateNext("Selector");
      searchView.SelectorInfo = this.SelectorInfo;
      searchView.ShowDeveloperInfo = false;
      searchView.InitWithoutGetData();
      SetActivator(searchView);
      searchView.CompleteInit();
      SetExplorerPreviewFlag();
      curClass = selectorInfo.StartClass;
      if (string.IsNullOrEmpty(curClass))
      {
        curClass = "";
      }  
      SetDragClasses();
    }

    /// <summary>
    /// Makes the owning view the activator of the search view, of every control in it and of their
    /// presentation objects.
    /// </summary>
    private void SetActivator(AlfaView aView)
    {
      aView.Activator = view;
      AlfaControlArray cntrls = aView.GetAllControls();
      for (int i = 0; i < cntrls.Count; i++)
      {
        cntrls[i].Activator = view;
        if (cntrls[i].PresentationObject != null)
          cntrls[i].PresentationObject.Activator = view;
      }
    }
    /// <summary>
    /// Gives each presentation object in the search view the selectable class names as its drag
    /// classes.
    /// </summary>
    private void SetDragClasses()
    {
      if (searchView == null)
        return;
      
      var classesToAdd = GetSelectableClasses();

      AlfaControlArray controls = searchView.GetAllControls();
      for (int i = 0; i < controls.Count; i++)
      {
        if (controls[i].PresentationObject != null)
          controls[i].PresentationObject.DragClasses.Set(classesToAdd);
      }
    }

    #region selection

    /// <summary>
    /// Replaces the group for the selection's class, then publishes the merged selection. Example:
    /// groups {5:[a]} and SetSelection([b, c]) of class 7 give {5:[a], 7:[b, c]}, published as [a,
    /// b, c] in dictionary order.
    /// </summary>
    public override void SetSelection(AlfaRefArray aSel)
    {
      int curClassId = GetCurClassID(aSel);
      if (_dtselectedObjects.ContainsKey(curClassId))
      {
        _dtselectedObjects.Remove(curClassId);
      }
      
      _dtselectedObjects.Add(curClassId, aSel);
      
      view.SelectorInfo.Selection = GetSelection();
    }

    /// <summary>
    /// Merges all groups, skipping class ids the model does not know, such as -1 from
    /// GetCurClassID.
    /// </summary>
    public override AlfaRefArray GetSelection()
    {
      AlfaRefArray result = new AlfaRefArray();
      _dtselectedObjects.DoForEach(item =>
      {
        if (ms.FindClassById(item.Key) != null)
        {
          result.AddRange(item.Value);
        }
      });
      return result;
    }

    /// <summary>
    /// An empty selection is stored under the current class, so clearing the selection empties that
    /// class's group; returns -1 when the current class is not in the model.
    /// </summary>
    private int GetCurClassID(AlfaRefArray aSel)
    {
      //если выбраны объекты, то возвращаем класс первого
      if (aSel.Any())
        return aSel[0].ClassId;
      
      //если не выбраны объекты, то возвращаем текущий класс
      string strStereo = string.Empty;
      string className = AlfaClass.ParseClassName(curClass, ref strStereo);
      
      AlfaClass cl = ms.FindClassByName(className);
      return cl != null ? cl.Id : -1;
    }
   #endregion
  }
}
