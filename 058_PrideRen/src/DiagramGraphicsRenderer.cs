using QuanoLix;

namespace PrideRen
{
	/// <summary>
	/// Draws diagram shapes with one draw state (graphics, zoom and offsets), e.g. the objects of a
	/// diagram tile in PresentationDiagramConverter.
	/// </summary>
	public class DiagramGraphicsRenderer
	{
		private readonly AlfaDiagramDrawState state;

		public DiagramGraphicsRenderer(AlfaDiagramDrawState aState)
		{
			state = aState;
		}

		public AlfaDiagramDrawState State
		{
			get { return state; }
		}

		/// <summary>
		/// Draws one shape: hands it the renderer's draw state, then lets it draw itself. A null
		/// shape is skipped.
		/// </summary>
		public void DrawObject(AlfaDiagramObjectShape aShape)
		{
			if (aShape == null || state == null)
				return;
			aShape.State = state;
			aShape.Draw();
		}
	}
}
