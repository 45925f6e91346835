/*
 * Declares the grid template for one view control on a splash screen page and the descriptor that
 * feeds its position and span fields. Left, Top, Column Span and Row Span cannot be typed in. The
 * grid instead asks the descriptor for an exclusive list of values. The descriptor builds each
 * list from the page's free positions or free spans around the control, captured when the
 * descriptor is created.
 */
using System;
using QuanoLix;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;

namespace PrideRen
{
	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class SplashScreenViewCtrlTemplate
	{
		[QuanoLix.AlfaDMember("Caption", "Caption")]
		public bool caption;
		[QuanoLix.AlfaDMember("Left", "LeftStr", Group = "Position", IsEditable = false, HasConverter = true)]
		public bool left;
		[QuanoLix.AlfaDMember("Top", "TopStr", Group = "Position", IsEditable = false, HasConverter = true)]
		public bool top;
		[QuanoLix.AlfaDMember("Column Span", "ColSpanStr", Group = "Dimensions", IsEditable = false, HasConverter = true)]
		public bool colspan;
		[QuanoLix.AlfaDMember("Row Span", "RowSpanStr", Group = "Dimensions", IsEditable = false, HasConverter = true)]
		public bool rowspan;
	}

	public class SplashScreenViewCtrlDescriptor : AlfaObjDescriptor
	{
		private SplashScreenViewControl ctrl;
		private SplashScreenPage page;

		public SplashScreenViewCtrlDescriptor(IAlfaPropertyGrid aGrid, SplashScreenViewControl aView) : base(aGrid, aView, "Splash Screen View", "PrideRen.SplashScreenViewCtrlTemplate,PrideRen")
		{
			ctrl = aView;
			page = aView.Page;
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			return base.ChangeMember(md, aVal);
		}

		/// <summary>
		/// Only the four layout members get a value list; every other member falls back to the base
		/// behaviour.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "LeftStr" || md.Name == "TopStr" || md.Name == "ColSpanStr" || md.Name == "RowSpanStr")
			{
				return true;
			}
			return base.HasMemberCollection(md);
		}

		/// <summary>
		/// Exclusive means the grid accepts only values from the list built in GetMemberCollection.
		/// </summary>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "LeftStr" || md.Name == "TopStr" || md.Name == "ColSpanStr" || md.Name == "RowSpanStr")
			{
				return true;
			}
			return base.IsMemberCollectionExclusive(md);
		}

		/// <summary>
		/// Builds the choices for one layout member. Each list leaves out the control's current
		/// value, so it holds only real changes and may be empty.
		/// </summary>
		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			System.ComponentModel.TypeConverter.StandardValuesCollection sVals = null;
			if (md.Name == "LeftStr" || md.Name == "TopStr" || md.Name == "ColSpanStr" || md.Name == "RowSpanStr")
			{
				AlfaIntArray vals = new AlfaIntArray();
				switch (md.Name)
				{
					case "LeftStr":
						{
							// Columns are offered only on the control's current row. For example,
							// on a page 4 wide with the control at Left 1, Top 2, and free
							// positions (0,2) and (3,2), the list is 0 and 3.
							List<Point> lst1 = page.GetAllAvailabelPositions(ctrl);
							for (int x = 0; x < page.Size.Width; x++)
							{
								if (x != ctrl.Left)
								{
									Point p = new Point(x, ctrl.Top);
									if (lst1.Contains(p))
									{
										vals.Add(x);
									}
								}
							}
							break;
						}
					case "TopStr":
						{
							List<Point> lst2 = page.GetAllAvailabelPositions(ctrl);
							for (int y = 0; y < page.Size.Height; y++)
							{
								if (y != ctrl.Top)
								{
									Point p = new Point(ctrl.Left, y);
									if (lst2.Contains(p))
									{
										vals.Add(y);
									}
								}
							}
							break;
						}
					case "ColSpanStr":
						{
							// Spans run from 1 up to the page's available count. For example, with
							// 3 available and a current ColSpan of 2, the list is 1 and 3. A count
							// below 1 gives an empty list.
							int cnt = page.GetAvailableColSpan(ctrl);
							for (int x = 1; x <= cnt; x++)
							{
								if (x != ctrl.ColSpan)
								{
									vals.Add(x);
								}
							}
							break;
						}
					case "RowSpanStr":
						{
							int cnt = page.GetAvailableRowSpan(ctrl);
							for (int y = 1; y <= cnt; y++)
							{
								if (y != ctrl.RowSpan)
								{
									vals.Add(y);
								}
							}
							break;
						}
				}
				sVals = new System.ComponentModel.TypeConverter.StandardValuesCollection(vals);
			}
			else
			{
				sVals = base.GetMemberCollection(md);
			}
			return sVals;
		}
	}
}
