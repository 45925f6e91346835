using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace CyriZa.Rest
{
    public sealed partial class RestModelSource : AlfaSecondaryModelSource
    {
        /// <summary>
        /// Renders the express view of the bookmark (web message) with the given guid through the
        /// publication engine, as the Teams collaboration desktop does for its posts: at the
        /// bookmark's preferred size when it has one, else at the given size, then fit into the
        /// given size keeping the aspect ratio, as PNG. The caller's REST user is signed in to the
        /// rendered view without a password check.
        /// </summary>
        public AlfaImage Rest_GetViewSnapshotForBookmark(string aGuid, Size aSize)
        {
            string webMsgContent = AppBookMarkManager.GetWebMessageContent(this, aGuid, out AlfaReference bmRef);
            AppBookMark bm = new AppBookMark { Reference = bmRef };
            bm.ReadXml(this, webMsgContent);
            bm.Guid = aGuid;

            Size snapSize = aSize;
            if (bm.PreferredViewHeight > 0 && bm.PreferredViewWidth > 0)
                snapSize = new Size(bm.PreferredViewWidth, bm.PreferredViewHeight);

            var requestContext = new AlfaSnapshotRequestContextData
            {
                SnapshotUrl = CreateExpressViewLink("WebMessage", bm.Guid),
                LoginInfo = new AlfaLoginInfo { Username = User.Name, IsCheckPassword = false, CheckProfiles = true },
                ModelSource = this,
                SnapshotSize = snapSize,
                DataCulture = DataCulture,
                MMCulture = MMCulture
            };
            // The REST call is synchronous; the engine's task runs off the request's context.
            Image imageForExport = Task.Run(() => AlfaPublicationGenerator.EssentialObjects.GetImageForExportAsync(requestContext, () => snapSize, null, requestContext)).GetAwaiter().GetResult();
            if (imageForExport == null)
                throw new AlfaSolutionException("Publication engine did not return a snapshot image");

            // Scale to the target width first; if the height then overflows, scale to the height.
            double dScale = (double)aSize.Width / imageForExport.Width;
            if (Math.Floor(imageForExport.Height * dScale) > aSize.Height)
                dScale = (double)aSize.Height / imageForExport.Height;
            int xSize = (int)Math.Floor(imageForExport.Width * dScale);
            int ySize = (int)Math.Floor(imageForExport.Height * dScale);
            using (var bmScaled = new Bitmap(xSize, ySize))
            {
                using (var graphics = Graphics.FromImage(bmScaled))
                {
                    graphics.DrawImage(imageForExport, new Rectangle(0, 0, xSize, ySize), new Rectangle(0, 0, imageForExport.Width, imageForExport.Height), GraphicsUnit.Pixel);
                }
                using (var stream = new MemoryStream())
                {
                    bmScaled.Save(stream, ImageFormat.Png);
                    return new AlfaImage("snapshot", stream.ToArray()) { SubType = PicType.PNG };
                }
            }
        }
    }
}
