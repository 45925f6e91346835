/*
 * Edits the same properties on several objects at once. OnEnterView reads the dataset stored in
 * the view global "MultiEditDataSet" and copies it into dsObj. It trims dsObj to the selected rows
 * and to at most three fixed columns, then builds dsProp with one row per simple, public,
 * non-excluded property of the first object's class. It adds a column per property to dsObj,
 * inserts an editor row at index 0, and fills rows 1 onward with the objects' current values.
 * OnGetObjectDataSet shows only the columns whose Update box is checked in dsProp, and OnUpdate
 * and OnExitView copy row 0's defined values into those columns. These handlers rely on the fields
 * OnEnterView sets; each returns early when dsObj is null.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using PrideRen;
using MibeNor;
using System;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class OBJ_MULTI_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// One row per editable property, whose Tag holds the AlfaProperty and whose Update box
        /// picks the columns shown in the object grid.
        /// </summary>
        private AlfaDataSet dsProp = null;
        /// <summary>
        /// Count of leading fixed columns kept from the source dataset, at most 3; every column at
        /// or after this index is a property column.
        /// </summary>
        private int startCol;
        /// <summary>
        /// Row 0 is the editor row whose defined values are applied; rows 1 onward are the objects
        /// being edited.
        /// </summary>
        private AlfaDataSet dsObj = null;
        /// <summary>
        /// Class of the first object in dsObj; it supplies the property list, captions and hints.
        /// </summary>
        private AlfaClass baseClass = null;

        public OBJ_MULTI_EditorHandler()
        { }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaDataSet ds = (AlfaDataSet)aView.Globals["MultiEditDataSet"];
                AlfaRefArray selection = ds.Selection;

                //Move selected objects in front and remove not selected objects
                dsObj = Cntx.CreateDataSet();
                dsObj.CopyFrom(ds);
                dsObj.SortColumns.Clear();
                // With an empty selection every row is kept. Otherwise unselected rows are
                // removed, walking backwards so RemoveAt never shifts a row that is still to be
                // visited.
                if (selection.Count > 0)
                {
                    for (int i = dsObj.Count - 1; i >= 0; i--)
                    {
                        if (!selection.Contains(dsObj[i].Reference))
                        {
                            dsObj.Rows.RemoveAt(i);
                        }
                        else
                        {
                            // Kept rows are unselected so that the editor row marked at index 0
                            // further down is the one selected.
                            dsObj[i].IsSelected = false;
                        }
                    }
                }
                if ((dsObj == null) || (dsObj.Count == 0))
                {
                    // Nulling dsObj makes the other handlers return without work.
                    dsObj = null;
                    return;
                }

                // For example, a source with 5 columns gives startCol 3 and removes columns 4 and
                // 3; with 2 columns startCol is 2 and nothing is removed.
                startCol = Math.Min(3, dsObj.Columns.Count);
                for (int i = dsObj.Columns.Count - 1; i >= startCol; i--)
                {
                    dsObj.RemoveColumn(i);
                }

                // Only the first row's class is used, so every property column comes from that
                // class.
                baseClass = Cntx.ModelSource.FindClassById(dsObj[0].Reference.ClassId);
                if (baseClass == null)
                {
                    // Returning here leaves dsProp unassigned, so OnGetObjectDataSet presents
                    // nothing.
                    return;
                }

                //Create the layout of the property dataset
                AlfaDataSet dsProps = Cntx.CreateDataSet("", "");

                dsProps.AddColumn("Name", AlfaValueType.Text, false);
                dsProps.AddColumn("Type", AlfaValueType.Text, false);
                dsProps.AddColumn("Comments", AlfaValueType.Text, false);
                dsProps.AddColumn("Update", AlfaValueType.Boolean, false);

                AlfaStrArray excludedProps = Cntx.ModelSource.Solution.GetClassExcludedProperties(baseClass.Name);

                //Fill the dataset with all the simple, public properties
                for (int j = 0; j < baseClass.GlobalProperties.Count; j++)
                {
                    AlfaProperty prop = (AlfaProperty)baseClass.GlobalProperties[j];
                    // Properties excluded for this class by name in the solution settings are
                    // skipped along with non-simple and non-public ones.
                    if ((prop.IsSimple() == true) && (prop.IsPublic == true) && (!excludedProps.Contains(prop.Name)))
                    {
                        dsProps.AddEmptyRow();

                        dsProps.PutValue(dsProps.Count - 1, "Name", this.Cntx.GetPropertyCaption(baseClass, prop, true));
                        dsProps.PutValue(dsProps.Count - 1, "Type", Tr.TranslateMM(Enum.GetName(typeof(AlfaValueType), prop.Type)));

                        // The hint is preferred; the property's translated model comment is used
                        // when the hint is null or empty.
                        string comment = this.Cntx.GetPropertyHint(baseClass, prop, true);
                        if (String.IsNullOrEmpty(comment))
                        {
                            comment = Tr.TranslateMM(prop.Comment);
                        }
                        dsProps.PutValue(dsProps.Count - 1, "Comments", comment);
                        // The Tag lets later loops map each property row back to its AlfaProperty.
                        dsProps[dsProps.Count - 1].Tag = prop;
                    }
                }

                dsProps.Info = new AlfaDataSetInfo();
                // The Update checkbox column is given an info entry first, followed by property
                // caption, type and comments.
                dsProps.Info.CreateColInfo(SolTr.Translate("Update"), dsProps.Columns.IndexOf("Update"), 10, false);
                dsProps.Info.CreateColInfo(SolTr.Translate("Property"), dsProps.Columns.IndexOf("Name"), 40);
                dsProps.Info.CreateColInfo(SolTr.Translate("Type"), dsProps.Columns.IndexOf("Type"), 10);
                dsProps.Info.CreateColInfo(SolTr.Translate("Comments"), dsProps.Columns.IndexOf("Comments"), 40);
                dsProp = dsProps;

                //Create the layout of the object dataset
                string cols = "";
                // For each property row this appends the name to the comma-separated column list
                // used by the query below. It also adds a same-named column of the property's type
                // to dsObj, with a caption. Enum properties get their values as the column's
                // range.
                for (int i = 0; i < dsProp.Count; i++)
                {
                    AlfaProperty prop = (AlfaProperty)dsProp[i].Tag;
                    if (cols != "")
                    {
                        cols += ",";
                    }
                    cols += prop.Name;
                    dsObj.AddColumn(prop.Name, prop.Type, false);
                    AlfaDataSetColInfo info = dsObj.Info.CreateColInfo(Cntx.GetPropertyCaption(baseClass, prop, true), dsObj.Columns.IndexOf(prop.Name), 10, true);
                    if (prop.EnumInfo != "")
                    {
                        AlfaDataSet enums = Cntx.CreateEnumDataSet(prop.EnumInfo, false, true);
                        info.Range = enums;
                    }
                }

                // The inserted row has no values, so nothing is applied until the user fills cells
                // in it; all later loops start objects at row 1.
                dsObj.InsertRow(0); // Empty row for the editor
                dsObj[0].RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.Bisque);
                dsObj[0].IsSelected = true;

                //query the values
                AlfaRefArray objs = dsObj.GetRowsReferences();
                // A single query fetches all listed property columns for all objects at once.
                AlfaDataSet res = Cntx.GetDataSet(objs, cols, "");

                for (int r = 1; r < dsObj.Count; r++)
                {
                    dsObj[r].IsSelectable = false;
                    // The object's row in the result is found by reference; at -1 its property
                    // cells stay empty.
                    int i = res.Rows.IndexOf(dsObj[r].Reference);
                    for (int c = 0; c < dsObj.Columns.Count; c++)
                    {
                        AlfaDataSetCellInfo info = dsObj.CreateCellInfo(r, c, true);
                        // Fixed columns are shaded gray, and property columns get the object's
                        // queried value.
                        if (c < startCol)
                        {//There's no update for the fixed columns
                            info.BgColor = System.Drawing.Color.LightGray;
                        }
                        else
                        {
                            string prop = dsObj.Columns[c];
                            if (i != -1)
                            {
                                AlfaValue val = res.GetValue(i, prop);
                                dsObj.PutValue(r, prop, val);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetPropertiesDataSet(AlfaPresentationDataSet anObject)
        {
            // Null when OnEnterView stopped before building the property list.
            anObject.DataSet = dsProp;
        }

        /// <summary>
        /// Rebuilds dsObj's column infos on each request. Infos from startCol onward are removed,
        /// then one editable info is created per property whose Update box is checked. OnUpdate and
        /// OnExitView treat a column as applied exactly when such an info exists.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetObjectDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (dsObj == null)
                {
                    return;
                }
                if (dsProp == null)
                {
                    return;
                }

                for (int i = dsObj.Info.Columns.Count - 1; i >= startCol; i--)
                {
                    dsObj.Info.Columns.RemoveAt(i);
                }

                for (int i = 0; i < dsProp.Count; i++)
                {
                    if (dsProp.GetBool(i, "Update") == true)
                    {
                        AlfaProperty prop = (AlfaProperty)dsProp[i].Tag;
                        int colIndex = dsObj.GetColIndex(prop.Name);
                        AlfaDataSetColInfo info = dsObj.Info.CreateColInfo(Cntx.GetPropertyCaption(baseClass, prop, true), colIndex, 10);
                        if (prop.EnumInfo != "")
                        {
                            AlfaDataSet enums = Cntx.CreateEnumDataSet(prop.EnumInfo, false, true);
                            // Unlike in OnEnterView, the range is set only when the enum dataset
                            // has rows.
                            if (!AlfaDataSet.IsNullOrEmpty(enums))
                            {
                                info.Range = enums;
                            }
                        }
                        info.ReadOnly = false;
                    }
                }

                dsObj.ClearLayout();
                anObject.DataSet = dsObj;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        /// <summary>
        /// Copies row 0's values into every object row, but only for shown property columns and
        /// only where the row-0 cell is defined. For example, with Status defined and Cost empty in
        /// row 0, every object gets that Status and keeps its Cost. Only the grid changes;
        /// instances are written in OnExitView.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnUpdate(IAlfaView aView, IAlfaControl aBtn)
        {
            try
            {
                if ((dsObj == null) || (dsObj.Count == 0))
                {
                    return;
                }

                for (int i = 1; i < dsObj.Count; i++)
                {
                    for (int j = startCol; j < dsObj.Columns.Count; j++)
                    {
                        string col = dsObj.Columns[j];
                        // A column info exists only for properties whose Update box was checked
                        // when the grid was last requested.
                        if (dsObj.Info.Columns.FindByColIndex(j) != null)
                        {
                            AlfaValue val = dsObj.GetValue(0, col);
                            if (val.Defined())
                            {
                                dsObj.PutValue(i, col, val);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc);
            }
        }

        /// <summary>
        /// Runs only when the view is confirmed (bRes true). Each object's instance is opened for
        /// update, and row 0's defined values in the shown property columns are written to it.
        /// Values are taken from row 0, so they apply whether or not the Update button was pressed.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes == false)
            {
                return;
            }

            try
            {
                if (dsObj == null)
                {
                    return;
                }

                for (int r = 1; r < dsObj.Count; r++)
                {
                    AlfaReference obj = dsObj[r].Reference;
                    AlfaInstance inst = Cntx.GetInstanceForUpdate(obj);
                    for (int c = startCol; c < dsObj.Columns.Count; c++)
                    {
                        string col = dsObj.Columns[c];
                        if (dsObj.Info.Columns.FindByColIndex(c) != null)
                        {
                            AlfaValue val = dsObj.GetValue(0, col);
                            if (val.Defined())
                            {
                                inst.PutValue(col, val);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc);
            }
        }
    }

}
