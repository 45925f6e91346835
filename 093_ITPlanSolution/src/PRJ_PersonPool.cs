using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

/// <summary>
/// This class holds the handlers for the ProjectOrgaPool panel used to display and edit the participants in
/// a project.
/// </summary>
[AlfaClass("PresentationObjectHandler")]
public class PRJ_PersonPool : ObjectRelationDataSet
{
  /// <summary> Constructor. </summary>
  public PRJ_PersonPool()
  {
    // Clipboard linking is switched off in the base class, so people are added only through
    // OnAddInstance.
    bAllowClipboard = false;
  }

  /// <summary>
  /// This method overrides the ObjectRelationDataSet data getter because special data handling is needed in this
  /// case.
  /// </summary>
  /// <param name="anObject">The presentation object that wants data.</param>
  [AlfaMethod("PresentationObjectHandler", "OnGetData")]
  public override void OnGetData(AlfaPresentationDataSet anObject)
  {
    try
    {
      // Loads the panel definition into vx; its "Person" entry sets the columns and the sort
      // order.
      ReadDefinition(anObject);

      AlfaClassEntry entry = vx.Entries.Find("Person");

      if (entry == null)
        return;

      AlfaStrArray sa = new(entry.ShowProps, ',');

      // The columns get a "Person." prefix because the query joins ProjectOrgaPool.
      sa.AddPrefix("Person.");

      AlfaStrArray sortProps = new AlfaStrArray(entry.SortProps, ',');

      sortProps.AddPrefix("Person.");

      AlfaSql sql = new("Person", sa.ToCommaString(), sortProps.ToCommaString());

      sql.Join = "INNERJOIN ProjectOrgaPool ON ProjectOrgaPool.Person = Person.REFSTR";
      sql.Where = $"ProjectOrgaPool.Project = '{(AlfaReference)anObject.BaseReference}'";

      AlfaDataSet ds = Cntx.GetDataSet(sql);

      // The result columns come back without the prefix, so the sort list is parsed again
      // unprefixed.
      sortProps = new AlfaStrArray(entry.SortProps, ',');

      ds.SortColumns.Set(sortProps);

      if (sortProps.Count > 0)
        ds.CurrentSortColumn = sortProps[0];

      sa = new AlfaStrArray(entry.ShowProps, ',');

      AlfaClass cls = Cntx.ModelSource.FindClassByName("Person");

      ds.Info = new AlfaDataSetInfo {FixedColCount = vx.NumberOfFixedColumns};

      for (int i = 0; i < sa.Count; i++)
      {
        AlfaProperty prop = cls.GetProperty(sa[i]);

        // Column info is added by position, so the order of ShowProps must match the selected
        // columns.
        ds.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop, true), i);
      }

      anObject.DataSet = ds;
    }
    catch (Exception e)
    {
      anObject.ErrorState.Set(e);
    }
  }

  /// <summary>
  /// This method handles the link event of OrgaPool by connecting the incoming Person(s) to the
  /// project.
  /// </summary>
  /// <param name="anObject">The context object.</param>
  /// <param name="anInfo">Information about the action.</param>
  [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
  public override void OnAddInstance(AlfaPresentationObject anObject,
    AlfaActionInfo anInfo)
  {
    try
    {
      // OnAddInstance handles the add instance event:
      // For each object in the incoming anInfo.RefBlock that is not yet
      // linked, create a new instance of the ProjectOrgaPool class
      // and put the selected object to the Person attribute. 

      // Similarly the project is anObject.BaseReference,
      // and this project is
      // put to the Project attribute of each new instance.

      AlfaSql sql = new("ProjectOrgaPool", "Person");
      
      sql.Where = $"Project = '{anObject.BaseReference}'";
      
      AlfaDataSet ds = Cntx.GetDataSet(sql);

      // Filled with the people already linked; each new person is added to it as well, so a
      // reference repeated in RefBlock creates only one link.
      AlfaRefArray projPersons = ds.GetColumnRefArray("Person");

      for (int i = 0; i < anInfo.RefBlock.Count; i++)
      {
        if (!projPersons.Contains(anInfo.RefBlock[i]))
        {
          AlfaInstance inst =
            Cntx.CreateInstance("ProjectOrgaPool");

          inst.PutValue("Project", anObject.BaseReference);
          inst.PutValue("Person", anInfo.RefBlock[i]);
          projPersons.Add(anInfo.RefBlock[i]);
        }
      }
    }
    catch (Exception e)
    {
      anObject.ErrorState.Set(e);
    }
  }

  /// <summary>
  /// This method handles the unlink event of OrgaPool by deleting the link between the
  /// Person and the project.
  /// </summary>
  /// <param name="anObject">The context object.</param>
  /// <param name="anInfo">Information about the action.</param>
  [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
  public override void OnDetachInstance(AlfaPresentationObject anObject,
    AlfaActionInfo anInfo)
  {
    try
    {
      // OnDetachInstance handles the detach instance event:
      // Delete the instance of ProjectOrgaPool wherein
      // anInfo.Reference is linked to the Person
      // attribute and anObject.BaseReference is
      // the Project.

      AlfaDeleteSql sql = new("ProjectOrgaPool");

      // Deletes every ProjectOrgaPool row matching both the project and the person, including any
      // duplicates.
      sql.Where = $"(AND Project = '{anObject.BaseReference}' Person = '{anInfo.Reference}')";
        
      Cntx.ModelSource.ExecuteCommandSql(sql);
    }
    catch (Exception e)
    {
      anObject.ErrorState.Set(e);
    }
  }
}
