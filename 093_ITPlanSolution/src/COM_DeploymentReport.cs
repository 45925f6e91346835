/*
 * Builds a flat table of where a component is deployed. It collects the local components and
 * platform elements based on the component, the component itself, and the component stacks it
 * belongs to. It then reads every deployment element that points at any of these components or
 * stacks. For each deployment element it looks up the related application, deployment and device,
 * and fills one row of five rich-text columns before handing the table to the presentation object.
 */
using System;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;
using Syncfusion.XlsIO;
using ObdaLix;

namespace ITPlanSolution
{	
	[AlfaClass("PresentationObjectHandler")]	
	public class COM_DeploymentReport : AlfaExecutable
	{		
		public COM_DeploymentReport()
            : base()
        {			

		}
		


		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
            try
            {
                //Directly relations.
                AlfaSql lcLNSql = new AlfaSql("LocalComponent", "", "");
                // Local components whose Component is the base reference count as deployments of
                // it.
                lcLNSql.Where = $"Component Contains '{anObject.BaseReference}'";
                AlfaDataSet lcLNSet = Cntx.GetDataSet(lcLNSql);
                AlfaRefArray lcAllComponents = lcLNSet.GetRowsReferences();

                AlfaSql lcPESql = new AlfaSql("PlatformElement", "", "");
                lcPESql.Where = $"Component Contains '{anObject.BaseReference}'";
                lcLNSet = Cntx.GetDataSet(lcPESql);
                // Platform elements based on the component are added to the same reference list as
                // the local components.
                lcAllComponents.Adjoin(lcLNSet.GetRowsReferences());

                //Component stacks including downwards
                //Components ds is the stack (stack with 2 layers. upper (UC) -> under (C))
                lcLNSet = StackManager.GetObjectStacksDataSet(Cntx, anObject.BaseReference);
                AlfaRefArray lcStacks = lcLNSet.GetRowsReferences();
                //Adding also the initial component
                lcAllComponents.Add(anObject.BaseReference);

                AlfaSql lcDESql = new AlfaSql("DeploymentElement", "Object,Name,Deployment,Device", "Name");
                // ContainsOR matches a deployment element whose Component holds any of the
                // comma-separated references.
                lcDESql.Where = $"Component ContainsOR '{lcAllComponents.ToCommaString()}'";
                AlfaDataSet lcDEsSet = Cntx.GetDataSet(lcDESql);
                // The stack query runs only when at least one stack exists; its rows are appended
                // to the deployment elements from the first query.
                if (lcStacks.Count > 0)
                {
                    lcDESql = new AlfaSql("DeploymentElement", "Object,Name,Deployment,Device", "Name");
                    lcDESql.Where = $"ComponentStack ContainsOR '{lcStacks.ToCommaString()}'";
                    lcLNSet = Cntx.GetDataSet(lcDESql);
                    lcDEsSet.AddDataSet(lcLNSet, false);
                }

                AlfaRefArray lcDeployments = lcDEsSet.GetColumnRefArray("Deployment");
                AlfaDataSet lcDeploymentsSet = Cntx.GetDataSet(lcDeployments, "ID,Name,Object", "");
                // The reference list is reused for the Object column of the deployment elements;
                // duplicates are removed before the name and version lookup.
                lcAllComponents = lcDEsSet.GetColumnRefArray("Object");
                lcAllComponents.RemoveDuplications();
                AlfaDataSet lcAppsSet = Cntx.GetDataSet(lcAllComponents, "Name,Version", "");
                AlfaRefArray lcDevices = lcDEsSet.GetColumnRefArray("Device");
                // The dotted Location.Name path reads the name of the device's location for the
                // Location column.
                AlfaDataSet lcDevicesSet = Cntx.GetDataSet(lcDevices, "Name,SerialNumber,Location.Name", "");

                AlfaDataSet lcGeneralDS = Cntx.CreateDataSet("", "");
                lcGeneralDS.AddColumn("Application", AlfaValueType.RichText, false);
                lcGeneralDS.AddColumn("Deployment", AlfaValueType.RichText, false);
                lcGeneralDS.AddColumn("Device", AlfaValueType.RichText, false);
                lcGeneralDS.AddColumn("Number", AlfaValueType.RichText, false);
                lcGeneralDS.AddColumn("Location", AlfaValueType.RichText, false);

                for (int i = 0; i < lcDEsSet.Count; i++)
                {
                    // Each deployment element yields exactly one output row, keyed by its own
                    // reference, and the cells are filled by looking up its referenced objects.
                    lcGeneralDS.AddEmptyRow(lcDEsSet[i].Reference);
                    AlfaReference lcValue = lcDEsSet.GetReference(i, "Object");
                    // IndexOf gives -1 when the object was not found in the lookup set, and the
                    // Application cell is then left empty.
                    int lcIndex = lcAppsSet.Rows.IndexOf(lcValue);
                    if (lcIndex != -1)
                    {
                        // Name and Version are combined with " v." between them for the
                        // Application / Platform column.
                        lcGeneralDS.SetValue(lcGeneralDS.Count - 1, "Application", lcAppsSet.GetCombinedString(lcIndex, "Name,Version", " v.", true));
                    }
                    lcValue = lcDEsSet.GetReference(i, "Deployment");
                    lcIndex = lcDeploymentsSet.Rows.IndexOf(lcValue);
                    if (lcIndex != -1)
                    {
                        lcGeneralDS.SetValue(lcGeneralDS.Count - 1, "Deployment", lcDeploymentsSet.GetString(lcIndex, "Name"));
                    }
                    lcValue = lcDEsSet.GetReference(i, "Device");
                    lcIndex = lcDevicesSet.Rows.IndexOf(lcValue);
                    if (lcIndex != -1)
                    {
                        // Device name, serial number and location all come from the same device
                        // row, so a missing device leaves all three cells empty.
                        lcGeneralDS.SetValue(lcGeneralDS.Count - 1, "Device", lcDevicesSet.GetString(lcIndex, "Name"));
                        lcGeneralDS.SetValue(lcGeneralDS.Count - 1, "Number", lcDevicesSet.GetString(lcIndex, "SerialNumber"));
                        lcGeneralDS.SetValue(lcGeneralDS.Count - 1, "Location", lcDevicesSet.GetString(lcIndex, "Location.Name"));
                    }
                }
                lcGeneralDS.Info = new AlfaDataSetInfo();
                // Captions are translated, and column widths are 20 for the first four columns and
                // 10 for Location.
                lcGeneralDS.Info.CreateColInfo(SolTr.Translate("Application / Platform"), lcGeneralDS.Columns.IndexOf("Application"), 20);
                lcGeneralDS.Info.CreateColInfo(SolTr.Translate("Deployment"), lcGeneralDS.Columns.IndexOf("Deployment"), 20);
                lcGeneralDS.Info.CreateColInfo(SolTr.Translate("Device"), lcGeneralDS.Columns.IndexOf("Device"), 20);
                lcGeneralDS.Info.CreateColInfo(SolTr.Translate("Number"), lcGeneralDS.Columns.IndexOf("Number"), 20);
                lcGeneralDS.Info.CreateColInfo(SolTr.Translate("Location"), lcGeneralDS.Columns.IndexOf("Location"), 10);
                ((PageableDataSetBasedPO)anObject).DataSet = lcGeneralDS;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
