/*
 * Builds a side-by-side comparison of the components placed on two objects: the base object and
 * the one named by ComparePlatform on the context object. For each side it gathers Component, Tier
 * and Layer triples from local components and from the elements of platforms reached through its
 * Platform. It then walks every tier and layer of the base side and lists components found on both
 * sides, only on the base side, and only on the compared side. The caption shows what share of the
 * compared side's components also appear on the base side.
 */
using System;
using System.Text;

using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
  [AlfaClassAttribute("PresentationObjectHandler")]
  public class PLATCOM_ComparisonReport : AlfaExecutable
  {
    public PLATCOM_ComparisonReport() : base() { }

    [AlfaMethodAttribute("PresentationObjectHandler", PrideRen.AlfaMethodName.OnGetData)]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // DataSet stays null when the base instance, the ComparePlatform value or the compared
        // instance is missing.
        anObject.DataSet = null;
        AlfaReference owner = anObject.BaseReference;
        string ownerName = Cntx.GetClassName(owner);
        AlfaInstance inst = Cntx.GetInstance(owner);
        if (inst == null)
        {
          return;
        }
        AlfaReference selObject = Cntx.GetRefValue(anObject.ContextReference, "ComparePlatform");
        if (selObject.IsEmpty)
        {
          return;
        }
        AlfaInstance selInst = Cntx.GetInstance(selObject);
        if (selInst == null)
        {
          return;
        }
        AlfaSql lsql = new AlfaSql("LocalComponent", "Component,Tier,Layer");
        // An owner class name starting with Solution switches to SolutionLocalComponent. The same
        // choice, made from the owner's class, also applies to the compared object's query.
        if (ownerName.StartsWith("Solution"))
        {
          lsql = new AlfaSql("SolutionLocalComponent", "Component,Tier,Layer");
        }
        // Rows missing any of Component, Tier or Layer are excluded, since each row must fall into
        // exactly one cell.
        lsql.Where = "(AND Owner = '" + owner + "' Component IS NOT NULL Tier IS NOT NULL Layer IS NOT NULL)";
        AlfaDataSet ds = Cntx.GetDataSet(lsql);
        AlfaReference platRef = Cntx.GetRefValue(inst, "Platform");
        if (!platRef.IsEmpty)
        {
          AlfaRefArray platRefs = Cntx.GetAllObjectsRecursive(platRef, "ConsistsOf");  
          // The first entry of the recursive ConsistsOf result is dropped, so only the remaining
          // platforms contribute their elements.
          platRefs.RemoveAt(0);
            platRefs = StandardPlatformManager.GetPlatformElements(Cntx, platRefs);
          AlfaDataSet pds = Cntx.GetDataSet(platRefs, "Component,Tier,Layer", "");
          // Platform elements are appended to the local component rows, giving one set of triples
          // for the base side.
          ds.AddDataSet(pds, false);
        }

        lsql = new AlfaSql("LocalComponent", "Component,Tier,Layer");
        if (ownerName.StartsWith("Solution"))
        {
          lsql = new AlfaSql("SolutionLocalComponent", "Component,Tier,Layer");
        }
        lsql.Where = "(AND Owner = '" + selObject + "' Component IS NOT NULL Tier IS NOT NULL Layer IS NOT NULL)";          
        AlfaDataSet selDataSet = Cntx.GetDataSet(lsql);

        platRef = Cntx.GetRefValue(selInst, "Platform");
        if (!platRef.IsEmpty)
        {
          AlfaRefArray platRefs = Cntx.GetAllObjectsRecursive(platRef, "ConsistsOf");
          platRefs.RemoveAt(0);
            platRefs = StandardPlatformManager.GetPlatformElements(Cntx, platRefs);
          AlfaDataSet pds = Cntx.GetDataSet(platRefs, "Component,Tier,Layer", "");
          selDataSet.AddDataSet(pds, false);
        }


        AlfaRefArray compRefs = ds.GetColumnRefArray("Component");
        compRefs.Adjoin(selDataSet.GetColumnRefArray("Component"));
        // Components of both sides are merged and deduplicated so that one lookup set can label
        // any component.
        compRefs.RemoveDuplications();
        AlfaDataSet compDs = Cntx.GetDataSet(compRefs, "Name,Version", "Name,Version");

        // Tiers and layers come from the base side only. A cell used only by the compared object
        // is never visited, and its components add to neither count.
        AlfaRefArray tierRefs = ds.GetColumnRefArray("Tier");
        tierRefs.RemoveDuplications();
        AlfaDataSet tierDs = Cntx.GetDataSet(tierRefs, "Name,Position", "Position");

        AlfaRefArray layerRefs = ds.GetColumnRefArray("Layer");
        layerRefs.RemoveDuplications();
        AlfaDataSet layerDs = Cntx.GetDataSet(layerRefs, "Name,Position", "Position");

        AlfaRefArray allObjs = new AlfaRefArray();
        allObjs.Add(owner);
        allObjs.Add(selObject);
        AlfaDataSet oDs = Cntx.GetDataSet(allObjs, "Name,Version", "");
        string rep1 = "";
        string rep2 = "";
        // Column headings for the two sides are filled only when both objects are found; otherwise
        // they stay empty.
        if (oDs.Count == 2)
        {
          rep1 = oDs.GetCombinedString(0, "Name,Version", " ", true);
          rep2 = oDs.GetCombinedString(1, "Name,Version", " ", true);
        }
        AlfaDataSet resultDs = Cntx.CreateDataSet("", "");
        resultDs.AddColumn("Tier", AlfaValueType.StringArray, false);
        resultDs.AddColumn("Layer", AlfaValueType.StringArray, false);
        resultDs.AddColumn("Obj1", AlfaValueType.StringArray, false);
        resultDs.AddColumn("Obj2", AlfaValueType.StringArray, false);
        resultDs.AddColumn("Equal", AlfaValueType.Boolean, false);
        int nMatches = 0;
        int nObj2 = 0;
        for (int i = 0; i < tierDs.Count; i++)
        {
          AlfaReference tierRef = tierDs[i].Reference;
          // Each tier starts with a row carrying only its name. Each layer below it gets a row
          // carrying only the layer name, followed by the component rows for that cell.
          AlfaDataSetRow row1 = resultDs.AddEmptyRow(tierRef);
          row1[resultDs.Columns.IndexOf("Tier")].Set(tierDs.GetString(i, "Name"));
          for (int j = 0; j < layerDs.Count; j++)
          {
            AlfaReference layerRef = layerDs[j].Reference;
            resultDs.AddEmptyRow(layerRef)[resultDs.Columns.IndexOf("Layer")].Set(layerDs.GetString(j, "Name"));

            AlfaRefArray objects1 = new AlfaRefArray();
            for (int m = 0; m < ds.Count; m++)
            {
              if (tierRef.Equals(ds.GetReference(m,"Tier")) && layerRef.Equals(ds.GetReference(m,"Layer"))) 
              {
                  objects1.Adjoin(ds.GetReference(m,"Component"));
              }
            }
            AlfaRefArray objects2 = new AlfaRefArray();
            for (int m = 0; m < selDataSet.Count; m++)
            {
              if (tierRef.Equals(selDataSet.GetReference(m, "Tier")) && layerRef.Equals(selDataSet.GetReference(m, "Layer")))
              {
                objects2.Adjoin(selDataSet.GetReference(m, "Component"));
              }
            }
            // Components present on both sides form the matches; the two differences below give
            // the components found on one side only.
            AlfaRefArray match = objects1.Intersection(objects2);

            nMatches += match.Count;
            // For example, if the compared side has 4 components in this cell and 3 of them also
            // occur on the base side, nMatches grows by 3 and nObj2 by 4.
            nObj2 += objects2.Count;

            for (int m = 0; m < match.Count; m++)
            {
              // A component missing from compDs gives -1 and gets no row.
              int index = compDs.Rows.IndexOf(match[m]);
              if (index != -1)
              {
                AlfaDataSetRow row = resultDs.AddEmptyRow(compDs[index].Reference);
                row[resultDs.Columns.IndexOf("Obj1")].Set(compDs.GetCombinedString(index, "Name,Version", " ", true));
                row[resultDs.Columns.IndexOf("Obj2")].Set(compDs.GetCombinedString(index, "Name,Version", " ", true));
                row[resultDs.Columns.IndexOf("Equal")].Set(true);
              }
            }

            match = objects1.Difference(objects2);
            for (int m = 0; m < match.Count; m++)
            {
              int index = compDs.Rows.IndexOf(match[m]);
              if (index != -1)
              {
                AlfaDataSetRow row = resultDs.AddEmptyRow(compDs[index].Reference);
                row[resultDs.Columns.IndexOf("Obj1")].Set(compDs.GetCombinedString(index, "Name,Version", " ", true));
              }
            }

            match = objects2.Difference(objects1);
            for (int m = 0; m < match.Count; m++)
            {
              int index = compDs.Rows.IndexOf(match[m]);
              if (index != -1)
              {
                AlfaDataSetRow row = resultDs.AddEmptyRow(compDs[index].Reference);
                row[resultDs.Columns.IndexOf("Obj2")].Set(compDs.GetCombinedString(index, "Name,Version", " ", true));
              }
            }
          }
        }
        resultDs.Info = new AlfaDataSetInfo();
        resultDs.Info.CreateColInfo(SolTr.Translate("Tier"), 0).Height = 3;
        resultDs.Info.CreateColInfo(SolTr.Translate("Layer"), 1);
        resultDs.Info.CreateColInfo(rep1, 2);
        resultDs.Info.CreateColInfo(rep2, 3);
        resultDs.Info.CreateColInfo(SolTr.Translate("Equal"), 4);
        anObject.DataSet = resultDs;
        double  percent = 0; 
        if (nObj2 != 0)
        {
          // This is the share of the compared side's components also found on the base side; for
          // example, 3 of 4 gives 75.00. It stays 0 when the compared side has no components in
          // the visited cells.
          percent =  ((double) nMatches) /((double) nObj2) * 100;
        }
        anObject.CaptionBarString = SolTr.Translate("Match with Selected Application/Component Platform") +  ": " + percent.ToString("F2") + "%";
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }
  }
}
