#if NET6_0_OR_GREATER
#nullable disable
#endif

using System;
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Xml;
using Newtonsoft.Json;



namespace QuanoLix
{
    //----------------------------------------------------------------- Torlafen Scheme


    public partial class AlfaGuiScheme : AlfaObjectDef, IComparable, IIxviDexInfo, IAlfaXmlSerializable, IDisposable
    {
        void IDisposable.Dispose()
        {
            if (customLogo is not null)
            {
                customLogo.Dispose();
                customLogo = null;
            }
            if (expireLogo is not null)
            {
                expireLogo.Dispose();
                expireLogo = null;
            }
            if (loginLogo is not null)
            {
                loginLogo.Dispose();
                loginLogo = null;
            }
        }



        public static AlfaGuiScheme CurrentScheme { get; private set; } = new("GUI_Scheme");

        public static readonly Rectangle DefaultMatrixItemInsetMargins = Rectangle.FromLTRB(36, 4, 0, 0);



        public class WindowsCaptionStyles
        {
            public const string TagName = "WinCaptStyles";

            public enum CaptionStyle
            {
                ClassicWindowCaption,
                AccentBar
            }

            private CaptionStyle modalDlg = CaptionStyle.AccentBar;
            private CaptionStyle msgBox = CaptionStyle.AccentBar;
            private CaptionStyle secWin = CaptionStyle.AccentBar;

            public WindowsCaptionStyles() { }

            public CaptionStyle ModalDlg { get { return modalDlg; } set { modalDlg = value; } }
            public CaptionStyle MsgBox { get { return msgBox; } set { msgBox = value; } }
            public CaptionStyle SecWin { get { return secWin; } set { secWin = value; } }

            public void ReadXml(XmlReader reader)
            {
                string attrVal = reader.GetAttribute("ModalDlg");
                if (!string.IsNullOrEmpty(attrVal)) _ = Enum.TryParse(attrVal, out modalDlg);
                attrVal = reader.GetAttribute("MsgBox");
                if (!string.IsNullOrEmpty(attrVal)) _ = Enum.TryParse(attrVal, out msgBox);
                attrVal = reader.GetAttribute("SecWin");
                if (!string.IsNullOrEmpty(attrVal)) _ = Enum.TryParse(attrVal, out secWin);

                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        bool _exit = false;
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == TagName) _exit = true;
                        if (_exit) break;
                    }
                }
            }

            public void WriteXml(AlfaXmlWriter writer)
            {
                writer.WriteStartElement(TagName);

                writer.WriteAttributeString("ModalDlg", modalDlg.ToString());
                writer.WriteAttributeString("MsgBox", msgBox.ToString());
                writer.WriteAttributeString("SecWin", secWin.ToString());

                writer.WriteEndElement();
            }
        }


        public class GSFontStyle
        {
            public const string TagName = "GSFontStyle";

            [Flags, FlagsIgnorZeroValInPropGrid]
            public enum CharStyle : byte { Normal = 0, Bold = 0x01, Italic = 0x02, Underline = 0x04, Uppercase = 0x08 }

            private CharStyle style;
            private string name = "";
            private Color color = Color.FromArgb(51, 51, 51);

            public GSFontStyle() { }
            public GSFontStyle(string aName) : this() { name = aName; }


            public override string ToString()
            {
                return System.Drawing.ColorTranslator.ToHtml(color) + " " + style.ToString();
            }


            public string Name { get { return name; } set { name = value; } }
            public CharStyle Style { get { return style; } set { style = value; } }
            public Color Color { get { return color; } set { color = value; } }


            public void ReadXml(XmlReader reader)
            {
                name = reader.GetAttribute("Name");

                string attrVal = reader.GetAttribute("Style");
                if (!string.IsNullOrEmpty(attrVal)) _ = Enum.TryParse(attrVal, out style);
                attrVal = reader.GetAttribute("Color");
                if (!string.IsNullOrEmpty(attrVal))
                {
                    try { color = System.Drawing.ColorTranslator.FromHtml(attrVal); }
                    catch { }
                }

                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        bool _exit = false;
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == TagName) _exit = true;
                        if (_exit) break;
                    }
                }
            }


            public void WriteXml(AlfaXmlWriter writer)
            {
                writer.WriteStartElement(TagName);

                writer.WriteAttributeString("Name", name);
                writer.WriteAttributeString("Style", style.ToString());
                writer.WriteAttributeString("Color", System.Drawing.ColorTranslator.ToHtml(color));

                writer.WriteEndElement();
            }
        }


        public class GSDynamicFontStyle
        {
            public const string TagName = "GSDynamicFontStyle";

            private string name = "";
            private GSFontStyle style;
            private GSFontStyle mouseOverStyle;

            public GSDynamicFontStyle() : this("") { }
            public GSDynamicFontStyle(string aName)
            {
                name = aName;
                style = new GSFontStyle("Style");
                mouseOverStyle = new GSFontStyle("MouseOverStyle");
            }

            public string Name { get { return name; } set { name = value; } }
            public GSFontStyle Style { get { return style; } set { style = value; } }
            public GSFontStyle MouseOverStyle { get { return mouseOverStyle; } set { mouseOverStyle = value; } }

            public void ReadXml(XmlReader reader)
            {
                name = reader.GetAttribute("Name");

                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        bool _exit = false;
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.EndElement:
                                if (reader.Name == TagName) _exit = true;
                                break;

                            case XmlNodeType.Element:
                                if (reader.Name == GSFontStyle.TagName)
                                {
                                    GSFontStyle gsFontStyle = new GSFontStyle();
                                    gsFontStyle.ReadXml(reader);
                                    if (gsFontStyle.Name == "Style") style = gsFontStyle;
                                    else mouseOverStyle = gsFontStyle;
                                }
                                break;
                        }
                        if (_exit) break;
                    }
                }
            }


            public void WriteXml(AlfaXmlWriter writer)
            {
                writer.WriteStartElement(TagName);

                writer.WriteAttributeString("Name", name);
                style.WriteXml(writer);
                mouseOverStyle.WriteXml(writer);

                writer.WriteEndElement();
            }
        }


        public class ChatbotOptionStyles
        {
            public const string TagName = "ChatbotOptionStyles";

            private GSDynamicFontStyle optionStyle;
            private GSDynamicFontStyle intentStyle;

            public ChatbotOptionStyles()
            {
                optionStyle = new GSDynamicFontStyle("OptionStyle");

                optionStyle.Style.Color = System.Drawing.ColorTranslator.FromHtml("#2d8ad0");

                optionStyle.MouseOverStyle.Color = System.Drawing.ColorTranslator.FromHtml("#2d8aa0");
                optionStyle.MouseOverStyle.Style |= GSFontStyle.CharStyle.Italic;

                intentStyle = new GSDynamicFontStyle("IntentStyle");

                intentStyle.Style.Color = System.Drawing.ColorTranslator.FromHtml("#b430a6");

                intentStyle.MouseOverStyle.Color = System.Drawing.ColorTranslator.FromHtml("#a430a6");
                intentStyle.MouseOverStyle.Style |= GSFontStyle.CharStyle.Bold | GSFontStyle.CharStyle.Italic;
            }

            public GSDynamicFontStyle OptionStyle { get { return optionStyle; } }
            public GSDynamicFontStyle IntentStyle { get { return intentStyle; } }

            public void ReadXml(XmlReader reader)
            {
                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        bool _exit = false;
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.EndElement:
                                if (reader.Name == TagName) _exit = true;
                                break;

                            case XmlNodeType.Element:
                                if (reader.Name == GSDynamicFontStyle.TagName)
                                {
                                    GSDynamicFontStyle gsDynamicFontStyle = new GSDynamicFontStyle();
                                    gsDynamicFontStyle.ReadXml(reader);
                                    switch (gsDynamicFontStyle.Name)
                                    {
                                        case "OptionStyle": optionStyle = gsDynamicFontStyle; break;
                                        case "IntentStyle": intentStyle = gsDynamicFontStyle; break;
                                    }
                                }
                                break;
                        }
                        if (_exit) break;
                    }
                }
            }


            public void WriteXml(AlfaXmlWriter writer)
            {
                writer.WriteStartElement(TagName);
                optionStyle.WriteXml(writer);
                intentStyle.WriteXml(writer);
                writer.WriteEndElement();
            }
        }


        public class TabBottomPaddingStyle
        {
            public const string TagName = "TabBottomPaddings";

            private int viewTab;
            private int objectProfileTab;

            public TabBottomPaddingStyle() { }

            public int ViewTab { get { return viewTab; } set { viewTab = value; } }
            public int ObjectProfileTab { get { return objectProfileTab; } set { objectProfileTab = value; } }

            public override string ToString()
            {
                return $"View: {viewTab.ToString()}, Profile: {objectProfileTab.ToString()}";
            }


            public void ReadXml(XmlReader reader)
            {
                string attrVal = reader.GetAttribute("ViewTab");
                try { viewTab = XmlConvert.ToInt32(attrVal); }
                catch { }
                attrVal = reader.GetAttribute("ObjectProfileTab");
                try { objectProfileTab = XmlConvert.ToInt32(attrVal); }
                catch { }

                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        bool _exit = false;
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == TagName) _exit = true;
                        if (_exit) break;
                    }
                }
            }


            public void WriteXml(AlfaXmlWriter writer)
            {
                writer.WriteStartElement(TagName);

                writer.WriteAttributeString("ViewTab", XmlConvert.ToString(viewTab));
                writer.WriteAttributeString("ObjectProfileTab", XmlConvert.ToString(objectProfileTab));

                writer.WriteEndElement();
            }
        }


        public class UsageTermsAknowledgement
        {
            public const string TagName = "UsageTermsAknowledgement";

            private string url = "";
            private string buttonText = "I Aknowledge.";

            [JsonIgnore]
            public bool IsApplied
            {
                get { return !string.IsNullOrEmpty(Url?.Trim()); }
            }

            public UsageTermsAknowledgement() { }

            public string Url { get { return url; } set { url = value; } }
            public string ButtonText { get { return buttonText; } set { buttonText = value; } }

            public override string ToString()
            {
                return url;
            }


            public void ReadXml(XmlReader reader)
            {
                url = reader.GetAttribute("Url");
                buttonText = reader.GetAttribute("ButtonText");

                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        bool _exit = false;
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == TagName) _exit = true;
                        if (_exit) break;
                    }
                }
            }


            public void WriteXml(AlfaXmlWriter writer)
            {
                writer.WriteStartElement(TagName);

                writer.WriteAttributeString("Url", url);
                writer.WriteAttributeString("ButtonText", buttonText);

                writer.WriteEndElement();
            }
        }



        public class VoiceRecorderFeedbackBar
        {
            public const string TagName = "VoiceRecorderFeedbackBar";

            private Color backColor = System.Drawing.ColorTranslator.FromHtml("#0899CC");
            private Color foreColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");

            public VoiceRecorderFeedbackBar() { }

            public Color BackColor { get { return backColor; } set { backColor = value; } }
            public Color ForeColor { get { return foreColor; } set { foreColor = value; } }

            public override string ToString()
            {
                return System.Drawing.ColorTranslator.ToHtml(backColor) + " : " + System.Drawing.ColorTranslator.ToHtml(foreColor);
            }

            public void ReadXml(XmlReader reader)
            {
                string attrVal = reader.GetAttribute("BackColor");
                try { backColor = System.Drawing.ColorTranslator.FromHtml(attrVal); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }
                attrVal = reader.GetAttribute("ForeColor");
                try { foreColor = System.Drawing.ColorTranslator.FromHtml(attrVal); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }

                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        bool _exit = false;
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == TagName) _exit = true;
                        if (_exit) break;
                    }
                }
            }

            public void WriteXml(AlfaXmlWriter writer)
            {
                writer.WriteStartElement(TagName);

                writer.WriteAttributeString("BackColor", System.Drawing.ColorTranslator.ToHtml(backColor));
                writer.WriteAttributeString("ForeColor", System.Drawing.ColorTranslator.ToHtml(foreColor));

                writer.WriteEndElement();
            }
        }



        public class DatasetHeaderStyle
        {
            public const string TagName = "DatasetHeaderStyle";

            private Color backColor = System.Drawing.ColorTranslator.FromHtml("whitesmoke");
            private Color foreColor = System.Drawing.ColorTranslator.FromHtml("#333333");

            public DatasetHeaderStyle() { }

            public Color BackColor { get { return backColor; } set { backColor = value; } }
            public Color ForeColor { get { return foreColor; } set { foreColor = value; } }

            public override string ToString()
            {
                return System.Drawing.ColorTranslator.ToHtml(backColor) + " : " + System.Drawing.ColorTranslator.ToHtml(foreColor);
            }


            public void ReadXml(XmlReader reader)
            {
                string attrVal = reader.GetAttribute("BackColor");
                try { backColor = System.Drawing.ColorTranslator.FromHtml(attrVal); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }
                attrVal = reader.GetAttribute("ForeColor");
                try { foreColor = System.Drawing.ColorTranslator.FromHtml(attrVal); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }

                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        bool _exit = false;
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == TagName) _exit = true;
                        if (_exit) break;
                    }
                }
            }


            public void WriteXml(AlfaXmlWriter writer)
            {
                writer.WriteStartElement(TagName);

                writer.WriteAttributeString("BackColor", System.Drawing.ColorTranslator.ToHtml(backColor));
                writer.WriteAttributeString("ForeColor", System.Drawing.ColorTranslator.ToHtml(foreColor));

                writer.WriteEndElement();
            }
        }



        public class GanttTimeMarkerStyle
        {
            public const string TagName = "GanttTimeMarkerStyle";

            public enum StyleType { Month, Quarter, Year }

            private StyleType type;
            private LineStyle lineStyle = LineStyle.Solid;
            private int lineWidth = 1;
            private Color lineColor = Color.WhiteSmoke;

            public GanttTimeMarkerStyle(StyleType aType)
            {
                type = aType;
                switch (type)
                {
                    case StyleType.Month:
                        lineColor = Color.WhiteSmoke;
                        lineWidth = 5;
                        break;
                    case StyleType.Quarter:
                        lineColor = Color.WhiteSmoke;
                        lineWidth = 10;
                        break;
                    case StyleType.Year:
                        lineColor = Color.GhostWhite;
                        lineWidth = 20;
                        break;
                }
            }

            public StyleType Type { get { return type; } set { type = value; } }
            public LineStyle LineStyle { get { return lineStyle; } set { lineStyle = value; } }
            public int LineWidth { get { return lineWidth; } set { lineWidth = value; } }
            public Color LineColor { get { return lineColor; } set { lineColor = value; } }

            public override string ToString()
            {
                return type.ToString() + " " + lineColor.ToString() + " " + lineStyle.ToString();
            }

            public void ReadXml(XmlReader reader)
            {
                string attrVal = reader.GetAttribute("Type");
                try { type = (StyleType)Enum.Parse(typeof(StyleType), attrVal, true); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }
                attrVal = reader.GetAttribute("LineStyle");
                try { lineStyle = (LineStyle)Enum.Parse(typeof(LineStyle), attrVal, true); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }
                attrVal = reader.GetAttribute("LineWidth");
                try
                {
                    lineWidth = XmlConvert.ToInt32(attrVal);
                }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }
                attrVal = reader.GetAttribute("LineColor");
                try { lineColor = System.Drawing.ColorTranslator.FromHtml(attrVal); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }

                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        bool _exit = false;
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == TagName) _exit = true;
                        if (_exit) break;
                    }
                }
            }

            public void WriteXml(AlfaXmlWriter writer)
            {
                writer.WriteStartElement(TagName);

                writer.WriteAttributeString("Type", Enum.GetName(typeof(StyleType), type));
                writer.WriteAttributeString("LineStyle", Enum.GetName(typeof(LineStyle), lineStyle));
                writer.WriteAttributeString("LineWidth", XmlConvert.ToString(lineWidth));
                writer.WriteAttributeString("LineColor", System.Drawing.ColorTranslator.ToHtml(lineColor));

                writer.WriteEndElement();
            }
        }


        public class ThirdPartyServiceDataSecurityInfoStyle
        {
            public const string TagName = "ThirdPartyServiceDataSecurityInfoStyle";

            private Color borderColor = Color.FromArgb(0, 111, 151);
            private Color captionFontColor = Color.FromArgb(51, 51, 51);
            private Color text1FontColor = Color.FromArgb(51, 51, 51);
            private Color linkFontColor = Color.FromArgb(8, 153, 204);
            private Color text2FontColor = Color.FromArgb(51, 51, 51);

            public ThirdPartyServiceDataSecurityInfoStyle() { }

            public Color BorderColor { get { return borderColor; } set { borderColor = value; } }
            public Color CaptionFontColor { get { return captionFontColor; } set { captionFontColor = value; } }
            public Color Text1FontColor { get { return text1FontColor; } set { text1FontColor = value; } }
            public Color LinkFontColor { get { return linkFontColor; } set { linkFontColor = value; } }
            public Color Text2FontColor { get { return text2FontColor; } set { text2FontColor = value; } }

            public void ReadXml(XmlReader reader)
            {
                string attrVal = reader.GetAttribute("BorderColor");
                try { borderColor = System.Drawing.ColorTranslator.FromHtml(attrVal); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }
                attrVal = reader.GetAttribute("CaptionFontColor");
                try { captionFontColor = System.Drawing.ColorTranslator.FromHtml(attrVal); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }
                attrVal = reader.GetAttribute("Text1FontColor");
                try { text1FontColor = System.Drawing.ColorTranslator.FromHtml(attrVal); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }
                attrVal = reader.GetAttribute("Text2FontColor");
                try { text2FontColor = System.Drawing.ColorTranslator.FromHtml(attrVal); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }
                attrVal = reader.GetAttribute("LinkFontColor");
                try { linkFontColor = System.Drawing.ColorTranslator.FromHtml(attrVal); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }

                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        bool _exit = false;
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == TagName) _exit = true;
                        if (_exit) break;
                    }
                }
            }


            public void WriteXml(AlfaXmlWriter writer)
            {
                writer.WriteStartElement(TagName);

                writer.WriteAttributeString("BorderColor", System.Drawing.ColorTranslator.ToHtml(borderColor));
                writer.WriteAttributeString("CaptionFontColor", System.Drawing.ColorTranslator.ToHtml(captionFontColor));
                writer.WriteAttributeString("Text1FontColor", System.Drawing.ColorTranslator.ToHtml(text1FontColor));
                writer.WriteAttributeString("Text2FontColor", System.Drawing.ColorTranslator.ToHtml(text2FontColor));
                writer.WriteAttributeString("LinkFontColor", System.Drawing.ColorTranslator.ToHtml(linkFontColor));

                writer.WriteEndElement();
            }
        }


        public partial class LightWeightTextWindowSkin
        {
            public const string TagName = "LightWeightTextWindowSkin";

            private WinRole role;
            private Color borderColor = System.Drawing.ColorTranslator.FromHtml("#9bcbdc");
            private Color backColor = System.Drawing.ColorTranslator.FromHtml("#CCDDFF");
            private Color fontColor = System.Drawing.ColorTranslator.FromHtml("#333333");

            public LightWeightTextWindowSkin(WinRole aRole)
            {
                role = aRole;
            }

            public Color BorderColor { get { return borderColor; } set { borderColor = value; } }
            public Color BackColor { get { return backColor; } set { backColor = value; } }
            public Color FontColor { get { return fontColor; } set { fontColor = value; } }
            public WinRole Role { get { return role; } set { role = value; } }

            public override string ToString()
            {
                return role.ToString();
            }

            public void ReadXml(XmlReader reader)
            {
                string attrVal = reader.GetAttribute("Role");
                try { role = (WinRole)Enum.Parse(typeof(WinRole), attrVal, true); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }

                attrVal = reader.GetAttribute("BackColor");
                try { backColor = System.Drawing.ColorTranslator.FromHtml(attrVal); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }
                attrVal = reader.GetAttribute("FontColor");
                try { fontColor = System.Drawing.ColorTranslator.FromHtml(attrVal); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }
                attrVal = reader.GetAttribute("BorderColor");
                try { borderColor = System.Drawing.ColorTranslator.FromHtml(attrVal); }
                catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex); }

                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        bool _exit = false;
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == TagName) _exit = true;
                        if (_exit) break;
                    }
                }
            }
        }
    }
}
