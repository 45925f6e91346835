/*
 * Builds the start-page diagram for the current person. It queries the bookmark diagrams whose
 * UseForStart relation contains that person. A single match is loaded as a static diagram. Zero or
 * several matches produce a generated diagram, with one clickable dashboard cell per diagram, or a
 * notice text when there are none. The chosen diagram is marked dirty and rescanned, and it is
 * handed to the presentation object only when the rescan reports no error.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Drawing;
using System;
namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class BMK_DGRM_Start_ViewHandler : AlfaExecutable
    {
        public BMK_DGRM_Start_ViewHandler()
        {
        }
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDiagram anObject)
        {
            try
            {
                // The diagram is cleared first, so an early return or a failure leaves no diagram
                // shown.
                anObject.Diagram = null;
                AlfaReference currentPerson = PersonManager.GetCurrentPerson(Cntx);
                // Without a current person nothing is queried and the diagram stays null.
                if (currentPerson.IsEmpty)
                    return;

                // Get diagrams designated as user start page for current user...
                AlfaSql sql = new AlfaSql("BookmarkDiagram", "NAME", "NAME");
                sql.Where = "UseForStart Contains " +
                currentPerson.ToSqlString();
                AlfaDataSet ds = Cntx.GetDataSet(sql);

                AlfaDiagram dgrm = null;
                // Several matches go to the generated layout, as do an empty or null result.
                if (ds != null && ds.Count == 1)
                    dgrm = anObject.LoadStaticDiagram(ds[0].Reference);
                else
                    dgrm = CreateStartDiagram(anObject, ds);
                if (dgrm != null)
                {
                    dgrm.Dirty = true;
                    dgrm.Rescan();   // Always rescan after loading a bookmark...
                    // A rescan error is copied to the presentation object, and the diagram is
                    // disposed instead of being shown.
                    if (dgrm.ErrorState.IsError)
                    {
                        anObject.ErrorState.SetError(dgrm.ErrorState.Message);
                        dgrm.Dispose();
                        return;
                    }
                    anObject.Diagram = dgrm;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Lays out cells from the padding corner, left to right. It wraps to a new row once the
        /// next left edge passes the 150-unit width, and grows the height to fit the last row. The
        /// resulting size becomes the diagram's custom format, portrait.
        /// </summary>
        private AlfaDiagram CreateStartDiagram(AlfaPresentationDiagram anObject, AlfaDataSet ds)
        {
            AlfaDiagram dgrm = anObject.CreateDiagram();
            string cellAction = "BookmarkItems:Dashboard";
            Size size = new Size(150, 100);
            Size padding = new Size(10, 10);
            Size padX = new Size(10, 10);
            Size cellSize = new Size(40, 20);    // The size of the cells
            if (!AlfaDataSet.IsNullOrEmpty(ds))   // Create cells for all available pages...
            {
                AlfaDPoint topLeft = new AlfaDPoint(padding.Width, padding.Height);
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference aRef = ds[i].Reference;
                    string name = ds.GetString(i, "NAME");
                    AlfaDRect rect = new AlfaDRect(topLeft, new AlfaDSize(cellSize));
                    dgrm.CreateUserItem(aRef, cellAction, rect, false, -1);
                    // Each cell moves the left edge by 50, that is a gap of 10 plus a width of 40,
                    // giving 10, 60, 110, then 160. At 160 the edge exceeds 150, so the row wraps
                    // to X 10 and Y grows by 30, from 10 to 40. Three cells fit per row.
                    topLeft.X += padX.Width + cellSize.Width;
                    if (topLeft.X > size.Width)
                    {
                        topLeft.X = padding.Width;
                        topLeft.Y += padX.Height + cellSize.Height;
                        // Only the height grows, and only when a row would cross the bottom
                        // padding. Rows at Y 40 and 70 fit within 100. A row at Y 100 needs 100 +
                        // 20 + 10, so the height becomes 130.
                        if ((topLeft.Y + cellSize.Height + padding.Height) > size.Height)
                            size.Height = (int)(topLeft.Y + cellSize.Height + padding.Height);
                    }
                }
            }
            else                                 // No existing pages, add a text
            {
                // The notice fills the 150 by 100 page less 10 units of padding on each side,
                // giving a 130 by 80 rectangle.
                AlfaDRect rect = new AlfaDRect(padding.Width, padding.Height,
                    size.Width - (padding.Width * 2), size.Height - (padding.Height * 2));
                AlfaDiagramNode aNode = (AlfaDiagramNode)dgrm.CreateObject("Rectangle", rect);
                aNode.BackColor = Color.Transparent;
                aNode.PenAttr.Color = Color.Transparent;
                aNode.TextAttr.Bold = true;
                aNode.TextAttr.Name = "Arial";
                aNode.TextAttr.Size = 10F;
                aNode.TextAttr.HorAlign = HorAlignment.Left;
                aNode.TextAttr.Color = Color.FromArgb(85, 85, 85);
                aNode.Text = SolTr.Translate("A dashboard or guide page must be defined in order to use the Mobile Portfolio Manager.");
            }
            dgrm.CustomFormatSize = size;
            dgrm.Landscape = false;
            dgrm.SetFormat(AlfaDiagramFormat.CustomFormatName);
            return dgrm;
        }
    }
}
