/*
 * Presents an object's attributes as an editable grid and turns each finished cell edit into
 * stored column values, choosing the conversion by the attribute's type. A single in-place
 * EditSearch control is built lazily and reused for every row; CreateInplaceAlfaControl
 * reconfigures it per row from the attribute's range and ControlInfo, and GetSelector together
 * with CreateObjectSelectorDef turns that setup into multi-select selector info. Edits and drag
 * reorders follow one sequence: PrepareForEditComplete snapshots row IDs, the solution's action
 * event runs, the built-in GridEditComplete or ReorderItem runs unless the event marked the edit
 * as handled, and FinishGridEditComplete compares IDs to fill AttributeEditInfo's inserted,
 * updated and deleted lists. Row IDs come from the shared rowIdCounter, and RowID -1 marks a row
 * that still needs one.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;
using System.Globalization;
using System.Threading;
using System.Web;
using System.Xml;
using System.Text.RegularExpressions;

namespace PrideRen
{
    /// <summary>
    /// Defines a data set that represents the Attribute View
    /// </summary>
    /// <seealso cref="TorlafenPresentationDataSet"/>
    public class AlfaAttributeDataSet : AlfaPresentationDataSet
    {
        /// <summary>
        /// Null until CreateInplaceSearchView first runs; afterwards every row of this data set
        /// shares the same control, which CreateInplaceAlfaControl reconfigures for each row.
        /// </summary>
        protected AlfaControl inplaceAlfaControl;
        /// <summary>
        /// True only on the helper data set that CreateInplaceSearchView attaches to the in-place
        /// control; OnGetSelector checks it.
        /// </summary>
        private bool bEditSearchSupportObject;
        /// <summary>
        /// Next RowID to hand out. RescanInternal resets it to 1 and numbers the visible rows;
        /// afterwards any row found with RowID -1 takes the next value, so IDs keep rising and are
        /// not reused until the next rescan.
        /// </summary>
        protected int rowIdCounter = 1;

        public AlfaAttributeDataSet()
        {
        }

        /// <summary>
        /// CreateInplaceSearchView uses this constructor to bind a helper data set to its temporary
        /// view and the control found in it.
        /// </summary>
        public AlfaAttributeDataSet(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
        }

        /// <summary>
        /// An unique torlafen control on the Server for each dataset
        /// There are created dynamically 
        /// </summary>
        public AlfaControl InplaceSearchControl
        {
            get
            {
                // Returns null before CreateInplaceSearchView has built the control.
                return inplaceAlfaControl;
            }
        }

        protected override void AfterCreateAllButtons()
        {
            base.AfterCreateAllButtons();
        }

        /// <summary>
        /// On the helper data set attached to the in-place control this returns true without asking
        /// the base class; every other instance defers to the base implementation.
        /// </summary>
        public override bool OnGetSelector(AlfaActionInfo anInfo)
        {
            if (bEditSearchSupportObject)
                return true;
            return base.OnGetSelector(anInfo);
        }

        /// <summary>
        /// Builds a three-line message from the in-place control's caption and the rejected text,
        /// e.g. caption "Owner" and "abc" give "The object could not be found for Owner with the
        /// value abc." plus the restore and retry lines. It reads inplaceAlfaControl.Caption, so
        /// the control must already exist.
        /// </summary>
        public string GetSearchExceptionMessage(string aValueText)
        {
            string aMessage = Tr.Translate("The object could not be found for {0} with the value {1}.");
            return string.Format(aMessage, inplaceAlfaControl.Caption, aValueText) + "\r\n" +
                Tr.Translate("Original value restored.") + "\r\n" +
                Tr.Translate("Enter a valid object image.");
        }

        /// <summary>
        /// Builds the in-place lookup control once and then reuses it for every row; later calls
        /// only change its data through CreateInplaceTorlafenControl.
        /// </summary>
        protected void CreateInplaceSearchView(AttributeDef anAttrDef)
        {
            // Only the first call builds anything. The Caption comes from whichever attribute
            // triggered creation, while ObjectSelector is overwritten on every call of
            // CreateInplaceAlfaControl.
            if (inplaceAlfaControl == null)
            {
                // A throwaway view definition holding just one EditSearch control named "ctrl1",
                // whose object selector and caption come from the attribute definition.
                AlfaViewDef viewDef = new AlfaViewDef();
                viewDef.Name = "tmp";

                AlfaControlDef cdef = new AlfaControlDef();
                cdef.Name = "ctrl1";
                cdef.Type = "EditSearch";
                cdef.ObjectSelector = anAttrDef.ControlInfo;
                cdef.Caption = anAttrDef.Caption;
                viewDef.Controls.Add(cdef);

                AlfaView tmpView = new AlfaView(ms, viewDef, "1");//One copy per session is OK
                // CreateControls builds the controls from the definition, after which FindControl
                // can return the one named in cdef.
                tmpView.CreateControls();

                inplaceAlfaControl = (AlfaControl)tmpView.FindControl("ctrl1");

                // Support object operations
                AlfaAttributeDataSet rds = new AlfaAttributeDataSet(tmpView, inplaceAlfaControl);
                // The flag makes the helper's OnGetSelector return true; the helper is then stored
                // as the control's PresentationObject.
                rds.bEditSearchSupportObject = true;
                inplaceAlfaControl.PresentationObject = rds;
            }
        }
        /// <summary>
        /// This function can create a cell control for a new cell
        /// Should be it be in the attributes?
        /// </summary>
        /// <param name="ds">Xml DataSet</param>
        /// <param name="iRow">Row means DataSetRow</param>
        /// <returns>TorlafenControl</returns>
        public AlfaControl CreateInplaceAlfaControl(AlfaDataSet ds, int iRow)
        {

            // Returns null when the row carries no attribute value or the value has no definition,
            // so callers must be ready for a null control.
            AttributeValue attrValue = AttributeValue.GetValueObject(ds, iRow);
            if (attrValue == null || attrValue.Def == null)
                return null;

            if (inplaceAlfaControl == null)
            {
                // The first row to need the control also supplies its caption and initial
                // selector.
                CreateInplaceSearchView(attrValue.Def);
            }

            // The attribute definition's Range is assigned to the selector even when it is null,
            // replacing whatever the previous row set.
            AlfaDataSet valueDS = attrValue.Def.Range;

            inplaceAlfaControl.View.SelectorInfo.DataSet = valueDS;

            // Because the control is shared, an attribute without a range must drop the
            // suggestions and selector settings left behind by an earlier row.
            if (valueDS == null)
            {
                inplaceAlfaControl.Suggestor = null;
                inplaceAlfaControl.View.SelectorInfo.Clear();
            }
            else
            {
                // With a range, the selectable classes are the classes of the range rows'
                // references, and suggestions are drawn from the same range.
                AlfaStrArray cNames = valueDS.GetRowRefClassNames();
                inplaceAlfaControl.View.SelectorInfo.SelectableClasses.Set(cNames);
                inplaceAlfaControl.Suggestor = new DataSetSuggestList(valueDS);
            }

            // The row's current reference and display text come from the RefValueRef and
            // ValueImage columns of the grid data set.
            string cInfo = attrValue.Def.ControlInfo;
            string selectorName = GetSelectorString(cInfo);
            AlfaReference cRef = ds.GetReference(iRow, "RefValueRef");
            string cImage = ds.GetString(iRow, "ValueImage");

            inplaceAlfaControl.ControlDef.ObjectSelector = selectorName;
            // Multi-valued attributes are held in sub-rows, so RefImage is assigned only for
            // single values; for multi-valued rows the control keeps the RefImage it already had.
            if (!attrValue.MultipleValues)
                inplaceAlfaControl.RefImage = new AlfaRefImage(cRef, cImage);
            return inplaceAlfaControl;
        }

        /// <summary>
        /// Maps ControlInfo to a selector name. "Class:Person" strips the prefix and asks
        /// GetClassSelector for "Person", returning that result if it is non-empty and "Person"
        /// otherwise; text without the prefix, such as "PersonSel", is returned unchanged.
        /// aControlInfo must not be null.
        /// </summary>
        protected string GetSelectorString(string aControlInfo)
        {
            string selectorName = aControlInfo;
            string  prefix = "Class:";
            
             if (aControlInfo.StartsWith(prefix))
            {
                aControlInfo = aControlInfo.Substring(prefix.Length);
                string selectorString = ms.Solution.GetClassSelector(aControlInfo);
                if (selectorString != "")
                {
                    selectorName = selectorString;
                }
                else
                    selectorName = aControlInfo;
            }
            return selectorName;
        }

        public AlfaSelectorInfo GetSelector(AlfaControl aControl)
        {
            //Multi Value selcection
            string cInfo = aControl.ControlDef.ObjectSelector;

            // Starts from a DataSet-type selector with an empty reference, copies the control's
            // view selector info (the range and selectable classes set in
            // CreateInplaceAlfaControl), enables multi-select, then applies the control's
            // ObjectSelector string.
            AlfaSelectorInfo result = new AlfaSelectorInfo(AlfaSelectorType.DataSet, AlfaReference.Empty);


            result.Set(aControl.View.SelectorInfo);
            result.MultiSelect = true;

            CreateObjectSelectorDef(result, cInfo);

            return result;

        }
        /// <summary>
        /// Create a selector XML from the name.
        /// </summary>
        /// <param name="aSelectorName"></param>
        protected void CreateObjectSelectorDef(AlfaSelectorInfo anInfo, string aSelectorName)
        {
            // An empty name leaves the selector info unchanged. The name is split at ':'; with a
            // single token it is used directly as SelectorName, otherwise token 0 is a view name
            // and token 1 an XML object name, e.g. "MyView:MySel", and any further tokens are
            // ignored.
            if (aSelectorName == "")
                return;
            AlfaStrArray tokens = new AlfaStrArray(aSelectorName, ':');

            if (tokens.Count == 1)
            {
                anInfo.SelectorName = aSelectorName;
                return;
            }

            // A missing XML object throws before the try block, so this message is not wrapped in
            // the parse-error message below.
            AlfaXmlObject xmlObj = ms.ViewManager.GetXmlObjectDef(tokens[1]);
            if (xmlObj == null)
                throw new PrideRenException(Tr.Translate("Cannot find the XML object: ") + tokens[1]);
            try
            {
                ObjectSelectorDef osDef = new ObjectSelectorDef();
                osDef.ReadXml(xmlObj.XmlDef, ms);
                osDef.ViewName = tokens[0];
                // Classes already present, for example from the range set in
                // CreateInplaceAlfaControl, take priority; an empty list is filled from the XML
                // definition and, if still empty after CreateNewSelectorDef, from the created
                // selector's ClassNames.
                if (anInfo.SelectableClasses.Count == 0)
                    anInfo.SelectableClasses.Set(osDef.SelectableClasses);
                anInfo.SelectorDef = osDef.CreateNewSelectorDef(ms, anInfo.SelectableClasses);

                if (anInfo.SelectableClasses.Count == 0)
                    anInfo.SelectableClasses.Set(anInfo.SelectorDef.ClassNames);
            }
            catch (Exception e)
            {
                // Any failure while reading the XML or building the selector def is rethrown as a
                // PrideRenException carrying the XML object name and the inner message.
                throw new PrideRenException(Tr.Translate(
                        "Cannot parse the object selector XML definition: ") + tokens[1] + "\r\n" + e.Message);
            }
        }

        /// <summary>
        /// Reads an enum attribute's current value from a grid row. A single value is the row's
        /// ValueImage cell for string enums or its RefValueRef cell for object enums; multiple
        /// values gather that same column from every sub-row into a new string or reference array
        /// value. Every other type yields a new AlfaStrValue built with its default constructor.
        /// </summary>
        public AlfaValue GetEnumValue(AttributeValue aValue, AlfaDataSet ds, int iRow)
        {
            AlfaValue newValue = null;
            AlfaDataSetRow row = ds[iRow];

            switch (aValue.Type)
            {
                case AttributeType.StringEnum:
                    {
                        int colIdx = ds.GetColIndex("ValueImage");
                        if (!aValue.MultipleValues)
                            newValue = row[colIdx];
                        else
                        {
                            AlfaStrArray newValues = new AlfaStrArray();
                            // A multi-valued row without sub-rows yields an array value with no
                            // entries.
                            if (row.Rows != null)
                            {
                                for (int i = 0; i < row.Rows.Count; i++)
                                {
                                    string strValue = row.Rows[i].GetString(colIdx, false);
                                    newValues.Add(strValue);
                                }
                            }
                            newValue = new AlfaStrCValue(newValues);
                        }
                        break;
                    }
                case AttributeType.ObjectEnum:
                    {
                        int colIdx = ds.GetColIndex("RefValueRef");
                        if (!aValue.MultipleValues)
                        {
                            newValue = row[colIdx];
                        }
                        else
                        {
                            AlfaRefArray newValues = new AlfaRefArray();
                            // Each sub-row contributes its reference in sub-row order.
                            if (row.Rows != null)
                            {
                                for (int i = 0; i < row.Rows.Count; i++)
                                {
                                    AlfaReference refValue = row.Rows[i].GetReference(colIdx);
                                    newValues.Add(refValue);
                                }
                            }
                            newValue = new AlfaRefCValue(newValues);
                        }
                        break;
                    }
                default:
                    // Non-enum types fall through here.
                    newValue = new AlfaStrValue();
                    break;
            }
            return newValue;
        }

        protected override void RescanInternal()
        {
            // The base rescan runs first so the numbering covers the rows it produced; three rows
            // get IDs 1, 2 and 3 and leave the counter at 4.
            base.RescanInternal();
            rowIdCounter = 1;
            if (!AlfaDataSet.IsNullOrEmpty(dataSet))
            {
                for (int i = 0; i < dataSet.Count; i++)
                {
                    dataSet[i].RowID = rowIdCounter++;
                }
            }
        }

        public override void OnToggleDataSetRow(int iRow)
        {
            // After the base toggle, rows that show up with RowID -1 get the next IDs, so
            // FinishGridEditComplete can tell them apart from rows present before the edit.
            base.OnToggleDataSetRow(iRow);
            if (!AlfaDataSet.IsNullOrEmpty(dataSet))
            {
                for (int i = 0; i < dataSet.Count; i++)
                {
                    AlfaDataSetRow aRow = dataSet[i];
                    if (aRow.RowID == -1)
                        aRow.RowID = rowIdCounter++;
                }
            }
        }

        public override void SetDataSetTreeLevel(int iLevel)
        {
            // Same renumbering as OnToggleDataSetRow, applied after the base changes the tree
            // level.
            base.SetDataSetTreeLevel(iLevel);
            if (!AlfaDataSet.IsNullOrEmpty(dataSet))
            {
                for (int i = 0; i < dataSet.Count; i++)
                {
                    AlfaDataSetRow aRow = dataSet[i];
                    if (aRow.RowID == -1)
                        aRow.RowID = rowIdCounter++;
                }
            }
        }

        /// <summary>
        /// Must run before an edit: it clears Changed on all rows so only rows touched by the edit
        /// are flagged afterwards, and returns the IDs of rows that already have one for
        /// FinishGridEditComplete to compare against.
        /// </summary>
        protected AlfaIntArray PrepareForEditComplete()
        {
            AlfaIntArray orgRowIds = new AlfaIntArray();
            if (!AlfaDataSet.IsNullOrEmpty(dataSet))
            {
                for (int i = 0; i < dataSet.Count; i++)
                {
                    AlfaDataSetRow aRow = dataSet[i];
                    aRow.Changed = false;
                    if (aRow.RowID != -1)
                        orgRowIds.Add(aRow.RowID);
                }
            }
            return orgRowIds;
        }

        protected void FinishGridEditComplete(AttributeEditInfo anEditInfo, AlfaIntArray orgRowIds)
        {
            // Rows still at -1 get fresh IDs and so count as inserted; rows that kept their ID are
            // reported as updated only if Changed is set. A new row is never reported as updated.
            if (AlfaDataSet.IsNullOrEmpty(dataSet))
                return;
            for (int i = 0; i < dataSet.Count; i++)
            {
                AlfaDataSetRow aRow = dataSet[i];
                if (aRow.RowID == -1)
                    aRow.RowID = rowIdCounter++;
                else
                {
                    if (aRow.Changed)
                    {
                        anEditInfo.AddUpdatedRow(aRow.RowID);
                    }
                }
            }
            // Example: original IDs {1,2,3}; after the edit the rows hold 1, 3 and a new 4, and
            // row 3 changed. Then UpdatedRows gets 3, InsertedRows is {4} and DeletedRows is {2}.
            // InsertedRows and DeletedRows are replaced by these new arrays.
            AlfaIntArray newRowIds = new AlfaIntArray();
            for (int i = 0; i < dataSet.Count; i++)
            {
                AlfaDataSetRow aRow = dataSet[i];
                newRowIds.Add(aRow.RowID);
            }

            anEditInfo.InsertedRows = newRowIds.Difference(orgRowIds);
            anEditInfo.DeletedRows = orgRowIds.Difference(newRowIds);
        }

        /// <summary>
        /// Moves the row at anInfo.Row to the drop row carried in editInfo.NewValue as an
        /// AlfaActionDropInfo, in both the flat row list and the parent's sub-row list, then
        /// renumbers the parent's children. Dropping onto the same index returns without changes.
        /// </summary>
        public void ReorderItem(AlfaActionInfo anInfo)
        {
            try
            {
                AttributeEditInfo editInfo = (AttributeEditInfo)anInfo.Argument;
                int parentInfo = ((AlfaActionDropInfo)editInfo.NewValue).Row;
                int row = anInfo.Row;
                if (parentInfo == row)
                    return;

                if (AlfaDataSet.IsNullOrEmpty(dataSet))
                    return;

                AlfaDataSetRow currRow = dataSet[row];
                AlfaDataSetRow parent = currRow.Parent;

                int pIdx = row;
                // Walks back from the moved row to find the parent's flat index; if it is not
                // found, pIdx stays at the row itself.
                for (int i = row; i >= 0; i--)
                {
                    if (dataSet[i] == parent)
                    {
                        pIdx = i;
                        break;
                    }
                }

                dataSet.Rows.RemoveAt(row);
                dataSet.Rows.Insert(parentInfo, currRow);

                // Clearing the ID makes FinishGridEditComplete give the moved row a fresh ID, so
                // the move is reported as its old ID deleted and its new ID inserted.
                currRow.RowID = -1;

                // The sub-row index is the flat index minus the parent's index minus one. With the
                // parent at 2, moving row 5 to row 3 removes child 2 and inserts it at child 0;
                // this holds only while the siblings follow the parent directly with no expanded
                // grandchildren in between.
                parent.Rows.RemoveAt(row - pIdx - 1);
                parent.Rows.Insert(parentInfo - pIdx - 1, currRow);

                // The selection follows the row to its new position.
                dataSet.ClearSelect();
                dataSet.Select(parentInfo, true);

                AlfaReference parentRef = parent.Reference;
                
                // Each child's reference gets CompanyId equal to its 1-based position, keeping the
                // parent's ClassId and InstanceId; for example a child now first but holding 3
                // becomes (class, instance, 1). Only mismatching children are rewritten and
                // flagged, along with editInfo.Changed.
                for (int i = 0; i < parent.Rows.Count; i++)
                {
                    AlfaDataSetRow aRow = parent.Rows[i];
                    if (aRow.Reference.CompanyId != i + 1)
                    {
                        aRow.Reference = new AlfaReference(parentRef.ClassId, parentRef.InstanceId, i + 1);
                        aRow.Changed = true;
                        editInfo.Changed = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are recorded in ErrorState instead of propagating, so OnReorderItem still
                // runs FinishGridEditComplete after a failed move.
                ErrorState.Set(e, AppError.Error);
            }
        }

        public void OnReorderItem(AlfaActionInfo anInfo)
        {
            // The snapshot has to be taken before the action event or the default reorder changes
            // rows or IDs.
            AlfaIntArray orgRowIds = PrepareForEditComplete();
            if (!ExecuteActionEvent(ONEXECUTEACTION_METHOD_TYPE, anInfo))
                ThrowNewException();
            AttributeEditInfo editInfo = (AttributeEditInfo)anInfo.Argument;
            // SolutionHandled is read after the event has run, so a handler that sets it replaces
            // the built-in reorder; FinishGridEditComplete runs either way.
            if (!editInfo.SolutionHandled)
                ReorderItem(anInfo);
            FinishGridEditComplete(editInfo, orgRowIds);
        }

        public void OnGridEditComplete(AlfaActionInfo anInfo)
        {
            // Same sequence as OnReorderItem: snapshot IDs, run the action event, run the built-in
            // edit unless the solution handled it, then compute the row changes.
            AlfaIntArray orgRowIds = PrepareForEditComplete();
            if (!ExecuteActionEvent(ONEXECUTEACTION_METHOD_TYPE, anInfo))
                ThrowNewException();
            AttributeEditInfo editInfo = (AttributeEditInfo)anInfo.Argument;
            if (!editInfo.SolutionHandled)
                GridEditComplete(anInfo);
            FinishGridEditComplete(editInfo, orgRowIds);
        }

        /// <summary>
        /// Converts editInfo.NewValue into the edited row's columns according to the attribute
        /// type, then copies the resulting change flag to both the row and editInfo.
        /// </summary>
        public void GridEditComplete(AlfaActionInfo anInfo)
        {
            if (dataSet == null)
                return;

            AttributeEditInfo editInfo = (AttributeEditInfo)anInfo.Argument;
            int iRow = anInfo.Row;
            int iCol = anInfo.Column;
            AlfaCore.AlfaDataSet gridDS = dataSet;

            AttributeValue attrValue = AttributeValue.GetValueObject(gridDS, iRow);
            if (attrValue == null)
                return;

            bool bChanged = false;

            switch (attrValue.Type)
            {
                case AttributeType.Boolean:
                    {
                        // NewValue is ignored here; the cell flips. NumValue 0 becomes 1.0 with
                        // image "x", and any positive value becomes 0.0 with an empty image.
                        double dVal = gridDS.GetReal(iRow, "NumValue");
                        bool bChecked = false;
                        if (dVal > 0.0)
                            bChecked = true;
                        bChecked = !bChecked;

                        string image = (bChecked ? "x" : "");
                        if (bChecked)
                            dVal = 1.0;
                        else
                            dVal = 0.0;

                        gridDS.PutValue(iRow, "ValueImage", image);
                        gridDS.PutValue(iRow, "NumValue", dVal);
                        bChanged = true;
                        break;
                    }
                case AttributeType.StringEnum:
                    {
                        // NewValue is the range data set with the user's selection. A single value
                        // takes the first column of the first selected row and is written into the
                        // edited cell only if it differs; no selection leaves the row unchanged.
                        AlfaCore.AlfaDataSet dsRange = (AlfaCore.AlfaDataSet)editInfo.NewValue;
                        if (attrValue.MultipleValues)
                        {
                            bChanged = UpdateEnumValues(gridDS, iRow, dsRange);
                        }
                        else
                        {
                            if (dsRange.SelectedIndexes.Count > 0)
                            {
                                AlfaValue curValue = gridDS[iRow][iCol];
                                int newIndex = dsRange.SelectedIndexes[0];
                                AlfaValue newValue =
                                    dsRange.GetValue(newIndex,
                                                     dsRange.Columns[0]);

                                if (!curValue.Equals(newValue))
                                {
                                    curValue.Set(newValue);
                                    bChanged = true;
                                }
                            }
                        }
                        break;
                    }
                case AttributeType.ObjectEnum:
                    {
                        // A single object value is compared by reference; on change both the
                        // reference and the row's image, joined with a space, are stored.
                        AlfaCore.AlfaDataSet dsRange = (AlfaCore.AlfaDataSet)editInfo.NewValue;
                        if (attrValue.MultipleValues)
                        {
                            bChanged = UpdateEnumValues(gridDS, iRow, dsRange);
                        }
                        else
                        {
                            if (dsRange.SelectedIndexes.Count > 0)
                            {
                                int newIndex = dsRange.SelectedIndexes[0];
                                AlfaReference curRef = gridDS.GetReference(iRow,
                                                                           "RefValueRef");
                                AlfaReference newRef = dsRange[newIndex].Reference;

                                if (!newRef.Equals(curRef))
                                {
                                    gridDS.PutValue(iRow, "RefValueRef", newRef);
                                    gridDS.PutValue(iRow, "ValueImage",
                                                    dsRange[newIndex].GetImage(" "));
                                    bChanged = true;
                                }
                            }
                        }
                        break;
                    }
                case AttributeType.DateTime:
                    {

                        // An empty string stores DateTime.MinValue; otherwise DateTime.Parse uses
                        // the current culture, and a parse failure propagates out of this method.
                        string newValue = (string)editInfo.NewValue;
                        DateTime newDate = DateTime.MinValue;

                        if (newValue != "")
                        {
                            newDate = DateTime.Parse(newValue);
                        }

                        gridDS.PutValue(iRow, "DateValue", newDate);

                        // Only for automatic grid refresh
                        gridDS[iRow][iCol].Set(newValue);
                        bChanged = true;
                        break;
                    }
                case AttributeType.RefImage:
                    {
                        // A single reference counts as changed only when the reference differs,
                        // not when only the image does. For multiple values NewValue is a
                        // reference array, and AddNewReferences only appends references that are
                        // not yet present; it never removes sub-rows.
                        if (!attrValue.MultipleValues)
                        {
                            AlfaRefImage newRefImage = (AlfaRefImage)editInfo.NewValue;
                            AlfaReference oldRef = gridDS.GetReference(iRow,
                                                                       "RefValueRef");

                            if (!newRefImage.Reference.Equals(oldRef))
                            {
                                gridDS.PutValue(iRow, "RefValueRef", newRefImage.Reference);
                                gridDS[iRow][iCol].Set(newRefImage.Image);
                                bChanged = true;
                            }
                        }
                        else
                        {
                            AlfaRefArray dsRange = (AlfaRefArray)editInfo.NewValue;
                            bChanged = AddNewReferences(dataSet, iRow, dsRange);
                        }
                        break;
                    }
                case AttributeType.Text:
                    {
                        // The row height follows the line count with a minimum of 1, so text of
                        // three lines gives Height 3.
                        string newText = (string)editInfo.NewValue;

                        gridDS[iRow][iCol].Set(newText);
                        AlfaStrArray lines = new AlfaStrArray();
                        lines.SetFromText(newText);
                        gridDS[iRow].Height = 1;
                        if (lines.Count > 1)
                            gridDS[iRow].Height = lines.Count;
                        bChanged = true;
                        break;
                    }
                default:
                    {
                        string newValue = (string)editInfo.NewValue;
                        // Validation runs with empty subtype, validator and hint, so plain strings
                        // are accepted as typed, while bad Integer, Real, DateTime or Color text
                        // raises an AlfaSolutionException that leaves the row untouched.
                        CheckTypePicture(attrValue.Type, newValue, "", "", "");
                        if (attrValue.Type == AttributeType.Integer ||
                            attrValue.Type == AttributeType.Real)
                        {
                            // Integer and Real also store NumValue, parsed with currency style in
                            // the current culture. Empty text passes CheckTypePicture but fails
                            // here; that failure is logged and double.MinValue is stored.
                            double numValue = double.MinValue;
                            try
                            {
                                numValue = double.Parse(newValue, NumberStyles.Currency,
                                    System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat);
                            }
                            catch (Exception e)
                            {
                                LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
                            }
                            gridDS.PutValue(iRow, "NumValue", numValue);
                        }
                        gridDS[iRow][iCol].Set(newValue);

                        bChanged = true;
                        break;
                    }
            }
            // The Boolean, DateTime, Text and default branches always set the flag, even when the
            // new text equals the old one.
            gridDS[iRow].Changed = bChanged;
            editInfo.Changed = bChanged;
        }

        /// <summary>
        /// Checks that aStr can be parsed as aValueType by parsing and discarding the result; text
        /// that is empty after trimming always passes. Parse failures become AlfaSolutionExceptions
        /// whose messages depend on the type.
        /// </summary>
        protected void CheckTypePicture(AttributeType aValueType, string aStr, string aValueSubType,
                                        string aValidator, string aHint)
        {
            aStr = aStr.Trim();
            if (aStr == "")
                return;
            // The culture is read once and used for both the check and the later year check.
            CultureInfo savedThreadCI = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                switch (aValueType)
                {
                    case AttributeType.String:
                        // IsMatch is unanchored, so the validator "\d+" accepts "ab1"; a
                        // full-string rule needs ^ and $ in the pattern.
                        if (aValidator != "")
                        {
                            Regex regValidate = new Regex(aValidator, RegexOptions.None);
                            if (!regValidate.IsMatch(aStr))
                            {
                                if (aHint != "")
                                {
                                    throw new QuanoLix.AlfaSolutionException(
                                        Tr.Translate("The input value has an invalid format.") + "\r\n"
                                        + Tr.TranslateMM(aHint));
                                }
                                throw new QuanoLix.AlfaSolutionException(
                                    string.Format(
                                        Tr.Translate(
                                            "The input string does not match the pattern {0}."),
                                        aValidator));
                            }
                        }
                        break;
                    case AttributeType.DateTime:
                        DateTime.Parse(aStr, savedThreadCI.DateTimeFormat);
                        break;
                    case AttributeType.Integer:
                        int.Parse(aStr);
                        break;
                    case AttributeType.Real:
                        double.Parse(aStr, NumberStyles.Currency, savedThreadCI.NumberFormat);
                        break;
                    case AttributeType.Color:
                        System.Drawing.ColorTranslator.FromHtml(aStr);
                        break;
                }
            }
            catch (Exception e)
            {
                // This also catches the String validator's own AlfaSolutionException. A String
                // failure gets the colour message only when aValueSubType is "Color" and is
                // otherwise rethrown as is; AttributeType.Color failures reach the default case
                // and rethrow the original parser exception.
                switch (aValueType)
                {
                    case AttributeType.DateTime:
                        throw new QuanoLix.AlfaSolutionException(Tr.Translate(
                                                       "The value you have specified could not be interpreted.") + "\r\n" +
                                                   Tr.Translate(
                                                       "Enter a date in the appropriate format."));
                    case AttributeType.Integer:
                        throw new QuanoLix.AlfaSolutionException(Tr.Translate(
                                                       "The value you have specified could not be interpreted.") + "\r\n" +
                                                   Tr.Translate("Enter an integer."));
                    case AttributeType.Real:
                        throw new QuanoLix.AlfaSolutionException(Tr.Translate(
                                                       "The value you have specified could not be interpreted.") + "\r\n" +
                                                   Tr.Translate("Enter a decimal number."));
                    case AttributeType.String:
                        {
                            if (aValueSubType == "Color")
                            {
                                throw new QuanoLix.AlfaSolutionException(Tr.Translate(
                                                               "The value you have specified could not be interpreted.") + "\r\n" +
                                                           Tr.Translate(
                                                               "Enter a color in the appropriate format."));
                            }
                            else
                                throw e;
                        }
                    default:
                        throw e;
                }
            }

            // This runs after the try block, so exceptions from CheckYear are not replaced by the
            // messages above.
            if (aValueType == AttributeType.DateTime)
                AlfaDateTimeValue.CheckYear(DateTime.Parse(aStr, savedThreadCI.DateTimeFormat));
        }

        /// <summary>
        /// Appends a sub-row for each reference in refs that no existing sub-row already holds,
        /// taking images from GetRefImages, and returns whether anything was added. With two
        /// existing sub-rows and refs holding three references, one of them already present, two
        /// rows with CompanyId 3 and 4 are added.
        /// </summary>
        protected bool AddNewReferences(AlfaCore.AlfaDataSet gridDS, int iRow, AlfaRefArray refs)
        {
            AlfaReference parent = gridDS[iRow].Reference;
            AlfaDataSetRow parentRow = gridDS[iRow];
            int imgColIdx = gridDS.GetColIndex("ValueImage");
            int refColIdx = gridDS.GetColIndex("RefValueRef");
            AlfaRefArray curRefs = new AlfaRefArray();

            if (parentRow.Rows != null)
            {
                foreach (AlfaDataSetRow gridDSRow in parentRow.Rows)
                {
                    AlfaReference reference = gridDSRow.GetReference(refColIdx);
                    curRefs.Add(reference);
                }
            }

            // Only references missing from the current sub-rows count; duplicates are skipped
            // rather than added twice.
            AlfaRefArray newRefs = refs.Difference(curRefs);
            if (newRefs.Count > 0)
            {

                AlfaRefImageArray refImages = ms.GetRefImages(newRefs, " ");
                int offset = curRefs.Count;
                bool expanded = parentRow.IsExpanded;
                // The row is collapsed and marked not expanded while sub-rows are created, then
                // expanded again if it was expanded before or had no sub-rows until now.
                gridDS.CollapseRow(iRow);
                parentRow.IsExpanded = false;

                for (int i = 0; i < refImages.Count; i++)
                {
                    AlfaRefImage refImage = refImages[i];
                    AlfaDataSetRow newRow = parentRow.CreateSubRow();
                    newRow.Reference = new AlfaReference(
                        parent.ClassId, parent.InstanceId, offset + i + 1);
                    newRow[imgColIdx].Set(refImage.Image);
                    newRow[refColIdx].Set(refImage.Reference);
                }
                if (expanded || offset == 0)
                    gridDS.ExpandRow(iRow);
            }
            return newRefs.Count > 0;
        }

        /// <summary>
        /// Makes the row's sub-rows match the selected rows of dsRange: the first min(existing,
        /// selected) sub-rows are overwritten, surplus ones are removed and missing ones appended,
        /// each with a reference built from the attribute definition's ClassId and InstanceId and
        /// its 1-based position. It returns false only when the row has no attribute value; other
        /// types change nothing and still return true.
        /// </summary>
        protected bool UpdateEnumValues(AlfaCore.AlfaDataSet gridDS, int iRow, AlfaCore.AlfaDataSet dsRange)
        {
            AttributeValue attrValue = AttributeValue.GetValueObject(gridDS, iRow);
            if (attrValue == null)
                return false;

            int imgColIdx = gridDS.GetColIndex("ValueImage");
            int refColIdx = gridDS.GetColIndex("RefValueRef");
            AlfaReference valueDefRef = AlfaReference.Empty;
            // Without a definition the sub-row references are built from AlfaReference.Empty's
            // class and instance.
            if (attrValue.Def != null)
            {
                valueDefRef = attrValue.Def.Reference;
            }
            AlfaDataSetRow parentRow = gridDS[iRow];

            switch (attrValue.Type)
            {
                case AttributeType.StringEnum:
                    {
                        AlfaDataSetRowArray rows = parentRow.Rows;
                        int gridDSRows = 0;
                        if (rows != null)
                        {
                            gridDSRows = rows.Count;
                        }
                        AlfaIntArray selIdxs = dsRange.SelectedIndexes;
                        int dsRangeRows = selIdxs.Count;
                        AlfaValArray values = new AlfaValArray();
                        for (int i = 0; i < dsRangeRows; i++)
                        {
                            //Hack for multi column
                            int selIdx = selIdxs[i];
                            // Only the first column of each selected range row is used as the
                            // value.
                            AlfaValue Val = dsRange[selIdx].Values[0];
                            values.Add(Val);
                        }
                        bool expanded = parentRow.IsExpanded;
                        //Hack- need special Ds method
                        gridDS.CollapseRow(iRow);
                        parentRow.IsExpanded = false;
                        //Update the shared rows
                        if (rows != null)
                        {
                            // Example: three sub-rows and one selection overwrite sub-row 0 and
                            // remove the other two; one sub-row and three selections overwrite
                            // sub-row 0 and append two rows with positions 2 and 3.
                            for (int i = 0; i < gridDSRows && i < dsRangeRows; i++)
                            {
                                AlfaDataSetRow gridDsRow = rows[i];
                                gridDsRow[imgColIdx].Set(values[i]);
                                gridDsRow.Reference = new AlfaReference(
                                    valueDefRef.ClassId, valueDefRef.InstanceId, i + 1);
                                gridDsRow.Changed = true;
                            }
                        }
                        //if we have more, remove the extra rows

                        if (gridDSRows > dsRangeRows)
                        {
                            if (rows != null)
                            {
                                for (int i = dsRangeRows; i < gridDSRows; i++)
                                {
                                    // The index stays at dsRangeRows because each removal shifts
                                    // the remaining rows down.
                                    rows.RemoveAt(dsRangeRows);
                                }
                            }
                        }
                        else
                        {
                            //if we have less, create the needed extra rows
                            for (int i = gridDSRows; i < dsRangeRows; i++)
                            {
                                AlfaDataSetRow gridDsRow = parentRow.CreateSubRow();
                                gridDsRow.Reference = new AlfaReference(
                                    valueDefRef.ClassId, valueDefRef.InstanceId, i + 1);
                                gridDsRow[imgColIdx].Set(values[i]);
                            }
                        }

                        // A row left without sub-rows is marked as having no children.
                        if (parentRow.Rows == null || parentRow.Rows.Count == 0)
                            parentRow.HasChildren = false;
                        //Anyway expanded if we removed
                        if (expanded || (rows != null && gridDSRows > dsRangeRows))
                            gridDS.ExpandRow(iRow);
                        //Refresh parent value
                        parentRow[imgColIdx].Set(AlfaCore.AlfaDataSet.GetAvailabilityText(dsRange));
                        parentRow.Changed = true;
                        break;
                    }
                case AttributeType.ObjectEnum:
                    {

                        AlfaDataSetRowArray rows = parentRow.Rows;
                        AlfaDataSetRow aRow = null;
                        int gridDSRows = 0;
                        if (rows != null)
                        {
                            gridDSRows = rows.Count;
                        }
                        AlfaIntArray selIdxs = dsRange.SelectedIndexes;
                        int dsRangeRows = selIdxs.Count;
                        AlfaRefImageArray values = new AlfaRefImageArray();
                        for (int i = 0; i < dsRangeRows; i++)
                        {
                            //Hack for multi column
                            int selIdx = selIdxs[i];
                            aRow = dsRange[selIdx];
                            // The value keeps the range row's reference and the text of its first
                            // column.
                            AlfaRefImage value = new AlfaRefImage(aRow.Reference, aRow.GetString(0, true));
                            values.Add(value);
                        }
                        bool expanded = parentRow.IsExpanded;
                        //Hack - need special Ds method
                        gridDS.CollapseRow(iRow);
                        parentRow.IsExpanded = false;
                        //Update the shared rows
                        if (rows != null)
                        {
                            for (int i = 0; i < gridDSRows && i < dsRangeRows; i++)
                            {
                                AlfaRefImage value = values[i];
                                aRow = rows[i];
                                aRow[imgColIdx].Set(value.Image);
                                aRow[refColIdx].Set(value.Reference);
                                aRow.Reference = new AlfaReference(
                                    valueDefRef.ClassId, valueDefRef.InstanceId, i + 1);
                                aRow.Changed = true;
                            }
                        }
                        //if we have more, remove the extra rows

                        if (gridDSRows > dsRangeRows)
                        {
                            if (rows != null)
                            {
                                for (int i = dsRangeRows; i < gridDSRows; i++)
                                {
                                    rows.RemoveAt(dsRangeRows);
                                }
                            }
                        }
                        else
                        {
                            //if we have less, create the needed extra rows
                            for (int i = gridDSRows; i < dsRangeRows; i++)
                            {
                                // Appended rows are not flagged Changed here, while overwritten
                                // rows are.
                                AlfaRefImage value = values[i];
                                aRow = parentRow.CreateSubRow();
                                aRow.Reference = new AlfaReference(
                                    valueDefRef.ClassId, valueDefRef.InstanceId, i + 1);
                                aRow[imgColIdx].Set(value.Image);
                                aRow[refColIdx].Set(value.Reference);
                            }
                        }

                        if (parentRow.Rows == null || parentRow.Rows.Count == 0)
                            parentRow.HasChildren = false;
                        //Anyway expanded if we removed
                        if (expanded || (rows != null && gridDSRows > dsRangeRows))
                            gridDS.ExpandRow(iRow);
                        //Refresh parent value
                        parentRow[imgColIdx].Set(AlfaCore.AlfaDataSet.GetAvailabilityText(dsRange));
                        parentRow.Changed = true;
                        break;
                    }
            }
            return true;
        }
    }

    /// <summary>
    /// Carries one edit between the grid handlers and the solution's action event: the proposed
    /// value goes in, and the change flag, the handled flag and the row ID lists come back. The
    /// lists start as null and are created on first use; FinishGridEditComplete assigns
    /// InsertedRows and DeletedRows afresh and keeps entries only through AddUpdatedRow.
    /// </summary>
    public class AttributeEditInfo
    {
        private bool bChanged;
        private bool bSolutionHandled;
        private object newValue;
        private AlfaIntArray insertedRows;
        private AlfaIntArray updatedRows;
        private AlfaIntArray deletedRows;


        public AttributeEditInfo(object aNewValue)
        {
            newValue = aNewValue;
        }

        /// <summary>
        /// Its type depends on the handler: AlfaActionDropInfo for reorders, an AlfaDataSet
        /// selection for enums, AlfaRefImage or AlfaRefArray for references, and a string
        /// otherwise.
        /// </summary>
        public object NewValue
        {
            get { return newValue; }
            set { newValue = value; }
        }

        public bool Changed
        {
            get { return bChanged; }
            set { bChanged = value; }
        }

        /// <summary>
        /// When set by the action event, OnGridEditComplete and OnReorderItem skip their built-in
        /// handling but still compute the row lists.
        /// </summary>
        public bool SolutionHandled
        {
            get { return bSolutionHandled; }
            set { bSolutionHandled = value; }
        }

        public AlfaIntArray InsertedRows
        {
            get { return insertedRows; }
            set { insertedRows = value; }
        }

        public AlfaIntArray UpdatedRows
        {
            get { return updatedRows; }
            set { updatedRows = value; }
        }

        public AlfaIntArray DeletedRows
        {
            get { return deletedRows; }
            set { deletedRows = value; }
        }

        /// <summary>
        /// Creates the list on first use, so UpdatedRows stays null when no existing row changed.
        /// </summary>
        public void AddUpdatedRow(int aRowId)
        {
            if (updatedRows == null)
                updatedRows = new AlfaIntArray();
            updatedRows.Add(aRowId);
        }

        /// <summary>
        /// Entries added here before FinishGridEditComplete are lost when it replaces DeletedRows.
        /// </summary>
        public void AddDeletedRow(int aRowId)
        {
            if (deletedRows == null)
                deletedRows = new AlfaIntArray();
            deletedRows.Add(aRowId);
        }

        /// <summary>
        /// Entries added here before FinishGridEditComplete are lost when it replaces InsertedRows.
        /// </summary>
        public void AddInsertedRow(int aRowId)
        {
            if (insertedRows == null)
                insertedRows = new AlfaIntArray();
            insertedRows.Add(aRowId);
        }
    } 
}
