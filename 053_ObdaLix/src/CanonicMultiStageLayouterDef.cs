/*
 * Holds the settings shared by multi-stage layouter definitions: a layout orientation, four nested
 * stage definitions (component, orientation, parallel-edge and self-loop) and an enable flag for
 * each stage. Each override first delegates to the base class. It then handles these members in
 * one fixed order: orientation, the four stages, then the four flags. This keeps the copy, reset,
 * binary buffer and XML paths in step. Derived layouter definitions extend each override the same
 * way, calling base first. The nested stages are written as child elements, while the orientation
 * and flags are written as attributes.
 */
using System;

using QuanoLix;
using yWorks.Layout;
using System.Xml;

namespace ObdaLix
{
  public class CanonicMultiStageLayouterDef : LayouterStageDef
  {
    public CanonicMultiStageLayouterDef() { }

    #region CanonicMultiStageLayouterDef XMLTAG constants
    public const string XMLTAG = "CanonicMultiStageLayouterDef";
    #endregion CanonicMultiStageLayouterDef XMLTAG constants

    public LayoutOrientation LayoutOrientation { get => layoutOrientation; set => layoutOrientation = value; }
    public ComponentLayouterDef ComponentLayouter { get => componentLayouter; }
    public OrientationLayouterDef OrientationLayouter { get => orientationLayouter; }
    public ParallelEdgeLayouterDef ParallelEdgeLayouter { get => parallelEdgeLayouter; }
    public SelfLoopLayouterDef SelfLoopLayouter { get => selfLoopLayouter; }

    public bool ComponentLayouterEnabled { get => componentLayouterEnabled; set => componentLayouterEnabled = value; }
    public bool OrientationLayouterEnabled {get => orientationLayouterEnabled; set => orientationLayouterEnabled = value; }
    public bool ParallelEdgeLayouterEnabled { get => parallelEdgeLayouterEnabled; set => parallelEdgeLayouterEnabled = value; }
    public bool SelfLoopLayouterEnabled { get => selfLoopLayouterEnabled; set => selfLoopLayouterEnabled = value; }

    #region CanonicMultiStageLayouterDef XmlSerialization
    /// <summary>
    /// Copies values from another definition. When the source isn't a CanonicMultiStageLayouterDef,
    /// only the base part is copied and this instance's own fields keep their values. Stage fields
    /// go through their own Set and are never reassigned, so this object keeps its stage instances.
    /// </summary>
    public override void Set(LayouterStageDef aStageDef)
    {
      base.Set(aStageDef);

      var baseStageDef = aStageDef as CanonicMultiStageLayouterDef;
      if (baseStageDef != null)
      {
        layoutOrientation = baseStageDef.layoutOrientation;
        componentLayouter.Set(baseStageDef.componentLayouter);
        orientationLayouter.Set(baseStageDef.orientationLayouter);
        parallelEdgeLayouter.Set(baseStageDef.parallelEdgeLayouter);
        selfLoopLayouter.Set(baseStageDef.selfLoopLayouter);

        componentLayouterEnabled = baseStageDef.componentLayouterEnabled;
        orientationLayouterEnabled = baseStageDef.orientationLayouterEnabled;
        parallelEdgeLayouterEnabled = baseStageDef.parallelEdgeLayouterEnabled;
        selfLoopLayouterEnabled = baseStageDef.selfLoopLayouterEnabled;
      }
    }

    public override void Reset()
    {
      base.Reset();

      // The flag values match the field initialisers, so a new object and a reset one agree.
      // layoutOrientation has no initialiser, so TopToBottom is only assigned here.
      layoutOrientation = LayoutOrientation.TopToBottom;
      componentLayouter.Reset();
      orientationLayouter.Reset();
      parallelEdgeLayouter.Reset();
      selfLoopLayouter.Reset();

      componentLayouterEnabled = true;
      orientationLayouterEnabled = true;
      parallelEdgeLayouterEnabled = true;
      selfLoopLayouterEnabled = true;
    }

    /// <summary>
    /// The base GetFromBuffer calls the virtual Reset first, so every field, including those of
    /// derived classes, starts from its default before reading. The read order must mirror
    /// PutIntoBuffer exactly, because a mismatch shifts every following value.
    /// </summary>
    public override void GetFromBuffer(AlfaBuffer aBuffer)
    {
      base.GetFromBuffer(aBuffer);
      // The orientation travels as a plain int, and the cast keeps any integer, even one that
      // names no enum member.
      layoutOrientation = (LayoutOrientation)(int)aBuffer.GetInt();
      componentLayouter.GetFromBuffer(aBuffer);
      orientationLayouter.GetFromBuffer(aBuffer);
      parallelEdgeLayouter.GetFromBuffer(aBuffer);
      selfLoopLayouter.GetFromBuffer(aBuffer);

      componentLayouterEnabled = aBuffer.GetBoolean();
      orientationLayouterEnabled = aBuffer.GetBoolean();
      parallelEdgeLayouterEnabled = aBuffer.GetBoolean();
      selfLoopLayouterEnabled = aBuffer.GetBoolean();
    }

    public override void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      base.PutIntoBuffer(aBuffer);
      // Written in the order GetFromBuffer reads: orientation, four stage payloads, then four
      // flags.
      aBuffer.Put((int)layoutOrientation);
      componentLayouter.PutIntoBuffer(aBuffer);
      orientationLayouter.PutIntoBuffer(aBuffer);
      parallelEdgeLayouter.PutIntoBuffer(aBuffer);
      selfLoopLayouter.PutIntoBuffer(aBuffer);

      aBuffer.Put(componentLayouterEnabled);
      aBuffer.Put(orientationLayouterEnabled);
      aBuffer.Put(parallelEdgeLayouterEnabled);
      aBuffer.Put(selfLoopLayouterEnabled);
    }

    /// <summary>
    /// Each recognised attribute is parsed into its field. Parse failures are logged at debug level
    /// and swallowed, so the field keeps the default set by the Reset in ReadXml; an unrecognised
    /// orientation name leaves TopToBottom. Unknown attribute names go to the base.
    /// </summary>
    protected override void ReadAttribute(XmlReader reader)
    {
      switch (reader.Name)
      {
        case "LayoutOrientation":
          try
          {
            // Enum.Parse here is case-sensitive and also accepts a numeric string such as "1".
            layoutOrientation = (LayoutOrientation)Enum.Parse(typeof(LayoutOrientation), (string)reader.Value);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
          }
          break;

        case "ComponentLayouterEnabled":
          try
          {
            // XmlConvert.ToBoolean accepts only true, false, 1 and 0 (with surrounding whitespace
            // allowed); "yes" throws FormatException and the flag stays true.
            componentLayouterEnabled = XmlConvert.ToBoolean(reader.Value);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
          }
          break;
        case "OrientationLayouterEnabled":
          try
          {
            orientationLayouterEnabled = XmlConvert.ToBoolean(reader.Value);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
          }
          break;
        case "ParallelEdgeLayouterEnabled":
          try
          {
            parallelEdgeLayouterEnabled = XmlConvert.ToBoolean(reader.Value);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
          }
          break;
        case "SelfLoopLayouterEnabled":
          try
          {
            selfLoopLayouterEnabled = XmlConvert.ToBoolean(reader.Value);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
          }
          break;

        default:
          base.ReadAttribute(reader);
          break;
      }
    }

    /// <summary>
    /// Dispatches each child element by tag to the matching stage, which reads it from the current
    /// position; tags not listed go to the base.
    /// </summary>
    protected override void ReadElement(XmlReader reader)
    {
      switch (reader.Name)
      {
        case ComponentLayouterDef.XMLTAG:
          componentLayouter.ReadXml(reader);
          break;
        case OrientationLayouterDef.XMLTAG:
          orientationLayouter.ReadXml(reader);
          break;
        case ParallelEdgeLayouterDef.XMLTAG:
          parallelEdgeLayouter.ReadXml(reader);
          break;
        case SelfLoopLayouterDef.XMLTAG:
          selfLoopLayouter.ReadXml(reader);
          break;

        default:
          base.ReadElement(reader);
          break;
      }
    }

    /// <summary>
    /// Enum names and XmlConvert booleans are written so that the parsers in ReadAttribute read
    /// them back unchanged.
    /// </summary>
    protected override void WriteAttributes(AlfaXmlWriter writer)
    {
      base.WriteAttributes(writer);

      writer.WriteAttributeString("LayoutOrientation", layoutOrientation.ToString());

      writer.WriteAttributeString("ComponentLayouterEnabled", XmlConvert.ToString(componentLayouterEnabled));
      writer.WriteAttributeString("OrientationLayouterEnabled", XmlConvert.ToString(orientationLayouterEnabled));
      writer.WriteAttributeString("ParallelEdgeLayouterEnabled", XmlConvert.ToString(parallelEdgeLayouterEnabled));
      writer.WriteAttributeString("SelfLoopLayouterEnabled", XmlConvert.ToString(selfLoopLayouterEnabled));
    }

    /// <summary>
    /// Stages are written in the fixed order, but ReadElement matches by tag, so reading doesn't
    /// depend on this order.
    /// </summary>
    protected override void WriteElements(AlfaXmlWriter writer)
    {
      base.WriteElements(writer);

      componentLayouter.WriteXml(writer);
      orientationLayouter.WriteXml(writer);
      parallelEdgeLayouter.WriteXml(writer);
      selfLoopLayouter.WriteXml(writer);
    }
    #endregion

    protected LayoutOrientation layoutOrientation;

    /// <summary>
    /// Created once per instance and never reassigned; Set, Reset and the readers all change these
    /// objects in place.
    /// </summary>
    protected ComponentLayouterDef componentLayouter = new ComponentLayouterDef();
    protected OrientationLayouterDef orientationLayouter = new OrientationLayouterDef();
    protected ParallelEdgeLayouterDef parallelEdgeLayouter = new ParallelEdgeLayouterDef();
    protected SelfLoopLayouterDef selfLoopLayouter = new SelfLoopLayouterDef();

    /// <summary>
    /// All stages start enabled, matching Reset.
    /// </summary>
    protected bool componentLayouterEnabled = true;
    protected bool orientationLayouterEnabled = true;
    protected bool parallelEdgeLayouterEnabled = true;
    protected bool selfLoopLayouterEnabled = true;
  }
}
