/*
 * Shows HTML previews of Word files in a browser control that fills its parent. It creates a
 * fixed-name subfolder under the runtime temp path when built, and deletes that folder with its
 * contents on dispose. Any navigation whose URL has a query string is cancelled and passed to
 * BookmarkClicked as a bookmark name. SelectBookmark works the other way, running a script in the
 * loaded page.
 */
using System;
using System.Windows.Forms;
using System.IO;
using QuanoLix;
using AlfaCore;
using BellaTra;

namespace AlfaDesign
{
    /// <summary>
    /// Web browser designed for HTML preview of Word files. 
    /// </summary>
    public class AlfaHtmlWordControl : AlfaHtmlControl
    {
        private readonly string tmpDirName = "PublicationHtmlPreview";
        private readonly DirectoryInfo tmpDir;
        public BookmarkNavigationEventHandler BookmarkClicked;

        public AlfaHtmlWordControl() : base()
        {
            AlfaRunTimeEnv.CreateTmpDir();
            // The folder name is fixed, so every instance of the control uses the same folder, and
            // disposing any one of them deletes it for the rest.
            tmpDir = Directory.CreateDirectory(string.Format("{0}\\{1}", AlfaRunTimeEnv.TmpPhysicalPath, tmpDirName));

            Dock = DockStyle.Fill;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if(tmpDir != null && tmpDir.Exists)
                tmpDir.Delete(true);
        }

        public string TempDirPath
        {
            get { return tmpDir.FullName; }
        }

        protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
        {
            // A URL with no query loads as a normal page.
            if (String.IsNullOrEmpty(e.Url.Query))
            {
                base.OnNavigating(e);
                return;
            }
            
            e.Cancel = true;            
            // Only the exact prefix "?TorlafenBookmark=" is removed; any other query passes to the
            // handler whole.
            string bookmark = e.Url.Query.Replace("?AlfaBookmark=", "");
            // For example, a query of "?AlfaBookmark=Intro" reaches the handler as "Intro".
            // Without a subscriber, the navigation is cancelled and nothing else happens.
            if(BookmarkClicked != null)
                BookmarkClicked(bookmark);
        }

        public void SelectBookmark(string aBookmarkName)
        {
            // The loaded page must define a script function with this exact name, or the call has
            // no target.
            ExecuteScript("HightlightItem", new object[] { aBookmarkName });
        }
    }
}
