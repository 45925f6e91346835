/*
 * Wraps an image that is appended to a DocIO paragraph and sized there. Each constructor loads or
 * clones the image and records its pixel size, which Size can override. InsertItem appends the
 * image and then calls ApplyPropertiesToObject. That method shrinks the picture to a narrower
 * table cell while keeping its aspect ratio; otherwise it applies the stored size. Dispose
 * releases the image and deletes the temporary file when it exists.
 */
using System.Drawing;
using System;

using QuanoLix;
using System.IO;
using Syncfusion.DocIO.DLS;

namespace AlfaCore.AlfaBinaryExport
{
	public class PictureInfo : RenderableInfoBase, ICloneable, IDisposable
	{
		private Image image;
		private bool bEnsureTransparency;
		private SizeF imgSize = SizeF.Empty;
		private SizeF layoutSize = SizeF.Empty;
		private PictureLayoutMode layoutMode = PictureLayoutMode.ShrinkOnOverflow;
		private AlfaPadding padding = new AlfaPadding(0);
		private bool bDisposed;
		private string tmpFileName = string.Empty;
		private bool bInsertParagraphAfter = true;

		private PictureInfo()
		{
		}
		public PictureInfo(string aFileName)
		{
			image = Image.FromFile(aFileName);
			imgSize = image.Size;
		}
		public PictureInfo(byte[] aBitmapBytes)
		{
			// The stream stays open for the lifetime of the image, as GDI+ requires.
			MemoryStream sPic = new MemoryStream(aBitmapBytes);
			image = Image.FromStream(sPic);
			imgSize = image.Size;
		}
		public PictureInfo(Image anImg)
		{
			// Clones the image, so the caller may dispose its own image independently of this one.
			image = (Image)anImg.Clone();
			imgSize = image.Size;
		}
		public SizeF Size
		{
			get { return imgSize; }
			set { imgSize = value; }
		}
		public bool EnsureTransparency
		{
			get { return bEnsureTransparency; }
			set { bEnsureTransparency = value; }
		}
		public SizeF LayoutSize
		{
			get { return layoutSize; }
			set { layoutSize = value; }
		}
		public PictureLayoutMode LayoutMode
		{
			get { return layoutMode; }
			set { layoutMode = value; }
		}
		public AlfaPadding Padding
		{
			get { return padding; }
			set { padding = value; }
		}

		internal override void InsertItem(IWParagraph aPar)
		{
			IWPicture pic = aPar.AppendPicture(image);
			// Must run after the append, because the sizing reads the picture's owner paragraph
			// and cell.
			ApplyPropertiesToObject(pic);
		}
		public bool InsertParagraphAfter
		{
			get { return bInsertParagraphAfter; }
			set { bInsertParagraphAfter = value; }
		}
		internal override void ApplyPropertiesToObject(object anObj)
		{
			if( !(anObj is IWPicture) )
				throw new AlfaCoreException(Tr.Translate("Type mismatch: Picture expected"));
			IWPicture pic = (IWPicture)anObj;
			if( pic.OwnerParagraph != null && pic.OwnerParagraph.Owner is WTableCell )
			{
				WTableCell cell = (WTableCell)pic.OwnerParagraph.Owner;
				// Example: a 400 x 200 image in a 300-wide cell gives an aspect ratio of 2 and a
				// scale of 0.75, so the picture becomes 300 x 150. A cell width of 0 skips the
				// scaling.
				if( cell.Width != 0 && this.imgSize.Width > cell.Width )
				{
					float picAspectRatio = this.imgSize.Width * 1f / (this.imgSize.Height * 1f);
					float cellToPicRatio = (cell.Width * 1f / (this.imgSize.Width * 1f));
					pic.Width = this.imgSize.Width * cellToPicRatio;
					pic.Height = pic.Width / picAspectRatio;
				}
				else
				{
					// An empty size leaves the dimensions that DocIO gave the appended picture.
					if( !this.imgSize.IsEmpty )
					{
						pic.Height = this.imgSize.Height;
						pic.Width = this.imgSize.Width;
					}
				}
			}
			else
			{
				if( !this.imgSize.IsEmpty )
				{
					pic.Height = this.imgSize.Height;
					pic.Width = this.imgSize.Width;
				}
			}
		}
		public void Dispose()
		{
			// Repeated calls return early once the flag is set.
			if( bDisposed )
				return;
			bDisposed = true;
			if( File.Exists(tmpFileName) )
				File.Delete(tmpFileName);
			if( image != null )
				image.Dispose();
			image = null;
		}

		internal Image Image
		{
			get { return image; }
		}

		public object Clone()
		{
			// The copy gets its own cloned image plus the layout mode, layout size and temporary
			// file name.
			return new PictureInfo(image)
			{layoutMode = this.layoutMode, layoutSize = this.layoutSize, tmpFileName = this.tmpFileName};
		}

		/// <summary>
		/// True for the Empty instance, which never gets an image.
		/// </summary>
		public bool IsEmpty()
		{
			return imgSize.IsEmpty || image == null;
		}

		public static PictureInfo Empty
		{
			get { return new PictureInfo(); }
		}
	}
}
