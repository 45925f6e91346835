/*
 * Snapshots a control's data-set contents, data string and enabled flag when constructed, and
 * Restore writes them back to a control; when the control has no data set, only the data string
 * and enabled flag are carried over.
 */
using AlfaCore;

namespace PrideRen
{
	/// <summary>
	/// Summary description for AlfaViewControlData.
	/// </summary>
	public class ViewControlData
	{
		#region Constructors

		public ViewControlData(AlfaControl aControl)
		{
			if(aControl.DataSet != null)
				dataSet.CopyFrom(aControl.DataSet);
			data = aControl.Data;
			bEnabled = aControl.Enabled;
		}

		#endregion

		#region Public methods

		public void Restore(AlfaControl aControl)
		{
			if(aControl.DataSet != null)
				aControl.DataSet.CopyFrom(dataSet);
			aControl.Data = data;
			aControl.Enabled = bEnabled;
		}

		#endregion

		#region Private Variables

		AlfaDataSet dataSet = new AlfaDataSet();
		string data = "";
		bool bEnabled = true;

		#endregion
	}
}
