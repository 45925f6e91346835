/*
 * Shows a two-level tree of the components, standard platforms and vendor products whose
 * Technologies relation contains the base object, with one header row per class. OnGetData builds
 * the tree. OnAddInstance and OnDetachInstance add or remove that relation on the chosen objects,
 * pointing at the base reference. The bInitialized field lives on the handler instance and carries
 * over between OnGetData calls, so rows are expanded only on the first load.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class TLG_Objects : AlfaExecutable
	{
        /// <summary>
        /// Set by the first OnGetData so later refreshes do not expand all rows again.
        /// </summary>
        bool bInitialized = false;
        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                // Version is fetched only so JoinColumns can merge it into Name; the tree itself
                // has no Version column.
                string showProps = "Name,Version,StartDate,EndDate,Status";
                string sortProps = showProps;
                AlfaDataSet ds = Cntx.CreateDataSet();
                ds.IsTree = true;
                ds.AddColumn("Name", AlfaValueType.String, true);
                ds.AddColumn("StartDate", AlfaValueType.Date, true);
                ds.AddColumn("EndDate", AlfaValueType.Date, true);
                ds.AddColumn("Status", AlfaValueType.String, true);
                
                ds.Info = new AlfaDataSetInfo();
                // Two levels: class header rows, with the matching objects beneath them.
                ds.Info.TreeLevel = 2;

                ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 70);
                ds.Info.CreateColInfo(SolTr.Translate("Start Date"), ds.GetColIndex("StartDate"), 10);
                ds.Info.CreateColInfo(SolTr.Translate("End Date"), ds.GetColIndex("EndDate"), 10);
                ds.Info.CreateColInfo(SolTr.Translate("Release Status"), ds.GetColIndex("Status"), 10);

                AlfaStrArray classNames = new AlfaStrArray("Component,StandardPlatform,VendorProduct", ',');
                for (int i = 0; i < classNames.Count; i++)
                {
                    AlfaSql sql = new AlfaSql(classNames[i], showProps, sortProps);
                    // CONTAINSOR against the quoted base reference selects the objects whose
                    // Technologies include it.
                    sql.Where = "Technologies CONTAINSOR '" + anObject.BaseReference + "'";
                    AlfaDataSet tmpDS = Cntx.GetDataSet(sql);
                    // A class with no matches gets no header row, so empty groups never appear.
                    if (tmpDS.Count != 0)
                    {
						AlfaClass cls = Cntx.ModelSource.FindClassByName(classNames[i]);
                        AlfaDataSetRow row = ds.AddEmptyRow();
                        // Header rows carry only the translated class caption; their date and
                        // status cells stay empty.
                        ds.PutValue(ds.Count - 1, "Name", Tr.TranslateMM(cls.Caption));
                        tmpDS.JoinColumns("Name,Version", "Name", " v.");
                        // The joined rows become children of the header row just added.
                        row.AddRows(tmpDS.Rows);
                    }
                }
                if(!bInitialized)
                {
                    ds.ExpandAllRows();
                    bInitialized = true;
                }

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethodAttribute("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The relation is written on each chosen object's Technologies property, the same
                // side that the queries in OnGetData read.
                for (int i = 0; i < anInfo.RefBlock.Count; i++)
                {
                    Cntx.AddRelation(anInfo.RefBlock[i], "Technologies", anObject.BaseReference);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethodAttribute("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDeatachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Detaching removes only the relation from that one object to the base object.
                Cntx.RemoveRelation(anInfo.Reference, "Technologies", anObject.BaseReference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
