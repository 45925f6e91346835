/*
 * Reuses the personal-items view but narrows the class list to classes that have at least one
 * instance with a Deputy entry naming the viewed person.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   [AlfaClass("ViewHandler")]
   public class USER_DeputyItems_ViewHandler : USER_PersonalItems_ViewHandler
   {

      public USER_DeputyItems_ViewHandler() : base()
      {
      }

      /// <summary>
      /// Walks the list backwards so that removing a name does not shift the entries still to be
      /// visited. A class is dropped when no Deputy row whose Object is one of its instances has
      /// the person in Deputy.Deputy.
      /// </summary>
      protected override void FilterByEmptyObjects(AlfaStrArray classNames)
      {

         for (int ii = classNames.Count - 1; ii >= 0; ii--)
         {
            String lClass;
            lClass = classNames[ii];

            AlfaSql lSQL;

            lSQL = new AlfaSql(lClass, "", "");
            lSQL.Join = "InnerJoin Deputy ON Deputy.Object = " + lClass + ".RefStr";
            lSQL.Where = "(AND " + lClass + ".RefStr IS NOT NULL";
            lSQL.Where = lSQL.Where + " Deputy.Deputy contains '" + personRef?.ToString() + "')";
            AlfaDataSet lDS = Cntx.GetDataSet(lSQL);

            if (lDS == null || lDS.Count == 0)
            {
               classNames.Remove(lClass);
            }
         }
      }

   }
}
