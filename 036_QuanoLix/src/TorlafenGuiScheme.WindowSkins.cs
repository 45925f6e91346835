/*
 * Holds the skin and layout settings nested in AlfaGuiScheme for editors, cockpit containers,
 * automated help windows and presentation toolbars, each as a small mutable object with plain
 * get/set properties. The editor, cockpit and help-window classes round-trip through XML. WriteXml
 * emits one element named by the class's TagName, with each setting as an attribute. ReadXml reads
 * those attributes back one by one and logs any parse failure at debug level, so the affected
 * field keeps its current or default value. ReadXml then moves the reader to the matching end tag,
 * and ToString builds a short one-line summary of the main values.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.Drawing;
using MibeNor;
using System.Globalization;

namespace QuanoLix
{
  public partial class AlfaGuiScheme : AlfaObjectDef
  {
    public partial class LightWeightTextWindowSkin
    {
      /// <summary>
      /// Role values are saved by enum name in WriteXml, so renaming a member changes the text that
      /// gets written.
      /// </summary>
      public enum WinRole
      {
        Unknown = 0,
        ControlHint = 1,
      }

      /// <summary>
      /// Writes one element named TagName with no child content. Its attributes are the role name
      /// and the three colors, each in the HTML form produced by ColorTranslator.ToHtml.
      /// </summary>
      public void WriteXml(AlfaXmlWriter writer)
      {
        writer.WriteStartElement(TagName);
        writer.WriteAttributeString("Role", Enum.GetName(typeof(WinRole), role));
        writer.WriteAttributeString("BackColor", ColorTranslator.ToHtml(backColor));
        writer.WriteAttributeString("FontColor", ColorTranslator.ToHtml(fontColor));
        writer.WriteAttributeString("BorderColor", ColorTranslator.ToHtml(borderColor));
        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Editor layout options: rendering style, stack arrangement, hint display, caption column
    /// width and collapsible group box colors. ReadXml and WriteXml round-trip them under TagName.
    /// </summary>
    public class EditorRenderingOptioins
    {
      /// <summary>
      /// WriteXml uses this as the element name and ReadXml scans for it as the end tag, so both
      /// depend on it staying the same.
      /// </summary>
      public const String TagName = "EditorRenderingOptioins";

      /// <summary>
      /// The override flag is fixed here. HasOverrideFlag exposes it read-only, WriteXml never
      /// writes it, and JsonIgnore keeps it out of JSON.
      /// </summary>
      public EditorRenderingOptioins(bool aHasOverrideFlag)
      {
        bHasOverrideFlag = aHasOverrideFlag;
      }

      /// <summary>
      /// Members are saved by name and parsed case-insensitively, so renaming one stops older files
      /// holding the old name from loading that value.
      /// </summary>
      public enum Style
      {
        Traditional = 0,
        Stack = 1,
        Categorized = 3,
        CARD_GRID = 4,
      }

      public Style RenderingStyle
      {
        get
        {
          return renderingStyle;
        }

        set
        {
          renderingStyle = value;
        }
      }

      /// <summary>
      /// ToString only shows this when RenderingStyle is Stack, but it is always written and read
      /// whatever the style.
      /// </summary>
      public enum Stack
      {
        OneColumn = 0,
        TwoColumns = 1,
        Horizontal = 2,
      }

      public Stack StackType
      {
        get
        {
          return stackType;
        }

        set
        {
          stackType = value;
        }
      }

      public bool PreserveLayoutInGroupBoxes
      {
        get
        {
          return bPreserveLayoutInGroupBoxes;
        }

        set
        {
          bPreserveLayoutInGroupBoxes = value;
        }
      }

      public bool ShowHintInLine
      {
        get
        {
          return bShowHintInLine;
        }

        set
        {
          bShowHintInLine = value;
        }
      }

      public bool ShowCollapseTabsButton
      {
        get
        {
          return bShowCollapseTabsButton;
        }

        set
        {
          bShowCollapseTabsButton = value;
        }
      }

      public string ControlHintIcon
      {
        get
        {
          return controlHintIcon;
        }

        set
        {
          controlHintIcon = value;
        }
      }

      public bool OverrideGuiScheme
      {
        get
        {
          return bOverrideGuiScheme;
        }

        set
        {
          bOverrideGuiScheme = value;
        }
      }

      public int CaptionColWidth
      {
        get
        {
          return captionColWidth;
        }

        set
        {
          captionColWidth = value;
        }
      }

      /// <summary>
      /// Kept out of JSON and not written to XML, so the flag only ever comes from the constructor.
      /// </summary>
      [JsonIgnore]
      public bool HasOverrideFlag
      {
        get
        {
          return bHasOverrideFlag;
        }
      }

      public Color CollapsableGroupboxFrameColor
      {
        get
        {
          return collapsableGroupboxFrameColor;
        }

        set
        {
          collapsableGroupboxFrameColor = value;
        }
      }

      public Color CollapsableGroupboxCaptionFontColor
      {
        get
        {
          return collapsableGroupboxCaptionFontColor;
        }

        set
        {
          collapsableGroupboxCaptionFontColor = value;
        }
      }

      /// <summary>
      /// A Stack style adds the stack type and the preserve-layout flag. For example, Stack with
      /// TwoColumns and true gives "Stack TwoColumns True". Any other style gives just its name,
      /// e.g. "Categorized".
      /// </summary>
      public override string ToString()
      {
        return renderingStyle.ToString() + (renderingStyle == Style.Stack ? " "+stackType.ToString()+" "+bPreserveLayoutInGroupBoxes.ToString() : "");
      }
  
      /// <summary>
      /// Reads each attribute in its own try block, so one bad value does not stop the rest. A
      /// failed parse is logged and leaves the field unchanged, so field initializers survive a
      /// missing or malformed attribute. The reader must be positioned on this element's start tag,
      /// because GetAttribute reads from the current node.
      /// </summary>
      public void ReadXml(XmlReader reader)
      {
        // A missing attribute yields null, which Enum.Parse rejects with an exception. The
        // exception is caught and logged, and the current style is kept. The true argument makes
        // parsing ignore case, so "stack" reads as Style.Stack.
        string strValue = reader.GetAttribute("RenderingStyle");
        try
        {
          renderingStyle = (Style)Enum.Parse(typeof(Style), strValue, true);
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
        }

        strValue = reader.GetAttribute("StackType");
        try
        {
          stackType = (Stack)Enum.Parse(typeof(Stack), strValue, true);
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
        }

        // XmlConvert.ToBoolean accepts "true", "false", "1" and "0". Anything else, including a
        // missing attribute, throws and keeps the current value, which is true on a fresh
        // instance.
        strValue = reader.GetAttribute("PreserveLayoutInGroupBoxes");
        try
        {
          bPreserveLayoutInGroupBoxes = XmlConvert.ToBoolean(strValue);
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
        }

        // Unlike the flags above, a missing or blank value is skipped before parsing. Files
        // without this attribute therefore load without a logged exception and keep the current
        // value.
        strValue = reader.GetAttribute("ShowHintInLine");
        try
        {
          if (!string.IsNullOrWhiteSpace(strValue))
          {
            bShowHintInLine = XmlConvert.ToBoolean(strValue);
          }
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
        }

        strValue = reader.GetAttribute("ShowCollapseTabsButton");
        try
        {
          if (!string.IsNullOrWhiteSpace(strValue))
          {
            bShowCollapseTabsButton = XmlConvert.ToBoolean(strValue);
          }
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
        }

        // Only a non-empty name replaces the icon, so an absent or empty attribute keeps "Device"
        // or the earlier value.
        strValue = reader.GetAttribute("ControlHintIcon");
        if (!string.IsNullOrEmpty(strValue))
        {
          controlHintIcon = strValue;
        }

        strValue = reader.GetAttribute("OverrideGuiScheme");
        try
        {
          bOverrideGuiScheme = XmlConvert.ToBoolean(strValue);
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
        }

        // Parsed as an invariant integer, e.g. "150" gives 150. A missing or non-numeric value
        // keeps 120 or the earlier width.
        strValue = reader.GetAttribute("CaptionColWidth");
        try
        {
          captionColWidth = XmlConvert.ToInt32(strValue);
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
        }

        // Colors are read in HTML notation such as "#8cbbf5". Empty values skip parsing
        // altogether, and values ColorTranslator cannot parse are logged and ignored.
        strValue = reader.GetAttribute("CollapsableGroupboxFrameColor");
        if (!string.IsNullOrEmpty(strValue))
        {
          try
          {
            collapsableGroupboxFrameColor = ColorTranslator.FromHtml(strValue);
          }
          catch (Exception e)
          {
            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
          }
        }

        strValue = reader.GetAttribute("CollapsableGroupboxCaptionFontColor");
        if (!string.IsNullOrEmpty(strValue))
        {
          try
          {
            collapsableGroupboxCaptionFontColor = ColorTranslator.FromHtml(strValue);
          }
          catch (Exception e)
          {
            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
          }
        }

        // For a non-empty element, reads forward until an end tag named TagName, discarding any
        // child nodes. This leaves the reader on this element's end tag. An empty element has no
        // end tag, and looping here would consume the caller's following nodes, hence the
        // IsEmptyElement check.
        if (!reader.IsEmptyElement)
        {
          while (reader.Read())
          {
            bool bEnough = false;
            if (reader.NodeType == XmlNodeType.EndElement
                && reader.Name == TagName)
            {
              bEnough = true;
            }

            if (bEnough)
            {
              break;
            }
          }
        }
      }

      /// <summary>
      /// Writes every option regardless of style, so ReadXml can restore all of them. Booleans use
      /// XmlConvert's "true"/"false". Colors use ColorTranslator's HTML form, so the default frame
      /// color is written as "#8CBBF5".
      /// </summary>
      public void WriteXml(AlfaXmlWriter writer)
      {
        writer.WriteStartElement(TagName);

        writer.WriteAttributeString("RenderingStyle", Enum.GetName(typeof(Style), renderingStyle));
        writer.WriteAttributeString("StackType", Enum.GetName(typeof(Stack), stackType));
        writer.WriteAttributeString("PreserveLayoutInGroupBoxes", XmlConvert.ToString(bPreserveLayoutInGroupBoxes));
        writer.WriteAttributeString("ShowHintInLine", XmlConvert.ToString(bShowHintInLine));
        writer.WriteAttributeString("ShowCollapseTabsButton", XmlConvert.ToString(bShowCollapseTabsButton));
        writer.WriteAttributeString("ControlHintIcon", controlHintIcon);
        writer.WriteAttributeString("OverrideGuiScheme", XmlConvert.ToString(bOverrideGuiScheme));
        writer.WriteAttributeString("CaptionColWidth", XmlConvert.ToString(captionColWidth));
        writer.WriteAttributeString("CollapsableGroupboxFrameColor", ColorTranslator.ToHtml(collapsableGroupboxFrameColor));
        writer.WriteAttributeString("CollapsableGroupboxCaptionFontColor", ColorTranslator.ToHtml(collapsableGroupboxCaptionFontColor));

        writer.WriteEndElement();
      }

      /// <summary>
      /// These defaults apply to new instances and to any attribute ReadXml cannot parse.
      /// renderingStyle and stackType start at their zero members, Traditional and OneColumn.
      /// </summary>
      private Style renderingStyle;
      private Stack stackType;
      private bool bOverrideGuiScheme;
      private bool bHasOverrideFlag;
      private bool bPreserveLayoutInGroupBoxes = true;
      private bool bShowCollapseTabsButton;
      private int captionColWidth = 120;
      private bool bShowHintInLine = true;
      private string controlHintIcon = "Device";
      private Color collapsableGroupboxFrameColor = ColorTranslator.FromHtml("#8cbbf5");
      private Color collapsableGroupboxCaptionFontColor = ColorTranslator.FromHtml("#333333");
    }

    /// <summary>
    /// Setting for automatic height reduction of objects inside a cockpit container, with a
    /// percentage threshold, round-tripped through XML under TagName.
    /// </summary>
    public class CockpitContainedObjectsBehaviour
    {
      public const String TagName = "CockpitContainedObjectsBehaviour";

      public CockpitContainedObjectsBehaviour()
      {
      }

      /// <summary>
      /// Enabled with threshold 20 gives "True 20%". Disabled gives just "False", because the
      /// threshold is left out. The number is formatted with the invariant culture.
      /// </summary>
      public override string ToString()
      {
        return bAutomaticallyReduceHeight.ToString() + (bAutomaticallyReduceHeight ? " "+ heightDiffThreshold.ToString(CultureInfo.InvariantCulture) +"%" : "");
      }

      public bool AutomaticallyReduceHeight
      {
        get
        {
          return bAutomaticallyReduceHeight;
        }

        set
        {
          bAutomaticallyReduceHeight = value;
        }
      }

      public int HeightDiffThreshold
      {
        get
        {
          return heightDiffThreshold;
        }

        set
        {
          heightDiffThreshold = value;
        }
      }

      /// <summary>
      /// Same tolerant pattern as the other ReadXml methods: a missing or malformed flag is logged
      /// and the current value, true on a fresh instance, is kept.
      /// </summary>
      public void ReadXml(XmlReader reader)
      {
        string strValue = reader.GetAttribute("AutomaticallyReduceHeight");
        try
        {
          bAutomaticallyReduceHeight = XmlConvert.ToBoolean(strValue);
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
        }

        // A blank threshold is skipped without logging. WriteXml omits this attribute when
        // reduction is off, so such files keep the current threshold, which is 20 on a fresh
        // instance.
        strValue = reader.GetAttribute("HeightDiffThreshold");
        try
        {
          if (!string.IsNullOrWhiteSpace(strValue))
            heightDiffThreshold = XmlConvert.ToInt32(strValue);
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
        }

        // Skips to this element's end tag, as in the other readers, leaving the reader positioned
        // on it.
        if (!reader.IsEmptyElement)
        {
          while (reader.Read())
          {
            bool bEnough = false;
            if (reader.NodeType == XmlNodeType.EndElement
                && reader.Name == TagName)
            {
              bEnough = true;
            }

            if (bEnough)
            {
              break;
            }
          }
        }
      }

      /// <summary>
      /// The threshold is written only when automatic reduction is on. A disabled setting therefore
      /// loses its threshold on save and reloads with whatever the target instance already holds.
      /// </summary>
      public void WriteXml(AlfaXmlWriter writer)
      {
        writer.WriteStartElement(TagName);

        writer.WriteAttributeString("AutomaticallyReduceHeight", XmlConvert.ToString(bAutomaticallyReduceHeight));
        if (bAutomaticallyReduceHeight)
        {
          writer.WriteAttributeString("HeightDiffThreshold", XmlConvert.ToString(heightDiffThreshold));
        }

        writer.WriteEndElement();
      }

      private bool bAutomaticallyReduceHeight = true;

      private int heightDiffThreshold = 20;
    }

    /// <summary>
    /// Position and size of an automated help window, tied to one AutomatedHelpOwner value,
    /// round-tripped through XML under TagName.
    /// </summary>
    public class AutomatedHelpWindowPos
    {
      public const String TagName = "AutomatedHelpWindowPos";

      public enum Position
      {
        Center = 0,
        UpperLeft = 1,
        UpperRight = 2,
        LowerLeft = 3,
        LowerRight = 4
      }

      /// <summary>
      /// Stores the owner class. ReadXml may replace it from the EntityClass attribute.
      /// </summary>
      public AutomatedHelpWindowPos(AutomatedHelpOwner anEntClass)
      {
        entityClass = anEntClass;
      }

      /// <summary>
      /// With descriptors on, the defaults give "Center 70% 70%", with height before width. The
      /// percent sign is appended whatever Units holds. With descriptors off, only the position
      /// name is returned.
      /// </summary>
      public override string ToString()
      {
        return ShowSizeDescriptors ? pos.ToString()+" "+ height.ToString(CultureInfo.InvariantCulture)+"% "+ width.ToString(CultureInfo.InvariantCulture) + "%" : pos.ToString();
      }

      public Position WindowPos
      {
        get
        {
          return pos;
        }

        set
        {
          pos = value;
        }
      }

      public AutomatedHelpOwner EntityClass
      {
        get
        {
          return entityClass;
        }

        set
        {
          entityClass = value;
        }
      }

      public int Width
      {
        get
        {
          return width;
        }

        set
        {
          width = value;
        }
      }

      public int Height
      {
        get
        {
          return height;
        }

        set
        {
          height = value;
        }
      }

      /// <summary>
      /// Unit for Width and Height. It is neither written to nor read from XML, and JsonIgnore
      /// keeps it out of JSON.
      /// </summary>
      public enum MeasureUnits
      {
        Px = 0,
        Percent = 1
      }

      /// <summary>
      /// Only affects ToString output. It is not stored in XML or JSON.
      /// </summary>
      [JsonIgnore]
      public bool ShowSizeDescriptors
      {
        get
        {
          return bShowSizeDescriptors;
        }

        set
        {
          bShowSizeDescriptors = value;
        }
      }

      [JsonIgnore]
      public MeasureUnits Units
      {
        get
        {
          return units;
        }

        set
        {
          units = value;
        }
      }

      /// <summary>
      /// Reads owner class, position, width and height in turn. Enum values are parsed by
      /// case-insensitive name. Any missing or malformed attribute is logged and the field keeps
      /// its current value, e.g. 70 for a fresh width.
      /// </summary>
      public void ReadXml(XmlReader reader)
      {
        string strValue = reader.GetAttribute("EntityClass");
        try
        {
          entityClass = (AutomatedHelpOwner)Enum.Parse(typeof(AutomatedHelpOwner), strValue, true);
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
        }

        strValue = reader.GetAttribute("WindowPos");
        try
        {
          pos = (Position)Enum.Parse(typeof(Position), strValue, true);
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
        }

        strValue = reader.GetAttribute("Width");
        try
        {
          width = XmlConvert.ToInt32(strValue);
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
        }

        strValue = reader.GetAttribute("Height");
        try
        {
          height = XmlConvert.ToInt32(strValue);
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
        }

        // Advances to this element's end tag so the caller continues after it.
        if (!reader.IsEmptyElement)
        {
          while (reader.Read())
          {
            bool bEnough = false;
            if (reader.NodeType == XmlNodeType.EndElement
                && reader.Name == TagName)
            {
              bEnough = true;
            }

            if (bEnough)
            {
              break;
            }
          }
        }
      }

      /// <summary>
      /// Units and ShowSizeDescriptors are not written. After ReadXml they keep whatever the
      /// receiving instance already had.
      /// </summary>
      public void WriteXml(AlfaXmlWriter writer)
      {
        writer.WriteStartElement(TagName);

        writer.WriteAttributeString("EntityClass", Enum.GetName(typeof(AutomatedHelpOwner), entityClass));
        writer.WriteAttributeString("WindowPos", Enum.GetName(typeof(Position), pos));
        writer.WriteAttributeString("Width", XmlConvert.ToString(width));
        writer.WriteAttributeString("Height", XmlConvert.ToString(height));

        writer.WriteEndElement();
      }

      /// <summary>
      /// Size defaults are 70 with percent units. pos starts at Center, its zero member.
      /// </summary>
      private Position pos;
      private AutomatedHelpOwner entityClass;
      private int width = 70;
      private int height = 70;
      private MeasureUnits units = MeasureUnits.Percent;
      private bool bShowSizeDescriptors = true;
    }

    /// <summary>
    /// Colors, border and picture names for an automated help window, whose default pictures depend
    /// on the window class.
    /// </summary>
    public class AutomatedHelpWindowSkin
    {
      public const String TagName = "AutomatedHelpWindowSkin";

      /// <summary>
      /// winClass must be set before SetImage runs, because SetImage chooses the pictures from it.
      /// </summary>
      public AutomatedHelpWindowSkin(AutomatedWinSkinType aWinClass)
      {
        winClass = aWinClass;
        SetImage();
      }

      /// <summary>
      /// Summarises button picture, caption background, border color and border width. A ChatBot
      /// skin with default colors gives "SlideInChatBot #CDCDEF #005588 1px".
      /// </summary>
      public override string ToString()
      {
        return buttonPicture+" "+ ColorTranslator.ToHtml(captionBackColor)+ " "+ ColorTranslator.ToHtml(borderColor) +" "+ borderWidth.ToString(CultureInfo.InvariantCulture) + "px";
      }

      public int BorderWidth
      {
        get
        {
          return borderWidth;
        }

        set
        {
          borderWidth = value;
        }
      }

      public Color BorderColor
      {
        get
        {
          return borderColor;
        }

        set
        {
          borderColor = value;
        }
      }

      public Color CaptionBackColor
      {
        get
        {
          return captionBackColor;
        }

        set
        {
          captionBackColor = value;
        }
      }

      public Color FlyInBackColor
      {
        get
        {
          return flyInBackColor;
        }

        set
        {
          flyInBackColor = value;
        }
      }

      public Color NotchTabBackColor
      {
        get
        {
          return notchTabBackColor;
        }

        set
        {
          notchTabBackColor = value;
        }
      }

      public Color CaptionForeColor
      {
        get
        {
          return captionForeColor;
        }

        set
        {
          captionForeColor = value;
        }
      }

      public Color WindowBackColor
      {
        get
        {
          return windowBackColor;
        }

        set
        {
          windowBackColor = value;
        }
      }

      public string ButtonPicture
      {
        get
        {
          return buttonPicture;
        }

        set
        {
          buttonPicture = value;
        }
      }

      public string CaptCrossPicture
      {
        get
        {
          return captCrossPicture;
        }

        set
        {
          captCrossPicture = value;
        }
      }

      public AutomatedWinSkinType WinClass
      {
        get
        {
          return winClass;
        }

        set
        {
          winClass = value;
        }
      }

      /// <summary>
      /// Chooses the button picture from winClass. For the bot types and the collaboration panel it
      /// also chooses the caption close-cross picture. Other listed types change only buttonPicture
      /// and leave captCrossPicture as it was, e.g. "AutomWinClose" on a fresh instance.
      /// BroadcastMessage and any unlisted class change neither, so a fresh BroadcastMessage skin
      /// keeps an empty button picture.
      /// </summary>
      private void SetImage()
      {
        switch (winClass)
        {
          case AutomatedWinSkinType.AutomatedHelpAssistant:
            buttonPicture = "SlideInAssist";
            break;

          case AutomatedWinSkinType.ChatBot:
            buttonPicture = "SlideInChatBot";
            captCrossPicture = "AlfaBotCloseCrossDark";
            break;

          case AutomatedWinSkinType.HelpBot:
            buttonPicture = "SlideInHelpBot";
            captCrossPicture = "AlfaBotCloseCrossDark";
            break;

          case AutomatedWinSkinType.FeedbackBot:
            buttonPicture = "SlideInFeedbackBot";
            captCrossPicture = "AlfaBotCloseCrossDark";
            break;

          case AutomatedWinSkinType.MyLastEventFeedbackBot:
            buttonPicture = "Event";
            captCrossPicture = "AlfaBotCloseCrossDark";
            break;

          case AutomatedWinSkinType.TeamsCollaborationPanel:
            buttonPicture = "TeamsCollaborationPanel";
            captCrossPicture = "AlfaBotCloseCrossDark";
            break;

          case AutomatedWinSkinType.QualityWidget:
            buttonPicture = "SlideInQualityWidget";
            break;

          case AutomatedWinSkinType.GuidedNavigation:
            buttonPicture = "Recommendation";
            break;

          case AutomatedWinSkinType.CommunityFeedback:
            buttonPicture = "Device";
            break;

          case AutomatedWinSkinType.EventFeedback:
            buttonPicture = "Event";
            break;

          case AutomatedWinSkinType.CheckFeedbackObject:
            buttonPicture = "Feedback";
            break;

          case AutomatedWinSkinType.BroadcastMessage:
            break;
        }
      }

      /// <summary>
      /// Sets winClass first and reruns SetImage so the pictures match the class just read. The
      /// saved picture attributes are applied afterwards, so non-empty saved names override the
      /// derived ones. Calling SetImage after them would overwrite those saved names.
      /// </summary>
      public void ReadXml(XmlReader reader)
      {
        // GetEnum is passed AutomatedWinSkinType.Default as its fallback argument.
        winClass = XmlSerializableUtils.GetEnum<AutomatedWinSkinType>(reader, "WinClass", AutomatedWinSkinType.Default);
        SetImage();

        // A missing or non-numeric width is logged and keeps the current width, 1 on a fresh
        // instance.
        string strValue = reader.GetAttribute("BorderWidth");
        try
        {
          borderWidth = XmlConvert.ToInt32(strValue);
        }
        catch (Exception e)
        {
          LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
        }

        // Each color below is parsed only when non-empty. Failures are logged and the current
        // color is kept.
        strValue = reader.GetAttribute("BorderColor");
        if (!string.IsNullOrEmpty(strValue))
        {
          try
          {
            borderColor = ColorTranslator.FromHtml(strValue);
          }
          catch (Exception e)
          {
            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
          }
        }

        strValue = reader.GetAttribute("CaptionBackColor");
        if (!string.IsNullOrEmpty(strValue))
        {
          try
          {
            captionBackColor = ColorTranslator.FromHtml(strValue);
          }
          catch (Exception e)
          {
            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
          }
        }

        strValue = reader.GetAttribute("FlyInBackColor");
        if (!string.IsNullOrEmpty(strValue))
        {
          try
          {
            flyInBackColor = ColorTranslator.FromHtml(strValue);
          }
          catch (Exception e)
          {
            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
          }
        }

        strValue = reader.GetAttribute("NotchTabBackColor");
        if (!string.IsNullOrEmpty(strValue))
        {
          try
          {
            notchTabBackColor = ColorTranslator.FromHtml(strValue);
          }
          catch (Exception e)
          {
            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
          }
        }

        strValue = reader.GetAttribute("CaptionForeColor");
        if (!string.IsNullOrEmpty(strValue))
        {
          try
          {
            captionForeColor = ColorTranslator.FromHtml(strValue);
          }
          catch (Exception e)
          {
            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
          }
        }

        strValue = reader.GetAttribute("WindowBackColor");
        if (!string.IsNullOrEmpty(strValue))
        {
          try
          {
            windowBackColor = ColorTranslator.FromHtml(strValue);
          }
          catch (Exception e)
          {
            LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
          }
        }

        // An empty or absent picture name keeps the one chosen by SetImage above.
        strValue = reader.GetAttribute("ButtonPicture");
        if (!string.IsNullOrEmpty(strValue))
        {
          buttonPicture = strValue;
        }

        strValue = reader.GetAttribute("CaptCrossPicture");
        if (!string.IsNullOrEmpty(strValue))
        {
          captCrossPicture = strValue;
        }


        // Moves the reader to this element's end tag, discarding any child content.
        if (!reader.IsEmptyElement)
        {
          while (reader.Read())
          {
            bool bEnough = false;
            if (reader.NodeType == XmlNodeType.EndElement
                && reader.Name == TagName)
            {
              bEnough = true;
            }

            if (bEnough)
            {
              break;
            }
          }
        }
      }

      /// <summary>
      /// WinClass is written by name so ReadXml can rebuild the derived pictures. Both picture
      /// names are also written, so a reload restores them exactly even if SetImage would pick
      /// differently.
      /// </summary>
      public void WriteXml(AlfaXmlWriter writer)
      {
        writer.WriteStartElement(TagName);

        writer.WriteAttributeString("WinClass", Enum.GetName(typeof(AutomatedWinSkinType), winClass));

        writer.WriteAttributeString("BorderWidth", XmlConvert.ToString(borderWidth));
        writer.WriteAttributeString("BorderColor", ColorTranslator.ToHtml(borderColor));
        writer.WriteAttributeString("CaptionBackColor", ColorTranslator.ToHtml(captionBackColor));
        writer.WriteAttributeString("FlyInBackColor", ColorTranslator.ToHtml(flyInBackColor));
        writer.WriteAttributeString("NotchTabBackColor", ColorTranslator.ToHtml(notchTabBackColor));
        writer.WriteAttributeString("CaptionForeColor", ColorTranslator.ToHtml(captionForeColor));
        writer.WriteAttributeString("WindowBackColor", ColorTranslator.ToHtml(windowBackColor));
        writer.WriteAttributeString("ButtonPicture", buttonPicture);
        writer.WriteAttributeString("CaptCrossPicture", captCrossPicture);
        writer.WriteEndElement();
      }

      /// <summary>
      /// Colors default to HTML values parsed once per instance. captCrossPicture starts as
      /// "AutomWinClose" until SetImage or ReadXml replaces it.
      /// </summary>
      private AutomatedWinSkinType winClass;
      private int borderWidth = 1;
      private Color borderColor = ColorTranslator.FromHtml("#005588");
      private Color flyInBackColor = ColorTranslator.FromHtml("#CDCDEF");
      private Color notchTabBackColor = ColorTranslator.FromHtml("#CDCDEF");
      private Color captionBackColor = ColorTranslator.FromHtml("#CDCDEF");
      private Color captionForeColor = ColorTranslator.FromHtml("#005588");
      private Color windowBackColor = ColorTranslator.FromHtml("#FFFFFF");
      private string buttonPicture = "";
      private string captCrossPicture = "AutomWinClose";
    }

    public partial class PresentationToolbarStyle
    {
      public const String TagName = "PRESENTATIONTOOLBARSTYLE";

      /// <summary>
      /// The toolbar type is fixed here, because Type has no setter.
      /// </summary>
      public PresentationToolbarStyle(ToolbarType aType)
      {
        type = aType;
      }

      public Color BackColor
      {
        get
        {
          return backColor;
        }

        set
        {
          backColor = value;
        }
      }

      public Color BorderColor
      {
        get
        {
          return borderColor;
        }

        set
        {
          borderColor = value;
        }
      }

      public int BorderWidth
      {
        get
        {
          return borderWidth;
        }

        set
        {
          borderWidth = value;
        }
      }

      public bool GrayScaleIcons
      {
        get
        {
          return bGrayScaleIcons;
        }

        set
        {
          bGrayScaleIcons = value;
        }
      }

      public ToolbarType Type
      {
        get
        {
          return type;
        }
      }

      /// <summary>
      /// The defaults give "Transparent 1px #D3D3D3 false". The flag is lowercased, unlike
      /// bool.ToString's "False".
      /// </summary>
      public override string ToString()
      {
        return ColorTranslator.ToHtml(backColor)+ " "+ borderWidth.ToString(CultureInfo.InvariantCulture)+"px "+ ColorTranslator.ToHtml(borderColor) +" "+ bGrayScaleIcons.ToString().ToLowerInvariant();
      }

      /// <summary>
      /// The background defaults to Color.Transparent, and the border defaults to 1 pixel in
      /// "#D3D3D3".
      /// </summary>
      private ToolbarType type;
      private bool bGrayScaleIcons;
      private Color backColor = Color.Transparent;
      private Color borderColor = ColorTranslator.FromHtml("#D3D3D3");
      private int borderWidth = 1;
    }
  }
}
