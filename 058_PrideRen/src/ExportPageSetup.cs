/*
 * Holds the page settings used for document export: paper size name, orientation, four margins, a
 * measurement unit, a fit-to-page flag, and header, footer and font options. Margins are held in
 * centimetres unless the unit is Inch. The LowResPoints properties convert them so that
 * GetAvailableSizeInLowResPoints can subtract them from a page size and swap the axes for
 * landscape. ReadXml and WriteXml persist everything as attributes of a single element, and the
 * static ReadXml wraps that for a string. CreateDefaultExportPageSetup builds culture-based
 * defaults from the model source.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace PrideRen
{
    public class ExportPageSetup : IAlfaXmlSerializable
    {
        #region XmlReader, XmlWriter implementation

        internal const string XMLTAG = "ExportPageSetup";
        public string XmlElementTag { get { return XMLTAG; } }
        
        // Page orientation enumeration.
        public enum PageOrientation
        {
            Portrait, Landscape
        }

        public enum SizeUnit
        {
            Millimeter = 1,
            Pixel = 2,
            Inch = 3,
            Point = 4
        }
        
        public PageOrientation Orientation { get; set; }

        /// <summary>
        /// Margins are in centimetres, or in inches when MeasurementUnit is Inch; the
        /// InLowResPoints properties below apply that choice.
        /// </summary>
        public float TopMargin { get; set; }
        
        public float BottomMargin { get; set; }
        
        public float LeftMargin { get; set; }
        
        public float RightMargin { get; set; }

        public AlfaMMCulture.MeasurmentUnits MeasurementUnit { get; set; }
        
        public bool FitToPage { get; set; }

        

        /// <summary>
        /// Name of an entry in the export page size manager; when it is empty, WriteXml leaves it
        /// out.
        /// </summary>
        public string PageSizeName { get; set; } = string.Empty;

        public double TopMarginInLowResPoints
        {
            get
            {
                // Every unit other than Inch is treated as centimetres, so a margin of 2.54 under
                // a centimetre unit and a margin of 1 under Inch describe the same length.
                return MeasurementUnit != AlfaMMCulture.MeasurmentUnits.Inch ? 
                    UnitConversion.CentimetersToLowResPoints(TopMargin) : 
                    UnitConversion.InchesToLowResPoints(TopMargin);
            }
        }
        
        public double BottomMarginInLowResPoints
        {
            get
            {
                return MeasurementUnit != AlfaMMCulture.MeasurmentUnits.Inch ? 
                    UnitConversion.CentimetersToLowResPoints(BottomMargin) : 
                    UnitConversion.InchesToLowResPoints(BottomMargin);
            }
        }
        
        public double LeftMarginInLowResPoints
        {
            get
            {
                return MeasurementUnit != AlfaMMCulture.MeasurmentUnits.Inch ? 
                    UnitConversion.CentimetersToLowResPoints(LeftMargin) : 
                    UnitConversion.InchesToLowResPoints(LeftMargin);
            }
        }
        
        public double RightMarginInLowResPoints
        {
            get
            {
                return MeasurementUnit != AlfaMMCulture.MeasurmentUnits.Inch ? 
                    UnitConversion.CentimetersToLowResPoints(RightMargin) : 
                    UnitConversion.InchesToLowResPoints(RightMargin);
            }
        }
      

        /// <summary>
        /// Header and footer selections are kept as one comma-separated string; the dialog handler
        /// splits them and rejoins them on commas.
        /// </summary>
        public string HeaderItems { get; set; } = string.Empty;

        public string FooterItems { get; set; } = string.Empty;

        public string FontColor { get; set; } = string.Empty;
 
        /// <summary>
        /// Starts at DefaultFontSize, which also remains in place when the XML has no FontSize
        /// attribute.
        /// </summary>
        public int FontSize { get; set; } = DefaultFontSize;
        
        public const int DefaultFontSize = 10;

        public SizeF GetAvailableSizeInLowResPoints(SizeF aPageSizeInLowResPoints)
        {
            // Margins are subtracted from the page as given and only then swapped for Landscape: a
            // 600 x 800 page with 50 on every side gives 500 x 700 in Portrait and 700 x 500 in
            // Landscape. Margins larger than the page yield negative sizes here.
            float horizAvailableSpaceInLowResPoints =
                (float)(aPageSizeInLowResPoints.Width - LeftMarginInLowResPoints - RightMarginInLowResPoints);
            float vertAvailableSpaceInLowResPoints =
                (float)(aPageSizeInLowResPoints.Height - TopMarginInLowResPoints - BottomMarginInLowResPoints);
            return Orientation == PageOrientation.Portrait
                ? new SizeF(horizAvailableSpaceInLowResPoints, vertAvailableSpaceInLowResPoints)
                : new SizeF(vertAvailableSpaceInLowResPoints, horizAvailableSpaceInLowResPoints);

        }
        
        public void ReadXml(XmlReader xmlReader)
        {
            // All settings live in attributes. Names not listed are ignored, and a value that
            // fails to parse leaves the property unchanged, so a fresh instance keeps its default.
            for (int i = 0; i < xmlReader.AttributeCount; i++)
            {
                xmlReader.MoveToAttribute(i);
                switch (xmlReader.Name)
                {
                    case "PageSizeName":
                        this.PageSizeName = xmlReader.Value;
                        break;
                    
                    case "MeasurementUnit":
                        // Enum.TryParse accepts the enum name that WriteXml writes, and also a
                        // numeric string.
                        if (Enum.TryParse(xmlReader.Value, out AlfaMMCulture.MeasurmentUnits mu))
                        {
                            this.MeasurementUnit = mu;
                        }
                        break;
                    
                    case "Orientation":
                        if (Enum.TryParse(xmlReader.Value, out PageOrientation po))
                        {
                            this.Orientation = po;
                        }
                        break;

                    case "TopMargin":
                        try
                        {
                            // XmlConvert uses the invariant XML number format that WriteXml emits,
                            // so a value such as 2.54 reads the same under any culture; a
                            // malformed value throws and is swallowed.
                            var val = XmlConvert.ToSingle(xmlReader.Value);
                            this.TopMargin = val;
                        }
                        catch (Exception ex)
                        {
                            // Тихий exception = ошибки в данных не влияющих на документ или ошибки пользователя, в данном случае OK
                        }
                        break;
                    
                    case "BottomMargin":
                        try
                        {
                            var val = XmlConvert.ToSingle(xmlReader.Value);
                            this.BottomMargin = val;
                        }
                        catch (Exception ex)
                        {
                            // Тихий exception = ошибки в данных не влияющих на документ или ошибки пользователя, в данном случае OK
                        }
                        break;
                    
                    case "LeftMargin":
                        try
                        {
                            var val = XmlConvert.ToSingle(xmlReader.Value);
                            this.LeftMargin = val;
                        }
                        catch (Exception ex)
                        {
                            // Тихий exception = ошибки в данных не влияющих на документ или ошибки пользователя, в данном случае OK
                        }
                        break;
                    case "RightMargin":
                        try
                        {
                            var val = XmlConvert.ToSingle(xmlReader.Value);
                            this.RightMargin = val;
                        }
                        catch (Exception ex)
                        {
                            // Тихий exception = ошибки в данных не влияющих на документ или ошибки пользователя, в данном случае OK
                        }
                        break;
                    case "FitToPage":
                        try
                        {
                            // XmlConvert.ToBoolean accepts true, false, 1 and 0.
                            var val = XmlConvert.ToBoolean(xmlReader.Value);
                            this.FitToPage = val;
                        }
                        catch (Exception ex)
                        {
                            // Тихий exception = ошибки в данных не влияющих на документ или ошибки пользователя, в данном случае OK
                        }
                        break;
                    case "HeaderItems":
                        this.HeaderItems = xmlReader.Value;
                        break;
                    case "FooterItems":
                        this.FooterItems = xmlReader.Value;
                        break;
                    
                    case "FontColor":
                        this.FontColor = xmlReader.Value;
                        break;
                    
                    case "FontSize":
                        try
                        {
                            var val = XmlConvert.ToInt32(xmlReader.Value);
                            this.FontSize = val;
                        }
                        catch (Exception ex)
                        {
                            // Тихий exception = ошибки в данных не влияющих на документ или ошибки пользователя, в данном случае OK
                        }
                        break;
                }
                
            }
            // Moves the reader from the last attribute back to the element itself, so that
            // IsEmptyElement and Read act on the element.
            xmlReader.MoveToElement();
            if ( xmlReader.IsEmptyElement )
            {
                return;
            }

            // The element has no child content that this class uses; the loop reads forward until
            // it meets an end element and stops there.
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
                
                
            }
        }


       

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
         
            if (PageSizeName.HasContent())
            {
                xmlWriter.WriteAttributeString(nameof(PageSizeName), PageSizeName);
            }
            
            // Unit, orientation and FitToPage are always written; the other values are written
            // only when set.
            xmlWriter.WriteAttributeString(nameof(MeasurementUnit), MeasurementUnit.ToString());
            xmlWriter.WriteAttributeString(nameof(Orientation), Orientation.ToString());
            // Margins are written only when positive, so a zero margin is left out and reads back
            // as 0 into a new instance.
            if (TopMargin > 0)
            {
                xmlWriter.WriteAttributeString(nameof(TopMargin), XmlConvert.ToString(TopMargin));
            }
            if (BottomMargin > 0)
            {
                xmlWriter.WriteAttributeString(nameof(BottomMargin), XmlConvert.ToString(BottomMargin));
            }
            if (LeftMargin > 0)
            {
                xmlWriter.WriteAttributeString(nameof(LeftMargin), XmlConvert.ToString(LeftMargin));
            }
            if (RightMargin > 0)
            {
                xmlWriter.WriteAttributeString(nameof(RightMargin), XmlConvert.ToString(RightMargin));
            }

            xmlWriter.WriteAttributeString(nameof(FitToPage), XmlConvert.ToString(FitToPage));

            if (HeaderItems.HasContent())
            {
                xmlWriter.WriteAttributeString(nameof(HeaderItems), HeaderItems);
            }
            
            if (FooterItems.HasContent())
            {
                xmlWriter.WriteAttributeString(nameof(FooterItems), FooterItems);
            }
            if (FontColor.HasContent())
            {
                xmlWriter.WriteAttributeString(nameof(FontColor), FontColor);
            }
            // A FontSize of 0 is left out, and reading it into a new instance then yields
            // DefaultFontSize instead.
            if (FontSize != 0)
            {
                xmlWriter.WriteAttributeString(nameof(FontSize), XmlConvert.ToString(FontSize));
            }
           
            
            xmlWriter.WriteEndElement();
        }
        
        /// <summary>
        /// Parses a complete XML definition into a new instance, and returns null when the helper
        /// reports that the element could not be read.
        /// </summary>
        public static ExportPageSetup ReadXml(string anXmlDef)
        {
            var res = new ExportPageSetup();
            if ( XmlSerializableUtils.ReadXml(res, XMLTAG, anXmlDef) == false)
            {
                return null;
            }
            return res;
        }

        public static ExportPageSetup CreateDefaultExportPageSetup(AlfaModelSource aMs)
        {
            // The unit comes from the entry for the model's current culture in the multi-culture
            // manager.
            var measUnit = aMs.MultiCultureManager.MMCultures.Find(aMs.MMCulture).MeasurmentUnit;
            // Metric cultures get 2.54 cm margins on A4; Inch cultures get 1 inch margins on
            // Letter.
            float marginDefaultSize = 2.54f;
            var paperKind = PaperKind.A4;
            if (measUnit == AlfaMMCulture.MeasurmentUnits.Inch)
            {
                marginDefaultSize = 1f;
                paperKind = PaperKind.Letter;
            }
            var pageSizeManager = AlfaExportDocumentPageSizeManager.GetDefaultExportDocumentPageSizeManager(aMs);
            var enabledPageSizes = pageSizeManager.EnabledPageSizes.ToArray();
            // Picks the first enabled page size whose PaperKind matches. If none matches, the
            // first enabled size is used, and with no enabled sizes at all the name is empty.
            var pageSizeName = enabledPageSizes.Where(ps => ps.PaperKind == paperKind)
                .Select(ps => ps.Name).FirstOrDefault();
            
            pageSizeName ??= enabledPageSizes.Any() ? enabledPageSizes.First().Name : string.Empty;
            
            // FitToPage stays false, header, footer and font color stay empty, and FontSize keeps
            // its default.
            var res = new ExportPageSetup
            {
                PageSizeName = pageSizeName,
                MeasurementUnit = measUnit,
                Orientation = PageOrientation.Portrait,
                
                TopMargin = marginDefaultSize,
                BottomMargin = marginDefaultSize,
                LeftMargin = marginDefaultSize,
                RightMargin = marginDefaultSize
            };
            return res;
        }

        #endregion




      
    }
}
