/*
 * Shows the rules of an IT strategy as a three-column matrix. Row 0 is a header, column 0 holds
 * each rule's name, column 1 its current (SourceObjects) objects and column 2 its replacement
 * (TargetObjects) objects. OnGetData stores the rules in the dsRules field. The add, detach and
 * move handlers map matrix row r back to rule r-1 through that field, so they do nothing until
 * OnGetData has filled it. Dragging and dropping cells edits the two relations of the rules, while
 * drops on the header row or the name column are rejected.
 */
using PrideRen;
using QuanoLix;
using AlfaCore;
using System.Drawing;
using System;

namespace ITPlanSolution
{
    /// <summary>
    /// Provides data about the IT strategy Rules place in the Matrix
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ITS_StrategyRulesMatrix : AlfaExecutable
    {
        /// <summary>
        /// Holds the rules read by the last OnGetData call, indexed by matrix row minus one. It is
        /// shared by the other handlers and is null before the first fetch.
        /// </summary>
        private AlfaDataSet dsRules;

        /// <summary>
        /// Fills the matrix with the strategy rules and their current and replacement objects
        /// </summary>
        /// <param name="anObject">Object to handle</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaMatrix anObject)
        {
            try
            {
                AlfaReference biRef = anObject.BaseReference;
                AlfaSql sqlRules = new AlfaSql("ITStrategyRule", MetaAtt.ITStrategyRule.Name + "," +
                    MetaAtt.ITStrategyRule.SourceObjects + "," + MetaAtt.ITStrategyRule.TargetObjects, MetaDef.ITStrategyRule.Name);
                // Only rules whose ITStrategy relation contains the matrix's base reference are
                // read.
                sqlRules.Where = MetaAtt.ITStrategyRule.ITStrategy + " Contains '" + biRef + "'";
                dsRules = Cntx.GetDataSet(sqlRules);

                // The source and target objects of all rules, with duplicates removed, are loaded
                // in one query so their names can be shown in the cells.
                AlfaRefArray ra = dsRules.GetColumnRefArray(MetaAtt.ITStrategyRule.SourceObjects);
                ra.Add(dsRules.GetColumnRefArray(MetaAtt.ITStrategyRule.TargetObjects));
                ra.RemoveDuplications();

                AlfaDataSet ds = Cntx.GetDataSet(ra, MetaDef.ValueNode.Name, "");

                // The width of 3 covers the name, current and replacement columns. The height is
                // one header row plus one row per rule, so 4 rules give a 3 by 5 matrix.
                anObject.MatrixSize = new Size(3, dsRules.Count + 1);
                anObject.CreateItem(0, 1, SolTr.Translate("Current")).Picture = "arrow_right";
                anObject.CreateItem(0, 2, SolTr.Translate("Replacement")).Picture = "arrow_right";

                // Collects the source objects of every rule processed so far. It is used to spot a
                // target that is also a current object.
                AlfaRefArray xaOfWholeARMatrix = new AlfaRefArray();

                for (int i = 0; i < dsRules.Count; i++)
                {
                    AlfaRefImage ri = dsRules.GetRefImage(i, MetaAtt.ITStrategyRule.Name, "");
                    anObject.CreateItem(i + 1, 0, ri);

                    ra = dsRules.GetRefArray(i, MetaAtt.ITStrategyRule.SourceObjects);
                    for (int j = 0; j < ra.Count; j++)
                    {
                        xaOfWholeARMatrix.Adjoin(ra[j]);
                        // A row of -1 means the object is missing from ds, and it gets no cell.
                        int row = ds.Rows.IndexOf(ra[j]);
                        if (row != -1)
                        {
                            ri = ds.GetRefImage(row);
                            anObject.CreateItem(i + 1, 1, ri).CanDrag = true;
                        }
                    }

                    ra = dsRules.GetRefArray(i, MetaAtt.ITStrategyRule.TargetObjects);
                    for (int j = 0; j < ra.Count; j++)
                    {
                        // The check covers the sources of rules 0 to i only, because later rules
                        // have not been collected yet. When several rules hit, each one overwrites
                        // the caption, so the caption names the last one.
                        if (xaOfWholeARMatrix.Contains(ra[j]))
                        {
                            anObject.CaptionBarString = string.Format(SolTr.Translate("The rule {0} is in conflict with other rules."), dsRules.GetString(i, MetaAtt.ITStrategyRule.Name));
                        }
                        int row = ds.Rows.IndexOf(ra[j]);
                        if (row != -1)
                        {
                            ri = ds.GetRefImage(row);
                            anObject.CreateItem(i + 1, 2, ri).CanDrag = true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// Called when an object is created from the parent
        /// </summary>
        /// <param name="anObject">Object to handle</param>
        /// <param name="anInfo">Details about the action</param>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference biRef = anObject.BaseReference;
                // A rule created from the matrix is attached to the strategy the matrix shows, so
                // the next OnGetData includes it.
                Cntx.PutValue(anInfo.Instance, MetaAtt.ITStrategyRule.ITStrategy, biRef);
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// Called when an instance should be added
        /// </summary>
        /// <param name="anObject">Object to handle</param>
        /// <param name="anInfo">Details about the action</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Without a prior OnGetData there is no rule to map the row to, so the drop is
                // ignored.
                if (dsRules == null || dsRules.Count == 0)
                {
                    return;
                }

                // Matrix row 1 is rule 0. The header row 0 becomes -1, which the range check
                // rejects.
                int row = anInfo.Row - 1;
                if (row < 0 || row >= dsRules.Count)
                {
                    return;
                }

                AlfaReference ruleRef = dsRules[row].Reference;
                int column = anInfo.Column;
                switch (column)
                {
                    // Column 0 holds rule names, so nothing is added there.
                    case 0:
                        return;

                    case 1:
                        // Every reference in the dropped block is related to the rule. For
                        // example, three dropped objects give three SourceObjects relations.
                        for (int i = 0; i < anInfo.RefBlock.Count; i++)
                        {
                            Cntx.AddRelation(ruleRef, MetaDef.ITStrategyRule.SourceObjects, anInfo.RefBlock[i]);
                        }
                        break;

                    case 2:
                        for (int i = 0; i < anInfo.RefBlock.Count; i++)
                        {
                            Cntx.AddRelation(ruleRef, MetaDef.ITStrategyRule.TargetObjects, anInfo.RefBlock[i]);
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// Called when an object is detached from the parent
        /// </summary>
        /// <param name="anObject">Object to handle</param>
        /// <param name="anInfo">Details about the action</param>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (dsRules == null || dsRules.Count == 0)
                {
                    return;
                }

                int row = anInfo.Row - 1;
                if (row < 0 || row >= dsRules.Count)
                {
                    return;
                }

                AlfaReference ruleRef = dsRules[row].Reference;
                int column = anInfo.Column;
                switch (column)
                {
                    case 0:
                        return;

                    case 1:
                        // anInfo.Reference is the object in the detached cell, and the column
                        // decides which relation loses it.
                        Cntx.RemoveRelation(ruleRef, MetaDef.ITStrategyRule.SourceObjects, anInfo.Reference);
                        break;

                    case 2:
                        Cntx.RemoveRelation(ruleRef, MetaDef.ITStrategyRule.TargetObjects, anInfo.Reference);
                        break;
                }
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// Called when an item can be dropped.
        /// </summary>
        /// <param name="anObject">Object to handle</param>
        /// <param name="anInfo">Details about the action</param>
        [AlfaMethod("PresentationObjectHandler", "OnCanDropItem")]
        public void OnCanDropItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only body cells accept drops; row 0 is the header and column 0 holds rule names.
                if (anInfo.Row == 0 || anInfo.Column == 0)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Invalid operation."));
                }
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// Called when an item should be moved
        /// </summary>
        /// <param name="anObject">Object to handle</param>
        /// <param name="anInfo">Details about the action</param>
        [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
        public void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Argument carries the drag origin. The rows of both the origin and the drop are
                // shifted down by one to index dsRules.
                AlfaActionDropInfo dinfo = (AlfaActionDropInfo)anInfo.Argument;
                int targetRow = anInfo.Row - 1;
                int targetColumn = anInfo.Column;
                int sourceRow = dinfo.Row - 1;
                int sourceColumn = dinfo.Column;

                if (dsRules == null || dsRules.Count == 0)
                {
                    return;
                }

                // Both rows must correspond to a rule, otherwise the move is refused.
                if (targetRow < 0 || targetRow >= dsRules.Count || sourceRow < 0 || sourceRow >= dsRules.Count)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Invalid operation."));
                }

                AlfaReference targetRuleRef = dsRules[targetRow].Reference;
                AlfaReference sourceRuleRef = dsRules[sourceRow].Reference;

                if (targetColumn <= 0 || sourceColumn <= 0)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Invalid operation."));
                }

                string sourceRelName = "";
                string targetRelName = "";
                // sourceRelName is the relation at the drop cell and targetRelName the one at the
                // drag origin; column 1 means SourceObjects and column 2 means TargetObjects. For
                // example, dragging from rule 0's current cell to rule 2's replacement column adds
                // the object to rule 2's TargetObjects and removes it from rule 0's SourceObjects.
                if (targetColumn == 1)
                {
                    sourceRelName = MetaDef.ITStrategyRule.SourceObjects;
                }

                if (targetColumn == 2)
                {
                    sourceRelName = MetaDef.ITStrategyRule.TargetObjects;
                }

                if (sourceColumn == 1)
                {
                    targetRelName = MetaDef.ITStrategyRule.SourceObjects;
                }

                if (sourceColumn == 2)
                {
                    targetRelName = MetaDef.ITStrategyRule.TargetObjects;
                }

                // A column above 2 leaves a name empty, and the move then does nothing.
                if (sourceRelName != "" && targetRelName != "")
                {
                    Cntx.AddRelation(targetRuleRef, sourceRelName, anInfo.Reference);
                    // A copy drop keeps the object on the original rule, while a plain move
                    // removes it there.
                    if (!dinfo.Copy)
                    {
                        Cntx.RemoveRelation(sourceRuleRef, targetRelName, anInfo.Reference);
                    }
                }
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }
    }
}
