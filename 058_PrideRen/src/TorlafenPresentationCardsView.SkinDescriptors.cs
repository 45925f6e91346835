/*
 * Describes the design-time property grids for a cards-view report and its picture columns. The
 * two template classes list the editable members by display name and property name, and each
 * descriptor passes its template's type name to the base descriptor. When the grid changes a
 * value, ChangeMember clamps or checks it before base.ChangeMember applies it, and then refreshes
 * which members are shown.
 */
using System;

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    #region Skin
    [AlfaClass("AlfaDesignTemplate")]
    public class CardViewReportTemplate
    {
        [AlfaDMember("Control Layout", "ControlLayout", Group = "Layout")]
        public string ctrlLayout;

        [AlfaDMember("Card Width", "CardWidth", Group = "Layout")]
        public string cardWidth;

        [AlfaDMember("Max Value Item Width", "MaxValueItemWidth", Group = "Layout")]
        public string maxValueItemWidth;

        [AlfaDMember("Min Value Item Width", "MinValueItemWidth", Group = "Layout")]
        public string minValueItemWidth;

        [AlfaDMember("Show Undefined Values", "ShowUndefinedValues", Group = "Layout")]
        public string showUndefinedValues;

        [AlfaDMember("Show Data-Set Row Numbers", "ShowRowNumbers", Group = "Layout")]
        public string showRowNumbers;

        [AlfaDMember("Apply Common Container Skin", "ApplyCommonContainerSkin", Group = "Layout")]
        public string applyCommonContainerSkin;

        [AlfaDMember("Values with no captions", "CaptionlessColumns",
            Description = "Comma separated column names of values with no captions.", Group = "Layout")]
        public string captionlessColumns;

        [AlfaDMember("Values followed by new lines", "ColsFollowedByNewLines",
            Description = "Comma separated column names of values followed by new lines.", Group = "Layout")]
        public string colsFollowedByNewLines;
    }

    public class CardsViewReportDescriptor : AlfaObjDescriptor
    {
        public CardsViewReportDescriptor(IAlfaPropertyGrid aGrid, CardsViewReportDef anObject)
            : base(aGrid, anObject, "Report Description", "PrideRen.CardViewReportTemplate,PrideRen")
        {
            ShowHideEnableMembers();
        }

        /// <summary>
        /// Gets called by the property grid after a property was changed
        /// Sets the new property value and the "visibility" of other properties
        /// </summary>
        /// <param name="md"></param>
        /// <param name="aVal"></param>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // The width cases cast aVal to int, so the grid has to supply a boxed int for those
            // members.
            CardsViewReportDef t = baseObject as CardsViewReportDef;
            string name = md.Name;
            switch (name)
            {
                case "MaxValueItemWidth":
                    int width = (int)aVal;
                    // Clamped to the range Min + 10 through 1000; with Min at 100, an entry of 50
                    // becomes 110 and 1500 becomes 1000.
                    aVal = Math.Min(1000, Math.Max(t.MinValueItemWidth + 10, width));
                    break;
                case "MinValueItemWidth":
                    int width2 = (int)aVal;
                    // Clamped to the range 40 through Max − 10; with Max at 250, an entry of 20
                    // becomes 40 and 300 becomes 240.
                    aVal = Math.Min(t.MaxValueItemWidth - 10, Math.Max(40, width2));
                    break;
            }
            // Visibility is recomputed after the value is applied, so a new ControlLayout changes
            // which members are shown straight away.
            bool ret = base.ChangeMember(md, aVal);
            ShowHideEnableMembers();
            return ret;
        }

        private void ShowHideEnableMembers()
        {
            CardsViewReportDef t = baseObject as CardsViewReportDef;
            // CardWidth is shown only in the Flow layout.
            SetMemberVisible("CardWidth", t.ControlLayout == AlfaPresentationCardsView.LayoutType.Flow);
        }

    }

    [AlfaClass("AlfaDesignTemplate")]
    public class CardViewPictureTemplate
    {
        [AlfaDMember("Column Name", "ColName")]
        public string colName;

        [AlfaDMember("Height", "Height")]
        public string height;
    }
    public class CardViewPictureDescriptor : AlfaObjDescriptor
    {
        public CardViewPictureDescriptor(IAlfaPropertyGrid aGrid, CardsViewReportDef.CardViewPictureDef anObject)
            : base(aGrid, anObject, "Picture Description", "PrideRen.CardViewPictureTemplate,PrideRen")
        {
            ShowHideEnableMembers();
        }

        /// <summary>
        /// Gets called by the property grid after a property was changed
        /// Sets the new property value and the "visibility" of other properties
        /// </summary>
        /// <param name="md"></param>
        /// <param name="aVal"></param>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            CardsViewReportDef.CardViewPictureDef t = baseObject as CardsViewReportDef.CardViewPictureDef;
            string name = md.Name;
            switch (name)
            {
                case "ColName":
                    string cn = (string) aVal;
                    CardsViewReportDef.CardViewPictureDef f = t.ReportDef.GetPictureDefByColName(cn);
                    // The reference comparison lets a picture keep its own name; any other picture
                    // with that column name aborts the change with an exception before
                    // base.ChangeMember runs.
                    if (f != null && f != t)
                    {
                        throw new AlfaSolutionException(Tr.Translate("Definition for this column name already existrs."));
                    }
                    break;
                case "Height":
                    int hgt = (int) aVal;
                    // Heights below 1 become 1, so 0 or -5 both end up as 1.
                    aVal = Math.Max(1, hgt);
                    break;
            }
            bool ret = base.ChangeMember(md, aVal);
            ShowHideEnableMembers();
            return ret;
        }

        private void ShowHideEnableMembers()
        {
        }
    }
    #endregion //Skin
}
