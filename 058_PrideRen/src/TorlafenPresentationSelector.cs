using QuanoLix;
using QuanoLix.TorlafenAuthorization;
using TorlafenCore;
using TorlafenCore.TorlafenSchema;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen
{
  public class TorlafenPresentationSelector : TorlafenPresentationObject
  {
    public const string CLASS_VAR = ":START_CLASS";

    protected System.Collections.Hashtable classHash = new System.Collections.Hashtable();
    protected TorlafenView searchView;
    protected string curClass = "";
    protected QuanoLix.TorlafenStrArray classCaptions = new QuanoLix.TorlafenStrArray();
    protected Dictionary<int, TorlafenRefArray> _dtselectedObjects = new Dictionary<int, TorlafenRefArray>();
    public TorlafenPresentationSelector(TorlafenView aView, TorlafenControl aControl)
    {
      view = aView;
      control = aControl;
      parent = aControl;
      ms = aView.ModelSource;
      control.PresentationObject = this;
      id = aControl.Id + "_PO";
      objDef = new QuanoLix.TorlafenPresentationDef();
      objDef.Name = "PresentationObject";
      objDef.HasToolBar = false;
      selectorInfo = aView.SelectorInfo;
      TorlafenIntArray selectableClassIds = GetSelectableClassIds();

      // Groups the incoming selection by class id. When no selectable class resolves, the id list
      // is empty, so every item is kept.
      selectorInfo.Selection.DoForEach(item => {
        int classId = item.ClassId;
        if (selectableClassIds.Count == 0 || selectableClassIds.Contains(classId))
        {
          if (!_dtselectedObjects.ContainsKey(classId))
          {
            _dtselectedObjects.Add(classId, new TorlafenRefArray());
          }
          _dtselectedObjects[classId].Add(item);
        }
      });
    }

    public override void Dispose()
    {
      base.Dispose();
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
      TorlafenViewDef viewDef = null;
      // Restored run-time settings take precedence over the class stored in the view context. The
      // start class from the selector info is the last fallback.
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
      if (selectorInfo.SelectorDef.ViewDef != null) {
        viewDef = selectorInfo.SelectorDef.ViewDef;
      } else {
        if (selectorInfo.SelectorDef.ClassEntries.Count == 0)
          return;
        else
        {
          TorlafenSelectorClassEntry entry = null;
          if (!String.IsNullOrEmpty(curClass))
            entry = selectorInfo.SelectorDef.ClassEntries.FindByClassName(curClass);
          // An unknown or empty class name falls back to the first class entry.
          if (entry == null)
          {
            entry = selectorInfo.SelectorDef.ClassEntries[0];
            curClass = entry.ClassName;
          }
          if (entry.ViewDef == null)
            return;
          viewDef = entry.ViewDef;
          // The view name is overwritten with its Guid on the shared entry definition itself, not
          // on a copy.
          viewDef.Name = viewDef.Guid;
          curClass = entry.ClassName;
          addMyObjects = entry.AddMyObjectsTab;
        }
      }

      if (viewDef == null)
        return;
      // The resolved class is written back so that the selected index, drag classes and context
      // value all agree.
      SelectorInfo.StartClass = curClass;

      // create searchView
      string id = viewDef.RunTimeIdStr;
      if (addMyObjects)
        viewDef = AddMyObjects(viewDef);
      searchView = new TorlafenView(ms, viewDef, id);
      searchView.ViewType = QuanoLix.TorlafenViewType.AUX;
      searchView.Globals = searchView.Globals.CreateNext("Selector");
      searchView.SelectorInfo = this.view.SelectorInfo;
      searchView.SetBaseReference(view.BaseReference);
      searchView.ShowDeveloperInfo = false;
      searchView.ContextArgs = view.ContextArgs;
      // Activators must be set between the two init phases, so that controls created during
      // initialisation point at the owning view before initialisation completes.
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
      // Stores the class in the view context, where the next rescan reads it when no run-time
      // settings are restored.
      this.view.PutCntxValue(CLASS_VAR, new TorlafenStrValue(curClass));
    }

    private QuanoLix.TorlafenViewDef AddMyObjects(QuanoLix.TorlafenViewDef aViewDef)
    {
      // A "My Objects" tab is only added when the current class has default class settings;
      // otherwise the definition comes back unchanged.
      if (this.ms.ViewManager.GetDefaultClassSettings(curClass) == null)
        return aViewDef;
      try
      {
        // копируем аViewDef, чтобы не портить настоящее определение
        QuanoLix.TorlafenViewDef viewDef = new QuanoLix.TorlafenViewDef();
        // Works on a copy, so the shared definition stays unchanged while controls are moved into
        // a tab and the height is raised.
        viewDef.Set(aViewDef);
        // создаем контрол новых объектов
        QuanoLix.TorlafenControlDef myObjAdminCtrlDef = new QuanoLix.TorlafenControlDef();
        myObjAdminCtrlDef.RefreshOnSubmit = true;
        myObjAdminCtrlDef.Type = "Page";
        myObjAdminCtrlDef.Name = "RecentPage_Runtime";
        myObjAdminCtrlDef.Caption = Tr.Translate("My Objects");
        QuanoLix.TorlafenControlDef myObjDSCtrlDef = new QuanoLix.TorlafenControlDef();
        myObjDSCtrlDef.Name = "dsRecent";
        myObjDSCtrlDef.Type = "Presentation";
        myObjDSCtrlDef.SubType = "DataSet";
        myObjDSCtrlDef.Dock = "Fill";
        myObjDSCtrlDef.TabIndex = 1;
        myObjDSCtrlDef.RefreshOnSubmit = true;
        myObjDSCtrlDef.Methods.Add(new QuanoLix.TorlafenMethod("OnGetRecentObjectsDataSet", "OnGetPresentationData"));
        myObjAdminCtrlDef.Controls.Add(myObjDSCtrlDef);
        // вставляем созданный контрол куда-нибудь
        int newHeight = viewDef.Height;
        QuanoLix.TorlafenControlDef myObjTab = null;
        // A view whose first control is not a tab gets all its top-level controls wrapped in a new
        // tab page. This costs 40 extra units of height: a 300-high view becomes 340.
        if (viewDef.Controls[0].Type != "Tab")
        {
          newHeight += 40;
          QuanoLix.TorlafenControlDef mainTab = new QuanoLix.TorlafenControlDef();
          mainTab.Type = "Tab";
          mainTab.Name = "Base_Tab";
          QuanoLix.TorlafenControlDef mainPage = new QuanoLix.TorlafenControlDef();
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
        // A view that already held a tab plus other top-level controls fails this test and gets no
        // "My Objects" page, though the height is still written back.
        if (viewDef.Controls.Count == 1 && viewDef.Controls[0].Type == "Tab")
        {
          myObjTab = viewDef.Controls[0];
          if (myObjTab.Controls.FindByName(myObjAdminCtrlDef.Name) != null)
            return aViewDef; // уже вставляли
          myObjTab.Controls.Add(myObjAdminCtrlDef);
          // The height is at least the page's own height plus 40 for the tab strip.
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
    private void SetExplorerPreviewFlag()
    {
      PresentationObjectArray po = new PresentationObjectArray();
      searchView.GetChildObjects(po);
      for (int i = 0; i < po.Count; i++)
      {
        // Only explorer presentations inside the search view get a preview.
        if (po[i] is TorlafenPresentationExplorer)
          ((TorlafenPresentationExplorer)po[i]).HasPreview = true;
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

    public QuanoLix.TorlafenStrArray GetSelectableClasses()
    {
      QuanoLix.TorlafenStrArray classes = new QuanoLix.TorlafenStrArray();
      if (selectorInfo == null)
        return classes;
      for (int i = 0; i < selectorInfo.SelectableClasses.Count; i++)
      {
        string className = selectorInfo.SelectableClasses[i];
        string tmp = "";
        // Any stereotype part is parsed off only to look the class up; the full name, including
        // the stereotype, is what gets returned.
        string className1 = TorlafenClass.ParseClassName(className, ref tmp);
        if (ms.FindClassByName(className1) != null)
          classes.Add(className);
      }
      return classes;
    }

    public TorlafenIntArray GetSelectableClassIds()
    {
      TorlafenIntArray ids = new TorlafenIntArray();
      if (selectorInfo == null)
        return ids;
      for (int i = 0; i < selectorInfo.SelectableClasses.Count; i++)
      {
        string className = selectorInfo.SelectableClasses[i];
        string tmp = "";
        string className1 = TorlafenClass.ParseClassName(className, ref tmp);
        TorlafenClass c = ms.FindClassByName(className1);

        if (c != null)
          ids.Add(c.Id);
      }
      return ids;
    }

    public QuanoLix.TorlafenStrArray GetClassNames()
    {
      QuanoLix.TorlafenStrArray classNames = new QuanoLix.TorlafenStrArray();
      if (selectorInfo == null || selectorInfo.SelectorDef == null)
        return classNames;
      for (int i = 0; i < selectorInfo.SelectorDef.ClassEntries.Count; i++)
        classNames.Add(selectorInfo.SelectorDef.ClassEntries[i].ClassName);
      return classNames;
    }

    public QuanoLix.TorlafenStrArray GetClassesForComboBox()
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
        className = TorlafenClass.ParseClassName(className, ref strStereo);
        string caption = className;
        TorlafenClass cl = ms.FindClassByName(className);
        if (cl != null)
        {
          if (String.IsNullOrEmpty(strStereo))
            caption = Tr.TranslateMM(cl.Caption);
          else
          {
            TorlafenStereotype stereo = cl.Stereotypes.Find(strStereo);
            if (stereo != null)
              caption = Tr.TranslateMM(stereo.Caption);
            else
              caption = Tr.TranslateMM(cl.Caption);
          }
        }

        classCaptions.Add(caption);
        // The captions serve as keys, so two entries with the same translated caption keep only
        // the later entry. When Sortable is set, caption order is no longer entry order.
        classHash[caption] = classEntry;
      }

      if (selectorInfo.SelectorDef.Sortable)
        classCaptions.Sort();

      return classCaptions;
    }

    public int SelectedIndex
    {
      get
      {
        if (selectorInfo == null || selectorInfo.SelectorDef == null)
          return -1;
        // Finds the entry for the current class and returns the position of its caption in the
        // possibly sorted caption list. The result is -1 when the combo box list has not been
        // built or the class is absent.
        System.Collections.IDictionaryEnumerator enumerator = classHash.GetEnumerator();
        while (enumerator.MoveNext())
        {
          if (((TorlafenSelectorClassEntry)enumerator.Value).ClassName.Equals(curClass))
            return classCaptions.IndexOf((string)enumerator.Key);
        }
        return -1;
      }
    }

    public TorlafenView SearchView
    {
      get { return searchView; }
      set { searchView = value; }
    }

    public string CurrentClass
    {
      get { return curClass; }
      set { curClass = value; }
    }

    public void SetClass(string aClassCaption)
    {
      if (selectorInfo == null || selectorInfo.SelectorDef == null)
        return;
      // The old search view is disposed before any early return below, so an unknown caption
      // leaves the selector without a search view.
      if (searchView != null)
      {
        searchView.Dispose();
        searchView = null;
      }
      if (selectorInfo.SelectorDef.ClassEntries.Count == 0)
        return;
      // Only captions produced by the last GetClassesForComboBox call can be found here.
      TorlafenSelectorClassEntry entry = (TorlafenSelectorClassEntry)classHash[aClassCaption];
      if (entry == null)
        return;
      curClass = entry.ClassName;
      selectorInfo.StartClass = curClass;
      // A failure to update the context is logged and does not stop the new search view from being
      // built.
      try
      {
        view.PutCntxValue(CLASS_VAR, new TorlafenStrValue(curClass));
        view.UpdateContextInstance();
      }
      catch (Exception e)
      {
        LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
      }

      TorlafenViewDef viewDef = null;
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


      // Unlike in RescanObject, the id here is prefixed with this object's id, and the base
      // reference and context args are not copied.
      searchView = new TorlafenView(ms, viewDef, id + viewDef.RunTimeIdStr);
      searchView.ViewType = QuanoLix.TorlafenViewType.AUX;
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

    private void SetActivator(TorlafenView aView)
    {
      aView.Activator = view;
      TorlafenControlArray cntrls = aView.GetAllControls();
      for (int i = 0; i < cntrls.Count; i++)
      {
        cntrls[i].Activator = view;
        if (cntrls[i].PresentationObject != null)
          cntrls[i].PresentationObject.Activator = view;
      }
    }
    private void SetDragClasses()
    {
      if (searchView == null)
        return;
      
      // Every presentation object in the search view accepts the same drag classes, namely the
      // selectable classes that exist in the model.
      var classesToAdd = GetSelectableClasses();

      QuanoLix.TorlafenControlArray controls = searchView.GetAllControls();
      for (int i = 0; i < controls.Count; i++)
      {
        if (controls[i].PresentationObject != null)
          controls[i].PresentationObject.DragClasses.Set(classesToAdd);
      }
    }

    #region selection

    /// <summary>
    /// Replaces the whole selection for one class id and leaves the other classes' selections
    /// untouched. The class comes from the first selected object, or from the current class when
    /// nothing is selected. With an empty selection and no current class the key becomes -1, and an
    /// empty array is still stored under it.
    /// </summary>
    public override void SetSelection(TorlafenRefArray aSel)
    {
      int curClassId = GetCurClassID(aSel);
      if (_dtselectedObjects.ContainsKey(curClassId))
      {
        _dtselectedObjects.Remove(curClassId);
      }
      
      _dtselectedObjects.Add(curClassId, aSel);
      
      // The shared selector info is rebuilt from every class's stored selection after each change,
      // not just the one that was replaced.
      view.SelectorInfo.Selection = GetSelection();
    }

    public override TorlafenRefArray GetSelection()
    {
      TorlafenRefArray result = new TorlafenRefArray();
      _dtselectedObjects.DoForEach(item =>
      {
        // A class id that the model source cannot resolve is dropped from the result but stays in
        // the dictionary.
        if (ms.FindClassById(item.Key) != null)
        {
          result.AddRange(item.Value);
        }
      });
      return result;
    }

    private int GetCurClassID(TorlafenRefArray aSel)
    {
      //если выбраны объекты, то возвращаем класс первого
      if (aSel.Any())
        return aSel[0].ClassId;
      
      //если не выбраны объекты, то возвращаем текущий класс
      string strStereo = string.Empty;
      string className = TorlafenClass.ParseClassName(curClass, ref strStereo);
      
      TorlafenClass cl = ms.FindClassByName(className);
      return cl != null ? cl.Id : -1;
    }
   #endregion
  }
}
