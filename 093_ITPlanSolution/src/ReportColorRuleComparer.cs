/*
 * Orders ReportColorRuleInfo objects by their Name using the string's own CompareTo, so
 * non-generic sorts such as ArrayList.Sort list colour rules alphabetically.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

// ReSharper disable once CheckNamespace

namespace ITPlanSolution
{
   public class ReportColorRuleComparer : IComparer
   {
      public ReportColorRuleComparer()
      {
      }

      #region IComparer Members

      public int Compare(object obj1, object obj2)
      {
         // The same reference compares equal before any cast, so two nulls give 0; otherwise both
         // arguments must be ReportColorRuleInfo with a non-null Name, or the cast or CompareTo
         // throws.
         if (obj1 == obj2)
            return 0;
         else
         {
            ReportColorRuleInfo info1 = (ReportColorRuleInfo)obj1;
            ReportColorRuleInfo info2 = (ReportColorRuleInfo)obj2;

            return info1.Name.CompareTo(info2.Name);
         }
      }

      #endregion
   }
}
