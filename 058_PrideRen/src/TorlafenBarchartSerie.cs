/*
 * Holds a named series of bar items and can push the series color onto them.
 */
using MibeNor;
using QuanoLix;

namespace PrideRen
{
    public class AlfaBarchartSerie : AlfaSvgBusinessGraphicSerie
    {
        private AlfaBarchartItemArray items = new AlfaBarchartItemArray();

        public AlfaBarchartSerie(string aName) : base(aName)
        {
        }

        public AlfaBarchartSerie(string aName,int aSize) : base(aName)
        {
            name = aName;
            // Starts a fresh item array sized by aSize instead of the empty default.
            items = new AlfaBarchartItemArray(aSize);

        }
        public AlfaBarchartItemArray Items {
            get => items;
            set => items = value;
        }

        public void PropagateColor()
        {
            // Only items present at call time get the color, so call this after filling Items.
            for (int i=0; i < items.Count;i++)
            {
                items[i].Color = color;
            }
        }
    }
}
