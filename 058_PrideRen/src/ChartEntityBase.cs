/*
 * Shared base for chart points, markers and connections, exposing the inherited text as Label; the
 * copy constructor copies id, text, color, reference, view and tooltip.
 */
namespace PrideRen
{
	public class ChartEntityBase: AlfaSvgBusinessGraphicItem
	{
		public ChartEntityBase()
		{
			id = "";
		}

		public ChartEntityBase(ChartEntityBase aBase)
		{
			id = aBase.id;
			text = aBase.text;
			color = aBase.color;
			reference = aBase.reference;
			view = aBase.view;
			toolTip = aBase.toolTip;
		}

		public string Label
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}
	}
}
