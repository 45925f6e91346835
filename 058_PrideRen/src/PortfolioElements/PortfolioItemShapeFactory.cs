using QuanoLix;
using TorlafenCore;
using ObdaLix;

namespace PrideRen.PortfolioElements
{
    public class PortfolioItemShapeFactory
    {
        /// <summary>
        /// The icon is used only when the item asks for it and actually has icon info. Otherwise
        /// the item falls back to its regular shape.
        /// </summary>
        public PortfolioItemShape CreateShape(TorlafenPortfolioItem anItem, TorlafenDPoint aCenter, double aCircumference)
        {
            if (anItem.ShapeSource == TorlafenPortfolioItem.ItemShapeSource.Icon && anItem.ItemIcon != null) {
                return new PortfolioItemIcon(aCenter, anItem.ItemIcon);
            }
            else {
                return this.CreateShape(anItem.Shape, aCenter, aCircumference);
            }
        }

        /// <summary>
        /// Rectangle maps to a square built from the radius. Unknown values become circles. Icon
        /// without icon info returns null, which is always the case when called from the overload
        /// above.
        /// </summary>
        public PortfolioItemShape CreateShape(TorlafenMilestoneShape aShape, TorlafenDPoint aCenter, double aCircumference, DSIconInfo anIconInfo = null)
        {
            switch (aShape)
            {
                case TorlafenMilestoneShape.Rectangle:
                    return new PortfolioItemSquare(aCenter, aCircumference);
                case TorlafenMilestoneShape.Triangle:
                    return new PortfolioItemTriangle(aCenter, aCircumference);
                case TorlafenMilestoneShape.Circle:
                    return new PortfolioItemCircle(aCenter, aCircumference);
                case TorlafenMilestoneShape.Diamond:
                    return new PortfolioItemDiamond(aCenter, aCircumference);
                case TorlafenMilestoneShape.FlippedTriangle:
                    return new PortfolioItemFlippedTriangle(aCenter, aCircumference);
                case TorlafenMilestoneShape.Icon:
                    if (anIconInfo == null)
                        return null;
                    return new PortfolioItemIcon(aCenter, anIconInfo);
                default:
                    return new PortfolioItemCircle(aCenter, aCircumference);
            }
        }
    }
}
