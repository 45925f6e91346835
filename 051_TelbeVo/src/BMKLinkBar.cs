/*
 * Renders a bookmark link bar: one focusable span showing the translated caption of the object's
 * control, whose click calls BookmarkLinkClicked with the presentation object id and the control's
 * source.
 */
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace TelbeVo
{
    public class BmkLinkBar : GenericControl
    {
        AlfaPresentationObject presObj = null;

     
        public BmkLinkBar(IContentProvider anOwner, AlfaPresentationObject aPresObj)
            : base(anOwner, "div")
        {
            presObj = aPresObj;
            AddClass("po_bmk_link_bar");

           
        }
        public override void CreateContent(bool bInsertScript)
        {
           
            
            GenericControl d = CreateControl("span");
            d.AddClass("prf_view_link");
            // The id and source are placed inside single-quoted JS string arguments.
            d.Attributes["onclick"] = "BookmarkLinkClicked(event, '" + presObj.Id + "', '" + presObj.Control.ControlDef.Source + "');";
            string s = Tr.TranslateMM(presObj.Control.ControlDef.Caption);
            d.InnerText = s;
            d.SetTabIndexAttribute(tabIndex);
            d.AddClass(FocusMarkerClass);
            // The tooltip repeats the caption text after invalid XML characters are removed.
            d.Attributes["title"] = s.CleanInvalidXmlChars();
          
            
        }
    }
}
