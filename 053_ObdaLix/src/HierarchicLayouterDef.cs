/*
 * Extends the multi-stage settings with hierarchic layout options: layering strategy, spacing
 * minima, same-layer routing, crossing removal and edge routing style. Each override calls base
 * first and then handles its own values. The binary buffer therefore holds the shared block
 * followed by this class's values, and attributes of both levels sit on one XML element. Nine
 * values are kept: eight in protected fields and MinimalLastSegmentLength in an auto-property.
 * Every path handles that property alongside the fields.
 */
using System;

using QuanoLix;

using yWorks.Layout.Hierarchic;
using System.Xml;
using yWorks.Layout;

namespace ObdaLix
{
  public class HierarchicLayouterDef : CanonicMultiStageLayouterDef
  {
    public HierarchicLayouterDef() { }

    #region HierarchicLayouterDef XMLTAG constants
    public const string XMLTAG = "HierarchicLayouterDef";
    #endregion HierarchicLayouterDef XMLTAG constants

    public LayeringStrategy LayeringStrategy { get => layeringStrategy; set => layeringStrategy = value; }

    public double MinimalEdgeDistance { get => minimalEdgeDistance; set => minimalEdgeDistance = value; }

    public double MinimalFirstSegmentLength { get => minimalFirstSegmentLength; set => minimalFirstSegmentLength = value; }

    /// <summary>
    /// Unlike the other settings, this one has no backing field; its initialiser and Reset both
    /// give 10.
    /// </summary>
    public double MinimalLastSegmentLength { get; set; } = 10;

    public double MinimalLayerDistance { get => minimalLayerDistance; set => minimalLayerDistance = value; }
    public double MinimalNodeDistance { get => minimalNodeDistance; set => minimalNodeDistance = value; }
    public bool OptimizeSameLayerEdgeRouting { get => optimizeSameLayerEdgeRouting; set => optimizeSameLayerEdgeRouting = value; }
    public bool RemoveFalseCrossings { get => removeFalseCrossings; set => removeFalseCrossings = value; }
    public EdgeRoutingStyle RoutingStyle { get => routingStyle; set => routingStyle = value; }

    #region HierarchicLayouterDef XmlSerialization
    /// <summary>
    /// Copies the shared part through base.Set, then copies the hierarchic values only if the
    /// source is also a HierarchicLayouterDef. From any other layouter, these values keep their
    /// current state.
    /// </summary>
    public override void Set(LayouterStageDef aStageDef)
    {
      base.Set(aStageDef);

      var hierarchicLayoutDef = aStageDef as HierarchicLayouterDef;
      if (hierarchicLayoutDef != null)
      {
        layeringStrategy = hierarchicLayoutDef.layeringStrategy;
        minimalEdgeDistance = hierarchicLayoutDef.minimalEdgeDistance;
        minimalFirstSegmentLength = hierarchicLayoutDef.minimalFirstSegmentLength;
        minimalLayerDistance = hierarchicLayoutDef.minimalLayerDistance;
        minimalNodeDistance = hierarchicLayoutDef.minimalNodeDistance;
        optimizeSameLayerEdgeRouting = hierarchicLayoutDef.optimizeSameLayerEdgeRouting;
        removeFalseCrossings = hierarchicLayoutDef.removeFalseCrossings;
        routingStyle = hierarchicLayoutDef.routingStyle;
        MinimalLastSegmentLength = hierarchicLayoutDef.MinimalLastSegmentLength;
      }
    }

    public override void Reset()
    {
      base.Reset();

      // The defaults equal the field initialisers, so a new object and a reset one match.
      layeringStrategy = LayeringStrategy.HierarchicalOptimal;
      minimalEdgeDistance = 10;
      minimalFirstSegmentLength = 10;
      minimalLayerDistance = 10;
      minimalNodeDistance = 10;
      optimizeSameLayerEdgeRouting = true;
      removeFalseCrossings = false;
      routingStyle = EdgeRoutingStyle.Octilinear;

      MinimalLastSegmentLength = 10;
    }

    /// <summary>
    /// Reads in the exact order PutIntoBuffer writes. MinimalLastSegmentLength sits between the
    /// first-segment length and the layer distance, unlike its place in Set and Reset, so moving it
    /// in one buffer method requires the same move in the other.
    /// </summary>
    public override void GetFromBuffer(AlfaBuffer aBuffer)
    {
      base.GetFromBuffer(aBuffer);
      // Enums travel as ints, and the cast keeps any integer, whether or not it is a defined
      // member.
      layeringStrategy = (LayeringStrategy)(int)aBuffer.GetInt();
      minimalEdgeDistance = aBuffer.GetDouble();
      minimalFirstSegmentLength = aBuffer.GetDouble();
      MinimalLastSegmentLength = aBuffer.GetDouble();
      minimalLayerDistance = aBuffer.GetDouble();
      minimalNodeDistance = aBuffer.GetDouble();
      optimizeSameLayerEdgeRouting = aBuffer.GetBoolean();
      removeFalseCrossings = aBuffer.GetBoolean();
      routingStyle = (EdgeRoutingStyle)(int)aBuffer.GetInt();
    }

    public override void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      base.PutIntoBuffer(aBuffer);
      aBuffer.Put((int)layeringStrategy);
      aBuffer.Put(minimalEdgeDistance);
      aBuffer.Put(minimalFirstSegmentLength);
      aBuffer.Put(MinimalLastSegmentLength);
      aBuffer.Put(minimalLayerDistance);
      aBuffer.Put(minimalNodeDistance);
      aBuffer.Put(optimizeSameLayerEdgeRouting);
      aBuffer.Put(removeFalseCrossings);
      aBuffer.Put((int)routingStyle);
    }

    protected override void ReadAttribute(XmlReader reader)
    {
      switch (reader.Name)
      {
        case "LayeringStrategy":
          try
          {
            layeringStrategy = (LayeringStrategy)Enum.Parse(typeof(LayeringStrategy), (string)reader.Value);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
          }
          break;

        case "MinimalEdgeDistance":
          try
          {
            minimalEdgeDistance = XmlConvert.ToDouble((string)reader.Value);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
          }
          break;
        case "MinimalFirstSegmentLength":
          try
          {
            minimalFirstSegmentLength = XmlConvert.ToDouble((string)reader.Value);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
          }
          break;
        case "MinimalLastSegmentLength":
          try
          {
            MinimalLastSegmentLength = XmlConvert.ToDouble((string)reader.Value);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
          }
          break;
        case "MinimalLayerDistance":
          try
          {
            minimalLayerDistance = XmlConvert.ToDouble((string)reader.Value);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
          }
          break;
        case "MinimalNodeDistance":
          try
          {
            minimalNodeDistance = XmlConvert.ToDouble((string)reader.Value);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
          }
          break;

        case "OptimizeSameLayerEdgeRouting":
          try
          {
            optimizeSameLayerEdgeRouting = XmlConvert.ToBoolean((string)reader.Value);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
          }
          break;
        case "RemoveFalseCrossings":
          try
          {
            removeFalseCrossings = XmlConvert.ToBoolean((string)reader.Value);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
          }
          break;
        case "RoutingStyle":

          // RoutingStyle uses TryParse instead of a try block, so an unknown name is dropped
          // without a log entry and the style stays Octilinear.
          if (Enum.TryParse<EdgeRoutingStyle>(reader.Value, out EdgeRoutingStyle aStyle))
            routingStyle = aStyle;
          break;

        // A LayoutStyle attribute is accepted and ignored; without this case it would reach the
        // base ReadAttribute.
        case "LayoutStyle":
          break;

        default:
          base.ReadAttribute(reader);
          break;

      }
    }

    /// <summary>
    /// There are no hierarchic child elements, so every child goes to the base, which routes the
    /// four stage tags.
    /// </summary>
    protected override void ReadElement(XmlReader reader)
    {
      switch (reader.Name)
      {

        default:
          base.ReadElement(reader);
          break;
      }
    }
    #endregion

    #region WriteXml

    /// <summary>
    /// Writes the base attributes first and then its own. Each uses the format its ReadAttribute
    /// case parses: XmlConvert for numbers and booleans, enum names for enums.
    /// </summary>
    protected override void WriteAttributes(AlfaXmlWriter writer)
    {
      base.WriteAttributes(writer);

      writer.WriteAttributeString("LayeringStrategy", layeringStrategy.ToString());
      writer.WriteAttributeString("MinimalEdgeDistance", XmlConvert.ToString(minimalEdgeDistance));
      writer.WriteAttributeString("MinimalFirstSegmentLength", XmlConvert.ToString(minimalFirstSegmentLength));
      writer.WriteAttributeString("MinimalLastSegmentLength", XmlConvert.ToString(MinimalLastSegmentLength));
      writer.WriteAttributeString("MinimalLayerDistance", XmlConvert.ToString(minimalLayerDistance));
      writer.WriteAttributeString("MinimalNodeDistance", XmlConvert.ToString(minimalNodeDistance));

      writer.WriteAttributeString("OptimizeSameLayerEdgeRouting", XmlConvert.ToString(optimizeSameLayerEdgeRouting));
      writer.WriteAttributeString("RemoveFalseCrossings", XmlConvert.ToString(removeFalseCrossings));
      writer.WriteAttributeString("RoutingStyle", routingStyle.ToString());
    }

    /// <summary>
    /// Only the inherited stage elements are written.
    /// </summary>
    protected override void WriteElements(AlfaXmlWriter writer)
    {
      base.WriteElements(writer);
    }

    #endregion
    /// <summary>
    /// The initialisers mirror Reset.
    /// </summary>
    protected LayeringStrategy layeringStrategy = LayeringStrategy.HierarchicalOptimal;
    protected double minimalEdgeDistance = 10;
    protected double minimalFirstSegmentLength = 10;
    protected double minimalLayerDistance = 10;
    protected double minimalNodeDistance = 10;
    protected bool optimizeSameLayerEdgeRouting = true;
    protected bool removeFalseCrossings = false;
    protected EdgeRoutingStyle routingStyle = EdgeRoutingStyle.Octilinear;
   }
}
