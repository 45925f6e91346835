/*
 * Shows every ProjectDependency in which the current project is either end, as a two-branch tree:
 * dependencies where it is the From project and dependencies where it is the To project. OnGetData
 * queries the links joined to both projects, sorts the rows into the two groups, then rebuilds the
 * table as header rows with those rows as children. OnAddInstance creates links in either
 * direction from a multi-selection and gives each new link the first ProjectDependencyType value
 * as its default. OnBeforeNavigate jumps to the project at the opposite end of a link, and
 * OnBeforeAddToClipboard puts the links' To projects on the clipboard instead of the links
 * themselves.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class PRJ_Dependency : ObjectRelationDataSet
  {
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        (anObject as PageableDataSetBasedPO).DataSet = null;

        // We are on the Project side...
        AlfaReference projRef = anObject.BaseReference;
        ReadDefinition(anObject);

        // Find the projectdependency entry in the vx file
        AlfaClassEntry pdEntry = vx.Entries.Find("ProjectDependency");
        if (pdEntry == null) return;

        // Property names are prefixed with the class name because the joined query returns columns
        // from three tables.
        AlfaStrArray showProps = new AlfaStrArray(pdEntry.ShowProps, ',');
        showProps.AddPrefix("ProjectDependency.");
        // P1 is joined to the From project and P2 to the To project, giving reference, name and
        // number for each end.
        AlfaSql asql = new AlfaSql("ProjectDependency", "P1.REFSTR,P1.Name,P1.Number,P2.REFSTR,P2.Name,P2.Number," + showProps.ToCommaString());
        asql.Join = "INNERJOIN Project AS P1 ON ProjectDependency.From = P1.REFSTR\r\nINNERJOIN Project AS P2 ON ProjectDependency.To = P2.REFSTR";
        // Selects links where the current project is on either side.
        asql.Where = "(OR ProjectDependency.From CONTAINS '" + projRef + "' ProjectDependency.To CONTAINS '" + projRef + "')";
        AlfaDataSet ds = Cntx.GetDataSet(asql);

        // Name and number of each end are combined into a single name column.
        ds.JoinColumns("P1.Name,P1.Number", "P1.Name");
        ds.JoinColumns("P2.Name,P2.Number", "P2.Name");

        // Create a virtual tree...
        AlfaDataSetRowArray parentToChildren = new AlfaDataSetRowArray();
        AlfaDataSetRowArray childToParents = new AlfaDataSetRowArray();

        for (int i = 0; i < ds.Count; i++)
        {
          // If the To end is another project, this project is the From side, and P2.Name is copied
          // into P1.Name. Either way, the single display column then always names the other
          // project.
          if (!ds.GetReference(i, "P2.REFSTR").Equals(projRef))
          {
            ds.PutValue(i, "P1.Name", ds.GetValue(i, "P2.Name"));
            parentToChildren.Add(ds[i]);
          }
          else
          {
            childToParents.Add(ds[i]);
          }
        }
        // After the copy, P2.Name is no longer needed.
        ds.RemoveColumn("P2.Name");
        // Clear everything
        ds.Rows.Clear();
        // Finally, merge the two groups
        if (parentToChildren.Count > 0)
        {
          // Each group gets an otherwise empty header row carrying only a label, and a group with
          // no rows gets no header.
          AlfaDataSetRow child = ds.AddEmptyRow();
          ds.SetValue(child, "P1.Name", SolTr.Translate("Project is Dependent Project For:"));
          child.AddRows(parentToChildren);
        }
        if (childToParents.Count > 0)
        {
          AlfaDataSetRow parent = ds.AddEmptyRow();
          ds.SetValue(parent, "P1.Name", SolTr.Translate("Project is Dependent On:"));
          parent.AddRows(childToParents);
        }
        ds.IsTree = true;

        ds.TreeInfoType = DSTreeInfoType.RowId;

        AlfaClass pdClass = Cntx.ModelSource.FindClassByName("ProjectDependency");
        // Reloaded without the prefix, because property lookup needs bare names while the column
        // lookup below adds the prefix back.
        showProps = new AlfaStrArray(pdEntry.ShowProps, ',');
        ds.Info = new AlfaDataSetInfo { FixedColCount = vx.NumberOfFixedColumns };
        ds.Info.CreateColInfo(SolTr.Translate("Projects"), ds.GetColIndex("P1.Name"), 30);
        int iAvgWidth = 10;
        // For example, 5 properties give 14 each and 20 properties give 3, which is raised to the
        // minimum of 6; with none, the default of 10 is never used.
        if (showProps.Count > 0) iAvgWidth = Math.Max(6, 70 / showProps.Count);
        for (int i = 0; i < showProps.Count; i++)
        {
          AlfaProperty p = pdClass.GetProperty(showProps[i]);
          if (p != null)
          {
            ds.Info.CreateColInfo(Cntx.GetPropertyCaption(pdClass, p, true), ds.GetColIndex("ProjectDependency." + showProps[i]), iAvgWidth);
          }
        }
        ds.ExpandAllRows();

        (anObject as PageableDataSetBasedPO).DataSet = ds;
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (anInfo.RefBlock.Count == 0) return;

        // get the default dependency type
        AlfaDataSet typeEnums = Cntx.CreateEnumDataSet("ProjectDependencyType", false, false);

        AlfaReference projRef = anObject.BaseReference;
        switch (anInfo.Name)
        {
          case "CreateDependency":
            // Where this project is the from value
            for (int i = 0; i < anInfo.RefBlock.Count; i++)
            {
              AlfaReference childRef = anInfo.RefBlock[i];

              // A selection of the project itself is skipped, so no link ever points from a
              // project to itself.
              if (!childRef.Equals(projRef))
              {
                AlfaInstance pd = Cntx.CreateInstance("ProjectDependency");
                pd.PutValue("From", projRef);
                pd.PutValue("To", childRef);
                if (!AlfaDataSet.IsNullOrEmpty(typeEnums)) pd.PutValue("Type", typeEnums[0][0]);

                // The new instance is returned to the caller only when exactly one reference was
                // selected; multi-selections return none.
                if (anInfo.RefBlock.Count == 1) anInfo.Instance = pd;
              }
            }
            break;
          // Same as above with the direction reversed: the selected projects become From and this
          // project becomes To.
          case "CreateDependencyFrom":
            // Where this project is the to value
            for (int i = 0; i < anInfo.RefBlock.Count; i++)
            {
              AlfaReference parentRef = anInfo.RefBlock[i];

              if (!parentRef.Equals(projRef))
              {
                AlfaInstance pd = Cntx.CreateInstance("ProjectDependency");
                pd.PutValue("From", parentRef);
                pd.PutValue("To", projRef);
                if (!AlfaDataSet.IsNullOrEmpty(typeEnums)) pd.PutValue("Type", typeEnums[0][0]);

                if (anInfo.RefBlock.Count == 1) anInfo.Instance = pd;
              }
            }
            break;
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
    public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaReference r1 = Cntx.GetRefValue(anInfo.Reference, "From");
        AlfaReference r2 = Cntx.GetRefValue(anInfo.Reference, "To");

        // If we are navigating from the From, navigate to the To, and vice versa
        if (anObject.BaseReference.Equals(r1))
        {
          anInfo.Reference = r2;
        }
        else
        {
          anInfo.Reference = r1;
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        string stereotype = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");

        anInfo.SelectorInfo.MultiSelect = true;
        anInfo.SelectorInfo.Caption = "Select Dependent Projects";
        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
        // The current project is excluded from the candidate list by its reference string.
        anInfo.SelectorInfo.AddClassSql("Project", string.Format("REFSTR NOT LIKE '{0}'", anObject.BaseReference));
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeAddToClipboard")]
    public void OnBeforeAddToClipboard(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaRefArray selection = anObject.GetSelection();

        // clear what was set in OnGetData
        anInfo.RefBlock.Clear();

        // Reads the To reference of each selected dependency, so the clipboard receives projects
        // rather than ProjectDependency instances.
        AlfaDataSet ds = Cntx.GetDataSet(selection, "To", "");
        anInfo.RefBlock = ds.GetColumnRefArray("To");
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
