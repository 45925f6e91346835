/*
 * Lists the business services needed by the base object's Function whose provider is an
 * Application, one row per service. Each row is filled with properties of the providing
 * application and a Consumed flag. Consumed services get a ticked flag; the rest are greyed.
 * OnExecuteAction adds or removes the selected service references in the base object's
 * ConsumedServices relation; a later OnGetData shows the change.
 */
using System;
using System.Text;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    // ------------------------- BSVC_ConsumedServices -------------------------

    [AlfaClass("PresentationObjectHandler")]
    public class BSVC_ConsumedServices : ObjectRelationDataSet
    {
        public BSVC_ConsumedServices()
            : base()
        {
        }

        #region AlfaExecutable Members

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first so that an exception caught below leaves no stale table on the
                // view.
                anObject.DataSet = null;
                // Called before any use of vx further down.
                ReadDefinition(anObject);

                // referencja do biznesowej funkcji
                AlfaReference funRef = Cntx.GetRefValue(anObject.BaseReference, "Function");

                // business service'y wymagane przez bieżącą funkcję
                AlfaClass appClass = Cntx.ModelSource.FindClassByName("Application");
                // Keeps services whose Function contains funRef and whose Provider is of the
                // Application class, sorted by Name.
                AlfaSql sql = new AlfaSql("BusinessService", "Name,Caption,Provider", "Name");
                sql.Where = "(AND Function Contains '" + funRef.ToString() + "' Provider TypeOf '" 
                    + appClass.Id.ToString() + "')";
                AlfaDataSet serDs = Cntx.GetDataSet(sql);
                BusinessServiceManager.ReplaceNameWithCaption(Cntx, serDs, "Name", "Caption");
                AlfaRefArray arr = serDs.GetColumnRefArray("Provider");
                // Each providing application is then loaded only once, even when it provides
                // several services.
                arr.RemoveDuplications();

                // usługi dostarczane przez system docelowy posortowane jak tamte
                AlfaDataSet csDs = Cntx.GetDataSet(arr, vx.GetDataSetColumns(), vx.SortProps);
                // usługi wymagane przez wybrany system docelowy
                AlfaRefArray consRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "ConsumedServices");

                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("Service", AlfaValueType.String, false);

                // Column layout: 0 is "Service", 1..n are these properties in list order, and the
                // last is "Consumed"; this is why properties are written at j + 1.
                AlfaStrArray pArr = new AlfaStrArray(vx.GetDataSetColumns(), ',');
                for (int i = 0; i < pArr.Count; i++)
                {
                    AlfaProperty prop = appClass.GetProperty(pArr[i]);
                    if (prop == null)
                    {
                        // An unknown property name aborts the whole view, which then shows the
                        // error.
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Property {0}" +
                            " does not exist in the object class Application."), pArr[i]));
                    }
                    ds.AddColumn(pArr[i], prop.Type, false);
                }

                ds.AddColumn("Consumed", AlfaValueType.Boolean, false);

                for (int i = 0; i < serDs.Count; i++)
                {
                    // każdy wiersz odpowiada business service'owi                    
                    AlfaDataSetRow row = ds.AddEmptyRow(serDs[i].Reference);
                    row[0].Set(serDs.GetString(i, "Name"));
                    // znajdź target system dostarczający tę usługę
                    AlfaReference target = serDs.GetReference(i, "Provider");
                    int ind = csDs.Rows.IndexOf(target);
                    // A service whose provider is not in csDs keeps only its name and is neither
                    // greyed nor ticked.
                    if (ind == -1)
                    {   // jeżeli nie znaleziono - pozostaw pusty wiersz
                        continue;
                    }
                    // przeniesienie właściwości target systemu
                    for (int j = 0; j < pArr.Count; j++)
                    {
                        row[j + 1].Set(csDs.GetValue(ind, pArr[j]));
                    } 
                    // Services not in ConsumedServices are greyed; consumed ones get a true
                    // Consumed cell.
                    if (consRefs.IndexOf(serDs[i].Reference) == -1)
                    {
                        row.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Gray);
                    }
                    else
                    {   // chcemy widzieć "V"
                        row[ds.Columns.IndexOf("Consumed")].Set(new AlfaBoolValue(true));
                    }
                }
                // informacje o wyglądzie tabeli
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    // Column headers are the translated column names, including the property names
                    // taken from vx.
                    ds.Info.CreateColInfo(SolTr.Translate(ds.Columns[i]), i);
                }
                // dane - do wyświetlenia
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The presentation object must be an AlfaPresentationDataSet; the cast happens outside
            // the try block.
            AlfaPresentationDataSet apds = (AlfaPresentationDataSet)anObject;
            try
            {
                // With no data or no selection the action does nothing.
                if (apds.DataSet == null || apds.DataSet.Count == 0)
                {
                    return;
                }
                AlfaRefArray selRefs = anObject.GetSelection();
                if (selRefs.Count == 0)
                {
                    return;
                }

                // The current relations are read once. Attach adds only services not yet related,
                // and Detach removes only related ones, so repeating an action changes nothing.
                AlfaRefArray rArr = Cntx.GetRefArrayValue(apds.BaseReference, "ConsumedServices");
                switch (anInfo.Name)
                {
                    case "Attach":
                        for (int i = 0; i < selRefs.Count; i++)
                        {
                            if (rArr.IndexOf(selRefs[i]) == -1)
                            {
                                Cntx.AddRelation(apds.BaseReference, "ConsumedServices", selRefs[i]);
                            }
                        }
                        break;
                    case "Detach":
                        for (int i = 0; i < selRefs.Count; i++)
                        {
                            if (rArr.IndexOf(selRefs[i]) != -1)
                            {
                                Cntx.RemoveRelation(apds.BaseReference, "ConsumedServices", selRefs[i]);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                apds.ErrorState.Set(ex);
            }
        }

        #endregion
    }
}
