/*
 * Builds the information-flow grid for a base object and supports creating new flows and choosing
 * their endpoints. OnGetData runs two queries on SolutionInformationFlow, one for flows coming
 * into the base object and one for flows going out, limited to the base's project and to rows not
 * marked deleted. It then fetches names and dates for all referenced endpoints in one data set.
 * Each flow becomes a row laid out as "source >> object" or "object >> target" alongside the
 * configured flow properties. StartDate or EndDate cells are highlighted when the flow date falls
 * outside either owner's date interval. OnDuplicateInstance creates a flow from the CreateInput or
 * CreateOutput button, and OnGetSelector offers candidate endpoints chosen by the base object's
 * class.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using System;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class COM_SOL_InformationFlows : COM_InformationFlows
    {
		public COM_SOL_InformationFlows()
        {
        }
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ReadDefinition(anObject);
                // Supplies property types for the property columns and captions for their headers
                // further down.
                AlfaClass arrCls = Cntx.FindClassByName("SolutionInformationFlow");
                // Starts from the configured show properties of the flow class. If that list is
                // empty it falls back to ID, and it always adds StartDate and EndDate because the
                // date check below highlights exactly those columns.
                AlfaStrArray props = new AlfaStrArray(vx.GetClassShowProps("SolutionInformationFlow"), ',');
                if (props.Count == 0)
                {
                    props = new AlfaStrArray("ID", ',');
                }

                if (props.IndexOf("StartDate") == -1)
                {
                    props.Add("StartDate");
                }
                if (props.IndexOf("EndDate") == -1)
                {
                    props.Add("EndDate");
                }
                // The query also needs the endpoint references, so they are placed in front of the
                // shown properties. For example, props "ID,StartDate,EndDate" gives
                // "From,To,FromOwner,ToOwner,ID,StartDate,EndDate". The grid itself still loops
                // over props only.
                AlfaStrArray sqlProps = new AlfaStrArray(props);
                sqlProps.Insert(0, "From");
                sqlProps.Insert(1, "To");
                sqlProps.Insert(2, "FromOwner");
                sqlProps.Insert(3, "ToOwner");
                AlfaReference projRef = Cntx.GetRefValue(anObject.BaseReference, "Project");

                string cName = Cntx.GetClassName(anObject.BaseReference);
                //Input flow of the object
                AlfaSql sql = new AlfaSql("SolutionInformationFlow", sqlProps.ToCommaString());
                // For SolutionApplication and SolutionComponent bases the match is on ToOwner, so
                // flows attached to objects they own also appear. For any other class the base
                // must be the To endpoint itself.
                if (cName == "SolutionApplication" || cName == "SolutionComponent")
                {
                    sql.Where = "(AND Project = '" + projRef + "' (OR Deleted = 0 Deleted IS NULL ) ToOwner Contains '" + anObject.BaseReference + "')";
                }
                else
                {
                    sql.Where = "(AND Project = '" + projRef + "' (OR Deleted = 0 Deleted IS NULL ) To Contains '" + anObject.BaseReference + "')";
                }
                AlfaDataSet inputDS = Cntx.GetDataSet(sql);
                //Output flow of the object
                sql = new AlfaSql("SolutionInformationFlow", sqlProps.ToCommaString());
                // Same split for outgoing flows, using FromOwner or From.
                if (cName == "SolutionApplication" || cName == "SolutionComponent")
                {
                    sql.Where = "(AND Project = '" + projRef + "' (OR Deleted = 0 Deleted IS NULL ) FromOwner Contains '" + anObject.BaseReference + "')";
                }
                else
                {
                    sql.Where = "(AND Project = '" + projRef + "' (OR Deleted = 0 Deleted IS NULL ) From Contains '" + anObject.BaseReference + "')";
                }
                AlfaDataSet outputDS = Cntx.GetDataSet(sql);
                // Every endpoint and owner reference from both queries is gathered, so that one
                // GetDataSet call fetches Name, Version and dates for all of them. The loops below
                // then find a row by reference with IndexOf.
                AlfaRefArray refs = inputDS.GetColumnRefArray("From");
                refs.Adjoin(inputDS.GetColumnRefArray("FromOwner"));
                refs.Adjoin(inputDS.GetColumnRefArray("To"));
                refs.Adjoin(inputDS.GetColumnRefArray("ToOwner"));
                refs.Adjoin(outputDS.GetColumnRefArray("From"));
                refs.Adjoin(outputDS.GetColumnRefArray("FromOwner"));
                refs.Adjoin(outputDS.GetColumnRefArray("To"));
                refs.Adjoin(outputDS.GetColumnRefArray("ToOwner"));
                AlfaDataSet objNamesDS = Cntx.GetDataSet(refs, "Name,Version,StartDate,EndDate", "");
                // Column order is Inputs, I, Object, O, Outputs, then one column per shown flow
                // property, then FromOwner and ToOwner as references. Input rows fill the left
                // side and output rows the right side.
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("Inputs", AlfaValueType.String, true);
                ds.AddColumn("I", AlfaValueType.String, false);
                ds.AddColumn("Object", AlfaValueType.String, false);
                ds.AddColumn("O", AlfaValueType.String, false);
                ds.AddColumn("Outputs", AlfaValueType.String, true);
				for (int i = 0; i < props.Count; i++)
				{
					AlfaProperty prop = arrCls.GetProperty(props[i]);
					ds.AddColumn(prop.Name, prop.Type, true);
				}

				ds.AddColumn("FromOwner", AlfaValueType.Reference, false);
				ds.AddColumn("ToOwner", AlfaValueType.Reference, false);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;

                // Rows for incoming flows.
                for (int i = 0; i < inputDS.Count; i++)
                {
                    AlfaReference fromOwner = inputDS.GetReference(i, "FromOwner");
                    AlfaReference from=inputDS.GetReference(i, "From");
                    AlfaReference toOwner = inputDS.GetReference(i, "ToOwner");
                    AlfaReference to = inputDS.GetReference(i, "To");
                    int rowFromOwner = objNamesDS.Rows.IndexOf(fromOwner);
                    int rowToOwner = objNamesDS.Rows.IndexOf(toOwner);
                    // A flow whose FromOwner or ToOwner was not found in objNamesDS gets no row at
                    // all.
                    if (rowFromOwner != -1 && rowToOwner != -1)
                    {
                        // The displayed name is the owner's Name and Version. When the endpoint is
                        // not the owner itself, the endpoint's name is added in brackets, for
                        // example "Billing 2.0 (Invoice API 1.1)". The owner's dates are kept for
                        // the interval check.
                        string fromName = objNamesDS.GetCombinedString(rowFromOwner, "Name,Version", " ", true);
                        System.DateTime fromOwnerStartDate =  objNamesDS.GetDate(rowFromOwner, "StartDate");
                        System.DateTime fromOwnerEndDate = objNamesDS.GetDate(rowFromOwner, "EndDate");
                        if (!from.Equals(fromOwner))
                        {
                            rowFromOwner = objNamesDS.Rows.IndexOf(from);
                            if (rowFromOwner != -1)
                            {
                                fromName += " (" + objNamesDS.GetCombinedString(rowFromOwner, "Name,Version", " ", true) + ")";
                            }
                        }
                        string toName = objNamesDS.GetCombinedString(rowToOwner, "Name,Version", " ", true);
                        System.DateTime toOwnerStartDate = objNamesDS.GetDate(rowToOwner, "StartDate");
                        System.DateTime toOwnerEndDate = objNamesDS.GetDate(rowToOwner, "EndDate");
                        if (!to.Equals(toOwner))
                        {
                            rowToOwner = objNamesDS.Rows.IndexOf(to);
                            if (rowToOwner != -1)
                            {
                                toName += " (" + objNamesDS.GetCombinedString(rowToOwner, "Name,Version", " ", true) + ")";
                            }
                        }
                        System.DateTime flowStartDate=inputDS.GetDate(i, "StartDate");
                        System.DateTime flowEndDate =inputDS.GetDate(i, "EndDate");
                        // The row is keyed by the flow's own reference. Incoming rows put the
                        // source in Inputs and the base side in Object, with ">>" in I, and leave
                        // O and Outputs empty.
                        ds.AddEmptyRow(inputDS[i].Reference);
                        ds.SetValue(ds.Count - 1, "Inputs", fromName);
                        ds.SetValue(ds.Count - 1, "I", ">>");
                        ds.SetValue(ds.Count - 1, "Object", toName);
                        for (int j = 0; j < props.Count; j++)
                        {
                            ds.SetValue(ds.Count - 1, props[j], inputDS.GetValue(i, props[j]));
                        }
						ds.SetValue(ds.Count - 1, "FromOwner", fromOwner);
						ds.SetValue(ds.Count - 1, "ToOwner", toOwner);
                        // StartDate is highlighted yellow on red when the flow's start date lies
                        // outside the source owner's interval or the target owner's interval, as
                        // judged by DateTimeUtil.IsInInterval.
                        if (!DateTimeUtil.IsInInterval(flowStartDate, fromOwnerStartDate, fromOwnerEndDate) || !DateTimeUtil.IsInInterval(flowStartDate, toOwnerStartDate, toOwnerEndDate))  
                        {
                            AlfaDataSetCellInfo cellInfo = ds.CreateCellInfo(ds.Count - 1, ds.Columns.IndexOf("StartDate"), true);
                            cellInfo.FgColor = System.Drawing.Color.Yellow;
                            cellInfo.BgColor = System.Drawing.Color.Red;
                        }
                        // EndDate gets the same check and the same colours, using the flow's end
                        // date.
                        if (!DateTimeUtil.IsInInterval(flowEndDate, fromOwnerStartDate, fromOwnerEndDate) || !DateTimeUtil.IsInInterval(flowEndDate, toOwnerStartDate, toOwnerEndDate))
                        {
                            AlfaDataSetCellInfo cellInfo = ds.CreateCellInfo(ds.Count - 1, ds.Columns.IndexOf("EndDate"), true);
                            cellInfo.FgColor = System.Drawing.Color.Yellow;
                            cellInfo.BgColor = System.Drawing.Color.Red;
                        }
                    }
                }
                //Output flow of the object
                for (int i = 0; i < outputDS.Count; i++)
                {
                    // Mirrors the input loop, except that the source name goes into Object and the
                    // target name into Outputs, with ">>" in O.
                    AlfaReference fromOwner = outputDS.GetReference(i, "FromOwner");
                    AlfaReference from = outputDS.GetReference(i, "From");
                    AlfaReference toOwner = outputDS.GetReference(i, "ToOwner");
                    AlfaReference to = outputDS.GetReference(i, "To");
                    int rowFromOwner = objNamesDS.Rows.IndexOf(fromOwner);
                    int rowToOwner = objNamesDS.Rows.IndexOf(toOwner);
                    if (rowFromOwner != -1 && rowToOwner != -1)
                    {
                        string fromName = objNamesDS.GetCombinedString(rowFromOwner, "Name,Version", " ", true);
                        System.DateTime fromOwnerStartDate = objNamesDS.GetDate(rowFromOwner, "StartDate");
                        System.DateTime fromOwnerEndDate = objNamesDS.GetDate(rowFromOwner, "EndDate");
                        if (!from.Equals(fromOwner))
                        {
                            rowFromOwner = objNamesDS.Rows.IndexOf(from);
                            if (rowFromOwner != -1)
                            {
                                fromName += " (" + objNamesDS.GetCombinedString(rowFromOwner, "Name,Version", " ", true) + ")";
                            }
                        }
                        string toName = objNamesDS.GetCombinedString(rowToOwner, "Name,Version", " ", true);
                        System.DateTime toOwnerStartDate = objNamesDS.GetDate(rowToOwner, "StartDate");
                        System.DateTime toOwnerEndDate = objNamesDS.GetDate(rowToOwner, "EndDate");
                        if (!to.Equals(toOwner))
                        {
                            rowToOwner = objNamesDS.Rows.IndexOf(to);
                            if (rowToOwner != -1)
                            {
                                toName += " (" + objNamesDS.GetCombinedString(rowToOwner, "Name,Version", " ", true) + ")";
                            }
                        }
                        System.DateTime flowStartDate = outputDS.GetDate(i, "StartDate");
                        System.DateTime flowEndDate = outputDS.GetDate(i, "EndDate");
                        ds.AddEmptyRow(outputDS[i].Reference);
                        ds.SetValue(ds.Count - 1, "Object", fromName);
                        ds.SetValue(ds.Count - 1, "O", ">>");
                        ds.SetValue(ds.Count - 1, "Outputs", toName);
                        for (int j = 0; j < props.Count; j++)
                        {
                            ds.SetValue(ds.Count - 1, props[j], outputDS.GetValue(i, props[j]));
                        }
						ds.SetValue(ds.Count - 1, "FromOwner", fromOwner);
						ds.SetValue(ds.Count - 1, "ToOwner", toOwner);
                        if (!DateTimeUtil.IsInInterval(flowStartDate, fromOwnerStartDate, fromOwnerEndDate) || !DateTimeUtil.IsInInterval(flowStartDate, toOwnerStartDate, toOwnerEndDate))
                        {
                            AlfaDataSetCellInfo cellInfo = ds.CreateCellInfo(ds.Count - 1, ds.Columns.IndexOf("StartDate"), true);
                            cellInfo.FgColor = System.Drawing.Color.Yellow;
                            cellInfo.BgColor = System.Drawing.Color.Red;
                        }
                        if (!DateTimeUtil.IsInInterval(flowEndDate, fromOwnerStartDate, fromOwnerEndDate) || !DateTimeUtil.IsInInterval(flowEndDate, toOwnerStartDate, toOwnerEndDate))
                        {
                            AlfaDataSetCellInfo cellInfo = ds.CreateCellInfo(ds.Count - 1, ds.Columns.IndexOf("EndDate"), true);
                            cellInfo.FgColor = System.Drawing.Color.Yellow;
                            cellInfo.BgColor = System.Drawing.Color.Red;
                        }
                    }
                }
                // Header captions and widths for the five layout columns. The middle column is
                // captioned "Application" whatever the base object's class.
                AlfaDataSetColInfo colInf = ds.Info.CreateColInfo(SolTr.Translate("From (Source)"), ds.Columns.IndexOf("Inputs"), 21);
                colInf.Alignment = HorizontalAlignment.Right;
                colInf = ds.Info.CreateColInfo("", ds.Columns.IndexOf("I"), 3);
                colInf.Alignment = HorizontalAlignment.Left;
                colInf = ds.Info.CreateColInfo(SolTr.Translate("Application"), ds.Columns.IndexOf("Object"), 21);
                colInf.Alignment = HorizontalAlignment.Left;
                colInf = ds.Info.CreateColInfo("", ds.Columns.IndexOf("O"), 3);
                colInf.Alignment = HorizontalAlignment.Left;
                ds.Info.CreateColInfo(SolTr.Translate("To (Target)"), ds.Columns.IndexOf("Outputs"), 21);
				// Each property column takes the class's property caption and that property's
				// default width.
				for (int i = 0; i < props.Count; i++)
				{
					string opName = props[i];
					AlfaProperty prop = arrCls.GetProperty(opName);
					string caption = Cntx.GetPropertyCaption(arrCls, prop, true);
					int defWidth = AlfaDataSet.GetDataSetColDefaultWidth(prop);
					ds.Info.CreateColInfo(caption, ds.Columns.IndexOf(props[i]), defWidth);
				}
                // Row numbers are shown only when the view is not embedded in a content area.
                ds.Info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Only CreateInput and CreateOutput are handled here; any other button leaves the
                // instance untouched and does not reach the base class.
                string btnName = anInfo.Button.Name;
                if (btnName == "CreateInput" || btnName == "CreateOutput")
                {
                    // A flow from an object to itself is refused with a translated error, and no
                    // flow is created.
                    if (anObject.BaseReference.Equals(aSrcRef))
                    {
                        anObject.ErrorState.SetError(SolTr.Translate("The source and target object must be different."));
                        return;
                    }
                    AlfaReference projRef = Cntx.GetRefValue(anObject.BaseReference, "Project");
                    // CreateInput makes the picked object the source and the base object the
                    // target, and CreateOutput reverses them. In both cases the flow goes into the
                    // base object's project.
                    if (anInfo.Button.Name == "CreateInput")
                    {
                        ArchitecturePlanManager.CreateInformationFlow(Cntx, anInfo.Instance, projRef, aSrcRef, anObject.BaseReference);
                    }
                    else
                    {
                        ArchitecturePlanManager.CreateInformationFlow(Cntx, anInfo.Instance, projRef, anObject.BaseReference, aSrcRef);
                    }
                    //Set Object state name
                    string objState = ObjectStateManager.GetPlanStateName(Cntx);
                    anInfo.Instance.PutValue("ObjectState", objState);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For a SolutionLocalComponent the owner's class decides which candidate list is
                // offered, while Project is still read from the local component itself.
                string cName = Cntx.GetClassName(anObject.BaseReference);
                if (cName == "SolutionLocalComponent")
                {
                    AlfaReference ownerRef = Cntx.GetRefValue(anObject.BaseReference, "Owner");
                    cName = Cntx.GetClassName(ownerRef); 
                }
                AlfaReference projRef = Cntx.GetRefValue(anObject.BaseReference, "Project");
                AlfaDataSet ds = null;
                if (cName == "SolutionComponent")
                {
                    // Offers the as-is and to-be components of the project with their Type.
                    // Comment is "Solution" for every row whose class is not Component.
                    AlfaRefArray refS = ArchitecturePlanManager.GetAsIsComponents(Cntx, projRef);
                    AlfaRefArray refT = ArchitecturePlanManager.GetToBeComponents(Cntx, projRef);
                    refS.Add(refT);
                    ds = Cntx.GetDataSet(refS, "Name,Version,Type", "Name,Version,Type");
                    ds.AddColumn("Comment", AlfaValueType.String, false);
                    int componentClassId = Cntx.GetClassId("Component");
                    for (int i = 0; i < ds.Count; i++)
                    {
                        if (ds[i].Reference.ClassId != componentClassId)
                        {
                            ds.SetValue(ds[i], "Comment", "Solution");
                        }
                    }
                    ds.Caption = SolTr.Translate("Select Component");
                }
                else if (cName == "SolutionDevice")
                {
                    // Devices follow the same pattern, with "Solution" marking rows whose class is
                    // not Device.
                    AlfaRefArray refS = ArchitecturePlanManager.GetAsIsDevices(Cntx,projRef);
                    AlfaRefArray refT = ArchitecturePlanManager.GetToBeDevices(Cntx, projRef);
                    refS.Add(refT);
                    ds = Cntx.GetDataSet(refS, "Name,Version", "Name,Version");
                    ds.AddColumn("Comment", AlfaValueType.String, false);
                    int deviceClassId = Cntx.GetClassId("Device");
                    for (int i = 0; i < ds.Count; i++)
                    {
                        if (ds[i].Reference.ClassId != deviceClassId)
                        {
                            ds.SetValue(ds[i], "Comment", "Solution");
                        }
                    }
                    ds.Caption = SolTr.Translate("Select Device");
                }
                else if (cName == "SolutionApplication" || cName == "SolutionPeripheral")
                {
                    // Applications and peripherals, as-is and to-be, are merged into one list
                    // whose Comment holds each row's class caption. Sorting on Comment first
                    // groups the rows by class, then orders them by Name and Version.
                    AlfaRefArray refS = ArchitecturePlanManager.GetAsIsApplications(Cntx, projRef);
                    AlfaRefArray refT = ArchitecturePlanManager.GetToBeApplications(Cntx, projRef);
                    refS.Add(refT);
                    refS.Add(ArchitecturePlanManager.GetAsIsPeripherals(Cntx, projRef));
                    refS.Add(ArchitecturePlanManager.GetToBePeripherals(Cntx, projRef));
                    ds = Cntx.GetDataSet(refS, "Name,Version", "");
                    ds.AddColumn("Comment", AlfaValueType.String, false);
                    for (int i = 0; i < ds.Count; i++)
                    {
                      string comment = Cntx.GetClassCaption(ds[i].Reference);
                      ds.SetValue(ds[i], "Comment", comment);
                   }
                    ds.SortColumns.Add(new AlfaStrArray("Comment,Name,Version", ','));
                    ds.Sort();
                    ds.Caption = SolTr.Translate("Select Application/Peripheral");
                }
                // i2 tracks column positions, matching the order of the fetched columns plus the
                // added Comment. Name is at 0 and Version at 1. For components, Type is at 2 and
                // Comment at 3; for the other branches Comment is at 2.
                int i2 = 0;
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Name"), i2++, 60, true);
                ds.Info.CreateColInfo(SolTr.Translate("Version"), i2++, 20, true);
                if (cName == "SolutionComponent")
                {
                    ds.Info.CreateColInfo(SolTr.Translate("Component Type"), i2++, 20, true);
                }
              ds.Info.CreateColInfo(SolTr.Translate("Comment"), i2++, 20, true);
                anInfo.SelectorInfo.DataSet = ds;
                anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                // The same eight classes are set as selectable in every branch.
                anInfo.SelectorInfo.SelectableClasses.Set("Application,Component,SolutionApplication,SolutionComponent,Peripheral,Device,SolutionPeripheral,SolutionDevice",',');
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
