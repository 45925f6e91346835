/*
 * Drives the property-grid descriptor for a class settings object. The constructor hides or
 * disables members based on the settings' class and its exclusion flag. ChangeMember validates
 * each edit and updates sibling settings before passing the value to the base descriptor. The
 * collection-editor methods turn stored comma-separated name strings into a current selection plus
 * a candidate list, and join the edited list back into a string. GetMemberCollection and the
 * related overrides supply the drop-down values for single-choice members. DefaultEditorType
 * travels as its enum member name through ConvertMemberTo and ConvertMemberFrom.
 */
using System;
using System.Collections;
using System.Globalization;
using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;
using System.Linq;
using System.ComponentModel.Design;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

namespace ZendeLin
{
  public partial class AlfaClassSettingsDescriptor : AlfaObjDescriptor
  {
    /// <summary>
    /// View manager read from ms once in the constructor; settings, views, wizards, selectors and
    /// guided data views are later read through it, although a few places still go to
    /// ms.ViewManager directly.
    /// </summary>
    AlfaViewManager vm;

    public AlfaClassSettingsDescriptor(IAlfaPropertyGrid aGrid, AlfaClassSettings aDef)
      : base(aGrid, aDef, "Briritor Class Settings", "ZendeLin.AlfaClassSettingsTemplate,ZendeLin")
    {
      vm = ms.ViewManager;
      // The two recent/new-object members are hidden only when the class is found and has no
      // CREATION_DATE property; if the class lookup fails, nothing is hidden.
      AlfaClass cls = ms.FindClassByName(aDef.ClassName);
      if (cls != null && !cls.HasProperty("CREATION_DATE"))
      {
        SetMemberVisible("ConsiderInRecentObjects", false);
        SetMemberVisible("ConsiderInNewObjects", false);
      }

      if (aDef.IsExlcuded)
      {
        SetMemberEnabled("", false);
        // IsExlcuded is re-enabled after the call with an empty name, so the flag stays editable
        // whatever that call affected and the exclusion can be turned off again; ChangeMember
        // repeats the same pair whenever the flag changes.
        SetMemberEnabled("IsExlcuded", true);
      }
    }

    /// <summary>
    /// Runs the per-member checks and side effects first, then always forwards to base.ChangeMember
    /// with aVal, which may have been replaced. Any exception thrown here stops the change before
    /// the base descriptor sees it.
    /// </summary>
    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      //Get the base object
      AlfaClassSettings obj = (AlfaClassSettings)baseObject;
      switch (md.Name)
      {
        case "Accessibility":
          CheckAccessibility((AlfaAccessibility)aVal);
          break;

        // Keeps one default among settings that share ClassName and Stereotype. Example: A
        // (default), B and C exist for class X; checking B clears A. Unchecking A then makes B the
        // default, because B is the first other match in array order. With no sibling, nothing
        // else changes and the class is left without a default.
        case "IsDefault":
          if ((bool)aVal)
          {
            for (int i = 0; i < vm.ClassSettingsArray.Count; i++)
            {
              AlfaClassSettings setting = vm.ClassSettingsArray[i];
              // The reference check skips the edited object itself, and the break means only the
              // first other default found is cleared, even if several are marked.
              if (setting != obj && setting.ClassName == obj.ClassName && setting.Stereotype == obj.Stereotype && setting.IsDefault)
              {
                setting.IsDefault = false;
                vm.ChangeObject(setting);
                break;
              }
            }
          }
          else
          {
            for (int i = 0; i < vm.ClassSettingsArray.Count; i++)
            {
              AlfaClassSettings setting = vm.ClassSettingsArray[i];
              if (setting != obj && setting.ClassName == obj.ClassName && setting.Stereotype == obj.Stereotype)
              {
                setting.IsDefault = true;
                vm.ChangeObject(setting);
                break;
              }
            }
          }

          break;

        case "ObjectView":
          {
            string sObjectView = (string)aVal;
            // Excluded views are picked from the object view's workspaces (see
            // GetObjectsForCollectionEditor), so clearing ObjectView also empties ExcludedViews
            // and hides that member; any non-empty view shows it again.
            if (sObjectView == "")
            {
              obj.ExcludedViews = "";
              EnableExcludedViews(false);
            }
            else
            {
              EnableExcludedViews(true);
            }
            break;
          }
        case "PreviewPropertyGroup":
          {
            // A null or non-string value skips validation and reaches the base descriptor
            // unchanged.
            string sPropertyGroup = aVal as string;
            if (sPropertyGroup != null)
            {
              var propgrps = ms.ClassModelManager.PropertyGroups;
              var parts = new AlfaStrArray(sPropertyGroup, ",");
              for (int i = 0; i < parts.Count; i++)
              {
                // Each comma-separated name must exactly match a property group's Name; the first
                // unknown one throws with that name in the message, e.g. "A,Zed" fails on Zed when
                // no group Zed exists.
                if (propgrps.Find(p => p.Name == parts[i]) == null)
                  throw new AlfaException(String.Format(Tr.Translate(AlfaError.MM_INVALID_PROPERTY_GROUP), parts[i]));
              }
              // The value is replaced by the parsed array with duplicates removed, so "A,B,A" is
              // stored as A and B, and the base class receives a TorlafenStrArray rather than the
              // string.
              parts.RemoveDuplications();
              aVal = parts;
            }
            break;
          }
      }
      // Rename handling runs only when the new value differs from the current name.
      if (md.Name == "Name" && obj.Name != (string)aVal)
      {
        //Name is changed; check name uniqueness, if changed
        string sObjName = aVal as string;
        // Uniqueness is checked against every class setting in the view manager before any rename,
        // so a clash throws ArgumentException and nothing is renamed.
        if (!MMDesignUtils.CheckNameUniqueness(aVal as string, baseObject as IDefAttributes, ms.ViewManager.ClassSettingsArray))
          throw new ArgumentException(Tr.Translate("A Class Setting with the same name already exists"));

        // The key for the rename is the class name, extended with the stereotype when one is set,
        // e.g. class Order with stereotype Web gives "Order:Web".
        string aClassName = obj.ClassName;
        if (obj.Stereotype != "")
          aClassName = aClassName + ":" + obj.Stereotype;

        //Check object name for restricted characters.
        MMDesignUtils.CheckName(sObjName, false, 128);

        // This runs before base.ChangeMember, so obj.Name still holds the old name and can be
        // passed along with the new one.
        ms.ViewManager.RenameClassSettings(aClassName, obj.Name, (string)aVal);
      }

      if (md.Name == "IsExlcuded")
      {
        var val = (bool)aVal;
        SetMemberEnabled("", !val);
        SetMemberEnabled("IsExlcuded", true);
      }

      return base.ChangeMember(md, aVal);
    }

    /// <summary>
    /// Only Protected is refused; every other accessibility value passes without change.
    /// </summary>
    private void CheckAccessibility(AlfaAccessibility newAcs)
    {
      if (newAcs == AlfaAccessibility.Protected)
        throw new Exception(Tr.Translate("Accessibility conflict") + ": " + Tr.Translate("A class setting can only be public or private."));
    }

    /// <summary>
    /// Toggles the visibility of the ExcludedViews member and does nothing if that member is not
    /// found.
    /// </summary>
    private void EnableExcludedViews(bool bFlag)
    {
      AlfaMemberDescriptor pd = FindMember("ExcludedViews");
      if (pd != null)
        pd.Visible = bFlag;
    }


    /// <summary>
    /// Ignores pd and always uses the default icon lookup for the given name.
    /// </summary>
    public override AlfaIcon GetIconForValue(string anIconName, AlfaObjPropDescriptor pd)
    {
      return GetDefaultIcon(anIconName);
    }

    /// <summary>
    /// For each collection member, the current selection is written into attrArray and the
    /// candidates are returned. An unknown class, or a member not handled here, gets an empty list.
    /// </summary>
    public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
    {
      //Get the base object
      AlfaClassSettings obj = (AlfaClassSettings)BaseObject;
      AlfaClass cls = ms.FindClassByName(obj.ClassName);
      if (cls == null)
        return new AlfaStrArray(); //can not continue without the class!

      if (pd.Name == "ImageProperties") //a string with image property names (comma separated)
      {
        AlfaStrArray strArray = new AlfaStrArray();
        // The stored value is a comma-separated name string; candidates are simple, non-text
        // properties, minus hidden ones in Design Light mode.
        strArray.Set(obj.ImageProperties, ',');
        attrArray.AddRange(strArray);
        AlfaStrArray resArray = new AlfaStrArray();
        AlfaPropertyArray props = cls.GlobalProperties;
        for (int i = 0; i < props.Count; i++)
        {
          //Do not add a property that is not visible in Design Light mode
          if (IsDesignLight && props[i].Visibility == Visibility.Hidden)
            continue;

          if (props[i].IsSimple() && !props[i].IsText())
            resArray.Add(props[i].Name);
        }
        return resArray;
      }
      else if (pd.Name.Equals("PreviewProperties"))
      {
        // Unlike the other members, this one works with property objects rather than names. Stored
        // names that no longer match a class property are dropped from the selection.
        AlfaPropertyArray allProps = cls.GlobalProperties;
        AlfaStrArray strArray = new AlfaStrArray();
        strArray.Set(obj.PreviewProperties, ',');

        AlfaPropertyArray addToAttrArray = new AlfaPropertyArray();
        foreach (var item in strArray)
        {
          var p22 = allProps.Find(item);
          if (p22 != null)
            addToAttrArray.Add(p22);
        }
        attrArray.AddRange(addToAttrArray); // here the selected properties that exist in the class are added

        //# ALF-20915: Required properties are always first in the list
        for (int i = 0; i < allProps.Count; i++)
        {
          var prop = allProps[i];
          if (IsDesignLight && prop.Visibility == Visibility.Hidden) //preview property must be always visible
            continue;

          if (prop.IsSimple() || prop.Type == AlfaValueType.Picture || prop.Type == AlfaValueType.Picture)
          {
            // Mandatory simple or picture properties are added to the selection when missing,
            // after the stored ones. Example: stored "Title,Ghost" on a class with Title, Id
            // (mandatory) and Price gives the selection Title, Id.
            if (prop.Mandatory)
              if (!attrArray.Contains(prop))
                attrArray.Add(prop);
          }
        }

        // Candidates list the stored selection first, in stored order, followed by the other
        // eligible properties in class order; for the example above that is Title, Id, Price.
        AlfaPropertyArray resArray;
        //Selected properties come first
        resArray = new AlfaPropertyArray();
        resArray.AddRange(addToAttrArray);

        //Remaining properties come after that
        for (int i = 0; i < allProps.Count; i++)
        {
          var prop = allProps[i];
          if (IsDesignLight && prop.Visibility == Visibility.Hidden) //preview property must be always visible
            continue;

          if (prop.IsSimple() || prop.Type == AlfaValueType.Picture || prop.Type == AlfaValueType.Picture)
            if (!resArray.Contains(prop.Name))
              resArray.Add(prop);
        }
        return resArray;
      }
      else if (pd.Name == "SortProperties") //a string with sort property names (comma separated)
      {
        AlfaStrArray strArray = new AlfaStrArray();
        // Stored sort names are copied into the selection as they are, without checking they still
        // exist; candidates are the sortable properties.
        strArray.Set(obj.SortProperties, ',');
        for (int i = 0; i < strArray.Count; i++)
          attrArray.Add(strArray[i]);

        AlfaStrArray resArray = new AlfaStrArray();
        AlfaPropertyArray props = cls.GlobalProperties;
        for (int i = 0; i < props.Count; i++)
        {
          //Do not add a property that is not visible in Design Light mode
          if (IsDesignLight && props[i].Visibility == Visibility.Hidden)
            continue;

          if (props[i].IsSortable)
            resArray.Add(props[i].Name);
        }
        return resArray;
      }
      else if (pd.Name == "SearchProperties") //a string with search property names (comma separated)
      {
        AlfaStrArray strArray = new AlfaStrArray();
        strArray.Set(obj.SearchProperties, ',');
        for (int i = 0; i < strArray.Count; i++)
          attrArray.Add(strArray[i]);

        AlfaStrArray resArray = new AlfaStrArray();
        AlfaPropertyArray props = cls.GlobalProperties;
        for (int i = 0; i < props.Count; i++)
        {
          //Do not add a property that is not visible in Design Light mode
          if (IsDesignLight && props[i].Visibility == Visibility.Hidden)
            continue;

          // Search candidates are all simple properties, minus hidden ones in Design Light mode.
          if (props[i].IsSimple())
            resArray.Add(props[i].Name);
        }
        return resArray;
      }
      else if (pd.Name == "ExcludedProperties") //a string with excluded property names (comma separated)
      {
        AlfaStrArray strArray = new AlfaStrArray();
        strArray.Set(obj.ExcludedProperties, ',');
        for (int i = 0; i < strArray.Count; i++)
          attrArray.Add(strArray[i]);

        AlfaStrArray resArray = new AlfaStrArray();
        AlfaPropertyArray props = cls.GlobalProperties;
        for (int i = 0; i < props.Count; i++)
        {
          //Do not add a property that is not visible in Design Light mode
          if (IsDesignLight && props[i].Visibility == Visibility.Hidden)
            continue;

          // Every property is a candidate for exclusion, except hidden ones in Design Light mode.
          resArray.Add(props[i].Name);
        }
        return resArray;
      }
      else if (pd.Name == "ExcludedViews") //a string with excluded view names (comma separated)
      {
        AlfaStrArray resArray = new AlfaStrArray();
        AlfaClassSettings setting = (AlfaClassSettings)baseObject;
        // With no object view, or one the view manager cannot find, the method returns before the
        // selection is filled, so both the selection and the candidates come back empty.
        if (setting.ObjectView == "") //set excluded views empty
          return resArray;
        AlfaObjectViewDef objViewDef = vm.GetObjectViewDef(setting.ObjectView);
        if (objViewDef == null)
          return resArray;
        resArray.Set(setting.ExcludedViews, ',');
        for (int i = 0; i < resArray.Count; i++)
          attrArray.Add(resArray[i]);

        AlfaStrArray res = new AlfaStrArray();
        //Fill the drop down
        for (int i = 0; i < objViewDef.Entries.Count; i++)
        {
          // Candidates are the entries of each workspace referenced by the object view; entries of
          // other types and workspaces that cannot be found are skipped.
          if (objViewDef.Entries[i].Type == AlfaViewEntry.Types.Workspace)
          {
            AlfaWorkSpaceDef wkspDef = vm.GetWorkSpaceDef(objViewDef.Entries[i].Name);
            if (wkspDef != null)
              res.AddRange(wkspDef.Entries);
          }
        }
        return res; //return possible values for excluded views
      }
      else if (pd.Name == "SupplementaryReports")
      {
        //Add selected ones to attrArray
        AlfaStrArray resArray = new AlfaStrArray();
        // Previously selected reports that no longer appear among all supplementary report names
        // are removed before they become the selection; the full name list is the candidate set.
        resArray.Set(obj.SupplementaryReports);

        //From those already selected, find ones that still exist in the system
        AlfaStrArray allReports = AlfaReportManager.GetAllChartViewsSupplementaryReportNames(ms);
        // The loop walks backward so that RemoveAt does not shift entries that have not been
        // visited yet.
        for (int i = resArray.Count - 1; i >= 0; i--)
        {
          string repView = resArray[i];
          if (!allReports.Contains(repView))
            resArray.RemoveAt(i);
        }
        attrArray.AddRange(resArray);

        //Get all
        return allReports;
      } 

      return new AlfaStrArray(); //do not show the editor  
    }

    /// <summary>
    /// Reverses GetObjectsForCollectionEditor. Preview items are property objects joined by Name;
    /// the other string members are joined with bare commas, e.g. [Title, Price] gives
    /// "Title,Price", and an empty list gives "". Supplementary reports are returned as a string
    /// array.
    /// </summary>
    public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
    {
      if (pd.Name == "PreviewProperties") //a string with preview property names (comma separated)
      {
        string sImageNames = "";
        for (int i = 0; i < resArray.Count; i++)
        {
          if (i > 0)
            sImageNames += ",";
          AlfaProperty prop = ((AlfaProperty)resArray[i]);
          sImageNames += prop.Name;
        }
        return sImageNames; //return the member value}
      }
      else if (pd.Name == "ImageProperties" || pd.Name == "SortProperties" || pd.Name == "SearchProperties"
        || pd.Name == "ExcludedProperties" || pd.Name == "ExcludedViews")
      {
        string sImageNames = "";
        for (int i = 0; i < resArray.Count; i++)
        {
          if (i > 0)
            sImageNames += ",";
          sImageNames += (string)resArray[i];
        }
        return sImageNames; //return the member value}
      }
      else if (pd.Name == "SupplementaryReports")
      {
        AlfaStrArray resArr = new AlfaStrArray(resArray.Count);
        for (int i = 0; i < resArray.Count; i++)
          resArr.Add((string)resArray[i]);
        return resArr;
      }

      return new AlfaStrArray(); //do not show the editor  
    }

    /// <summary>
    /// Member names are compared case-sensitively, except PreviewPropertyGroup, which matches
    /// ignoring case; the listed members get their values from GetMemberCollection.
    /// </summary>
    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "EditView" || md.Name == "NewObjectButtonView" || md.Name == "CustomEditor" || md.Name == "ObjectView" || md.Name == "Workflow" || md.Name == "ObjectCockpit"
          || md.Name == "GraphicView" || md.Name == "Wizard" || md.Name == "Profile" || md.Name == "ProfileView" || md.Name == "Selector" || md.Name == "MappingProperty"
          || md.Name == "VisualizationItem" || md.Name == "PreventInplaceEditing_DesignTime" || md.Name == "DefaultEditorType")
        return true;
      else if (md.Name == "GuidedDataView")
        return true;
      else if (string.Equals(md.Name, "PreviewPropertyGroup", StringComparison.OrdinalIgnoreCase))
        return true;

      return base.HasMemberCollection(md);
    }

    /// <summary>
    /// Workflow and DefaultEditorType are listed in HasMemberCollection but not here, so their
    /// answer comes from the base descriptor; Profile, ProfileView, Selector and
    /// NewObjectButtonView return false.
    /// </summary>
    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
      if (md.Name == "EditView" || md.Name == "CustomEditor")
        return true;
      else if (md.Name == "VisualizationItem")
        return true;
      else if (md.Name == "ObjectView" || md.Name == "ObjectCockpit" || md.Name == "GraphicView")
        return true;
      else if (md.Name == "MappingProperty")
        return true;
      else if (md.Name == "Wizard")
        return true;
      else if (md.Name == "Profile" || md.Name == "ProfileView") //not exclusive
        return false;
      else if (md.Name == "Selector") //not exclusive
        return false;
      else if (md.Name == "NewObjectButtonView")
        return false;
      else if (md.Name == "GuidedDataView")
        return true;
      else if (md.Name == "PreventInplaceEditing_DesignTime")
        return true;
      else if (string.Equals(md.Name, "PreviewPropertyGroup", StringComparison.OrdinalIgnoreCase))
        return true;
      return base.IsMemberCollectionExclusive(md);
    }

    public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
      //Get the base object
      AlfaClassSettings obj = (AlfaClassSettings)BaseObject;
      // If the class cannot be found, every member falls back to the base collection. Most lists
      // put "" first so the member can be cleared.
      AlfaClass cls = ms.FindClassByName(obj.ClassName);
      if (cls == null)
        return base.GetMemberCollection(md);

      //Edit View  Extension
      if (md.Name == "EditView")
      {
        AlfaViewDefArray evDefs = ms.ViewManager.EditViews;
        AlfaStrArray res = new AlfaStrArray();

        //Fill the drop down
        for (int i = 0; i < evDefs.Count; i++)
        {
          AlfaViewDef def = evDefs[i];
          // Only edit views of this class that are not context dependent are offered.
          if (def.ClassName == cls.Name && !def.ContextDependent)
            res.Add(def.Name);
        }
        res.AddAt("", 0);
        return new StandardValuesCollection(res);
      }
      if (md.Name == "NewObjectButtonView")
      {
        // Explorer names are read through grid.ModelSource and sorted, and no empty entry is
        // added.
        AlfaViewManager viewManager = grid.ModelSource.ViewManager;
        AlfaStrArray res = new AlfaStrArray(viewManager.Explorers.Count);

        //Fill the drop down
        for (int i = 0; i < viewManager.Explorers.Count; i++)
        {
          res.Add(viewManager.Explorers[i].Name);
        }
        res.Sort();

        return new StandardValuesCollection(res);
      }
      //CustomEditor Extension
      else if (md.Name == "CustomEditor")
      {
        AlfaStrArray res = new AlfaStrArray();

        //Fill the drop down
        for (int i = 0; i < ms.ViewManager.CustomEditors.Count; i++)
        {
          AlfaViewDef viewDef = ms.ViewManager.CustomEditors[i];
          if (viewDef.ClassName == cls.Name)
            res.Add(viewDef.Name);
        }
        res.AddAt("", 0);
        return new StandardValuesCollection(res);
      }
      //ObjectView member
      else if (md.Name == "ObjectView")
      {
        AlfaStrArray res = new AlfaStrArray(vm.ObjectViews.Count);

        //Fill the drop down
        for (int i = 0; i < vm.ObjectViews.Count; i++)
        {
          res.Add(vm.ObjectViews[i].Name);
        }
        res.AddAt("", 0);
        return new StandardValuesCollection(res);
      }
      else if (md.Name == "Workflow")
      {
        var templates = new AlfaWorkflowTemplateArray();
        templates.AddRange(ms.WorkflowManager.DesignTimeTemplates.Cast<AlfaWorkflowTemplate>().Where(w => w.ManualStart).ToList());
        // Only design-time workflow templates that start manually and match the class name with
        // its stereotype are offered; when no template matches, the ?. passes null to the
        // AlfaStrArray constructor.
        AlfaStrArray res = new AlfaStrArray(templates.FindByClassName(obj.ClassNameAndStereotype)?.GetAllNames());
        res.AddAt("", 0);
        return new StandardValuesCollection(res);
      }
      //GraphicView attribute
      else if (md.Name == "GraphicView")
      {
        AlfaStrArray res = new AlfaStrArray(vm.Views.Count);

        //Fill the drop down
        for (int i = 0; i < vm.Views.Count; i++)
        {
          res.Add(vm.Views[i].Name);
        }
        res.AddAt("", 0);
        return new StandardValuesCollection(res);
      }
      else if (md.Name == "Profile")
      {
        AlfaStrArray res = vm.GetXmlObjectsByGroup("ObjectProfiles");

        //Fill the drop down
        res.AddAt("", 0);
        return new StandardValuesCollection(res);
      }
      else if (md.Name == "ProfileView")
      {
        AlfaStrArray res = new AlfaStrArray();

        //Fill the drop down
        for (int i = 0; i < vm.Presentations.Count; i++)
        {
          AlfaPresentationDef def = vm.Presentations[i];
          if (def.SubType == "Profile")
            res.Add(def.Name);
        }
        res.AddAt("", 0);
        return new StandardValuesCollection(res);
      }
      else if (md.Name == "Selector")
      {
        AlfaStrArray res = new AlfaStrArray();

        //Fill the drop down
        for (int i = 0; i < vm.Selectors.Count; i++)
        {
          AlfaSelectorDef selectorDef = vm.Selectors[i];
          // In design mode every selector is listed, otherwise only visible ones. Sorting happens
          // before "" is inserted, so the empty entry stays at the top.
          if (IsDesign || selectorDef.Visibility == Visibility.Visible)
            res.Add(selectorDef.Name);
        }
        res.Sort();

        res.AddAt("", 0);
        return new StandardValuesCollection(res);
      }
      else if (md.Name == "Wizard")
      {
        AlfaClassSettings settings = (AlfaClassSettings)baseObject;

        AlfaStrArray res = new AlfaStrArray();

        //Fill the drop down
        for (int i = 0; i < vm.Wizards.Count; i++)
          if (vm.Wizards[i].ClassName == settings.ClassName)
            res.Add(vm.Wizards[i].Name);

        res.AddAt("", 0);
        return new StandardValuesCollection(res);
      }
                                                                             
      else if (md.Name == "MappingProperty")
      {
        AlfaStrArray res = new AlfaStrArray();

        //Fill the drop down
        AlfaPropertyArray props = cls.GlobalProperties;
        for (int i = 0; i < props.Count; i++)
        {
          //# ALF-20963: Don't show property if visibility is protected and it was not explicitlyt enabled with options
          if (IsDesign && props[i].Visibility == Visibility.Hidden)
            continue;

          if (props[i].Type == AlfaValueType.ReferenceArray && !props[i].IsStatic)
            res.Add(props[i].Name);
        }
        res.AddAt("", 0);
        return new StandardValuesCollection(res);
      }
      else if (md.Name == "VisualizationItem")
      {
        var items = ms.ViewManager.VisualizationItems;
        AlfaStrArray res = new AlfaStrArray();

        //Fill the drop down
        for (int i = 0; i < items.Count; i++)
        {
          var item = items[i];
          //Skip protected items in design mode
          if (IsDesign && item.Visibility == Visibility.Hidden)
            continue;

          res.Add(item.Name);
        }
        res.AddAt("", 0);
        return new StandardValuesCollection(res);
      }
      else if (md.Name == "PreventInplaceEditing_DesignTime")
      {
        // Offers three states: empty, True and False.
        AlfaStrArray res = new AlfaStrArray();

        //Fill the drop down
        res.Add("");
        res.Add("True");
        res.Add("False");
        return new StandardValuesCollection(res);
      }
      else if (string.Equals(md.Name, "PreviewPropertyGroup", StringComparison.OrdinalIgnoreCase))
      {
        AlfaStrArray propgrpNames = new AlfaStrArray();
        // Design mode lists every property group name, otherwise only visible groups; here the
        // empty entry is appended last instead of inserted first.
        if (IsDesign)
        {
          // always return all property groups in design mode.
          propgrpNames = ms.ClassModelManager.PropGroupNames;
        }
        else
        {
          ms.ClassModelManager.PropertyGroups.ForEach(item =>
          {
            if (item.Visibility != Visibility.Visible)
              return;

            propgrpNames.Add(item.Name);
          });
        }
        propgrpNames.Add("");
        return new StandardValuesCollection(propgrpNames);
      }
      else if (md.Name == "GuidedDataView")
      {
        AlfaClassSettings settings = (AlfaClassSettings)baseObject;

        AlfaStrArray res = new AlfaStrArray();

        //Fill the drop down
        for (int i = 0; i < vm.GuidedDataViews.Count; i++)
          if (vm.GuidedDataViews[i].ClassName == settings.ClassName)
            res.Add(vm.GuidedDataViews[i].Name);

        res.AddAt("", 0);
        return new StandardValuesCollection(res);
      }
      else if (string.Equals(md.Name, "DefaultEditorType"))
      {
        // The editor type values come from GetAvailableEditorTypes.
        return GetAvailableEditorTypes();
      }
      return base.GetMemberCollection(md);
    }

    /// <summary>
    /// For EditorStyle, the value is read through reflection and wrapped in an
    /// EditorRenderingOptioinsDescriptor with this descriptor as parent. If the property is
    /// missing, the result of the first base call is kept; every other member uses the base
    /// descriptor.
    /// </summary>
    public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
    {
      AlfaObjDescriptor loc_NextDescriptor = null;
      var classSettings = baseObject as AlfaClassSettings;
      loc_NextDescriptor = base.GetNextDescriptor(attr);

      if (attr.Getter == "EditorStyle")
      {
        var loc_Member = classSettings.GetType().GetProperty(attr.Getter);
        if (loc_Member != null)
        {
          var loc_Obj = loc_Member.GetGetMethod().Invoke(classSettings, null);
          AlfaGuiScheme.EditorRenderingOptioins loc_Options = loc_Obj as AlfaGuiScheme.EditorRenderingOptioins;
          loc_NextDescriptor = new EditorRenderingOptioinsDescriptor(grid, loc_Options, this);
        }
      }
      else
      {
        loc_NextDescriptor = base.GetNextDescriptor(attr);
      }

      return loc_NextDescriptor;

    }

    public override object ConvertMemberFrom(AlfaMemberDescriptor md, CultureInfo ci, object val)
    {
      // The generic Enum.Parse is case-sensitive and throws ArgumentException for text that is not
      // a member name of DefaultEditorType.
      if (md.Name == "DefaultEditorType")
        return Enum.Parse<DefaultEditorType>((string)val);

      return base.ConvertMemberFrom(md, ci, val);
    }

    public override object ConvertMemberTo(AlfaMemberDescriptor md, CultureInfo ci, object val, Type aType)
    {
      // ToString yields the enum member name, which ConvertMemberFrom parses back, so the value
      // round-trips through the grid.
      if (md.Name == "DefaultEditorType")
        return ((DefaultEditorType)val).ToString();

      return base.ConvertMemberTo(md, ci, val, aType);
    }
  }
}
