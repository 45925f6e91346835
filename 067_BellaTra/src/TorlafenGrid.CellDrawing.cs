/*
 * Paints the cells of the grid control: the scrolling data cells, the fixed left-hand columns with
 * their headers, and the extras drawn over a cell such as icons, colour swatches, combo arrows,
 * placeholders, hot-spot squares, button strips and the focus frame. DrawDataCell is the main
 * path: it fills the background, reads the row value for the display column, lets icon and colour
 * sub-types draw themselves, and otherwise formats and aligns the value by its type before drawing
 * it with TextRenderer. The fixed-column paint handlers walk only the rows inside the clip
 * rectangle and call DrawFixColDataCell, a reduced text-only version of the same steps. The shared
 * stringFormat field is reset inside each cell method before use.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using HorizontalAlignment = QuanoLix.HorizontalAlignment;

namespace BellaTra
{
	public partial class AlfaGrid : UserControl
	{
		/// <summary>
		/// Draws one cell of the scrolling area; the finally block disposes the cell's font
		/// whenever DisposeFont is set, on every exit path including the early returns.
		/// </summary>
		protected virtual void DrawDataCell(PaintEventArgs e, AlfaDataSetCellInfo aCellInfo, Rectangle aCellRect, AlfaDataSetRow aRow, int iCol)
		{
			try
			{
				// Nothing is painted while the grid is initialising; a zero-width cell is skipped
				// as it cannot show anything.
				if (bInit) return;
				if (aCellRect.Width == 0)
				{
					return;
				}

				// Kept unchanged because aCellRect is shrunk and indented below, while the hot
				// spot must be centred on the full cell.
				Rectangle CopyCellRect = aCellRect;

				SolidBrush LBrush = null;
				// Header-style cells take the first column's background colour, except in selected
				// rows, which keep the cell's own colours so the selection stays visible.
				if (aCellInfo.DrawAsHeader && (!aRow.IsSelected))
				{
					aCellRect.Inflate(-1, -1); aCellRect.Width += 1; aCellRect.Height += 1;
					LBrush = new SolidBrush(ds.Info.Columns[0].BgColor);
					e.Graphics.FillRectangle(LBrush, aCellRect);
					LBrush.Dispose();
				}
				else
				{
					LBrush = new SolidBrush(aCellInfo.BgColor);
					// Text cells are inset by 2 pixels on each side before filling, leaving a
					// visible border; one pixel of height is given back just before the text is
					// drawn.
					if (aCellInfo.SubType == AlfaDataSetColSubType.Text)
					{
						aCellRect.Inflate(-2, -2);
					}
					e.Graphics.FillRectangle(LBrush, aCellRect); LBrush.Dispose();
				}
				AlfaDataSetColInfo LInfo = endColumns[iCol];
				AlfaValue LData = null;
				// better safe than sorry
				if (LInfo.ColIndex < 0 || LInfo.ColIndex >= aRow.Values.Count)
				{
					LData = new AlfaStrValue("Column does not exist: " + LInfo.ShowName);
				}
				else
				{
					LData = aRow[LInfo.ColIndex];
				}

				string LStr = LData.ToTranslatedString();
				// Text padding: 2 pixels off top and bottom, 4 pixels off the left.
				aCellRect.Inflate(0, -2);
				aCellRect.X += 4;
				aCellRect.Width -= 4;
				int tiBaseWidth = aCellRect.Width;
				// The alignment is reset to Near here, so the tree indent does not depend on the
				// previous cell's drawing.
				stringFormat.Alignment = StringAlignment.Near;
				// Tree columns are indented 8 pixels per level; for example a level-2 row at X=10
				// with base width 100 is drawn at X=26 with width 84.
				if (ds.IsTree && stringFormat.Alignment == StringAlignment.Near)
				{
					LInfo = endColumns[iCol];
					if (LInfo.IsTreeColumn)
					{
						aCellRect.X += aRow.Level * 8;
						aCellRect.Width = tiBaseWidth - aRow.Level * 8;
					}
				}
				TextFormatFlags LTextFormatFlags;

				switch (aCellInfo.SubType)
				{
					case AlfaDataSetColSubType.Icon:
					case AlfaDataSetColSubType.TextIcon:
					case AlfaDataSetColSubType.IconText:
						{
							// DrawIconCell returns false when the value carries no icon marker;
							// then control falls through and the value is drawn as plain text.
							bool tbOk = DrawIconCell(e.Graphics, aCellRect, aCellInfo, LStr);
							DrawHotSpotIfAny(e, aCellInfo, CopyCellRect);
							if (tbOk) return;

							break;
						}
					// end of case Icon, TextIcon, IconText

					case AlfaDataSetColSubType.Color:
						{
							// Colour cells never reach the text path: the swatch, edit symbol and
							// hot spot are all they show.
							DrawColorCell(e.Graphics, aCellRect, aCellInfo, LStr);
							DrawColorEditSymbolIfAny(e, aCellInfo, aCellRect);
							DrawHotSpotIfAny(e, aCellInfo, CopyCellRect);

							return;
						}
				}

				// Values with neither a datum nor a translation show the placeholder text, plus
				// the usual combo arrow, colour symbol and hot spot.
				if ((!LData.Defined()) && (!LData.TranslationDefined()))
				{
					DrawPlaceHolder(e, aCellInfo, aCellRect);
					DrawComboBoxIfAny(e, aCellInfo, aCellRect);
					DrawColorEditSymbolIfAny(e, aCellInfo, aCellRect);
					DrawHotSpotIfAny(e, aCellInfo, CopyCellRect);
					return;
				}

				stringFormat.Alignment = StringAlignment.Near;
				stringFormat.LineAlignment = StringAlignment.Near;
				// Alignment starts from Near with no flags; each value type below chooses its own.
				LTextFormatFlags = 0;

				switch (LData.Type)
				{
					case AlfaValueType.Real:
						double LFloat;
						{
							// A column ValueFormat overrides the default "N2"; if formatting
							// throws, the error is logged and the translated string is kept.
							if (LInfo.ValueFormat != "")
							{
								try
								{
									LFloat = ((AlfaRealValue)LData).Datum;
									LStr = LFloat.ToString(LInfo.ValueFormat);
								}
								catch (Exception e2)
								{
									LogHelper.WriteDebug(LogSubjects.Core, e2.Message, e2);
								}
							}
							else
							{
								LFloat = ((AlfaRealValue)LData).Datum;
								LStr = LFloat.ToString("N2");
							}

							// Numbers are right-aligned, but centred when the cell has a lookup
							// Range.
							stringFormat.Alignment = StringAlignment.Far;
							LTextFormatFlags = TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
							if (aCellInfo.Range != null)
							{
								stringFormat.Alignment = StringAlignment.Center;
								LTextFormatFlags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
							}

							break;
						}

					case AlfaValueType.Integer:
						{
							stringFormat.Alignment = StringAlignment.Far;
							LTextFormatFlags = TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
							if (aCellInfo.Range != null)
							{
								stringFormat.Alignment = StringAlignment.Center;
								LTextFormatFlags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
							}

							break;
						}

					case AlfaValueType.DateTime:
					case AlfaValueType.Date:
					case AlfaValueType.Time:
						{
							// Dates use ValueFormat when given, otherwise the translated string;
							// all date and time types are centred.
							if (LInfo.ValueFormat != "")
							{
								DateTime LDate = ((AlfaDateTimeValue)LData).Datum;
								try
								{
									LStr = LDate.ToString(LInfo.ValueFormat);
								}
								catch (Exception e2)
								{
									LogHelper.WriteDebug(LogSubjects.Core, e2.Message, e2);
								}
							}
							stringFormat.Alignment = StringAlignment.Center;
							LTextFormatFlags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;

							break;
						}

					case AlfaValueType.Boolean:
						{
							stringFormat.Alignment = StringAlignment.Center;
							LTextFormatFlags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;

							bool LBool = ((AlfaBoolValue)LData).Datum;
							// With DrawBooleanAsColor a true value fills the cell with the boolean
							// colour and returns at once, skipping the combo arrow and hot spot;
							// otherwise true shows "x" and false shows nothing.
							if (ds.Info.DrawBooleanAsColor && LBool)
							{
								LBrush = new SolidBrush(ds.Info.BooleanColor);
								e.Graphics.FillRectangle(LBrush, aCellRect); LBrush.Dispose();
								return;
							}
							else if (LBool) LStr = "x";
							else LStr = "";

							break;
						}

					case AlfaValueType.Reference:
						{
							AlfaReference LRef = ((AlfaRefValue)LData).Datum;

							// When the cell has a Range with columns, the reference is looked up
							// among its rows and the first column of the matching row is shown; an
							// unmatched reference falls back to its own string form.
							if (aCellInfo != null && aCellInfo.Range != null && aCellInfo.Range.Columns.Count > 0)
							{
								int rowIndex = aCellInfo.Range.Rows.IndexOf(LRef);

								if (rowIndex != -1)
								{
									LStr = aCellInfo.Range[rowIndex].GetString(0, true);
								}
								else
								{
									LStr = LRef.ToString();
								}
							}
							break;
						}
					case AlfaValueType.RefImage:
						{
							AlfaRefImage LRefImg = ((AlfaRefImageValue)LData).Datum;
							LStr = LRefImg.Image;
							// A non-empty image reference with a positive instance id in a Url
							// cell is styled as a link: an underlined copy of the font in blue,
							// marked for disposal in the finally block.
							if (!LRefImg.IsEmpty && LRefImg.Reference.InstanceId > 0 && LRefImg.Image != "" && aCellInfo.SubType == AlfaDataSetColSubType.Url)
							{
								aCellInfo.Font = new Font(aCellInfo.Font, aCellInfo.Font.Style | FontStyle.Underline);
								aCellInfo.DisposeFont = true;
								aCellInfo.FgColor = Color.Blue;
							}
							break;
						}

					default:
						{
							// Other types follow the cell's own alignment; these flags carry no
							// vertical centring, so the text sits at the top of the padded
							// rectangle.
							switch (aCellInfo.Alignment)
							{
								case HorizontalAlignment.Left:
									stringFormat.Alignment = StringAlignment.Near;
									LTextFormatFlags = TextFormatFlags.Left;
									break;

								case HorizontalAlignment.Right:
									stringFormat.Alignment = StringAlignment.Far;
									LTextFormatFlags = TextFormatFlags.Right;
									break;

								case HorizontalAlignment.Center:
									stringFormat.Alignment = StringAlignment.Center;
									LTextFormatFlags = TextFormatFlags.HorizontalCenter;
									break;
							}

							break;
						}
				}

				if (aCellInfo.SubType == AlfaDataSetColSubType.Text)
				{
					aCellRect.Inflate(0, 1);
				}

				// Very long text is cut to 64000 characters plus "..." before being measured and
				// drawn.
				if (LStr.Length > 64000)
				{
					LStr = LStr.Substring(0, 64000) + "...";
				}

				try
				{
					// NoPrefix keeps "&" literal, EndEllipsis trims text that does not fit, and
					// NoPadding keeps the manual 4-pixel inset exact.
					LTextFormatFlags = LTextFormatFlags | TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
					TextRenderer.DrawText(e.Graphics, LStr, aCellInfo.Font, aCellRect, aCellInfo.FgColor, LTextFormatFlags);
				}

				catch (System.Exception e2)
				{
					LogHelper.WriteDebug(LogSubjects.Core, e2.Message, e2);
				}

				DrawComboBoxIfAny(e, aCellInfo, aCellRect);
				DrawHotSpotIfAny(e, aCellInfo, CopyCellRect);
			}
			finally
			{
				if (aCellInfo.Font != null)
				{
					if (aCellInfo.DisposeFont)
						aCellInfo.Font.Dispose();
				}
			}
		}

		/// <summary>
		/// Shows the edit symbol (image 9 of imageList) at the top-right corner of editable colour
		/// cells only.
		/// </summary>
		protected virtual void DrawColorEditSymbolIfAny(PaintEventArgs e, AlfaDataSetCellInfo aCellInfo, Rectangle aCellRect)
		{
			if (aCellInfo.ReadOnly)
				return;

			if (aCellInfo.SubType == AlfaDataSetColSubType.Color)
			{
				Image LPic = imageList.Images[9];
				Rectangle LRec = new Rectangle(
				aCellRect.X + (aCellRect.Width - LPic.Width),
				aCellRect.Y,
				LPic.Width,
				LPic.Height);
				DrawImage(e.Graphics, LRec, LPic, true);
			}
		}

		/// <summary>
		/// Any cell with a non-empty lookup Range gets the drop-down arrow (image 4) at its
		/// top-right corner, drawn at natural size.
		/// </summary>
		protected virtual void DrawComboBoxIfAny(PaintEventArgs e, AlfaDataSetCellInfo aCellInfo, Rectangle aCellRect)
		{
			if (!AlfaDataSet.IsNullOrEmpty(aCellInfo.Range))
			{
				Image LPic = imageList.Images[4];
				Rectangle LRec = new Rectangle(
				aCellRect.X + (aCellRect.Width - LPic.Width),
				aCellRect.Y,
				LPic.Width,
				LPic.Height);
				DrawImage(e.Graphics, LRec, LPic, true);
			}
		}

		/// <summary>
		/// Draws the placeholder in dark grey, vertically centred and inset 6 pixels on both sides;
		/// a missing placeholder draws nothing.
		/// </summary>
		protected virtual void DrawPlaceHolder(PaintEventArgs e, AlfaDataSetCellInfo aCellInfo, Rectangle aCellRect)
		{
			if (String.IsNullOrEmpty(aCellInfo.Placeholder)) return;

			try
			{
				var LNewCellRect = new Rectangle(
				aCellRect.X,
				aCellRect.Y,
				aCellRect.Width,
				aCellRect.Height);
				LNewCellRect.Inflate(-6, 0);

				TextFormatFlags LTextFormatFlags = TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter;
				TextRenderer.DrawText(e.Graphics, aCellInfo.Placeholder, aCellInfo.Font, LNewCellRect, Color.DarkGray, LTextFormatFlags);
			}

			catch (System.Exception e2)
			{
				LogHelper.WriteDebug(LogSubjects.Core, e2.Message, e2);
			}
		}

		/// <summary>
		/// Account, sub-account and person cells get a dotted 12x12 square near the centre; for a
		/// cell at X=100, width 80, height 20 the square starts at X=100+40-6+2=136, Y=top+4.
		/// </summary>
		protected void DrawHotSpotIfAny(PaintEventArgs e, AlfaDataSetCellInfo aCellInfo, Rectangle aCellRect)
		{
			if ((aCellInfo.SubType == AlfaDataSetColSubType.Account) ||
				(aCellInfo.SubType == AlfaDataSetColSubType.SubAccount) ||
				(aCellInfo.SubType == AlfaDataSetColSubType.Person))
			{
				Pen LPen = new Pen(Color.Black);
				LPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
				int tiCenterX = aCellRect.Width / 2;
				int tiCenterY = aCellRect.Height / 2;
				int tiWidth = 12;
				int tiHeight = 12;
				Rectangle LSpot = new Rectangle(aCellRect.X + tiCenterX - tiWidth / 2 + 2, aCellRect.Top + tiCenterY - tiHeight / 2, tiWidth, tiHeight);
				e.Graphics.DrawRectangle(LPen, LSpot);
				LPen.Dispose();
			}
		}

		/// <summary>
		/// Hit test for the drawn hot spot; it uses the same vertical centring as the drawn
		/// square, so it matches for any cell height.
		/// </summary>
		private bool PointInHotSpot(Rectangle aCellRect, Point aPoint)
		{
			int tiCenterX = aCellRect.Width / 2;
			int tiCenterY = aCellRect.Height / 2;
			int tiWidth = 12;
			int tiHeight = 12;
			// Same geometry as DrawHotSpotIfAny; a change to size or offset in one must be made in
			// the other, or clicks will miss the drawn square.
			Rectangle LSpot = new Rectangle(aCellRect.X + tiCenterX - tiWidth / 2 + 2, aCellRect.Top + tiCenterY - tiHeight / 2, tiWidth, tiHeight);
			return LSpot.Contains(aPoint);
		}

		/// <summary>
		/// The cell text is parsed as an HTML colour; a parse failure is logged and leaves
		/// Color.Empty, in which case nothing is drawn.
		/// </summary>
		protected void DrawColorCell(Graphics g, Rectangle aCellRect, AlfaDataSetCellInfo aCellInfo, String aStr)
		{
			Color LColor = Color.Empty;
			try
			{
				LColor = ColorTranslator.FromHtml(aStr);
			}
			catch (Exception e2)
			{
				LogHelper.WriteDebug(LogSubjects.Core, e2.Message, e2);
			}

			if (LColor == Color.Empty)
			{
				return;
			}

			SolidBrush LBrush = new SolidBrush(LColor);
			Rectangle LRect = aCellRect;
			LRect.Inflate(-2, -2);
			RectangleF rect = LRect;
			g.FillRectangle(LBrush, rect); LBrush.Dispose();
		}

		/// <summary>
		/// Lays out button icons left to right in 26-pixel steps, vertically centred by buttonSize;
		/// a "-" caption or an icon that cannot be found leaves an empty 26-pixel gap, and a button
		/// without a picture uses "Edit".
		/// </summary>
		protected void DrawButtonsCell(Graphics g, Rectangle aCellRect, AlfaButtonArray anArray)
		{
			const int tiSpace = 4;

			aCellRect.X += tiSpace;

			// Den Hintergrund außerhalb der Buttons hellweiss einfärben
			var LInflatedCellRect = aCellRect;
			LInflatedCellRect.Inflate(-2, -2);
			var LWhiteSmokeBrush = new SolidBrush(Color.WhiteSmoke);
			g.FillRectangle(LWhiteSmokeBrush, LInflatedCellRect);
			LWhiteSmokeBrush.Dispose();

			var tiLeft = aCellRect.Left + 2;
			var tiTop = aCellRect.Y + (aCellRect.Height - buttonSize) / 2;
			// Only the top-left buttonSize square of each icon image is copied.
			var LSrcRect = new Rectangle(0, 0, buttonSize, buttonSize);
			for (int i = 0; i < anArray.Count; i++)
			{
				var LButton = anArray[i];
				if (LButton.Caption.Equals("-"))
				{
					tiLeft += 26;
					continue;
				}
				var LPic = LButton.Picture;
				if (String.IsNullOrEmpty(LPic)) LPic = "Edit";
				var LIcon = AlfaRunTimeEnv.ModelSource.IconManager.GetIcon(LPic, AlfaIconType.Small);
				if (LIcon == null)
				{
					tiLeft += 26;
					continue;
				}

				var LDestRect = new Rectangle(tiLeft, tiTop, buttonSize, buttonSize);
				g.DrawImage(LIcon.Image, LDestRect, LSrcRect, GraphicsUnit.Pixel);
				tiLeft += 26;
			}
		}

		/// <summary>
		/// Picks the icon name from the cell's Data, or else from the text when it starts with one
		/// of the three markers; the name may then be remapped through the "Picture" view map.
		/// </summary>
		protected bool DrawIconCell(Graphics g, Rectangle aCellRect, AlfaDataSetCellInfo aCellInfo, String aStr)
		{
			const string cstrMarker = "Icon:";
			const string cstrMarker2 = "IconText:";
			const string cstrMarker3 = "TextIcon:";

			String LStr = aCellInfo.Data;

			if (String.IsNullOrEmpty(LStr))
			{
				LStr = aStr;

				var LMarker = cstrMarker;
				// IndexOf must return 0, meaning the marker opens the string; a marker found later
				// in the text does not count.
				var p = LStr.IndexOf(LMarker);
				if (p != 0) { LMarker = cstrMarker2; p = LStr.IndexOf(LMarker); }
				if (p != 0) { LMarker = cstrMarker3; p = LStr.IndexOf(LMarker); }
				if (p != 0) return false;

				LStr = LStr.Substring(LMarker.Length);
			}

			AlfaViewMapEntry LEntry = AlfaRunTimeEnv.ModelSource.Solution.GetViewMapEntry("Picture", LStr);
			if (LEntry != null)
			{
				LStr = LEntry.Target;
			}

			switch (aCellInfo.SubType)
			{
				case AlfaDataSetColSubType.Icon:
				case AlfaDataSetColSubType.TextIcon:
				case AlfaDataSetColSubType.IconText:
					// Returns true for the three icon sub-types even when no icon is found,
					// because DrawCustomIcon simply draws nothing then.
					AlfaIcon LIcon = AlfaRunTimeEnv.ModelSource.IconManager.GetIcon(LStr, AlfaIconType.Small);
					DrawCustomIcon(g, aCellRect, aCellInfo, LIcon, aStr);
					return true;
			}

			return false;
		}

		/// <summary>
		/// Draws the icon, and for TextIcon and IconText also the text, positioned by the cell's
		/// alignment and with the icon vertically centred.
		/// </summary>
		protected void DrawCustomIcon(Graphics graph, Rectangle aCellRect, AlfaDataSetCellInfo aCellInfo, AlfaIcon anIcon, String aStr)
		{
			if (anIcon == null)
			{
				return;
			}
			int tiLeft = aCellRect.Left;
			int tiTop = aCellRect.Top + (aCellRect.Height - anIcon.Image.Size.Height) / 2;
			int textLeft = aCellRect.Left;
			int textTop = aCellRect.Top;
			// A copy is made so the icon's bottom-left pixel colour can be made transparent
			// without changing the shared icon image.
			Bitmap LBitmap = new Bitmap(anIcon.Image);
			Color LColor = LBitmap.GetPixel(0, LBitmap.Height - 1);
			LBitmap.MakeTransparent(LColor);

			if (aCellInfo.SubType == AlfaDataSetColSubType.TextIcon)
			{
				TextFormatFlags flags = 0 | TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix;
				SizeF LSize = TextRenderer.MeasureText(graph, aStr, this.Font);
				var ltWid = (int)LSize.Width;
				switch (aCellInfo.Alignment)
				{
					case HorizontalAlignment.Left:
						textLeft = aCellRect.Left;
						break;

					case HorizontalAlignment.Center:
						// TextIcon puts the text first and the icon 4 pixels after it; centred,
						// the pair is placed by their combined width.
						textLeft = aCellRect.X + (aCellRect.Width - anIcon.Image.Size.Width - ltWid) / 2;
						break;

					case HorizontalAlignment.Right:
						textLeft = aCellRect.Right - anIcon.Image.Size.Width - ltWid - 4;
						break;
				}
				tiLeft = textLeft + ltWid + 4;

				var LRec = new Rectangle(textLeft, textTop, ltWid, aCellRect.Height);
				TextRenderer.DrawText(graph, aStr, this.Font, LRec, aCellInfo.FgColor, flags);

				LRec = new Rectangle(tiLeft, tiTop, anIcon.Image.Width + 1, anIcon.Image.Height + 1);
				DrawImage(graph, LRec, LBitmap, true);
			}
			if (aCellInfo.SubType == AlfaDataSetColSubType.Icon)
			{
				switch (aCellInfo.Alignment)
				{
					case HorizontalAlignment.Left:
						tiLeft = aCellRect.Left;
						break;

					case HorizontalAlignment.Center:
						tiLeft = aCellRect.X + (aCellRect.Width - anIcon.Image.Size.Width) / 2;
						break;

					case HorizontalAlignment.Right:
						tiLeft = aCellRect.Right - anIcon.Image.Size.Width - 1;
						break;
				}
				var LRec = new Rectangle(tiLeft, tiTop, anIcon.Image.Width + 1, anIcon.Image.Height + 1);
				DrawImage(graph, LRec, LBitmap, true);
			}
			if (aCellInfo.SubType == AlfaDataSetColSubType.IconText)
			{
				TextFormatFlags flags = 0 | TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix;
				SizeF LSize = TextRenderer.MeasureText(graph, aStr, this.Font);
				int ltWid = (int)LSize.Width;
				switch (aCellInfo.Alignment)
				{
					case HorizontalAlignment.Left:
						tiLeft = aCellRect.Left;
						break;

					case HorizontalAlignment.Center:
						// IconText puts the icon first and the text 4 pixels after it; for cell
						// X=0 width 100, icon 16 and text 40, the icon starts at 22 and the text
						// at 42.
						tiLeft = aCellRect.X + (aCellRect.Width - anIcon.Image.Size.Width - ltWid) / 2;
						break;

					case HorizontalAlignment.Right:
						tiLeft = aCellRect.Right - anIcon.Image.Size.Width - ltWid - 4;
						break;
				}

				textLeft = tiLeft + LBitmap.Width + 4;
				var LRect = new Rectangle(textLeft, textTop, ltWid, aCellRect.Height);
				TextRenderer.DrawText(graph, aStr, this.Font, LRect, aCellInfo.FgColor, flags);
				LRect = new Rectangle(tiLeft, tiTop, anIcon.Image.Width + 1, anIcon.Image.Height + 1);
				DrawImage(graph, LRect, LBitmap, true);

			}

			LBitmap.Dispose();
		}

		/// <summary>
		/// Draws an image at natural size against the right edge, vertically centred, after
		/// trimming one pixel off the width and height.
		/// </summary>
		protected virtual void DrawImageRight(Graphics graph, Rectangle aCellRect, Image anImage)
		{
			aCellRect.Width -= 1;
			aCellRect.Height -= 1;

			RectangleF LSrc = new RectangleF(0, 0, anImage.Width, anImage.Height);
			RectangleF LDest = new RectangleF(aCellRect.Right - anImage.Width, aCellRect.Top + (aCellRect.Height - anImage.Height) / 2, anImage.Width, anImage.Height);
			graph.DrawImage(anImage, LDest, LSrc, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// With bKeepSize the image keeps its size and is clipped to the cell; otherwise it is
		/// scaled to fit, keeping its aspect ratio.
		/// </summary>
		protected virtual void DrawImage(Graphics graph, Rectangle aCellRect, Image anImage, bool bKeepSize)
		{
			aCellRect.Width -= 1;
			aCellRect.Height -= 1;

			RectangleF LSrc, LDest;

			if (bKeepSize)
			{
				LSrc = new RectangleF(0, 0, Math.Min(anImage.Width, aCellRect.Width), Math.Min(anImage.Height, aCellRect.Height));
				LDest = new RectangleF(aCellRect.Left, aCellRect.Top, LSrc.Width, LSrc.Height);
			}
			else
			{
				LSrc = new RectangleF(0, 0, anImage.Width, anImage.Height);
				float tfrac = (float)anImage.Width / (float)anImage.Height;
				float tfrac2 = (float)aCellRect.Width / (float)aCellRect.Height;
				// For example, a 32x16 image (ratio 2) in a 40x10 rectangle (ratio 4) is limited
				// by height and drawn 20x10.
				if (tfrac < tfrac2)
				{
					LDest = new RectangleF(aCellRect.Left, aCellRect.Top, aCellRect.Height * tfrac, aCellRect.Height);
				}
				else
				{
					LDest = new RectangleF(aCellRect.Left, aCellRect.Top, aCellRect.Width, aCellRect.Width / tfrac);
				}
			}
			graph.DrawImage(anImage, LDest, LSrc, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// The focus frame is a dotted rectangle in the scheme's foreground colour, inset by one
		/// pixel.
		/// </summary>
		private void DrawFocusCell(PaintEventArgs e, Rectangle aCellRect)
		{
			Pen LPen = new Pen(AlfaGuiScheme.CurrentScheme.DSForeColor);
			LPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			aCellRect.Inflate(-1, -1);
			e.Graphics.DrawRectangle(LPen, aCellRect);
			LPen.Dispose();
		}

		/////////////////////////////////////// Columns fixed ////////////////////////////////////

		private void OnPaintFixColHeader(object sender, PaintEventArgs e)
		{
			if (bInit) return;

			if (ds == null)	return;

			int tiLeft = 0, tiTop = 0;

			// Several fixed columns can share one top-level parent header; each parent is
			// collected once so it is painted once, in order of first appearance.
			AlfaObjectArray LArray = new AlfaObjectArray();

			for (int ti = 0; ti < FixedColCount; ti++)
			{
				AlfaDataSetColInfo LColInfo = endColumns[ti].GetTopParent();
				if (LArray.IndexOfObject(LColInfo) == -1)
				{
					LArray.Add(LColInfo);
				}
			}

			for (int ti = 0; ti < LArray.Count; ti++)
			{
				AlfaDataSetColInfo LColInfo = (AlfaDataSetColInfo)LArray[ti];

				PaintDataHeader(e, LColInfo, tiLeft, tiTop, 0);
				// The next header starts after the parent's full width, which can span several
				// fixed columns.
				tiLeft += LColInfo.Rectangle.Width;
			}
		}

		private void OnPaintFixColData(object sender, PaintEventArgs e)
		{
			if (bInit) return;

			int tiFixCols = this.FixedColCount;

			// Only rows that meet the clip rectangle are painted; GetStartRow returns -1 when none
			// do.
			if (this.RowCount == 0 || tiFixCols == 0) return;

			int firstRow = GetStartRow(e.ClipRectangle.Top);
			if (firstRow == -1) return;
			int lastRow = GetEndRow(firstRow, e.ClipRectangle.Bottom);

			int firstTop = GetRowOffset(firstRow);
			int lastBottom = GetRowOffset(lastRow) + GetRowHeight(lastRow);

			int tiLeft = 0;
			int tiRight = this.dataPanel1.Width;

			// The logical rectangle holds the first column and row plus the last index offsets,
			// not counts; DrawGrid runs after all cells so its lines are drawn over the cell
			// fills.
			Rectangle GridLogRect = new Rectangle(0, firstRow, tiFixCols - 1, lastRow - firstRow);
			Rectangle GridPhysRect = new Rectangle(tiLeft, firstTop, tiRight - tiLeft, lastBottom - firstTop);

			int tiTop = firstTop;

			for (int iRow = firstRow; iRow <= lastRow; iRow++)
			{
				int tiHeight = GetRowHeight(iRow);
				tiLeft = 0;
				for (int iCol1 = 0; iCol1 < tiFixCols; iCol1++)
				{
					int tiWidth = GetColWidth(iCol1);

					Rectangle LCell = new Rectangle(tiLeft, tiTop, tiWidth, tiHeight);
					AlfaDataSetCellInfo tiCellInfo = GetCellInfo(iRow, iCol1);
					DrawFixColDataCell(e, tiCellInfo, LCell, iRow, iCol1);
					// The focus frame is drawn right after its cell so it lies on top of that
					// cell's background.
					if ((iRow == focusCell.Y) && (iCol1 == focusCell.X))
					{
						DrawFocusCell(e, LCell);
					}
					tiLeft += tiWidth;
				}
				tiTop += tiHeight;
			}

			DrawGrid(e, GridLogRect, GridPhysRect);
		}

		/// <summary>
		/// A text-only version of DrawDataCell for the fixed columns: no icons, placeholders, type
		/// formatting or font disposal.
		/// </summary>
		protected virtual void DrawFixColDataCell(PaintEventArgs e, AlfaDataSetCellInfo aCellInfo, Rectangle aCellRect, int iRow, int iCol)
		{
			if (bInit) return;

			SolidBrush LBrush = null;
			// Header-style cells get white lines on the left and top edges to give a raised look;
			// selected rows keep normal colours.
			if (aCellInfo.DrawAsHeader && (!ds[iRow].IsSelected))
			{
				aCellRect.Inflate(-1, -1); aCellRect.Width += 1; aCellRect.Height += 1;
				LBrush = new SolidBrush(ds.Info.Columns[0].BgColor);
				e.Graphics.FillRectangle(LBrush, aCellRect);
				LBrush.Dispose();
				Pen LPen = new Pen(Color.White);
				e.Graphics.DrawLine(LPen, aCellRect.Left, aCellRect.Bottom - 1, aCellRect.Left, aCellRect.Top);
				e.Graphics.DrawLine(LPen, aCellRect.Left, aCellRect.Top, aCellRect.Right - 1, aCellRect.Top);
				LPen.Dispose();
			}
			else
			{
				LBrush = new SolidBrush(aCellInfo.BgColor);
				e.Graphics.FillRectangle(LBrush, aCellRect);
				LBrush.Dispose();
			}
			AlfaDataSetColInfo LInfo = endColumns[iCol];
			AlfaValue LData = null;
			// better safe than sorry
			if (LInfo.ColIndex < 0 || LInfo.ColIndex >= ds[iRow].Values.Count)
			{
				LData = new AlfaStrValue("Column does not exist: " + LInfo.ShowName);
			}
			else
			{
				LData = ds[iRow][LInfo.ColIndex];
			}
			// An undefined value leaves only the background.
			if ((!LData.Defined()) && (!LData.TranslationDefined()))
			{
				return;
			}

			string LStr = LData.ToTranslatedString();
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Near;

			aCellRect.Inflate(0, -2);
			aCellRect.X += 4;
			aCellRect.Width -= 4;
			int tiBaseWidth = aCellRect.Width;
			// Tree columns are indented by 8 pixels per row level, as in DrawDataCell.
			if (ds.IsTree && (stringFormat.Alignment == StringAlignment.Near))
			{
				if (LInfo.IsTreeColumn)
				{
					aCellRect.X += ds[iRow].Level * 8;
					aCellRect.Width = tiBaseWidth - (ds[iRow].Level * 8);
				}
			}

			TextFormatFlags LTextFormatFlags = TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
			TextRenderer.DrawText(e.Graphics, LStr, aCellInfo.Font, aCellRect, aCellInfo.FgColor, LTextFormatFlags);
		}
	}
}
