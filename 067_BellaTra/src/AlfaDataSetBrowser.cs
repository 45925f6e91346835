using AlfaCore;
using PrideRen;

namespace BellaTra
{
	/// <summary>
	/// Shows the data set of a selector in the database browser window; with a multi-select
	/// selector several rows can be selected, and Selection gives their references.
	/// </summary>
	public class AlfaDataSetBrowser : AlfaDbBrowserForm
	{
		private AlfaDataSet dataSet;

		public AlfaDataSetBrowser(AlfaModelSource aMS)
			: base(aMS)
		{
		}

		public void Init(AlfaSelectorInfo aSelectorInfo)
		{
			SelectionType = aSelectorInfo.MultiSelect ? GridSelectionType.Multi : GridSelectionType.Single;
			dataSet = aSelectorInfo.DataSet;
			DataSet = dataSet;
			if (!string.IsNullOrEmpty(aSelectorInfo.Caption))
				SetTitle(aSelectorInfo.Caption);
		}

		public void SetTitle(string aTitle)
		{
			Text = aTitle;
		}

		/// <summary>
		/// The references of the rows selected in the data set.
		/// </summary>
		public AlfaRefArray Selection
		{
			get
			{
				AlfaRefArray sel = new AlfaRefArray();
				if (dataSet == null)
					return sel;
				for (int i = 0; i < dataSet.Rows.Count; i++)
				{
					if (dataSet.Rows[i].IsSelected)
						sel.Add(dataSet.Rows[i].Reference);
				}
				return sel;
			}
		}
	}
}
