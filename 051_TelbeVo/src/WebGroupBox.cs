/*
 * Renders an absolutely positioned fieldset view control. After the base content is built, it adds
 * a legend with the cleaned caption, but only when a caption is set.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace TelbeVo
{
    public class WebGroupBox : ViewControl
    {
        private string caption = "";

        public WebGroupBox(IContentProvider anOwner, AlfaControl aControl)
            : base(anOwner, aControl, "fieldset")
        {
            Style["position"] = "absolute";

            AddClass("viewctrl");
            AddClass("_globalViewCtrl");
            AddClass("grbox");
        }

        public WebGroupBox(IContentProvider anOwner)
            : this(anOwner, null)
        {
        }

        public string Caption
        {
            get
            {
                return caption;
            }

            set
            {
                caption = value;
            }
        }

        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);

            // Codifica la caption
            if (!string.IsNullOrEmpty(caption))
            {
                // <legend> es el texto del groupbox
                var trNew = CreateControl("legend");

                // Codifica la caption
                trNew.InnerText = caption.CleanInvalidXmlChars();
                // Pre-increment: the legend gets the value one above the current tabIndex, and the
                // field keeps that new value.
                trNew.SetTabIndexAttribute(++tabIndex);
            }
        }
    }
}
