/*
 * Lists the outgoing navigation links of a presentation: every BAMNavRelation whose From contains
 * the base reference. Each one is joined to its target BAMPresentation to get its name and sorted
 * by that name. Context references are turned into display names with a single batch image lookup,
 * and the result is shown as two columns.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BAMP_Navigations : AlfaExecutable
    {
        public BAMP_Navigations()
        {

        }

        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnGetData)]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                AlfaSql sql = new AlfaSql("BAMNavRelation",
                                "BAMPresentation.Name,BAMNavRelation.To,BAMNavRelation.Context,BAMNavRelation.ContextGrow",
                                "BAMPresentation.Name");
                // The inner join drops relations whose To does not match any BAMPresentation row.
                sql.Join = "InnerJoin BAMPresentation ON BAMNavRelation.To = BAMPresentation.RefStr";
                sql.Where = "BAMNavRelation.From Contains " + anObject.BaseReference.ToSqlString();
                AlfaDataSet ds = Cntx.GetDataSet(sql);

                // Empty and duplicate contexts are removed before the batch lookup, so each
                // distinct context is resolved once. For example, three rows that share one
                // context need a single image.
                AlfaRefArray refArr = ds.GetColumnRefArray("BAMNavRelation.Context");
                refArr.RemoveEmpty();
                refArr.RemoveDuplications();
                AlfaRefImageArray imageArr = Cntx.ModelSource.GetRefImages(refArr, " ");
                ds.AddColumn("Context.Name", AlfaValueType.Text, false);
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference context = ds.GetReference(i, "BAMNavRelation.Context");
                    // Rows with an empty context, or with a context that has no image, show
                    // Unknown Object.
                    string name = "Unknown Object";
                    if (!context.IsEmpty)
                    {
                        int ix = imageArr.IndexOf(context);
                        if (ix != -1)
                            name = imageArr[ix].Image;
                    }
                    ds.PutValue(i, "Context.Name", name);
                }
                ds.Info = new AlfaDataSetInfo();
                // Only the target name and the context name get column info, each with width 45.
                ds.Info.CreateColInfo(SolTr.Translate("Target Presentation"), ds.GetColIndex("BAMPresentation.Name"), 45);
                ds.Info.CreateColInfo(SolTr.Translate("Context Object"), ds.GetColIndex("Context.Name"), 45);
                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

    }

}
