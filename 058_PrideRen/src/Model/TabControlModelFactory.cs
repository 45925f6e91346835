/*
 * Builds a tab control model from a "Tab" control. It collects the captions of the visible child
 * tabs and builds a panel model only for the currently selected tab.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
	internal class TabControlModelFactory : AlfaControlModelFactoryBase
	{
		private readonly PanelModelFactory _panelModelFactory;
		
		public TabControlModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, PanelModelFactory panelModelFactory) : base(aPmAccessor)
		{
			_panelModelFactory = panelModelFactory;
		}

		public override ResponseModelPart Create(AlfaControl aControl)
		{
			// This factory accepts only controls of type "Tab" and throws for any other type.
			if (aControl.Type != "Tab")
				throw new InvalidOperationException(nameof(TabControlModelFactory) + " is invoked for invalid control type: '" + aControl.Type + "'.");

			if (aControl.Controls.Count == 0)
			{
				return new TabControlModel();
			}

			AlfaView aView = aControl.View;
			// A negative page index is clamped to 0, and it is later capped to the visible tab
			// count.
			int curTabIndex = Math.Max(0, aView.GetCurrentPageIndex());
			// Tab indexes count visible tabs only, so hidden children are skipped.
			AlfaControlArray controlsArray = new AlfaControlArray(aControl.Controls.Where(ctr => ctr.Visible).ToList());
			string[] tabCaptions = controlsArray.Select(ctr => ctr.Caption.CleanInvalidXmlChars()).ToArray();
			if (tabCaptions.Length == 0)
			{
				return new TabControlModel();
			}
			// With a stored page index of 5 and three visible tabs, the index becomes 2.
			curTabIndex = Math.Min(curTabIndex, tabCaptions.Length - 1);
			// Only the selected tab's panel is built, through PanelModelFactory.
			PanelModel currentTabViewModel = (PanelModel) _panelModelFactory.Create(controlsArray[curTabIndex]);
			TabControlModel result = new TabControlModel()
			{
				CurrentTabIndex = curTabIndex,
				TabTitles = tabCaptions,
				CurrentTabView = currentTabViewModel,
				ParentViewId = aView.Id
			};
			SetBaseControlProps(result, aControl);

			return result;
		}
	}
}
