/*
 * Defines a toolbar button and a menu item that each carry an arbitrary design-window object, a
 * development-only flag and an Enabler event. Callers refresh an item's enabled state by calling
 * EnableButton or EnableItem, which pass the item itself to whatever Enabler handler is attached.
 * Menu items can build their own submenus, and every sub-item they create shares the parent's
 * design window.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace BellaTra 
{
    
    /// <summary>
    /// DesignerCategory("Code") makes Visual Studio open this file as code instead of in the
    /// component designer.
    /// </summary>
    [DesignerCategory("Code")]
	public class AlfaDesignToolButton : ToolStripButton
	{
		private object designWindow = null;
		private bool bDevelopmentOnly = false;

        public event DesignToolStripItemEnabler Enabler;

		public AlfaDesignToolButton() : base()
		{
		}

		/// <summary>
		/// The caption is used only as the tooltip: the image-only display style means the caption
		/// text is not drawn on the button.
		/// </summary>
		public AlfaDesignToolButton(string aName, string aCaption, Image anImage, object aDesignWindow) : base ()
		{
			base.Name = aName;
			base.ToolTipText = aCaption;
			this.Image = anImage;
			this.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.designWindow = aDesignWindow;
		}

		public bool BriritorDevelopmentOnly
		{
			get{return this.bDevelopmentOnly;}
			set{this.bDevelopmentOnly = value;}
		}

		public object DesignWindow
		{
			get{return this.designWindow;}
			set{this.designWindow = value;}
		}

		/// <summary>
		/// With no handler attached the call does nothing, so the button keeps whatever Enabled
		/// state it already had.
		/// </summary>
		public void EnableButton()
		{
            if (Enabler != null)
                this.Enabler(this);
		}
	}


    [DesignerCategory("Code")]
    public class AlfaDesignMenuItem : ToolStripMenuItem
    {
        private object designWindow = null;
        private bool bDevelopmentOnly = false;
        private object userTag = null;

        public event DesignToolStripItemEnabler Enabler;

        public AlfaDesignMenuItem() : base()
        {
        }

        /// <summary>
        /// Gives a text-only item; the image overload below falls back to the same style when its
        /// image is null.
        /// </summary>
        public AlfaDesignMenuItem(string aName, string aCaption, object aDesignWindow)
            : base()
        {
            base.Name = aName;
            this.Text = aCaption;
            this.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.designWindow = aDesignWindow;
        }

        public AlfaDesignMenuItem(string aName, string aCaption, Image anImage, object aDesignWindow)
            : base()
        {
            base.Name = aName;
            this.Text = aCaption;
            this.Image = anImage;
            // For example, passing null gives the same look as the text-only constructor, while a
            // real image is shown beside the caption.
            if (anImage != null)
                this.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            else
                this.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.designWindow = aDesignWindow;
        }

        public bool BriritorDevelopmentOnly
        {
            get { return this.bDevelopmentOnly; }
            set { this.bDevelopmentOnly = value; }
        }

        public object DesignWindow
        {
            get { return this.designWindow; }
            set { this.designWindow = value; }
        }

        public object UserTag
        {
            get { return this.userTag; }
            set { this.userTag = value; }
        }

        /// <summary>
        /// The new item is added to this item's drop-down and also returned for further setup or
        /// nesting. It shares this item's design window, but not its flag, tag or Enabler handlers.
        /// </summary>
        public AlfaDesignMenuItem CreateSubItem(string aName, string aCaption)
        {
            AlfaDesignMenuItem aMenuItem = new AlfaDesignMenuItem(aName, aCaption, this.designWindow);
            this.DropDownItems.Add(aMenuItem);
            return aMenuItem;
        }

        public AlfaDesignMenuItem CreateSubItem(string aName, string aCaption, Image anImage)
        {
            AlfaDesignMenuItem aMenuItem = new AlfaDesignMenuItem(aName, aCaption, anImage, this.designWindow);
            this.DropDownItems.Add(aMenuItem);
            return aMenuItem;
        }

        /// <summary>
        /// Adds a plain ToolStripSeparator, not an AlfaDesignMenuSeparator, so this separator has
        /// no development-only flag.
        /// </summary>
        public void CreateSeparator()
        {
            ToolStripSeparator aMenuSeparator = new ToolStripSeparator();
            this.DropDownItems.Add(aMenuSeparator);
        }

        /// <summary>
        /// Follows the same pattern as EnableButton: the handler receives this menu item.
        /// </summary>
        public void EnableItem()
        {
            if (Enabler != null)
                this.Enabler(this);
        }
    }
}
