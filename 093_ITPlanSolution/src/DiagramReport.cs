/*
 * Builds a landscape diagram that lays out the top-level domains, those Domain records with no
 * BelongsTo, as a grid of item nodes inside one captioned rectangle. OnGetData gets the diagram
 * from CreateDiagram, marks it dirty and rescans it, then hands it to the presentation object.
 * CreateDiagram queries the domains and passes them to DrawObjects. DrawObjects works out the grid
 * size from the diagram width and the item and spacing fields, draws the area rectangle, and
 * places one node per row. The area height it returns enlarges the diagram if needed.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
namespace ITPlanSolution {
	[AlfaClass("PresentationObjectHandler")]
	public class DiagramReport : AlfaExecutable {
		/// <summary>
		/// Layout values in diagram units. margin is the outer border, areaMargin insets items
		/// within the area rectangle, and areaTopMargin leaves room above the first row for the
		/// caption.
		/// </summary>
		private int margin = 5;
		private int minRowSpace = 2;
		private int minColumnSpace = 2;
		private int areaMargin = 5;
		private int areaTopMargin = 10;
		private int areaSpacing = 5;
		private int itemWidth = 50;
		private int itemHeight = 20;
		public DiagramReport() : base() {
		}
		private void Init(AlfaReference contextRef) {
		}
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDiagram anObject) {
			try {
				AlfaDiagram diagram = CreateDiagram(anObject, anObject.BaseReference);
				if (diagram != default) {
					diagram.Dirty = true;
					diagram.Rescan();
				}
				anObject.Diagram = diagram;
			}
			catch (Exception e) {
				anObject.ErrorState.Set(e);
			}
		}
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public virtual void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo) {
			try {
				switch (anInfo.Name) {
					case "Refresh":
						break;
				}
			}
			catch (Exception e) {
				anObject.ErrorState.Set(e);
			}
		}
		[AlfaMethod("PresentationObjectHandler", "OnSaveRunTimeSettings")]
		public void OnSaveRunTimeSettings(AlfaPresentationObject anObject) {
		}
		private bool RestoreSettings(AlfaPresentationObject anObject) {
			return true;
		}
		private void FillDiagram(AlfaDiagram aDiagram) {
		}
		protected AlfaDiagram CreateDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef) {
			AlfaDiagram res = anObject.CreateDiagram();
			res.BaseReference = aBaseRef;
			res.Landscape = true;
			res.SetFormat(AlfaDiagramFormat.DefaultFormatName);
			string baseClassName = base.Cntx.GetClassName(aBaseRef.ClassId);
			AlfaDPoint startPoint = new AlfaDPoint(margin, margin);
			AlfaRefArray levelRefArray = new AlfaRefArray();
			AlfaSql sql = new AlfaSql("Domain", "LevelIDNum,LevelID,Name", "LevelIDNum");
			sql.Where = "BelongsTo IS NULL";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			// This item source is passed to CreateNode for every domain node.
			string userItemSrc = SolutionOptionsManager.GetUserItemSource(Cntx, "ReportItems:ReportItem");
			// The height is the top margin plus the area height plus trailing spacing. With one
			// row: 5 + 35 + 5 = 45. The diagram is only enlarged, never shrunk.
			int height = margin;
			height += DrawObjects(res, startPoint, ds, userItemSrc, SolTr.Translate("Domains"));
			height += areaSpacing;
			if (res.Height < height) {
				res.Height = height;
			}
			return res;
		}
		private int DrawObjects(AlfaDiagram aDiagram, AlfaDPoint aStartPoint, AlfaDataSet ds, string aUserItem, string aCapt) {
			// Usable width for items is the diagram width minus both outer margins and both area
			// insets.
			int areaWidth = aDiagram.Width - margin * 2 - areaMargin * 2;
			int itemsCount = ds.Count;
			int rowsCount = 1;
			int colsCount = 1;
			// Example: a width of 600 gives an areaWidth of 580 and 580 / 52 = 11 columns. 25
			// items give 25 / 11 = 2 rows, plus one for the remainder of 3, so 3 rows. With no
			// items, one row is still reserved so the captioned area is drawn.
			if (itemsCount > 0) {
				colsCount = areaWidth / (itemWidth + minColumnSpace);
				rowsCount = itemsCount / colsCount;
				if (itemsCount % colsCount != 0) rowsCount++;
			}
			// Top margin plus bottom inset, one item height, and (item height + row gap) for each
			// extra row. 3 rows give 10 + 5 + 2 * 22 + 20 = 79.
			int areaHeight = areaTopMargin + areaMargin + (rowsCount - 1) * (itemHeight + minRowSpace) + itemHeight;
			int width = aDiagram.Width - margin * 2;
			AlfaDRect r = new AlfaDRect(aStartPoint, new AlfaDSize(width, areaHeight));
			AlfaDiagramNode node = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", r);
			node.Text = aCapt;
			node.BackColor = System.Drawing.Color.AntiqueWhite;
			node.TextAttr.Bold = true;
			node.TextAttr.Size = 14;
			node.TextAttr.Color = System.Drawing.Color.DarkGray;
			AlfaDPoint pt = aStartPoint;
			AlfaDSize itemSize = new AlfaDSize(itemWidth, itemHeight);
			for (int rowIdx = 0; rowIdx < rowsCount; rowIdx++) {
				pt.Y = aStartPoint.Y + areaTopMargin + rowIdx * (itemHeight + minRowSpace);
				for (int colIdx = 0; colIdx < colsCount; colIdx++) {
					// Items fill rows left to right, and the break ends the last, partly filled
					// row once the data set runs out.
					int dsIdx = rowIdx * colsCount + colIdx;
					if (dsIdx >= itemsCount) break;
					pt.X = aStartPoint.X + areaMargin + colIdx * (itemWidth + minColumnSpace);
					AlfaDRect r1 = new AlfaDRect(pt, itemSize);
					// The row's reference becomes the node's target and its image text becomes the
					// tooltip.
					AlfaRefImage ri = ds.GetRefImage(dsIdx, " ");
					AlfaDiagramObject n = aDiagram.CreateNode(ri.Reference, aUserItem, r1, false);
					n.ToolTip = ri.Image;
				}
			}
			return areaHeight;
		}
	}
}
