/*
 * Builds a flat report of all applications, optionally filtered by the context field Status. Each
 * application row shows "Name Version", its state and the name of the unit owning its ICTObject.
 * It is followed by one extra row per business service the application provides. ICTObject owners
 * and unit names are bulk-loaded once up front, so the per-application owner lookup is only an
 * in-memory IndexOf. The services, however, are queried once per application.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class APP_ApplicationsReport : AlfaExecutable
{
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
        try
        {
            //Recupero i dati dal contesto
            var state = Cntx.GetStrValue(anObject.ContextReference, "Status", false);

            //Creo il primo dataset con la lista dei dati
            var appSQL = new AlfaSql("Application", "Name,Version,ObjectState,ICTObject", "Name,Version");

            // Every application is read, sorted by name then version; the state filter is applied
            // later in the loop, not in this query.
            var appDS = Cntx.GetDataSet(appSQL);

            // Two bulk loads follow: application to ICTObject gives each ICTObject's Owner, then
            // the distinct owners give the unit names. The lookups in the loop search these two
            // datasets by reference.
            var ictObjectRefArr = appDS.GetColumnRefArray("ICTObject");
            ictObjectRefArr.RemoveDuplications();
            var ownerDS = Cntx.GetDataSet(ictObjectRefArr, "Owner", "");

            var orgaUnitRefArr = ownerDS.GetColumnRefArray("Owner");
            orgaUnitRefArr.RemoveDuplications();
            var resultDS = Cntx.GetDataSet(orgaUnitRefArr, "Name", "");

            //Creo il dataset da visualizzare
            var dataSet = Cntx.CreateDataSet("", "");
            dataSet.AddColumn("Application", AlfaValueType.Text, false);
            dataSet.AddColumn("State", AlfaValueType.Text, false);
            dataSet.AddColumn("Owner", AlfaValueType.Text, false);
            dataSet.AddColumn("Service", AlfaValueType.Text, false);

            //Per ogni row dell'applicazione creo una riga con i dati necessari
            for (var i = 0; i < appDS.Count; i++)
            {
                // An empty Status means no filter. Otherwise the match ignores case, so a context
                // value "active" keeps rows whose state is "Active".
                if (state != "" && !string.Equals(appDS.GetString(i, "ObjectState", false), state, StringComparison.OrdinalIgnoreCase)) { continue; }

                // The application row is referenced by the application, and the later SetValue
                // calls write to index Count - 1, the row just added.
                dataSet.AddEmptyRow(appDS[i].Reference);
                // Name and Version are joined with a space, so "CRM" with version "2.1" reads "CRM
                // 2.1".
                dataSet.SetValue(dataSet.Count - 1, "Application", appDS.GetCombinedString(i, "Name,Version", " ", true));
                dataSet.SetValue(dataSet.Count - 1, "State", appDS.GetString(i, "ObjectState", false));

                //Recupero l'unità organizzativa dell'ICTObject (se esiste)
                var ictObjRef = appDS.GetReference(i, "ICTObject");
                // The owner is filled only when every link resolves: the ICTObject is set and
                // loaded, its Owner is set, and that unit was loaded. Otherwise the Owner cell
                // stays empty.
                if (!ictObjRef.IsEmpty)
                {
                    var pos = ownerDS.Rows.IndexOf(ictObjRef);
                    if (pos != -1) //Se l'ICTObject è stato trovato
                    {
                        ictObjRef = ownerDS.GetReference(pos, "Owner");
                        if (!ictObjRef.IsEmpty)
                        {
                            pos = resultDS.Rows.IndexOf(ictObjRef);
                            if (pos != -1) //Se l'unità organizzativa è stata trovata allora la inserisco nel dataset
                            {
                                dataSet.SetValue(dataSet.Count - 1, "Owner", resultDS.GetString(pos, "Name"));
                            }
                        }
                    }
                }

                //Cerco i business service ad esso associato
                appSQL = new AlfaSql("BusinessService", "Name", "Name")
                {
                    Where = "Provider Contains '" + appDS[i].Reference + "'"
                };
                var appSupDS = Cntx.GetDataSet(appSQL);

                for (var j = 0; j < appSupDS.Count; j++)
                {
                    // Service rows are separate rows placed after their application row and carry
                    // the service reference. Only the Service column is filled, so they show up as
                    // indented entries.
                    dataSet.AddEmptyRow(appSupDS[j].Reference);
                    dataSet.SetValue(dataSet.Count - 1, "Service", appSupDS.GetString(j, "Name"));
                }
            }

            //Setto le info del dataset
            dataSet.Info = new AlfaDataSetInfo();

            // The columns are looked up by name, so headers stay correct if the AddColumn order
            // changes; widths are 30, 10, 30 and 30.
            dataSet.Info.CreateColInfo(SolTr.Translate("Application"), dataSet.Columns.IndexOf("Application"), 30, true);
            dataSet.Info.CreateColInfo(SolTr.Translate("Object State"), dataSet.Columns.IndexOf("State"), 10, true);
            dataSet.Info.CreateColInfo(SolTr.Translate("Owner"), dataSet.Columns.IndexOf("Owner"), 30, true);
            dataSet.Info.CreateColInfo(SolTr.Translate("Business Service"), dataSet.Columns.IndexOf("Service"), 30, true);

            anObject.DataSet = dataSet;
        }
        catch (Exception exc)
        {
            anObject.ErrorState.Set(exc);
        }
    }
}
