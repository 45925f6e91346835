/*
 * Builds a read-only report of the information flows connected to the base object. The object's
 * class decides which objects are collected: the object itself, a demand's application elements, a
 * group's members, or a domain's or project's applications. Connection rows for these objects are
 * loaded, optionally merged with proposed flows, filtered by the context's object state and sorted
 * by name. Interface names and interface systems are then fetched in bulk, and each flow becomes
 * one report row. For an application or component, the report is a tree with three collapsed
 * groups; for other classes it is a flat list.
 */
using System;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
  public class IF_Report : AlfaExecutable
	{
		public IF_Report() {}

		
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaReference objectReference = anObject.BaseReference;

				// The option is read once and governs three things together: merging proposed
				// flows, adding the Proposed report column, and giving that column its header.
				bool proposedObjectHandling = SolutionOptionsManager.GetOptions(Cntx).EnableProposedObjectHandling;

				// A non-empty ObjectState on the context object acts as an exact-match filter on
				// the flows; an empty value keeps every flow.
				string objectStateList = Cntx.GetStrValue(anObject.ContextReference, "ObjectState");
				string objectType = Cntx.GetClassName(objectReference);

				AlfaRefArray objects = new AlfaRefArray();

				// Each case turns the base object into a list of objects whose flows are reported.
				// A class not listed leaves the list empty, and the method returns at the next
				// check without assigning a dataset.
				switch (objectType)
				{
					case "Application":
					case "Component":
						objects.Add(objectReference);
						break;

					case "Demand":
						objects = DemandManager.GetArchitectureElements(Cntx, objectReference);
						objects.RemoveIfClass(Cntx.GetClassId("Application"), false);
						if (objects.Count == 0)
							return;
						break;

					case "ApplicationGroup":
						objects = Cntx.GetRefArrayValue(objectReference, "Applications");
						if (objects.Count == 0)
							return;
						break;

					case "Device":
						objects.Add(objectReference);
						if (objects.Count == 0)
							return;
						break;

					case "DeviceGroup":
						objects = Cntx.GetRefArrayValue(objectReference, "Devices");
						if (objects.Count == 0)
							return;
						break;

					case "Domain":
					{
						DomainManager domainManager = new DomainManager(Cntx);
						AlfaDataSet domainApplications = domainManager.GetDomainObjectsDataSet(objectReference, "Application", false, null, null);
						if (AlfaDataSet.IsNullOrEmpty(domainApplications))
							return;
						objects = domainApplications.GetRowsReferences();
					}
						break;

					case "Project":
					{
						AlfaReference project = objectReference;
						// The project reference's string form is written into the query, matching
						// ProjectArch rows of type 'Input' whose Project value contains it.
						AlfaDataSet projApplications = Cntx.GetDataSet(new AlfaSql("Application", "") { Join = "INNERJOIN ProjectArch ON ProjectArch.Object = Application.REFSTR", Where = "(AND ProjectArch.Type = 'Input' ProjectArch.Project CONTAINS '" + project + "')" });
						if (projApplications.Count == 0)
							return;
						objects = projApplications.GetRowsReferences();
					}
						break;
				}

				if (objects.Count == 0)
					return;

				AlfaDataSet ifs = ApplicationManager.GetConnectionsDataSetReport(Cntx, objects, "InformationFlow");
				// Proposed flows get Proposed set to true. Regular flows get the column but no
				// value. If there are no regular flows, the proposed set is used on its own.
				if (proposedObjectHandling)
				{
					ifs.AddColumn("Proposed", AlfaValueType.Boolean);
					AlfaDataSet ifpFlows = ApplicationManager.GetConnectionsDataSetReport(Cntx, objects, "ProposedInformationFlow");
					ifpFlows.AddColumn("Proposed", AlfaValueType.Boolean);
					ifpFlows.SetColumnValue("Proposed", true);
					if (AlfaDataSet.IsNullOrEmpty(ifs))
						ifs = ifpFlows;
					else
					{
						if (!AlfaDataSet.IsNullOrEmpty(ifpFlows))
							ifs.AddDataSet(ifpFlows, false);
					}
				}

				if (objectStateList != "")
				{
					// The loop runs backwards so RemoveAt never shifts a row that has not been
					// checked yet. With five rows, removing row 3 leaves rows 0 to 2 at their
					// indexes.
					for (int i = ifs.Count - 1; i >= 0; i--)
					{
						if (objectStateList != ifs.GetString(i, "ObjectState"))
							ifs.Rows.RemoveAt(i);
					}
				}

				// If filtering removed every flow, no dataset is assigned.
				if (AlfaDataSet.IsNullOrEmpty(ifs))
					return;

				InformationFlowManager.ReviseConnectionDataSet(Cntx, ifs);
				ifs.SortColumns.Add("Name");
				ifs.Sort();

				// Every endpoint reference of every flow is gathered so that Name and Version come
				// from one query; the loop then finds each interface by IndexOf.
				AlfaRefArray interfaces = ifs.GetColumnRefArray("From");
				interfaces.Adjoin(ifs.GetColumnRefArray("FromOwner"));
				interfaces.Adjoin(ifs.GetColumnRefArray("To"));
				interfaces.Adjoin(ifs.GetColumnRefArray("ToOwner"));
				interfaces.Adjoin(ifs.GetColumnRefArray("SourceInterface"));
				interfaces.Adjoin(ifs.GetColumnRefArray("TargetInterface"));

				// Interface systems for all flows are loaded once here, and each loop pass narrows
				// them to its own flow.
				AlfaDataSet ifInterfaceSystems = InformationFlowManager.GetInterfaceSystemsWithNames(Cntx, ifs.GetRowsReferences());

				AlfaDataSet interfaceData = Cntx.GetDataSet(interfaces, "Name,Version", "");

				AlfaDataSet reportSet = Cntx.CreateDataSet();

				reportSet.AddColumn("InformationFlow", AlfaValueType.String, true);
				reportSet.AddColumn("ObjectState", AlfaValueType.String, true);
				reportSet.AddColumn("Type", AlfaValueType.String, true);
				reportSet.AddColumn("Data", AlfaValueType.String);
				reportSet.AddColumn("Roles", AlfaValueType.String);
				reportSet.AddColumn("SourceInterface", AlfaValueType.String);
				reportSet.AddColumn("TargetInterface", AlfaValueType.String);
				// This column holds a list value built from interface system names, not a single
				// string.
				reportSet.AddColumn("InterfaceSystems", AlfaValueType.Unknown);
				if (proposedObjectHandling)
					reportSet.AddColumn("Proposed", AlfaValueType.Boolean);

				AlfaDataSetRow inputsRow = null;
				AlfaDataSetRow outputsRow = null;
				AlfaDataSetRow isRow = null;
				// The three group rows are added in a fixed order and start collapsed. Flow rows
				// become their children.
				if ((objectType == "Application") || (objectType == "Component"))
				{
					reportSet.IsTree = true;

					inputsRow = reportSet.AddEmptyRow();
					reportSet.SetValue(reportSet.Rows.Count - 1, "InformationFlow", SolTr.Translate("Inputs"));
					inputsRow.IsExpanded = false;
					outputsRow = reportSet.AddEmptyRow();
					reportSet.SetValue(reportSet.Rows.Count - 1, "InformationFlow", SolTr.Translate("Outputs"));
					outputsRow.IsExpanded = false;
					isRow = reportSet.AddEmptyRow();
					reportSet.SetValue(reportSet.Rows.Count - 1, "InformationFlow", SolTr.Translate("As Interface System for Information Flow"));
					isRow.IsExpanded = false;
				}

				for (int i = 0; i < ifs.Count; i++)
				{
					// get components for this information flow
					AlfaReference sourceComponent = ifs.GetReference(i, "FromOwner");
					AlfaReference targetComponent = ifs.GetReference(i, "ToOwner");
					AlfaReference ifSourceInterface = ifs.GetReference(i, "SourceInterface");
					AlfaReference ifTargetInterface = ifs.GetReference(i, "TargetInterface");
					
					AlfaDataSet interfaceSystems = null;
					AlfaRefArray objIntfSys = new AlfaRefArray();
					// objIntfSys lists the systems of this flow's interface systems and is used in
					// the placement check below.
					if (AlfaDataSet.IsNullOrEmpty(interfaceSystems))
					{
						interfaceSystems = InformationFlowManager.GetInterfaceSystems(ifInterfaceSystems, ifs[i].Reference);
						objIntfSys = interfaceSystems.GetColumnRefArray("System");
					}

					AlfaDataSetRow newRow = null;
					// The first match wins. A flow targeting the object goes under Inputs, one
					// sourced from it goes under Outputs, and one where it is an interface or an
					// interface system goes under the third group. For a flow whose source and
					// target are both the object, the row appears only under Inputs.
					if ((objectType == "Application") ||
					    (objectType == "Component"))
					{
						if (objectReference.Equals(targetComponent))
							newRow = inputsRow.CreateSubRow();
						else if (objectReference.Equals(sourceComponent))
							newRow = outputsRow.CreateSubRow();
						else if (objectReference.Equals(ifSourceInterface))
							newRow = isRow.CreateSubRow();
						else if (objectReference.Equals(ifTargetInterface))
							newRow = isRow.CreateSubRow();
						else if (objIntfSys.Contains(objectReference))
							newRow = isRow.CreateSubRow();
					}
					else
						newRow = reportSet.AddEmptyRow();
						
					// A flow that matches no group in the tree case produces no row and is
					// skipped.
					if (newRow == null)
						continue;

					newRow.Reference = ifs[i].Reference;

					reportSet.SetValue(newRow, "InformationFlow", ifs.GetString(i, "Name"));
					reportSet.SetValue(newRow, "ObjectState", ifs.GetValue(i, "ObjectState"));
					reportSet.SetValue(newRow, "Type", ifs.GetString(i, "ConnectionType.Name"));
					// Several data items are joined with spaces into one cell.
					reportSet.SetValue(newRow, "Data", ifs.GetCombinedString(i, "Data.Name", " "));
					reportSet.SetValue(newRow, "Roles", ifs.GetString(i, "Roles.Name"));
					
					if (proposedObjectHandling)
						reportSet.SetValue(newRow, "Proposed", ifs.GetValue(i, "Proposed"));
					
					// Name and Version are joined by a space, so "Gateway" and "3" read "Gateway
					// 3". If the interface is not found, the cell stays empty.
					if (!ifSourceInterface.IsEmpty)
					{
						int intfRow = interfaceData.Rows.IndexOf(ifSourceInterface);
						if (intfRow != -1)
							reportSet.SetValue(newRow, "SourceInterface", interfaceData.GetCombinedString(intfRow, "Name,Version", " "));
					}
					
					ifTargetInterface = ifs.GetReference(i, "TargetInterface");
					if (!ifTargetInterface.IsEmpty)
					{
						int intfRow = interfaceData.Rows.IndexOf(ifTargetInterface);
						if (intfRow != -1)
							reportSet.SetValue(newRow, "TargetInterface", interfaceData.GetCombinedString(intfRow, "Name,Version", " "));
					}
					
					if (!AlfaDataSet.IsNullOrEmpty(interfaceSystems))
					{
						AlfaStrArray intfSystems = new AlfaStrArray();
						for (int k = 0; k < interfaceSystems.Count; k++)
							intfSystems.Add(interfaceSystems.GetString(k, "Name"));
						if (intfSystems.Count > 0)
							reportSet.SetValue(newRow, "InterfaceSystems", new AlfaStrCValue(intfSystems));
					}
				}

				reportSet.Info = new AlfaDataSetInfo();
				reportSet.Info.ShowRowNumbers = false;
				// Column 0 is InformationFlow, the first column added. The other headers are
				// placed by looking up their column index.
				reportSet.Info.CreateColInfo(SolTr.Translate("Information Flow"), 0, 20).Height = 3;
				reportSet.Info.CreateColInfo(SolTr.Translate("Object State"), reportSet.GetColIndex("ObjectState"), 15);
				reportSet.Info.CreateColInfo(SolTr.Translate("Type"), reportSet.GetColIndex("Type"), 15);
				reportSet.Info.CreateColInfo(SolTr.Translate("Data"), reportSet.GetColIndex("Data"), 15);
				reportSet.Info.CreateColInfo(SolTr.Translate("Roles"), reportSet.GetColIndex("Roles"), 40);
				reportSet.Info.CreateColInfo(SolTr.Translate("Source Interface"), reportSet.GetColIndex("SourceInterface"), 20);
				reportSet.Info.CreateColInfo(SolTr.Translate("Target Interface"), reportSet.GetColIndex("TargetInterface"), 20);
				reportSet.Info.CreateColInfo(SolTr.Translate("Interface Systems"), reportSet.GetColIndex("InterfaceSystems"), 20);
				if (proposedObjectHandling)
					reportSet.Info.CreateColInfo(SolTr.Translate("Proposed"), reportSet.GetColIndex("Proposed"));

				if (reportSet.IsTree)
					reportSet.Info.TreeLevel = reportSet.EnumerateLevels() + 1;

				// The dataset is assigned only when the whole path completes. An early return or
				// an exception leaves it unset.
				anObject.DataSet = reportSet;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

	}
}
