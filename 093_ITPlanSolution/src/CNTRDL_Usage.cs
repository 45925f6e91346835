/*
 * Lists the usage records of one contract deliverable that have a user set, shows each user's Name
 * and ID as artifact columns, and puts the deliverable's unit next to the volume. OnGetData
 * queries ContractDeliverableUsage, adds and fills the extra columns, sets the captions and sorts
 * the rows. OnBeforeNavigate then swaps the clicked usage row for its user, so navigation opens
 * the user.
 */
using System;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class CNTRDL_Usage : ObjectRelationDataSet
  {
    public CNTRDL_Usage()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        ReadDefinition(anObject);
        AlfaStrArray classShowProps = new AlfaStrArray(vx.GetClassShowProps("ContractDeliverableUsage"),',');
        // User is added to the fetched properties, so every row has the reference needed for the
        // user lookup and for navigation.
        classShowProps.Adjoin("User");

        AlfaClass cls = Cntx.FindClassByName("ContractDeliverableUsage");
 
        if (cls == null)
        { return; }

        AlfaSql sql = new AlfaSql("ContractDeliverableUsage", classShowProps.ToCommaString(), "");
        // Fetches only usages of the base deliverable whose User is not null.
        sql.Where = "(AND Deliverable = '" + anObject.BaseReference + "' User IS NOT NULL)";

        AlfaDataSet dataSet = Cntx.GetDataSet(sql);

        dataSet.AddColumn("ArtifactName", AlfaValueType.Text, false);
        dataSet.AddColumn("ArtifactID", AlfaValueType.Text, false);
        // The unit is read once from the deliverable and is the same for every row.
        string unitStr = Cntx.GetStrValue(anObject.BaseReference, "Unit");

        int volID = dataSet.GetColIndex("Volume");

        // Unit is inserted right after Volume, and only when Volume is fetched. For example,
        // Volume at column 2 puts Unit at column 3.
        if (volID != -1)
        {
          dataSet.InsertColumn(volID + 1, "Unit", AlfaValueType.Text, false);
        }

        AlfaRefArray userArr = dataSet.GetColumnRefArray("User");
        // Duplicates are removed, so each user is read only once in the single lookup below.
        userArr.RemoveDuplications();

        AlfaDataSet userDataSet = Cntx.GetDataSet(userArr, "Name,ID", "");

        for (int ii = 0; ii < dataSet.Count; ii++)
        {
          AlfaReference userRef = dataSet.GetReference(ii, "User");
          int replID = userDataSet.Rows.IndexOf(userRef);

          // A user who is not found in the lookup leaves that row's artifact cells empty.
          if (replID != -1)
          {
            dataSet.PutValue(ii, "ArtifactName", userDataSet.GetString(replID, "Name"));
            dataSet.PutValue(ii, "ArtifactID", userDataSet.GetString(replID, "ID"));
          }

          if (volID != -1)
          { dataSet.PutValue(ii, "Unit", unitStr); }
        }

        dataSet.Info = new AlfaDataSetInfo();
        dataSet.Info.FixedColCount = vx.NumberOfFixedColumns;

        // The artifact columns get fixed widths of 30 and 10. User and Unit get no caption in
        // their own turn, because Unit is captioned together with Volume. Columns that are not
        // properties of the class get no caption.
        for (int colID = 0; colID < dataSet.Columns.Count; colID++)
        {
          if (dataSet.Columns[colID].Equals("ArtifactName"))
          {
            dataSet.Info.CreateColInfo(SolTr.Translate("Artifact Name"), colID, 30);
          }
          else if (dataSet.Columns[colID].Equals("ArtifactID"))
          {
            dataSet.Info.CreateColInfo(SolTr.Translate("Artifact ID"), colID, 10);
          }
          else if (dataSet.Columns[colID].Equals("User") || dataSet.Columns[colID].Equals("Unit"))
          { continue; }
          else
          {
            AlfaProperty prop = cls.GetProperty(dataSet.Columns[colID]);

            if (prop == null)
            { continue; }

            if (prop.Name == "Volume")
            {
              dataSet.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop, true), colID, AlfaDataSet.GetDataSetColDefaultWidth(prop));
              dataSet.Info.CreateColInfo(Tr.TranslateMM("Unit"), dataSet.GetColIndex("Unit"), 10);
            }
            else
            {
              dataSet.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop, true), colID, AlfaDataSet.GetDataSetColDefaultWidth(prop));
            }
          }
        }

        // Sorts by every column except User.
        dataSet.SortColumns.Set(dataSet.Columns);
        dataSet.SortColumns.Remove("User");
        dataSet.Sort();
        anObject.DataSet = dataSet;
      }
      catch (Exception e)
      { anObject.CaptionBarException = e; }
    }

    /// <summary>
    /// Replaces the clicked row's reference with the row's User reference. When there is no data
    /// set, or the row is not found, the reference is left as it was.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
    public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (anObject.DataSet == null)
        { return; }

        int rowID = anObject.DataSet.Rows.IndexOf(anInfo.Reference);

        if (rowID == -1)
        { return; }

        anInfo.Reference = anObject.DataSet.GetReference(rowID, "User");
      }
      catch (Exception e)
      { anObject.CaptionBarException = e; }
    }
  }
}
