/*
 * Sets treemap item sizes from size rules. InitRules links each object reference to an entry: the
 * rule itself for ObjectQuery rules, or a shared group/size info for SizeQuery rows. Once an
 * object has an entry, later rules and rows leave it unchanged, so the first rule to list an
 * object decides its size. ApplyRules then copies the stored size to every sizeable, referencable
 * item that has an entry.
 */
using System;
using System.Collections;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
   public class ReportSizeRuleManager : ReportRuleManager
   {
      /// <summary>
      /// Object reference to the entry of the first rule or row that listed that object.
      /// </summary>
      private Hashtable objRefInfoHash=new Hashtable();

      public ReportSizeRuleManager(IAlfaContext aCntx, IReportContext aReportContext) : base(aCntx,aReportContext)
      {
      }


      #region Initialisation
      /// <summary>
      /// Always reports content, so callers never skip this manager for lack of data.
      /// </summary>
      public override bool IsEmpty
      {
         get { return false; }
      }
      #endregion


      #region Rule handling
      /// <summary>
      /// Ermittelt
      /// </summary>
      public override void InitRules(ArrayList rules)
      {
         // Each call starts from an empty map, so sizes from an earlier rule set do not carry
         // over.
         objRefInfoHash.Clear();

         for (int i = 0; i < rules.Count; i++)
         {
            ReportSizeRule rule = (ReportSizeRule)rules[i];
            rule.ClearRuntimeRule();
            ReportSizeRule.RuleType rt = rule.Type;
            switch (rt)
            {
               #region Rule.Type.ObjectQuery
               case (ReportSizeRule.RuleType.ObjectQuery):
                  {
                     AlfaDataSet ds = this.GetRuleDataSet(rule.Query);
                     if (AlfaDataSet.IsNullOrEmpty(ds)) continue;
                     for (int j = 0; j < ds.Count; j++)
                     {
                        AlfaReference objRef = ds[j].Reference;
                        // The Hashtable indexer gives null for an unknown key, so only the first
                        // rule or row to list an object is stored, and Add never meets a duplicate
                        // key.
                        if (objRefInfoHash[objRef] == null)
                           this.objRefInfoHash.Add(objRef, rule);
                     }
                     break;
                  }
               #endregion
               #region Rule.Type.SizeQuery
               case (ReportSizeRule.RuleType.SizeQuery):
                  {
                     AlfaDataSet ds = this.GetRuleDataSet(rule.Query);
                     if (AlfaDataSet.IsNullOrEmpty(ds)) continue;
                     // Column 0 holds the group name and column 1 the size name, both read
                     // translated; results with fewer columns are ignored.
                     if (ds.Columns.Count >= 2)
                     {
                        Hashtable groupHash = new Hashtable();
                        for (int j = 0; j < ds.Count; j++)
                        {
                           AlfaReference objRef = ds[j].Reference;
                           if (objRefInfoHash[objRef] == null)
                           {
                              string groupName = ds[j].GetString(0, true);
                              string sizeName = ds[j].GetString(1, true);
                              // groupHash lives for one rule only, so all rows of that rule with
                              // the same group and size share one info, which is added to
                              // rule.GroupSizes once.
                              string key = ReportSizeRuleInfo.GetKeyString(groupName, sizeName);
                              ReportSizeRuleInfo si = (ReportSizeRuleInfo)groupHash[key];
                              if (si == null)
                              {
                                 ReportSizeRule.ItemSize itSi = rule.Size;
                                 try
                                 {
                                    // The size text must be an ItemSize member name; any parse
                                    // failure keeps the rule's default size.
                                    itSi = (ReportSizeRule.ItemSize)Enum.Parse(typeof(ReportSizeRule.ItemSize),sizeName);
                                 }
                                 catch
                                 {
                                 }
                                 si = new ReportSizeRuleInfo(groupName, itSi);
                                 groupHash.Add(key, si);
                                 rule.GroupSizes.Add(si);
                              }
                              objRefInfoHash.Add(objRef, si);
                           }
                        }
                     }
                     break;
                  }
               #endregion
               // Rule types other than ObjectQuery and SizeQuery are ignored.
               default:
                  continue;
            }
         }
      }

      /// <summary>
      /// Ermittelt
      /// </summary>
      public override void ApplyRules(ArrayList items)
      {
         for (int i = 0; i < items.Count; i++)
         {
            Object o = items[i];
            // Items must be both sizeable and referencable; items without an entry keep their
            // current size.
            if (o is ITreemapSizeable && o is IReferencable)
            {
               AlfaReference objRef = ((IReferencable)o).Reference;
               ReportSizeRuleInfo si = (ReportSizeRuleInfo)objRefInfoHash[objRef];
               if (si != null)
               {
                  ((ITreemapSizeable)o).Size = si.Size;
               }
            }
         }
      }
      #endregion


   }
}
