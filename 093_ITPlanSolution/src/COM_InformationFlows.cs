/*
 * Builds a grid of the information flows that enter and leave an object, and creates, converts and
 * aligns flows from that grid's buttons and actions. OnGetData reads the proposed-flow option into
 * bProposedEnabled, sets button visibility, and then calls GetDataSet for the base object and for
 * each assigned component. GetDataSet gets actual flows from GetClassDataSet and, when proposed
 * handling is enabled, merges proposed flows into them. It keeps incoming rows ahead of outgoing
 * rows, using GetFirstOutputIF and SplitInputOutputIF. OnDuplicateInstance and OnExecuteAction
 * pass button and action names to InformationFlowManager, which creates, copies or aligns flows.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    /// <summary>
    /// Presentation object that handles the 'COM_InformationFlows' object
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class COM_InformationFlows : ObjectRelationDataSet
    {
        /// <summary>
        /// Set again at the start of every OnGetData call, and read later in that call by
        /// UpdateButtons and GetDataSet, so it must be assigned before either of them runs.
        /// </summary>
        private bool bProposedEnabled;
        public COM_InformationFlows() : base()
        {
        }

        /// <summary>
        /// Returns early without assigning anObject.DataSet when neither the base object nor any
        /// assigned component yields a data set. Any exception goes into the presentation object's
        /// error state and is not rethrown.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The definition is read before anything else that uses the presentation object.
                ReadDefinition(anObject);

                bProposedEnabled = SolutionOptionsManager.GetOptions(Cntx).EnableProposedObjectHandling;


                AlfaReference objRef = anObject.BaseReference;
                String classId = Cntx.GetClassName(objRef); //[$44202] [$39404]
                String ownerClassId = classId;

                // For these two classes the buttons follow the owner's class rather than the
                // object's own class. For example, a module owned by an Application gets the
                // Application button set.
                if (classId == "LocalComponent" || classId == "ComponentModule")
                {
                    var owner = Cntx.GetRefValue(objRef, "Owner");
                    ownerClassId = Cntx.GetClassName(owner);
                }


                this.UpdateButtons(anObject, ownerClassId);

                // Rows for the base object itself are tagged Level1, and component flows added
                // below are tagged Level2.
                AlfaDataSet ds = GetDataSet(objRef);

                if (ds !=null)
                {
                    ds.SetRowsCategory("Level1");
                    // Row numbers are shown only when the view is not embedded in a hosting
                    // content area.
                    ds.Info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
                }

                //- Add IFL from components
                var comRefArr = Cntx.GetRefArrayValue(anObject.BaseReference, TaggedProperty.AssignedComponents);
                // Each assigned component becomes one group row in the grid, labelled from its
                // Name and Version.
                var comInfos =  Cntx.GetDataSet(comRefArr, "Name,Version", "Name,Version");

                for (int i = 0; i < comInfos.Count; i++)
                {
                    AlfaDataSet ifDs = GetDataSet(comInfos[i].Reference);

                    if (!AlfaDataSet.IsNullOrEmpty(ifDs))
                    {
                        // When the base object has no flows of its own, the first component with
                        // flows supplies an empty copy, so that the group rows get its column
                        // layout.
                        if (AlfaDataSet.IsNullOrEmpty(ds))
                        {
                            ds = ifDs.CreateEmptyCopy(true);
                        }

                        ifDs.SetRowsCategory("Level2");
                        ds.AddEmptyRow(comInfos[i].Reference);
                        // Writes the group label into the first column. A component named
                        // "Billing" with version "3" is labelled like "Billing v.3".
                        ds.PutValue(ds.Count - 1, ds.Columns[0], comInfos.GetCombinedString(i, "Name,Version", " v."));
                        // The component's flow rows go under the group row as children, which
                        // turns the data set into a tree.
                        ds[ds.Count - 1].AddRows(ifDs.Rows);
                        ds.IsTree = true;
                    }
                }


                if (ds == null)
                {
                    return;
                }

                // Used only when at least one component contributed rows. The tree is two levels
                // deep, drawn in the first column and opened fully.
                if (ds.IsTree)
                {
                    ds.Info.TreeLevel = 2;
                    ds.SetTreeColumns(ds.Columns[0]);
                    ds.ExpandAllRows();
                }

                //- [$50557]
                ds.SortColumns.Set(ds.Columns);
                //- Make sure the full hierarchy is always loaded
                ds.TreeInfoType = DSTreeInfoType.RowId;

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {

                // Failures are reported through the error state. anObject.DataSet is then left as
                // it was before the call.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Returns actual flows for aBaseRef, or null when GetClassDataSet gives null. With
        /// proposed handling on, every row gets a Proposed flag: false for actual flows and true
        /// for proposed ones. Proposed input rows are inserted after the actual input rows and
        /// proposed output rows are appended at the end. Each of the two blocks is then sorted
        /// separately, so inputs stay above outputs.
        /// </summary>
        private AlfaDataSet GetDataSet(AlfaReference aBaseRef)
        {
            AlfaDataSet ds = GetClassDataSet(aBaseRef, TaggedClasses.InformationFlow);

            if (bProposedEnabled)
            {
                if (ds != null)
                {
                    // The Proposed column and its caption are added to both data sets alike, so
                    // that rows from one can be placed into the other.
                    ds.AddColumn(TaggedProperty.Proposed, AlfaValueType.Boolean, false);
                    ds.Info.CreateColInfo(SolTr.Translate(TaggedProperty.Proposed), ds.GetColIndex(TaggedProperty.Proposed));
                }

                AlfaDataSet dsProposed = GetClassDataSet(aBaseRef, TaggedClasses.ProposedInformationFlow);
                if (dsProposed != null)
                {
                    dsProposed.AddColumn(TaggedProperty.Proposed, AlfaValueType.Boolean, false);
                    int colIndex = dsProposed.GetColIndex(TaggedProperty.Proposed);
                    dsProposed.Info.CreateColInfo(SolTr.Translate(TaggedProperty.Proposed), colIndex);
                    dsProposed.SetColumnValue(TaggedProperty.Proposed, true);
                }

                if (ds == null)
                {
                    // With no actual flows, the proposed set, already flagged true, is returned as
                    // it is.
                    ds = dsProposed;
                }
                else if (dsProposed != null)
                {
                    // The first output row marks where inputs end. A value of -1 means the actual
                    // set has no output rows.
                    var firstOutputIndex = this.GetFirstOutputIF(ds);
                    var (inputRows, outputRows) = this.SplitInputOutputIF(dsProposed);

                    if (firstOutputIndex == -1)
                    {
                        firstOutputIndex = ds.Count;

                        // All rows are appended, inputs and then outputs, so the boundary becomes
                        // the old count plus the added inputs. For example, 3 actual inputs and 2
                        // proposed inputs give a boundary of 5.
                        ds.Rows.AddRange(inputRows);
                        ds.Rows.AddRange(outputRows);

                        firstOutputIndex += inputRows.Count;
                    }
                    else
                    {
                        // Example: 3 actual inputs and 2 actual outputs, with 2 proposed inputs
                        // and 1 proposed output. The inputs go in at index 3 and the output goes
                        // at the end, for 8 rows in total. The boundary moves from 3 to 5.
                        ds.Rows.InsertRange(firstOutputIndex, inputRows);
                        ds.Rows.AddRange(outputRows);

                        firstOutputIndex += inputRows.Count;
                    }

                    // Sorts rows 0 to 4 (the inputs) and then the remaining 3 rows (the outputs)
                    // in the same way, without mixing the two blocks.
                    ds.SortRows(0, firstOutputIndex, false);
                    ds.SortRows(firstOutputIndex, ds.Count - firstOutputIndex, false);
                }
            }

            return ds;
        }

        /// <summary>
        /// Runs two queries for flows of class aClassName: those whose To or ToOwner contains
        /// aBaseRef, and those whose From or FromOwner contains it. Both become one display set.
        /// Incoming rows come first with "I" set to "&gt;&gt;", and outgoing rows follow with "O"
        /// set to "&gt;&gt;". Columns and captions come from the "InformationFlow" class definition
        /// whatever aClassName is.
        /// </summary>
        private AlfaDataSet GetClassDataSet(AlfaReference aBaseRef, string aClassName)
        {
            var className = "InformationFlow";
            var classDef = Cntx.FindClassByName(className);

            // When vx.GetClassShowProps yields no names, the ID property alone is used.
            var classProps = new AlfaStrArray(vx.GetClassShowProps(className), ',');
            if (classProps.Count == 0)
            {
                classProps = new AlfaStrArray(TaggedProperty.ID, ',');
            }

            // StartDate, EndDate and ObjectState are appended when missing, because the date check
            // and the retired-state test below read them from every row.
            if (classProps.IndexOf(TaggedProperty.StartDate) == -1)
            {
                classProps.Add(TaggedProperty.StartDate);
            }
            if (classProps.IndexOf(TaggedProperty.EndDate) == -1)
            {
                classProps.Add(TaggedProperty.EndDate);
            }
            if (classProps.IndexOf(TaggedProperty.ObjectState) == -1)
            {
                classProps.Add(TaggedProperty.ObjectState);
            }

            // The query list starts with From, To, FromOwner and ToOwner, followed by the display
            // properties. classProps itself stays the display list used for the columns.
            var propNames = new AlfaStrArray(classProps);
            propNames.Insert(0, TaggedProperty.From);
            propNames.Insert(1, TaggedProperty.To);

            propNames.Insert(2, TaggedProperty.FromOwner);
            propNames.Insert(3, TaggedProperty.ToOwner);


            var sql = new AlfaSql(aClassName, propNames.ToCommaString());
            // The Where clause uses the OR operator in prefix form. It matches a flow pointing at
            // the base object itself or at something the base object owns.
            sql.Where = "(OR " + TaggedProperty.To + " Contains '" + aBaseRef + "' " +
                        TaggedProperty.ToOwner + " Contains '" + aBaseRef + "')";

            var ds = Cntx.GetDataSet(sql);

            sql = new AlfaSql(aClassName, propNames.ToCommaString());
            sql.Where = "(OR " + TaggedProperty.From + " Contains '" + aBaseRef + "' " +
                        TaggedProperty.FromOwner + " Contains '" + aBaseRef + "')";

            // A flow whose From and To sides both match aBaseRef is returned by both queries and
            // so appears twice, once as an input and once as an output.
            var ds2 = Cntx.GetDataSet(sql);

            // All endpoint and owner references from both results are collected so that their
            // names and dates come from one lookup (ds3), instead of one fetch per row.
            var refArr = ds.GetColumnRefArray(TaggedProperty.From);
            refArr.Adjoin(ds.GetColumnRefArray(TaggedProperty.FromOwner));
            refArr.Adjoin(ds.GetColumnRefArray(TaggedProperty.To));
            refArr.Adjoin(ds.GetColumnRefArray(TaggedProperty.ToOwner));

            refArr.Adjoin(ds2.GetColumnRefArray(TaggedProperty.From));
            refArr.Adjoin(ds2.GetColumnRefArray(TaggedProperty.FromOwner));
            refArr.Adjoin(ds2.GetColumnRefArray(TaggedProperty.To));
            refArr.Adjoin(ds2.GetColumnRefArray(TaggedProperty.ToOwner));

            var ds3 = Cntx.GetDataSetEx(refArr, "Name,Version,StartDate,EndDate", "");

            // Column order: source name, input marker, the central object, output marker, target
            // name, then the display properties, then the two owner references.
            var newDs = Cntx.CreateDataSet("", "");
            newDs.AddColumn("Inputs", AlfaValueType.String, false);
            newDs.AddColumn("I", AlfaValueType.String, false);
            newDs.AddColumn(TaggedClasses.Object, AlfaValueType.String, false);
            newDs.AddColumn("O", AlfaValueType.String, false);

            newDs.AddColumn("Outputs", AlfaValueType.String, false);

            for (int i = 0; i < classProps.Count; i++)
            {
                var prop = classDef.GetProperty(classProps[i]);
                newDs.AddColumn(prop.Name, prop.Type, false);
            }

            newDs.AddColumn(TaggedProperty.FromOwner, AlfaValueType.Reference, false);
            newDs.AddColumn(TaggedProperty.ToOwner, AlfaValueType.Reference, false);

            newDs.Info = new AlfaDataSetInfo();
            // The fixed column count comes from vx.NumberOfFixedColumns.
            newDs.Info.FixedColCount = vx.NumberOfFixedColumns;
            newDs.Info.ShowRowNumbers = true;

            var retiredStateName = ObjectStateManager.GetRetiredStateName(Cntx);

            // Incoming flows: the From side is shown under "Inputs" and the To side under the
            // object column.
            for (int i = 0; i < ds.Count; i++)
            {
                var ownerRef1 = ds.GetReference(i, TaggedProperty.FromOwner);
                var objRef1 = ds.GetReference(i, TaggedProperty.From);

                var ownerRef2 = ds.GetReference(i, TaggedProperty.ToOwner);
                var objRef2 = ds.GetReference(i, TaggedProperty.To);

                var rowIndex1 = ds3.Rows.IndexOf(ownerRef1);
                var rowIndex2 = ds3.Rows.IndexOf(ownerRef2);

                // A row whose From owner or To owner is not found in ds3 is left out of the grid.
                if (rowIndex1 != -1 && rowIndex2 != -1)
                {
                    var name1 = ds3.GetCombinedString(rowIndex1, "Name,Version", " ");
                    var start1 = ds3.GetDate(rowIndex1, TaggedProperty.StartDate);
                    var end1 = ds3.GetDate(rowIndex1, TaggedProperty.EndDate);

                    // When the endpoint is an owned object rather than the owner itself, its name
                    // is added in parentheses. For example, owner "CRM 2" with object "Export 1"
                    // gives "CRM 2 (Export 1)".
                    if (!objRef1.Equals(ownerRef1))
                    {
                        rowIndex1 = ds3.Rows.IndexOf(objRef1);
                        if (rowIndex1 != -1)
                        {
                            name1 += " (" + ds3.GetCombinedString(rowIndex1, "Name,Version", " ") + ")";
                        }
                    }

                    var name2 = ds3.GetCombinedString(rowIndex2, "Name,Version", " ");
                    var start2 = ds3.GetDate(rowIndex2, TaggedProperty.StartDate);
                    var end2 = ds3.GetDate(rowIndex2, TaggedProperty.EndDate);

                    if (!objRef2.Equals(ownerRef2))
                    {
                        rowIndex2 = ds3.Rows.IndexOf(objRef2);
                        if (rowIndex2 != -1)
                        {
                            name2 += " (" + ds3.GetCombinedString(rowIndex2, "Name,Version", " ") + ")";
                        }
                    }

                    var infoStart = ds.GetDate(i, TaggedProperty.StartDate);
                    var infoEnd = ds.GetDate(i, TaggedProperty.EndDate);
                    var infoState = ds.GetString(i, TaggedProperty.ObjectState);

                    newDs.AddEmptyRow(ds[i].Reference);

                    newDs.SetValue(newDs.Count - 1, "Inputs", name1);
                    newDs.SetValue(newDs.Count - 1, "I", ">>");

                    newDs.SetValue(newDs.Count - 1, TaggedClasses.Object, name2);

                    for (int j = 0; j < classProps.Count; j++)
                    {
                        newDs.SetValue(newDs.Count - 1, classProps[j], ds.GetValue(i, classProps[j]));
                    }

                    newDs.SetValue(newDs.Count - 1, TaggedProperty.FromOwner, ownerRef1);
                    newDs.SetValue(newDs.Count - 1, TaggedProperty.ToOwner, ownerRef2);

                    // Retired flows skip the date check. For other flows, the date cell is
                    // coloured yellow on red when the flow date falls outside the dates of the
                    // From owner or of the To owner.
                    if (infoState != retiredStateName)
                    {
                        // The check uses the owners' dates in both cases, even when the endpoint
                        // is an owned object.
                        if (!DateTimeUtil.IsInInterval(infoStart, start1, end1) || !DateTimeUtil.IsInInterval(infoStart, start2, end2))
                        {
                            var cellInfo = newDs.CreateCellInfo(newDs.Count - 1, newDs.Columns.IndexOf(TaggedProperty.StartDate), true);
                            cellInfo.FgColor = System.Drawing.Color.Yellow;
                            cellInfo.BgColor = System.Drawing.Color.Red;
                        }

                        if (!DateTimeUtil.IsInInterval(infoEnd, start1, end1) || !DateTimeUtil.IsInInterval(infoEnd, start2, end2))
                        {
                            var cellInfo = newDs.CreateCellInfo(newDs.Count - 1, newDs.Columns.IndexOf(TaggedProperty.EndDate), true);
                            cellInfo.FgColor = System.Drawing.Color.Yellow;
                            cellInfo.BgColor = System.Drawing.Color.Red;
                        }
                    }
                }
            }

            // Outgoing flows: the From side is shown under the object column and the To side under
            // "Outputs". "I" stays undefined, and GetFirstOutputIF and SplitInputOutputIF use that
            // to tell these rows apart.
            for (int i = 0; i < ds2.Count; i++)
            {
                var ownerRef1 = ds2.GetReference(i, TaggedProperty.FromOwner);
                var objRef1 = ds2.GetReference(i, TaggedProperty.From);

                var ownerRef2 = ds2.GetReference(i, TaggedProperty.ToOwner);
                var objRef2 = ds2.GetReference(i, TaggedProperty.To);

                var rowIndex1 = ds3.Rows.IndexOf(ownerRef1);
                var rowIndex2 = ds3.Rows.IndexOf(ownerRef2);

                if (rowIndex1 != -1 && rowIndex2 != -1)
                {
                    var name1 = ds3.GetCombinedString(rowIndex1, "Name,Version", " ");
                    var start1 = ds3.GetDate(rowIndex1, TaggedProperty.StartDate);
                    var end1 = ds3.GetDate(rowIndex1, TaggedProperty.EndDate);

                    if (!objRef1.Equals(ownerRef1))
                    {
                        rowIndex1 = ds3.Rows.IndexOf(objRef1);
                        if (rowIndex1 != -1)
                        {
                            name1 += " (" + ds3.GetCombinedString(rowIndex1, "Name,Version", " ") + ")";
                        }
                    }

                    var name2 = ds3.GetCombinedString(rowIndex2, "Name,Version", " ");
                    var start2 = ds3.GetDate(rowIndex2, TaggedProperty.StartDate);
                    var end2 = ds3.GetDate(rowIndex2, TaggedProperty.EndDate);

                    if (!objRef2.Equals(ownerRef2))
                    {
                        rowIndex2 = ds3.Rows.IndexOf(objRef2);
                        if (rowIndex2 != -1)
                        {
                            name2 += " (" + ds3.GetCombinedString(rowIndex2, "Name,Version", " ") + ")";
                        }
                    }

                    var infoStart = ds2.GetDate(i, TaggedProperty.StartDate);
                    var infoEnd = ds2.GetDate(i, TaggedProperty.EndDate);
                    var infoState = ds2.GetString(i, TaggedProperty.ObjectState);

                    newDs.AddEmptyRow(ds2[i].Reference);
                    newDs.SetValue(newDs.Count - 1, TaggedClasses.Object, name1);

                    newDs.SetValue(newDs.Count - 1, "O", ">>");

                    newDs.SetValue(newDs.Count - 1, "Outputs", name2);

                    for (int j = 0; j < classProps.Count; j++)
                    {
                        newDs.SetValue(newDs.Count - 1, classProps[j], ds2.GetValue(i, classProps[j]));
                    }

                    newDs.SetValue(newDs.Count - 1, TaggedProperty.FromOwner, ownerRef1);
                    newDs.SetValue(newDs.Count - 1, TaggedProperty.ToOwner, ownerRef2);

                    if (infoState != retiredStateName)
                    {
                        if (!DateTimeUtil.IsInInterval(infoStart, start1, end1) || !DateTimeUtil.IsInInterval(infoStart, start2, end2))
                        {
                            var cellInfo = newDs.CreateCellInfo(newDs.Count - 1, newDs.Columns.IndexOf(TaggedProperty.StartDate), true);
                            cellInfo.FgColor = System.Drawing.Color.Yellow;
                            cellInfo.BgColor = System.Drawing.Color.Red;
                        }

                        if (!DateTimeUtil.IsInInterval(infoEnd, start1, end1) || !DateTimeUtil.IsInInterval(infoEnd, start2, end2))
                        {
                            var cellInfo = newDs.CreateCellInfo(newDs.Count - 1, newDs.Columns.IndexOf(TaggedProperty.EndDate), true);
                            cellInfo.FgColor = System.Drawing.Color.Yellow;
                            cellInfo.BgColor = System.Drawing.Color.Red;
                        }
                    }
                }
            }

            // Source, object and target columns are 21 wide, and the two marker columns are 3 wide
            // with empty captions.
            var col = newDs.Info.CreateColInfo(SolTr.Translate("From (Source)"), newDs.Columns.IndexOf("Inputs"), 21);
            col.Alignment = HorizontalAlignment.Left;

            col = newDs.Info.CreateColInfo("", newDs.Columns.IndexOf("I"), 3);
            col.Alignment = HorizontalAlignment.Center;

            // The central column is captioned with the translated caption of aBaseRef's class,
            // when that class is found.
            AlfaClass cls = Cntx.ModelSource.FindClassById(aBaseRef.ClassId);
            if (cls != null)
            {
                col = newDs.Info.CreateColInfo(CommonUtil.GetClassTrCaption(cls), newDs.Columns.IndexOf(TaggedClasses.Object), 21);
            }
            col.Alignment = HorizontalAlignment.Center;

            col = newDs.Info.CreateColInfo("", newDs.Columns.IndexOf("O"), 3);
            col.Alignment = HorizontalAlignment.Center;

            newDs.Info.CreateColInfo(SolTr.Translate("To (Target)"), newDs.Columns.IndexOf("Outputs"), 21);

            // Each property column uses the caption and default width taken from its property
            // definition.
            for (int i = 0; i < classProps.Count; i++)
            {
                AlfaProperty propDef = classDef.GetProperty(classProps[i]);
                string caption = Cntx.GetPropertyCaption(classDef, propDef);
                int colWidth = AlfaDataSet.GetDataSetColDefaultWidth(propDef);

                newDs.Info.CreateColInfo(caption, newDs.Columns.IndexOf(classProps[i]), colWidth);
            }

            return newDs;
        }


        /// <summary>
        /// Creates a flow in response to a creation button. Input buttons create a flow from
        /// aSrcRef to the base object and output buttons a flow from the base object to aSrcRef.
        /// Reverse and copy work from aSrcRef with anInfo.Reference. A button name not listed here
        /// does nothing.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public virtual void OnDuplicateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                switch (anInfo.Button.Name)
                {
                    case "CreateReverseIF":
                        InformationFlowManager.CreateReverseInformationFlow(Cntx, aSrcRef, anInfo.Reference);
                        break;

                    case "CopyIF":
                        InformationFlowManager.CreateAsCopy(Cntx, aSrcRef, anInfo.Reference);
                        break;

                    case "IFP_CreateInput":
                    case "IFP_CreateInputAppOwner":
                    case "IFP_CreateInputComOwner":
                    case "CreateInputAppOwner":
                    case "CreateInputComOwner":
                    case "CreateInput":
                        InformationFlowManager.CreateInformationFlow(Cntx, anInfo.Instance, aSrcRef, anObject.BaseReference);
                        break;

                    case "IFP_CreateOutput":
                    case "IFP_CreateOutputAppOwner":
                    case "IFP_CreateOutputComOwner":
                    case "CreateOutputAppOwner":
                    case "CreateOutputComOwner":
                    case "CreateOutput":
                        InformationFlowManager.CreateInformationFlow(Cntx, anInfo.Instance, anObject.BaseReference, aSrcRef);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }



        /// <summary>
        /// Handles actions named in the switch and passes any other action to the base class.
        /// Exceptions are recorded in the error state.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    // Each selected proposed flow becomes an actual flow. A new InformationFlow
                    // receives a full copy and only then is the original deleted, so its data is
                    // read before it is removed.
                    case "IFP_Include":
                        foreach (AlfaReference objRef in anObject.GetSelection())
                        {
                            var newObj = Cntx.CreateInstance(TaggedClasses.InformationFlow);
                            InformationFlowManager.FullCopy(Cntx, objRef, newObj.Reference);

                            Cntx.DeleteInstance(objRef);
                        }
                        break;

                    case "AlignStartEnd":
                        // The cast assumes the presentation object is a data set presentation.
                        // Without rows or a selection, nothing happens.
                        var ds = ((AlfaPresentationDataSet)anObject).DataSet;
                        if (ds == null || ds.Count == 0)
                        {
                            return;
                        }

                        if (anObject.GetSelection().Count == 0)
                        {
                            return;
                        }

                        // The whole grid data set is passed, and the selection only decides
                        // whether the action runs.
                        var warnings = InformationFlowManager.AlignInformationFlows(this.Cntx, ds);
                        // With no warnings the method returns without setting a next operation or
                        // a message.
                        if (warnings.Count == 0)
                        {
                            return;
                        }

                        // A guidance line is appended to the warnings. The list is then shown
                        // joined by CRLF, and the grid is refreshed afterwards.
                        warnings.Add(SolTr.Translate("Review the start and end dates of the source and target objects by navigating to their object profiles and adjust the dates as needed."));
                        
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        anInfo.Message = warnings.ToString("\r\n");

                        break;

                    default:
                        base.OnExecuteAction(anObject, anInfo);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Hides the proposed-flow buttons when that option is off. Then it shows one creation
        /// button set by owner class: Application and Peripheral keep the AppOwner buttons, and
        /// every other class keeps the ComOwner buttons. MultiEdit is pointed at the matching
        /// XmlObject definition. Buttons not present are skipped.
        /// </summary>
        private void UpdateButtons(AlfaPresentationObject anObject, string anOwnerClassName)
        {
            if (!this.bProposedEnabled)
            {
                COM_InformationFlows.HideIFP_Buttons(anObject);
            }

            AlfaButton btn = null;
            var btnME = anObject.FindButtonByName("MultiEdit");

            if (anOwnerClassName == "Application" || anOwnerClassName == "Peripheral")
            {
                btn = anObject.FindButtonByName("IFP_CreateInputComOwner");
                if (btn != null) btn.Visible = false;

                btn = anObject.FindButtonByName("IFP_CreateOutputComOwner");
                if (btn != null) btn.Visible = false;

                btn = anObject.FindButtonByName("CreateInputComOwner");
                if (btn != null) btn.Visible = false;

                btn = anObject.FindButtonByName("CreateOutputComOwner");
                if (btn != null) btn.Visible = false;

                if (btnME != null)
                {
                    btnME.XmlDef = "XmlObject:APP_InformationFlows_ME";
                }
            }
            else
            {
                btn = anObject.FindButtonByName("IFP_CreateInputAppOwner");
                if (btn != null) btn.Visible = false;

                btn = anObject.FindButtonByName("IFP_CreateOutputAppOwner");
                if (btn != null) btn.Visible = false;

                btn = anObject.FindButtonByName("CreateInputAppOwner");
                if (btn != null) btn.Visible = false;

                btn = anObject.FindButtonByName("CreateOutputAppOwner");
                if (btn != null) btn.Visible = false;

                if (btnME != null)
                {
                    btnME.XmlDef = "XmlObject:COM_InformationFlows_ME";
                }
            }
        }

        /// <summary>
        /// Public and static, so other handlers can hide the same ten proposed-flow buttons and
        /// separators. Names with no button are ignored.
        /// </summary>
        public static void HideIFP_Buttons(AlfaPresentationObject anObject)
        {
            foreach (var btnName in AlfaStrArray.FromCommaString("IFP_Sep1,IFP_Include,IFP_Dismiss,IFP_Sep2,IFP_CreateInput,IFP_CreateInputAppOwner,IFP_CreateInputComOwner,IFP_CreateOutput,IFP_CreateOutputAppOwner,IFP_CreateOutputComOwner"))
            {
                var btn = anObject.FindButtonByName(btnName!);
                if (btn != null)
                {
                    btn.Visible = false;
                }
            }
        }

        /// <summary>
        /// Returns the index of the first row whose "I" cell is undefined. This is the start of the
        /// outputs, since GetClassDataSet places all inputs first. It returns -1 when there is no
        /// "I" column or no output row.
        /// </summary>
        private int GetFirstOutputIF(AlfaDataSet ds)
        {
            var firstOutputIndex = -1;
            var iColIndex = ds.GetColIndex("I");
            if(iColIndex == -1)
            {
                return firstOutputIndex;
            }

            for (int i = 0; i < ds.Count; i++)
            {
                if (!ds[i][iColIndex].Defined())
                {
                    firstOutputIndex = i;
                    break;
                }
            }

            return firstOutputIndex;
        }

        /// <summary>
        /// Splits rows by whether "I" is defined and keeps their order within each part. Without an
        /// "I" column, every row counts as an input and the output list stays empty.
        /// </summary>
        private (AlfaDataSetRowArray, AlfaDataSetRowArray) SplitInputOutputIF(AlfaDataSet ds)
        {
            var inputRows = new AlfaDataSetRowArray();
            var outputRows = new AlfaDataSetRowArray();

            var iColIndex = ds.GetColIndex("I");
            if (iColIndex == -1)
            {
                inputRows.AddRange(ds.Rows);
                return (inputRows, outputRows);
            }

            for (int i = 0; i < ds.Count; i++)
            {
                var row = ds[i];
                if (row[iColIndex].Defined())
                {
                    inputRows.Add(row);
                }
                else
                {
                    outputRows.Add(row);
                }
            }

            return (inputRows, outputRows);
        }
    }
}
