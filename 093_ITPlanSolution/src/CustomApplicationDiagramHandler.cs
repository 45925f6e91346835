/*
 * Overrides the application rescan to fill the text slots of visible Application nodes that come
 * from the "ApplicationItem:CustomApplication" toolbox item. The diagram object's CustomProperty0
 * to CustomProperty3 values name the application property shown in each slot. Further slots come
 * from the value nodes of the toolbox sample diagram. A single query then reads those properties
 * for all matching applications and writes each value into its slot by name.
 */
using System;
using System.Text;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
   [AlfaClass("DiagramHandler")]
   public class CustomApplicationDiagramHandler : ApplicationDiagramHandler
   {
      /// <summary>
      /// Number of CustomPropertyN slots read from the diagram. A value of 4 gives CustomProperty0
      /// to CustomProperty3.
      /// </summary>
      int appPropertiesCount = 4;

      public CustomApplicationDiagramHandler()
      {
      }

      protected override void RescanApplications(IAlfaDiagram aDiagram, AlfaDiagramObjectArray nodes)
      {
         AlfaDiagramObjectArray appNodes = new AlfaDiagramObjectArray(nodes.Count);
         int classId = this.Cntx.GetClassId("Application");

         for (int iRow = 0; iRow < nodes.Count; iRow++)
         {
            AlfaDiagramObject node = nodes[iRow];
            // Only visible user items of class Application drawn from the custom toolbox item are
            // filled.
            if (node is AlfaDiagramUserItem && node.Visible
               && node.ObjRef.ClassId == classId
               && (node as AlfaDiagramUserItem).ItemSource == "ApplicationItem:CustomApplication")
            {
               appNodes.Add(node);
            }
         }

         AlfaDataSet ds = null;

         AlfaStrArray valueNodeList = new AlfaStrArray();
         AlfaRefArray appRefs = this.GetReferences(appNodes);

         if (appNodes.Count > 0)
         {
            AlfaStrArray appCustomPropertyList = new AlfaStrArray();
            AlfaStrArray appCustomValueList = new AlfaStrArray();
            for (int i = 0; i < this.appPropertiesCount; i++)
            {
               appCustomPropertyList.Add("CustomProperty" + i.ToString());
            }
            // Reads the slot settings from the diagram's own object and takes row 0.
            ds = this.Cntx.GetDataSet(aDiagram.Reference, appCustomPropertyList.ToCommaString() + ",LinkProperty", "");
            if (ds.Count > 0)
            {
               for (int i = 0; i < appCustomPropertyList.Count; i++)
               {
                  appCustomValueList.Add(ds.GetString(0, appCustomPropertyList[i]));
               }
            }
            else
            {
               // Empty values keep the two lists the same length, so that index i still pairs slot
               // i with its property.
               for (int i = 0; i < appCustomPropertyList.Count; i++)
               {
                  appCustomValueList.Add("");
               }
            }
            // The first application node's toolbox diagram serves as the sample for all nodes.
            AlfaDiagram sampleDiagram = (appNodes[0] as AlfaDiagramUserItem).FindToolboxDiagram();
            if (sampleDiagram != null)
            {
               AlfaDiagramObjectArray valueNodes = sampleDiagram.GetHandlerValueNodes();
               for (int i = 0; i < valueNodes.Count; i++)
               {
                  AlfaDiagramNodeBase node = (AlfaDiagramNodeBase)valueNodes[i];
                  // A slot name already present is skipped, so diagram settings take precedence
                  // over the sample's ContentControlInfo.
                  if (appCustomPropertyList.IndexOf(node.DesignName) == -1)
                  {
                     appCustomPropertyList.Add(node.DesignName);
                     appCustomValueList.Add(node.ContentControlInfo);
                  }
               }
            }
            // appCustomPropertyList holds slot names and appCustomValueList holds the property
            // names at the same index. An empty property name means that slot is not filled. For
            // example, CustomProperty1 = "Owner" puts each application's Owner value into slot
            // CustomProperty1.
            for (int i = 0; i < appCustomValueList.Count; i++)
            {
               string propertyName = appCustomValueList[i];
               if (propertyName != "")
               {
                  valueNodeList.Adjoin(propertyName);
               }
            }
            ds = this.Cntx.GetDataSet(appRefs, valueNodeList.ToCommaString(), "");
            for (int i = 0; i < appNodes.Count; i++)
            {
               AlfaDiagramUserItem node = (AlfaDiagramUserItem)appNodes[i];
               // Nodes whose object is missing from the result are skipped, and a null value
               // leaves that slot's text unchanged.
               int iRow = ds.Rows.IndexOf(node.ObjRef);
               if (iRow != -1)
               {
                  for (int j = 0; j < appCustomValueList.Count; j++)
                  {
                     string propertyName = appCustomValueList[j];
                     if (propertyName != "")
                     {
                        AlfaValue alfaValue = ds.GetValue(iRow, propertyName);
                        if (alfaValue != null)
                        {
                           node.SetText(appCustomPropertyList[j], alfaValue);
                        }
                     }
                  }
               }
            }
         }
      }

   }
}
