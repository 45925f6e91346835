/*
 * Edits, for the view's base object, how each business data item in the view's BusinessDataArray
 * global is used: create, read, update, delete, processing, input and output flags. OnEnterView
 * builds one row per data item, fills in the flags and the BusinessDataUsage reference from stored
 * usages, and keeps the set in the ds field. OnGetPresentationData hands that same set to the
 * view, OnButtonClick changes flags in it, and OnExitView writes each row back. OnEnterView must
 * run first, because the other handlers all work on ds.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BD_Usage_Multi_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Shared by all handlers for the life of the view: one row per data item, then the flag
        /// columns, then the DataUsage reference as the last column.
        /// </summary>
        private AlfaDataSet ds = null;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaRefArray biDataArray = (AlfaRefArray)aView.Globals["BusinessDataArray"];
                if(biDataArray == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The global variable BusinessDataArray does not exist."));
                }

                ds = Cntx.GetDataSet(biDataArray, "Name,Version", "Name,Version");
                // Merges Version into Name with " v. " as the separator, so each item shows its
                // name and version in one column.
                ds.JoinColumns("Name,Version", "Name", " v. ");
                ds.AddColumn("Create", AlfaValueType.Boolean);
                ds.AddColumn("Read", AlfaValueType.Boolean);
                ds.AddColumn("Update", AlfaValueType.Boolean);
                ds.AddColumn("Delete", AlfaValueType.Boolean);
                ds.AddColumn("Processing", AlfaValueType.Boolean);
                ds.AddColumn("IsInput", AlfaValueType.Boolean);
                ds.AddColumn("IsOutput", AlfaValueType.Boolean);
                ds.AddColumn("DataUsage", AlfaValueType.Reference);
                AlfaReference rObject = aView.BaseReference;
                AlfaSql sql = new AlfaSql("BusinessDataUsage", "Data,Create,Read,Update,Delete,Processing,IsInput,IsOutput");
                // Matches usages that belong to the base object and whose Data is any of the
                // listed items.
                sql.Where = "(AND Object CONTAINS '" + rObject + "' Data CONTAINSOR '" + biDataArray.ToCommaString() + "')";
                AlfaDataSet tmp = Cntx.GetDataSet(sql);
                for (int i = 0; i < ds.Count; i++)
                {
                    // Rows without a stored usage keep empty flags and an empty DataUsage, and
                    // OnExitView takes that empty reference as the sign to create a new instance.
                    int index = tmp.FindRowIndexByValue("Data", ds[i].Reference);
                    if (index != -1)
                    {
                        ds.PutValue(i, "DataUsage", tmp[index].Reference);
                        // The copy is by position and starts at 1 to skip tmp's Data column. It
                        // assumes ds holds the seven flags in the same order, right after the name
                        // column.
                        for(int j = 1; j < tmp.Columns.Count; j++)
                        {
                            ds[i][j].Set(tmp[index][j]);
                        }
                    }
                }

                ds.Info = new AlfaDataSetInfo();
                ds.Info.ShowRowNumbers = false;
                ds.Info.CreateColInfo(SolTr.Translate("Business Data"), ds.GetColIndex("Name"), 40);
                ds.Info.CreateColInfo(SolTr.Translate("Create"), ds.GetColIndex("Create"), 10, false);
                ds.Info.CreateColInfo(SolTr.Translate("Read"), ds.GetColIndex("Read"), 10, false);
                ds.Info.CreateColInfo(SolTr.Translate("Update"), ds.GetColIndex("Update"), 10, false);
                ds.Info.CreateColInfo(SolTr.Translate("Delete"), ds.GetColIndex("Delete"), 10, false);
                ds.Info.CreateColInfo(SolTr.Translate("Processing"), ds.GetColIndex("Processing"), 10, false);
                ds.Info.CreateColInfo(SolTr.Translate("Is Input"), ds.GetColIndex("IsInput"), 10, false);
                ds.Info.CreateColInfo(SolTr.Translate("Is Output"), ds.GetColIndex("IsOutput"), 10, false);

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetDataUsage(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
                anObject.CaptionBarString = ex.Message;
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if(aCtrl.Parameters == "SelectAll")
                {
                    for (int i = 0; i < ds.Count; i++)
                    {
                        // j runs from 1 to the column before last, so only the flags change and
                        // the name and the DataUsage reference are left alone.
                        for (int j = 1; j < ds.Columns.Count - 1; j++)
                        {
                            ds[i][j].Set(true);
                        }
                    }
                    return;
                }

                if(aCtrl.Parameters == "UnselectAll")
                {
                    for (int i = 0; i < ds.Count; i++)
                    {
                        for (int j = 1; j < ds.Columns.Count - 1; j++)
                        {
                            ds[i][j].Clear();
                        }
                    }
                    return;
                }

                // Any other parameter is taken as a column name, and that flag is set to true on
                // every row.
                string colName = aCtrl.Parameters;
                for (int i = 0; i < ds.Count; i++)
                {
                    ds.PutValue(i, colName, true);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }


        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // bRes is false when the view is left without accepting, so nothing is saved.
            if (!bRes)
            {
                return;
            }
            try
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference biUsageRef = ds.GetReference(i, "DataUsage");
                    AlfaInstance inst = null;
                    // Existing usages are updated in place, and rows without one get a new
                    // BusinessDataUsage linked to the base object and the data item. Every row is
                    // written, so a usage is created even when all its flags are false.
                    if (!biUsageRef.IsEmpty)
                    {
                        inst = Cntx.GetInstanceForUpdate(biUsageRef);
                    }
                    else
                    {
                        inst = Cntx.CreateInstance("BusinessDataUsage");
                        inst.PutValue("Object", aView.BaseReference);
                        inst.PutValue("Data", ds[i].Reference);
                    }
                    inst.PutValue("Create", ds.GetBool(i, "Create"));
                    inst.PutValue("Read", ds.GetBool(i, "Read"));
                    inst.PutValue("Update", ds.GetBool(i, "Update"));
                    inst.PutValue("Delete", ds.GetBool(i, "Delete"));
                    inst.PutValue("Processing", ds.GetBool(i, "Processing"));
                    inst.PutValue("IsInput", ds.GetBool(i, "IsInput"));
                    inst.PutValue("IsOutput", ds.GetBool(i, "IsOutput"));
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
    }
}
