/*
 * Measures text height in logical diagram units with a draw state built from a GUI scheme.
 * InitState must run first, and InitMeasureGraphics must run before GetLogTextHeight, with
 * ReleaseMeasureGraphics after measuring.
 */
using System.Drawing;
using QuanoLix;

namespace ITPlanSolution
{
	public class DiagramReportMeasureInfo
	{
		public AlfaDiagramDrawState		MState;
		public Graphics					MGraphics;

		public DiagramReportMeasureInfo()
		{
		}

		public void InitState( AlfaGuiScheme aGuiScheme )
		{
			MState = new AlfaDiagramDrawState( null, null, aGuiScheme );
			MState.DefWinOrigin = new Point( 0, 0 );
			MState.DesignRenderType = AlfaDiagramDesignRenderType.Standard;
			MState.SetInitialState();
		}

		public void InitMeasureGraphics()
		{
			MGraphics = MState.GetMeasureGraphics();
		}

		public void ReleaseMeasureGraphics()
		{
			MState.ReleaseMeasureGraphics();
		}

		/// <summary>
		/// Measures at the logical width converted to device units and adds one device unit to the
		/// height. It then converts the size back to logical units and rounds it up.
		/// </summary>
		public int GetLogTextHeight( string aText, TextAttributes aTextAttr, int aLogWidth )
		{
			Font font = MState.CreateFont( aTextAttr );
			StringFormat format = MState.CreateStringFormat( aTextAttr );

			int devWidth = MState.ToDevXSize( aLogWidth );
			SizeF saDev = MGraphics.MeasureString( aText, font, devWidth, format );

			saDev.Height += 1;

			Size aSize = AlfaDSize.Ceiling(MState.ToLogSize( new AlfaDSize(saDev.Width, saDev.Height) ));

			font.Dispose();
			format.Dispose();
			return aSize.Height;
		}

		/// <summary>
		/// Copies the scheme's application font when a state exists, or uses default attributes
		/// otherwise; either way, only the size is overridden.
		/// </summary>
		public TextAttributes GetAppTextAtrr( int aLogFontSize )
		{
			TextAttributes res = null;

			if ( MState == null )
				res = new TextAttributes();
			else
				res = MState.GuiScheme.AppFont.Clone() as TextAttributes;
			res.Size = aLogFontSize;

			return res;
		}
	}
}
