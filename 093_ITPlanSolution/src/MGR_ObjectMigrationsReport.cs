/*
 * Reports the migrations in which the base object takes part as the From or To end of a
 * MigrationLink. Migrations whose owning Project has a type other than "Project" are dropped,
 * while those with no owner or an empty type are kept. Two helper columns are added to the query
 * for filtering and deduplication and are removed before column captions are built. Duplicating a
 * migration from this view creates a link that ties the new instance to the base object as input
 * or output.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;
using System.Text;

namespace ITPlanSolution
{
    [AlfaCore.AlfaClassAttribute("PresentationObjectHandler")]
    public class MGR_ObjectMigrationsReport : ObjectRelationDataSet
    {
        public MGR_ObjectMigrationsReport()
        {
        }



        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(PrideRen.AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                // The class is kept because it is used later to turn column names back into
                // property captions.
                AlfaCore.AlfaClass cls = Cntx.ModelSource.FindClassByName("Migration");

                if (cls == null)
                    return;

                ReadDefinition(anObject);

                var vxEntry = vx.Entries.Find("Migration");

                if (vxEntry == null)
                    return;


                QuanoLix.AlfaStrArray showProps = new QuanoLix.AlfaStrArray(vxEntry.ShowProps, ',');
                QuanoLix.AlfaStrArray sortProps = new QuanoLix.AlfaStrArray(vxEntry.SortProps, ',');

                // The prefixes are needed because the joins bring in columns of other classes, so
                // every property must be qualified.
                showProps.AddPrefix("Migration.");
                sortProps.AddPrefix("Migration.");
                showProps.Add("Project.Type"); // for filtering
                showProps.Add("Migration.REFSTR"); // for removing duplications

                AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("Migration", showProps.ToCommaString(), sortProps.ToCommaString());

                // The inner join gives one row per matching link. The left join keeps migrations
                // that have no owning project; for those, Project.Type is empty.
                sql.Join = "INNERJOIN MigrationLink ON MigrationLink.Migration = Migration.REFSTR\r\nLEFTJOIN Project ON Project.REFSTR = Migration.Owner";

                // Uses a prefix OR form that tests the same escaped reference against both link
                // ends.
                sql.Where = string.Format("(OR MigrationLink.From = '{0}' MigrationLink.To = '{0}')", AlfaCore.AlfaSql.GetSqlString(anObject.BaseReference?.ToString() ?? ""));

                AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(sql);

                // A migration reached through several links, or as both From and To, is collapsed
                // to a single row.
                ds = ds.RemoveDuplications("Migration.REFSTR");

                // remove irrelevant Migrations
                for (int i = ds.Count - 1; i >= 0; i--)
                {
                    string projectType = ds.GetString(i, "Project.Type");

                    if (!string.IsNullOrEmpty(projectType) && projectType != "Project")
                        ds.Rows.RemoveAt(i);
                }

                // Removed before the info is built, so column indexes refer only to the visible
                // columns.
                ds.RemoveColumn("Project.Type");
                ds.RemoveColumn("Migration.REFSTR");

                ds.Info = new AlfaCore.AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;

                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    // Splits a name such as "Migration.Name" into two parts. Columns that do not
                    // split into exactly two parts, or whose second part is not a Migration
                    // property, get no column info.
                    QuanoLix.AlfaStrArray tmp = new QuanoLix.AlfaStrArray(ds.Columns[i], '.');

                    if (tmp.Count == 2)
                    {
                        AlfaCore.AlfaProperty prop = cls.GetProperty(tmp[1]);

                        if (prop != null)
                        {
                            ds.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop, true), i);
                        }
                    }
                }

                anObject.DataSet = ds;
            }
            catch (System.Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }

        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo, QuanoLix.AlfaReference aSrcRef)
        {
            try
            {
                // The choice depends on the button name, not on anInfo.Name.
                String sAction = anInfo.Button.Name;

                switch (sAction) {
                    case "CreateInput":
                        InitializeMigrationLink(aSrcRef, anInfo.Instance, anObject.BaseReference, true);
                        break;
                    case "CreateOutput":
                        InitializeMigrationLink(aSrcRef, anInfo.Instance, anObject.BaseReference, false);
                        break;
                }
            }
            catch (System.Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }

        private void InitializeMigrationLink(QuanoLix.AlfaReference aMigrationRef, AlfaCore.AlfaInstance aLinkInst, QuanoLix.AlfaReference anObjRef, bool bInput)
        {
            // aMigrationRef is the source of the duplication. With bInput true the base object
            // goes into To; with bInput false it goes into From.
            aLinkInst.PutValue("Migration", aMigrationRef);

            string sObjRel = "From";

            if (bInput)
                sObjRel = "To";

            aLinkInst.PutValue(sObjRel, anObjRef);
        }
    }
}
