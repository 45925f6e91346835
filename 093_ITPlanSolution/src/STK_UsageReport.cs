/*
 * Builds a tree showing where the current stack is used as a component, with up to two branches.
 * The Stack branch lists stacks whose non-excluded StackElement or StackItem rows list this stack
 * in ComponentStack, each stack row followed by its matching elements. The Deployment branch does
 * the same for DeploymentElement rows and their deployments. Referenced stacks, components and
 * deployments are each loaded once by distinct reference and matched in nested loops. A branch is
 * added only when it has at least one parent object.
 */
using System;
using System.Collections.Generic;
using System.Text;

using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;
using ZendeLin;

namespace ITPlanSolution
{
    /////////////////////////////////////////////////////////
    // Class: STK_UsageReport

    [AlfaClassAttribute("PresentationObjectHandler")]
    public class STK_UsageReport : AlfaExecutable
    {
		public STK_UsageReport()
		{
		}

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so an exception leaves no result; the finished set is assigned
                // only at the end.
                anObject.DataSet = null;
                AlfaReference stackRef = anObject.BaseReference;

                AlfaDataSet ds = Cntx.CreateDataSet("", "");

                ds.AddColumn("Object", AlfaValueType.String, false);
                ds.AddColumn("Component", AlfaValueType.String, false);
                ds.AddColumn("Comments", AlfaValueType.String, false);

                // The hierarchy comes from the AddRow links made below, not from column values.
                ds.IsTree = true;

                AlfaSql sql = new AlfaSql("StackElement", "Name,Component,Stack");
                sql.Where = "(AND ComponentStack Contains '" + stackRef + "' IsExcluded = 0)";
                AlfaDataSet dsStackElem = Cntx.GetDataSet(sql);

                sql = new AlfaSql("StackItem", "Name,Component,Stack");
                sql.Where = "(AND ComponentStack Contains '" + stackRef + "' IsExcluded = 0)";
                // Items are appended to the element rows so a single loop covers both kinds; both
                // queries read the same fields.
                dsStackElem.AddDataSet(Cntx.GetDataSet(sql), false);

                AlfaRefArray refArr = dsStackElem.GetColumnRefArray("Stack");
                // Duplicates are removed so each stack is read once, even when several of its
                // elements match.
                refArr.RemoveDuplications();
                AlfaDataSet dsStack = Cntx.GetDataSet(refArr, "Name,Version,Owner", "Name,Version");

                refArr = dsStackElem.GetColumnRefArray("Component");
                refArr.RemoveDuplications();
                AlfaDataSet dsComponent = Cntx.GetDataSet(refArr, "Name,Version", "Name,Version");

                if (dsStack.Count > 0)
                {
                    AlfaDataSetRow parentRow = ds.AddEmptyRow();
                    parentRow.IsExpanded = true;
                    // Values go to row ds.Count-1, the row just added.
                    ds.SetValue(ds.Count-1, "Object", SolTr.Translate("Stack"));

                    for (int i = 0; i < dsStack.Count; i++)
                    {
                        AlfaDataSetRow childRow = ds.AddEmptyRow(dsStack[i].Reference);
                        // Stack rows and their element rows are all attached to the branch header,
                        // not nested under each other. Each stack therefore appears as a sibling,
                        // followed directly by its elements.
                        parentRow.AddRow(childRow);
                        // Name and Version are joined with " #", so Web and 2 show as "Web #2".
                        ds.SetValue(ds.Count-1, "Object", dsStack.GetCombinedString(i, "Name,Version", " #", true));

                        AlfaReference ownerRef = dsStack.GetReference(i, "Owner");
                        // Comments shows the caption of the owner's class, found by the Owner
                        // reference's class id. The cell stays blank when no class is found.
                        AlfaClass ownerClass = Cntx.ModelSource.FindClassById(ownerRef.ClassId);
                        if (ownerClass != null)
                        {
                            ds.SetValue(ds.Count - 1, "Comments", ownerClass.Caption);
                        }

                        // Every element row is scanned for each stack, so the work grows with
                        // stacks times elements.
                        for (int j = 0; j < dsStackElem.Count; j++)
                        {
                            if (dsStackElem.GetReference(j, "Stack").Equals(dsStack[i].Reference))
                            {
                                childRow = ds.AddEmptyRow(dsStackElem[j].Reference);
                                parentRow.AddRow(childRow);

                                AlfaReference compRef = dsStackElem.GetReference(j, "Component");
                                // With a component, the cell shows its name and version joined by
                                // " v." from the lookup set. A component missing from that set
                                // leaves the cell blank, and an element without a component shows
                                // its own Name.
                                if (!compRef.IsEmpty)
                                {
                                    int iCompRow = dsComponent.Rows.IndexOf(compRef);
                                    if (iCompRow != -1)
                                        ds.SetValue(ds.Count - 1, "Component", dsComponent.GetCombinedString(iCompRow, "Name,Version", " v.", true));
                                }
                                else
                                    ds.SetValue(ds.Count - 1, "Component", dsStackElem.GetString(j, "Name"));
                            }
                        }
                    }
                }

                // The same ComponentStack filter is applied to deployment elements. The element
                // and stack variables are reused for the deployment pass.
                sql = new AlfaSql("DeploymentElement", "Name,Deployment");
                sql.Where = "(AND ComponentStack Contains '" + stackRef + "' IsExcluded = 0)";
                dsStackElem = Cntx.GetDataSet(sql);

                refArr = dsStackElem.GetColumnRefArray("Deployment");
                refArr.RemoveDuplications();
                dsStack = Cntx.GetDataSet(refArr, "Name", "Name");

                if (dsStack.Count > 0)
                {
                    AlfaDataSetRow parentRow = ds.AddEmptyRow();
                    parentRow.IsExpanded = true;
                    ds.SetValue(ds.Count - 1, "Object", SolTr.Translate("Deployment"));

                    for (int i = 0; i < dsStack.Count; i++)
                    {
                        AlfaDataSetRow childRow = ds.AddEmptyRow(dsStack[i].Reference);
                        parentRow.AddRow(childRow);
                        ds.SetValue(ds.Count - 1, "Object", dsStack.GetString(i, "Name"));

                        for (int j = 0; j < dsStackElem.Count; j++)
                        {
                            if (dsStackElem.GetReference(j, "Deployment").Equals(dsStack[i].Reference))
                            {
                                // Deployment element rows carry only their Name, placed in the
                                // Component column.
                                childRow = ds.AddEmptyRow(dsStackElem[j].Reference);
                                parentRow.AddRow(childRow);
                                ds.SetValue(ds.Count - 1, "Component", dsStackElem.GetString(j, "Name"));
                            }
                        }
                    }
                }

                ds.Info = new AlfaDataSetInfo();
                ds.Info.ShowRowNumbers = false;
                // Column positions are looked up by name, so they follow the AddColumn order
                // above; widths are 50, 30 and 20.
                ds.Info.CreateColInfo(SolTr.Translate("Used In"), ds.Columns.IndexOf("Object"), 50);
                ds.Info.CreateColInfo(SolTr.Translate("Component"), ds.Columns.IndexOf("Component"), 30);
                ds.Info.CreateColInfo(SolTr.Translate("Comments"), ds.Columns.IndexOf("Comments"), 20);

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
