/*
 * Extends the portfolio chart graphics with a banded background taken from a
 * BackgroundPortfolioInfo. The chart counts as empty when there is no data or no color range, and
 * the legend gets one group per series, each with one rectangle per color range.
 */
using System;
using System.Drawing;

using QuanoLix;

namespace PrideRen
{
    public class BackgroundPortfolioGraphics : AlfaPortfolioGraphics
    {
        protected BackgroundPortfolioInfo backInfo = new BackgroundPortfolioInfo();

        public BackgroundPortfolioGraphics() : base()
        {
        }

        public BackgroundPortfolioInfo BackInfo
        {
            get { return backInfo; }
            set { backInfo = value; }
        }

        public override bool IsEmpty
        {
            get { return (portfolioData == null || portfolioData.Count == 0 || backInfo.Range.Count == 0); }
        }

        public override AlfaPOLegendGroup CreateDefaultLegend(AlfaPOLegend aLegend)
        {
            AlfaPOLegendGroup aGroup = base.CreateDefaultLegend(aLegend);

            // The largest color count across all ranges sets how many series groups are built, and
            // a checkerboard background is capped at one group, so a maximum of 3 becomes 1.
            int aMaxRange = backInfo.Range.GetMaxColorRange();
            if (aMaxRange > 0 && backInfo.Type == BackgroundPortfolioType.CheckerBoard)
                aMaxRange = 1;

            if (aMaxRange > 0)
                aGroup.Text = AlfaCore.Tr.Translate("Objects");

            for (int i = 0; i < aMaxRange; i++)
            {
                string aCaption = "";
                if (i < backInfo.Captions.Count)
                    aCaption = backInfo.Captions[i];
                // A missing or blank caption falls back to a numbered name, so the third series is
                // labelled with the translated word followed by 3.
                if (aCaption == "")
                    aCaption = AlfaCore.Tr.Translate("Series") + " " + (i + 1);

                aGroup = aLegend.CreateGroup(aCaption);

                for (int j = 0; j < backInfo.Range.Count; j++)
                {
                    ChartColorRange aRange = backInfo.Range[j];
                    Color aClr = Color.White;
                    // A range with fewer colors than the series index gets a white rectangle.
                    if (i < aRange.Colors.Count)
                        aClr = aRange.Colors[i].Color;

                    aGroup.CreateRectangle(aRange.EndLabel, aClr, Color.Black);
                }
            }

            return aGroup;
        }

        protected override void SetLegendItemProperties(AlfaPOLegendItem aPOItem, AlfaPOLegendItem anItem)
        {
        }
    }
}
