namespace PrideRen
{
	public partial class AlfaView
	{
		/// <summary>
		/// True when the view's controls are stacked one below the other: the view is hosted in a
		/// sub view with stacked layout, or its top-level control is a panel with StackedLayout set.
		/// </summary>
		public bool IsStackedLayout()
		{
			if (IsHostingSubViewStackLayout(this))
				return true;
			return controls.Count > 0 && PanelDef.IsStackedLayoutFlagSet(controls[0].ControlDef);
		}

		/// <summary>
		/// Closes the collaboration panel shown beside the view (see CreateCollaborationPO); does
		/// nothing when none is open.
		/// </summary>
		public void DeleteCollaborationPO()
		{
			if (clbrPO != null)
			{
				clbrPO.Dispose();
				clbrPO = null;
			}
		}

		/// <summary>
		/// Makes the page of the given id the current page of the tab control that holds it and
		/// returns the page; null when the view has no control of that id.
		/// </summary>
		public AlfaControl SelectPage(string aPageId)
		{
			AlfaControl page = System.Linq.Enumerable.FirstOrDefault(TraverseControls(), c => c.Id == aPageId);
			if (page != null && page.Parent is AlfaControl tabControl)
				tabControl.CurrentPageId = aPageId;
			return page;
		}

		/// <summary>
		/// The presentation object of the first control of the given sub type (e.g.
		/// "ObjectProfile"), in traversal order; null when there is none.
		/// </summary>
		public AlfaPresentationObject GetFirstPresentationObject(string aSubType)
		{
			AlfaControl control = System.Linq.Enumerable.FirstOrDefault(TraverseControls(), c => c.PresentationObject != null && c.SubType == aSubType);
			return control?.PresentationObject;
		}
	}
}
