/*
 * Snapshots a document desktop's explorer width, saved width, selected tree node path and first
 * dataset selection, filed under a hash key. The constructor reads these once; the setters let
 * callers overwrite them later.
 */
using AlfaCore;

namespace PrideRen
{
    public class DocumentDesktopSettings
    {
        private string key = "";
        private int width = 200;
        private int savedWidth = 200;
        private string treeSelection = "";
        private string dsSelection = "";

        public DocumentDesktopSettings(AlfaDocumentDesktop aPO)
        {
            this.key = CreateHashKey(aPO);
            this.width = aPO.ExplorerWidth;
            this.savedWidth = aPO.SavedWidth;
            // Casting to object forces a reference null check, bypassing any overloaded == on the
            // explorer type.
            if ((object)aPO.Explorer != null && aPO.Explorer.SelectedNode != null)
            {
                this.treeSelection = aPO.Explorer.GetSelectedNodeReferencePath();
            }
            if ((object)aPO.DataSet != null)
            {
                AlfaRefArray arr = aPO.DataSet.Selection;
                // Only the first selected item is kept; an empty selection leaves dsSelection as
                // "".
                if (arr.Count != 0)
                {
                    this.dsSelection = arr[0].ToString();
                }
            }
        }
        /// <summary>
        /// Ignores its argument and returns the same constant, so every desktop shares one key.
        /// </summary>
        public static string CreateHashKey(AlfaDocumentDesktop aPO)
        {
            return "DOCUMENTDESKTOP";
        }

        public string HashKey { get { return key; } }
        public int Width { get { return width; } set { width = value; } }
        public int SavedWidth { get { return savedWidth; } set { savedWidth = value; } }
        public string TreeSelection { get { return treeSelection; } set { treeSelection = value; } }
        public string DSSelection { get { return dsSelection; } set { dsSelection = value; } }
    }
}
