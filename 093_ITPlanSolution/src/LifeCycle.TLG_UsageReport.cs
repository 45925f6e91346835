/*
 * Reports where the base technology is used as a tree of collapsed groups. The groups cover
 * components, standard platforms, applications reached through local components, and vendor
 * products. An optional ObjectState value from the context filters each set before the tree is
 * built. For local components it is the owning application's state that counts, since their rows
 * are shown only when the owner survives the filter. Enum states are translated and column
 * captions set once all rows are in place.
 */
using System;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class TLG_UsageReport : AlfaExecutable 
    {
        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // An empty value means no filtering, because FilterObjectState returns at once on
                // an empty state.
                string objState = Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);

                AlfaSql sql = new AlfaSql("Component", "Name,Version,ObjectState", "Name,Version");
                sql.Where = "Technologies Contains " + anObject.BaseReference.ToSqlString();
                AlfaDataSet dsComp = Cntx.GetDataSet(sql);

                sql = new AlfaSql("StandardPlatform", "Name,Version,ObjectState", "Name,Version");
                sql.Where = "Technologies Contains " + anObject.BaseReference.ToSqlString();
                AlfaDataSet dsPlatform = Cntx.GetDataSet(sql);

                // LocalComponent is queried without ObjectState and never filtered itself; its
                // Owner column links each match to an application.
                sql = new AlfaSql("LocalComponent", "Name,Version,Owner", "Name,Version");
                sql.Where = "Technologies Contains " + anObject.BaseReference.ToSqlString();
                AlfaDataSet dsLocalComp = Cntx.GetDataSet(sql);

                sql = new AlfaSql("VendorProduct", "Name,Version,ObjectState", "Name,Version");
                sql.Where = "Technologies Contains " + anObject.BaseReference.ToSqlString();
                AlfaDataSet dsProduct = Cntx.GetDataSet(sql);

                AlfaRefArray appRefs = dsLocalComp.GetColumnRefArray("Owner");
                // Duplicates are removed so each owning application is loaded once, even when it
                // owns several matching local components.
                appRefs.RemoveDuplications();
                AlfaDataSet dsApp = Cntx.GetDataSet(appRefs, "Name,Version,ObjectState", "Name,Version");
    
                FilterObjectState(dsApp, objState);
                FilterObjectState(dsComp, objState);
                FilterObjectState(dsPlatform, objState);
                FilterObjectState(dsProduct, objState);

                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                // Class is the first column, so header captions set through node[0] sit in the
                // "Used In" column; child rows fill it only in the applications group.
                ds.AddColumn("Class", AlfaValueType.String, false);
                ds.AddColumn("Name", AlfaValueType.String, true);
                ds.AddColumn("State", AlfaValueType.String, true);
                ds.IsTree = true;
                AlfaDataSetRow node = null;
                // A group whose set is empty after filtering gets no header row.
                if (dsComp.Count > 0)
                {
                    node = (AlfaDataSetRow)ds.AddEmptyRow();
                    node[0].Set(SolTr.Translate("Component"));
                    node.IsExpanded = false;

                    for (int i = 0; i < dsComp.Count; i++)
                    {
                        AlfaDataSetRow row = node.CreateSubRow();
                        // The row reference is the object itself, so selecting a row refers to
                        // that component.
                        row.Reference = dsComp[i].Reference;
                        ds.SetValue(row, "Name", dsComp.GetCombinedString(i, "Name,Version", " v.", true));
                        ds.SetValue(row, "State", dsComp.GetValue(i, "ObjectState"));
                    }
                }

                if (dsPlatform.Count > 0)
                {
                    node = (AlfaDataSetRow)ds.AddEmptyRow();
                    node[0].Set(SolTr.Translate("Standard Platform"));
                    node.IsExpanded = false;

                    for (int i = 0; i < dsPlatform.Count; i++)
                    {
                        AlfaDataSetRow row = node.CreateSubRow();
                        row.Reference = dsPlatform[i].Reference;
                        ds.SetValue(row, "Name", dsPlatform.GetCombinedString(i, "Name,Version", " v.", true));
                        ds.SetValue(row, "State", dsPlatform.GetValue(i, "ObjectState"));
                    }
                }

                // Resetting node lets the applications group be created lazily on the first
                // matching local component, rather than appending to the platform group.
                node = null;
                for (int i = 0; i < dsLocalComp.Count; i++)
                {
                    AlfaReference refApp = dsLocalComp.GetReference(i, "Owner");
                    
                    // IndexOf finds the owner's row by reference. It returns -1 when the owner was
                    // filtered out; for example, with the filter "Active", a local component owned
                    // by an application in another state is skipped.
                    int ind = dsApp.Rows.IndexOf(refApp);
                    if(ind != -1)
                    {
                        if (node == null)
                        {
                            node = (AlfaDataSetRow)ds.AddEmptyRow();
                            node[0].Set(SolTr.Translate("Component of Applications"));
                            node.IsExpanded = false;
                        }

                        string className = Tr.TranslateMM(Cntx.GetClassCaption(refApp));
                        AlfaDataSetRow row = node.CreateSubRow();
                        // The row references the local component while its name and state come
                        // from the owning application, so an application appears once for each of
                        // its matching local components.
                        row.Reference = dsLocalComp[i].Reference;
                        ds.SetValue(row, "Class", className);
                        ds.SetValue(row, "Name", dsApp.GetCombinedString(ind, "Name,Version", " v.", true));
                        ds.SetValue(row, "State", dsApp.GetValue(ind, "ObjectState"));
                    }
                }

                if (dsProduct.Count > 0)
                {
                    node = (AlfaDataSetRow)ds.AddEmptyRow();
                    node[0].Set(SolTr.Translate("Vendor Product"));
                    node.IsExpanded = false;

                    for (int i = 0; i < dsProduct.Count; i++)
                    {
                        AlfaDataSetRow row = node.CreateSubRow();
                        row.Reference = dsProduct[i].Reference;
                        ds.SetValue(row, "Name", dsProduct.GetCombinedString(i, "Name,Version", " v.", true));
                        ds.SetValue(row, "State", dsProduct.GetValue(i, "ObjectState"));
                    }
                }

                // Translation runs after all groups are built, so it covers every State cell at
                // once.
                ds.TranslateEnumValues("State");

                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Used In"), ds.GetColIndex("Class"), 30);
                ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 30);
                ds.Info.CreateColInfo(SolTr.Translate("Object State"), ds.GetColIndex("State"), 10);

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Removes rows whose ObjectState string differs from aState. It does nothing when aState
        /// is empty or the set has no ObjectState column.
        /// </summary>
        private void FilterObjectState(AlfaDataSet ds, string aState)
        {
            if (aState == "")
            {
                return;
            }

            if(ds.Columns.IndexOf("ObjectState") == -1)
            {
                return;
            }

            // Walking backwards keeps RemoveAt from shifting rows not yet visited; removing row 3
            // of 5 leaves rows 0 to 2 where they were.
            for (int i = ds.Count - 1; i >= 0; i--)
            {
                string s = ds.GetString(i, "ObjectState", false);
                if (s != aState)
                {
                    ds.Rows.RemoveAt(i);
                }
            }
        }
    }
}
