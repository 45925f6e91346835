/*
 * Nested types of AlfaGuiScheme, and the list that holds schemes. The enums name the choices that
 * the scheme's XML reader parses from attribute text. The small settings classes each write
 * themselves as one XML element of attributes and read that element back. Their ReadXml methods
 * start on their own start element and leave most properties unchanged when an attribute is absent
 * or cannot be parsed. They then read past any content up to their own end tag, so the scheme
 * reader that calls them can go on with the next sibling. AlfaGuiSchemeArray adds lookups by name
 * and reference, and a sort that puts the default scheme first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using QuanoLix.Utilities;

namespace QuanoLix;

public partial class AlfaGuiScheme : AlfaObjectDef, IIxviDexInfo
{
    /// <summary>
    /// Parsed from the scheme's GanttRowHeaderStyle attribute by an Enum.Parse without ignoreCase,
    /// so the stored text must match a member name exactly: "Icon" is accepted and "icon" is logged
    /// and skipped.
    /// </summary>
    public enum GanttRowHeaderStyling
    {
        Icon,
        Color
    }
    /// <summary>
    /// Read from the SagLogoImage attribute with ignoreCase set, so "premium" and "PREMIUM" both
    /// give Premium. Enum.Parse also takes a numeric string, and "12" gives the same member.
    /// </summary>
    public enum SAGLogoImage
    {
        SAG_Blue,
        SAG_White,
        SAG_Black,
        Briritor_By_SAG_Blue,
        Briritor_By_SAG_White,
        Briritor_By_SAG_Black,
        Briritor_Blue,
        Briritor_White,
        Briritor_Black,
        Briritor_FastLane_White,
        /// <summary>
        /// The ten members above take the implicit values 0 to 9, so these explicit values carry on
        /// the sequence from 10 to 14 without a gap or a clash.
        /// </summary>
        Ultimate = 10,
        Professional = 11,
        Premium = 12,
        Enterprise = 13,
        InternalLogo = 14,
    }
    
    
    public enum LineStyle
    {
        Dashed,
        Dotted,
        Solid,
    }
    
    /// <summary>
    /// The first two members take the implicit values 0 and 1, and the explicit values below begin
    /// at 3, so no member of this enum has the value 2.
    /// </summary>
    public enum RenderType
    {
        Circular_Node_with_Separate_Label,
        Label_as_Node,
        /// New members: kinds of their own that the callers name and no existing member holds.
        AlfaDiagram = 3, SimpleBox = 4, Border = 5,
    }

    public class VisualSelectionLayout
    {
        public const string TagName = "VisualSelectionLayout";

        /// <summary>
        /// Opaque dark grey; each channel is 0x51, so WriteXml turns it into "#515151".
        /// </summary>
        public Color MarkerColor { get; set; } = Color.FromArgb(81, 81, 81);
        public int MarkerWidthAndHeight { get; set; } = 8;
        public double Opacity { get; set; } = 1.0f;

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(TagName);
            // ToHtml keeps no alpha channel, so a translucent MarkerColor comes back opaque after
            // a write and a read.
            writer.WriteAttributeString("MarkerColor", ColorTranslator.ToHtml(MarkerColor));
            writer.WriteAttributeString("MarkerWidthAndHeight", MarkerWidthAndHeight.ToString());
            // Both this ToString and the double.TryParse in ReadXml follow the current culture;
            // under a culture with a decimal comma, an opacity of 0.5 is written as "0,5".
            writer.WriteAttributeString("Opacity", Opacity.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Called with the reader on this element's start tag. On return the reader sits on the
        /// matching end tag, or still on the start tag if the element is self-closing.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            var mwhString = reader.GetAttribute("MarkerWidthAndHeight");
            // TryParse returns false for a missing attribute or for text such as "8px", so the
            // size then stays as it was, 8 by default.
            if (int.TryParse(mwhString, out var size)) { MarkerWidthAndHeight = size; }

            var color = reader.GetAttribute("MarkerColor");
            // Colour text that FromHtml rejects is logged at debug level and MarkerColor keeps its
            // earlier value; the Opacity attribute is still read afterwards.
            if (color.HasContent())
            {
                try
                {
                    MarkerColor = ColorTranslator.FromHtml(color);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }
            }

            var opacity = reader.GetAttribute("Opacity");
            if (double.TryParse(opacity, out var opacityResult)) { Opacity = opacityResult; }

            // Any child content is read and dropped. The loop stops on the first end tag named
            // VisualSelectionLayout, or when the input runs out.
            if (!reader.IsEmptyElement) // Read descendant nodes
            {
                while (reader.Read())
                {
                    bool bEncounteredEndOfTagName = reader.NodeType == XmlNodeType.EndElement && reader.Name == TagName;
                    if (bEncounteredEndOfTagName) break;
                }
            }
        }

        public override string ToString()
        {
            return "Size: "+MarkerWidthAndHeight +", "+"Color: "+ColorTranslator.ToHtml(MarkerColor) + ", " + "Opacity: " + Opacity;
        }
    }

    /// <summary>
    /// The scheme reader matches WinClass of each parsed AutomatedHelpWindowSkin against these
    /// values to choose the skin field it fills. Default has no case there, so a skin that still
    /// has Default after reading is parsed and then dropped.
    /// </summary>
    public enum AutomatedWinSkinType
    {
        Default,
        AutomatedHelpAssistant,
        ChatBot,
        QualityWidget,
        GuidedNavigation,
        CommunityFeedback,
        HelpBot,
        FeedbackBot,
        BroadcastMessage,
        EventFeedback,
        CheckFeedbackObject,
        MyLastEventFeedbackBot,
        TeamsCollaborationPanel,
    }

    /// <summary>
    /// Colours and icon name of the global search field, kept in plain fields behind simple
    /// properties and written as one element of four attributes.
    /// </summary>
    public class GlobalSearchStyleSetting
    {
        public const string TagName = "GlobalSearchStyleSetting";

        public GlobalSearchStyleSetting()
        {
        }

        public override string ToString()
        {
            return "Text color: " + ColorTranslator.ToHtml(foreColor) + 
                ", Backgound color: " + ColorTranslator.ToHtml(backColor) +
                ", Border color: " + ColorTranslator.ToHtml(borderColor) +
                ", Icon: " + icon;
        }

        private Color foreColor = ColorTranslator.FromHtml("#333333");
        private Color borderColor = ColorTranslator.FromHtml("#666666");
        private Color backColor = ColorTranslator.FromHtml("#FFF");
        private string icon = "DlLensDarkGrey";

        public Color ForeColor
        {
            get => foreColor;
            set => foreColor = value;
        }

        public Color BorderColor
        {
            get => borderColor;
            set => borderColor = value;
        }

        public Color BackColor
        {
            get => backColor;
            set => backColor = value;
        }

        public string Icon
        {
            get => icon;
            set => icon = value;
        }

        /// <summary>
        /// Unlike VisualSelectionLayout, a colour that FromHtml rejects is dropped without a log
        /// entry. Empty attributes are skipped, so a colour cannot be cleared to Color.Empty
        /// through this element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            string strColor = reader.GetAttribute("ForeColor");
            if (!string.IsNullOrEmpty(strColor))
            {
                try
                {
                    foreColor = ColorTranslator.FromHtml(strColor);
                }
                catch
                {
                    // ignored
                }
            }

            strColor = reader.GetAttribute("BackColor");
            if (!string.IsNullOrEmpty(strColor))
            {
                try
                {
                    backColor = ColorTranslator.FromHtml(strColor);
                }
                catch
                {
                    // ignored
                }
            }

            strColor = reader.GetAttribute("BorderColor");
            if (!string.IsNullOrEmpty(strColor))
            {
                try
                {
                    borderColor = ColorTranslator.FromHtml(strColor);
                }
                catch
                {
                    // ignored
                }
            }


            var aString = reader.GetAttribute("Icon");
            // An empty or missing Icon keeps the current icon name, so the icon cannot be cleared
            // from XML.
            if (!string.IsNullOrEmpty(aString))
            {
                icon = aString;
            }

            if (!reader.IsEmptyElement) // Read descendant nodes
            {
                while (reader.Read())
                {
                    bool bEncounteredEndOfTagName = reader.NodeType == XmlNodeType.EndElement && reader.Name == TagName;
                    if (bEncounteredEndOfTagName) break;
                }
            }
        }

        /// <summary>
        /// Always writes all four attributes under the names that ReadXml looks for, so a written
        /// element reads back to the same colours, apart from any alpha, which ToHtml does not
        /// keep.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(TagName);

            writer.WriteAttributeString("ForeColor", ColorTranslator.ToHtml(foreColor));
            writer.WriteAttributeString("BackColor", ColorTranslator.ToHtml(backColor));
            writer.WriteAttributeString("BorderColor", ColorTranslator.ToHtml(borderColor));
            writer.WriteAttributeString("Icon", icon);

            writer.WriteEndElement();
        }
    }

    public partial class PresentationToolbarStyle
    {
        public enum ToolbarType
        {
            Presentation,
            Profile
        }

        /// <summary>
        /// The Type attribute is read first and without a guard. The other attributes are each
        /// parsed in their own try, logged on failure and otherwise left unchanged.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            var strValue = reader.GetAttribute("Type");
            // When Type is missing, GetAttribute gives null and Enum.Parse throws
            // ArgumentNullException, which nothing in this method catches. With ignoreCase set,
            // "profile" gives Profile.
            type = (ToolbarType)Enum.Parse(typeof(ToolbarType), strValue, true);

            strValue = reader.GetAttribute("BackColor");
            if (!string.IsNullOrEmpty(strValue))
            {
                try
                {
                    backColor = ColorTranslator.FromHtml(strValue);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }
            }

            strValue = reader.GetAttribute("BorderColor");
            if (!string.IsNullOrEmpty(strValue))
            {
                try
                {
                    borderColor = ColorTranslator.FromHtml(strValue);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }
            }

            // XmlConvert.ToInt32 ignores culture and accepts only integer text, so "2" works and
            // "2.0" is logged and skipped.
            strValue = reader.GetAttribute("BorderWidth");
            if (!string.IsNullOrEmpty(strValue))
            {
                try
                {
                    borderWidth = XmlConvert.ToInt32(strValue);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }
            }

            // XmlConvert.ToBoolean accepts "true", "false", "1" and "0", but not "True", which is
            // logged and leaves the flag as it was.
            strValue = reader.GetAttribute("GrayScaleIcons");
            if (!string.IsNullOrEmpty(strValue))
            {
                try
                {
                    bGrayScaleIcons = XmlConvert.ToBoolean(strValue);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }
            }

            if (!reader.IsEmptyElement) // Read descendant nodes
            {
                while (reader.Read())
                {
                    bool bEncounteredEndOfTagName = reader.NodeType == XmlNodeType.EndElement && reader.Name == TagName;
                    if (bEncounteredEndOfTagName) break;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(TagName);

            writer.WriteAttributeString("Type", Enum.GetName(typeof(ToolbarType), type));
            writer.WriteAttributeString("BackColor", ColorTranslator.ToHtml(backColor));
            writer.WriteAttributeString("BorderColor", ColorTranslator.ToHtml(borderColor));
            writer.WriteAttributeString("BorderWidth", XmlConvert.ToString(borderWidth));
            writer.WriteAttributeString("GrayScaleIcons", XmlConvert.ToString(bGrayScaleIcons));

            writer.WriteEndElement();
        }
    }
}

[Serializable]
public class AlfaGuiSchemeArray : List<AlfaGuiScheme>
{

    public AlfaGuiSchemeArray() : base(4)
    {
    }

    public AlfaGuiSchemeArray(int aSize) : base(aSize)
    {
    }

    public AlfaGuiScheme FindByName(string aName)
    {
        // string.Equals here is ordinal and case-sensitive, unlike the name lookup of the explorer
        // list, and it is called on each element's Name, so every Name up to the match must be
        // non-null.
        return Find(guiS => guiS.Name.Equals(aName));
    }

    public AlfaGuiScheme FindByReference(AlfaReference aRef)
    {
        return Find(guiS => guiS.Reference.Equals(aRef));
    }

    /// <summary>
    /// Hides List.Sort rather than overriding it, so a caller holding this list as a
    /// List&lt;AlfaGuiScheme&gt; gets the plain sort, without the default scheme moved to the
    /// front.
    /// </summary>
    public new void Sort()
    {
        base.Sort();
        int defaultIndex = GetDefaultSchemeIndex();
        // Moves the first default scheme to the front and leaves the others in sorted order: a
        // sorted list [A, B, D, C] with D as the default becomes [D, A, B, C]. Index 0 needs no
        // move, and -1 means there is no default.
        if (defaultIndex > 0)
        {
            AlfaGuiScheme tmp = this[defaultIndex];
            RemoveAt(defaultIndex);
            Insert(0, tmp);
        }
    }

    public AlfaGuiScheme GetDefaultScheme()
    {
        AlfaGuiScheme defaultScheme = null;
        int defaultIdx = GetDefaultSchemeIndex();
        if (defaultIdx >= 0)
        {
            defaultScheme = this[defaultIdx];
        }

        return defaultScheme;
    }

    public int GetDefaultSchemeIndex()
    {
        int defaultIdx = -1;
        // Stops at the first scheme flagged Default, so if several are flagged, only the lowest
        // index counts, both here and in Sort and GetDefaultScheme.
        for (int x = 0; x < Count; x++)
        {
            if (this[x].Default)
            {
                defaultIdx = x;
                break;
            }
        }

        return defaultIdx;
    }
}
