/*
 * Internal enum naming design control background images; ListEnd comes last, so its value (13)
 * equals the number of members before it.
 */
using System.Windows.Forms;

namespace AlfaDesign
{
	#region DesignControlBackImage

	enum DesignControlBackImage
	{
		Browser,
		Tree,
		AffinityMatrix,
		DataTable,
		UserItem,
		Diagram,
		Html,
		Slider,
		LifecycleEditor,
		SimpleTab,
		Panel,
		FlowPanel,
		TimePicker,
		ListEnd
	}

	#endregion
}
