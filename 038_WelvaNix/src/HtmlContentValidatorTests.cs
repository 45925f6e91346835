/*
 * Tests for HtmlContentValidator.ValidateRichTextHtmlFragment. Legitimate input (resource HTML,
 * plain text with entities, empty text) must come back unchanged in the result's Html, and
 * prohibited input must throw AlfaHtmlValidationException. The static whitelist reset in
 * TestInitialize runs before every test, so each test starts from the same whitelist state. Two
 * tests serialize HtmlValidationWhiteLists.Default to XML and infer a schema from it, only writing
 * to the console. The last test passes a model source's ViewManager instead of null and expects
 * the otherwise legitimate HTML to be rejected.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using QuanoLix.Exceptions;
using WelvaNix.Utilities;
using WelvaNix;
using AlfaCore;
using PrideRen;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace WelvaNix
{
  [TestClass]
  public class HtmlContentValidatorTests
  {
    [TestInitialize]
    public void InitializeForTest()
    {
      HtmlContentValidator.ResetWhiteLists();
    }

    [TestMethod]
    public void CanValidateLegitimateHtml()
    {
      string htmlContent = TestResourceHelper.GetTextFromResource<HtmlContentValidatorTests>("LegitimateHTML.html", "Resources");

      string validatedContent = null;
      // Any exception becomes Assert.Fail with its message; since Assert.Fail throws, the AreEqual
      // below runs only after a successful call.
      try
      {
        validatedContent = HtmlContentValidator.ValidateRichTextHtmlFragment(htmlContent, null).Html;
      }
      catch (Exception ex)
      {
        Assert.Fail($"Exception while validating legitimate HTML: {ex.Message}");
      }
      // Equality with the input shows the fragment passed through untouched, not merely that
      // validation did not throw.
      Assert.AreEqual(htmlContent, validatedContent);
    }

    [TestMethod]
    public void CanValidatePlainText()
    {
      // The text already holds escaped entities, so an unchanged result means the validator
      // neither unescapes nor re-escapes them.
      string plainTextContent = "Clean text &lt;text&gt;";

      string validatedContent = null;
      try
      {
        validatedContent = HtmlContentValidator.ValidateRichTextHtmlFragment(plainTextContent, null).Html;
      }
      catch (Exception ex)
      {
        Assert.Fail($"Exception while validating legitimate HTML: {ex.Message}");
      }
      Assert.AreEqual(plainTextContent, validatedContent);
    }

    [TestMethod]
    public void CanValidateEmptyContent()
    {
      string plainTextContent = string.Empty;

      string validatedContent = null;
      try
      {
        validatedContent = HtmlContentValidator.ValidateRichTextHtmlFragment(plainTextContent, null).Html;
      }
      catch (Exception ex)
      {
        Assert.Fail($"Exception while validating legitimate HTML: {ex.Message}");
      }
      // An empty input must yield an empty string as Html, not null.
      Assert.AreEqual(plainTextContent, validatedContent);
    }

    [TestMethod]
    public void CanDetectProhibitedTag()
    {
      string htmlContent = TestResourceHelper.GetTextFromResource<HtmlContentValidatorTests>("ProhibitedTagHTML.html", "Resources");

      // MSTest's ThrowsException requires exactly this exception type; a derived or different
      // exception fails the test.
      Assert.ThrowsException<AlfaHtmlValidationException>(() => HtmlContentValidator.ValidateRichTextHtmlFragment(htmlContent, null));
    }

    [TestMethod]
    public void CanDetectProhibitedAttribute()
    {
      string htmlContent = TestResourceHelper.GetTextFromResource<HtmlContentValidatorTests>("ProhibitedAttributeHTML.html", "Resources");

      Assert.ThrowsException<AlfaHtmlValidationException>(() => HtmlContentValidator.ValidateRichTextHtmlFragment(htmlContent, null));
    }

    [TestMethod]
    public void CanDetectProhibitedSrc()
    {
      string htmlContent = TestResourceHelper.GetTextFromResource<HtmlContentValidatorTests>("ProhibitedSrcHTML.html", "Resources");

      Assert.ThrowsException<AlfaHtmlValidationException>(() => HtmlContentValidator.ValidateRichTextHtmlFragment(htmlContent, null));
    }

    [TestMethod]
    public void CanDetectAllowedSrc()
    {
      string htmlContent = TestResourceHelper.GetTextFromResource<HtmlContentValidatorTests>("AllowedSrcHTML.html", "Resources");

      string validatedContent = null;
      try
      {
        validatedContent = HtmlContentValidator.ValidateRichTextHtmlFragment(htmlContent, null).Html;
      }
      catch (Exception ex)
      {
        Assert.Fail($"Exception while validating legitimate HTML: {ex.Message}");
      }
      Assert.AreEqual(htmlContent, validatedContent);
    }

    [TestMethod]
    public void CanDetectProhibitedUrl()
    {
      string htmlContent = TestResourceHelper.GetTextFromResource<HtmlContentValidatorTests>("ProhibitedUrlHTML.html", "Resources");

      Assert.ThrowsException<AlfaHtmlValidationException>(() => HtmlContentValidator.ValidateRichTextHtmlFragment(htmlContent, null));
    }

    [TestMethod]
    public void CanDetectAllowedAbsoluteUrl()
    {
      string htmlContent = TestResourceHelper.GetTextFromResource<HtmlContentValidatorTests>("AllowedAbsoluteUrlHTML.html", "Resources");

      string validatedContent = null;
      try
      {
        validatedContent = HtmlContentValidator.ValidateRichTextHtmlFragment(htmlContent, null).Html;
      }
      catch (Exception ex)
      {
        Assert.Fail($"Exception while validating legitimate HTML: {ex.Message}");
      }
      Assert.AreEqual(htmlContent, validatedContent);
    }

    [TestMethod]
    public void CanDetectProhibitedRel()
    {
      string htmlContent = TestResourceHelper.GetTextFromResource<HtmlContentValidatorTests>("ProhibitedAbsoluteUrlHTMLWithPartialRel.html", "Resources");

      // Unlike CanDetectAllowedAbsoluteUrl, which must pass unchanged, this resource must be
      // rejected.
      Assert.ThrowsException<AlfaHtmlValidationException>(() => HtmlContentValidator.ValidateRichTextHtmlFragment(htmlContent, null));
    }

    [TestMethod]
    public void CanDetectEmptydRel()
    {
      string htmlContent = TestResourceHelper.GetTextFromResource<HtmlContentValidatorTests>("ProhibitedAbsoluteUrlHTMLWithEmptyRel.html", "Resources");

      // Same check as the partial-rel case, with the resource variant whose file name says the rel
      // is empty.
      Assert.ThrowsException<AlfaHtmlValidationException>(() => HtmlContentValidator.ValidateRichTextHtmlFragment(htmlContent, null));
    }

    [TestMethod]
    public void CanDetectAllowedRelativeUrl()
    {
      string htmlContent = TestResourceHelper.GetTextFromResource<HtmlContentValidatorTests>("AllowedRelativeUrlHTML.html", "Resources");

      string validatedContent = null;
      try
      {
        validatedContent = HtmlContentValidator.ValidateRichTextHtmlFragment(htmlContent, null).Html;
      }
      catch (Exception ex)
      {
        Assert.Fail($"Exception while validating legitimate HTML: {ex.Message}");
      }
      Assert.AreEqual(htmlContent, validatedContent);
    }

    [TestMethod]
    public void CanDetectAllowedEmptyUrl()
    {
      string htmlContent = TestResourceHelper.GetTextFromResource<HtmlContentValidatorTests>("AllowedEmptyUrlHTML.html", "Resources");

      string validatedContent = null;
      try
      {
        validatedContent = HtmlContentValidator.ValidateRichTextHtmlFragment(htmlContent, null).Html;
      }
      catch (Exception ex)
      {
        Assert.Fail($"Exception while validating legitimate HTML: {ex.Message}");
      }
      // An empty URL is accepted and must round-trip unchanged, like the relative and absolute
      // cases.
      Assert.AreEqual(htmlContent, validatedContent);
    }

    [TestMethod]
    public void CanDetectProhibitedMediaAttribute()
    {
      string htmlContent = TestResourceHelper.GetTextFromResource<HtmlContentValidatorTests>("ProhibitedMediaAttributeHTML.html", "Resources");

      Assert.ThrowsException<AlfaHtmlValidationException>(() => HtmlContentValidator.ValidateRichTextHtmlFragment(htmlContent, null));
    }

    [TestMethod]
    public void CanDetectProhibitedObjectDataAttribute()
    {
      // The fragment is inline in a verbatim string. The attribute follows the tag name after a
      // slash, and its value is written with character references, so the validator must catch it
      // despite that form.
      string htmlContent = @"<object/data=&quot;jav&#x61;sc&#x72;ipt&#x3a;al&#x65;rt&#x28;document.cookie&#x29;&quot;>";

      Assert.ThrowsException<AlfaHtmlValidationException>(() => HtmlContentValidator.ValidateRichTextHtmlFragment(htmlContent, null));
    }

    [TestMethod]
    public void CanSerializeHtmlWhitelist()
    {
      // XmlSerializer builds its mapping from the public members of HtmlValidationWhiteLists.
      var ser = new XmlSerializer(typeof(HtmlValidationWhiteLists));

      using (var ms = new MemoryStream())
      {
        ser.Serialize(ms, HtmlValidationWhiteLists.Default);

        // Serialize leaves the position at the end of the stream; without rewinding, the reader
        // would read nothing.
        ms.Seek(0, SeekOrigin.Begin);

        using (var reader = new StreamReader(ms))
        {
          string xmlString = reader.ReadToEnd();

          // There is no assertion: the test passes unless serializing the default whitelists
          // throws.
          Console.WriteLine(xmlString);
        }

      }
    }

    [TestMethod]
    public void CanCreateHtmlWhitelistSchema()
    {
      var ser = new XmlSerializer(typeof(HtmlValidationWhiteLists));

      using (var ms = new MemoryStream())
      {
        ser.Serialize(ms, HtmlValidationWhiteLists.Default);

        ms.Seek(0, SeekOrigin.Begin);

        using (var reader = XmlReader.Create(ms))
        {

          var xs = new XmlSchemaSet();
          var schemaInfer = new XmlSchemaInference();
          // The schema is inferred from this single serialized instance, so elements that Default
          // does not contain are absent from it.
          schemaInfer.InferSchema(reader, xs);

          foreach (XmlSchema schema in xs.Schemas())
          {
            schema.Write(Console.Out);
          }


        }
      }
    }

    [TestMethod]
    public void CanGetCustomWhiteList()
    {
      ////  initialize

      var ms = TestResourceHelper.CreateModelSource("AdHoc");

      // CreateModelSource needs an alias whose name starts with AdHoc. If none exists it returns
      // null, and reading ViewManager inside the lambda then throws NullReferenceException, which
      // fails ThrowsException.
      string htmlContent = TestResourceHelper.GetTextFromResource<HtmlContentValidatorTests>("LegitimateHTML.html", "Resources");

      // The same HTML that CanValidateLegitimateHtml accepts with null must throw when a
      // ViewManager is passed.
      Assert.ThrowsException<AlfaHtmlValidationException>(() => HtmlContentValidator.ValidateRichTextHtmlFragment(htmlContent, ms.ViewManager));
    }
  }
}
