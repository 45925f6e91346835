/*
 * Groups several small design templates, some paired with descriptors that wrap a runtime style
 * object for a property grid. Each descriptor passes its template to the base as "full type
 * name,assembly name". Some descriptors also override ChangeMember. There they check a value's
 * range before calling the base, and an invalid value throws so the base is never reached. The
 * cockpit descriptor also toggles member visibility after a change.
 */
using QuanoLix;
using static QuanoLix.AlfaGuiScheme;
using AlfaCore;
using PrideRen;
using System;

namespace ZendeLin
{
    #region ChatbotOptionsStylesTemplate

    /// <summary>
    /// Both members point to GSDynamicFontStyleTemplate, so each opens as a nested normal and
    /// mouse-over font style pair.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class ChatbotOptionStylesTemplate
    {
        [AlfaDMember("Option Style", "OptionStyle", EditInExpand = ExpandEditModes.ReadOnly,
        DesignTemplate = "ZendeLin.GSDynamicFontStyleTemplate,ZendeLin")]
        public GSDynamicFontStyle optionStyle;

        [AlfaDMember("Intent Style", "IntentStyle", EditInExpand = ExpandEditModes.ReadOnly,
        DesignTemplate = "ZendeLin.GSDynamicFontStyleTemplate,ZendeLin")]
        public GSDynamicFontStyle intentStyle;
    }
    #endregion

    #region WindowsCaptionStyles	
    [AlfaClass("AlfaDesignTemplate")]
    public class WindowsCaptionStylesTemplate
    {
        [AlfaDMember("Modal Dialogs", "ModalDlg", EditInExpand = ExpandEditModes.ReadOnly)]
        public string modalDlg;
        [AlfaDMember("Message Boxes", "MsgBox", EditInExpand = ExpandEditModes.ReadOnly)]
        public string msgBox;
        [AlfaDMember("Secondary Windows", "SecWin", EditInExpand = ExpandEditModes.ReadOnly)]
        public string secWin;
    }
    /// <summary>
    /// Wraps a WindowsCaptionStyles object for the grid, using WindowsCaptionStylesTemplate as its
    /// layout.
    /// </summary>
    public class WindowsCaptionStylesDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// GetCurrentMethod().ReflectedType is this descriptor class, so the assembly part of the
        /// template reference is the assembly this class lives in.
        /// </summary>
        public WindowsCaptionStylesDescriptor(IAlfaPropertyGrid aGrid, WindowsCaptionStyles aStyle, AlfaObjDescriptor aParent) : 
            base (aGrid, aStyle, "Toolbar Style", typeof(WindowsCaptionStylesTemplate).FullName + "," + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Assembly.GetName().Name, aParent)
        {
            EnableFields();
        }


        private void EnableFields()
        {
        }
    }
    #endregion

    #region Cockpit Contained Objects Behavior
    [AlfaClass("AlfaDesignTemplate")]
    public class CockpitContainedObjectsBehaviourTemplate
    {
        [AlfaDMember("Automatically Reduce Height", "AutomaticallyReduceHeight", EditInExpand = ExpandEditModes.ReadOnly)]
        public string autReduce;

        [AlfaDMember("Height Difference Threshold (%)", "HeightDiffThreshold", EditInExpand = ExpandEditModes.ReadOnly, Description = "Minimal height difference in percent between design and runtime height of the contained object to trigger the reducing mechanism.")]
        public string threshhold;
    }
    public class CockpitContainedObjectsBehaviourDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Calls EnableFields once at construction, so the threshold's visibility matches the
        /// wrapped object from the start.
        /// </summary>
        public CockpitContainedObjectsBehaviourDescriptor(IAlfaPropertyGrid aGrid, CockpitContainedObjectsBehaviour aBehaviour, AlfaObjDescriptor aParent) :
            base(aGrid, aBehaviour, "Cockpit Contained Objects Behavior", typeof(CockpitContainedObjectsBehaviourTemplate).FullName + "," + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Assembly.GetName().Name, aParent)
        {
            EnableFields();
        }

        void EnableFields()
        {
            CockpitContainedObjectsBehaviour b = baseObject as CockpitContainedObjectsBehaviour;

            // The threshold member is shown only while AutomaticallyReduceHeight is true and is
            // hidden when it is false.
            SetMemberVisible("HeightDiffThreshold", b.AutomaticallyReduceHeight);
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "HeightDiffThreshold")
            {
                // Accepts 10 to 30 inclusive. For example, 9 or 31 throws a translated message
                // before base.ChangeMember runs, while 10 and 30 pass.
                int iVal = (int)aVal;
                if (iVal < 10 || iVal > 30)
                {
                    throw new Exception(Tr.Translate("This value must be between 10 and 30."));
                }
            }
            bool ret = base.ChangeMember(md, aVal);

            // Runs after the base call, so the visibility check sees the object once the base has
            // handled the toggle.
            if (md.Name == "AutomaticallyReduceHeight")
            {
                EnableFields();
            }

            return ret;
        }
    }
    #endregion

    #region TabBottomPaddingStyle
    [AlfaClass("AlfaDesignTemplate")]
    public class TabBottomPaddingStyleTemplate
    {
        [AlfaDMember("View Tabs", "ViewTab", 
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Define bottom padding for view tabs.")]
        public int viewTabs; 

        [AlfaDMember("Object Profile Tabs", "ObjectProfileTab",
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Define bottom padding for object profile tabs.")]
        public int objectProfileTabs;
    }
    /// <summary>
    /// Wraps a TabBottomPaddingStyle. Its only custom rule is a per-member padding range.
    /// </summary>
    public class TabBottomPaddingStyleDescriptor : AlfaObjDescriptor
    {
        public TabBottomPaddingStyleDescriptor(IAlfaPropertyGrid aGrid, TabBottomPaddingStyle anOpt, AlfaObjDescriptor aParent) : 
            base(aGrid, anOpt, "Editor Rendering Style", typeof(TabBottomPaddingStyleTemplate).FullName + "," + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Assembly.GetName().Name, aParent)
        {
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // The value is cast to int before the member name is checked, so every member routed
            // through here is expected to carry an int.
            int p = (int)aVal;
            if (md.Name == "ViewTab")
            {
                // View tab padding must lie in 0 to 6. For example, 7 throws an
                // AlfaSolutionException with the bounds formatted into the message.
                if (p < 0 || p > 6)
                {
                    throw new AlfaSolutionException(string.Format(Tr.Translate("Padding must be between {0} and {1}"), 0, 6));
                }
            }

            if (md.Name == "ObjectProfileTab")
            {
                // Object profile tab padding allows a wider range, 0 to 10.
                if (p < 0 || p > 10)
                {
                    throw new AlfaSolutionException(string.Format(Tr.Translate("Padding must be between {0} and {1}"), 0, 10));
                }
            }

            // Reached only when no range check threw.
            return base.ChangeMember(md, aVal);
        }
    }
    #endregion

    #region Global Search Styles
    [AlfaClass("AlfaDesignTemplate")]
    public class GlobalSearchStyleSettingTemplate
    {
        /// <summary>
        /// Icon is chosen through a file dialog in a drop-down and shows a picture preview.
        /// </summary>
        [AlfaDMember("Icon", "Icon", EditInExpand = ExpandEditModes.ReadOnly, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog, HasPicture = true, Description = "Defines image for search icon.")]
        public string icon;

        /// <summary>
        /// The three color fields use System.Drawing.ColorConverter, so the grid converts between
        /// color values and their text form.
        /// </summary>
        [AlfaDMember("Background Color", "BackColor", EditInExpand = ExpandEditModes.ReadOnly, ConverterType = typeof(System.Drawing.ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor)]
        public string backColor;

        [AlfaDMember("Foreground Color", "ForeColor", EditInExpand = ExpandEditModes.ReadOnly, ConverterType = typeof(System.Drawing.ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor)]
        public string foreColor;

        [AlfaDMember("Border Color", "BorderColor", EditInExpand = ExpandEditModes.ReadOnly, ConverterType = typeof(System.Drawing.ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor)]
        public string borderColor;

    }
      #region visual selcection-design info
    [AlfaClass("AlfaDesignTemplate")]
    public class VisualSelectorStyleDesignTemplate
    {
        /// <summary>
        /// Marker size is one value that serves as both width and height, in pixels.
        /// </summary>
        [AlfaDMember("Size","MarkerWidthAndHeight",EditInExpand = ExpandEditModes.ReadOnly,Description = "Widht and Height of the Marker, measured in pixels.")]
        public int MarkerWidthAndHeight;

        [AlfaDMember("Color", "MarkerColor",ConverterType = typeof(System.Drawing.ColorConverter),
             DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
        public int MarkerColor;

        [AlfaDMember("Opacity","Opacity",EditInExpand = ExpandEditModes.ReadOnly)]
        public int Opacity; 

    }
    #endregion 

    #endregion

}
