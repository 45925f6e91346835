/*
 * Builds the information-flow report shown for a project or a solution element. OnGetData first
 * collects the relevant flows into resultds, then enriches, revises and sorts them by Name. It
 * looks up display names for every referenced endpoint and interface, and the interface systems of
 * every flow, in two batch calls. It then copies each flow into a new display data set: a flat
 * list for a project, or a tree whose group rows split the flows by the host's role. Unsupported
 * classes and an empty result return early and leave the view without data.
 */
using System;
using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class IF_SOL_Report : AlfaExecutable
  {
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        ((PageableDataSetBasedPO)anObject).DataSet = null;
        var hostRef = anObject.BaseReference;
        var className = Cntx.GetClassName(anObject.BaseReference);
        AlfaDataSet resultds = null;
        switch (className)
        {
          // A project shows its to-be connections together with the as-is connections of its as-is
          // applications.
          case "Project":
            var prjref = anObject.BaseReference;
            var apsar = ArchitecturePlanManager.GetAsIsApplications(Cntx, prjref);
            var asar = ArchitecturePlanManager.GetToBeConnections(Cntx, prjref);
            asar.Adjoin(ArchitecturePlanManager.GetAsIsConnections(Cntx, prjref, apsar));
            resultds = Cntx.GetDataSet(asar, "Name,From,FromOwner,To,ToOwner,SourceInterface,TargetInterface", "");
            break;
          case "SolutionPeripheral":
          case "SolutionDevice":
          case "SolutionComponent":
          case "SolutionApplication":
            var prjRef = Cntx.GetRefValue(anObject.BaseReference, "Project");
            var solCompRef = anObject.BaseReference;
            // First query: flows of the same project that are not deleted (Deleted is 0 or NULL)
            // and that name the host as an owner or an interface.
            var drabedex = new AlfaSql("SolutionInformationFlow", "Name,From,FromOwner,To,ToOwner,SourceInterface,TargetInterface");
            drabedex.Where = $"(AND Project Contains '{prjRef}'  (OR Deleted = 0 Deleted IS NULL )  (OR ToOwner Contains '{solCompRef}' FromOwner Contains '{solCompRef}' SourceInterface Contains '{solCompRef}' TargetInterface ContainsOR '{solCompRef}'))";
            resultds = Cntx.GetDataSet(drabedex);
            // Second query adds flows where the host is an InterfaceSystem's System. The two
            // results are merged and duplicates removed, since one flow can match both queries.
            drabedex = new AlfaSql("SolutionInformationFlow", "SolutionInformationFlow.Name,SolutionInformationFlow.From,SolutionInformationFlow.FromOwner,SolutionInformationFlow.To,SolutionInformationFlow.ToOwner,SolutionInformationFlow.SourceInterface,SolutionInformationFlow.TargetInterface");
            drabedex.Join = "Innerjoin InterfaceSystem ON InterfaceSystem.InformationFlow = SolutionInformationFlow.RefStr";
            drabedex.Where = $"(AND SolutionInformationFlow.Project Contains '{prjRef}' (OR SolutionInformationFlow.Deleted = 0 SolutionInformationFlow.Deleted IS NULL) InterfaceSystem.System Contains '{solCompRef}' )";
            var res1ds = Cntx.GetDataSet(drabedex);
            resultds.AddDataSet(res1ds, false);
            resultds.RemoveDuplications();
            break;
          default:
            return;
        }
        if (AlfaDataSet.IsNullOrEmpty(resultds)) return;
        InformationFlowManager.AddReportInformationToConnectionDataSet(Cntx, resultds);
        InformationFlowManager.ReviseConnectionDataSet(Cntx, resultds);
        resultds.SortColumns.Add("Name");
        resultds.Sort();
        // Every endpoint and interface reference is gathered so one query fetches all names; after
        // the join, the Name column holds "Name Version" and is looked up per row by reference
        // below.
        var refArr = resultds.GetColumnRefArray("From");
        refArr.Adjoin(resultds.GetColumnRefArray("FromOwner"));
        refArr.Adjoin(resultds.GetColumnRefArray("To"));
        refArr.Adjoin(resultds.GetColumnRefArray("ToOwner"));
        refArr.Adjoin(resultds.GetColumnRefArray("SourceInterface"));
        refArr.Adjoin(resultds.GetColumnRefArray("TargetInterface"));

        var nameds = Cntx.GetDataSet(refArr, "Name,Version", "");
        nameds.JoinColumns("Name,Version", "Name", " ");

        // Interface systems for all flows are fetched once here and filtered per flow inside the
        // loop.
        AlfaDataSet srcds = InformationFlowManager.GetInterfaceSystemsWithNames(Cntx, resultds.GetRowsReferences());

        var ds = Cntx.CreateDataSet("", "");
        ds.AddColumn("InformationFlow", AlfaValueType.String, true);
        ds.AddColumn("Type", AlfaValueType.String, true);
        ds.AddColumn("Data", AlfaValueType.String);
        ds.AddColumn("Roles", AlfaValueType.String);
        ds.AddColumn("SourceInterface", AlfaValueType.String);
        ds.AddColumn("TargetInterface", AlfaValueType.String);
        ds.AddColumn("InterfaceSystems", AlfaValueType.StringArray);

        AlfaDataSetRow inputds = null;
        AlfaDataSetRow outputds = null;
        AlfaDataSetRow asInterfaceRow = null;

        // Group rows are added first and start collapsed; SetValue uses Rows.Count - 1 to write
        // into the row just added.
        if (className == "SolutionApplication" || className == "SolutionComponent")
        {
          ds.IsTree = true;

          inputds = ds.AddEmptyRow();
          ds.SetValue(ds.Rows.Count - 1, "InformationFlow", SolTr.Translate("Inputs"));
          inputds.IsExpanded = false;

          outputds = ds.AddEmptyRow();
          ds.SetValue(ds.Rows.Count - 1, "InformationFlow", SolTr.Translate("Outputs"));
          outputds.IsExpanded = false;

          asInterfaceRow = ds.AddEmptyRow();
          ds.SetValue(ds.Rows.Count - 1, "InformationFlow", SolTr.Translate("As Interface System for Information Flow"));
          asInterfaceRow.IsExpanded = false;

        }
        else if ((className == "SolutionPeripheral") || (className == "SolutionDevice"))
        {
          ds.IsTree = true;

          inputds = ds.AddEmptyRow();
          ds.SetValue(ds.Rows.Count - 1, "InformationFlow", SolTr.Translate("Inputs"));
          inputds.IsExpanded = false;

          outputds = ds.AddEmptyRow();
          ds.SetValue(ds.Rows.Count - 1, "InformationFlow", SolTr.Translate("Outputs"));
          outputds.IsExpanded = false;
        }

        for (var i = 0; i < resultds.Count; i++)
        {
          var fromOwner = resultds.GetReference(i, "FromOwner");
          var toOwner = resultds.GetReference(i, "ToOwner");
          var srcInterfRef = resultds.GetReference(i, "SourceInterface");
          var trgInterfRef = resultds.GetReference(i, "TargetInterface");
          // Stays empty when there are no interface systems, so the Contains test below is false.
          var sysAppRefArr = new AlfaRefArray();

          AlfaDataSet intsysds = null;
          if (!AlfaDataSet.IsNullOrEmpty(srcds))
          {
            intsysds = InformationFlowManager.GetInterfaceSystems(srcds, resultds[i].Reference);
            sysAppRefArr = intsysds.GetColumnRefArray("System");
          }
          AlfaDataSetRow rds = null;
          // The order of the tests matters. ToOwner is tested first, so a flow whose source and
          // target owner are both the host lands under Inputs only. A flow that matches no test
          // leaves rds null and is skipped.
          if (className == "SolutionApplication" || className == "SolutionComponent")
          {
            if( hostRef.Equals(toOwner) )
            {
              rds = inputds.CreateSubRow();
            }
            else
            {
              if (hostRef.Equals(fromOwner))
              {
                rds = outputds.CreateSubRow();
              }else
              {
                if (hostRef.Equals(srcInterfRef))
                {
                  rds = asInterfaceRow.CreateSubRow();
                }else
                {
                  if (hostRef.Equals(trgInterfRef))
                  {
                    rds = asInterfaceRow.CreateSubRow();
                  }else
                  {
                    if (sysAppRefArr.Contains(hostRef))
                    {
                      rds = asInterfaceRow.CreateSubRow();
                    }
                  }
                }
              }
            }
          }else
          {
            // Peripherals and devices have no third group, so flows where they are only an
            // interface are skipped; any other class, that is a project, gets a flat row.
            if( className == "SolutionPeripheral" || className == "SolutionDevice")
            {
              if (hostRef.Equals(toOwner))
              {
                rds = inputds.CreateSubRow();
              }
              else
              {
                if (hostRef.Equals(fromOwner))
                {
                  rds = outputds.CreateSubRow();
                }
              }
            }else
            {
              rds = ds.AddEmptyRow();
            }
          }

          if (rds == null) continue;
          rds.Reference = resultds[i].Reference;
          ds.SetValue(rds, "InformationFlow", resultds.GetString(i, "Name"));
          ds.SetValue(rds, "Type", resultds.GetString(i, "ConnectionType.Name"));
          ds.SetValue(rds, "Data", resultds.GetString(i, "Data.Name"));
          ds.SetValue(rds, "Roles", resultds.GetString(i, "Roles.Name"));
          if (!srcInterfRef.IsEmpty)
          {
            // The interface cell stays empty when its reference has no row in nameds, which is
            // when IndexOf returns -1.
            var nind = nameds.Rows.IndexOf(srcInterfRef);
            if (nind != -1)
            {
              ds.SetValue(rds, "SourceInterface", nameds.GetString(nind, "Name"));
            }
          }
          trgInterfRef = resultds.GetReference(i, "TargetInterface");
          if (!trgInterfRef.IsEmpty)
          {
            var nind = nameds.Rows.IndexOf(trgInterfRef);
            if (nind != -1)
            {
              ds.SetValue(rds, "TargetInterface", nameds.GetString(nind, "Name"));
            }
          }

          // The names of the flow's interface systems go into one string-array cell, which is set
          // only when at least one name exists.
          if (!AlfaDataSet.IsNullOrEmpty(intsysds))
          {
            var ss = new AlfaStrArray();
            for (var j = 0; j < intsysds.Count; j++)
            {
              ss.Add(intsysds.GetString(j, "Name"));
            }
            if (ss.Count > 0)
            {
              ds.SetValue(rds, "InterfaceSystems", new AlfaStrCValue(ss));
            }
          }
        }

        ds.Info = new AlfaDataSetInfo();
        ds.Info.ShowRowNumbers = false;
        ds.Info.CreateColInfo(SolTr.Translate("Information Flow"), ds.GetColIndex("InformationFlow"), 20).Height = 3;
        ds.Info.CreateColInfo(SolTr.Translate("Type"), ds.GetColIndex("Type"), 15);
        ds.Info.CreateColInfo(SolTr.Translate("Data"), ds.GetColIndex("Data"), 15);
        ds.Info.CreateColInfo(SolTr.Translate("Roles"), ds.GetColIndex("Roles"), 40);
        ds.Info.CreateColInfo(SolTr.Translate("Source Interface"), ds.GetColIndex("SourceInterface"), 20);
        ds.Info.CreateColInfo(SolTr.Translate("Target Interface"), ds.GetColIndex("TargetInterface"), 20);
        ds.Info.CreateColInfo(SolTr.Translate("Interface Systems"), ds.GetColIndex("InterfaceSystems"), 20);

        ((PageableDataSetBasedPO)anObject).DataSet = ds;
      }
      catch (System.Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
