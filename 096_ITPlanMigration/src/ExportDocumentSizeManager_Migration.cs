/*
 * Upgrades stored export page size definitions that are still in the legacy format, tagging each
 * page whose size matches a known paper format with that PaperKind. UpgradePageSizeDefinitions
 * loads the view definitions and gets the default page size manager. It then converts each page's
 * width and height to whole millimetres and compares them with _knownFormats within 1 mm. If at
 * least one page was tagged, the whole manager is serialized back into the stored XML definition
 * together with the Template and Xsd constants and saved; otherwise only a warning is logged and
 * nothing is written.
 */
#region packages

using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using ITPlanSolution;

#endregion

namespace ITPlanMigration {
// ReSharper disable once RedundantNameQualifier
[AlfaCore.AlfaClass("ScriptHandler")]
public class ExportDocumentSizeManager_Migration : AlfaCore.AlfaExecutable {
  /// <summary>
  /// Reference sizes in whole millimetres, width before height, in portrait orientation. Every key
  /// also appears in the PaperKindEnum list of Xsd, so each PaperKind this migration writes stays
  /// valid against the saved schema. With these values no two entries lie within 1 mm of each other
  /// in both dimensions, so a page can match at most one of them.
  /// </summary>
  private static readonly IDictionary<System.Drawing.Printing.PaperKind, System.Drawing.Size> _knownFormats =
    new Dictionary<System.Drawing.Printing.PaperKind, System.Drawing.Size> {
      {System.Drawing.Printing.PaperKind.A4, new System.Drawing.Size(210, 297)},
      {System.Drawing.Printing.PaperKind.A3, new System.Drawing.Size(297, 420)},
      {System.Drawing.Printing.PaperKind.A2, new System.Drawing.Size(420, 594)},
      {System.Drawing.Printing.PaperKind.Letter, new System.Drawing.Size(216, 279)},
      {System.Drawing.Printing.PaperKind.Legal, new System.Drawing.Size(216, 356)},
      {System.Drawing.Printing.PaperKind.Ledger, new System.Drawing.Size(279, 432)}
    };

  /// <summary>
  /// Skeleton document written into XmlTemplate on each save this script performs. It holds one A4
  /// entry given as a Custom 210 x 297 millimetre size, followed by an XML comment describing each
  /// PageSizeDef attribute.
  /// </summary>
  private const string Template = @"<ExportDocumentPageSizeManager>
  <AllPageSizes>
    <PageSizeDef Name=""A4 210x297"" PageWidth=""210"" PageHeight=""297"" Unit=""Millimeter"" Enabled=""true"" PaperKind=""Custom"" />
<!--
	Name - unique name of the page size
	PageWidth - width of the page as a whole number, un units denoted by ""Unit"" element
	PageHeight - height of the page as a whole number, un units denoted by ""Unit"" element
	Unit - size unit, supported units are: Millimeter, Pixel, Inch, Point
	Enabled - true or false: enable to use this page size for  generating export documents
	PaperKind - one of enum members of System.Drawing.Printing.PaperKind. The default value is ""Custom""
-->
<!-- .... -->
  </AllPageSizes>
</ExportDocumentPageSizeManager>
";

  /// <summary>
  /// Schema written into XmlXsd along with the upgraded data. It limits Unit to Millimeter, Pixel,
  /// Inch and Point, and PaperKind to the listed names. PageWidth and PageHeight are
  /// xs:unsignedShort, so sizes must be whole numbers from 0 to 65535. Unit, Enabled and PaperKind
  /// are optional, with defaults Millimeter, true and Custom.
  /// </summary>
  private const string Xsd = @"<?xml version=""1.0"" encoding=""utf-8""?>
<xs:schema attributeFormDefault=""unqualified"" elementFormDefault=""qualified"" xmlns:xs=""http://www.w3.org/2001/XMLSchema"">
  <xs:simpleType name=""SizeUnit"">
    <xs:restriction base=""xs:string"">
      <xs:enumeration value=""Millimeter"" />
      <xs:enumeration value=""Pixel"" />
      <xs:enumeration value=""Inch"" />
      <xs:enumeration value=""Point"" />
    </xs:restriction>
  </xs:simpleType>
  <xs:simpleType name=""PaperKindEnum"">
    <xs:restriction base=""xs:string"">
      <xs:enumeration value=""Custom"" />
      <xs:enumeration value=""Letter"" />
      <xs:enumeration value=""LetterSmall"" />
      <xs:enumeration value=""Tabloid"" />
      <xs:enumeration value=""Ledger"" />
      <xs:enumeration value=""Legal"" />
      <xs:enumeration value=""Statement"" />
      <xs:enumeration value=""Executive"" />
      <xs:enumeration value=""A3"" />
      <xs:enumeration value=""A4"" />
      <xs:enumeration value=""A4Small"" />
      <xs:enumeration value=""A5"" />
      <xs:enumeration value=""B4"" />
      <xs:enumeration value=""B5"" />
      <xs:enumeration value=""Folio"" />
      <xs:enumeration value=""Quarto"" />
      <xs:enumeration value=""Standard10x14"" />
      <xs:enumeration value=""Standard11x17"" />
      <xs:enumeration value=""Note"" />
      <xs:enumeration value=""Number9Envelope"" />
      <xs:enumeration value=""Number10Envelope"" />
      <xs:enumeration value=""Number11Envelope"" />
      <xs:enumeration value=""Number12Envelope"" />
      <xs:enumeration value=""Number14Envelope"" />
      <xs:enumeration value=""CSheet"" />
      <xs:enumeration value=""DSheet"" />
      <xs:enumeration value=""ESheet"" />
      <xs:enumeration value=""DLEnvelope"" />
      <xs:enumeration value=""C5Envelope"" />
      <xs:enumeration value=""C3Envelope"" />
      <xs:enumeration value=""C4Envelope"" />
      <xs:enumeration value=""C6Envelope"" />
      <xs:enumeration value=""C65Envelope"" />
      <xs:enumeration value=""B4Envelope"" />
      <xs:enumeration value=""B5Envelope"" />
      <xs:enumeration value=""B6Envelope"" />
      <xs:enumeration value=""ItalyEnvelope"" />
      <xs:enumeration value=""MonarchEnvelope"" />
      <xs:enumeration value=""PersonalEnvelope"" />
      <xs:enumeration value=""USStandardFanfold"" />
      <xs:enumeration value=""GermanStandardFanfold"" />
      <xs:enumeration value=""GermanLegalFanfold"" />
      <xs:enumeration value=""IsoB4"" />
      <xs:enumeration value=""JapanesePostcard"" />
      <xs:enumeration value=""Standard9x11"" />
      <xs:enumeration value=""Standard10x11"" />
      <xs:enumeration value=""Standard15x11"" />
      <xs:enumeration value=""InviteEnvelope"" />
      <xs:enumeration value=""LetterExtra"" />
      <xs:enumeration value=""LegalExtra"" />
      <xs:enumeration value=""TabloidExtra"" />
      <xs:enumeration value=""A4Extra"" />
      <xs:enumeration value=""LetterTransverse"" />
      <xs:enumeration value=""A4Transverse"" />
      <xs:enumeration value=""LetterExtraTransverse"" />
      <xs:enumeration value=""APlus"" />
      <xs:enumeration value=""BPlus"" />
      <xs:enumeration value=""LetterPlus"" />
      <xs:enumeration value=""A4Plus"" />
      <xs:enumeration value=""A5Transverse"" />
      <xs:enumeration value=""B5Transverse"" />
      <xs:enumeration value=""A3Extra"" />
      <xs:enumeration value=""A5Extra"" />
      <xs:enumeration value=""B5Extra"" />
      <xs:enumeration value=""A2"" />
      <xs:enumeration value=""A3Transverse"" />
      <xs:enumeration value=""A3ExtraTransverse"" />
      <xs:enumeration value=""JapaneseDoublePostcard"" />
      <xs:enumeration value=""A6"" />
      <xs:enumeration value=""JapaneseEnvelopeKakuNumber2"" />
      <xs:enumeration value=""JapaneseEnvelopeKakuNumber3"" />
      <xs:enumeration value=""JapaneseEnvelopeChouNumber3"" />
      <xs:enumeration value=""JapaneseEnvelopeChouNumber4"" />
      <xs:enumeration value=""LetterRotated"" />
      <xs:enumeration value=""A3Rotated"" />
      <xs:enumeration value=""A4Rotated"" />
      <xs:enumeration value=""A5Rotated"" />
      <xs:enumeration value=""B4JisRotated"" />
      <xs:enumeration value=""B5JisRotated"" />
      <xs:enumeration value=""JapanesePostcardRotated"" />
      <xs:enumeration value=""JapaneseDoublePostcardRotated"" />
      <xs:enumeration value=""A6Rotated"" />
      <xs:enumeration value=""JapaneseEnvelopeKakuNumber2Rotated"" />
      <xs:enumeration value=""JapaneseEnvelopeKakuNumber3Rotated"" />
      <xs:enumeration value=""JapaneseEnvelopeChouNumber3Rotated"" />
      <xs:enumeration value=""JapaneseEnvelopeChouNumber4Rotated"" />
      <xs:enumeration value=""B6Jis"" />
      <xs:enumeration value=""B6JisRotated"" />
      <xs:enumeration value=""Standard12x11"" />
      <xs:enumeration value=""JapaneseEnvelopeYouNumber4"" />
      <xs:enumeration value=""JapaneseEnvelopeYouNumber4Rotated"" />
      <xs:enumeration value=""Prc16K"" />
      <xs:enumeration value=""Prc32K"" />
      <xs:enumeration value=""Prc32KBig"" />
      <xs:enumeration value=""PrcEnvelopeNumber1"" />
      <xs:enumeration value=""PrcEnvelopeNumber2"" />
      <xs:enumeration value=""PrcEnvelopeNumber3"" />
      <xs:enumeration value=""PrcEnvelopeNumber4"" />
      <xs:enumeration value=""PrcEnvelopeNumber5"" />
      <xs:enumeration value=""PrcEnvelopeNumber6"" />
      <xs:enumeration value=""PrcEnvelopeNumber7"" />
      <xs:enumeration value=""PrcEnvelopeNumber8"" />
      <xs:enumeration value=""PrcEnvelopeNumber9"" />
      <xs:enumeration value=""PrcEnvelopeNumber10"" />
      <xs:enumeration value=""Prc16KRotated"" />
      <xs:enumeration value=""Prc32KRotated"" />
      <xs:enumeration value=""Prc32KBigRotated"" />
      <xs:enumeration value=""PrcEnvelopeNumber1Rotated"" />
      <xs:enumeration value=""PrcEnvelopeNumber2Rotated"" />
      <xs:enumeration value=""PrcEnvelopeNumber3Rotated"" />
      <xs:enumeration value=""PrcEnvelopeNumber4Rotated"" />
      <xs:enumeration value=""PrcEnvelopeNumber5Rotated"" />
      <xs:enumeration value=""PrcEnvelopeNumber6Rotated"" />
      <xs:enumeration value=""PrcEnvelopeNumber7Rotated"" />
      <xs:enumeration value=""PrcEnvelopeNumber8Rotated"" />
      <xs:enumeration value=""PrcEnvelopeNumber9Rotated"" />
      <xs:enumeration value=""PrcEnvelopeNumber10Rotated"" />
    </xs:restriction>
  </xs:simpleType>
  <xs:element name=""ExportDocumentPageSizeManager"">
    <xs:complexType>
      <xs:sequence>
        <xs:element name=""AllPageSizes"">
          <xs:complexType>
            <xs:sequence>
              <xs:element maxOccurs=""unbounded"" name=""PageSizeDef"">
                <xs:complexType>
                  <xs:attribute name=""Name"" type=""xs:string"" use=""required"" />
                  <xs:attribute name=""PageWidth"" type=""xs:unsignedShort"" use=""required"" />
                  <xs:attribute name=""PageHeight"" type=""xs:unsignedShort"" use=""required"" />
                  <xs:attribute name=""Unit"" type=""SizeUnit"" use=""optional"" default=""Millimeter"" />
                  <xs:attribute name=""Enabled"" type=""xs:boolean"" use=""optional"" default=""true"" />
                  <xs:attribute name=""PaperKind"" type=""PaperKindEnum"" use=""optional"" default=""Custom"" />
                </xs:complexType>
              </xs:element>
            </xs:sequence>
          </xs:complexType>
        </xs:element>
      </xs:sequence>
    </xs:complexType>
  </xs:element>
</xs:schema>";

  /// <summary>
  /// Design script entry point. It changes only the PaperKind of matching pages; each page keeps
  /// its stored width, height and unit, because the converted millimetre values live only in the
  /// local variables width and height.
  /// </summary>
  [AlfaCore.AlfaMethod("ScriptHandler", @"OnExecuteDesignScript")]
  public void UpgradePageSizeDefinitions(ZendeLin.AlfaMMDesignHelper aHelper) {
    var mdlSrc = Cntx.ModelSource;
    var vwMgr = mdlSrc.ViewManager;
    var tracer = aHelper.DesignManager.Tracer.LogWriter;
    // The view definitions are loaded first; the page size manager and the XML definition are then
    // taken from the same model source, and this view manager later writes the result back.
    vwMgr.ReadFromDatabase();
    tracer.WriteInfo($"{SolTr.Translate("Reading export page definitions")}");
    // The IsLegacyPageSizeFormat check below leaves definitions that are already in the current
    // format untouched, and nothing is saved for them.
    var pageSizeMgr = AlfaExportDocumentPageSizeManager.GetDefaultExportDocumentPageSizeManager(mdlSrc);
    // check if this needs to be updated at all
    if (!pageSizeMgr.IsLegacyPageSizeFormat) {
      tracer.WriteInfo($"{SolTr.Translate("Export page definitions are in the current format. Nothing to upgrade.")}");
      return;
    }
    // Set only when at least one page gets a PaperKind; it decides whether anything is written
    // back.
    var update = false;
    foreach (var pdef in pageSizeMgr.AllPageSizes) {
      var width = pdef.PageWidth;
      var height = pdef.PageHeight;
      // Brings both dimensions to whole millimetres. Each non-millimetre branch converts to
      // centimetres, multiplies by 10 and rounds with Math.Round, whose default rounds halves to
      // even: 209.5 becomes 210 and 296.5 becomes 296. Millimeter and any other unit keep the
      // stored numbers as they are.
      switch (pdef.Unit) {
        case ExportPageSetup.SizeUnit.Millimeter:
          break;
        case ExportPageSetup.SizeUnit.Pixel:
          // Pixels are converted in two steps, first to low-resolution points and then to
          // centimetres, before the same times-10 rounding as the other units.
          width = (int) Math.Round(QuanoLix.UnitConversion.LowResPointsToCentimeters(
                                     QuanoLix.UnitConversion.PixelsToLowResPoints(width)) *
                                   10);
          height = (int) Math.Round(QuanoLix.UnitConversion.LowResPointsToCentimeters(
                                      QuanoLix.UnitConversion.PixelsToLowResPoints(height)) *
                                    10);
          break;
        case ExportPageSetup.SizeUnit.Inch:
          width = (int) Math.Round(QuanoLix.UnitConversion.InchesToCentimeters(width) * 10);
          height = (int) Math.Round(QuanoLix.UnitConversion.InchesToCentimeters(height) * 10);
          break;
        case ExportPageSetup.SizeUnit.Point:
          // Point values go through the same low-resolution point conversion that the pixel branch
          // uses as its intermediate step.
          width = (int) Math.Round(QuanoLix.UnitConversion.LowResPointsToCentimeters(width) * 10);
          height = (int) Math.Round(QuanoLix.UnitConversion.LowResPointsToCentimeters(height) * 10);
          break;
        default:
          break;
      }

      // max 1mm tolerance
      foreach (var paperKind in _knownFormats.Where(kvp => Math.Abs(kvp.Value.Width - width) <= 1 &&
                                                           Math.Abs(kvp.Value.Height - height) <= 1)
                 .Select(kvp => kvp.Key)) {
        // Worked example: a page converted to 209 x 298 mm differs from A4 (210, 297) by 1 in each
        // dimension and is tagged A4. A page of 208 x 297 differs by 2 in width and stays
        // untagged. Width is compared only with width, so a landscape 297 x 210 page matches no
        // entry.
        pdef.PaperKind = paperKind;
        update = true;
        tracer.WriteInfo(
          $"{SolTr.Translate($"Upgraded format definition {paperKind} ...")}");
        // Stops after the first match; given the spacing of the known sizes there is no second one
        // to find.
        break;
      }
    }

    // When no page matched, nothing is saved even though the definitions are in the legacy format,
    // so they remain stored as they were.
    if (!update) {
      tracer.WriteWarning($"{SolTr.Translate("No format definitions have been found.")}");
      return;
    }

    // Fetches the stored XML definition record and replaces its content with the serialized
    // manager, which now carries the PaperKind values set above.
    var xmlDef = AlfaExportDocumentPageSizeManager.GetXmlDef(mdlSrc);
    xmlDef.XmlDef = XmlSerializableUtils.WriteXml(pageSizeMgr);
    // Template and schema are replaced together with the data, so all three are written in the
    // same save.
    xmlDef.XmlTemplate = Template;
    xmlDef.XmlXsd = Xsd;
    xmlDef.Changed = true;
    tracer.WriteInfo($"{SolTr.Translate("Saving upgraded export page definitions.")}");
    vwMgr.SaveIntoDatabase(xmlDef);
  }
}
}
