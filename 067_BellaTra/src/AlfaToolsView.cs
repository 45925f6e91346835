using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
	/// <summary>
	/// The tools pane of the workbench layout (ObdaLixBase), beside the toolbox and the properties
	/// view; like them it reaches the other parts of the workbench through its layout environment.
	/// </summary>
	public class AlfaToolsView : UserControl
	{
		private ObdaLixBaseEnv layoutEnv;

		public AlfaToolsView()
		{
			BackColor = SystemColors.HighlightText;
		}

		public ObdaLixBaseEnv LayoutEnvironment
		{
			get { return layoutEnv; }
			set { layoutEnv = value; }
		}
	}
}
