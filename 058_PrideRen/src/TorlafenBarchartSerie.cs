using MibeNor;
using QuanoLix;

namespace PrideRen
{
    public class TorlafenBarchartSerie : TorlafenSvgBusinessGraphicSerie
    {
        private TorlafenBarchartItemArray items = new TorlafenBarchartItemArray();

        public TorlafenBarchartSerie(string aName) : base(aName)
        {
        }

        public TorlafenBarchartSerie(string aName,int aSize) : base(aName)
        {
            name = aName;
            items = new TorlafenBarchartItemArray(aSize);

        }
        public TorlafenBarchartItemArray Items {
            get => items;
            set => items = value;
        }

        /// <summary>
        /// Overwrites every bar's own colour with the series colour. Bars added later keep their
        /// own colour, so call this after the items are filled.
        /// </summary>
        public void PropagateColor()
        {
            for (int i=0; i < items.Count;i++)
            {
                items[i].Color = color;
            }
        }
    }
}
