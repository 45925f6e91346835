using System.Drawing;

namespace BellaTra.Properties
{
	/// <summary>
	/// The pictures of this part's dialogs. The part's resource file is not in the repository, so
	/// the state lights are drawn here: green (on) and red (off) dots on the magenta that the
	/// toolbar buttons treat as transparent. The login dialog's banner picture is not drawn: the
	/// dialog shows no banner.
	/// </summary>
	internal static class Resources
	{
		internal static Bitmap login_dialog
		{
			get { return null; }
		}

		internal static Bitmap green
		{
			get { return CreateLight(Color.LimeGreen); }
		}

		internal static Bitmap red
		{
			get { return CreateLight(Color.Red); }
		}

		private static Bitmap CreateLight(Color aColor)
		{
			Bitmap bitmap = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.Magenta);
				using (Brush brush = new SolidBrush(aColor))
				{
					g.FillEllipse(brush, 3, 3, 10, 10);
				}
			}
			return bitmap;
		}
	}
}
