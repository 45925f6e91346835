/*
 * Writes a Word 2003 XML (WordprocessingML) document whose fonts and table style come from the
 * AlfaWordXmlStyle held in the style field. The public WriteDocument creates the file and a UTF-8
 * AlfaXmlWriter, then calls the protected virtual overload, which emits the root element with its
 * namespace declarations, the fonts and styles, and the document settings, then opens w:body and
 * wx:sect and closes everything again. The calls must run in this order, because WriteXmlHeader
 * leaves the root open and WriteDocumentHeader leaves body and section open for
 * WriteDocumentFooter to close. Anything written between the header and footer calls lands inside
 * the section.
 */
using AlfaCore;
using QuanoLix;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Compression;
using System.Web;
using System.Text;
using System.Text.Encodings.Web;
using System.Net.Mail;
using System.Xml;
using System.Xml.XPath;

namespace PrideRen {
   /// <summary>
   /// Summary description for TorlafenWordXmlWriter.
   /// </summary>
   public class AlfaWordXmlWriter {
      /// <summary>
      /// Stored by the constructors and returned by Ms; no method in this class reads it otherwise.
      /// </summary>
      private AlfaModelSource ms;
      /// <summary>
      /// Default style used by the one-argument constructor; the two-argument constructor and
      /// WordStyle replace it.
      /// </summary>
      private AlfaWordXmlStyle style = new AlfaWordXmlStyle();

      /// <summary>
      /// Constructor by default
      /// </summary>
      /// <param name="aMS">Model source context</param>
      public AlfaWordXmlWriter(AlfaModelSource aMS) {
         ms = aMS;
      }
      public AlfaWordXmlWriter(AlfaModelSource aMS, AlfaWordXmlStyle aStyle) {
         ms = aMS;
         style = aStyle;
      }

      /// <summary>
      /// Get or set an TorlafenWordXmlStyle object.
      /// </summary>
      public AlfaWordXmlStyle WordStyle {
         // The style is read each time WriteXmlStyles runs, so a style set here affects the next
         // write.
         get { return style; }
         set { style = value; }
      }

      /// <summary>
      /// Get the TorlafenModelSource associated to this writer
      /// </summary>
      public AlfaModelSource Ms {
         get { return ms; }
      }
      /// <summary>
      /// Write a XML file with a document in Word XML 2003 Format
      /// </summary>
      /// <param name="aFileName">Filename target</param>
      /// <param name="obj">Method parameter not yet used</param>
      public void WriteDocument(string aFileName, object obj) {
         // Declared outside the try so the finally block can close it even when writing throws; if
         // creating the file fails, wr stays null and nothing is closed.
         AlfaXmlWriter wr = null;
         try {
            FileInfo fI = new FileInfo(aFileName);
            // FileInfo.Create creates the file or truncates an existing one, and its stream
            // becomes the writer's output.
            wr = new AlfaXmlWriter(fI.Create(), System.Text.Encoding.UTF8);
            WriteDocument(wr, obj);
         } finally {
            if (wr != null)
               wr.Close();
         }
      }

      /// <summary>
      /// obj is accepted but not read here. Styles are written right after the root opens so that
      /// w:fonts and w:styles become children of w:wordDocument ahead of w:docPr and w:body. Flush
      /// pushes buffered output out before the caller closes the writer.
      /// </summary>
      protected virtual void WriteDocument(AlfaXmlWriter wr, object obj) {
         WriteXmlHeader(wr);
         // Attributes, styles, template, etc
         WriteXmlStyles(wr);
         WriteDocumentHeader(wr);
         WriteDocumentFooter(wr);
         wr.Flush();
      }

      /// <summary>
      /// Writes header of XML document
      /// </summary>
      public void WriteXmlHeader(AlfaXmlWriter wr) {
         wr.WriteStartDocument();
         // Written raw so that it sits after the XML declaration and before the root element,
         // where a processing instruction must appear.
         wr.WriteRaw("<?mso-application progid=\"Word.Document\"?>");
         // The root is left open here and closed by the last of the three WriteEndElement calls in
         // WriteDocumentFooter.
         wr.WriteStartElement("w:wordDocument");
         wr.WriteAttributeString("w:macrosPresent", "no");
         wr.WriteAttributeString("w:embeddedObjPresent", "no");
         wr.WriteAttributeString("w:ocxPresent", "no");
         // Asks readers to keep whitespace in text as written instead of collapsing it.
         wr.WriteAttributeString("xml:space", "preserve");
         // The namespaces are declared as plain attributes on the root, and the prefixed names
         // used later (w:, wx:) depend on them.
         wr.WriteAttributeString("xmlns:w", "http://schemas.microsoft.com/office/word/2003/wordml");
         wr.WriteAttributeString("xmlns:v", "urn:schemas-microsoft-com:vml");
         wr.WriteAttributeString("xmlns:w10", "urn:schemas-microsoft-com:office:word");
         wr.WriteAttributeString("xmlns:sl", "http://schemas.microsoft.com/schemaLibrary/2003/core");
         wr.WriteAttributeString("xmlns:aml", "http://schemas.microsoft.com/aml/2001/core");
         wr.WriteAttributeString("xmlns:wx", "http://schemas.microsoft.com/office/word/2003/auxHint");
         wr.WriteAttributeString("xmlns:o", "urn:schemas-microsoft-com:office:office");
         wr.WriteAttributeString("xmlns:dt", "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882");
      }
      /// <summary>
      /// Writes body of a document in XML file format
      /// </summary>
      public void WriteDocumentHeader(AlfaXmlWriter wr) {
         // Writes body of a document
         wr.WriteStartElement("w:docPr");
         // Document settings: revision tracking off, print layout view and 100 percent zoom.
         wr.WriteStartElement("w:trackRevisions");
         wr.WriteAttributeString("w:val", "off");
         wr.WriteEndElement();
         wr.WriteStartElement("w:view");
         wr.WriteAttributeString("w:val", "print");
         wr.WriteEndElement();
         wr.WriteStartElement("w:zoom");
         wr.WriteAttributeString("w:percent", "100");
         wr.WriteEndElement();
         // Closes w:docPr so that w:body is its sibling, not its child.
         wr.WriteEndElement();

         wr.WriteStartElement("w:body");
         // Left open on purpose; document content written after this call and before
         // WriteDocumentFooter becomes part of this section.
         wr.WriteStartElement("wx:sect");
      }
      public void WriteDocumentFooter(AlfaXmlWriter wr) {
         // Closes, in order, wx:sect, w:body and the root w:wordDocument, so it matches exactly
         // one earlier WriteXmlHeader plus WriteDocumentHeader pair.
         wr.WriteEndElement();
         wr.WriteEndElement();
         wr.WriteEndElement();
      }

      /// <summary>
      /// Convert the internal style to an XML element w;styles.
      /// </summary>
      public void WriteXmlStyles(AlfaXmlWriter wr) {
         // The short overload always writes the default fonts and the Normal paragraph style as
         // well as the table style.
         WriteXmlStyles(wr, true);
      }
      /// <summary>
      /// Convert the internal style to an XML element w;styles.
      /// </summary>
      /// <param name="wr">XmlWriter</param>
      /// <param name="stFontDefault">Defines if the generation should be override the default style (true) or not</param>
      public void WriteXmlStyles(AlfaXmlWriter wr, bool stFontDefault) {
         // When true, the font name is set for all four script ranges and a Normal style is
         // written; when false, only the table style is written, so the document's default font is
         // left alone.
         if (stFontDefault) {
            wr.WriteStartElement("w:fonts");
            wr.WriteStartElement("w:defaultFonts");
            wr.WriteAttributeString("w:ascii", style.DSFont.Name);
            wr.WriteAttributeString("w:fareast", style.DSFont.Name);
            wr.WriteAttributeString("w:h-ansi", style.DSFont.Name);
            wr.WriteAttributeString("w:cs", style.DSFont.Name);
            wr.WriteEndElement(); //w:defaultFonts
            wr.WriteEndElement(); //w:fonts
         }
         wr.WriteStartElement("w:styles");
         // Normal
         string maiorSizeFonte;
         string linhaCabecalhoAltura;
         string twipMargin;
         if (stFontDefault) {
            wr.WriteStartElement("w:style");
            wr.WriteAttributeString("w:type", "paragraph");
            wr.WriteAttributeString("w:styleId", "Normal");
            wr.WriteAttributeString("w:default", "on");

            wr.WriteStartElement("w:name");
            wr.WriteAttributeString("w:val", "Normal");
            wr.WriteEndElement();

            wr.WriteStartElement("w:rPr");
            wr.WriteStartElement("wx:font");
            wr.WriteAttributeString("wx:val", style.DSFont.Name);
            wr.WriteEndElement();

            // Word measures font size in half-points, so a 10 pt font gives "20" and 10.5 pt gives
            // "21"; XmlConvert always formats with a dot as the decimal separator.
            maiorSizeFonte = XmlConvert.ToString(style.DSFont.Size * 2f);

            wr.WriteStartElement("w:sz");
            wr.WriteAttributeString("w:val", maiorSizeFonte);
            wr.WriteEndElement();

            wr.WriteStartElement("w:sz-cs");
            wr.WriteAttributeString("w:val", maiorSizeFonte);
            wr.WriteEndElement();

            // Transparent serves as "not set": the w:color element is left out so the text keeps
            // the inherited color.
            if (style.DSForeColor != Color.Transparent) {
               wr.WriteStartElement("w:color");
               wr.WriteAttributeString("w:val", style.ColorToHexString(style.DSForeColor));
               wr.WriteEndElement();
            }

            wr.WriteEndElement();
            wr.WriteEndElement();
         }

         // The table style uses DsName both as its id and as its display name.
         wr.WriteStartElement("w:style");
         wr.WriteAttributeString("w:type", "table");
         wr.WriteAttributeString("w:styleId", style.DsName);

         wr.WriteStartElement("w:name");
         wr.WriteAttributeString("w:val", style.DsName);
         wr.WriteEndElement();

         wr.WriteStartElement("w:tblPr");
         wr.WriteStartElement("w:tblCellMar");
         // Margens
         twipMargin = XmlConvert.ToString(style.DSCellMargin * 20);
         wr.WriteStartElement("w:left");
         wr.WriteAttributeString("w:w", twipMargin);
         wr.WriteAttributeString("w:type", "dxa");
         wr.WriteEndElement();
         wr.WriteStartElement("w:top");
         wr.WriteAttributeString("w:w", twipMargin);
         wr.WriteAttributeString("w:type", "dxa");
         wr.WriteEndElement();
         wr.WriteStartElement("w:right");
         wr.WriteAttributeString("w:w", twipMargin);
         wr.WriteAttributeString("w:type", "dxa");
         wr.WriteEndElement();
         wr.WriteStartElement("w:bottom");
         wr.WriteAttributeString("w:w", twipMargin);
         wr.WriteAttributeString("w:type", "dxa");
         wr.WriteEndElement();
         wr.WriteEndElement();
         // Bordas
         if (style.DSHasBorder) {
            // "auto" lets Word pick the border color when no grid color is set.
            string corBorda = "auto";
            if (style.DSGridColor != Color.Transparent) {
               corBorda = style.ColorToHexString(style.DSGridColor);
         }
            // Largura da borda em oitavos de ponto
            string larguraBorda = XmlConvert.ToString(style.DSBorderWidth * 8d);
            // Topo
            wr.WriteStartElement("w:tblBorders");
            // All six edges share one width and color; insideH and insideV are the lines between
            // rows and between columns. A width of 0.5 becomes "4" eighths.
            wr.WriteStartElement("w:top");
            wr.WriteAttributeString("w:val", "single");
            wr.WriteAttributeString("w:sz", larguraBorda);
            wr.WriteAttributeString("w:color", corBorda);
            wr.WriteEndElement();
            wr.WriteStartElement("w:bottom");
            wr.WriteAttributeString("w:val", "single");
            wr.WriteAttributeString("w:sz", larguraBorda);
            wr.WriteAttributeString("w:color", corBorda);
            wr.WriteEndElement();
            wr.WriteStartElement("w:left");
            wr.WriteAttributeString("w:val", "single");
            wr.WriteAttributeString("w:sz", larguraBorda);
            wr.WriteAttributeString("w:color", corBorda);
            wr.WriteEndElement();
            wr.WriteStartElement("w:right");
            wr.WriteAttributeString("w:val", "single");
            wr.WriteAttributeString("w:sz", larguraBorda);
            wr.WriteAttributeString("w:color", corBorda);
            wr.WriteEndElement();
            wr.WriteStartElement("w:insideH");
            wr.WriteAttributeString("w:val", "single");
            wr.WriteAttributeString("w:sz", larguraBorda);
            wr.WriteAttributeString("w:color", corBorda);
            wr.WriteEndElement();
            wr.WriteStartElement("w:insideV");
            wr.WriteAttributeString("w:val", "single");
            wr.WriteAttributeString("w:sz", larguraBorda);
            wr.WriteAttributeString("w:color", corBorda);
            wr.WriteEndElement();
            wr.WriteEndElement();
         }
         // A band size of 1 makes band1Horz and band2Horz below alternate on every row.
         wr.WriteStartElement("w:tblStyleRowBandSize");
         wr.WriteAttributeString("w:val", "1");
         wr.WriteEndElement();
         wr.WriteEndElement();
         //
         wr.WriteStartElement("w:tcPr");
         // A zero width with type auto leaves cell width to the table layout.
         wr.WriteStartElement("w:tcW");
         wr.WriteAttributeString("w:w", "0");
         wr.WriteAttributeString("w:type", "auto");
         wr.WriteEndElement();
         wr.WriteStartElement("w:vAlign");
         wr.WriteAttributeString("w:val", "center");
         wr.WriteEndElement(); //w:vAlign
         wr.WriteEndElement(); //w:tcPr
         //
         wr.WriteStartElement("w:pPr");
         wr.WriteStartElement("w:jc");
         // The alignment enum member name, lowercased, becomes the w:jc value, so Center gives
         // "center".
         wr.WriteAttributeString("w:val", style.DSDataCellAlignment.ToString().ToLowerInvariant());
         wr.WriteEndElement(); //w:jc
         wr.WriteEndElement(); //w:pPr
         //
         wr.WriteStartElement("w:rPr");
         wr.WriteStartElement("w:rFonts");
         wr.WriteAttributeString("w:ascii", style.DSFont.Name);
         wr.WriteAttributeString("w:h-ansi", style.DSFont.Name);
         wr.WriteAttributeString("w:cs", style.DSFont.Name);
         wr.WriteEndElement(); //w:rFonts
         wr.WriteStartElement("wx:font");
         // This uses the wx:val attribute, as the Normal style does on wx:font.
         wr.WriteAttributeString("wx:val", style.DSFont.Name);
         wr.WriteEndElement(); //wx:font
         wr.WriteStartElement("w:sz");
         // Recomputed because maiorSizeFonte is only assigned inside the stFontDefault branch and
         // must have a value when that branch is skipped.
         maiorSizeFonte = XmlConvert.ToString(style.DSFont.Size*2f);
         wr.WriteAttributeString("w:val", maiorSizeFonte);
         wr.WriteEndElement(); //w:sz
         if (style.DSForeColor != Color.Transparent) {
            wr.WriteStartElement("w:color");
            wr.WriteAttributeString("w:val", style.ColorToHexString(style.DSForeColor));
            wr.WriteEndElement();
         }
         //
         wr.WriteEndElement(); //w:rPr
         // Cabeçalho do estilo
         wr.WriteStartElement("w:tblStylePr");
         // Formatting that Word applies only to the table's first row, used here as the header
         // row.
         wr.WriteAttributeString("w:type", "firstRow");
         wr.WriteStartElement("w:trPr");
         wr.WriteStartElement("w:trHeight");
         // Header row height in points converted to twentieths of a point, so 18 gives "360".
         linhaCabecalhoAltura = XmlConvert.ToString(style.DSHeaderRowHeight * 20);
         wr.WriteAttributeString("w:val", linhaCabecalhoAltura);
         wr.WriteEndElement();
         wr.WriteEndElement();
         // Header shading is written only when a header background color is set; otherwise the
         // header row keeps the band shading.
         if (style.DSHeaderBackColor != Color.Transparent) {
            wr.WriteStartElement("w:tcPr");
            wr.WriteStartElement("w:shd");
            wr.WriteAttributeString("w:fill", style.ColorToHexString(style.DSHeaderBackColor));
            wr.WriteEndElement();
            wr.WriteEndElement();
         }
         wr.WriteStartElement("w:pPr");
         wr.WriteStartElement("w:jc");
         wr.WriteAttributeString("w:val", style.DSHeaderAlignment.ToString().ToLowerInvariant());
         wr.WriteEndElement();
         wr.WriteEndElement();
         // Header text color is optional in the same way as the shading.
         if (style.DSHeaderForeColor != Color.Transparent) {
            wr.WriteStartElement("w:rPr");
            wr.WriteStartElement("w:color");
            wr.WriteAttributeString("w:val", style.ColorToHexString(style.DSHeaderForeColor));
            wr.WriteEndElement();
            wr.WriteEndElement();
      }
         wr.WriteEndElement(); //w:tblStylePr
         //
         // Zebrado
         wr.WriteStartElement("w:tblStylePr");
         // Odd rows take DSBackColor; with the band size of 1 they alternate with the band2Horz
         // rows below.
         wr.WriteAttributeString("w:type", "band1Horz");
         if (style.DSBackColor != Color.Transparent) {
            wr.WriteStartElement("w:tcPr");
            wr.WriteStartElement("w:shd");
            wr.WriteAttributeString("w:fill", style.ColorToHexString(style.DSBackColor));
            wr.WriteEndElement();
            wr.WriteEndElement();
         }
         wr.WriteEndElement(); //w:tblStylePr
         //
         wr.WriteStartElement("w:tblStylePr");
         // Even rows take DSBackAlterColor; if it is Transparent, the element is written empty and
         // those rows get no shading.
         wr.WriteAttributeString("w:type", "band2Horz");
         if (style.DSBackAlterColor!=Color.Transparent) {
            wr.WriteStartElement("w:tcPr");
            wr.WriteStartElement("w:shd");
            wr.WriteAttributeString("w:fill", style.ColorToHexString(style.DSBackAlterColor));
            wr.WriteEndElement();
            wr.WriteEndElement();
         }
         wr.WriteEndElement(); //w:tblStylePr
         // Closes the table w:style and then w:styles; the root stays open for
         // WriteDocumentHeader.
         wr.WriteEndElement(); //style
         wr.WriteEndElement(); //styles
      }
   }
}
