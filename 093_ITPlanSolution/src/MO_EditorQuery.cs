/*
 * Holds the text of a Query element read from XML. ReadXml scans forward from the reader's current
 * node and keeps the value of the last CDATA section as the text. It stops at the closing Query
 * tag or at the end of input.
 */
using System.Xml;

namespace ITPlanSolution
{
  public class MO_EditorQuery
  { 
    public const string XMLTAG = "Query";

    string text = "";

    public MO_EditorQuery() {
    }

    public string Text
    { get { return text; } set { text = value; } }

    internal void ReadXml( XmlTextReader reader ) {
      reader.MoveToElement();
      if ( reader.IsEmptyElement )
        return;
      while( true )
      {
        switch( reader.NodeType )
        {
          case XmlNodeType.CDATA:
            text = reader.Value;
            break;
          case XmlNodeType.EndElement :
            if ( reader.Name == XMLTAG )
              return;
            break;
        }
        if ( !reader.Read() )
          break;
      }
    }
  }
}
