using System.Runtime.Serialization;

namespace PrideRen
{
    /// <summary>
    /// Saved state of an explorer presentation object: its width, the width it had before it was
    /// collapsed, and the selected node as a reference path, so that the same node can be selected
    /// again in a later session.
    /// </summary>
    [DataContract]
    public class POExplorerSettings
    {
        [DataMember]
        private int width;

        [DataMember]
        private int savedWidth;

        [DataMember]
        private string selectionPath = "";

        private string hashKey = "";

        public POExplorerSettings()
        {
        }

        /// <summary>
        /// Takes the current state of anExplorer.
        /// </summary>
        public POExplorerSettings(AlfaPresentationExplorer anExplorer)
        {
            hashKey = CreateHashKey(anExplorer);
            width = anExplorer.ExplorerWidth;
            savedWidth = anExplorer.SavedWidth;
            selectionPath = anExplorer.GetSelectedNodeReferencePath() ?? "";
        }

        /// <summary>
        /// The "EXPL" suffix keeps the explorer settings key distinct from other settings kept for
        /// the same presentation object.
        /// </summary>
        public static string CreateHashKey(AlfaPresentationObject aPO)
        {
            return AlfaPresentationObject.CreateHashKey(aPO, "EXPL");
        }

        /// <summary>
        /// The key the settings are stored under.
        /// </summary>
        public string HashKey
        {
            get { return hashKey; }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int SavedWidth
        {
            get { return savedWidth; }
            set { savedWidth = value; }
        }

        /// <summary>
        /// The selected node as a reference path ("ALFAPATH:..."); "" when no node was selected.
        /// </summary>
        public string SelectionPath
        {
            get { return selectionPath; }
            set { selectionPath = value ?? ""; }
        }
    }
}
