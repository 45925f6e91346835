/*
 * Loads the deployments related to the object the view is opened on and shows them with the
 * columns and sort order from the view definition. The class of that object decides the query. For
 * an ICT object, it finds deployments whose application belongs to that ICT object. For an
 * application group, it finds deployments of the group's applications, and for a domain,
 * deployments of the domain's applications. Each early return leaves the data set null, as set at
 * the start.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class APPG_Deployments : ObjectRelationDataSet
    {
        public APPG_Deployments()
            : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so an early return or an error shows no rows from an earlier
                // load.
                anObject.DataSet = null;

                ReadDefinition(anObject);

                string sClassName = Cntx.GetClassName(anObject.BaseReference);

                AlfaRefArray arrDepRefs = new AlfaRefArray();
                switch (sClassName)
                {
                    case "ICTObject":
                        {
                            arrDepRefs = DeploymentManager.GetICTObjectDeployments(Cntx, anObject.BaseReference);

                            // Two joins link each deployment to its application and each
                            // application to its ICT object, so the filter can match this ICT
                            // object.
                            AlfaSql oSql = new AlfaSql("Deployment");
                            oSql.Join = "INNERJOIN Application ON Deployment.Object = Application.REFSTR" +
                                        "\r\nINNERJOIN ICTObject ON Application.ICTObject = ICTObject.REFSTR";
                            oSql.Where = "ICTObject.REFSTR = '" + anObject.BaseReference?.ToString() + "'";
                            arrDepRefs = Cntx.GetDataSet(oSql).GetRowsReferences();
                            break;
                        }
                    case "ApplicationGroup":
                        {
                            arrDepRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "Applications");
                            // A group with no applications returns before querying, so the
                            // CONTAINSOR filter is never built from an empty list.
                            if (arrDepRefs.Count == 0)
                            {
                                return;
                            }
                            AlfaSql oSql = new AlfaSql("Deployment");
                            oSql.Where = "Object CONTAINSOR '" + arrDepRefs.ToCommaString() + "'";
                            arrDepRefs = Cntx.GetDataSet(oSql).GetRowsReferences();
                            break;
                        }
                    case "Domain":
                        {
                            AlfaSql oSql = new AlfaSql("Application");
                            oSql.Where = "Domain = '" + anObject.BaseReference?.ToString() + "'";
                            arrDepRefs = Cntx.GetDataSet(oSql).GetRowsReferences();
                            // As for groups, a domain with no applications returns before the
                            // deployment query.
                            if (arrDepRefs.Count == 0)
                            {
                                return;
                            }
                            oSql = new AlfaSql("Deployment");
                            oSql.Where = "Object CONTAINSOR '" + arrDepRefs.ToCommaString() + "'";
                            arrDepRefs = Cntx.GetDataSet(oSql).GetRowsReferences();
                            break;
                        }
                }
                if (arrDepRefs.Count == 0)
                {
                    return;
                }
                AlfaDataSet ds = Cntx.GetDataSet(arrDepRefs, vx.GetDataSetColumns(), vx.SortProps);

                vx.CreateDataSetInfo(ds);
                anObject.DataSet = ds;
            }
            catch (System.Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }
    }
}
