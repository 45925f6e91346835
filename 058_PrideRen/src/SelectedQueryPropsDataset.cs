/*
 * Shows a list of selected query properties inside a parent presentation object, one property per
 * row, kept in the row's tag. It copies the view, model source and id from the parent, sets up a
 * toolbar and a placeholder control, and sends events and button-enabled checks to the parent.
 * Callers can add toolbar buttons and then call the delete and move methods, which act on the
 * current selection and reselect the moved row.
 */
using System;


using AlfaCore;
using QuanoLix;
using System.Globalization;

namespace PrideRen
{
    internal class SelectedQueryPropsDataset : AlfaPresentationDataSet
    {
        AlfaPresentationObject parentObj;

        internal SelectedQueryPropsDataset(AlfaPresentationObject aParentObj, string anIdSuffix)
        {
            bHandleAfterEditEvent = true;

            parentObj = aParentObj;
            view = aParentObj.View;
            ms = aParentObj.ModelSource;
            id = aParentObj.Id + anIdSuffix;

            objDef = new AlfaPresentationDef();
            objDef.HasCaptionBar = false;
            HasToolBar = true;
            bMultiSelect = false;
            toolbarIconType = AlfaIconType.Style2;

            // A control is built from a fresh definition named after the suffix; its id ends in
            // "dummy" and printing is turned off.
            AlfaControlDef controlDef = new AlfaControlDef();
            controlDef.Name = "AQLBuilderDs" + anIdSuffix;
            control = new AlfaControl(aParentObj.View, controlDef, id + "dummy");
            control.ControlDef.CanPrint = false;

            CanHaveFilter = false;
        }

        public AlfaButton ToolbarRoot
        {
            get { return rootButton; }
        }

        public AlfaPresentationObject ParentObject
        {
            get { return parentObj; }
        }

        public override void ExecuteEvent(PresentationEvent ev)
        {
            parentObj.ExecuteEvent(ev);
        }

        #region Buttons
        public static string DeleteBtnPicture
        {
            get { return "SqlToolbarDelete"; }
        }

        public static string MoveUpBtnPicture
        {
            get { return "SqlToolbarMoveUp"; }
        }

        public static string MoveDownBtnPicture
        {
            get { return "SqlToolbarMoveDown"; }
        }

        public AlfaButton CreateToolbarButton(string aName, string aPicture, string aHint, ref int aCounter)
        {
            // Buttons hang under the root toolbar button. The counter is raised before use, so a
            // counter at 0 gives the id suffix "btn1" and is left at 1 for the next call.
            AlfaButton btn = rootButton.CreateChildButton();
            btn.Name = aName;
            btn.Picture = aPicture;
            btn.Hint = aHint;
            btn.Id = id + "btn" + (++aCounter).ToString(CultureInfo.InvariantCulture);
            btn.Operation = ButtonOperation.Run;
            btn.Type = AlfaButtonType.Action;

            return btn;
        }

        public override bool IsButtonEnabled(AlfaButton aBtn)
        {
            return parentObj.IsButtonEnabled(aBtn);
        }
        #endregion

        public override void RescanObject()
        {
        }

        public bool IsDeleteButtonEnabled()
        {
            return HasSelection();
        }

        public bool IsMoveUpButtonEnabled()
        {
            bool b = false;

            // Up is allowed when the first selected row is not the top row.
            if (HasSelection())
                b = dataSet.SelectedIndexes[0] > 0;

            return b;
        }

        public bool IsMoveDownButtonEnabled()
        {
            bool b = false;

            // Down is allowed when the last selected row is not the bottom row; with 5 rows and
            // rows 1 and 4 selected, it is disabled.
            if (HasSelection())
                b = dataSet.SelectedIndexes[dataSet.SelectedIndexes.Count - 1] < dataSet.Count - 1;

            return b;
        }

        public void DeleteRow()
        {
            // Removes only the first selected row, so a selection must exist, then clears the
            // selection.
            DataSet.Rows.RemoveAt(DataSet.SelectedIndexes[0]);
            DataSet.ClearSelect();
        }

        public void MoveRowUp()
        {
            int n = DataSet.SelectedIndexes[0];

            if (n > 0)
            {
                AlfaDataSetRow row = DataSet[n];
                DataSet.Rows.RemoveAt(n);
                // The row is removed and reinserted one place higher, then selected at its new
                // index so repeated moves keep following it.
                DataSet.Rows.Insert(n - 1, row);

                DataSet.ClearSelect();
                dataSet.Select(n - 1, true); 
            }
        }

        public void MoveRowDown()
        {
            int n = DataSet.SelectedIndexes[0];

            if (n < dataSet.Count - 1)
            {
                AlfaDataSetRow row = DataSet[n];
                DataSet.Rows.RemoveAt(n);

                // After removal the list is one shorter; if the row was second to last, n + 1
                // equals the new count and the row is appended. With 3 rows and n = 1, the count
                // drops to 2 and the row goes to index 2.
                if (n == dataSet.Count - 1) // like row.Add in code
                    DataSet.Rows.Add(row);
                else
                    DataSet.Rows.Insert(n + 1, row);

                DataSet.ClearSelect();                
                dataSet.Select(n + 1, true);
            }
        }

        public bool HasSelection()
        {
            return dataSet != null && dataSet.SelectedIndexes.Count > 0;
        }

        public bool HasProp(object obj)
        {
            return GetRowByProp(obj) != null;
        }

        public AlfaDataSetRow GetRowByProp(object obj)
        {
            AlfaDataSetRow rowFound = null;
            
            // Only AlfaQueryProperty arguments can match; any other argument, or a missing
            // dataset, gives null.
            if (obj is AlfaQueryProperty)
            {
                AlfaQueryProperty prop1 = obj as AlfaQueryProperty;

                if (DataSet != null)
                {
                    for (int i = 0; i < DataSet.Count; i++)
                    {
                        AlfaDataSetRow row = DataSet[i];
                        AlfaQueryProperty prop2 = row.Tag as AlfaQueryProperty;

                        // A row matches on class name, property name and type; the first match
                        // wins.
                        if (prop2.GetClassName() == prop1.GetClassName() && prop2.Name == prop1.Name &&
                            prop2.Type == prop1.Type)
                        {
                            rowFound = row;
                            break;
                        }
                    }
                }
            }

            return rowFound;
        }

        public AlfaQueryPropArray GetAllProps()
        {
            AlfaQueryPropArray arrProps = new AlfaQueryPropArray();

            // Properties come back in row order.
            for (int i = 0; i < DataSet.Count; i++)
            {
                AlfaQueryProperty prop = DataSet[i].Tag as AlfaQueryProperty;
                arrProps.Add(prop);
            }

            return arrProps;
        }
    }
}
