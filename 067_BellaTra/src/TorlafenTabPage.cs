/*
 * Provides a base tab page: a panel that fills its parent, holds an image and a menu flag, and
 * offers empty virtual lifecycle hooks that derived pages override. Setting the image calls
 * whatever delegate was assigned to AttributesChanged. The page finds its owning AlfaTabControl by
 * walking three levels up the parent chain, and PageIndex asks that control for the page's
 * position.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
    /// <summary>
    /// Panel that fills its parent and serves as one page of a TorlafenTabControl, notifying
    /// listeners when its displayed attributes change.
    /// </summary>
    public class AlfaTabPage : System.Windows.Forms.Panel, AlfaStdTabPageInterface
    {
        private Image image;
        /// <summary>
        /// This is a single delegate slot rather than an event, so assigning AttributesChanged
        /// replaces any earlier listener unless the caller combines delegates itself.
        /// </summary>
        private System.EventHandler attrChanged;
        private bool bNeedStandartMenuPart;
        public AlfaTabPage()
        {
            image = null;
            bNeedStandartMenuPart = true;
            this.Dock = DockStyle.Fill;
        }
        // interface implementation
        public System.EventHandler AttributesChanged
        {
            get
            {
                return attrChanged;
            }
            set
            {
                attrChanged = value;
            }
        }
        public Image TabImage
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
                // Only the image setter raises the notification; changing NeedStandartEarMenupart
                // does not.
                EmitAttrChanged();
            }
        }
        public bool NeedStandartEarMenupart
        {
            get
            {
                return bNeedStandartMenuPart;
            }
            set
            {
                bNeedStandartMenuPart = value;
            }
        }
        public virtual void Activate()
        {
        }
        public virtual void Deactivate()
        {
        }
        public virtual void Save()
        {
        }
        /// <summary>
        /// The base page always reports true, and a derived page supplies its own answer by
        /// overriding.
        /// </summary>
        public virtual bool Close()
        {
            return true;
        }
        public virtual void AfterClosed()
        {
        }
        public virtual void FillEarMenu(AlfaContextMenu aMenu)
        {
        }
        public void EmitAttrChanged()
        {
            if (attrChanged != null)
            {
                attrChanged(this, new System.EventArgs());
            }
        }
        /// <summary>
        /// Expects the page to sit three parent levels below the tab control. If any level is
        /// missing, or the third ancestor is not an AlfaTabControl, the result is null.
        /// </summary>
        public AlfaTabControl TabControl
        {
            get
            {
                if (this.Parent == null)
                {
                    return null;
                }
                if (this.Parent.Parent == null)
                {
                    return null;
                }
                if (this.Parent.Parent.Parent == null)
                {
                    return null;
                }
                if (!(this.Parent.Parent.Parent is AlfaTabControl))
                {
                    return null;
                }
                return (AlfaTabControl)(this.Parent.Parent.Parent);
            }
        }
        /// <summary>
        /// Returns -1 when the page is not inside a TorlafenTabControl, otherwise whatever
        /// IndexByPage reports.
        /// </summary>
        public int PageIndex
        {
            get
            {
                AlfaTabControl tabCtrl = TabControl;
                if (tabCtrl == null)
                {
                    return -1;
                }
                return tabCtrl.IndexByPage(this);
            }
        }
    }
}
