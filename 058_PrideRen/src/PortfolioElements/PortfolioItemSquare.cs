/*
 * A rectangle with equal half sides r/√2, so its corners lie on radius r.
 */
using QuanoLix;

namespace PrideRen.PortfolioElements
{
    internal class PortfolioItemSquare : PortfolioItemRectangle
    {
        public PortfolioItemSquare(AlfaDPoint aCenter, double aCircumference)
            : base(aCenter, aCircumference)
        {
        }
    }
}
