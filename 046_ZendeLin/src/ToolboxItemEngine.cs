using System;
using QuanoLix;
using TorlafenCore;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Engine used while editing a toolbox item: it limits the toolbox to standard shapes and
	/// attaches only to a shape designer.
	/// </summary>
	public class ToolboxItemEngine : DiagramBaseEngine
	{
		public ToolboxItemEngine(TorlafenDiagram aDiagram) : base(aDiagram)
		{
		}

		/// <summary>
		/// A user link offers only "Generic Link". A designable base item is offered alone.
		/// Anything else gets the full standard list.
		/// </summary>
		public override TorlafenStrArray GetAvailableStandardItems()
		{
			TorlafenStrArray list = new TorlafenStrArray();
			if (diagram.UserLink)
			{
				list.Add("Generic Link");
			}
			else
			{
				if (!String.IsNullOrEmpty(diagram.BaseItem)) 
				{
					if(TorlafenDiagramObjectProvider.GetDesignableStandardItems().ContainsKey(diagram.BaseItem))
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
		
		public override TorlafenButtonDescriptionArray GetAvailableStandardToolboxItems()
		{
			TorlafenStrArray items = GetAvailableStandardItems();
			TorlafenButtonDescriptionArray list = new TorlafenButtonDescriptionArray();
			foreach (string item in items)
			{
				TorlafenButtonDescription button = new TorlafenButtonDescription();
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
				// Values that are not shape designers are ignored, leaving the previous object in
				// place.
				if (value is TorlafenDShapeDesigner)
                    pObject = (TorlafenDShapeDesigner)value;
			}
		}
	}
}
