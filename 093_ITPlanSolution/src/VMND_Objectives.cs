/*
 * Lists the objectives of the base value node, with columns taken from the view definition read by
 * ReadDefinition. Show and sort properties default to Name and Description, and to Name, when the
 * definition lists none. Each result column gets a caption and width from its class property.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class VMND_Objectives : ObjectRelationDataSet {
    public VMND_Objectives() : base() {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject) {
        try {
            //set the default DataSet...
            anObject.DataSet = null;
            ReadDefinition(anObject);
            // Without a definition the DataSet stays null.
            if (vx == null) {
                return;
            }

            string showProps = vx.GetClassShowProps("VMObjective");
            //Add the class name to all properties...
            AlfaStrArray showPropsAll = new AlfaStrArray(showProps, ',');
            if (showPropsAll.Count == 0) {
                showPropsAll.Add("Name");
                showPropsAll.Add("Description");
            }

            // Properties are qualified with the class, e.g. Name becomes VMObjective.Name.
            showPropsAll.AddPrefix("VMObjective.");
            showProps = showPropsAll.ToCommaString();

            string sortProps = vx.GetClassSortProps("VMObjective");
            AlfaStrArray sortPropsAll = new AlfaStrArray(sortProps, ',');
            if (sortPropsAll.Count == 0) {
                sortPropsAll.Add("Name");
            }

            sortPropsAll.AddPrefix("VMObjective.");
            sortProps = sortPropsAll.ToCommaString();
            AlfaSql sql = new AlfaSql("VMObjective", showProps, sortProps);
            sql.SetVersion5();
            // Only objectives whose ValueNode is the base reference; single quotes are doubled for
            // the SQL literal.
            sql.Where = "VMObjective.ValueNode = '" +
                        Convert.ToString(anObject.BaseReference).Replace("'", "''") + "'";
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            ds.Info = new AlfaDataSetInfo();
            ds.Info.FixedColCount = vx.NumberOfFixedColumns;
            for (int i = 0; i < ds.Columns.Count; i++) {
                // Splits a column name such as VMObjective.Name into class and property;
                // sortPropsAll is reused as scratch here.
                sortPropsAll = new AlfaStrArray(ds.Columns[i], '.');
                AlfaClass cls = Cntx.FindClassByName(sortPropsAll[0]);
                // Columns whose class or property is not found get no column info.
                if (cls is null) {
                    continue;
                }

                AlfaProperty at = cls.GetProperty(sortPropsAll[1]);
                if (at is null) {
                    continue;
                }

                string caption = Cntx.GetPropertyCaption(cls, at, true);
                int width = AlfaDataSet.GetDataSetColDefaultWidth(at);
                ds.Info.CreateColInfo(caption, i, width);
            }

            anObject.DataSet = ds;
        }
        catch ( Exception e ) {
            anObject.ErrorState.Set(e, AppError.Warning);
        }
    }
}
