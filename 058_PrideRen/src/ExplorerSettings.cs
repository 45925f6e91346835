using QuanoLix;
using MibeNor;

namespace PrideRen
{
    /// <summary>
    /// This class contains all the parameters an explorer component must save ( this is
    /// done in a hashtable on client that is transmitted in teh client context.
    /// </summary>
    public class ExplorerSettings
    {
        protected string key = "";
        protected int width = 200;
        protected int savedWidth = 200;
        protected string selectionPath = "";

        public ExplorerSettings()
        {
        }

        /// <summary>
        /// A null explorer or no selected node leaves selectionPath as "". Otherwise it holds the
        /// selected node's Id.
        /// </summary>
        public ExplorerSettings(AlfaExplorer anExpl, string aKey)
        {
            this.key = aKey;
            if (anExpl != null && anExpl.SelectedNode != null)
            {
                this.selectionPath = anExpl.SelectedNode.Id;
            }
            else
            {
                this.selectionPath = "";
            }
        }

        /// <summary>
        /// The ClientContextParameter key identifying this 
        /// </summary>
        public string HashKey
        {
            get { return this.key; }
        }

        /// <summary>
        /// Property "width" of explorer.
        /// </summary>
        public int Width
        {
            get { return this.width; }
            set { this.width = value; }
        }

        /// <summary>
        /// Starts at 200 like Width. Neither setter checks the value.
        /// </summary>
        public int SavedWidth
        {
            get { return this.savedWidth; }
            set { this.savedWidth = value; }
        }

        /// <summary>
        /// Path to selection
        /// </summary>
        public string SelectionPath
        {
            get { return selectionPath; }
            set { selectionPath = value; }
        }

    }
}
