/*
 * Draws a pie chart in which each direct ConsistsOf child unit of the base object becomes a slice
 * sized by how many Applications are owned, through ICTObject.Owner, by the units in that child's
 * recursive ConsistsOf tree. Children are fetched by one OR query and then queried one by one.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_ProvidedApplicationsPieChart : AlfaExecutable
    {
        public ORG_ProvidedApplicationsPieChart()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                AlfaRefArray refs = Cntx.GetRefArrayValue(anObject.BaseReference, "ConsistsOf");
                // With no child units the handler returns before creating a chart, so
                // GraphicObject is left unset.
                if (refs.Count == 0) return;

                AlfaSql sql = new AlfaSql("OrgaUnit", "Name,ShortName", "Name");
                sql.Where = "(OR";

                // One REFSTR equality term is appended per child reference; for two children the
                // filter reads (OR REFSTR = 'a' REFSTR = 'b').
                for (int i = 0; i < refs.Count; i++) sql.Where += " REFSTR = '" + refs[i] + "'";

                sql.Where += ")";

                AlfaDataSet ds = Cntx.GetDataSet(sql);



                AlfaPiechartGraphics chart = new AlfaPiechartGraphics();
                anObject.GraphicObject = chart;

                chart.Header = SolTr.Translate("Application Providers");

                int cSum = 0;

                for (int i = 0; i < ds.Count; i++)
                {
                    refs = Cntx.GetAllObjectsRecursive(ds[i].Reference, "ConsistsOf");

                    // Children whose recursive tree is empty are skipped and get no slice.
                    if (refs.Count == 0) continue;

                    sql = new AlfaSql("Application", "");
                    sql.Join = @"INNERJOIN ICTObject ON Application.ICTObject = ICTObject.REFSTR
INNERJOIN OrgaUnit ON ICTObject.Owner = OrgaUnit.REFSTR";
                    sql.Where = "(OR";

                    for (int j = 0; j < refs.Count; j++) sql.Where += " OrgaUnit.REFSTR = '" + refs[j] + "'";

                    sql.Where += ")";

                    AlfaDataSet rds = Cntx.GetDataSet(sql);

                    // Units whose subtree owns no applications are also left out rather than shown
                    // as empty slices.
                    if (AlfaDataSet.IsNullOrEmpty(rds)) continue;

                    cSum += rds.Count;

                    AlfaPiechartItem item = new AlfaPiechartItem(rds.Count);

                    item.Text = ds.GetString(i, "Name");

                    string sname = ds.GetString(i, "ShortName");
                    // A non-empty ShortName is appended in parentheses directly after the name.
                    if (sname != "") item.Text += "(" + sname + ")";

                    // Storing the unit reference on the slice links it back to that organisation
                    // unit.
                    item.Reference = ds[i].Reference;
                    chart.PiechartData.Add(item);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
