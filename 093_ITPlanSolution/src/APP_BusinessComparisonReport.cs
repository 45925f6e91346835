/*
 * Builds a two-branch tree comparing the business footprint of the base object with the object
 * named in the context field CompareTo. For an Application each side is that application; for an
 * ApplicationGroup each side is the group's Applications. For each side it loads the referenced
 * processes, business supports, business services and business data. Each side becomes one top row
 * with a category sub-row per non-empty aspect. An aspect item gets "x" in the Overlap column when
 * the other side has the same item. Processes and business data match by reference, services by
 * Function, and supports by the (XObject, YObject) pair.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class APP_BusinessComparisonReport : AlfaExecutable
{
    /// <summary>
    /// Kept on the handler instance: only the first OnGetData call through this instance expands
    /// every tree row, and later calls keep the narrower expansion.
    /// </summary>
    private bool bInitialized;

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
        try
        {
            anObject.DataSet = null;

            var sClass = Cntx.GetClassName(anObject.BaseReference);
            var compareToRef = Cntx.GetRefValue(anObject.ContextReference, "CompareTo");

            if (compareToRef.IsEmpty) { return; } //Controllo di validità

            var ref1Array = new AlfaRefArray();
            var ref2Array = new AlfaRefArray();
            // For any other class both arrays stay empty, so each side's IN lists fall back to the
            // literal below and the category queries run without these references.
            switch (sClass)
            {
                case "Application":
                    ref1Array.Add(anObject.BaseReference);
                    ref2Array.Add(compareToRef);
                    break;
                case "ApplicationGroup":
                    ref1Array = Cntx.GetRefArrayValue(anObject.BaseReference, "Applications");
                    ref2Array = Cntx.GetRefArrayValue(compareToRef, "Applications");
                    break;
            }

            var sSql = new AlfaSql("BusinessProcess", "LevelIDNum,LevelID,Name", "LevelIDNum");
            Cntx.GetDataSet(sSql);

            sSql = new AlfaSql("OrgaUnit", "Name", "Name");
            Cntx.GetDataSet(sSql);

            sSql = new AlfaSql("MarketProduct", "Name,Version", "");
            Cntx.GetDataSet(sSql);

            // The two headings come from this dataset: row 0 labels the base top row and row 1 the
            // compared top row.
            var tempArray = new AlfaRefArray(anObject.BaseReference);
            tempArray.Add(compareToRef);

            var appDS = Cntx.GetDataSet(tempArray, "Name,Version", "");

            // Exactly two rows are required because both top rows read their heading by index 0
            // and 1.
            if (appDS.Count != 2) //Controllo di validità
            {
                return;
            }

            // An empty reference array is replaced by a fixed literal list so that every "IN"
            // clause below still receives a list.
            var aaSlowerdRef = "('none')";
            if (ref1Array.Count != 0)
            {
                aaSlowerdRef = ref1Array.ToString_AQL();
            }

            var bSlowerdRef = "('none')";
            if (ref2Array.Count != 0)
            {
                bSlowerdRef = ref2Array.ToString_AQL();
            }

            // Only support rows with both XObject and YObject set are read. The left joins resolve
            // YObject as either an OrgaUnit or a MarketProduct and XObject as either a
            // BusinessProcess or a Domain; the joins that don't apply yield empty names.
            var bsAppSlowerdDS = new AlfaSql("BusinessSupport", "BusinessSupport.XObject,BusinessSupport.YObject,OrgaUnit.Name,MarketProduct.Name,BusinessProcess.LevelID,BusinessProcess.Name,Domain.LevelID,Domain.Name")
            {
                Join = "LEFTJOIN OrgaUnit ON OrgaUnit.REFSTR = BusinessSupport.YObject" + "\r\n" +
                       "LEFTJOIN MarketProduct ON MarketProduct.REFSTR = BusinessSupport.YObject" + "\r\n" +
                       "LEFTJOIN BusinessProcess ON BusinessProcess.REFSTR = BusinessSupport.XObject" + "\r\n" +
                       "LEFTJOIN Domain ON Domain.REFSTR = BusinessSupport.XObject",
                Where = "(AND BusinessSupport.XObject IS NOT NULL BusinessSupport.YObject IS NOT NULL BusinessSupport.Object IN " + aaSlowerdRef + ")"
            };
            var supAppSlowerdDS = Cntx.GetDataSet(bsAppSlowerdDS);

            // Same query as above for the compared side, so the two support datasets can be
            // matched column for column.
            var bsOiSlowerdDS = new AlfaSql("BusinessSupport", "BusinessSupport.XObject,BusinessSupport.YObject,OrgaUnit.Name,MarketProduct.Name,BusinessProcess.LevelID,BusinessProcess.Name,Domain.LevelID,Domain.Name")
            {
                Join = "LEFTJOIN OrgaUnit ON OrgaUnit.REFSTR = BusinessSupport.YObject" + "\r\n" +
                       "LEFTJOIN MarketProduct ON MarketProduct.REFSTR = BusinessSupport.YObject" + "\r\n" +
                       "LEFTJOIN BusinessProcess ON BusinessProcess.REFSTR = BusinessSupport.XObject" + "\r\n" +
                       "LEFTJOIN Domain ON Domain.REFSTR = BusinessSupport.XObject",
                Where = "(AND BusinessSupport.XObject IS NOT NULL BusinessSupport.YObject IS NOT NULL BusinessSupport.Object IN " + bSlowerdRef + ")"
            };
            var supApp2DS = Cntx.GetDataSet(bsOiSlowerdDS);

            // Business data reached through BusinessDataUsage; UniqueRows keeps an item used by
            // several applications of a group from appearing more than once.
            var bdAppSlowerdSql = new AlfaSql("BusinessData", "BusinessData.Name,BusinessData.Version", "BusinessData.Name,BusinessData.Version")
            {
                Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Data = BusinessData.REFSTR",
                Where = "BDU.Object IN " + aaSlowerdRef,
                UniqueRows = true
            };
            var bdAppSlowerdDS = Cntx.GetDataSet(bdAppSlowerdSql);

            var bdOiSlowerdSql = new AlfaSql("BusinessData", "BusinessData.Name,BusinessData.Version", "BusinessData.Name,BusinessData.Version")
            {
                Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Data = BusinessData.REFSTR",
                Where = "BDU.Object IN " + bSlowerdRef,
                UniqueRows = true
            };
            var bdOiSlowerdDS = Cntx.GetDataSet(bdOiSlowerdSql);

            var bsAppDS = new AlfaSql("BusinessService", "Name,Function", "Name")
            {
                Where = "Provider IN " + aaSlowerdRef
            };
            var serAppDS = Cntx.GetDataSet(bsAppDS);

            var bsOiSlowerdsDS = new AlfaSql("BusinessService", "Name,Function", "Name")
            {
                Where = "Provider IN " + bSlowerdRef
            };
            var serOiDS = Cntx.GetDataSet(bsOiSlowerdsDS);

            // Services are matched across sides by their Function, not by service reference, so
            // these arrays hold the functions of each side.
            var serAppArray = serAppDS.GetColumnRefArray("Function");
            var serOiArray = serOiDS.GetColumnRefArray("Function");

            // Processes are resolved in two steps: read each application's Processes property,
            // flatten and deduplicate it, then load level and name sorted by LevelIDNum. For an
            // empty side the references are empty, so its process dataset holds no rows.
            var prAppDS = Cntx.GetDataSet(ref1Array, "Processes", "");
            var prOiDS = Cntx.GetDataSet(ref2Array, "Processes", "");
            ref1Array = prAppDS.GetColumnRefArray("Processes");
            ref2Array = prOiDS.GetColumnRefArray("Processes");
            ref1Array.RemoveDuplications();
            ref2Array.RemoveDuplications();

            var prAppSlowerdDS = Cntx.GetDataSet(ref1Array, "LevelIDNum,LevelID,Name", "LevelIDNum");
            var prOiSlowerdDS = Cntx.GetDataSet(ref2Array, "LevelIDNum,LevelID,Name", "LevelIDNum");

            //Creo il dataset da visualizzare
            var dataSet = Cntx.CreateDataSet("", "");
            dataSet.IsTree = true;
            dataSet.AddColumn(sClass, AlfaValueType.Text, false);
            dataSet.AddColumn("Category", AlfaValueType.Text, false);
            dataSet.AddColumn("Overlap", AlfaValueType.Text, false);

            dataSet.Info = new AlfaDataSetInfo();
            dataSet.Info.CreateColInfo(SolTr.Translate(sClass), 0, 30);
            dataSet.Info.CreateColInfo(SolTr.Translate("Business Aspect"), 1, 60);
            dataSet.Info.CreateColInfo(SolTr.Translate("Overlap"), 2, 10);

            //Riferimento riga applicazione
            var dataSetRowInfo = DSStyle.GetCategoryInfo(dataSet);
            var dataSetRow = dataSet.AddEmptyRow();
            dataSetRow.Reference = anObject.BaseReference;
            dataSetRow.RowInfo = dataSetRowInfo;
            dataSetRow[0].Set(appDS.GetCombinedString(0, "Name,Version", " ", true));

            //Se esistono processi collegati all'applicazione di riferimento
            if (prAppSlowerdDS.Count > 0)
            {
                var categoryDataSetRow = dataSetRow.CreateSubRow();
                categoryDataSetRow[1].Set(SolTr.Translate("Reference Business Processes"));
                categoryDataSetRow.RowInfo = dataSetRowInfo;

                for (var i = 0; i < prAppSlowerdDS.Count; i++)
                {
                    var childDataSetRow = categoryDataSetRow.CreateSubRow();
                    childDataSetRow.Reference = prAppSlowerdDS[i].Reference;
                    childDataSetRow[1].Set(prAppSlowerdDS.GetCombinedString(i, "LevelID,Name", " ", true));
                    // A process is marked as shared when its reference appears among the other
                    // side's processes.
                    if (prOiSlowerdDS.Rows.IndexOf(childDataSetRow.Reference) != -1) { childDataSetRow[2].Set("x"); }
                }
            }

            //Se esistono supporti all'applicazione di riferimento
            if (supAppSlowerdDS.Count > 0)
            {
                var categoryDataSetRow = dataSetRow.CreateSubRow();
                categoryDataSetRow[1].Set(SolTr.Translate("Business Support"));
                categoryDataSetRow.RowInfo = dataSetRowInfo;

                for (var i = 0; i < supAppSlowerdDS.Count; i++)
                {
                    var childDataSetRow = categoryDataSetRow.CreateSubRow();
                    // Support rows of the two sides are different records. So overlap is tested on
                    // the (XObject, YObject) pair, and both must be equal on the same row of the
                    // other side.
                    var refX = supAppSlowerdDS.GetReference(i, "BusinessSupport.XObject");
                    var refY = supAppSlowerdDS.GetReference(i, "BusinessSupport.YObject");
                    var tempStr = "";
                    // The label is the Y side, organisational unit else market product, then " /
                    // ", then the X side, process else domain. For example, "Sales / 1.2 Order
                    // Entry".
                    var sTemp = supAppSlowerdDS.GetString(i, "OrgaUnit.Name");
                    if (string.IsNullOrEmpty(sTemp))
                    {
                        sTemp = supAppSlowerdDS.GetString(i, "MarketProduct.Name");
                    }
                    tempStr = sTemp + " / ";
                    sTemp = supAppSlowerdDS.GetCombinedString(i, "BusinessProcess.LevelID,BusinessProcess.Name", " ", true);
                    if (string.IsNullOrEmpty(sTemp))
                    {
                        sTemp = supAppSlowerdDS.GetCombinedString(i, "Domain.LevelID,Domain.Name", " ", true);
                    }
                    tempStr += sTemp;
                    childDataSetRow[1].Set(tempStr);

                    var presente = false;
                    // A linear scan of the other side for every row, so the cost grows with the
                    // product of the two support counts.
                    for (var j = 0; j < supApp2DS.Count; j++)
                    {
                        if (!supApp2DS.GetReference(j, "BusinessSupport.XObject").Equals(refX) || !supApp2DS.GetReference(j, "BusinessSupport.YObject").Equals(refY))
                        {
                            continue;
                        }

                        presente = true;
                        break;
                    }
                    if (presente) { childDataSetRow[2].Set("x"); }
                }
            }

            //Se esistono funzioni applicative collegate all'applicazione di riferimento
            if (serAppDS.Count > 0)
            {
                var categoryDataSetRow = dataSetRow.CreateSubRow();
                categoryDataSetRow[1].Set(SolTr.Translate("Business Services"));
                categoryDataSetRow.RowInfo = dataSetRowInfo;

                // Several services with the same Function show only once, under the first one in
                // name order, and that service's reference is kept on the row.
                var deDupArray = new AlfaRefArray();

                for (var i = 0; i < serAppDS.Count; i++)
                {
                    var referenceToFunction = serAppDS.GetReference(i, "Function");
                    if (deDupArray.IndexOf(referenceToFunction) != -1)
                    {
                        continue;
                    }

                    deDupArray.Add(referenceToFunction);
                    var childDataSetRow = categoryDataSetRow.CreateSubRow();
                    childDataSetRow.Reference = serAppDS[i].Reference;
                    childDataSetRow[1].Set(serAppDS.GetString(i, "Name"));
                    // Overlap compares the Function, so two different services offering the same
                    // function count as shared.
                    if (serOiArray.IndexOf(referenceToFunction) != -1) { childDataSetRow[2].Set("x"); }
                }
            }

            //Se esistono dati di business collegati all'applicazione di riferimento
            if (bdAppSlowerdDS.Count > 0)
            {
                var categoryDataSetRow = dataSetRow.CreateSubRow();
                categoryDataSetRow[1].Set(SolTr.Translate("Business Data"));
                categoryDataSetRow.RowInfo = dataSetRowInfo;

                for (var i = 0; i < bdAppSlowerdDS.Count; i++)
                {
                    var childDataSetRow = categoryDataSetRow.CreateSubRow();
                    childDataSetRow.Reference = bdAppSlowerdDS[i].Reference;
                    // Name and version are joined with " v.", so "Customer" version "2" reads
                    // "Customer v.2".
                    childDataSetRow[1].Set(bdAppSlowerdDS.GetCombinedString(i, "BusinessData.Name,BusinessData.Version", " v.", true));
                    if (bdOiSlowerdDS.Rows.IndexOf(childDataSetRow.Reference) != -1) { childDataSetRow[2].Set("x"); }
                }
            }

            //Riferimento riga secondo ufficio informatico o journey
            dataSetRow = dataSet.AddEmptyRow();
            dataSetRow.Reference = compareToRef;
            dataSetRow.RowInfo = dataSetRowInfo;
            dataSetRow[0].Set(appDS.GetCombinedString(1, "Name,Version", " ", true));
            //Se esistono processi collegati al secondo ufficio informatico o journey
            if (prOiSlowerdDS.Count > 0)
            {
                var categoryDataSetRow = dataSetRow.CreateSubRow();
                categoryDataSetRow[1].Set(SolTr.Translate("Reference Business Processes"));
                categoryDataSetRow.RowInfo = dataSetRowInfo;
                for (var i = 0; i < prOiSlowerdDS.Count; i++)
                {
                    var childDataSetRow = categoryDataSetRow.CreateSubRow();
                    childDataSetRow.Reference = prOiSlowerdDS[i].Reference;
                    childDataSetRow[1].Set(prOiSlowerdDS.GetCombinedString(i, "LevelID,Name", " ", true));
                    if (prAppSlowerdDS.Rows.IndexOf(childDataSetRow.Reference) != -1) { childDataSetRow[2].Set("x"); }
                }
            }
            //Se esistono supporti al secondo ufficio informatico o journey
            if (supApp2DS.Count > 0)
            {
                var categoryDataSetRow = dataSetRow.CreateSubRow();
                categoryDataSetRow[1].Set(SolTr.Translate("Business Support"));
                categoryDataSetRow.RowInfo = dataSetRowInfo;

                for (var i = 0; i < supApp2DS.Count; i++)
                {
                    var childDataSetRow = categoryDataSetRow.CreateSubRow();
                    var refX = supApp2DS.GetReference(i, "BusinessSupport.XObject");
                    var refY = supApp2DS.GetReference(i, "BusinessSupport.YObject");
                    var tempStr = "";
                    var sTemp = supApp2DS.GetString(i, "OrgaUnit.Name");
                    if (string.IsNullOrEmpty(sTemp))
                    {
                        sTemp = supApp2DS.GetString(i, "MarketProduct.Name");
                    }
                    tempStr = sTemp + " / ";
                    sTemp = supApp2DS.GetCombinedString(i, "BusinessProcess.LevelID,BusinessProcess.Name", " ", true);
                    if (string.IsNullOrEmpty(sTemp))
                    {
                        sTemp = supApp2DS.GetCombinedString(i, "Domain.LevelID,Domain.Name", " ", true);
                    }
                    tempStr += sTemp;
                    childDataSetRow[1].Set(tempStr);

                    var presente = false;
                    for (var j = 0; j < supAppSlowerdDS.Count; j++)
                    {
                        if (!supAppSlowerdDS.GetReference(j, "BusinessSupport.XObject").Equals(refX) || !supAppSlowerdDS.GetReference(j, "BusinessSupport.YObject").Equals(refY))
                        {
                            continue;
                        }

                        presente = true;
                        break;
                    }
                    if (presente) { childDataSetRow[2].Set("x"); }
                }
            }

            //Se esistono funzioni applicative collegate al secondo ufficio informatico o journey
            if (serOiDS.Count > 0)
            {
                var categoryDataSetRow = dataSetRow.CreateSubRow();
                categoryDataSetRow[1].Set(SolTr.Translate("Business Services"));
                categoryDataSetRow.RowInfo = dataSetRowInfo;

                var deDupArray = new AlfaRefArray();

                for (var i = 0; i < serOiDS.Count; i++)
                {
                    var referenceToFunction = serOiDS.GetReference(i, "Function");
                    if (deDupArray.IndexOf(referenceToFunction) != -1)
                    {
                        continue;
                    }
                    deDupArray.Add(referenceToFunction);
                    var childDataSetRow = categoryDataSetRow.CreateSubRow();
                    childDataSetRow.Reference = serOiDS[i].Reference;
                    childDataSetRow[1].Set(serOiDS.GetString(i, "Name"));
                    if (serAppArray.IndexOf(referenceToFunction) != -1) { childDataSetRow[2].Set("x"); }
                }
            }

            //Se esistono dati di business collegati al secondo ufficio informatico o journey
            if (bdOiSlowerdDS.Count > 0)
            {
                var categoryDataSetRow = dataSetRow.CreateSubRow();
                categoryDataSetRow[1].Set(SolTr.Translate("Business Data"));
                categoryDataSetRow.RowInfo = dataSetRowInfo;

                for (var i = 0; i < bdOiSlowerdDS.Count; i++)
                {
                    var childDataSetRow = categoryDataSetRow.CreateSubRow();
                    childDataSetRow.Reference = bdOiSlowerdDS[i].Reference;
                    childDataSetRow[1].Set(bdOiSlowerdDS.GetCombinedString(i, "BusinessData.Name,BusinessData.Version", " v.", true));
                    if (bdAppSlowerdDS.Rows.IndexOf(childDataSetRow.Reference) != -1) { childDataSetRow[2].Set("x"); }
                }
            }

            // With no stored core settings, the row at index 0 and the row at index Count - 1 are
            // expanded.
            if (anObject.RunTimeSettings.CoreSettings == null)
            {
                dataSet.ExpandRow(0);
                dataSet.ExpandRow(dataSet.Count - 1);
            }
            // TreeLevel is set to 3, the depth of top row, category row and item row.
            dataSet.Info.TreeLevel = 3;

            if (!bInitialized)
            {
                bInitialized = true;
                dataSet.ExpandAllRows();
            }

            anObject.DataSet = dataSet;
        }
        catch (Exception exc)
        {
            anObject.ErrorState.Set(exc);
        }
    }
}
