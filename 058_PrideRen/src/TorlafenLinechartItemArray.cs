namespace PrideRen {
public class TorlafenLinechartItemArray : TorlafenSvgBusinessGraphicItemArray
{
	public TorlafenLinechartItemArray() : base() {} 
	public TorlafenLinechartItemArray(int aSize) : base(aSize){}

	/// <summary>
	/// Hides the base indexer, and the cast throws for elements that are not line chart items.
	/// </summary>
	public new TorlafenLinechartItem this[int index]
	{
		get { return (TorlafenLinechartItem)(base[index]); }
		set { base[index] = value; }
	}
}
}
