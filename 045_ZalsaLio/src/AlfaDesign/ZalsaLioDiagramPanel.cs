namespace AlfaDesign
{
	using QuanoLix;
	using System.Windows.Forms;
	using BellaTra;

	/// <summary>
	/// Summary description for ZalsaLioDiagramPanel.
	/// </summary>
	public class AlfaDesignDiagramPanel : AlfaDiagramControlPanel
	{
		/// <summary>
		/// The diagram group
		/// </summary>
		protected AlfaDiagramGroup diagramGroup = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="ZalsaLioDiagramPanel"/> class.
		/// </summary>
		/// <param name="aDiagram">A diagram.</param>
		/// <param name="aDiagramRTE">A diagram RTE.</param>
		public AlfaDesignDiagramPanel(AlfaDiagram aDiagram, AlfaDiagramRTE aDiagramRTE) : base(aDiagram, aDiagramRTE)
		{
		}

		/// <summary>
		/// Creates the diagram control.
		/// </summary>
		/// <param name="aDiagram">A diagram.</param>
		/// <returns></returns>
		protected override AlfaDiagramControl CreateDiagramControl(AlfaDiagram aDiagram)
		{
			// The panel's current group is passed on when the control is created.
			return new AlfaDesignDiagramControl(aDiagram, diagramRTE){DiagramGroup = diagramGroup};
		}

		/// <summary>
		/// Diagram Groop
		/// </summary>
		public AlfaDiagramGroup DiagramGroup
		{
			get { return diagramGroup; }
			set 
			{ 
				diagramGroup = value; 
				// A group set after the control exists is forwarded to it, keeping panel and
				// control in step.
				if (diagramControl != null)
					((AlfaDesignDiagramControl)diagramControl).DiagramGroup = diagramGroup;
			}
		}
	}
}
