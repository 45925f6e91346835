using System.Drawing;

namespace AlfaDesign.Properties
{
	/// <summary>
	/// The menu pictures of the repository changes dialog. The part's resource file is not in the
	/// repository, so they are drawn here as plain 24x24 glyphs (the size of that menu's images):
	/// a gear (workspace), a magnifier (find changes), a pencil (edit), a padlock (locks) and two
	/// crossing arrows (conflicts), on a transparent ground.
	/// </summary>
	internal static class Resources
	{
		internal static Bitmap Git_SelectConfigurationWorkspaces
		{
			get
			{
				return Draw(g =>
				{
					g.DrawEllipse(Pens.DimGray, 6, 6, 12, 12);
					g.FillEllipse(Brushes.DimGray, 10, 10, 4, 4);
					g.DrawLine(Pens.DimGray, 12, 2, 12, 5);
					g.DrawLine(Pens.DimGray, 12, 19, 12, 22);
					g.DrawLine(Pens.DimGray, 2, 12, 5, 12);
					g.DrawLine(Pens.DimGray, 19, 12, 22, 12);
				});
			}
		}

		internal static Bitmap Git_FindChanges
		{
			get
			{
				return Draw(g =>
				{
					using (Pen pen = new Pen(Color.SteelBlue, 2))
					{
						g.DrawEllipse(pen, 3, 3, 12, 12);
						g.DrawLine(pen, 14, 14, 21, 21);
					}
				});
			}
		}

		internal static Bitmap edit
		{
			get
			{
				return Draw(g =>
				{
					using (Pen pen = new Pen(Color.DarkOrange, 3))
					{
						g.DrawLine(pen, 5, 19, 18, 6);
					}
					g.DrawLine(Pens.Black, 3, 21, 5, 19);
				});
			}
		}

		internal static Bitmap GitHub_Locks
		{
			get
			{
				return Draw(g =>
				{
					using (Pen pen = new Pen(Color.DimGray, 2))
					{
						g.DrawArc(pen, 7, 3, 10, 10, 180, 180);
					}
					g.FillRectangle(Brushes.Goldenrod, 5, 10, 14, 11);
				});
			}
		}

		internal static Bitmap GitHub_Conflict
		{
			get
			{
				return Draw(g =>
				{
					using (Pen pen = new Pen(Color.Firebrick, 2))
					{
						g.DrawLine(pen, 4, 4, 20, 20);
						g.DrawLine(pen, 20, 4, 4, 20);
					}
				});
			}
		}

		private static Bitmap Draw(System.Action<Graphics> aPaint)
		{
			Bitmap bitmap = new Bitmap(24, 24);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.Transparent);
				aPaint(g);
			}
			return bitmap;
		}
	}
}
