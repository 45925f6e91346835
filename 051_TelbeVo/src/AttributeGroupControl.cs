/*
 * Renders a floating group box for a control. The constructor sizes the box from the control's
 * settings. Create adds an optional caption span and then the content div, and AddControl appends
 * children into that div. contentDiv is null until Create runs, so Create must be called before
 * AddControl.
 */
using System;
using PrideRen;
using QuanoLix;
using AlfaCore;

namespace TelbeVo
{
    public class AttributeGroupControl : FloatingGroupBoxBase
    {
        protected AlfaControl alfaControl = null;
        protected GenericControl contentDiv = null;

        public AttributeGroupControl(IContentProvider anOwner, AlfaControl aControl):base(anOwner)
        {
            alfaControl = aControl;
            this.ID = alfaControl.Id;
            ClassName = "vc_group";
            Style["width"] = alfaControl.Width.ToString() + "px";
            
            // There are three sizing modes: a max-height of at least 40px that scrolls (Height 25
            // gives 40px), auto-size with visible overflow, or a fixed height that scrolls.
            if (aControl.UseHeightAsMaxHeight) 
            {
                Style["max-height"] = Math.Max(40, alfaControl.Height).ToString() + "px";
                Style["overflow-y"] = "auto";
            } else  if (alfaControl.AutoSize) Style["overflow-y"] = "visible";
            else
            {
                Style["height"] = alfaControl.Height.ToString() + "px";
                Style["overflow-y"] = "auto";
            }
            
        }
        public void Create()
        {
            GenericControl span = null;
            if (!String.IsNullOrEmpty(alfaControl.Caption))
            {
                span = CreateControl("span");
                span.InnerText = alfaControl.Caption.CleanInvalidXmlChars();

                // With ARIA on, the caption is focusable, takes the current tab index (advancing
                // the counter), and carries its text as its aria-label.
                if (owner.UseAria)
                {
                    span.SetTabIndexAttribute(tabIndex++);
                    span.AddClass(FocusMarkerClass);
                    span.Attributes["aria-label"] = span.InnerText;
                }
                Controls.Add(GenericControl.CreateClearDiv());
            } 
            
            if (span != null)
            {                
                span.AddClass("vc_group_cap");
                Controls.Add(GenericControl.CreateClearDiv());
            }
           
          
           
           
            // The content div's id comes from GetContDivId, so it can be found from the control
            // alone; agcnt is an empty marker attribute.
            contentDiv = CreateControl("div");
            contentDiv.Attributes["agcnt"] = "";
            contentDiv.ID = FloatingGroupBoxBase.GetContDivId(alfaControl);
        }
        public void AddControl(GenericControl aControl)
        {
            contentDiv.Controls.Add(aControl);
        }
    }
}
