/*
 * Builds a horizontal bar chart that counts, for each item under the base object, how many objects
 * were active in the context year and in the year before. The base object's ConsistsOf members
 * become the rows, or the base object alone when it has none. Each row is expanded into
 * references, mapped to objects by ICTObjectManager.GetObjects, and their StartDate and EndDate
 * are tested against both years. Two series, previous year first, hold one bar per row, and each
 * bar carries that row's reference.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ICTO_VersionCountReportSvg : AlfaExecutable
    {
        #region Construction
        public ICTO_VersionCountReportSvg()
        {
        }
        #endregion

        #region Methods
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                // Year must be stored as integer text; otherwise int.Parse throws, the error goes
                // to ErrorState, and no chart is assigned.
                int year = int.Parse(Cntx.GetStrValue(anObject.ContextReference, "Year"));
                
                AlfaRefArray refs = Cntx.GetRefArrayValue(anObject.BaseReference, "ConsistsOf");

                // A base with no ConsistsOf members is charted as a single row for itself.
                if (refs.Count == 0)
                    refs.Add(anObject.BaseReference);
                
                AlfaDataSet ds = Cntx.GetDataSet(refs, "Name", "Name");

                AlfaBarchartGraphics graphic = new AlfaBarchartGraphics();

                anObject.GraphicObject = graphic;

                graphic.Header = Tr.TranslateMM(anObject.Control.View.ViewDef.Caption);

                graphic.Horizontal = true;
                graphic.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;

                graphic.XAxisName = SolTr.Translate("Count");
                
                AlfaStrArray labels = new AlfaStrArray();
                AlfaRealArray values1 = new AlfaRealArray();
                AlfaRealArray values2 = new AlfaRealArray();
                AlfaRefArray itmRefs = new AlfaRefArray();

                for (int i = 0; i < ds.Count; i++)
                {
                    string c = Cntx.GetClassName(ds[i].Reference.ClassId);

                    // For other classes, the item's own reference is used.
                    switch (c)
                    {
                        case "ICTObject":
                            refs = new AlfaRefArray(ds[i].Reference);
                            break;

                        case "ICTObjectCategory":
                        case "ICTObjectGroup":
                            // Categories and groups are expanded through all nested ConsistsOf
                            // levels, then their ICTObjects columns are collected and duplicates
                            // are removed.
                            refs = Cntx.GetAllObjectsRecursive(ds[i].Reference, "ConsistsOf");
                            refs = Cntx.GetDataSet(refs, "ICTObjects", "").GetColumnRefArray("ICTObjects");
                            refs.RemoveDuplications();
                            break;

                        default:
                            refs = new AlfaRefArray(ds[i].Reference);
                            break;
                    }

                    AlfaRefArray objrefs = ICTObjectManager.GetObjects(Cntx, refs);
                    AlfaDataSet ds2 = Cntx.GetDataSet(objrefs, "StartDate,EndDate,ICTObject", "");

                    AlfaRefArray objrefs1 = new AlfaRefArray();
                    AlfaRefArray objrefs2 = new AlfaRefArray();

                    for (int j = 0; j < ds2.Count; j++)
                    {
                        DateTime dtB = ds2.GetDate(j, "StartDate");
                        DateTime dtE = ds2.GetDate(j, "EndDate");
                        AlfaReference or = ds2.GetReference(j, "ICTObject");
                        
                        // Objects missing either date are counted in neither year.
                        if (dtB == DateTime.MinValue || dtE == DateTime.MinValue)
                            continue;

                        // An object counts for a year when that year lies between its start and
                        // end years inclusive; an object from year Y-2 to Y counts in both Y and
                        // Y-1.
                        if(year >= dtB.Year && year <= dtE.Year)
                            objrefs1.Adjoin(ds2[j].Reference);

                        if(year-1 >= dtB.Year && year-1 <= dtE.Year)
                            objrefs2.Adjoin(ds2[j].Reference);
                    }

                    string n = ds.GetString(i, "Name");
                    labels.Add(n);

                    // values1 holds the previous-year counts and values2 the current-year counts,
                    // matching serie1 and serie2 below.
                    values1.Add(objrefs2.Count);
                    values2.Add(objrefs1.Count);    

                    itmRefs.Add(ds[i].Reference);
                }

                ColorCollection colors = new ColorCollection();

                graphic.BarchartData.Labels = labels;
                //series begin
                AlfaBarchartSerie serie1 = new AlfaBarchartSerie((year - 1).ToString());
                // Colors are taken in order: the previous-year series gets the first color and the
                // current year the second.
                serie1.Color = colors.NextColor();
                graphic.BarchartData.Series.Add(serie1);

                //series end
                AlfaBarchartSerie serie2 = new AlfaBarchartSerie(year.ToString());
                serie2.Color = colors.NextColor();
                graphic.BarchartData.Series.Add(serie2);

                // labels, values1, values2 and itmRefs were filled in the same loop, so index i
                // refers to the same row in each.
                for (int i = 0; i < labels.Count; i++)
                {
                    AlfaBarchartItem value = new AlfaBarchartItem(values1[i], itmRefs[i]);
                    serie1.Items.Add(value);

                    AlfaBarchartItem value2 = new AlfaBarchartItem(values2[i], itmRefs[i]);
                    serie2.Items.Add(value2);
                }
            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }
        #endregion
    }
}
