/*
 * Maps a portfolio item or a milestone shape value to a concrete marker shape.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;

namespace PrideRen.PortfolioElements
{
    public class PortfolioItemShapeFactory
    {
        public PortfolioItemShape CreateShape(AlfaPortfolioItem anItem, AlfaDPoint aCenter, double aCircumference)
        {
            // The icon is used only when the item asks for it and has one; otherwise the item's
            // Shape value decides with no icon info passed, so a Shape of Icon here yields null.
            if (anItem.ShapeSource == AlfaPortfolioItem.ItemShapeSource.Icon && anItem.ItemIcon != null) {
                return new PortfolioItemIcon(aCenter, anItem.ItemIcon);
            }
            else {
                return this.CreateShape(anItem.Shape, aCenter, aCircumference);
            }
        }

        public PortfolioItemShape CreateShape(AlfaMilestoneShape aShape, AlfaDPoint aCenter, double aCircumference, DSIconInfo anIconInfo = null)
        {
            switch (aShape)
            {
                case AlfaMilestoneShape.Rectangle:
                    // Rectangle yields a square whose corners lie at distance aCircumference from
                    // the center.
                    return new PortfolioItemSquare(aCenter, aCircumference);
                case AlfaMilestoneShape.Triangle:
                    return new PortfolioItemTriangle(aCenter, aCircumference);
                case AlfaMilestoneShape.Circle:
                    return new PortfolioItemCircle(aCenter, aCircumference);
                case AlfaMilestoneShape.Diamond:
                    return new PortfolioItemDiamond(aCenter, aCircumference);
                case AlfaMilestoneShape.FlippedTriangle:
                    return new PortfolioItemFlippedTriangle(aCenter, aCircumference);
                case AlfaMilestoneShape.Icon:
                    // Callers must handle null: an Icon request without icon info creates nothing.
                    if (anIconInfo == null)
                        return null;
                    return new PortfolioItemIcon(aCenter, anIconInfo);
                default:
                    // Any other value draws a circle.
                    return new PortfolioItemCircle(aCenter, aCircumference);
            }
        }
    }
}
