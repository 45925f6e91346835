/*
 * Shows application groups as a tree that loads its children on demand. OnGetData loads the groups
 * of the base reference, marks each group that has child groups or applications as expandable, and
 * turns each name into a ShowView link. It then drops the child columns and sets up the Name and
 * State columns. OnToggleRow collapses an expanded row or expands one whose children are already
 * loaded. On first expansion it loads the child groups and then the applications and appends them
 * under the row.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class APPG_TreeDataSet : AlfaExecutable
    {
        public APPG_TreeDataSet()
            : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                TextAttributes ta = Cntx.ModelSource.GuiScheme.AppFont;
                AlfaDataSet ds = Cntx.GetDataSet(anObject.BaseReference, "Name,ConsistsOf,Applications", "Name");
                ds.AddColumn("State", AlfaValueType.String, false);
                // HasChildren is set when either list is non-empty, so the row can be expanded
                // before its children are loaded.
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds.GetRefArray(i, "ConsistsOf").Count != 0)
                    {
                        ds[i].HasChildren = true;
                    }
                    if (ds.GetRefArray(i, "Applications").Count != 0)
                    {
                        ds[i].HasChildren = true;
                    }
                    ds[i].RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.LightGray);
                    ds.SetValue(ds[i], "State", "Green");
                    string sValue = ds.GetString(i, "Name");
                    // Column 0 (Name) is rewritten as
                    // ShowView:ApplicationGroup:<reference>|<name>.
                    sValue = "ShowView:ApplicationGroup:" + ds[i].Reference?.ToString() + "|" + sValue;
                    ds[i][0].Set(sValue);
                }
                // Removed only after the loop, which still reads them, so Name and State remain as
                // columns 0 and 1 for the column infos below.
                ds.RemoveColumn("ConsistsOf");
                ds.RemoveColumn("Applications");
                ds.IsTree = true;
                ds.Info = new AlfaDataSetInfo();
                ds.Info.RowHeight = 23;

                AlfaDataSetColInfo ci;
                // Name takes width 70, is a HotSpot and uses the application font underlined;
                // State takes width 10, is a centered Picture column.
                ci = ds.Info.CreateColInfo(SolTr.Translate("Name"), 0, 70);
                ci.SubType = AlfaDataSetColSubType.HotSpot;
                ci.TextFont = ds.GetFont(ta.Name, ta.Size, System.Drawing.FontStyle.Underline);

                ci = ds.Info.CreateColInfo(SolTr.Translate("Object State"), 1, 10);
                ci.SubType = AlfaDataSetColSubType.Picture;
                ci.Alignment = HorizontalAlignment.Center;

                anObject.DataSet = ds;
            }
            catch (System.Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnToggleDataSetRow")]
        public void OnToggleRow(AlfaPresentationDataSet anObject, int iRow)
        {
            try
            {
                AlfaDataSet ds = anObject.DataSet;
                AlfaDataSetRow row = ds[iRow];

                // Three cases: an expanded row collapses; a row never loaded (Rows is null) loads
                // its children and expands; a loaded but collapsed row just expands again, reusing
                // its children.
                if (row.IsExpanded)
                {
                    ds.CollapseRow(iRow);
                }
                else if (row.Rows == null)
                {
                    // Reads the clicked group's child-group and application references in one
                    // query.
                    AlfaDataSet dsRef = Cntx.GetDataSet(row.Reference, "ConsistsOf,Applications", "");
                    AlfaRefArray arrGroups = dsRef.GetColumnRefArray("ConsistsOf");
                    AlfaRefArray arrApps = dsRef.GetColumnRefArray("Applications");

                    dsRef = Cntx.GetDataSet(arrGroups, "Name,ConsistsOf,Applications", "Name");
                    dsRef.AddColumn("State", AlfaValueType.String, false);
                    for (int i = 0; i < dsRef.Count; i++)
                    {
                        if (dsRef.GetRefArray(i, "ConsistsOf").Count != 0)
                        {
                            dsRef[i].HasChildren = true;
                        }
                        if (dsRef.GetRefArray(i, "Applications").Count != 0)
                        {
                            dsRef[i].HasChildren = true;
                        }
                        dsRef[i].RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.LightGray);
                        string sValue = dsRef.GetString(i, "Name");
                        sValue = "ShowView:ApplicationGroup:" + dsRef[i].Reference?.ToString() + "|" + sValue;
                        dsRef[i][0].Set(sValue);
                    }

                    dsRef.RemoveColumn("ConsistsOf");
                    dsRef.RemoveColumn("Applications");
                    // Groups are appended before applications, so they appear above them under the
                    // parent.
                    for (int i = 0; i < dsRef.Count; i++)
                    {
                        row.AddRow(dsRef[i]);
                    }

                    dsRef = Cntx.GetDataSet(arrApps, "Name", "Name");
                    dsRef.AddColumn("State", AlfaValueType.String, false);
                    // Application rows get Red in State (column 1) and a ShowView:Application
                    // link. They are never marked HasChildren, so they stay leaves.
                    for (int i = 0; i < dsRef.Count; i++)
                    {
                        dsRef[i][1].Set("Red");
                        row.AddRow(dsRef[i]);
                        string sValue = dsRef.GetString(i, "Name");
                        sValue = "ShowView:Application:" + dsRef[i].Reference?.ToString() + "|" + sValue;
                        dsRef[i][0].Set(sValue);
                    }

                    ds.ExpandRow(iRow);
                }
                else
                {
                    ds.ExpandRow(iRow);
                }
            }
            catch (System.Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }
    }
}
