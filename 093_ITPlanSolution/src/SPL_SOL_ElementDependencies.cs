/*
 * Shows the dependencies between the platform elements owned by one object, and lets the user add
 * a dependency from one element to another. OnGetData merges two element queries: one for elements
 * whose Component is a Component and one for those whose Component is a SolutionComponent. It then
 * loads the PlatformElementDependency rows for those elements and builds a display table. In that
 * table each element row is followed by its dependency rows, sorted by dependent name.
 * OnGetSelector lists the owner's other elements so the user can pick the dependent element.
 * OnAddInstance then creates the dependency, with the selected row as Element and the picked
 * reference as DependentElement.
 */
using System;
using System.Linq;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class SPL_SOL_ElementDependencies : AlfaExecutable
  {
    //---------------------------------------------------------------------------
    AlfaReference baseRef = AlfaReference.Empty;
    //---------------------------------------------------------------------------
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        anObject.MultiSelect = false;
        baseRef = anObject.BaseReference;
        Cntx.GetClassName(anObject.BaseReference);
        AlfaSql sql = null;
        AlfaDataSet dataSet = null;

        // First query: elements whose Component reference points to a Component row, with Tier and
        // Layer names left-joined so elements without them are kept.
        sql = new AlfaSql("SolutionPlatformElement",
          "SolutionPlatformElement.Name,SolutionPlatformElement.Version,Component.Name,Component.Version,PlatformTier.Name,PlatformLayer.Name", "Component.Name,Component.Version");
        sql.Join = "INNERJOIN Component ON Component.REFSTR = SolutionPlatformElement.Component\r\nLEFTJOIN PlatformTier ON PlatformTier.REFSTR = SolutionPlatformElement.Tier\r\nLEFTJOIN PlatformLayer ON PlatformLayer.REFSTR = SolutionPlatformElement.Layer";
        sql.Where = "SolutionPlatformElement.Owner = '" + anObject.BaseReference + "'";
        dataSet = Cntx.GetDataSet(sql);

        // Second query: the same elements resolved against SolutionComponent instead; it has no
        // ordering because the merged set is sorted afterwards.
        sql = new AlfaSql("SolutionPlatformElement",
          "SolutionPlatformElement.Name,SolutionPlatformElement.Version,SolutionComponent.Name,SolutionComponent.Version,PlatformTier.Name,PlatformLayer.Name", "");
        sql.Join = "INNERJOIN SolutionComponent ON SolutionComponent.REFSTR = SolutionPlatformElement.Component\r\nLEFTJOIN PlatformTier ON PlatformTier.REFSTR = SolutionPlatformElement.Tier\r\nLEFTJOIN PlatformLayer ON PlatformLayer.REFSTR = SolutionPlatformElement.Layer";
        sql.Where = "SolutionPlatformElement.Owner = '" + anObject.BaseReference + "'";
        AlfaDataSet solSolDataSet = Cntx.GetDataSet(sql);

        dataSet.AddDataSet(solSolDataSet, false);
        // Sorting after the merge interleaves both kinds of element into one order.
        dataSet.Sort();

        Hashtable ht = new Hashtable();

        for (int i = 0; i < dataSet.Count; i++)
        {
          // Prefers the element's own name and version for display; the Component name and version
          // are used only when that comes out empty.
          string name = dataSet.GetCombinedString(i, "SolutionPlatformElement.Name,SolutionPlatformElement.Version", " v.", true);
          if (String.IsNullOrEmpty(name))
            name = dataSet.GetCombinedString(i, "Component.Name,Component.Version", " v.", true);
          // ht maps each element reference to its display name; it is used both for the element
          // rows and to turn each DependentElement reference into a name.
          ht[dataSet[i].Reference] = name;
        }
        AlfaRefArray refs = dataSet.GetRowsReferences();
        AlfaDataSet relSet = null;
        Hashtable h = null;
        // With no elements there is no IN list to query; relSet and h stay null and the dependency
        // step below is skipped.
        if (refs.Count > 0)
        {
          sql = new AlfaSql("PlatformElementDependency"
        , "Element,DependentElement,Description"
        , "");
          sql.Where = "Element IN " + refs.ToString_AQL();

          relSet = Cntx.GetDataSet(sql);
          // h maps each Element reference to an AlfaIntArray of row indices in relSet, as read
          // back in the loop below.
          h = relSet.CreateHashTableForColumn("Element");
        }

        // The result is a flat table of strings: element rows fill Component, Tier and Layer,
        // while dependency rows fill DependentComponent and Description.
        AlfaDataSet resultSet = Cntx.CreateDataSet("", "");
        resultSet.AddColumn("Component", AlfaValueType.String, false);
        resultSet.AddColumn("Tier", AlfaValueType.String, false);
        resultSet.AddColumn("Layer", AlfaValueType.String, false);
        resultSet.AddColumn("DependentComponent", AlfaValueType.String, false);
        resultSet.AddColumn("Description", AlfaValueType.String, false);
        // Sort key for each element's block of dependency rows: the dependent element's name.
        AlfaIntArray sortCols = new AlfaIntArray();
        sortCols.Add(resultSet.GetColIndex("DependentComponent"));

        for (int i = 0; i < dataSet.Count; i++)
        {
          AlfaDataSetRow row = resultSet.AddEmptyRow();
          row.Reference = dataSet[i].Reference;
          string elementName = (string)ht[row.Reference];
          row[resultSet.GetColIndex("Component")].Set(elementName);
          row[resultSet.GetColIndex("Tier")].Set(dataSet.GetString(i, "PlatformTier.Name"));
          row[resultSet.GetColIndex("Layer")].Set(dataSet.GetString(i, "PlatformLayer.Name"));
          if (relSet != null)
          {
            // rows_i is null when the element has no dependencies, and then only the element row
            // is emitted.
            AlfaIntArray rows_i = (AlfaIntArray)h[row.Reference];
            if (rows_i != null)
            {
              // firstIndex marks where this element's dependency rows start. For an element row at
              // index 4 with 3 dependencies, rows 5 to 7 are sorted and the element row stays
              // above them.
              int firstIndex = resultSet.Count;
              for (int j = 0; j < rows_i.Count; j++)
              {
                int rel_i = rows_i[j];
                // row now refers to the dependency row, whose Reference is the
                // PlatformElementDependency instance rather than an element.
                row = resultSet.AddEmptyRow();
                row.Reference = relSet[rel_i].Reference;
                AlfaReference refValue = relSet.GetReference(rel_i, "DependentElement");
                // Gives null when the dependent element is not among this owner's elements, since
                // ht holds only those.
                string dependentElementName = (string)ht[refValue];
                row[resultSet.GetColIndex("DependentComponent")].Set(dependentElementName);
                row[resultSet.GetColIndex("Description")].Set(relSet.GetString(rel_i, "Description"));
              }
              resultSet.Rows.Sort(sortCols, firstIndex, rows_i.Count, false);
            }
          }
        }
        // Column headers are translated, and every column gets width 30.
        resultSet.Info = new AlfaDataSetInfo();
        resultSet.Info.CreateColInfo(SolTr.Translate("Component"), resultSet.GetColIndex("Component"), 30, true);
        resultSet.Info.CreateColInfo(SolTr.Translate("Tier"), resultSet.GetColIndex("Tier"), 30, true);
        resultSet.Info.CreateColInfo(SolTr.Translate("Layer"), resultSet.GetColIndex("Layer"), 30, true);
        resultSet.Info.CreateColInfo(SolTr.Translate("Dependent Component"), resultSet.GetColIndex("DependentComponent"), 30, true);
        resultSet.Info.CreateColInfo(SolTr.Translate("Description"), resultSet.GetColIndex("Description"), 30, true);

        anObject.DataSet = resultSet;
      }
      catch (Exception error)
      { anObject.ErrorState.Set(error, AppError.Error); }
    }
    //---------------------------------------------------------------------------
    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // The selected row is the element that gets the dependency; anInfo.Reference is the
        // element picked in the selector.
        AlfaRefArray selInfo = anObject.GetSelection();
        if (selInfo.Count == 0)
          return;
        // A second guard against self-dependency, besides the selector leaving out the selected
        // row.
        if (selInfo[0].Equals(anInfo.Reference))
          throw new AlfaSolutionException(SolTr.Translate("A dependency cannot be created for itself."));
        AlfaInstance inst = Cntx.CreateInstance("PlatformElementDependency");
        if (inst == null)
          throw new AlfaSolutionException(SolTr.Translate("You cannot create the object."));
        // Element is the selected row and DependentElement is the picked one; the instance is
        // handed back through anInfo.Instance.
        inst.PutValue("Element", selInfo[0]);
        inst.PutValue("DependentElement", anInfo.Reference);
        anInfo.Instance = inst;
      }
      catch (Exception error)
      { anObject.ErrorState.Set(error, AppError.Error); }
    }
    //---------------------------------------------------------------------------
    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaRefArray selInfo = anObject.GetSelection();
        // Exactly one row must be selected, and it must be an element rather than a dependency
        // row; both cases give the same message.
        if (selInfo.Count != 1)
          throw new AlfaSolutionException(SolTr.Translate("You must select a component."));
        if (Cntx.GetClassName(selInfo[0]) != "SolutionPlatformElement")
          throw new AlfaSolutionException(SolTr.Translate("You must select a component."));

        AlfaSql sql = new AlfaSql("SolutionPlatformElement",
          "Component.Name,Component.Version,PlatformTier.Name,PlatformLayer.Name", "Component.Name,Component.Version");
        sql.Join = "INNERJOIN Component ON Component.REFSTR = SolutionPlatformElement.Component\r\nLEFTJOIN PlatformTier ON PlatformTier.REFSTR = SolutionPlatformElement.Tier\r\nLEFTJOIN PlatformLayer ON PlatformLayer.REFSTR = SolutionPlatformElement.Layer";
        sql.Where = "SolutionPlatformElement.Owner = '" + anObject.BaseReference + "'";
        AlfaDataSet dataSet = Cntx.GetDataSet(sql);
        // Merges name and version into the Component.Name column, separated by " v.", so each
        // entry shows as one string.
        dataSet.JoinColumns("Component.Name,Component.Version", "Component.Name", " v.");

        sql = new AlfaSql("SolutionPlatformElement",
          "SolutionComponent.Name,SolutionComponent.Version,PlatformTier.Name,PlatformLayer.Name", "");
        sql.Join = "INNERJOIN SolutionComponent ON SolutionComponent.REFSTR = SolutionPlatformElement.Component\r\nLEFTJOIN PlatformTier ON PlatformTier.REFSTR = SolutionPlatformElement.Tier\r\nLEFTJOIN PlatformLayer ON PlatformLayer.REFSTR = SolutionPlatformElement.Layer";
        sql.Where = "SolutionPlatformElement.Owner = '" + anObject.BaseReference + "'";
        AlfaDataSet solSolDataSet = Cntx.GetDataSet(sql);
        // Same merge for the SolutionComponent query, done before the two sets are combined.
        solSolDataSet.JoinColumns("SolutionComponent.Name,SolutionComponent.Version", "SolutionComponent.Name", " v.");

        dataSet.AddDataSet(solSolDataSet, false);
        dataSet.Sort();

        // Removing the selected element keeps it from being offered as its own dependent.
        dataSet.Rows.Remove(selInfo[0]);
        anInfo.SelectorInfo.SelectableClasses.Set("SolutionPlatformElement");
        anInfo.SelectorInfo.DataSet = dataSet;
        // Only one dependent can be picked, which matches OnAddInstance creating one dependency
        // per action.
        anInfo.SelectorInfo.MultiSelect = false;
        anInfo.SelectorInfo.Caption = "Select Dependent Element";
        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
      }
      catch (Exception error)
      { anObject.ErrorState.Set(error, AppError.Error); }
    }
    //---------------------------------------------------------------------------
  }
}
