/*
 * Shows and edits a secondary view definition in a property grid. The template class only
 * declares, through its attributes, which members of the definition appear, under which caption
 * and in which group. The descriptor binds that template to a SecondaryViewDef and adds the
 * behaviour. Edits pass through ChangeMember, which validates or adjusts the definition before the
 * base class applies the value. ViewType and ViewName are offered as exclusive drop-down lists,
 * and ViewType is shown as text and parsed back into its enum by the converter overrides.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuanoLix;
using PrideRen;
using System.ComponentModel;
using AlfaCore;
using MibeNor;

namespace ZendeLin
{
  #region SecondaryViewDef
  /// <summary>
  /// The first attribute argument of each field is the caption in the grid. The second is the
  /// member name that the descriptor methods below match against md.Name.
  /// </summary>
  [AlfaClassAttribute("AlfaDesignTemplate")]
  public class SecondaryViewDefTemplate
  {
    [AlfaDMemberAttribute("Name", "Name", EditInExpand = ExpandEditModes.ReadOnly)]
    public string name;
    [AlfaDMemberAttribute("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly)]
    public string caption;
    [AlfaDMemberAttribute("Role", "Role", EditInExpand = ExpandEditModes.ReadOnly)]
    public string role;
    [AlfaDMemberAttribute("View Type", "ViewType", HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
    public string type;
    /// <summary>
    /// Chosen from the list built in GetMemberCollection, and that list depends on the current
    /// ViewType.
    /// </summary>
    [AlfaDMemberAttribute("View Name", "ViewName", IsEditable = false, HasConverter = true, EditInExpand = ExpandEditModes.ReadOnly)]
    public string viewName;
    [AlfaDMemberAttribute("Width", "Width", Group = "Window", EditInExpand = ExpandEditModes.ReadOnly)]
    public string width;
    [AlfaDMemberAttribute("Height", "Height", Group = "Window", EditInExpand = ExpandEditModes.ReadOnly)]
    public string height;
    [AlfaDMemberAttribute("Position", "Position", Group = "Window", EditInExpand = ExpandEditModes.ReadOnly)]
    public string position;
    [AlfaDMemberAttribute("Auto-Show", "AutoShow", Group = "Window", EditInExpand = ExpandEditModes.ReadOnly)]
    public string autoShow;
  }

  public class SecondaryViewDefDescriptor : AlfaObjDescriptor
  {
    public SecondaryViewDefDescriptor(IAlfaPropertyGrid aGrid, SecondaryViewDef aDef, IAlfaDesignLightInfo aParentObject, bool bEnabled)
      : base(aGrid, aDef, "Briritor Attribute Section", "ZendeLin.SecondaryViewDefTemplate,ZendeLin", false, aParentObject)
    {
      // Refreshes the report manager, whose templates and reports GetMemberCollection reads when
      // it builds the ViewName list.
      ms.ReportManager.ReadFromDatabaseForRuntime();
      // bEnabled is applied first, so the wizard rule below can still switch Position off
      // afterwards even when bEnabled is true.
      SetMemberEnabled("", bEnabled, true);
      SetMethodEnabled("", bEnabled);
      // Wizard definitions and wizard steps get no Position member, so it is both disabled and
      // hidden.
      if (aDef.PrimaryDef is AlfaWizardDef || aDef.PrimaryDef is AlfaWizardStep)
      {
        SetMemberEnabled("Position", false, true);
        SetMemberVisible("Position", false);
      }
    }

    /// <summary>
    /// Validation runs before the base call, so a thrown exception leaves the value unapplied.
    /// </summary>
    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      // apply changes
      SecondaryViewDef def = (SecondaryViewDef)baseObject;
      switch (md.Name)
      {
        case "Name":
          // The form check runs for every primary type. The uniqueness check below runs only for
          // primaries other than reports, wizards and wizard steps, which are cast to AlfaViewDef
          // to reach their SecondaryViews.
          MMDesignUtils.CheckName((string)aVal, false);
          // check for conflicting name
          if (!(def.PrimaryDef is AlfaReport) && !(def.PrimaryDef is AlfaWizardDef) && !(def.PrimaryDef is AlfaWizardStep))
          {
            SecondaryViewDef p = ((AlfaViewDef)def.PrimaryDef).SecondaryViews.Find(x => x.Name == (string)aVal);
            // Finding the definition itself is allowed, so re-entering the current name does not
            // throw.
            if (p != null && p != def)
              throw new ArgumentException(Tr.Translate("A secondary view with the same name is already defined for this view. Please define a unique name for the selected view."), Tr.Translate("Name"));
          }
          break;
        case "ViewType":
          // The ViewName choices depend on the view type, so the old name is cleared before the
          // new type is stored.
          def.ViewName = "";
          break;
      }

      return base.ChangeMember(md, aVal);
    }

    /// <summary>
    /// Both members get a value list, and IsMemberCollectionExclusive restricts input to that list.
    /// </summary>
    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "ViewType" ||
        md.Name == "ViewName")
        return true;
      return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
      if (md.Name == "ViewType" ||
        md.Name == "ViewName")
        return true;
      return base.IsMemberCollectionExclusive(md);
    }

    /// <summary>
    /// Both lists start with an empty entry. ViewType offers ObjectView and Report. ViewName adds
    /// nothing for ObjectView or None. For Report it lists each name in ALFA_REPORT whose report
    /// uses a template that allows secondary views. For example, if reports R1 and R2 exist and
    /// only R1's template allows secondary views, the list is the empty entry and R1.
    /// </summary>
    public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
      AlfaModelSource ms = grid.ModelSource;
      TypeConverter.StandardValuesCollection col = null;
      SecondaryViewDef def = (SecondaryViewDef)baseObject;
      AlfaStrArray vals = new AlfaStrArray();
      if (md.Name == "ViewType" ||
        md.Name == "ViewName")
      {
        vals.Add("");
        switch (md.Name)
        {
          case "ViewType":
            vals.Add(AlfaViewType.ObjectView.ToString());
            vals.Add(AlfaViewType.Report.ToString());
            break;
          case "ViewName":
            switch (def.ViewType)
            {
              case AlfaViewType.ObjectView:
                break;
              case AlfaViewType.Report:
                {
                  // collect templates which allow secondary views
                  List<string> tmpl = new List<string>();
                  // Only template names are collected here, and reports are later matched against
                  // them through their Template value.
                  foreach (AlfaReportTemplate template in ms.ReportManager.Templates)
                  {
                    if (template.AllowInSecondaryViews)
                      tmpl.Add(template.Name);
                  }

                  AlfaSql sql = new AlfaSql("ALFA_REPORT", "NAME", "NAME");
                  AlfaDataSet ds = ms.GetDataSet(sql);
                  // A null data set leaves only the entries already added.
                  if (ds != null)
                    for (int i = 0; i < ds.Count; i++)
                    {
                      // A name with no matching report object is skipped.
                      string rName = ds[i].GetString(0, true);
                      AlfaReport report = ms.ReportManager.GetReport(rName);
                      if (report != null && tmpl.IndexOf(report.Template) >= 0)
                        vals.Add(rName);
                    }
                  // exculde the primary report isself
                  if (def.PrimaryDef is AlfaReport)
                  {
                    AlfaReport pReport = def.PrimaryDef as AlfaReport;
                    vals.Remove(pReport.Name);
                  }
                }
                break;
            }
            break;
        }
        col = new TypeConverter.StandardValuesCollection(vals);
      }
      else col = base.GetMemberCollection(md);
      return col;
    }

    public override object ConvertMemberFrom(AlfaMemberDescriptor md, System.Globalization.CultureInfo ci, object val)
    {
      if (md.Name == "ViewType")
      {
        // An empty or null string maps to None; any other text must be an enum name, matched
        // ignoring case, or Enum.Parse throws.
        AlfaViewType nVal = AlfaViewType.None;
        string newVal = (string)val;
        if (!string.IsNullOrEmpty(newVal))
          nVal = (AlfaViewType)Enum.Parse(typeof(AlfaViewType), newVal, true);
        return nVal;
      }
      return base.ConvertMemberFrom(md, ci, val);
    }

    /// <summary>
    /// Only ViewType is handled here. A value that is not an AlfaViewType is converted as plain
    /// text with the given culture, and any other member goes to the base conversion.
    /// </summary>
    public override object ConvertMemberTo(AlfaMemberDescriptor md, System.Globalization.CultureInfo ci, object val, Type aType)
    {
      object ret = null;
      if (md.Name == "ViewType")
      {
        // None is shown as an empty string, which matches the empty entry in the choice list.
        if (val is AlfaViewType)
          ret = (AlfaViewType)val != AlfaViewType.None ? Convert.ToString(val, ci) : "";
        else
          ret = Convert.ToString(val, ci);
      }
      else
        ret = base.ConvertMemberTo(md, ci, val, aType);
      return ret;
    }
  #endregion
  }
}
