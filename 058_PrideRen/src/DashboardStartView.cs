/*
 * Supplies the start dashboard diagram for the current person. OnGetPresentationData finds
 * BookmarkDiagram objects whose UseForStart contains that person. Exactly one match is loaded as a
 * static diagram. Any other count goes to CreateStartDiagram, which lays out one item per match or
 * shows a message node when there are none. The diagram is then rescanned; on error its message is
 * copied to the presentation object and it is disposed. IsBookmarkDiagramReference tests whether a
 * reference's class is BookmarkDiagram.
 */
using System;
using System.Drawing;
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
	[AlfaClass("ViewHandler")]
	public class DashboardStartView : AlfaExecutable
	{
		public static string ViewName = "DashboardStartView_4F02E07745F045B8AFD5F0CDBBE7D335";
		public const string DiagramClassName = "BookmarkDiagram";

		public DashboardStartView() : base() { }

		// Methods:

		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetPresentationData(AlfaPresentationDiagram anObject)
		{
			try
			{
				// Cleared first so an early return, error or exception leaves no diagram attached.
				anObject.Diagram = null;

				AlfaReference personRef = PersonManager.GetCurrentPerson(this.Cntx);

				if (personRef.IsEmpty)
					return;

				AlfaSql aSql = new AlfaSql(DiagramClassName, "NAME", "NAME");

				aSql.Where = "UseForStart Contains " + personRef.ToSqlString();
				AlfaDataSet ds = this.Cntx.GetDataSet(aSql);

				AlfaDiagram aDiagram = null;

				// A null data set falls to the else branch, and CreateStartDiagram treats null
				// like empty.
				if (ds is { Count: 1 })
					aDiagram = anObject.LoadStaticDiagram(ds[0].Reference);
				else
					aDiagram = this.CreateStartDiagram(anObject, ds);

				if (aDiagram != null)
				{
					aDiagram.Dirty = true;
					aDiagram.Rescan();

					if (aDiagram.ErrorState.IsError)
					{
						anObject.ErrorState.SetError(aDiagram.ErrorState.Message);
						aDiagram.Dispose();
					}
					else
						anObject.Diagram = aDiagram;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		private AlfaDiagram CreateStartDiagram(AlfaPresentationDiagram anObject, AlfaDataSet ds)
		{
			AlfaDiagram aDiagram = anObject.CreateDiagram();

			string ot = "BookmarkItems:Dashboard";
			Size size = new Size(150, 100);
			Size leftTopPos = new Size(10, 10);
			Size stepXY = new Size(10, 10);
			Size szItem = new Size(40, 20);

			if (! AlfaDataSet.IsNullOrEmpty(ds))
			{
				AlfaDPoint pos = new AlfaDPoint(leftTopPos.Width, leftTopPos.Height);

				for (int i = 0 ; i < ds.Count ; ++i)
				{
					AlfaReference aRef = ds[i].Reference;
					string name = ds.GetString(i, "NAME");

					AlfaDRect rect = new AlfaDRect(pos, new AlfaDSize(szItem));

					AlfaDiagramUserItem item = aDiagram.CreateUserItem(aRef, ot, rect, false, -1);

					// Each item advances x by 50: items sit at x 10, 60 and 110; x then becomes
					// 160 > 150 and the row wraps to y 40, giving three items per row.
					pos.X = pos.X + stepXY.Width + szItem.Width;

					if (pos.X > size.Width)
					{
						pos.X = leftTopPos.Width;
						pos.Y = pos.Y + stepXY.Height + szItem.Height;

						// Rows start at y 10, 40, 70 and 100; at y 100 the check gives 130 > 100,
						// so the height grows to 130, even if no item follows.
						if (pos.Y + szItem.Height + leftTopPos.Height > size.Height)
						{
							size.Height = (int)(pos.Y + szItem.Height + leftTopPos.Height);
						}
					}
				}
			}
			else
			{
				// With the default 150 by 100 size this gives a 130 by 80 rectangle inset 10 on
				// each side.
				AlfaDRect rect = new AlfaDRect(leftTopPos.Width, leftTopPos.Height, size.Width - leftTopPos.Width * 2, size.Height - leftTopPos.Height * 2);
				AlfaDiagramNode node = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", rect);
				node.BackColor = Color.Transparent;
				node.PenAttr.Color = Color.Transparent;
				node.TextAttr.Bold = true;
				node.TextAttr.Name = "Arial";
				node.TextAttr.Size = 10;
				node.TextAttr.HorAlign = HorAlignment.Left;
				node.TextAttr.Color = Color.FromArgb(85, 85, 85);
				node.Text = Tr.Translate("A dashboard must be defined in order to use the Mobile Portfolio Manager.");
			}

			// Width stays 150; only the height may have grown during the layout.
			aDiagram.CustomFormatSize = size;
			aDiagram.Landscape = false;
			aDiagram.SetFormat(AlfaDiagramFormat.CustomFormatName);

			return aDiagram;
		}

		public static bool	IsBookmarkDiagramReference(AlfaModelSource ms, AlfaReference aRef)
		{
			bool	retval = false;

			if (!AlfaReference.IsNullOrEmpty(aRef))
			{
				// An unknown class id yields a null name, which compares unequal, so the result is
				// false.
				retval = ms.FindClassById(aRef.ClassId)?.Name == DiagramClassName;
			}

			return retval;
		}
	}
}
