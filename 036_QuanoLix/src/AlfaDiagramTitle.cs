using System;
using System.Drawing;

namespace QuanoLix
{
	/// <summary>
	/// The header or footer of a diagram: a small diagram of its own whose objects are printed
	/// above or below every printed page of the main diagram (AlfaDiagramAttributes.RepeatHeader
	/// and RepeatFooter say on which pages). While printing it carries the date and the number of
	/// the page being printed, so the text of its objects can show them.
	/// </summary>
	public class AlfaDiagramTitle : AlfaDiagram
	{
		private readonly AlfaDiagram mainDiagram;
		private readonly AlfaDiagramTitleType titleType;

		//--------------------------------------------------------------------
		/// <summary>
		/// A title of the main diagram; it takes the main diagram's manager, model source and
		/// attributes over.
		/// </summary>
		public AlfaDiagramTitle (AlfaDiagram aMainDiagram, AlfaDiagramTitleType aTitleType)
		{
			mainDiagram = aMainDiagram;
			titleType = aTitleType;
			if (aMainDiagram != null)
			{
				DiagramManager = aMainDiagram.DiagramManager;
				ModelSource = aMainDiagram.ModelSource;
				Attributes = aMainDiagram.Attributes;
				Engine = aMainDiagram.Engine;
				DesignMode = aMainDiagram.DesignMode;
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The diagram this title belongs to.
		/// </summary>
		public AlfaDiagram MainDiagram
		{
			get { return mainDiagram; }
		}
		/// <summary>
		/// Whether this is the header or the footer of the main diagram.
		/// </summary>
		public AlfaDiagramTitleType TitleType
		{
			get { return titleType; }
		}
		/// <summary>
		/// The time the current print started (set by the printer before each rescan).
		/// </summary>
		public DateTime PrintDate { get; set; } = DateTime.Now;
		/// <summary>
		/// The number of the page being printed, from 1.
		/// </summary>
		public int PrintPage { get; set; } = 1;
		//--------------------------------------------------------------------
		/// <summary>
		/// Fits the title to the paper: as wide as the paper and as high as its objects reach, so
		/// the printer can reserve that height as margin (inferred from the print layout, which
		/// grows the page margin by the title's FormatSize.Height and draws the title in paper
		/// coordinates).
		/// </summary>
		public void SetPaperSize (AlfaDSize aPaperSize)
		{
			double bottom = 0;
			for (int i = 0; i < Objects.Count; i++)
			{
				AlfaDRect rect = Objects [i].OccupiedRectangle ();
				if (!rect.IsEmpty)
					bottom = Math.Max (bottom, rect.Bottom);
			}
			FormatSize = new Size ((int) Math.Ceiling (aPaperSize.Width), (int) Math.Ceiling (bottom));
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Puts the text of every object back to its stored content, after a print rescan has
		/// filled in page-dependent text.
		/// </summary>
		public void ResetTextContent ()
		{
			for (int i = 0; i < Objects.Count; i++)
			{
				Objects [i].ResetTextContent ();
			}
		}
	}
}
