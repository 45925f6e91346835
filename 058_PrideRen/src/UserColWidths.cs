/*
 * Stores per-user column widths for a presentation data set as a dictionary from column name to
 * width. The widths travel as text such as "Name:120|Date:80", kept in one XML attribute and saved
 * in the database under the user name and an object name built from the view and the control.
 * SaveToDB parses the text, serializes it to XML and writes it. ReadDromDB reads the XML back, and
 * ReadXml parses the attribute into a new instance.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Globalization;

namespace PrideRen
{
  public class UserColWidths : Dictionary<string, int>, IAlfaXmlSerializable
  {
    public const string ObjectTypeName = "DsColWidths";
    public const string XmlTagNameName = "DsColWidths";
    public const string XmlWidthsAttributeName = "colwidths";

    public static string GetObjectName( AlfaPresentationDataSet presDs)
    {
      // Falls back to the data set name when the view or control is missing; view "Orders" and
      // control "Grid" give "col_widths::Orders:Grid".
      string viewName = presDs.View != null ? presDs.View.Name : presDs.Name;
      string contrlName = presDs.Control != null ? presDs.Control.Name : presDs.Name;
      return "col_widths"+ "::" + viewName + ":" + contrlName; 
    }

    public static void SaveToDB( AlfaPresentationDataSet presDs, string widthsStr)
    {
      UserColWidths userDsColWidths = new UserColWidths();
      // Parsing first drops malformed and repeated entries, so only the cleaned-up widths are
      // stored.
      userDsColWidths.Parse( widthsStr);
      string xmlStr = XmlSerializableUtils.WriteXml( userDsColWidths);
      string name = GetObjectName( presDs);
      presDs.ModelSource.POConfigurationManager.WriteToDB( presDs.ModelSource.User.Name, name, XmlTagNameName, xmlStr);
    }
    public static UserColWidths ReadDromDB( AlfaPresentationDataSet presDs)
    {
      string name = GetObjectName( presDs);
      string xmlStr = presDs.ModelSource.POConfigurationManager.ReadFromDB( presDs.ModelSource.User.Name, name, XmlTagNameName);
      UserColWidths userDsColWidths = new UserColWidths();
      XmlSerializableUtils.ReadXml( userDsColWidths, XmlTagNameName, xmlStr);
      return userDsColWidths;
    }
    public override string ToString()
    {
      string res = "";
      // The enumerator yields key and value as objects, hence the cast; widths are written with
      // the invariant culture so the text does not depend on the current culture.
      IDictionaryEnumerator e = ( IDictionaryEnumerator)this.GetEnumerator();
      while( e.MoveNext())
      {
        if ( !String.IsNullOrEmpty( res)) res += "|";
        res += e.Key + ":" + ((int)e.Value).ToString( CultureInfo.InvariantCulture);
      }
      return res;
    }
    private void Parse( string aStr)
    {
      // Entries without a colon, with a non-integer width, or with a key already seen are skipped,
      // and parts after a second colon are ignored, so "A:10:x" yields A = 10 and "A:10|A:20"
      // keeps 10.
      string[] parts = aStr.Split( new char[] { '|' });
      foreach( string part in parts)
      {
        string[] pair = part.Split( new char[] { ':' });
        if ( pair.Length > 1)
        {
          string key = pair[0];
          if ( !this.ContainsKey( key))
          {
            int width;
            if ( Int32.TryParse( pair[1], out width))
            {
              this.Add( key, width);
            }
          }
        }
      }
    }
    /// <summary>
    /// Returns -1 for a column with no stored width.
    /// </summary>
    public int GetWidth( string aColName)
    {
      int width;
      if( TryGetValue( aColName, out width))
      {
        return width;
      }
      return -1;
    }
    #region ITorlafenXmlSerializable
    public string XmlElementTag
    {
      get { return XmlTagNameName; }
    }
    /// <summary>
    /// Parses into this dictionary, so entries already present keep their widths.
    /// </summary>
    public void ReadXml( XmlReader xmlReader)
    {
      string widthsStr = xmlReader.GetAttribute( XmlWidthsAttributeName);
      this.Parse( widthsStr);
    }
    /// <summary>
    /// Writes one element whose only content is the widths attribute, which ReadXml reads back.
    /// </summary>
    public void WriteXml( AlfaXmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement( XmlTagNameName);
      string widthsStr = ToString();
      xmlWriter.WriteAttributeString( XmlWidthsAttributeName, widthsStr);
      xmlWriter.WriteEndElement();
    }
    #endregion ITorlafenXmlSerializable
  }
}
