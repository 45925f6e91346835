/*
 * Builds a read-only table of the objects that link the current domain with other domains. The
 * object types come from DomainManager. Each object assigned to another domain but associated with
 * this one gives one row. Each object assigned here gives one row per other domain it is
 * associated with. Each row shows the translated class caption, the object name, the assigned
 * domain and the associated domain.
 */
using System;
using System.Text;
using QuanoLix;
using PrideRen;
using MibeNor;
using AlfaCore;
using System.Security.Cryptography;

/*
Represents Domain Interrelationships presentation.
*/

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DOM_DomainInterrelationships : AlfaExecutable
    {
        public DOM_DomainInterrelationships() {}

        /// <summary>
        /// Fills the presentation with the cross-domain rows for the base domain.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so a failure leaves the presentation without data.
                anObject.DataSet = null;

                AlfaReference domainRef = anObject.BaseReference;

                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("ClassName", AlfaValueType.String, true);
                ds.AddColumn("Object", AlfaValueType.String, true);
                ds.AddColumn("PrimaryDomain", AlfaValueType.String, true);
                ds.AddColumn("AssocDomain", AlfaValueType.String, true);

                DomainManager domMng = new DomainManager(Cntx);
                String domainName = Cntx.GetStrValue(domainRef, "Name");

                //get objects assigned to domain
                for (int i = 0; i < domMng.ObjectTypes.Count; i++)
                {
                    // Object types with no matching class are skipped.
                    AlfaClass cls = Cntx.FindClassByName(domMng.ObjectTypes[i]);
                    if (cls == null)
                        continue;

                    AlfaDataSet arr = domMng.GetDomainObjectsDataSet(domainRef, cls.Name, (AlfaReference)null, (AlfaProperty)null);
                    for (int j = 0; j < arr.Count; j++)
                    {
                        // A non-"Primary" row means the object belongs primarily to another domain
                        // and is only associated with this one. That other domain's name fills the
                        // assigned column.
                        if (arr[j].Category != "Primary")
                        {
                            ds.AddEmptyRow();
                            ds[ds.Count - 1].Reference = arr[j].Reference;
                            ds.PutValue(ds.Count - 1, "ClassName", Tr.TranslateMM(cls.Caption));
                            ds.PutValue(ds.Count - 1, "Object", arr.GetString(j, cls.Name + ".Name"));
                            ds.PutValue(ds.Count - 1, "PrimaryDomain", arr.GetString(j, "Domain.Name"));
                            ds.PutValue(ds.Count - 1, "AssocDomain", domainName);
                        }
                        else
                        {
                            AlfaSql sql = new AlfaSql("Domain", "Name", "Name");
                            // Finds the other domains, excluding this one by reference string,
                            // whose AssociatedObjects contain this object.
                            sql.Where = "(AND REFSTR NOT LIKE '" + domainRef + "' AssociatedObjects ContainsOR '" + arr[j].Reference + "')";
                            AlfaDataSet arr2 = Cntx.GetDataSet(sql);

                            // One row per such domain; a primary object associated with no other
                            // domain produces no row.
                            for (int k = 0; k < arr2.Count; k++)
                            {
                                ds.AddEmptyRow();
                                ds[ds.Count - 1].Reference = arr[j].Reference;
                                ds.PutValue(ds.Count - 1, "ClassName", Tr.TranslateMM(cls.Caption));
                                ds.PutValue(ds.Count - 1, "Object", arr.GetString(j, cls.Name + ".Name"));
                                ds.PutValue(ds.Count - 1, "PrimaryDomain", domainName);
                                ds.PutValue(ds.Count - 1, "AssocDomain", arr2.GetString(k, "Name"));
                            }
                        }
                    }
                }

                // Column headers are set only for the four visible columns, with row numbers
                // hidden.
                ds.Info = new AlfaDataSetInfo();
                ds.Info.ShowRowNumbers = false;
                ds.Info.CreateColInfo(SolTr.Translate("Class Name"), ds.Columns.IndexOf("ClassName"));
                ds.Info.CreateColInfo(SolTr.Translate("Object"), ds.Columns.IndexOf("Object"));
                ds.Info.CreateColInfo(SolTr.Translate("Assigned to Domain"), ds.Columns.IndexOf("PrimaryDomain"));
                ds.Info.CreateColInfo(SolTr.Translate("Associated with Domain"), ds.Columns.IndexOf("AssocDomain"));

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                // Any exception is recorded on the presentation, which keeps the null DataSet set
                // at the start.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
