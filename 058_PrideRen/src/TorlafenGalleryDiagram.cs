using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using Tuple = System.Tuple;

namespace PrideRen

{
	public class AlfaGalleryDiagram : AlfaPresentationDataSet, IWebExportAware
	{
		private GalleryDiagramDef diagramDef = new GalleryDiagramDef();

		public GalleryDiagramDef DiagramDef
		{
			get  {  return diagramDef; }
			set  {  diagramDef= value; }
		}

		public AlfaGalleryDiagram(AlfaView aView, AlfaControl aControl)
					: base(aView, aControl)
		{
		}

		public override IWebExportAware GetWebExportSettings()
		{
			return this;
		}

		Func<Size> IWebExportAware.PreferredSize
			=> null;

		public override bool GetObjectData()
		{
			return base.GetObjectData();
		}

		protected override AlfaStrArray GetExportFormatTypes()
		{
			AlfaStrArray types = AlfaImage.GetExportImageTypes();
			types.Add(Tr.Translate("PPTX") + "|.pptx");
			types.Add(Tr.Translate("PDF") + "|.pdf");
			return types;
		}

		public override void PreprocessNavigationEvent(AlfaActionInfo anInfo)
		{
			// A non-empty view column on the clicked row turns the navigation into opening that
			// view; otherwise the base handling applies.
			if (!AlfaDataSet.IsNullOrEmpty(dataSet))
			{
				int nIndex = dataSet.Rows.IndexOf(anInfo.Reference);
				if (nIndex != -1)
				{
					string strColumn = diagramDef.GetColumnName("A_VIEW");
					if (dataSet.GetColIndex(strColumn) != -1)
					{
						string sView = dataSet.GetString(nIndex, strColumn);
						if (!string.IsNullOrEmpty(sView))
						{
							anInfo.View = sView;
							anInfo.SetOperation(ButtonOperation.View);
							return;
						}
					}
				}
			}

			base.PreprocessNavigationEvent(anInfo);
		}



		protected override void AddDefaultDataSetLegend(AlfaDataSet ds)
		{
			base.AddDefaultDataSetLegend(ds);

			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{
				// The table is keyed by the translated legend text, so only the first row for each text
				// sets the colours, later duplicates are skipped, and the order of the groups is
				// not defined.
				Hashtable objHash = new Hashtable();

				string strColumn = "";
				for (int i = 0; i < ds.Count; i++)
				{
					strColumn = diagramDef.GetColumnName("A_LEGEND");
					if (ds.GetColIndex(strColumn) != -1)
					{
						string strLegend = ds.GetString(i, strColumn);
						if (!string.IsNullOrEmpty(strLegend) && !objHash.ContainsKey(Tr.TranslateMM(strLegend)))
						{
                            // The duplicate check uses the translated text, so two raw texts that
                            // translate to the same text share one key, and the first one wins.
                            strLegend = Tr.TranslateMM(strLegend);

                            string strClass = "";
							AlfaClass c = ms.FindClassById(ds[i].Reference.ClassId);
							if (c != null)
							{
								strClass = c.Name;
								strColumn = diagramDef.GetColumnName("STEREOTYPE");
								if (ds.GetColIndex(strColumn) != -1)
								{
									string strStereotype = ds.GetString(i, strColumn);
									if (!string.IsNullOrEmpty(strStereotype))
										strClass += ":" + strStereotype;
								}
							}

							string strbackColor = ColorTranslator.ToHtml(diagramDef.NodeBackColor);
							// A transparent default colour defers to the class colour, with a
							// stereotype as "Class:Stereotype"; explicit row columns then override
							// both.
							if (diagramDef.NodeBackColor == Color.Transparent && strClass != "")
								strbackColor = ColorTranslator.ToHtml(ms.Solution.GetClassBackgroundColor(strClass));

							string strforeColor = ColorTranslator.ToHtml(diagramDef.NodeTextColor);
							if (diagramDef.NodeTextColor == Color.Transparent && strClass != "")
								strforeColor = ColorTranslator.ToHtml(ms.Solution.GetClassForegroundColor(strClass));

							string strborderColor = ColorTranslator.ToHtml(diagramDef.NodeBorderColor);
							strColumn = diagramDef.GetColumnName("A_BACKCOLOR");
							if (ds.GetColIndex(strColumn) != -1)
							{
								string strColor = ds.GetString(i, strColumn);
								if (!string.IsNullOrEmpty(strColor))
									strbackColor = strColor;
							}
							strColumn = diagramDef.GetColumnName("A_BORDERCOLOR");
							if (ds.GetColIndex(strColumn) != -1)
							{
								string strColor = ds.GetString(i, strColumn);
								if (!string.IsNullOrEmpty(strColor))
									strborderColor = strColor;
							}

							strColumn = diagramDef.GetColumnName("A_FORECOLOR");
							if (ds.GetColIndex(strColumn) != -1)
							{
								string strColor = ds.GetString(i, strColumn);
								if (!string.IsNullOrEmpty(strColor))
									strforeColor = strColor;
							}

							// The three colours are joined with ':' and split again below. A row
							// colour string that contains ':' gives more than three parts and is
							// dropped by the Count == 3 check.
							objHash[strLegend] = strbackColor + ":" + strforeColor + ":" + strborderColor;
						}
					}
				}

				if (objHash.Count > 0)
				{
					if (legend == null)
						CreateLegend();

					AlfaPOLegendGroup group = legend.CreateGroup();
					group.Text = Tr.Translate("Objects");

					IDictionaryEnumerator enumerator = objHash.GetEnumerator();
					while (enumerator.MoveNext())
					{
						string strLegend = enumerator.Key as string;
						AlfaStrArray strings = new AlfaStrArray(enumerator.Value as string, ':');
						if (strings.Count == 3)
						{
							Color backColor = ColorTranslator.FromHtml(strings[0]);
							Color foreColor = ColorTranslator.FromHtml(strings[1]);
							Color borderColor = ColorTranslator.FromHtml(strings[2]);

							AlfaPOLegendItem rectangle = group.CreateRectangle(strLegend,
								backColor, borderColor);
							rectangle.CaptionForeColor = foreColor;
						}
					}
				}
			}
		}

		/*
		 * Returns an array of names of PNG image files
		 * for printing.
		 * 
		 * The full content of the image is splitted into
		 * parts of printable size are stored in image files in the
		 * given directory. The strings representing their holder file names
		 * are returned in th result array
		 */
		public override AlfaStrArray GetDataForWebPrint(SizeF aSize, int aResolution
			, float aScaling, string aDirectory)
		{
			// Pixel width of the page
			int pageWidth = (int)(aSize.Width * (aResolution / 25.4) * (100.0 / aScaling));
			// Pixel height of the page
			int pageHeight = (int)(aSize.Height * (aResolution / 25.4) * (100.0 / aScaling));

			// Get foundation of random image file names
			string sImageFileNameBase = AlfaGuid.New() + "_";

			// return value: array of image file names (but not full paths: only the names)
			AlfaStrArray imageNames = new AlfaStrArray();

			// Splits the full content into areas of page size
			IEnumerable<Tuple<Rectangle, int>> SplitIntoPageAreas(Size aFullWebContentSize)
			{
				// Size of full image
				int webWidth = aFullWebContentSize.Width;
				int webHeight = aFullWebContentSize.Height;

				// Pages are cut row by row, left to right. The last page in a row or column is
				// clipped to the remaining content, and imageCount numbers the pages in that
				// order.
				int currentOffsetTop = 0;
				int currentOffsetLeft = 0;
				int imageCount = 0;
				while (currentOffsetTop < webHeight)
				{
					int currentPageHeight = Math.Min(Math.Min(webHeight, pageHeight),
						webHeight - currentOffsetTop);

					// An offset that reaches the full content width or height ends the loop, so
					// zero-sized content yields no pages. A page width or height of zero would
					// never advance the offsets.
					while (currentOffsetLeft < webWidth)
					{
						int currentPageWidth = Math.Min(Math.Min(webWidth, pageWidth),
							webWidth - currentOffsetLeft);
						yield return Tuple.Create<Rectangle, int> (
							new Rectangle(currentOffsetLeft, currentOffsetTop,
								currentPageWidth, currentPageHeight),
							imageCount);

						currentOffsetLeft += pageWidth;
						++imageCount;
					}

					currentOffsetLeft = 0;
					currentOffsetTop += pageHeight;
				}
			}

			// Enumerate images after splitting them if needed
			foreach (var imageData in AlfaPublicationGenerator.EssentialObjects
				   .GetPresentationObjectImages(this, SplitIntoPageAreas)
				   .Where(anImageData => anImageData.Item3 != null))
			{
				// The invariant culture keeps the page number free of locale-specific digits in
				// the file names.
				string fileName = sImageFileNameBase + imageData.Item2.ToString(
					CultureInfo.InvariantCulture) + ".PNG";

				// If the images is smaller than then page, fill it into a new whote image
				Image inputImage = ((Func<Image, Image>)(aWebImage =>
				{
					// A piece smaller than a page in either direction is drawn at the top left of
					// a white bitmap of full page size, so every file has the page dimensions.
					if (aWebImage.Width >= pageWidth && aWebImage.Height >= pageHeight)
					{
						return aWebImage;
					}

					// Otherwise create a new image whose background
					// is printablte white one and place the real image
					// into it
					var result = new Bitmap(pageWidth, pageHeight);
					using (Graphics gr = Graphics.FromImage(result))
					{
						gr.Clear(Color.White);
						gr.DrawImage(aWebImage, new Point(0, 0));
					}

					return result;
				}))(imageData.Item3) ;

				// Store this image into the given file
				inputImage.Save(Path.Combine(aDirectory, fileName), 
					ImageFormat.Png);
				if (!ReferenceEquals(inputImage, imageData.Item3))
					inputImage.Dispose();
				imageData.Item3.Dispose();

				// Add this file TO THE RESULTS
				imageNames.Add(fileName);
			}

			// Return the results
			return imageNames;
		}
	}
}
