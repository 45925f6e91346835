/*
 * Draws a pie chart of the weights of the arcs from the viewed value node to its sub-nodes.
 * OnEnterView must create the value manager first, because OnGetPiechart uses it with no null
 * check.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   [AlfaClass("ViewHandler")]
   public class VMND_ArcWeightsReport_ViewHandler : AlfaExecutable
   {

      private ValueManager vm;

      public VMND_ArcWeightsReport_ViewHandler() : base()
      {
      }

      [AlfaMethod("ViewHandler", "OnEnterView")]
      public virtual void OnEnterView(IAlfaView aView)
      {
         try
         {
            vm = SolutionFactory.CreateValueManager(Cntx);
         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex, AppError.Error);
         }
         
      }

      [AlfaMethod("ViewHandler", "OnGetPresentationData")]
      public virtual void OnGetPiechart(AlfaPresentationObject anObject)
      {
         try
         {
            AlfaPresentationBusinessGraphics lPBG;
            lPBG = (AlfaPresentationBusinessGraphics)anObject;

            AlfaDataSet lDS;
            lDS = vm.GetSubNodes(anObject.BaseReference, "ValueNode.Name", "ValueNode.Name");

            AlfaPiechartGraphics lGO = new AlfaPiechartGraphics();
            lGO.ShowPersents = true;
            lGO.Units = "%";
            lGO.Header = SolTr.Translate("Arc Weights");
            lPBG.GraphicObject = lGO;

            // The remainder starts at 100 percent and each part is subtracted. If weights 0.3 and
            // 0.5 give parts 30 and 50, the remainder is 20, and it is drawn as a separate "Round
            // Error" slice so the chart totals 100.
            double lCheckSum = 100;
            for (int ii = 0; ii < lDS.Count; ii++)
            {
               string lRelatedItem = lDS.GetString(ii, "ValueNode.Name");
               double lPart = lDS.GetReal(ii, "ValueArc.Weight") * 100;
               lCheckSum -= lPart;
               AlfaPiechartItem lPie = new AlfaPiechartItem(lPart);
               lPie.Reference = lDS[ii].Reference;
               lPie.Text = lRelatedItem;
               lGO.PiechartData.Add(lPie);
            }
            // Rounding to two decimals keeps tiny floating-point leftovers from producing an extra
            // slice.
            if (Math.Round(lCheckSum, 2) != 0)
            {
               // the round correction item
               AlfaPiechartItem lPie = new AlfaPiechartItem(lCheckSum);
               lPie.Text = SolTr.Translate("Round Error");
               lGO.PiechartData.Add(lPie);
            }

         }
         catch (Exception ex)
         {
            anObject.ErrorState.Set(ex, AppError.Error);
         }
         
      }

   }
}
