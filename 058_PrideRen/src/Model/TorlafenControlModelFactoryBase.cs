/*
 * Shared base for control model factories: each derived factory implements Create and calls
 * SetBaseControlProps to copy identity, caption, data, placeholder, tooltip, geometry and state
 * flags from the control onto its model. GetStyleToApply asks
 * IsGUISchemeCommonContainerSkinApplicable whether the GUI scheme's common container skin fits a
 * control, and if so it returns a style that merges the skin into the control's own style.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;
using MibeNor.Model.Response;
using System;

namespace PrideRen.Model
{
    public abstract class AlfaControlModelFactoryBase : BasePresentationFactory
    {
        internal AlfaControlModelFactoryBase(IAlfaPresentationManagerAccessor aPmAccessor) : base (aPmAccessor)
        {
        }

        public abstract ResponseModelPart Create(AlfaControl aControl);

        /// <summary>
        /// Virtual so that derived factories can adjust the result; the presentation-object factory
        /// overrides it to replace Id afterwards.
        /// </summary>
        protected virtual void SetBaseControlProps(AlfaControlModelBase aModel, AlfaControl aControl)
        {
            aModel.Id = aControl.GetModelId();
            aModel.BriritorType = aControl.Type;
            aModel.BriritorSubType = aControl.SubType;
            aModel.Name = aControl.Name;
            // A missing ControlDef gives false, so such a control is never marked mandatory.
            aModel.Mandatory = aControl.ControlDef?.Presence == PropPresence.Always;

            string caption = aControl.Caption;
            // A mandatory field shows an asterisk, so caption "Name" becomes "Name*"; an empty
            // caption stays empty and does not turn into "*".
            if (aModel.Mandatory && !string.IsNullOrEmpty(caption))
            {
                caption = caption + "*";
                
            }
            aModel.Caption = caption;

            aModel.Data = aControl.Data;
            // The placeholder is computed from the model type first, and the branch below may
            // replace it.
            aModel.Placeholder = PlaceholderFactory.GetPlaceholderForModelType(aModel.ControlModelType, aControl);
            // In this mode the value moves out of Data. Non-HTML models show it as their
            // Placeholder. HTML models get an emptied HtmlContent and use RichTextData as
            // Placeholder only when it is non-empty. Data is emptied in both cases.
            if (aControl.IsNativeValueForUITranslatedCulture)
            {
                //For RichEdit Control(Html Editor Control) the Data contains the text in Native English Culture alone. "RichTextData" contains the Translatted Culture. HtmlContent contains the sanitized value of Data.
                if(aModel is HtmlInputControlModel htmlModel)
                {
                    htmlModel.HtmlContent = string.Empty;
                    if (!string.IsNullOrEmpty(aControl.RichTextData))
                    {
                        aModel.Placeholder = aControl.RichTextData;
                    }
                }
                else
                {
                    aModel.Placeholder = aControl.Data;
                }
                aModel.Data = string.Empty;
            }
            aModel.Tooltip = aControl.GetControlHint();
            // Submit defaults to false and TabIndex to 0 when there is no ControlDef.
            aModel.Submit = aControl.ControlDef?.Submit ?? false;
            aModel.Rectangle = new ControlRectangle();
            aModel.Rectangle.Left = aControl.Left;
            aModel.Rectangle.Top = aControl.Top;
            aModel.Rectangle.Width = aControl.Width;
            aModel.Rectangle.Height = aControl.Height;
            aModel.Rectangle.Dock = aControl.Dock;
            // These model flags are the inverses of the control's Visible and Enabled.
            aModel.Invisible = !aControl.Visible;
            aModel.Disabled = !aControl.Enabled;
            aModel.TabIndex = aControl.ControlDef?.TabIndex ?? 0;
        }

        /// <summary>
        /// True when the control is an eligible container that does not opt out. It is also true
        /// for a non-container child that can use the skin when its parent is an eligible container
        /// that does not opt out. Anything that is not a TorlafenControl with a ControlDef gets
        /// false.
        /// </summary>
        protected static bool IsGUISchemeCommonContainerSkinApplicable(IAlfaStyle aCtrl)
        {
            bool result = false;
            if (aCtrl is ITypedControl typedCtrl)
            {
                if (typedCtrl is AlfaControl alfaControl && alfaControl.ControlDef != null)
                {
                    // && binds tighter than ||, so the test has two alternatives: an eligible
                    // container without the opt-out, or a non-eligible control that can use the
                    // skin inside an eligible parent without the opt-out.
                    if (AlfaControlDef.IsEligableGUISchemeSkinnedContainer(alfaControl.Type) && !alfaControl.ControlDef.IgnoreGUISchemeCommonContainerSkin
                        || !AlfaControlDef.IsEligableGUISchemeSkinnedContainer(alfaControl.Type)
                                                                && alfaControl.Parent is AlfaControl parent && AlfaControlDef.IsEligableGUISchemeSkinnedContainer(parent.Type)
                                                                && parent.ControlDef != null
                                                                && !parent.ControlDef.IgnoreGUISchemeCommonContainerSkin
                                                                && AlfaControlDef.CanUseGUISchemeCommonContainerSkin(alfaControl.Type))
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        protected string ApplyStyles(AlfaControl ctrl)
        {
            if (ctrl.UseStyle)
            {
                IsGUISchemeCommonContainerSkinApplicable(ctrl);
            }

            return null;
        }

        /// <summary>
        /// Returns the control's own Style when the skin does not apply. Otherwise it builds a new
        /// AlfaControlStyle from that style and sets the skin values on the new object; the result
        /// is never assigned back to aCtrl.Style.
        /// </summary>
        protected AlfaControlStyle GetStyleToApply(IAlfaStyle aCtrl)
        {
            AlfaGuiScheme guiScheme = pm.ModelSource.GuiScheme;
            var result = aCtrl.Style;
            if (IsGUISchemeCommonContainerSkinApplicable(aCtrl))
            {
                result = new AlfaControlStyle(aCtrl.Style);
                // The cast cannot give null here, because the skin only applies to ITypedControl
                // instances.
                var typeName = (aCtrl as ITypedControl).Type;
                // Layout panels take only the background colour and padding from the skin.
                if (typeName == "FlowPanel" || typeName == "TableLayoutPanel")
                {
                    result.BgColor = guiScheme.CommonContainerSkin.BgColor;
                    result.Padding = new AlfaPadding(guiScheme.CommonContainerSkin.Padding);
                }
                else
                {
                    // Other containers take shadow, margin, all four borders, radius and font from
                    // the skin, but keep their own background colour.
                    result.BoxShadow = new BoxShadow(guiScheme.CommonContainerSkin.BoxShadow);
                    result.Margin = new AlfaPadding(guiScheme.CommonContainerSkin.Margin);
                    result.BorderLeft = new AlfaBorderStyle(guiScheme.CommonContainerSkin.BorderLeft);
                    result.BorderRight = new AlfaBorderStyle(guiScheme.CommonContainerSkin.BorderRight);
                    result.BorderTop = new AlfaBorderStyle(guiScheme.CommonContainerSkin.BorderTop);
                    result.BorderBottom = new AlfaBorderStyle(guiScheme.CommonContainerSkin.BorderBottom);
                    result.BorderRadius = guiScheme.CommonContainerSkin.BorderRadius;
                    result.Font = new TextAttributes(guiScheme.CommonContainerSkin.Font);

                    // An empty or transparent background falls back to white, so a skinned box
                    // with shadow and borders gets a solid fill.
                    if (result.BgColor.IsEmpty || result.BgColor == System.Drawing.Color.Transparent)
                    {
                        result.BgColor = System.Drawing.Color.White;
                    }
                }
            }

            return result;
        }

        private class StyleApplicatior
        {
            private readonly bool _rtl;

            internal StyleApplicatior(bool isRtl)
            {
                _rtl = isRtl;
            }
        }
    }
}
