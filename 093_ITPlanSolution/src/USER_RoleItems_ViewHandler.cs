/*
 * Narrows the personal-items class list to the Artifact and ITClass families, keeping only classes
 * where the viewed person is responsible for at least one role on one of their instances.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   /// <summary>
   /// AlfaScript-name: USER_RoleItems_ViewHandler
   /// </summary>
   [AlfaClass("ViewHandler")]
   public class USER_RoleItems_ViewHandler : USER_PersonalItems_ViewHandler
   {

      public USER_RoleItems_ViewHandler() : base()
      {
      }

      protected override void FilterByEmptyObjects(AlfaStrArray classNames)
      {

         for (int ii = classNames.Count - 1; ii >= 0; ii--)
         {
            String lClass;
            lClass = classNames[ii];

            AlfaClass lC;
            lC = Cntx.ModelSource.FindClassByName(lClass);
            // Classes that are unknown or descend from neither Artifact nor ITClass are dropped
            // before any query runs.
            if (lC == null || (!lC.HasParent("Artifact") && !lC.HasParent("ITClass")))
            {
               classNames.Remove(lClass);
               continue;
            }
            AlfaSql lSQL;
            // Queries Role rows held by the person, joined to their RoleType and to the class's
            // table through Role.Object, so a match needs a role on an instance of this class.
            lSQL = new AlfaSql("Role", "", "");
            lSQL.Where = "Role.Responsible CONTAINS '" + personRef?.ToString() + "'";
            lSQL.Join = "InnerJoin RoleType ON Role.RoleType = RoleType.RefStr ";
            lSQL.Join = lSQL.Join + "InnerJoin " + lClass + " ON " + lClass + ".REFSTR = Role.Object ";
            AlfaDataSet lDS = Cntx.GetDataSet(lSQL);

            if (lDS == null || lDS.Count == 0)
            {
               classNames.Remove(lClass);
            }
         }
      }

   }
}
