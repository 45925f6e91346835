/*
 * Builds a two-level tree report of demands and the architecture objects they are linked to. The X
 * and Y object lists of the base reference are merged and their names looked up. Demands linked to
 * any of those objects through DemandArch are queried, optionally filtered by the context's
 * Status. Each demand becomes one top-level row, with one collapsed sub-row per matching object.
 */
using System;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class ITSM_DemandReport : ObjectRelationDataSet
{
    public override void OnGetData(PrideRen.AlfaPresentationDataSet anObject)
    {
        try
        {
            // Clearing the result first means every early return below leaves the report with no
            // data set instead of a stale one.
            anObject.DataSet = null;
            ReadDefinition(anObject);
            string status = Cntx.GetStrValue(anObject.ContextReference, "Status", false);
            AlfaDataSet ds = Cntx.GetDataSet(anObject.BaseReference,
                "XObjects1,XObjects2,YObjects1,YObjects2", "");
            if (ds.Count == 0)
            {
                return;
            }

            AlfaRefArray xObjectRefs = ds.GetColumnRefArray("XObjects1");
            // Merges both reference columns into one list; RemoveDuplications keeps an object
            // listed in both columns from appearing twice.
            xObjectRefs.Adjoin(ds.GetColumnRefArray("XObjects2"));
            xObjectRefs.RemoveDuplications();

            AlfaRefArray yObjectRefs = ds.GetColumnRefArray("YObjects1");
            yObjectRefs.Adjoin(ds.GetColumnRefArray("YObjects2"));
            yObjectRefs.RemoveDuplications();
            if (xObjectRefs.Count == 0 && yObjectRefs.Count == 0)
            {
                return;
            }

            // The data set named xObjects is built from yObjectRefs and sorted by Name. The one
            // named yObjects is built from xObjectRefs and sorted by LevelIDNum, which is then
            // dropped once the order is set.
            AlfaDataSet xObjects = Cntx.GetDataSet(yObjectRefs, "Name", "Name");
            AlfaDataSet yObjects = Cntx.GetDataSet(xObjectRefs, "LevelIDNum,LevelID,Name", "LevelIDNum");
            yObjects.RemoveColumn("LevelIDNum");
            // Merges LevelID and Name into the Name column, so the Name shown for these rows
            // carries the level ID as well.
            yObjects.JoinColumns("LevelID,Name", "Name");

            // Appends the other list, so yObjects ends up holding every object a demand may be
            // matched against.
            yObjects.AddDataSet(xObjects, false);

            AlfaRefArray yObjectsRefs = yObjects.GetRowsReferences();
            if (yObjectsRefs.Count == 0)
            {
                return;
            }

            // Falls back to Name,TargetDate as columns and Name as sort order when the view
            // defines none for Demand.
            string showProps = vx.GetClassShowProps("Demand");
            if (showProps == "")
            {
                showProps = "Name,TargetDate";
            }

            string sortProps = vx.GetClassSortProps("Demand");
            if (sortProps == "")
            {
                sortProps = "Name";
            }

            AlfaStrArray showNames = new AlfaStrArray(showProps, ',');
            showNames.AddPrefix("Demand.");
            AlfaStrArray sortNames = new AlfaStrArray(sortProps, ',');
            sortNames.AddPrefix("Demand.");

            AlfaSql denSql = new AlfaSql("Demand", showNames.ToCommaString() + ",DemandArch.Object", sortNames.ToCommaString());
            denSql.Join = "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR";
            // Opens an AND group so the optional status condition is combined with the object
            // condition; without a status only the object match applies.
            denSql.Where = "(AND ";
            // ContainsOR matches a demand row when its DemandArch.Object is any one of the listed
            // references.
            denSql.Where += "DemandArch.Object ContainsOR '" + yObjectsRefs.ToCommaString() + "' ";
            if (status != "")
            {
                denSql.Where += "Demand.Status ='" + status + "' ";
            }

            denSql.Where += ")";
            // Applies the current user's mandate mask, so demands the user holds no mandate for
            // are left out.
            denSql.Mandates = Cntx.UserMandateMask;
            ds = Cntx.GetDataSet(denSql);

            AlfaDataSet resDs = Cntx.CreateDataSet();
            resDs.Info = new AlfaDataSetInfo();
            resDs.Info.FixedColCount = vx.NumberOfFixedColumns;

            AlfaClass demandClass = Cntx.ModelSource.FindClassByName("Demand");
            // Rebuilt without the "Demand." prefix because GetProperty expects bare property
            // names; each result column is then named "Demand." plus the property name.
            showNames = new AlfaStrArray(showProps, ',');

            for (int i = 0; i < showNames.Count; i++)
            {
                AlfaProperty prop = demandClass.GetProperty(showNames[i]);
                resDs.AddColumn("Demand." + prop.Name, prop.Type, false);
                resDs.Info.CreateColInfo(Cntx.GetPropertyCaption(demandClass, prop, true), i);
            }

            resDs.AddColumn("Object", AlfaValueType.Reference, false);
            resDs.Info.CreateColInfo(SolTr.Translate("Object"), resDs.GetColIndex("Object"));

            AlfaDataSetRow denRow = null;

            // The prefix is added again so the copied names match the "Demand.X" columns of both
            // the query result and the result set.
            showNames.AddPrefix("Demand.");

            string names = showNames.ToCommaString();
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference denRef = ds[i].Reference;
                // The query returns one row per demand and linked object. A demand linked to
                // objects A and B arrives twice: the first row creates its tree row, the second
                // finds it by reference and reuses it.
                int denIndex = resDs.Rows.IndexOf(denRef);
                if (denIndex == -1)
                {
                    denRow = resDs.AddEmptyRow(denRef);
                    ds.CopyRowValues(ds[i], denRow, names);
                }
                else
                {
                    denRow = resDs[denIndex];
                }

                AlfaReference objRef = ds.GetReference(i, "DemandArch.Object");
                // Objects absent from yObjects are skipped, leaving the demand row without a
                // sub-row for them.
                int rowIndex = yObjects.Rows.IndexOf(objRef);
                if (rowIndex != -1)
                {
                    // Keeps a demand collapsed once it has at least one object sub-row.
                    denRow.IsExpanded = false;
                    AlfaDataSetRow objRow = denRow.CreateSubRow();
                    objRow.Reference = yObjects[rowIndex].Reference;
                    objRow[resDs.GetColIndex("Object")].Set(yObjects.GetString(rowIndex, "Name"));
                }
            }

            resDs.IsTree = true;
            anObject.DataSet = resDs;
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Error);
        }
    }
}
