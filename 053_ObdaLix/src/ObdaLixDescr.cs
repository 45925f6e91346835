/*
 * Describes one named layout: a name, caption, special type, a layouter type, and a layouter
 * definition whose concrete class CreateLayouterDef derives from that type. Set, ReadXml and
 * GetFromBuffer all settle the layouter type first, then build a matching definition and fill it,
 * so the payload is decoded by the matching class. The description is read and written as an XML
 * element carrying the descriptor attributes with the definition as a child, and also in a binary
 * buffer form. A preset default diagram layout is provided too.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Linq;

using QuanoLix;

using yWorks.Layout.Organic;
using yWorks.Layout.Circular;
using yWorks.Layout.Hierarchic;
using yWorks.Layout;

namespace ObdaLix
{
  /// <summary>
  /// Summary description for ObdaLixDescr.
  /// </summary>
  public class ObdaLixDescr : IAlfaXmlSerializable, INameable
  {
    /// <summary>
    /// The circular styles for which SupportsEdgeBundling reports true.
    /// </summary>
    static readonly LayoutStyle[] _edgeBundlingSupportingStyles = { LayoutStyle.SingleCycle, LayoutStyle.Compact };


    public ObdaLixDescr() { }

    /// <summary>
    /// Builds the preset descriptor: a CompactSingleCycle type backed by a CircularLayouterDef in
    /// SingleCycle style, with fixed radius 10 and node distance 2, marked with
    /// DefaultDiagramLayoutSpecialType. Because its type isn't CircularLayouter,
    /// SupportsEdgeBundling is false for it.
    /// </summary>
    public static ObdaLixDescr GetDefaultDiagramLayoutDescr()
    {
      var circularLayouterDef = new CircularLayouterDef() { LayoutStyle = LayoutStyle.SingleCycle };
      var ssLayouterDef = circularLayouterDef.SingleCycleLayouter;
      ssLayouterDef.MinimalNodeDistance = 2;
      ssLayouterDef.AutomaticRadius = false;
      ssLayouterDef.FixedRadius = 10.0;
      circularLayouterDef.BalloonLayouter.AllowOverlaps = true;

      var res = new ObdaLixDescr { layouterType = CoreLayouterType.CompactSingleCycle, layouter = circularLayouterDef, SpecialType = DefaultDiagramLayoutSpecialType };
      return res;
    }


    public ObdaLixDescr(ObdaLixDescr aDef)
    {
      Set(aDef);
    }

    /// <summary>
    /// Gets/sets name
    /// </summary>
    public string Name { get => name; set => name = value; }
    
    /// <summary>
    /// Gets/sets caption
    /// </summary>
    public string Caption
    {
      // Falls back to the name when no caption is set: caption "" with name "Flow" gives "Flow".
      get
      {
        var res = caption;
        if (res == "")
          res = name;
        return res;
      }

      set => caption = value;
    }

    /// <summary>
    /// Gets/sets special type
    /// </summary>
    public string SpecialType { get => specialType; set => specialType = value; }
    
    /// <summary>
    /// Gets/sets layouter type
    /// </summary>
    public CoreLayouterType LayouterType { get => layouterType; set => layouterType = value; }
    
    /// <summary>
    /// Gets layouter definition
    /// </summary>
    public CanonicMultiStageLayouterDef Layouter { get => layouter; }

    /// <summary>
    /// Switches to another layouter type while keeping what both definitions share, because the new
    /// definition copies from the old one through Set. From HierarchicLayouterDef to
    /// GenericTreeLayouterDef, the orientation, stages and stage flags carry over through the base
    /// Set, while the hierarchic spacing values are dropped.
    /// </summary>
    public void SetLayouterDef(CoreLayouterType aLayouterType)
    {
      var layouterDef = CreateLayouterDef(aLayouterType);
      layouterDef.Set(layouter);
      layouterType = aLayouterType;
      layouter = layouterDef;
    }

    /// <summary>
    /// Copies the descriptor fields and builds a fresh definition for the copied type, so this
    /// descriptor doesn't hold the source's layouter object.
    /// </summary>
    public void Set(ObdaLixDescr aDef)
    {
      name = aDef.name;
      caption = aDef.caption;
      layouterType = aDef.layouterType;
      specialType = aDef.specialType;
      layouter = CreateLayouterDef(layouterType);
      layouter.Set(aDef.layouter);
    }

    public bool SupportsEdgeBundling
    {
      get
      {
        // Only the plain CircularLayouter type qualifies, not the compact types that also use
        // CircularLayouterDef. The cast relies on Layouter matching the type, as the loading paths
        // ensure; assigning LayouterType alone doesn't replace Layouter.
        return LayouterType == CoreLayouterType.CircularLayouter && _edgeBundlingSupportingStyles.Contains(((CircularLayouterDef)Layouter).LayoutStyle);
      }
    }

    /// <summary>
    /// Returns to an unnamed orthogonal layout, matching the field initialisers.
    /// </summary>
    public void Reset()
    {
      name = "";
      caption = "";
      specialType = "";
      layouterType = CoreLayouterType.OrthogonalLayouter;
      layouter = new OrthogonalLayouterDef();
    }

    #region ObdaLixDescr XMLTAG constants
    public const string XMLTAG = "LayoutDescr";

    /// <summary>
    /// Gets XMLTAG as XMLTAG constant value for accessing through the interface.
    /// </summary>
    public string XmlElementTag { get => XMLTAG; }
    public const string DefaultDiagramLayoutSpecialType = "DefaultDiagramLayout";
    #endregion

    #region ObdaLixDescr XmlSerialization
    /// <summary>
    /// Populates the fields of the ObdaLixDescr from the given xml.  
    /// </summary>
    /// <param name="reader"></param>
    public void ReadXml(XmlReader reader)
    {
      // Attribute values override the defaults from Reset. Unknown attributes are ignored, and an
      // unparseable LayouterType leaves OrthogonalLayouter.
      Reset();

      // read all attributes 
      for (int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);

        if (reader.Name == "Name")
          name = reader.Value;
        else if (reader.Name == "Caption")
          caption = reader.Value;
        else if (reader.Name == "SpecialType")
          specialType = reader.Value;
        else if (reader.Name == "LayouterType" && Enum.TryParse<CoreLayouterType>(reader.Value, out CoreLayouterType aSet))
          layouterType = aSet;
      }

      reader.MoveToElement();

      // The definition is built from the type just read, and only a child element carrying that
      // definition's tag is loaded. For example, LayouterType="HierarchicLayouter" loads only a
      // HierarchicLayouterDef child. Without a matching child, the definition keeps its
      // constructor values.
      layouter = CreateLayouterDef(layouterType);
      var xmltag = GetXMLTAG(layouter);

      if (reader.IsEmptyElement)
        return;

      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            if (reader.Name == xmltag)
            {
              layouter.ReadXml(reader);
            }
            break;

          case XmlNodeType.EndElement: return;
        }
      }
    }
    /// <summary>
    /// Sets the given xml string into the ObdaLixDescr properties
    /// </summary>
    /// <param name="aDef"></param>
    public void ReadXml(string aDef)
    {
      // Parses a whole XML string and loads each LayoutDescr element met before the first end tag;
      // an empty string leaves the reset state. Setting the resolver to null stops the reader from
      // fetching external resources.
      Reset();

      if (aDef == "")
        return;

      XmlTextReader aTextReader = null;
      StringReader aReader = null;
      try
      {
        aReader = new StringReader(aDef);
        aTextReader = new XmlTextReader(aReader);
        aTextReader.XmlResolver = null;

        while (aTextReader.Read())
        {
          switch (aTextReader.NodeType)
          {
            case XmlNodeType.Element:
              if (aTextReader.Name == XMLTAG)
                ReadXml(aTextReader);
              break;

            case XmlNodeType.EndElement: return;
          }
        }
      }
      finally
      {
        if (aReader != null)
          aReader.Close();
        if (aTextReader != null)
          aTextReader.Close();
      }
    }

    /// <summary>
    /// Returns the xml for ObdaLixDescr as string.
    /// </summary>
    public string WriteXml() 
    {
      // Writes into memory, flushes so that buffered output reaches the stream, then rewinds and
      // reads the result back as UTF-8 text.
      MemoryStream ms = new MemoryStream();

      AlfaXmlWriter aXmlWriter = new AlfaXmlWriter(ms, Encoding.UTF8);

      WriteXml(aXmlWriter);
      aXmlWriter.Flush();
      ms.Position = 0;
      StreamReader r = new StreamReader(ms, Encoding.UTF8);
      string defStr = r.ReadToEnd();
      r.Close();
      aXmlWriter.Close();

      return defStr;
    }

    /// <summary>
    /// Empty name, caption and special type are left out, and the Reset in ReadXml restores them as
    /// empty strings, so the round trip keeps them. The layouter type is always written.
    /// </summary>
    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(XMLTAG);

      // write attributes
      if (!string.IsNullOrEmpty(name))
        writer.WriteAttributeString("Name", name);
      if (!string.IsNullOrEmpty(caption))
        writer.WriteAttributeString("Caption", caption);
      if (!string.IsNullOrEmpty(specialType))
        writer.WriteAttributeString("SpecialType", specialType);

      writer.WriteAttributeString("LayouterType", layouterType.ToString());

      layouter.WriteXml(writer);

      writer.WriteEndElement();
    }


    #endregion

    #region LayouterDefs

      
    /// <summary>
    /// Never returns null: the three compact types share CircularLayouterDef, and values not listed
    /// fall back to a plain CanonicMultiStageLayouterDef.
    /// </summary>
    public CanonicMultiStageLayouterDef CreateLayouterDef(CoreLayouterType aLayouterType)
    {
      CanonicMultiStageLayouterDef newBaseLayoutDef = null;

      switch (aLayouterType)
      {
        case CoreLayouterType.BalloonLayouter: newBaseLayoutDef = new BalloonLayouterDef(); break;
        case CoreLayouterType.CircularLayouter: newBaseLayoutDef = new CircularLayouterDef(); break;
        case CoreLayouterType.GenericTreeLayouter: newBaseLayoutDef = new GenericTreeLayouterDef(); break;
        case CoreLayouterType.HierarchicLayouter: newBaseLayoutDef = new HierarchicLayouterDef(); break;
        case CoreLayouterType.OrthogonalLayouter: newBaseLayoutDef = new OrthogonalLayouterDef(); break;
        case CoreLayouterType.SingleCycleLayouter: newBaseLayoutDef = new SingleCycleLayouterDef(); break;
        case CoreLayouterType.SmartOrganicLayouter: newBaseLayoutDef = new SmartOrganicLayouterDef(); break;
        case CoreLayouterType.CompactSingleCycle: newBaseLayoutDef = new CircularLayouterDef(); break;
        case CoreLayouterType.CompactCircular: newBaseLayoutDef = new CircularLayouterDef(); break;
        case CoreLayouterType.CompactRadial: newBaseLayoutDef = new CircularLayouterDef(); break;
        default: newBaseLayoutDef = new CanonicMultiStageLayouterDef(); break;
      }

      return newBaseLayoutDef;
    }

    #endregion LayouterDefs

    #region GetFromBuffer

    
    /// <summary>
    /// Must mirror PutIntoBuffer: name, caption, type as an int, then the definition payload. The
    /// type comes first so the payload is read by the matching class. The special type isn't in the
    /// buffer and keeps its current value.
    /// </summary>
    public void GetFromBuffer(AlfaBuffer aBuffer)
    {
      name = aBuffer.GetString();
      caption = aBuffer.GetString();
      layouterType = (CoreLayouterType)aBuffer.GetInt();
      layouter = CreateLayouterDef(layouterType);
      layouter.GetFromBuffer(aBuffer);
    }

    /// <summary>
    /// PutIntoBuffer
    /// </summary>
    /// <param name="aBuffer">aBuffer</param>
    public void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      aBuffer.Put(name);
      aBuffer.Put(caption);
      aBuffer.Put((int)layouterType);
      layouter.PutIntoBuffer(aBuffer);
    }
    #endregion GetFromBuffer

    // returns the value of the public const field named "XMLTAG" of the passed object or the empty string 
    internal static string GetXMLTAG(object anObj)
    {
      // DeclaredOnly limits the lookup to the exact runtime class, so a subclass without its own
      // XMLTAG yields the empty string instead of its parent's tag. Const fields are static, so
      // GetValue takes null.
      FieldInfo aFieldInfo = anObj.GetType().GetField("XMLTAG", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Static);
      if (aFieldInfo != null)
      {
        var obj = aFieldInfo.GetValue(null);
        if (obj != null)
          return obj.ToString();
      }

      return "";
    }

    protected string name = "";
    protected string caption = "";
    protected string specialType = "";
    protected CoreLayouterType layouterType = CoreLayouterType.OrthogonalLayouter;

    /// <summary>
    /// Starts as an orthogonal definition to match the default layouterType.
    /// </summary>
    protected CanonicMultiStageLayouterDef layouter = new OrthogonalLayouterDef();

  }
}
