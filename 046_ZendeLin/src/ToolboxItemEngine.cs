/*
 * Supplies the toolbox content for a diagram opened in the shape designer. It builds a list of
 * standard item names and turns each name into a standard button description. It also keeps a
 * presentation object slot that only takes an AlfaDShapeDesigner.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	public class ToolboxItemEngine : DiagramBaseEngine
	{
		public ToolboxItemEngine(AlfaDiagram aDiagram) : base(aDiagram)
		{
		}

		public override AlfaStrArray GetAvailableStandardItems()
		{
			AlfaStrArray list = new AlfaStrArray();
			// Link diagrams get only the generic link. Otherwise, a base item found among the
			// designable standard items is offered alone, and every other case gets the fixed ten
			// shapes.
			if (diagram.UserLink)
			{
				list.Add("Generic Link");
			}
			else
			{
				if (!String.IsNullOrEmpty(diagram.BaseItem)) 
				{
					if(AlfaDiagramObjectProvider.GetDesignableStandardItems().ContainsKey(diagram.BaseItem))
					{
						list.Add(diagram.BaseItem);
						return list;
					}
				}
				list.Add("Rectangle");
				list.Add("Icon");
				list.Add("Rhomb");
				list.Add("Triangle");
				list.Add("Arrow Rectangle");
				list.Add("Double Arrow Rectangle");
				list.Add("Ellipse");
				list.Add("Circle");
				list.Add("Line");
				list.Add("Polygon");
			}
			return list;
		}
		
		public override AlfaButtonDescriptionArray GetAvailableStandardToolboxItems()
		{
			AlfaStrArray items = GetAvailableStandardItems();
			AlfaButtonDescriptionArray list = new AlfaButtonDescriptionArray();
			foreach (string item in items)
			{
				AlfaButtonDescription button = new AlfaButtonDescription();
				button.IsStandard = true;
				button.Name = item;
				list.Add(button);
			}
			return list;
		}
		
		public override object PresentationObject
		{
			get
			{
				return pObject;
			}
			set
			{
				// Any other type is ignored, and the previous value stays in place.
				if (value is AlfaDShapeDesigner)
                    pObject = (AlfaDShapeDesigner)value;
			}
		}
	}
}
