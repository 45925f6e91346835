/*
 * Editor event handlers for model objects, tied to the host framework through AlfaMethod
 * attributes that route view, control-data, presentation-data, action and selector events to these
 * methods. DiagramViewItemEditorHandler keeps an icon definition and its value-icon dataset across
 * the calls of one editor. OnEnterView loads them, OnGetValueIcons rebuilds them when the icon
 * group or property changes, and OnExitView writes them back as text. The remaining handlers fill
 * combo and grid datasets from model metadata, keep the IndicatorTypes relation, round-trip
 * deployment rule content, and build read-only names for deployment elements and flows. Failures
 * are recorded on the view or object ErrorState instead of being rethrown.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{

  /// <summary>
  /// Handles the diagram view item editor, keeping propDef and dsVis between event calls so that
  /// unsaved grid edits survive until OnExitView.
  /// </summary>
  [AlfaClass("EditorHandler")]
  public class DiagramViewItemEditorHandler : AlfaExecutable
  {
    /// <summary>
    /// Value-icon dataset shown in the grid. It is set to null when the icon group or icon property
    /// is empty, which makes OnExitView clear the stored icons.
    /// </summary>
    private AlfaDataSet dsVis;
    /// <summary>
    /// Created once per handler. Its IconGroup and ObjectProperty values are compared with the
    /// instance values to decide whether the icon dataset must be rebuilt.
    /// </summary>
    private DiagramViewIconPropDef propDef = new DiagramViewIconPropDef();
    public DiagramViewItemEditorHandler()
    {
    }
    #region OnEnterView
    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        // propDef is filled from the stored instance before the dataset is requested from it.
        var viewInst = Cntx.GetInstance(aView.BaseReference);
        propDef.ReadFromInstance(Cntx, viewInst);
        // The stored ClassName may carry a version part, which GetItemAlfaClassName strips off
        // before the class is looked up.
        string itemClassName = GetItemAlfaClassName(aView.BaseReference);
        dsVis = propDef.GetValueIconsDataSet(Cntx, itemClassName);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnEnterView

    #region OnExitView
    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      // bRes false means the dialog was cancelled, so nothing is written and grid edits are
      // dropped.
      if (bRes)
      {
        try
        {
          // dsVis is null here only when OnGetValueIcons found an empty group or property, so the
          // saved icon list is emptied to match.
          if (dsVis != null)
          {
            propDef.SetValueIcons(dsVis);
          }
          else
          {
            propDef.ValueIcons.Clear();
          }

          AlfaReference baseRef = aView.BaseReference;
          // The icon definition is turned into text and stored in the instance's ValueIcons
          // property.
          string icons = propDef.GetValueIconsText();
          Cntx.PutValue(baseRef, "ValueIcons", icons);
        }
        catch (Exception e)
        {
          aView.ErrorState.Set(e, AppError.Error);
        }
      }
    }
    #endregion OnExitView

    #region OnGetValueIcons
    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetValueIcons(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Cleared first, so an early return or an exception leaves the grid with no dataset
        // instead of a stale one.
        anObject.DataSet = null;
        bool reload = false;

        string objProperty = Cntx.GetStrValue(anObject.BaseReference, "IconProperty");
        string propIconGr = Cntx.GetStrValue(anObject.BaseReference, "IconGroup");
        // Each value that differs from propDef is copied into it and sets reload. For example,
        // changing IconGroup from "A" to "B" rebuilds the dataset, while an unchanged pair reuses
        // dsVis and keeps the user's edits.
        if (propDef.IconGroup != propIconGr)
        {
          reload = true;
          propDef.IconGroup = propIconGr;
        }
        if (propDef.ObjectProperty != objProperty)
        {
          reload = true;
          propDef.ObjectProperty = objProperty;
        }

        // propDef already holds the empty value at this point, so a later call with a non-empty
        // value will differ from it and trigger a reload.
        if (propDef.IconGroup == "" || propDef.ObjectProperty == "")
        {
          dsVis = null;
          propDef.ValueIcons.Clear();
          return;
        }

        if (reload)
        {
          string itemClassName = GetItemAlfaClassName(anObject.BaseReference);
          dsVis = propDef.GetValueIconsDataSet(Cntx, itemClassName);
        }

        anObject.DataSet = dsVis;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnGetValueIcons


    #region OnGetIconGroups
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetIconGroups(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // Reads the NAME column of ALFA_GUIDEF, filtered below to rows of type IconGroupDef.
        AlfaSql sql = new AlfaSql("ALFA_GUIDEF", "NAME", "NAME");
        sql.Where = "TYPE ='IconGroupDef'";
        AlfaDataSet ds = Cntx.GetDataSet(sql);
        // An empty first row lets the user choose no icon group.
        ds.InsertRow(0);

        string iconGroup = Cntx.GetStrValue(aView.BaseReference, "IconGroup");
        // Marks the group currently stored on the instance as selected.
        ds.Select(iconGroup, true);
        aCtrl.DataSet = ds;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnGetIconGroups

    #region OnGetIconProperties
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetIconProperties(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // An empty dataset is assigned first, so the early returns for an unknown class or for no
        // usable property still leave the control with an empty list.
        aCtrl.DataSet = Cntx.CreateDataSet("", "");
        string selProperty = Cntx.GetStrValue(aView.BaseReference, "IconProperty");
        string alfaClassName = GetItemAlfaClassName(aView.BaseReference);

        AlfaClass clazz = Cntx.ModelSource.FindClassByName(alfaClassName);
        if (clazz == null) return;

        AlfaPropertyArray propList = new AlfaPropertyArray();
        for (int i = 0; i < clazz.GlobalProperties.Count; i++) {
          AlfaProperty prop = clazz.GlobalProperties[i];
          // Only enum properties whose enum name is found by the EnumManager are offered.
          if (prop.Type == AlfaValueType.Enum && prop.EnumInfo != "")
          {
            AlfaEnum Enum = Cntx.ModelSource.EnumManager.FindEnum(prop.EnumInfo);
            if (Enum != null)
            {
              propList.Add(prop);
            }
          }
        }

        if (propList.Count == 0) return;

        AlfaDataSet ds = Cntx.CreateDataSet("", "");
        ds.AddColumn("Name", AlfaValueType.Enum, false);
        for (int i = 0; i < propList.Count; i++)
        {
          AlfaProperty prop = propList[i];
          // The row value is the property name, and the caption shown is the translated property
          // caption.
          AlfaDataSetRow row = ds.AddRow(prop.Name);
          row[0].TranslatedDatum = Cntx.GetPropertyCaption(clazz, prop, true);
        }

        // Sorting before InsertRow(0) keeps the blank choice at the top of the list.
        ds.SortByColumn("Name");
        ds.InsertRow(0);
        ds.Select(selProperty, true);
        aCtrl.DataSet = ds;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnGetIconProperties

    #region  OnGetUserItems
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetUserItems(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // Lists the toolbox items and custom items whose sources appear among the images of this
        // class's node in the DiagramViewContainer diagram.
        string itemClassName = GetItemAlfaClassName(aView.BaseReference);

        string userItem = Cntx.GetStrValue(aView.BaseReference, "UserItem");

        AlfaDiagramManager diagramManager = Cntx.ModelSource.DiagramManager;
        AlfaDiagramDescription diagramDef = diagramManager.GetDiagramDef("DiagramViewContainer");
        if (diagramDef != null)
        {
          // Looks for the class's own node first, then falls back to its ancestors.
          AlfaNodeDescription nodeDef = diagramDef.Nodes.Find(itemClassName);
          if (nodeDef == null)
          {
            nodeDef = FindParentNodeDef(diagramDef, itemClassName);
          }
          if (nodeDef != null)
          {
            AlfaDataSet ds = Cntx.CreateDataSet();
            ds.AddColumn("Name", AlfaValueType.Enum, false);
            // Keyed by item source or qualified name, so each item gets a single row even when
            // several images share a source or custom items repeat.
            Hashtable processedClasses = new Hashtable();
            foreach (AlfaDiagramObjectImage oimage in nodeDef.Images)
            {
              string imgSrc = oimage.ItemSource;
              if (processedClasses[imgSrc] == null)
              {
                processedClasses[imgSrc] = imgSrc;
                // A missing toolbox item only skips its own row. The custom items for the same
                // source are still listed.
                AlfaDiagram tbItem = diagramManager.GetToolboxItem(imgSrc);
                if (tbItem != null)
                {
                  AlfaDataSetRow row = ds.AddEmptyRow();
                  row[0].Set(imgSrc);
                  row[0].TranslatedDatum = Tr.TranslateMM(tbItem.GetUICaption());
                }

                AlfaDiagramArray userItems = diagramManager.GetCustomItems(imgSrc);
                if (userItems != null)
                {
                  foreach (AlfaDiagram mcItem in userItems)
                  {
                    imgSrc = mcItem.GetQualifiedName();
                    if (processedClasses[imgSrc] == null)
                    {
                      processedClasses[imgSrc] = imgSrc;
                      AlfaDataSetRow row = ds.AddEmptyRow();
                      row[0].Set(imgSrc);
                      row[0].TranslatedDatum = Tr.TranslateMM(mcItem.GetUICaption());
                    }
                  }
                }
              }
            }
            // Unlike the other lists, no blank row is inserted here.
            ds.SortByColumn("Name");
            ds.Select(userItem, true);
            aCtrl.DataSet = ds;
          }
        }
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnGetUserItems

    #region OnGetNodeProperties
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetNodeProperties(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // The property name is taken from the control itself, so one handler can serve several
        // property combos.
        string iconProp = Cntx.GetStrValue(aView.BaseReference, aCtrl.PropertyName);
        string itemClassName = GetItemAlfaClassName(aView.BaseReference);

        aCtrl.DataSet = GetPropertiesDataSet(itemClassName, iconProp);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnGetNodeProperties

    #region OnGetIndicatorTypes
    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetIndicatorTypes(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Builds a two-level grid: each evaluation type row fills column 0 and is followed by its
        // indicator type rows in column 1.
        AlfaDataSet ds = Cntx.CreateDataSet("", "");
        ds.AddColumn("EvaluationType", AlfaValueType.Enum, false);
        ds.AddColumn("IndicatorType", AlfaValueType.Enum, false);
        ds.Info = new AlfaDataSetInfo();
        ds.Info.CreateColInfo(SolTr.Translate("Evaluation Type"), 0, 50, true);
        ds.Info.CreateColInfo(SolTr.Translate("Indicator Type"), 1, 50, true);


        AlfaRefArray indTypes = Cntx.GetRefArrayValue(anObject.BaseReference, "IndicatorTypes");
        // q holds the Name and EvaluationType of each related indicator type, sorted by Name.
        AlfaDataSet q = Cntx.GetDataSet(indTypes, "Name,EvaluationType", "Name");
        AlfaRefArray evTypes = q.GetColumnRefArray("EvaluationType");
        // Duplicates are removed so each evaluation type heads only one group.
        evTypes.RemoveDuplications();

        EvaluationManager man = new EvaluationManager(Cntx);
        EvaluationTypeArray evys = new EvaluationTypeArray();
        for (int i = 0; i < evTypes.Count; i++)
        {
          EvaluationType evt = man.GetEvaluationType(evTypes[i]);
          // Evaluation types that cannot be resolved are skipped, and their indicator types are
          // then not shown.
          if (evt != null)
          {
            evys.Add(evt);
          }
        }
        evys.Sort(new EvaluationTypeComparer());

        for (int i = 0; i < evys.Count; i++)
        {
          EvaluationType evt = evys[i];
          ds.AddEmptyRow(evt.Reference)[0].Set(evt.Name);
          // For example, X(E1), Y(E2) and Z(E1) give the rows E1, X, Z, E2, Y. Group rows carry
          // the evaluation type reference, and child rows carry the indicator type reference.
          for (int j = 0; j < q.Count; j++)
          {
            if (q.GetReference(j, "EvaluationType").Equals(evt.Reference))
            {
              ds.AddEmptyRow(q[j].Reference)[1].Set(q.GetString(j, "Name"));
            }
          }
        }
        anObject.DataSet = ds;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnGetIndicatorTypes

    #region OnAddInstance/OnDetach
    [AlfaMethod("EditorHandler", "OnAddInstance")]
    public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Links the indicator type chosen in the selector to the edited object.
        Cntx.AddRelation(anObject.BaseReference, "IndicatorTypes", anInfo.Reference);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnDetachInstance")]
    public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Removes only the relation; the indicator type instance itself is left in place.
        Cntx.RemoveRelation(anObject.BaseReference, "IndicatorTypes", anInfo.Reference);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnAddInstance/OnDetach

    #region OnGetSelector
    [AlfaMethod("EditorHandler", "OnGetSelector")]
    public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        string className = Cntx.GetStrValue(anObject.BaseReference, "ClassName");

        // When no indicator types are available for the class, the method returns without
        // configuring the selector.
        AlfaDataSet allIndTypesDS = new EvaluationManager(Cntx).GetAvaliableIndicatorTypes(className, null);
        if (AlfaDataSet.IsNullOrEmpty(allIndTypesDS))
        {
          return;
        }

        allIndTypesDS.Info = new AlfaDataSetInfo();
        // Column indexes are looked up by name, so the captions land on the right columns whatever
        // order the dataset has.
        allIndTypesDS.Info.CreateColInfo(SolTr.Translate("Category"), allIndTypesDS.GetColIndex("Category"));
        allIndTypesDS.Info.CreateColInfo(SolTr.Translate("Name"), allIndTypesDS.GetColIndex("Name"));

        // Limits the selection to IndicatorType instances and allows several to be picked at once.
        anInfo.SelectorInfo.SelectableClasses.Add("IndicatorType");
        anInfo.SelectorInfo.MultiSelect = true;
        anInfo.SelectorInfo.Caption = SolTr.Translate("Select Indicator Types");
        anInfo.SelectorInfo.DataSet = allIndTypesDS;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnGetSelector

    #region Misc
    /// <summary>
    /// Returns null for an unknown class. Otherwise each direct parent is searched in Parents
    /// order, and the first node found up any ancestor chain wins.
    /// </summary>
    private AlfaNodeDescription FindParentNodeDef(AlfaDiagramDescription aDef, string aClassName)
    {
      AlfaClass dClass = Cntx.ModelSource.FindClassByName(aClassName);
      if (dClass == null)
      {
        return null;
      }

      for (int i = 0; i < dClass.Parents.Count; i++)
      {
        AlfaNodeDescription parentDef = FindNodeDef(aDef, dClass.Parents[i]);
        if (parentDef != null)
        {
          return parentDef;
        }
      }
      return null;
    }
    /// <summary>
    /// Depth-first search: the class's own node first, then each parent chain in turn, returning
    /// the first match.
    /// </summary>
    private AlfaNodeDescription FindNodeDef(AlfaDiagramDescription aDef, AlfaClass aClass)
    {
      AlfaNodeDescription nodeDef = aDef.Nodes.Find(aClass.Name);
      if (nodeDef != null)
      {
        return nodeDef;
      }

      for (int i = 0; i < aClass.Parents.Count; i++)
      {
        nodeDef = FindNodeDef(aDef, aClass.Parents[i]);
        if (nodeDef != null)
        {
          return nodeDef;
        }
      }
      return null;
    }

    /// <summary>
    /// Row 0 is always empty and stands for no property. The scalar property names follow in sorted
    /// order, so the selection index is i + 1. For example, with sorted names ["Code", "Name"] and
    /// "Name" selected, row 2 is selected. An unknown class yields only the blank row.
    /// </summary>
    public AlfaDataSet GetPropertiesDataSet(string aClassName, string aSelectedProperty)
    {
      AlfaDataSet ds = Cntx.CreateDataSet("", "");
      ds.AddColumn("Name", AlfaValueType.Enum, true);
      ds.AddEmptyRow();

      AlfaClass modelClass = Cntx.ModelSource.FindClassByName(aClassName);
      if (modelClass != null)
      {
        AlfaStrArray pNames = new AlfaStrArray(10);
        AlfaPropertyArray props = GetScalarPropeties(modelClass);
        for (int i = 0; i < props.Count; i++)
        {
          pNames.Add(props[i].Name);
        }

        pNames.Sort();
        // The loop reads pCaptions[i] as the caption of pNames[i], so the two arrays must stay
        // index-aligned.
        AlfaStrArray pCaptions = CommonUtil.TranslateMMStringArray(pNames);
        for (int i = 0; i < pNames.Count; i++)
        {
          AlfaDataSetRow row = ds.AddEmptyRow();
          row[0].Set(pNames[i]);
          ((AlfaStrValue)row[0]).TranslatedDatum = pCaptions[i];
          if (aSelectedProperty == pNames[i])
          {
            ds.Select(i + 1, true);
          }
        }
      }
      return ds;
    }
    /// <summary>
    /// Collects the class's global properties that are not references.
    /// </summary>
    private AlfaPropertyArray GetScalarPropeties(AlfaClass aClass)
    {
      AlfaPropertyArray propList = new AlfaPropertyArray();
      AlfaPropertyArray aProps = aClass.GlobalProperties;
      for (int i = 0; i < aProps.Count; i++)
      {
        AlfaProperty prop = aProps[i];
        if (!prop.IsReference())
        {
          propList.Add(prop);
        }
      }
      return propList;
    }
    /// <summary>
    /// Collects reference properties that have at least one TypeInfo entry.
    /// </summary>
    private AlfaPropertyArray GetReferencePropeties(AlfaClass aClass)
    {
      AlfaPropertyArray propList = new AlfaPropertyArray();
      AlfaPropertyArray aProps = aClass.GlobalProperties;
      for (int i = 0; i < aProps.Count; i++)
      {
        AlfaProperty prop = aProps[i];
        if (prop.IsReference() && prop.TypeInfo.Count > 0)
        {
          propList.Add(prop);
        }
      }
      return propList;
    }

    private string GetItemAlfaClassName(AlfaReference aViewBaseRef)
    {
      string className = Cntx.GetStrValue(aViewBaseRef, "ClassName");
      string version = "";
      // The parsed version is written into a local and discarded; only the bare class name is
      // returned.
      return AlfaClass.ParseClassName(className, ref version);
    }
    #endregion Misc
  }

  /// <summary>
  /// Orders EvaluationType objects by Name, with null before any instance. Objects of another type
  /// make the cast throw InvalidCastException.
  /// </summary>
  public class EvaluationTypeComparer : IComparer
  {
    public EvaluationTypeComparer()
    {

    }
    public int Compare(object? obj1, object? obj2)
    {
      // The same reference, including two nulls, compares equal before any cast.
      if (obj1 == obj2)
      {
        return 0;
      }
      EvaluationType? qnr1 = (EvaluationType?)obj1;
      EvaluationType? qnr2 = (EvaluationType?)obj2;
      if (qnr1 == null)
      {
        return -1;
      }
      if (qnr2 == null)
      {
        return 1;
      }
      // string.CompareTo is culture-sensitive, so the order follows the current culture.
      return qnr1.Name.CompareTo(qnr2.Name);
    }
  }

  /// <summary>
  /// Artifact editor for domain objects. It adds level ID handling and stereotype rules on top of
  /// ArtifactEditorHandler, and calls the base in both view events.
  /// </summary>
  [AlfaClass("EditorHandler")]
  public class DOM_EditorHandler : ArtifactEditorHandler
  {
    #region Constructors
    public DOM_EditorHandler()
    {

    }
    #endregion Constructors

    #region OnEnterView
    [AlfaMethod("EditorHandler", "OnEnterView")]
    public override void OnEnterView(IAlfaView aView)
    {
      try
      {
        base.OnEnterView(aView);

        // An instance without a LevelID gets one created when the editor opens.
        if (Cntx.GetStrValue(aView.BaseReference, "LevelID") == "")
        {
          BusinessFunctionManager man = new BusinessFunctionManager(Cntx);
          man.CreateLevelID(aView.BaseReference);
        }

        AlfaReference bfRef = Cntx.GetRefValue(aView.BaseReference, "BelongsTo");
        // When the object belongs to a business function, the Stereotype control is hidden.
        if (!bfRef.IsEmpty)
        {
          IAlfaControl ctrl = aView.FindControlByProperty("Stereotype");
          if (ctrl != null)
          {
            ctrl.Visible = false;
          }
        }
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnEnterView

    #region OnGetStereotypes
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetStereotypes(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        DomainManager man = new DomainManager(Cntx);
        AlfaStrArray stNames = new AlfaStrArray();
        AlfaStrArray stCaptions = new AlfaStrArray();
        for (int i = 0; i < man.Stereotypes.Count; i++)
        {
          stNames.Add(man.Stereotypes[i].Name);
          stCaptions.Add(Tr.TranslateMM(man.Stereotypes[i].Caption));
        }
        // The names are the row values, and the translated captions are applied to the rows in the
        // same order.
        AlfaDataSet ds = Cntx.CreateStringDataSet(stNames, false, false);
        CommonUtil.TranslateStringDataSet(ds, stCaptions);
        string st = Cntx.GetStrValue(aView.BaseReference, "Stereotype");
        // A stored stereotype that is not among the defined ones is left unselected.
        if (stNames.Contains(st))
          ds.Select(st, true);

        // The control stays enabled only for a new instance with no BelongsTo. Existing instances
        // and new ones with BelongsTo set cannot change their stereotype.
        if (Cntx.IsInstanceNew(aView.BaseReference))
        {
          AlfaReference bfRef = Cntx.GetRefValue(aView.BaseReference, "BelongsTo");
          if (!bfRef.IsEmpty)
          {
            aCtrl.Enabled = false;
          }
        }
        else
        {
          aCtrl.Enabled = false;
        }

        aCtrl.DataSet = ds;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnGetStereotypes

    #region OnExitView
    [AlfaMethod("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes)
    {
      try
      {
        // On cancel, neither the base save nor the level number update runs.
        if (!bRes)
        {
          return;
        }

        base.OnExitView(aView, bRes);

        // Runs after the base exit logic.
        CommonUtil.UpdateLevelIDNum(Cntx, aView.BaseReference);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnExitView

  }

  /// <summary>
  /// Edits deployment rule content as a grid. The Content text is parsed into ds on first display,
  /// and the Values grid is written back as text on a confirmed exit.
  /// </summary>
  public class DPLR_EditorHandler : ArtifactEditorHandler
  {
    /// <summary>
    /// Null until the first presentation data request, and replaced by OnExecuteAction.
    /// </summary>
    protected AlfaDataSet? ds = null;

    #region OnGetPresentationData
    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public virtual void OnGetValuesDS(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Content is parsed only once, so later refreshes return the cached dataset with its
        // edits.
        if (ds == null)
        {
          string dplRuleContent = Cntx.GetStrValue(anObject.BaseReference, "Content");
          ds = LicenseServerManager.ReadDeploymentRuleContent(Cntx, dplRuleContent);
        }
        anObject.DataSet = ds;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnGetPresentationData

    #region OnExecuteAction
    [AlfaMethod("EditorHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo info)
    {
      AlfaDataSet? dsv = anObject.DataSet;
      if (dsv == null)
      {
        return;
      }

      // Appends an empty row to the dataset currently shown and caches it, so the next
      // OnGetValuesDS returns the enlarged set instead of parsing Content again.
      dsv.AddEmptyRow();
      ds = dsv;
    }
    #endregion OnExecuteAction

    #region OnExitView
    [AlfaMethod("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes)
    {
      // Unlike DOM_EditorHandler, the base runs before the cancel check.
      base.OnExitView(aView, bRes);

      if (!bRes)
      {
        return;
      }

      // Nothing is written if the base or an earlier step recorded an error.
      if (aView.ErrorState.IsError)
      {
        return;
      }

      try
      {
        AlfaControl? aCtrl = aView.FindControl("Values") as AlfaControl;
        if (aCtrl != null && aCtrl.DataSet != null)
        {
          // The user-edited dataset of the "Values" control is turned back into rule text and
          // stored in Content.
          string definition = LicenseServerManager.WriteDeploymentRuleContent(Cntx, aCtrl.DataSet);
          Cntx.PutValue(aView.BaseReference, "Content", definition);
        }
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnExitView
  }

  /// <summary>
  /// Fills the read-only edtName control with the name of the element's Component reference.
  /// </summary>
  [AlfaClass("EditorHandler")]
  public class DPL_ElementEditor : AlfaExecutable
  {
    #region Constructors
    public DPL_ElementEditor()
    {

    }
    #endregion Constructors

    #region OnEnterView/OnExitView
    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        AlfaControl aCtrl = (AlfaControl)aView.FindControl("edtName");
        if (aCtrl == null)
        {
          return;
        }
        AlfaDataSet ds = null;
        AlfaReference removeableRef = Cntx.GetRefValue(aView.BaseReference, "Component");
        if (!removeableRef.IsEmpty)
        {
          AlfaClass clazz = Cntx.FindClassById(removeableRef.ClassId);
          if (clazz != null)
          {
            // For Application and Component targets, Version is read as well and " v." is passed
            // as the separator for the image text.
            if (clazz.Name == "Application" || clazz.Name == "Component")
            {
              ds = Cntx.GetDataSet(removeableRef, "Name,Version", "");
            }
            else
            {
              ds = Cntx.GetDataSet(removeableRef, "Name", "");
            }
          }
        }
        // When the reference is empty, the class is unknown or no data is found, the translated
        // text "undefined" is shown.
        if (AlfaDataSet.IsNullOrEmpty(ds))
        {
          aCtrl.Data = SolTr.Translate("undefined");
        }
        else
        {
          aCtrl.Data = ds.GetRefImage(0, " v.").Image;
        }
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnEnterView

    #region OnGetObjectStates
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetObjectStates(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // The dataset is built by a static helper of ArtifactEditorHandler.
        aCtrl.DataSet = ArtifactEditorHandler.CreateObjectStatesDataSet(Cntx, aView.BaseReference);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion OnGetObjectStates

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
    }
  }

  /// <summary>
  /// Fills the read-only edtName control with a text that describes an information flow.
  /// </summary>
  [AlfaClass("EditorHandler")]
  public class DPL_IF_Editor : AlfaExecutable
  {
    #region Constructors
    public DPL_IF_Editor()
    {

    }
    #endregion Constructors

    #region OnEnterView/OnExitView
    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        AlfaControl? aCtrl = (AlfaControl)aView.FindControl("edtName");
        if (aCtrl == null)
        {
          return;
        }

        aCtrl.Data = GetIFName(aView.BaseReference);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
    }

    private string GetIFName(AlfaReference aBaseRef)
    {
      // The Deployment table is joined twice, as DFROM and DTO, to get the names of the flow's
      // From and To owners.
      AlfaSql sql = new AlfaSql("DeploymentInformationFlow", "DeploymentInformationFlow.FromOwner,DeploymentInformationFlow.Object,DFROM.Name,DTO.Name", "");
      sql.Join = ""+ 
        "INNERJOIN Deployment AS DFROM ON DeploymentInformationFlow.FromOwner = DFROM.REFSTR "+
        "INNERJOIN Deployment AS DTO ON DeploymentInformationFlow.ToOwner = DTO.REFSTR";
      sql.Where = "DeploymentInformationFlow.REFSTR = "+aBaseRef.ToSqlString();
      AlfaDataSet ds = Cntx.GetDataSet(sql);
      // When no flow row matches, the fixed text "undefined" is returned.
      if (AlfaDataSet.IsNullOrEmpty(ds))
      {
        return "undefined";
      }
      // The component references are read through property paths on the flow's From and To ends.
      AlfaReference fromComp = Cntx.GetRefValue(aBaseRef, "From.Component");
      AlfaReference toComp = Cntx.GetRefValue(aBaseRef, "To.Component");
      string st = ds.GetString(0, "DFROM.Name");
      string compName = GetComponentName(fromComp);
      if (compName != "")
      {
        st = st + "(" + compName + ")";
      }
      // For example, owners "A" and "B", where only the To end has component name "C", give "A >>
      // B(C)".
      st += " >> ";
      st += ds.GetString(0, "DTO.Name");
      compName = GetComponentName(toComp);
      if (compName != "")
      {
        st = st + "(" + compName + ")";
      }
      return st;
    }

    private string GetComponentName(AlfaReference aCompRef)
    {
      // An empty string is returned when there is no data, so the caller adds no parentheses.
      AlfaDataSet ds = Cntx.GetDataSet(aCompRef, "Name,Version", "");
      if (AlfaDataSet.IsNullOrEmpty(ds))
      {
        return "";
      }
      return ds.GetCombinedString("Name,Version", " v.");
    }

    #endregion OnEnterView/OnExitView
  }
}
