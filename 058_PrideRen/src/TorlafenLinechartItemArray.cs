/*
 * Item array whose indexer hides the base one and returns line-chart items by casting each stored
 * element.
 */
namespace PrideRen {
public class AlfaLinechartItemArray : AlfaSvgBusinessGraphicItemArray
{
	public AlfaLinechartItemArray() : base() {} 
	public AlfaLinechartItemArray(int aSize) : base(aSize){}

	public new AlfaLinechartItem this[int index]
	{
		get { return (AlfaLinechartItem)(base[index]); }
		set { base[index] = value; }
	}
}
}
