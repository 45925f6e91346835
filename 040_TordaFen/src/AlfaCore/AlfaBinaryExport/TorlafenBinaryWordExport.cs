using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocToPDFConverter;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Border = Syncfusion.DocIO.DLS.Border;
using BorderStyle = Syncfusion.DocIO.DLS.BorderStyle;
using CellMerge = Syncfusion.DocIO.DLS.CellMerge;
using FieldType = Syncfusion.DocIO.FieldType;
using FormatType = Syncfusion.DocIO.FormatType;
using HorizontalAlignment2 = QuanoLix.HorizontalAlignment;
using HyperlinkType = Syncfusion.DocIO.DLS.HyperlinkType;
using LineSpacingRule = Syncfusion.DocIO.LineSpacingRule;
using VerAlignment = QuanoLix.VerAlignment;

namespace AlfaCore.AlfaBinaryExport
{
	#region RenderableInfoBase
	/// <summary>
	/// Base class for wrapping items that can be rendered in a document.
	/// </summary>
	public class RenderableInfoBase
	{
		internal virtual void InsertItem(IWParagraph aPar) { }
		internal virtual void ApplyPropertiesToObject(object anObj) { }
	}
	#endregion

	#region ------------------------------ WordExporter
	public class WordExporter : IBinaryExporter, IDisposable, IWordExporter, IDocumentExporter
	{
		public const string HtmlBKMSTO = "_BKMSTO";
		public const string HtmlBKMSTC = "_BKMSTC";
		public const string HtmlBKMEND = "_BKMEND";
		public const string TOC_Tag = "_TOC";
		public const string GOBACK_Tag = "_GoBack";

		#region Members
		protected AlfaModelSource ms;
		protected WordDocument document;

		private IWSection section;
		// keep all the loaded or generated pictures in the doc. So they can be closed at the end of the binary exporter lifetime.
		List<PictureInfo> pictureInfoList = new List<PictureInfo>();

		private Font defaultFont;
		private IWParagraph currentParagraph;
		private float parSpacing;
		private SizeF pageSize = SizeF.Empty;
		private FooterInfo footerInfo;

		public const int MaxPageSizeDimension = 1558;
		#endregion

		
		/// <summary>
		/// Creates and instance of <see cref="TordaFen.TorlafenBinaryExport.WordExporter"/>.
		/// </summary>
		public WordExporter(AlfaModelSource aMS) :
			this(aMS, "A4")
		{
		}

		/// <summary>
		/// Creates and instance of <see cref="TordaFen.TorlafenBinaryExport.WordExporter"/> using the input page size.
		/// </summary>
		/// <param name="aPageSize">Allow values are A4, A3, Letter or Legal</param>
		public WordExporter(AlfaModelSource aMS, string aPageSize)
		{
			ms = aMS;
			document = new WordDocument();
			defaultFont = AlfaGuiScheme.CurrentScheme.DSFont.CreateFont();
			section = document.AddSection();
			// The setter ignores unknown names, and an empty size then falls back to A4.
			this.PageSize = aPageSize;
			if (pageSize.IsEmpty)
				pageSize = Syncfusion.DocIO.DLS.PageSize.A4;
			section.PageSetup.PageSize = pageSize;
			// The default line spacing equals the default font size.
			parSpacing = defaultFont.Size;
		}

        private string htmlHeaderScript = DefaulHtmlHeaderScript;

        private static readonly string DefaulHtmlHeaderScript = CreateStandardHtmlHeaderScript();

        public string HtmlHeaderScript
        {
            get { return htmlHeaderScript; }
            set { htmlHeaderScript = value; }
        }

        private static string CreateStandardHtmlHeaderScript()
        {
            string slScriptStub = Environment.NewLine;
            slScriptStub += "<script type=\"text/javascript\">" + slScriptStub;
            slScriptStub += "var prevItem = null;" + slScriptStub;
            slScriptStub += "function HightlightItem(anId)" + slScriptStub;
            slScriptStub += "{" + slScriptStub;
            slScriptStub += "	var item = document.getElementById(anId);" + slScriptStub;
            // Only one item is highlighted at a time; the previous one's background is cleared
            // first.
            slScriptStub += "	if ( item && prevItem != item ) {" + slScriptStub;
            slScriptStub += "		if ( prevItem )" + slScriptStub;
            slScriptStub += "			prevItem.style.backgroundColor = '';" + slScriptStub;
            slScriptStub += "		item.style.backgroundColor = 'yellow';" + slScriptStub;
            slScriptStub += "		prevItem = item;" + slScriptStub;
            slScriptStub += "	}" + slScriptStub;
            slScriptStub += "}" + slScriptStub;
            slScriptStub += "function SelectItem(item)" + slScriptStub;
            slScriptStub += "{" + slScriptStub;
            slScriptStub += "	if ( item && prevItem != item ) {" + slScriptStub;
            slScriptStub += "		HightlightItem(item.id);" + slScriptStub;
            // Selecting an item navigates to a URL carrying the bookmark id in the query parameter
            // TorlafenBookmark, so the hosting browser can learn which bookmark was chosen.
            slScriptStub += "		window.location.href = \"http://dummy.html?AlfaBookmark=\" + item.id;" + slScriptStub;
            slScriptStub += "	}" + slScriptStub;
            slScriptStub += "}" + slScriptStub;
            slScriptStub += "</script>" + slScriptStub;
            return slScriptStub;
        }

		public static void ValidateTemplate(AlfaModelSource aMS, string aFileName)
		{
			using (WordExporter we = new WordExporter(aMS))
			{
				we.OpenDocument(aFileName);
				ValidateTemplate(we);
			}
		}

        public static void ValidateTemplate(WordExporter exp)
        {
            try
            {
				// validate bookmarks
				AlfaStrArray bookmarks = exp.GetAllBooksmarks();
				BookmarksNavigator bmNavi = new BookmarksNavigator(exp.document);
				for (int i = 0; i < bookmarks.Count; i++)
				{
					string bookmark = bookmarks[i];
					// Table of content bookmarks must be skipped.
					if (bookmark.StartsWith(TOC_Tag, StringComparison.InvariantCultureIgnoreCase))
						continue;

					TextRangeRenderer.ValidateBookmark(bmNavi, bookmark);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}


			// The section check runs after the bookmark checks, so a document with no sections
			// fails it only if the bookmark checks pass.
			if (exp.document.Sections.Count == 0)
				throw new AlfaCoreException(Tr.Translate("The provided document is incorrectly formatted. A section was not found."));
        }

		public void AddFooter(FooterInfo aFooterInfo)
		{
			footerInfo = aFooterInfo;
		}

        public object CurrentDocument
        {
            get { return document; }
        }

        public float ParagraphSpacing
        {
            set { parSpacing = value; }
        }

        public Font DefaultFont
        {
            set { defaultFont = value; }
        }

        private string PageSize
        {
            set
            {
                SizeF standardSize = SizeF.Empty;
                switch (value)
                {
                    case "A4":
                        standardSize = Syncfusion.DocIO.DLS.PageSize.A4;
                        break;
                    case "A3":
                        standardSize = Syncfusion.DocIO.DLS.PageSize.A3;
                        break;
                    case "Letter":
                        standardSize = Syncfusion.DocIO.DLS.PageSize.Letter;
                        break;
                    case "Legal":
                        standardSize = Syncfusion.DocIO.DLS.PageSize.Legal;
                        break;
                }
                if (!standardSize.IsEmpty)
                    pageSize = standardSize;
            }
        }

        /// <summary>
        /// This methos generetaes a 100% formatted html doc.
        /// </summary>
        /// <param name="aPath">Destination folder of the generated files.</param>
        /// <returns>Returns the file name (whole path included) of the html generated doc.</returns>
        public string SaveFormattedHtml(string aPath)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamReader sr = new StreamReader(ms))
                {
                    StringBuilder sb;
                    string sLine;

                    // Bookmarks are rewritten on a clone, so this exporter's document is left
                    // untouched by the HTML markup.
                    using (WordExporter docClone = (WordExporter)Clone())
                    {
						AlfaStrArray bookmarks = docClone.GetAllBooksmarks();
						BookmarksNavigator bmNavi = new BookmarksNavigator(docClone.document);
						for (int i = 0; i < bookmarks.Count; i++)
						{
					        string bookmark = bookmarks[i];

							// Table of content bookmarks must be skipped.
							if (bookmark.StartsWith(TOC_Tag, StringComparison.InvariantCultureIgnoreCase))
								continue;

							string htmlText = docClone.GetFormattedBookmarkForHtml(bookmark, bmNavi);
							docClone.SetBookmarkTextValue(bookmark, htmlText, true);
						}

                        docClone.Save(ms, WordFormatType.Html);
                    }

                    ms.Position = 0;
                    // Capacity is the HTML byte count plus the script, which is a close upper
                    // bound for one extra insertion.
                    sb = new StringBuilder((int)ms.Length + htmlHeaderScript.Length);
                    while ((sLine = sr.ReadLine()) != null)
                    {
                        // turn the bookmark markers into anchors that call SelectItem()
                        sLine = sLine.Replace(HtmlBKMSTO, "<a id=\"").Replace(HtmlBKMSTC, "\" onclick=\"SelectItem(this)\">").Replace(HtmlBKMEND, "</a>");
                        int startPos = 0;
                        int tagPos = sLine.IndexOf("href=\"#_Toc", startPos);
                        // Table-of-contents links (href="#_Toc...") are cut out up to their
                        // closing quote, so those entries no longer jump within the page.
                        while (tagPos != -1)
                        {
                            startPos = sLine.IndexOf("\"", tagPos + "href=\"#_Toc".Length, StringComparison.InvariantCultureIgnoreCase);
                            sLine = sLine.Remove(tagPos, (startPos - tagPos) + 1);
                            tagPos = sLine.IndexOf("href=\"#_Toc", tagPos, StringComparison.InvariantCultureIgnoreCase);
                        }
                        // The script goes just before </head>, once for each line containing that
                        // tag.
                        int insertPos = sLine.IndexOf("</head>", StringComparison.InvariantCultureIgnoreCase);
                        if (insertPos != -1)
                            sLine = sLine.Insert(insertPos, htmlHeaderScript);
                        sb.AppendLine(sLine);
                    }
                    // Each call writes a new file, named with a new GUID, in the given folder, and
                    // returns the full path.
                    string file = string.Format(@"{0}\{1}.html", aPath, AlfaGuid.New());
                    File.WriteAllText(file, sb.ToString());
                    return file;
                }
            }
        }

        public string GetFormattedBookmarkForHtml(string aBmName, BookmarksNavigator bmNavi)
        {

            string theText = string.Empty;

            bmNavi.MoveToBookmark(aBmName);
            TextBodyPart tbp = bmNavi.GetBookmarkContent();
            // Only the last paragraph in the bookmark supplies text. From it, the first child's
            // text is used when that child is a text range; if the paragraph has no children, its
            // whole text is used.
            for (int i = 0; i < tbp.BodyItems.Count; i++)
            {
                Entity ent = tbp.BodyItems[i];
                if (ent is WParagraph)
                {
                    WParagraph wp = (WParagraph)ent;
                    if (wp.ChildEntities.Count > 0)
                    {
                        Entity tRange = wp.ChildEntities[0];
                        if (tRange is WTextRange)
                            theText = (tRange as WTextRange).Text;
                    }
                    else
                        theText = wp.Text;
                }
            }
            return HtmlBKMSTO + aBmName + HtmlBKMSTC + theText + HtmlBKMEND;
        }

        /// <summary>
        /// Opens an existing document
        /// </summary>
        /// <param name="filePath">Path of the file to be opened.</param>
        public void OpenDocument(string filePath, WordFormatType formatType)
        {
            FormatType fmt = TypeConverter.GetWordFormatType(formatType);
            document = new WordDocument();
            document.Open(filePath, fmt);
            // After opening, work continues in the last section.
            section = (WSection)document.Sections.LastItem;
        }

        /// <summary>
        /// Opens an existing document. The file type is inferred by the file extension.
        /// </summary>
        /// <param name="filePath"></param>
        public void OpenDocument(string filePath)
        {
            document = new WordDocument();
            document.Open(filePath);
            section = (WSection)document.Sections.LastItem;
        }

        /// <summary>
        /// Opens an existing document from a stream
        /// </summary>
        /// <param name="docStream">Stream containing a document</param>
        public void OpenDocument(Stream docStream, WordFormatType formatType)
        {
            FormatType fmt = TypeConverter.GetWordFormatType(formatType);
            document = new WordDocument(docStream, fmt);
            section = (WSection)document.Sections.LastItem;
        }

        /// <summary>
        /// Removes all custom properties of a CompoundFile.
        /// </summary>
        public void ClearAllCustomProperties()
        {
            // Removal goes from the last property down so the remaining indices stay valid.
            for (int i = document.CustomDocumentProperties.Count - 1; i >= 0; i--)
            {
                document.CustomDocumentProperties.Remove(document.CustomDocumentProperties[i].Name);
            }
        }

        /// <summary>
        /// Adds a new property to the document.
        /// </summary>
        /// <param name="name">Property's name</param>
        /// <param name="value">Property's value</param>
        public void AddCustomProperty(string name, object value)
        {
            document.CustomDocumentProperties.Add(name, value);
        }

        /// <summary>
        /// Replaces the contents within a bookmark with a text.
        /// </summary>
        /// <param name="bookmark">Bookmark name</param>
        /// <param name="value">Text</param>
        public void SetBookmarkTextValue(string bookmark, string value)
        {
            SetBookmarkTextValue(bookmark, value, false);
        }

        /// <summary>
        /// Replaces the contents within a bookmark with a text.
        /// </summary>
        /// <param name="bookmark">Bookmark name</param>
        /// <param name="value">Text</param>
        /// <param name="bDeleteBookmarkMarks">Weather the bookmark start-end marks are deleted or kept.</param>
        public void SetBookmarkTextValue(string bookmark, string value, bool bDeleteBookmarkMarks)
        {
            BookmarksNavigator bmNavi = new BookmarksNavigator(document);

            bmNavi.MoveToBookmark(bookmark);
            // The paragraph style is read before the content is replaced and re-applied
            // afterwards, so the replacement keeps the template's paragraph style.
            WParagraph bookmarkParent = ((ParagraphItem)bmNavi.CurrentBookmark.BookmarkStart).OwnerParagraph;
            IStyle parStyle = bookmarkParent.GetStyle();
            bmNavi.ReplaceBookmarkContent(value, true);
            bookmarkParent.ApplyStyle(parStyle.Name);

            if (bDeleteBookmarkMarks)
            {
                // The start mark is read again after the replacement, since the content change can
                // change its owner paragraph.
                bookmarkParent = ((ParagraphItem)bmNavi.CurrentBookmark.BookmarkStart).OwnerParagraph;
                // Marks are removed backwards so indices stay valid during removal. Only this
                // bookmark's start and end are removed.
                for (int j = bookmarkParent.ChildEntities.Count - 1; j >= 0; j--)
                {
                    Entity ent = bookmarkParent.ChildEntities[j];
                    if (ent.EntityType == EntityType.BookmarkStart && ((BookmarkStart)ent).Name == bookmark ||
                        ent.EntityType == EntityType.BookmarkEnd && ((BookmarkEnd)ent).Name == bookmark)
                    {
                        bookmarkParent.ChildEntities.Remove(ent);
                    }
                }
            }
        }

        /// <summary>
        /// Modifies an existing property of the document. If the property does not exist, an exception is thrown.
        /// </summary>
        /// <param name="propName">Property's name</param>
        /// <param name="value">Property's value</param>
        public void SetCustomPropertyValue(string propName, object value)
        {
            document.CustomDocumentProperties[propName].Value = value;
        }

        /// <summary>
        /// Sets the protection type for the current document.
        /// </summary>
        /// <param name="type">Desired protection type</param>
        /// <remarks>
        /// When new documents are created with this exporter, they are unprotected by default.
        /// You must call the SetDocumentProtection method in order to protect such documents.
        /// </remarks>
        public void SetDocumentProtection(ProtectionType type)
        {
            Syncfusion.DocIO.ProtectionType wordType = TypeConverter.GetWordProtectionType(type);
            this.document.ProtectionType = wordType;
        }

        /// <summary>
        /// Replaces the bookmarked text with the provided text.
        /// </summary>
        /// <param name="bookmark">Bookmark whose attributed text is to be replaced</param>
        /// <param name="text">Text that will replace the bookmarked text</param>
        public void ReplaceBookmarkWithText(string bookmark, string text)
        {
            BookmarksNavigator bmNavi = new BookmarksNavigator(this.document);
            bmNavi.MoveToBookmark(bookmark);

            bmNavi.ReplaceBookmarkContent(text, true);
        }

        private WFormField GetFormField(string bookmark, EntityType entType)
        {
            return GetFormField(bookmark, entType, false);
        }

        private WFormField GetFormField(string bookmark, EntityType entType, bool bAnyFormField)
        {
            WFormField fField = null;

            BookmarksNavigator bmNavi = new BookmarksNavigator(document);
            bmNavi.MoveToBookmark(bookmark);
            // With no matching bookmark, null is returned.
            if (bmNavi.CurrentBookmark != null)
            {
                TextBodyPart tbp = bmNavi.GetBookmarkContent();

                for (int i = 0; i < tbp.BodyItems.Count; i++)
                {
                    WParagraph wp = (WParagraph)tbp.BodyItems[i];
                    for (int j = 0; j < wp.Items.Count; j++)
                    {
                        ParagraphItem pItem = wp.Items[j];
                        if (!bAnyFormField)
                        {
                            if (pItem.EntityType != entType)
                                continue;

                            if (entType == EntityType.TextFormField)
                                fField = (WTextFormField)pItem;
                            else if (entType == EntityType.DropDownFormField)
                                fField = (WDropDownFormField)pItem;
                            else if (entType == EntityType.CheckBox)
                                fField = (WCheckBox)pItem;
                            // The first field of the requested type in each paragraph is kept, and
                            // a later paragraph's match replaces it. With bAnyFormField, the last
                            // item seen is returned.
                            break;
                        }
                        else
                            fField = (WFormField)pItem;
                    }
                }
            }

            return fField;
        }

        /// <summary>
        /// Returns or sets the Margins object of the current document.
        /// </summary>
        public PageMargins PageMargins
        {
            get { return TypeConverter.GetPageMargins(section.PageSetup.Margins); }
            set
            {
                if (value != null)
                {
                    MarginsF margins = TypeConverter.GetWordMargins(value);
                    // New margins apply to every section, while the getter reads only the current
                    // section.
                    for (int i = 0; i < document.Sections.Count; i++)
                    {
                        document.Sections[i].PageSetup.Margins = margins;
                    }
                }
            }
        }

        /// <summary>
        /// Renders a table on the last created section.
        /// </summary>
        /// <param name="ds">DataSet to be rendered into a table</param>
        public void InsertTable(AlfaDataSet ds, string bookmark)
        {
            InsertTable(ds, bookmark, true);
        }

        /// <summary>
        /// Renders a table on the last created section.
        /// </summary>
        /// <param name="ds">DataSet to be rendered into a table</param>
        /// <param name="bookmark">Name of the bookmark in with to insert the rendered table</param>
        /// <param name="bDeleteBookmarkContent">Weather the contents on the bookmark are to be erased or not</param>
        public void InsertTable(AlfaDataSet ds, string bookmark, bool bDeleteBookmarkContent)
        {
            InsertTable(ds, bookmark, false, bDeleteBookmarkContent);
        }

        /// <summary>
        /// Renders a table on the last created section.
        /// </summary>
        /// <param name="ds">DataSet to be rendered into a table</param>
        /// <param name="bookmark">Name of the bookmark in with to insert the rendered table</param>
        /// <param name="bDiscardFormat">True if the formatting inside the bookmark is to be used in the new table.</param>
        /// <param name="bDeleteBookmarkContent">Weather the contents on the bookmark are to be erased or not</param>
        public void InsertTable(AlfaDataSet ds, string bookmark, bool bDiscardFormat, bool bDeleteBookmarkContent)
        {
            InsertTable(ds, bookmark, bDiscardFormat, true, bDeleteBookmarkContent);
        }

        /// <summary>
        /// Renders a table on the last created section.
        /// </summary>
        /// <param name="ds">DataSet to be rendered into a table</param>
        /// <param name="bookmark">Name of the bookmark in with to insert the rendered table</param>
        /// <param name="bDiscardFormat">True if the entire formatting is to be discarded.</param>
        /// <param name="bIncludeHeader">True if the dataset's header is to be rendered in the new table</param>
        /// <param name="bDeleteBookmarkContent">Weather the contents on the bookmark are to be erased or not</param>
        public void InsertTable(AlfaDataSet ds, string bookmark, bool bDiscardFormat, bool bIncludeHeader, bool bDeleteBookmarkContent)
        {
            InsertTable(ds, bookmark, bDiscardFormat, bIncludeHeader, null, bDeleteBookmarkContent);
        }

        /// <param name="ds">DataSet to be rendered into a table</param>
        /// <param name="bookmark">Name of the bookmark in with to insert the rendered table</param>
        /// <param name="bDiscardFormat">True if the entire formatting is to be discarded.</param>
        /// <param name="bIncludeHeader">True if the dataset's header is to be rendered in the new table</param>
        /// <param name="metaInfo">Table information to be applied when rendering the table</param>
        /// <param name="bDeleteBookmarkContent">Weather the contents on the bookmark are to be erased or not</param>
        public void InsertTable(AlfaDataSet ds, string bookmark, bool bDiscardFormat, bool bIncludeHeader, TableMetaInfo metaInfo, bool bDeleteBookmarkContent)
        {
            DataSetTableRenderer dsR = new DataSetTableRenderer(ms, document, defaultFont, parSpacing);
            dsR.DiscardFormat = bDiscardFormat;
            dsR.IncludeHeaders = bIncludeHeader;
            dsR.MetaInfo = metaInfo;
            dsR.Render(ds, bookmark, bDeleteBookmarkContent);
            dsR.Dispose();
        }

        /// <summary>
        /// Renders a layout-table on the last created section.
        /// </summary>
        /// <param name="aTableLayout">The LayouTableInfo based object that describes a table</param>
        public void AppendTable(LayoutTableInfo aTableLayout)
        {
            LayoutTableRenderer ltr = new LayoutTableRenderer(ms, document, defaultFont, parSpacing);
            ltr.Render(aTableLayout);
            ltr.Dispose();
            // Table rendering may add sections, so the current section is re-read afterwards.
            section = (IWSection)document.Sections.LastItem;
        }

        /// <summary>
        /// Renders a table on the last created section.
        /// </summary>
        /// <param name="ds">DataSet to be rendered into a table</param>
        public void AppendTable(AlfaDataSet ds)
        {
            AppendTable(ds, false);
        }

        /// <summary>
        /// Renders a table on the last created section.
        /// </summary>
        /// <param name="ds">DataSet to be rendered into a table</param>
        /// <param name="bDiscardFormat">True if the entire formatting is to be discarded.</param>
        public void AppendTable(AlfaDataSet ds, bool bDiscardFormat)
        {
            AppendTable(ds, bDiscardFormat, true);
        }

        /// <summary>
        /// Renders a table on the last created section.
        /// </summary>
        /// <param name="ds">DataSet to be rendered into a table</param>
        /// <param name="bDiscardFormat">True if the entire formatting is to be discarded.</param>
        /// <param name="bIncludeHeader">True if the dataset's header is to be rendered in the table</param>
        public void AppendTable(AlfaDataSet ds, bool bDiscardFormat, bool bIncludeHeader)
        {
            AppendTable(ds, bDiscardFormat, bIncludeHeader, null);
        }

        /// <summary>
        /// Renders a table on the last created section.
        /// </summary>
        /// <param name="ds">DataSet to be rendered into a table</param>
        /// <param name="bDiscardFormat">True if the entire formatting is to be discarded.</param>
        /// <param name="bIncludeHeader">True if the dataset's header is to be rendered in the table</param>
        /// <param name="metaInfo">Table information to be applied when rendering the table</param>
        public void AppendTable(AlfaDataSet ds, bool bDiscardFormat, bool bIncludeHeader, TableMetaInfo metaInfo)
        {
            DataSetTableRenderer dsR = new DataSetTableRenderer(ms, document, defaultFont, parSpacing);
            dsR.DiscardFormat = bDiscardFormat;
            dsR.IncludeHeaders = bIncludeHeader;
            dsR.MetaInfo = metaInfo;
            dsR.Render(ds);
            dsR.Dispose();
            section = (IWSection)document.Sections.LastItem;
        }

        /// <summary>
        /// Adds a typical footer to each section of the document
        /// </summary>
        /// <param name="footerText">Text inluded in the footer</param>
        /// <param name="bAddPageNumber">Weather to add the page number at the end of the footer text.</param>
        public void AddFooter(string footerText, bool bAddPageNumber)
        {
            WParagraph wp = new WParagraph(this.document);
            wp.AppendText(footerText);
            if (bAddPageNumber)
            {
                // Three tabs separate the footer text from the page number.
                wp.AppendText("\t\t\tPage ");
                wp.AppendField("Page", FieldType.FieldPage);
            }

            for (int j = 0; j < document.Sections.Count; j++)
                ((WTextBody)document.Sections[j].HeadersFooters.Footer).Paragraphs.Add(wp);
        }

        /// <summary>
        /// Appends the content of the specified document to the present one.
        /// </summary>
        /// <param name="aFilePath">The file whose content is to be appended to the present document.</param>
        /// <param name="bAppendPageBreak">Weather to add the content on the last section or to add a new sections and then append the content </param>
        public void AppendDocument(string aFilePath, bool bAppendPageBreak)
        {
            WordDocument wdToAppend = new WordDocument();
            wdToAppend.Open(aFilePath);
            AppendDocument(wdToAppend, bAppendPageBreak, false);
        }

        /// <summary>
        /// Appends the content of the specified document to the present one.
        /// </summary>
        /// <param name="b">Word Exporter whose content is to be appended to the present document.</param>
        /// <param name="bSeparatePage">Weather to add the content on the last section or to add a new sections and then append the content </param>
        public void AppendDocument(IWordExporter b, bool bSeparatePage, bool bIgnoreLastSectionFormatting)
        {
            AppendDocument(b as WordExporter, bSeparatePage, bIgnoreLastSectionFormatting);
        }

        /// <summary>
        /// Appends the content of the specified document to the present one.
        /// </summary>
        /// <param name="aWordExporter">Word Exporter whose content is to be appended to the present document.</param>
        /// <param name="bAppendPageBreak">Weather to add the content on the last section or to add a new sections and then append the content </param>
        public void AppendDocument(WordExporter aWordExporter, bool bAppendPageBreak, bool bIgnoreLastSectionFormatting)
        {
            AppendDocument(aWordExporter.document, bAppendPageBreak, bIgnoreLastSectionFormatting);
        }

        private void AppendDocument(WordDocument aDoc, bool bAppendPageBreak, bool bIgnoreLastSectionFormatting)
        {
            section = (WSection)document.Sections.LastItem;
            bool bDocHasHeaderFooter = HasHeaderFooter(aDoc);
            // A document with any header or footer is always appended in new sections, so those
            // headers and footers are kept.
            bAppendPageBreak |= bDocHasHeaderFooter;
            if (bAppendPageBreak)
                section.BreakCode = SectionBreakCode.NewPage;
            else
                section.BreakCode = SectionBreakCode.NoBreak;

            if (bAppendPageBreak)
            {
                for (int i = 0; i < aDoc.Sections.Count; i++)
                {
                    WSection wSectionToAdd = aDoc.Sections[i];
                    // Unlinking the first added section's headers and footers keeps it from
                    // inheriting the last section's header and footer.
                    if (bIgnoreLastSectionFormatting && i == 0)
                        wSectionToAdd.HeadersFooters.LinkToPrevious = false;
                    // The first section of the inserted document has the caracteristics of its own
                    document.Sections.Add(wSectionToAdd.Clone());
                }
            }
            else
            {
                // Contents must be translated and transfered into the last section
                AddDocumentContentToSection(section, aDoc);

                // if the incoming document has more than one section (this is the case for incoming docs with a section-break)
                // the characteristics of the non-coallisced sections must be preserved. So the section break type is saved separatedly
                // and re-applied once the document has been appended.
                if (aDoc.Sections.Count > 1)
                {
                    // The last section takes the first incoming section's break type, so the break
                    // before the second incoming section matches the source.
                    document.LastSection.BreakCode = aDoc.Sections[0].BreakCode;
                    for (int i = 1; i < aDoc.Sections.Count; i++)
                    {
                        IWSection aSectionToAdd = aDoc.Sections[i];
                        document.Sections.Add(aSectionToAdd.Clone());
                    }
                }
            }

            section = (WSection)document.Sections.LastItem;
            // Later appends continue in the last paragraph of the appended content.
            currentParagraph = section.Paragraphs[section.Paragraphs.Count - 1];
        }

        private bool HasHeaderFooter(WordDocument aDoc)
        {
            bool bDocHasHeaderFooter = false;
            foreach (WSection ws in aDoc.Sections)
            {
                if (((WTextBody)ws.HeadersFooters.Header).ChildEntities.Count > 0)
                {
                    bDocHasHeaderFooter = true;
                    break;
                }
                if (((WTextBody)ws.HeadersFooters.Footer).ChildEntities.Count > 0)
                {
                    bDocHasHeaderFooter = true;
                    break;
                }
            }
            return bDocHasHeaderFooter;
        }

        /// <summary>
        /// Inserts the content of another document within the current one in a specified file.
        /// </summary>
        /// <remarks>Insertion of document's content starts on a new paragraph so if it is neccessary it must be handled.</remarks>
        /// <param name="wordExporterToInsert">Content to be inserted into the document</param>
        /// <param name="bookmark">The name of the bookmark in which content of the second document is inserted</param>
        public void InsertDocumentContent(WordExporter wordExporterToInsert, string bookmark)
        {
            if (wordExporterToInsert.CurrentDocument != null)
            {
                InsertDocumentContent((WordDocument)wordExporterToInsert.CurrentDocument, bookmark);
            }
        }

        /// <summary>
        /// Inserts the content of another document within the current one in a specified bookmark.
        /// </summary>
        /// <remarks>Insertion of document's content starts on a new paragraph so if it is neccessary it must be handled.</remarks>
        /// <param name="filePath">Path of the file whose content is to be inserted into the document</param>
        /// <param name="bookmark">The name of the bookmark in which content of the second document is inserted</param>
        public void InsertDocumentContent(string filePath, string bookmark)
        {
            WordDocument wdToInsert = new WordDocument();
            wdToInsert.Open(filePath);

            InsertDocumentContent(wdToInsert, bookmark);
        }

        public void InsertDocumentContent(object docToInsert, string bookmark)
        {
            WordDocument wdToInsert = (WordDocument)docToInsert;
            TextBodyPart tbpPart = new TextBodyPart(document);
            AddDocumentContentToSection(tbpPart, wdToInsert);

            BookmarksNavigator bmNavi = new BookmarksNavigator(document);
            bmNavi.MoveToBookmark(bookmark);
            bmNavi.ReplaceBookmarkContent(tbpPart);
        }

        /// <summary>
        /// Adds the content of a section of a document into the content of the present document's specified section.
        /// </summary>
        /// <param name="aTargetSection">Section into which contents are added</param>
        /// <param name="docToAdd">Document with the content to be added to the section</param>
        private void AddDocumentContentToSection(IWSection aTargetSection, WordDocument docToAdd)
        {
            for (int i = 0; i < docToAdd.ChildEntities.Count; i++)
            {
                Entity ent = docToAdd.ChildEntities[i];
                if (ent is WSection)
                {
                    WSection docSection = (WSection)ent;
                    for (int j = 0; j < docSection.ChildEntities.Count; j++)
					{
						Entity entSection = docSection.ChildEntities[j];
						if (entSection is WTextBody)
						{
							WTextBody tb = (WTextBody)entSection;
							for (int k = 0; k < tb.ChildEntities.Count; k++)
							{
								Entity tbEnt = tb.ChildEntities[k];
								aTargetSection.Body.ChildEntities.Add(tbEnt.Clone());
							}
						}
						else
							aTargetSection.Body.ChildEntities.Add(entSection.Clone());
					}
                    // Only the first section of the incoming document is copied.
                    return;
                }
            }
        }

        /// <summary>
        /// Adds the content of a section of a document into the content of the present document's specified section.
        /// </summary>
        /// <param name="aTargetTexBodyPart">Body part into which contents are added</param>
        /// <param name="docToAdd">Document with the content to be added to the section</param>
        private void AddDocumentContentToSection(TextBodyPart aTargetTexBodyPart, WordDocument docToAdd)
        {
            for (int i = 0; i < docToAdd.ChildEntities.Count; i++)
            {
                Entity ent = docToAdd.ChildEntities[i];
                if (ent is WSection)
                {
                    WSection docSection = (WSection)ent;
                    for (int j = 0; j < docSection.ChildEntities.Count; j++)
                    {
                        Entity entSection = docSection.ChildEntities[j];
                        if (entSection is WTextBody)
                        {
                            WTextBody tb = (WTextBody)entSection;
                            for (int k = 0; k < tb.ChildEntities.Count; k++)
                            {
                                Entity tbEnt = tb.ChildEntities[k];
                                aTargetTexBodyPart.BodyItems.Add(tbEnt.Clone());
                            }
                        }
                        else
                            aTargetTexBodyPart.BodyItems.Add(entSection.Clone());
                    }
                }
            }
        }

        /// <summary>
        /// Saves the document to a file. The save format is specified within the document or file's name extension
        /// </summary>
        /// <param name="aFileName">The file name into which this document is to be saved.</param>
        public void Save(string aFileName)
        {
            Save(aFileName, WordFormatType.Docx);
        }

        /// <summary>
        /// Saves the document to a file with the specified file type
        /// </summary>
        /// <param name="aFileName">The file name into which this document is to be saved.</param>
        /// <param name="aFileType">Type of the file into which this document is to be saved.</param>
        public void Save(string aFileName, WordFormatType aFileType)
        {
            // Footer text and the table of contents are applied at save time. Saving twice adds
            // the footer paragraph twice.
            ApplyFooterToDocument();
            UpdateTableOfContents(document);
            FormatType fmtType = TypeConverter.GetWordFormatType(aFileType);
            document.Save(aFileName, fmtType);
        }

        public static void ConvertDocToPdf(string aSourceDocFileName, string aTargetPdfFileName)
        {
            using (DocToPDFConverter converter = new DocToPDFConverter())
            {
                PdfDocument pdfDocument = converter.ConvertToPDF(aSourceDocFileName);

                pdfDocument.Save(aTargetPdfFileName);
            }
        }

        public void SaveDocAsPdf(string aTargetPdfFileName)
        {
            ApplyFooterToDocument();
            UpdateTableOfContents(document);

            using (DocToPDFConverter converter = new DocToPDFConverter())
            {
                PdfDocument pdfDocument = converter.ConvertToPDF(document);
                pdfDocument.Save(aTargetPdfFileName);
                pdfDocument.Close(true);
            }
        }
        
        /// <summary>
        /// Saves the document to a file with the specified file type
        /// </summary>
        /// <param name="aStream">A stream where to save the doc</param>
        /// <param name="aFileType">Type of the file into which this document is to be saved.</param>
        public void Save(Stream aStream, WordFormatType aFileType)
        {
            ApplyFooterToDocument();
            UpdateTableOfContents(document);
            FormatType fmtType = TypeConverter.GetWordFormatType(aFileType);
            document.Save(aStream, fmtType);
        }

        private static bool UpdateTableOfContents(WordDocument document)
        {
            bool bUpdated = true;
            // If the WordDocument doesn't have any Table of contents, the update method should 
            // retun without any exception. But if it has any table of content, then the method should
            // identify the type of table of content and update it. We need to ensure that there is no exception 
            // even in worst cases. 
            try
            {
                // Errors from updating the table of contents are swallowed, so a document whose
                // table cannot be updated still saves.
                document.UpdateTableOfContents();
            }
            catch
            {
                bUpdated = false;
            }
            return bUpdated;
        }

        /// <summary>
        /// Applies the Footer text (if any) to the document
        /// </summary>
        private void ApplyFooterToDocument()
        {
            if (footerInfo == null)
                return;
            // The footer paragraph goes into the first section only.
            WParagraph wp = (WParagraph)document.Sections[0].HeadersFooters.Footer.AddParagraph();
            wp.ParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Center;
            wp.AppendText(footerInfo.FooterText);
            wp.ParagraphFormat.AfterSpacing = 0;
            if (footerInfo.Font != null)
            {
                // The font is set on every text range just added; without a footer font, the
                // footer keeps the default text format.
                for (int j = 0; j < wp.Items.Count; j++)
                {
                    ParagraphItem pItem = wp.Items[j];
                    if (pItem.EntityType == EntityType.TextRange)
                    {
                        WTextRange textRange = (WTextRange)pItem;
                        textRange.CharacterFormat.FontName = footerInfo.Font.Name;
                        textRange.CharacterFormat.FontSize = footerInfo.Font.Size;
                    }
                }
            }
        }

        #region FormField
        #region CheckBox
        /// <summary>
        /// Appends a checkbox-form field with the specified name to the current section.
        /// </summary>
        /// <param name="aCheckBoxInfo">Descriptor for the checkbox form field.</param>
        public void AppendCheckBoxFormField(CheckBoxFormFieldInfo aCheckBoxInfo)
        {
            FormFieldRenderer ffR = new FormFieldRenderer(ms, document);
            IWParagraph aPar = GetCurrentParagraph();
            ffR.Render(aCheckBoxInfo, aPar);
        }

        /// <summary>
        /// Appends a checkbox-form field with the specified name to the current section.
        /// </summary>
        /// <param name="fieldName">Checkbox-form field's name.</param>
        /// <param name="bChecked">True indicates that the checkbox is checked, false that it is unchecked.</param>
        /// <param name="iBoxSize">Size of the checkbox field</param>
        [Obsolete("Use AppendCheckBoxFormField(CheckBoxFormFieldInfo checkBoxInfo) instead")]
        public void AppendCheckBoxFormField(string fieldName, bool bChecked, int iBoxSize)
        {
            CheckBoxFormFieldInfo cbfp = new CheckBoxFormFieldInfo(fieldName);
            cbfp.Checked = bChecked;
            cbfp.CheckBoxSize = iBoxSize;
            AppendCheckBoxFormField(cbfp);
        }

        /// <summary>
        /// Inserts a checkbox with a specified name in a specified bookmark mantaining the bookmark and its content.
        /// </summary>
        /// <param name="aCheckBoxInfo">Descriptor for the checkbox form field.</param>
        /// <param name="aBookmarkName">Name of the bookmark where the form field is inserted.</param>
        public void InsertCheckBoxFormField(CheckBoxFormFieldInfo aCheckBoxInfo, string aBookmarkName)
        {
            FormFieldRenderer ffR = new FormFieldRenderer(ms, document);
            ffR.Render(aCheckBoxInfo, aBookmarkName);
        }

        /// <summary>
        /// Inserts a checkbox with a specified name in a specified bookmark mantaining the bookmark and its content.
        /// </summary>
        /// <param name="aBookmarkName">Name of the bookmark where the form field is inserted.</param>
        /// <param name="aStatusBarText">Text to appear in the status bar when the form field is activated </param>
        /// <param name="bEnabled">True if the form field is enabled</param>
        /// <param name="bChecked">True if the form field is checked</param>
        [Obsolete("Use [b]InsertCheckBoxFormField(CheckBoxFormFieldInfo aCheckBoxInfo, string aBookmarkName)[/b] instead")]
        public void InsertCheckBoxFormField(string aBookmarkName, bool bChecked, bool bEnabled, string aStatusBarText)
        {
            CheckBoxFormFieldInfo cbfp = new CheckBoxFormFieldInfo(aBookmarkName);
            cbfp.Checked = bChecked;
            cbfp.Enabled = bEnabled;
            cbfp.StatusBarText = aStatusBarText;
            if (!string.IsNullOrEmpty(aStatusBarText))
                cbfp.StatusBarTextOperation = StatusBarTextOperation.Apply;

            InsertCheckBoxFormField(cbfp, aBookmarkName);
        }

        /// <summary>
        /// Gets the values of the checkbox form field indicated by the bookmark name.
        /// </summary>
        /// <param name="aBookmarkName">Name of the bookmark (containing the checkbox form field) whose values are to be retrieved.</param>
        /// <returns>An object containing all the user editable values of the checkbox form field.</returns>
        public CheckBoxFormFieldInfo GetCheckBoxFormFieldValues(string aBookmarkName)
        {
            return CheckBoxFormFieldInfo.FromObject(GetEntityByBookmarkName(aBookmarkName));
        }

        /// <summary>
        /// Gets the checkbox-form value with a specified name in a specified bookmark.
        /// </summary>
        /// <param name="bookmarkName">Name of the bookmark</param>
        /// <returns>True if the checkbox form field is checked, false if it is unchecked</returns>
        [Obsolete("Use GetCheckBoxFormFieldValues(string aBookmarkName) instead")]
        public bool GetCheckBoxFormFieldValue(string bookmarkName)
        {
            WCheckBox cb = (WCheckBox)GetFormField(bookmarkName, EntityType.CheckBox);
            return cb.Checked;
        }

        /// <summary>
        /// Modifies the values of a checkbox form field indicated by the bookmark name using the informatios herein provided.
        /// </summary>
        /// <param name="aBookmarkName">Name of the bookmark (containing the checkbox form field) whose values are to be updated.</param>
        /// <param name="aCheckBoxInfo">Descriptor for the checkbox form field.</param>
        public void SetCheckBoxFormFieldValues(CheckBoxFormFieldInfo aCheckBoxInfo, string aBookmarkName)
        {
            FormFieldRenderer ffR = new FormFieldRenderer(ms, document);
            ffR.SetNewValues(aCheckBoxInfo, aBookmarkName);
        }

        /// <summary>
        /// Sets the checkbox-form value with a specified name in a specified bookmark.
        /// </summary>
        /// <param name="bookmarkName">Name of the bookmark</param>
        /// <param name="bChecked">True for checked, false for not checked</param>
        /// <param name="bEnabled">True for enabled, false for disabled</param>
        /// <param name="statusBarText">Text to appear in the status bar</param>
        [Obsolete("Use SetCheckBoxFormFieldValue(CheckBoxFormFieldInfo aCheckBoxInfo, string aBookmarkName) instead")]
        public void SetCheckBoxFormFieldValue(string bookmarkName, bool bChecked, bool bEnabled, string statusBarText)
        {
            CheckBoxFormFieldInfo cbfp = new CheckBoxFormFieldInfo(bookmarkName);
            cbfp.Checked = bChecked;
            cbfp.Enabled = bEnabled;
            cbfp.StatusBarText = statusBarText;
            if (!string.IsNullOrEmpty(statusBarText))
                cbfp.StatusBarTextOperation = StatusBarTextOperation.Apply;

            SetCheckBoxFormFieldValues(cbfp, bookmarkName);
        }
        #endregion
        #region DropDownBox
        /// <summary>
        /// Appends a dropdown-form field with the specified name to the current section.
        /// </summary>
        /// <param name="aDropDownBoxInfo">Descriptor for the dropdown form field.</param>
        public void AppendDropDownFormField(DropDownBoxFormFieldInfo aDropDownBoxInfo)
        {
            IWParagraph aPar = GetCurrentParagraph();

            FormFieldRenderer ffR = new FormFieldRenderer(ms, document);
            ffR.Render(aDropDownBoxInfo, aPar);
        }

        /// <summary>
        /// Appends a dropdown-form field with the specified name to the current section.
        /// </summary>
        /// <param name="fieldName">The form fiels's name.</param>
        /// <param name="values">DataSet containing the form field's value range.</param>
        /// <param name="selectedValue">The option selected by default in the new form field.</param>
        [Obsolete("Use [b]AppendDropDownFormField(DropDownBoxFormFieldInfo aDropDownBoxInfo)[/b] instead")]
        public void AppendDropDownFormField(string fieldName, AlfaDataSet values, string selectedValue)
        {
            DropDownBoxFormFieldInfo ddbff = new DropDownBoxFormFieldInfo(fieldName);
            ddbff.SetValuesFromDataSet(values);
            ddbff.SelectedValue = selectedValue;
            AppendDropDownFormField(ddbff);
        }

        /// <summary>
        /// Appends a dropdown-form field with the specified name to the current section.
        /// </summary>
        /// <param name="fieldName">The form fiels's name.</param>
        /// <param name="values">TorlafenStringArray containing the form field's value range.</param>
        /// <param name="selectedValue">The option selected by default in the new form field.</param>
        [Obsolete("Use [b]AppendDropDownFormField(DropDownBoxFormFieldInfo aDropDownBoxInfo)[/b] instead")]
        public void AppendDropDownFormField(string fieldName, AlfaStrArray values, string selectedValue)
        {
            DropDownBoxFormFieldInfo ddbff = new DropDownBoxFormFieldInfo(fieldName);
            ddbff.Values = values;
            ddbff.SelectedValue = selectedValue;
            AppendDropDownFormField(ddbff);
        }

        /// <summary>
        /// Inserts a dropdown form field with a specified name in a specified bookmark mantaining the bookmark and its content.
        /// </summary>
        /// <param name="aDropDownInfo">Descriptor for the dropdown form field.</param>
        /// <param name="aBookmarkName">Name of the bookmark where the form field is inserted.</param>
        public void InsertDropDownFormField(DropDownBoxFormFieldInfo aDropDownInfo, string aBookmarkName)
        {
            FormFieldRenderer ffR = new FormFieldRenderer(ms, document);
            ffR.Render(aDropDownInfo, aBookmarkName);
        }

        /// <summary>
        /// Inserts a dropdown form field with a specified name in a specified bookmark mantaining the bookmark and its content.
        /// </summary>
        /// <param name="bookmarkName">Name of the bookmark where the form field is inserted.</param>
        /// <param name="values">TorlafenStringArray containing the avaiable form field's options</param>
        /// <param name="selectedValue">The option that will appear selected by default</param>
        /// <param name="bEnabled">True if the form field is enabled</param>
        /// <param name="statusBarText">Text to appear in the status bar when the form field is activated </param>
        [Obsolete("Use [b]InsertDropDownFormField(DropDownBoxFormFieldInfo aDropDownInfo, string aBookmarkName)[/b] instead")]
        public void InsertDropDownFormField(string bookmarkName, AlfaStrArray values, string selectedValue, bool bEnabled, string statusBarText)
        {
            DropDownBoxFormFieldInfo ddbfpInfo = new DropDownBoxFormFieldInfo(bookmarkName);
            ddbfpInfo.Enabled = bEnabled;
            ddbfpInfo.SelectedValue = selectedValue;
            ddbfpInfo.StatusBarText = statusBarText;
            ddbfpInfo.Values = values;
            if (!string.IsNullOrEmpty(statusBarText))
                ddbfpInfo.StatusBarTextOperation = StatusBarTextOperation.Apply;

            FormFieldRenderer ffR = new FormFieldRenderer(ms, document);
            ffR.Render(ddbfpInfo, bookmarkName);
        }

        /// <summary>
        /// Gets the current selected option of a dropdown-form field.
        /// </summary>
        /// <param name="aBookmarkName">Name of the bookmark.</param>
        /// <returns>Current selected option</returns>
        public DropDownBoxFormFieldInfo GetDropDownFormFieldValues(string aBookmarkName)
        {
            return DropDownBoxFormFieldInfo.FromObject(GetEntityByBookmarkName(aBookmarkName));
        }

        /// <summary>
        /// Gets the current selected option of a dropdown-form field.
        /// </summary>
        /// <param name="bookmarkName">Name of the bookmark</param>
        /// <returns>Current selected option</returns>
        [Obsolete("Use GetDropDownFormFieldValues(string aBookmarkName) instead")]
        public string GetDropDownFormFieldValue(string bookmarkName)
        {
            WDropDownFormField ddff = (WDropDownFormField)GetFormField(bookmarkName, EntityType.DropDownFormField);

            return ddff.FieldValue;
        }

        /// <summary>
        /// Modifies the values of a dropdown form field indicated by the bookmark name using the informatios herein provided.
        /// </summary>
        /// <param name="aBookmarkName">Name of the bookmark (containing the form field) whose values are to be updated.</param>
        /// <param name="aDropDownInfo">Descriptor for the dropdown form field.</param>
        public void SetDropDownFormFieldValues(DropDownBoxFormFieldInfo aDropDownInfo, string aBookmarkName)
        {
            FormFieldRenderer ffR = new FormFieldRenderer(ms, document);
            ffR.SetNewValues(aDropDownInfo, aBookmarkName);
        }

        /// <summary>
        /// Sets the current selected option of a dropdown-form field in the specified bookmark.
        /// </summary>
        /// <param name="bookmarkName">Name of the bookmark</param>
        /// <param name="values">The new list of options to be shown by the dropdown-form field.</param>
        /// <param name="selectedValue">The option that will appear selected by default</param>
        /// <param name="bEnabled">True if the form field is enabled</param>
        /// <param name="statusBarText">Text to appear in the status bar when the form field is activated </param>
        [Obsolete("Use SetDropDownFormFieldValues(DropDownBoxFormFieldInfo aDropDownInfo, string aBookmarkName)")]
        public void SetDropDownFormFieldValue(string bookmarkName, AlfaStrArray values, string selectedValue, bool bEnabled, string statusBarText)
        {
            DropDownBoxFormFieldInfo ddbfpInfo = new DropDownBoxFormFieldInfo(bookmarkName);
            ddbfpInfo.Enabled = bEnabled;
            ddbfpInfo.SelectedValue = selectedValue;
            ddbfpInfo.StatusBarText = statusBarText;
            if (!string.IsNullOrEmpty(statusBarText))
                ddbfpInfo.StatusBarTextOperation = StatusBarTextOperation.Apply;
            ddbfpInfo.Values = values;

            SetDropDownFormFieldValues(ddbfpInfo, bookmarkName);
        }
        #endregion
        #region TextBox
        /// <summary>
        /// Appends a TextBox-form field with the specified name to the current section.
        /// </summary>
        /// <param name="aTextBoxInfo">Descriptor for the TextBox form field.</param>
        public void AppendTextBoxFormField(TextBoxFormFieldInfo aTextBoxInfo)
        {
            IWParagraph aPar = GetCurrentParagraph();

            FormFieldRenderer ffR = new FormFieldRenderer(ms, document);
            ffR.Render(aTextBoxInfo, aPar);
        }

        /// <summary>
        /// Appends a TextBox-form field with the specified name to the current section.
        /// </summary>
        /// <param name="fieldName">The form fiels's name</param>
        /// <param name="fieldText">Text that will appear in the field by default</param>
        [Obsolete("Use [b]AppendTextBoxFormField(TextBoxFormFieldInfo aTextBoxInfo)[/b] instead")]
        public void AppendTextBoxFormField(string fieldName, string fieldText)
        {
            AppendTextBoxFormField(fieldName, fieldText, TextFormFieldType.RegularText);
        }

        /// <summary>
        /// Appends a TextBox-form field with the specified name to the current section.
        /// </summary>
        /// <param name="fieldName">The form fiels's name</param>
        /// <param name="fieldText">Text that will appear in the field by default</param>
        /// <param name="formFieldType">Type of TextBox form field. Text, Integer, Date, etc.</param>
        [Obsolete("Use [b]AppendTextBoxFormField(TextBoxFormFieldInfo aTextBoxInfo)[/b] instead")]
        public void AppendTextBoxFormField(string fieldName, string fieldText, TextFormFieldType formFieldType)
        {
            TextBoxFormFieldInfo tbfIfo = new TextBoxFormFieldInfo(fieldName);
            tbfIfo.Text = fieldText;
            tbfIfo.TextFormFieldType = formFieldType;
            AppendTextBoxFormField(tbfIfo);
        }

        /// <summary>
        /// Inserts a TextBox form field with a specified name in a specified bookmark mantaining the bookmark and its content.
        /// </summary>
        /// <param name="aTextBoxInfo">Descriptor for the Textbox form field.</param>
        /// <param name="aBookmarkName">Name of the bookmark where the form field is inserted.</param>
        public void InsertTextBoxFormField(TextBoxFormFieldInfo aTextBoxInfo, string aBookmarkName)
        {
            FormFieldRenderer ffR = new FormFieldRenderer(ms, document);
            ffR.Render(aTextBoxInfo, aBookmarkName);
        }

        /// <summary>
        /// Inserts a TextBox form field with a specified name in a specified bookmark mantaining the bookmark and its content.
        /// </summary>
        /// <param name="bookmarkName">Name of the bookmark where the form field is inserted.</param>
        /// <param name="textValue">Text that will appear by default</param>
        /// <param name="bEnabled">True if the form field is enabled</param>
        /// <param name="statusBarText">Text to appear in the status bar when the form field is activated </param>
        [Obsolete("Use [b]InsertTextBoxFormField(TextBoxFormFieldInfo aTextBoxInfo, string aBookmarkName)[/b] instead")]
        public void InsertTextBoxFormField(string bookmarkName, string textValue, bool bEnabled, string statusBarText)
        {
            TextBoxFormFieldInfo tbfInfo = new TextBoxFormFieldInfo(bookmarkName);
            tbfInfo.Enabled = bEnabled;
            tbfInfo.Text = textValue;
            tbfInfo.StatusBarText = statusBarText;
            if (!string.IsNullOrEmpty(statusBarText))
                tbfInfo.StatusBarTextOperation = StatusBarTextOperation.Apply;

            InsertTextBoxFormField(tbfInfo, bookmarkName);
        }

        /// <summary>
        /// Gets the value of a TextBox-form field.
        /// </summary>
        /// <param name="aBookmarkName">Name of the bookmark.</param>
        public TextBoxFormFieldInfo GetTextBoxFormFieldValues(string aBookmarkName)
        {
            return TextBoxFormFieldInfo.FromObject(GetEntityByBookmarkName(aBookmarkName));
        }

        /// <summary>
        /// Gets the value of a TextBox-form field.
        /// </summary>
        /// <param name="bookmarkName">Name of the bookmark</param>
        [Obsolete("Use GetTextBoxFormFieldValues(string aBookmarkName) instead")]
        public string GetTextBoxFormFieldValue(string bookmarkName)
        {
            WTextFormField textFormField = (WTextFormField)GetFormField(bookmarkName, EntityType.TextFormField);

            return textFormField.Text;
        }

        /// <summary>
        /// Modifies the values of a textBox form field indicated by the bookmark name using the informatios herein provided.
        /// </summary>
        /// <param name="aBookmarkName">Name of the bookmark (containing the form field) whose values are to be updated.</param>
        /// <param name="aTextBoxInfo">Descriptor for the textBox form field to be applied</param>
        public void SetTextBoxFormFieldValues(TextBoxFormFieldInfo aTextBoxInfo, string aBookmarkName)
        {
            FormFieldRenderer ffR = new FormFieldRenderer(ms, document);
            ffR.SetNewValues(aTextBoxInfo, aBookmarkName);
        }

        /// <summary>
        /// Modifies the value of a TextBox-form field.
        /// </summary>
        /// <param name="bookmarkName">Name of the bookmark</param>
        /// <param name="textValue">New value for the TextBox-form field</param>
        /// <param name="bEnabled">True if the form field is enabled</param>
        /// <param name="statusBarText">Text to appear in the status bar when the form field is activated </param>
        [Obsolete("Use SetTextBoxFormFieldValues(TextBoxFormFieldInfo aTextBoxInfo, string aBookmarkName) instead")]
        public void SetTextBoxFormFieldValue(string bookmarkName, string textValue, bool bEnabled, string statusBarText)
        {
            TextBoxFormFieldInfo tbfInfo = new TextBoxFormFieldInfo(bookmarkName);
            tbfInfo.Text = textValue;
            tbfInfo.Enabled = bEnabled;
            tbfInfo.StatusBarText = statusBarText;
            if (!string.IsNullOrEmpty(statusBarText))
                tbfInfo.StatusBarTextOperation = StatusBarTextOperation.Apply;

            SetTextBoxFormFieldValues(tbfInfo, bookmarkName);
        }
        #endregion
        #endregion

        private IWParagraph GetCurrentParagraph()
        {
            // Appending starts lazily: a paragraph is created in the current section on first use.
            if (currentParagraph == null)
                currentParagraph = section.AddParagraph();
            return currentParagraph;
        }

        private IEntity GetEntityByBookmarkName(string aBookmarkName)
        {
            BookmarksNavigator bmNav = new BookmarksNavigator(document);
            bmNav.MoveToBookmark(aBookmarkName);

            Bookmark bm = bmNav.CurrentBookmark;
            // The entity right after the bookmark start is taken as the form field. If the start
            // is the last child, indexing goes out of range.
            WParagraph bookmarkParent = ((ParagraphItem)bmNav.CurrentBookmark.BookmarkStart).OwnerParagraph;
            int idx = bookmarkParent.ChildEntities.IndexOf(bm.BookmarkStart);

            return bookmarkParent.ChildEntities[idx + 1];
        }

        #region TextRange
        /// <summary>
        /// Appends a paragraph with the specified text at the end of the current section.
        /// </summary>
        /// <param name="text">Text to be appended</param>
        /// <remarks>The style of the input text is determined by the last input appended style. If no style has been attached before the style is "Normal".</remarks>
        public void AppendText(string text)
        {
            AppendText(text, null);
        }

        /// <summary>
        /// Appends the input text with the specified font at the end of the current section.
        /// </summary>
        /// <param name="text">Text to be appended</param>
        /// <param name="textFont">Font to be aplied to the appended text</param>
        public void AppendText(string text, Font textFont)
        {
            if (currentParagraph == null)
                currentParagraph = section.AddParagraph();

            HorizontalAlignment wHorAlign = TypeConverter.GetHorizontalAlignment(currentParagraph.ParagraphFormat.HorizontalAlignment);

            AppendText(text, textFont, wHorAlign);
        }

        public void AppendText(string text, Font textFont, bool bNewParagraph)
        {
            if (currentParagraph == null)
                currentParagraph = section.AddParagraph();
            
            HorizontalAlignment wHorAlign = TypeConverter.GetHorizontalAlignment(currentParagraph.ParagraphFormat.HorizontalAlignment);

            AppendText(text, textFont, wHorAlign, null, bNewParagraph);
        }

        /// <summary>
        /// Appends the input text with the specified font at the end of the current section.
        /// </summary>
        /// <param name="text">Text to be appended</param>
        /// <param name="textFont">Font to be aplied to the appended text</param>
        /// <param name="horizontalAlignment">The alignment to be applied to the new paragraph</param>
        public void AppendText(string text, Font textFont, HorizontalAlignment horizontalAlignment)
        {
            AppendText(text, textFont, horizontalAlignment, null);
        }

        /// <summary>
        /// Appends the input text with the specified font at the end of the current section.
        /// </summary>
        /// <param name="text">Text to be appended</param>
        /// <param name="textFont">Font to be aplied to the appended text</param>
        /// <param name="charFormat">Style to be applied to bookmarked text</param>
        public void AppendText(string text, Font textFont, HorizontalAlignment horizontalAlignment, CharacterFormat charFormat)
        {
            AppendText(text, textFont, horizontalAlignment, charFormat, true);
        }
        /// <summary>
        /// Appends the input text with the specified font at the end of the current section.
        /// </summary>
        /// <param name="text">Text to be appended</param>
        /// <param name="textFont">Font to be aplied to the appended text</param>
        /// <param name="horizontalAlignment">Alignment to be applied to the paragraph</param>
        /// <param name="charFormat">Style to be applied to bookmarked text</param>
        public void AppendText(string text, Font textFont, HorizontalAlignment horizontalAlignment, CharacterFormat charFormat, bool bNewParagraph)
        {
            if (currentParagraph == null)
                currentParagraph = section.AddParagraph();
            else
            {
                // A new paragraph is skipped when the document is still empty, so the first text
                // does not leave a blank paragraph at the top.
                if (bNewParagraph && !IsDocumentEmpty)
                    currentParagraph = section.AddParagraph();
            }
            
            WTextRange tempWTR = (WTextRange)currentParagraph.AppendText(text);
            if (charFormat != null)
            {
                // An explicit font overrides the format's font, which otherwise falls back to the
                // exporter default. The caller's charFormat is changed.
                if (textFont != null)
                    charFormat.Font = textFont;
                else if(charFormat.Font == null)
                    charFormat.Font = this.defaultFont;
				WCharacterFormat wordCharFormat = TypeConverter.GetWordCharacterFormat(charFormat, document);
				// The character format applies only in "Normal" paragraphs. A styled paragraph
				// keeps its style, even though the font has already been written into charFormat.
				if (currentParagraph.StyleName == "Normal")
					tempWTR.ApplyCharacterFormat(wordCharFormat);
            }
            else
                tempWTR.CharacterFormat.Font = textFont ?? this.defaultFont;

            Syncfusion.DocIO.DLS.HorizontalAlignment wordHorAlign = TypeConverter.GetWordHorizontalAlignment(horizontalAlignment);
            tempWTR.OwnerParagraph.ParagraphFormat.HorizontalAlignment = wordHorAlign;
        }

        /// <summary>
        /// Appends a text at the end of current section with the specified character and paragraph formats.
        /// </summary>
        /// <param name="aTextRangeInfo"></param>
        public void AppendTextRange(TextRangeInfo aTextRangeInfo)
        {
            TextRangeRenderer trR = new TextRangeRenderer(ms, document);
            trR.Render(aTextRangeInfo, GetCurrentParagraph());
        }

        /// <summary>
        /// Inserts a text at the end of specified bookmarked text with the specified character and paragraph formats.
        /// </summary>
        /// <param name="aTextRangeInfo"></param>
        /// <param name="aBookmarkName">Name of bookmark containing the input text</param>
        public void InsertTextRangeToBookmark(TextRangeInfo aTextRangeInfo, string aBookmarkName)
        {
            TextRangeRenderer trR = new TextRangeRenderer(ms, document);
            trR.Render(aTextRangeInfo, aBookmarkName);
        }

        private bool IsDocumentEmpty
        {
            get
            {
                // Empty means a single section with no paragraphs; any second section counts as
                // not empty.
                if (document.Sections.Count == 1)
                {
                    if (document.LastSection.Paragraphs.Count > 0)
                        return false;
                    return true;
                }
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Sets the orientation of the current page
        /// </summary>
        /// <param name="orientation"></param>
        public void SetCurrentPageOrientation(PageOrientation orientation)
        {
            Syncfusion.DocIO.DLS.PageOrientation wordPageOrientation = TypeConverter.GetWordPageOrientation(orientation);

            Syncfusion.DocIO.DLS.PageOrientation sectionOrientation = wordPageOrientation;
            if (this.section == null)
                this.section = document.AddSection();
            else
                sectionOrientation = this.section.PageSetup.Orientation;
            this.section.PageSetup.Orientation = wordPageOrientation;

            // When the orientation changes on a document that already has content, a new paragraph
            // is started.
            if (wordPageOrientation != sectionOrientation && !IsDocumentEmpty)
                AddParagraph();
        }

        /// <summary>
        /// Gets the current page orientation property
        /// </summary>
        public string CurrentPageOrientation
        {
            get
            {
                if (this.section == null)
                    return PageOrientation.Portrait.ToString();
                else
                    return this.section.PageSetup.Orientation.ToString();
            }
        }

        /// <summary>
        /// Appends the specified break at the end of the current section.
        /// </summary>
        /// <param name="breakType">Type of break to be appended</param>
        /// <remarks>It appends the specified break type after the last paragraph in the Section.
        /// A page break starts a new Section.</remarks>
        public void AppendBreak(BreakType breakType)
        {
            Syncfusion.DocIO.DLS.BreakType wBreakType = TypeConverter.GetWordBreakType(breakType);
            if (wBreakType == Syncfusion.DocIO.DLS.BreakType.PageBreak)
            {
                // A page break starts a new section rather than inserting a break character, so
                // the page setup can change from that point.
                section = (WSection)document.AddSection();
                currentParagraph = section.AddParagraph();
            }
            else
            {
                if (currentParagraph == null)
                    currentParagraph = section.AddParagraph();
                currentParagraph.AppendBreak(wBreakType);
            }
        }

        public void AddParagraph()
        {
            currentParagraph = section.AddParagraph();
            currentParagraph.ParagraphFormat.LineSpacing = parSpacing;
            currentParagraph.ParagraphFormat.LineSpacingRule = LineSpacingRule.AtLeast;
        }

        #region PictureInfo
        /// <summary>
        /// Appends a picture at the end of the current section in a new paragraph.
        /// </summary>
        /// <param name="bitmap">Image to be appended.</param>
        [Obsolete("Use AppendPicture(PictureInfo aPictInfo) instead")]
        public void AppendPicture(Bitmap bitmap, bool bFit)
        {
            AppendPicture(bitmap, 0F, 0F, bFit);
        }

        /// <summary>
        /// Appends a picture at the end of the current section in a new paragraph.
        /// </summary>
        /// <param name="bitmap">Image to be appended.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        [Obsolete("Use AppendPicture(PictureInfo aPictInfo) instead")]
        public void AppendPicture(Bitmap bitmap, float width, float height)
        {
            AppendPicture(bitmap, width, height, false);
        }

        private void AppendPicture(Bitmap bitmap, float width, float height, bool bFit)
        {
            if (currentParagraph == null)
                currentParagraph = section.AddParagraph();

            byte[] bitmapBytes = Utility.GetImageBytes(bitmap);
            AppendPicture(bitmapBytes, width, height, bFit);
        }

        /// <summary>
        /// Appends a picture at the end of the current section in a new paragraph
        /// </summary>
        /// <param name="img">Image to be appended.</param>
        [Obsolete("Use AppendPicture(PictureInfo aPictInfo) instead")]
        public void AppendPicture(System.Drawing.Image img, float width, float height)
        {
            if (currentParagraph == null)
                currentParagraph = section.AddParagraph();

            using (Bitmap bmp = new Bitmap(img))
            {
                byte[] bitmapBytes = Utility.GetImageBytes(bmp);
                AppendPicture(bitmapBytes, width, height, false);
            }
        }

        /// <summary>
        /// Appends a picture at the end of the current section in a new paragraph.
        /// </summary>
        /// <param name="bitmapBytes">Image to be appended.</param>
        [Obsolete("Use AppendPicture(PictureInfo aPictInfo) instead")]
        public void AppendPicture(byte[] bitmapBytes, bool bFit)
        {
            if (currentParagraph == null)
                currentParagraph = section.AddParagraph();

            AppendPicture(bitmapBytes, 0F, 0F, bFit);
        }

        /// <summary>
        /// Appends a picture at the end of the current section in a new paragraph.
        /// </summary>
        /// <param name="bitmapBytes">Image to be appended.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        [Obsolete("Use AppendPicture(PictureInfo aPictInfo) instead")]
        public void AppendPicture(byte[] bitmapBytes, float width, float height)
        {
            if (currentParagraph == null)
                currentParagraph = section.AddParagraph();

            AppendPicture(bitmapBytes, width, height, false);
        }

        private void AppendPicture(byte[] bitmapBytes, float width, float height, bool bFit)
        {
            PictureInfo pInfo = new PictureInfo(bitmapBytes);
            // Sizes are truncated to whole numbers; 0 by 0 leaves the size unset.
            Size size = new Size((int)width, (int)height);
            pInfo.Size = size;
            if (bFit)
                pInfo.LayoutMode = PictureLayoutMode.ExpandToPage;
            AppendPicture(pInfo);
        }

        /// <summary>
        /// Appends a picture at the end of the current section in a new paragraph.
        /// </summary>
        /// <param name="aPictInfo"></param>
        public void AppendPicture(PictureInfo aPictInfo)
        {
            pictureInfoList.Add(aPictInfo);
            IWParagraph aPar = GetCurrentParagraph();
            PictureRenderer pr = new PictureRenderer(ms, document, parSpacing);
            pr.Render(aPictInfo, aPar);
        }

        /// <summary>
        /// Inserts a picture into a bookmark.
        /// </summary>
        /// <param name="bitmap">Image to be appended.</param>
        /// <param name="bookmark">Name of the bookmark where the picture is inserted.</param>
        /// <param name="bFit">Weather to adjust the picture size to the available page space or not</param>
        [Obsolete("Use InsertPicture(PictureInfo aPictInfo, string aBookmarkName) instead")]
        public void InsertPicture(Bitmap bitmap, string bookmark, bool bFit)
        {
            InsertPicture(bitmap, bookmark, 0F, 0F, bFit);
        }

        /// <summary>
        /// Inserts a picture into a bookmark.
        /// </summary>
        /// <param name="bitmap">Picture to be appended.</param>
        /// <param name="bookmark">Name of the bookmark where the picture is inserted.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        [Obsolete("Use InsertPicture(PictureInfo aPictInfo, string aBookmarkName) instead")]
        public void InsertPicture(Bitmap bitmap, string bookmark, float width, float height)
        {
            InsertPicture(bitmap, bookmark, width, height, false);
        }

        private void InsertPicture(Bitmap bitmap, string bookmark, float width, float height, bool bFit)
        {
            byte[] bitmapBytes = Utility.GetImageBytes(bitmap);
            InsertPicture(bitmapBytes, bookmark, width, height, bFit);
        }

        /// <summary>
        /// Inserts a picture into a bookmark.
        /// </summary>
        /// <param name="img">Image to be appended.</param>
        /// <param name="bookmark">Name of the bookmark where the picture is inserted.</param>
        [Obsolete("Use InsertPicture(PictureInfo aPictInfo, string aBookmarkName) instead")]
        public void InsertPicture(System.Drawing.Image img, string bookmark)
        {
            InsertPicture(img, bookmark, false);
        }

        /// <summary>
        /// Inserts a picture into a bookmark.
        /// </summary>
        /// <param name="img">Image to be appended.</param>
        /// <param name="bookmark">Name of the bookmark where the picture is inserted.</param>
        /// <param name="bFit">Weather to adjust the picture size to the available page space or not</param>
        [Obsolete("Use InsertPicture(PictureInfo aPictInfo, string aBookmarkName) instead")]
        public void InsertPicture(System.Drawing.Image img, string bookmark, bool bFit)
        {
            using (Bitmap bmp = new Bitmap(img))
            {
                byte[] bitmapBytes = Utility.GetImageBytes(bmp);
                InsertPicture(bitmapBytes, bookmark, bmp.Width, bmp.Height, bFit);
            }
        }

        /// <summary>
        /// Inserts a picture into a bookmark.
        /// </summary>
        /// <param name="bitmapBytes">Image to be appended.</param>
        /// <param name="bookmark">Name of the bookmark where the picture is inserted.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        [Obsolete("Use InsertPicture(PictureInfo aPictInfo, string aBookmarkName) instead")]
        public void InsertPicture(byte[] bitmapBytes, string bookmark, float width, float height)
        {
            InsertPicture(bitmapBytes, bookmark, width, height, false);
        }

        private void InsertPicture(byte[] bitmapBytes, string bookmark, float width, float height, bool bFit)
        {
            PictureInfo pInfo = new PictureInfo(bitmapBytes);
            Size size = new Size((int)width, (int)height);
            pInfo.Size = size;
            if (bFit)
                pInfo.LayoutMode = PictureLayoutMode.ShrinkOnOverflow;
            InsertPicture(pInfo, bookmark);
        }

        /// <summary>
        /// Inserts a picture into a bookmark.
        /// </summary>
        /// <param name="aPictInfo"></param>
        /// <param name="aBookmarkName"></param>
        public void InsertPicture(PictureInfo aPictInfo, string aBookmarkName)
        {
            pictureInfoList.Add(aPictInfo);
            PictureRenderer pr = new PictureRenderer(ms, document, parSpacing);
            pr.Render(aPictInfo, aBookmarkName);
        }
        #endregion

        /// <summary>
        /// Gets all the document's bookmarks.
        /// </summary>
        public AlfaStrArray GetAllBooksmarks()
        {
            BookmarkCollection bmC = document.Bookmarks;
            // Capacity is the full bookmark count, including a skipped _GoBack.
            AlfaStrArray bms = new AlfaStrArray(bmC.Count);
            for (int j = 0; j < bmC.Count; j++)
            {
                Bookmark bm = bmC[j];
                // _GoBack is the editor's last-position bookmark and is never listed.
                if (bm.Name == GOBACK_Tag)
                    continue;
                bms.Add(bm.Name);
            }
            return bms;
        }

        public virtual string DefaultFileExtension
        {
            get { return ".docx"; }
        }


        /// <summary>
        /// Disposes all resources allocated by the WordExporter object.
        /// </summary>
        public void Dispose()
        {
            // The exporter owns its default font and every PictureInfo passed to it, and disposes
            // them here; callers must not use them after Dispose.
            defaultFont.Dispose();
            for (int j = 0; j < pictureInfoList.Count; j++)
            {
                pictureInfoList[j].Dispose();
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Inserts page numbers in the open document
        /// </summary>
        public void AddPageNumbers()
        {
            IWParagraph wp = ((WSection)document.Sections.LastItem).HeadersFooters.Footer.AddParagraph();
            wp.ParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Right;
            wp.AppendField("Page", FieldType.FieldPage);
        }

        /// <summary>
        /// Generates a deepcopy of the current instance of the Word Exporter.
        /// </summary>
        public IWordExporter Clone()
        {
            WordExporter clone = new WordExporter(ms);
            // The current paragraph is mapped into the cloned document once the section is set.
            // Font and pictures are cloned so that both exporters can dispose their own copies.
            clone.defaultFont = (Font)defaultFont.Clone();
            clone.document = document.Clone();
            if (footerInfo != null)
                clone.footerInfo = (FooterInfo)footerInfo.Clone();
            clone.pageSize = pageSize;
            clone.parSpacing = parSpacing;
            for (int i = 0; i < pictureInfoList.Count; i++)
            {
                PictureInfo pInfo = pictureInfoList[i];
                clone.pictureInfoList.Add(pInfo.Clone() as PictureInfo);
            }
            clone.section = (IWSection)clone.document.Sections.LastItem;
            clone.currentParagraph = currentParagraph != null ? clone.section.Body.LastParagraph : null;

            return clone;
        }

        /// <summary>
        /// Inserts the table of content at the begining of the defaulted document.
        /// </summary>
        /// <remarks>
        /// The table is added at the begining of the document.</remarks>
        public void InsertTOC()
        {
            InsertTOC(new WordTOCInfo());
        }

        /// <summary>
        /// Inserts the table of content at the begining of the target document.
        /// </summary>
        /// <param name="anInfo">Defines all the information needed to customize the table of contents</param>
        /// <remarks>
        /// The table is added at the begining of the document.</remarks>
        public void InsertTOC(WordTOCInfo anInfo)
        {
            // EnsureMinimal makes sure a first section with a paragraph exists before inserting at
            // index 0.
            if ((document.Sections.Count == 0) ||
                (document.Sections[0].Paragraphs.Count == 0))
            {
                document.EnsureMinimal();
            }

            // Creates and configures the TOC contents.
            WParagraph tocParagraph = new WParagraph(document);

            if (!string.IsNullOrEmpty(anInfo.Header))
            {
                // A carriage return ends the heading line so the table of contents starts below
                // it.
                WTextRange tempWTR = (WTextRange)tocParagraph.AppendText(anInfo.Header + "\r");
                // The heading style is applied only when the document defines it; otherwise the
                // heading keeps the paragraph's default.
                if (!string.IsNullOrEmpty(anInfo.HeaderStyleName) && document.Styles.FindByName(anInfo.HeaderStyleName) != null)
                    tempWTR.OwnerParagraph.ApplyStyle(anInfo.HeaderStyleName);
            }
            tocParagraph.AppendTOC(anInfo.StartLevel, anInfo.EndLevel);

            if (anInfo.SeparatePage)
                tocParagraph.AppendBreak(Syncfusion.DocIO.DLS.BreakType.PageBreak);

            // The table of contents is always placed first in the first section.
            document.Sections[0].Paragraphs.Insert(0, tocParagraph);
        }

		#region ---------------------------------- WordTOCInfo
		/// <summary>
		/// Used for customizing the document's Table Of Contents.
		/// </summary>
		public class WordTOCInfo : IAlfaXmlSerializable
		{
			public const string XMLTAG = "AlfaBinaryWordExport.TOCInfo";

			public string XmlElementTag { get { return XMLTAG; } }

			/// <summary>
			/// Defaults: levels 1 to 3, a page break after, and the heading "Contents" in "Heading
			/// 1".
			/// </summary>
			int iLowerLever = 1;
			int iHigherLever = 3;
			bool bPageBreakAfter = true;

			string header = "Contents"; // header text for the 'Table of Contents' section
			string headerStyleName = "Heading 1"; // style to be used for the 'Table of Contents' header

			/// <summary>
			/// Initializes an object that customizes the document's Table Of Contents.
			/// </summary>
			public WordTOCInfo()
			{
			}

			/// <summary>
			/// The level at which the table of content array is started to be processed
			/// </summary>
			public int StartLevel
			{
				get { return iLowerLever; }
				set { iLowerLever = value; }
			}

			/// <summary>
			/// The level at which the table of content array is ended to be processed
			/// </summary>
			public int EndLevel
			{
				get { return iHigherLever; }
				set { iHigherLever = value; }
			}

			/// <summary>
			/// The text that will appear as a title sobove the Table of content. If no text is specified the title will not appear
			/// </summary>
			public string Header
			{
				get { return header; }
				set { header = value; }
			}

			/// <summary>
			/// Boolean value specifying if the contents are generated on th same page
			/// </summary>
			public bool SeparatePage
			{
				get { return bPageBreakAfter; }
				set { bPageBreakAfter = value; }
			}

			/// <summary>
			/// Name of the style to be used for the 'Table of Contents' header.
			/// </summary>
			public string HeaderStyleName
			{
				get { return headerStyleName; }
				set { headerStyleName = value; }
			}

			/// <summary>
			/// Loads the WordTOCInfo object from an TorlafenXmlReader.
			/// </summary>
			/// <param name="xmlReader">Reader containing the saved WordTOCInfo object.</param>
			public void ReadXml(XmlReader xmlReader)
			{
				string att = xmlReader.GetAttribute("StartLevel");
				// Missing attributes keep their defaults; present ones must be valid XML integers
				// or booleans, or they throw.
				if (att != null)
					iLowerLever = XmlConvert.ToInt32(att);

				att = xmlReader.GetAttribute("EndLevel");
				if (att != null)
					iHigherLever = XmlConvert.ToInt32(att);

				att = xmlReader.GetAttribute("Header");
				if (att != null)
					header = att;

				att = xmlReader.GetAttribute("HeaderStyleName");
				if (att != null)
					headerStyleName = att;

				att = xmlReader.GetAttribute("PageBreakAfter");
				if (att != null)
					bPageBreakAfter = XmlConvert.ToBoolean(att);
			}

			/// <summary>
			/// Exports the WordTOCInfo object to an TorlafenXmlWriter.
			/// </summary>
			/// <param name="xmlWriter">Writer to receive the marshaled WordTOCInfo object.</param>
			public void WriteXml(AlfaXmlWriter xmlWriter)
			{
				xmlWriter.WriteStartElement(XMLTAG);

				xmlWriter.WriteAttributeString("StartLevel", iLowerLever.ToString());
				xmlWriter.WriteAttributeString("EndLevel", iHigherLever.ToString());
				xmlWriter.WriteAttributeString("Header", header);
				xmlWriter.WriteAttributeString("HeaderStyleName", headerStyleName);
				xmlWriter.WriteAttributeString("PageBreakAfter", XmlConvert.ToString(bPageBreakAfter));

				xmlWriter.WriteEndElement();
			}

			/// <summary>
			/// Returns a string describing the WordTOCInfo object.
			/// </summary>
			public override string ToString()
			{
				return Tr.Translate("Table of content properties");
			}
		}
		#endregion

		#region ------------------------------ FormFieldInfoBase

		/// <summary>
		/// Describes how the status bar text will be updated when the values are applied to a form field.
		/// </summary>
		public enum StatusBarTextOperation : byte
		{
			/// <summary>
			/// The status bar text will not be updated, the existing value will be left.
			/// </summary>
			None = 0,
			/// <summary>
			/// The status bar text will be updated with the provided value.
			/// </summary>
			Apply = 1,
			/// <summary>
			/// The existing status bar value will be removed.
			/// </summary>
			Remove = 2
		}


		public abstract class FormFieldInfoBase : RenderableInfoBase
		{
			protected StatusBarTextOperation statusBarTextOper = StatusBarTextOperation.None;
			/// <summary>
			/// Form field's name.
			/// </summary>
			protected string name = "";
			/// <summary>
			/// Form field's status bar text.
			/// </summary>
			protected string statusBarText = "";
			/// <summary>
			/// Weather the form field is enabled or not.
			/// </summary>
			protected bool bEnabled = true;

			private static string insertedObjectNamePrefix = "Alfa_Attr_";

			/// <summary>
			/// Initializes a new instance of an object of type FormFieldInfoBase.
			/// </summary>
			public FormFieldInfoBase()
			{
				// Unnamed fields get a unique name built from a fixed prefix and a new GUID.
				name = insertedObjectNamePrefix + AlfaGuid.New();
			}

			/// <summary>
			/// Initializes a new instance of an object of type FormFieldInfoBase
			/// </summary>
			/// <param name="aName"> Name of the form field. Truncate it if exceeds the allowed length (20 characters).</param>
			public FormFieldInfoBase(string aName)
			{
				name = aName;
			}

			/// <summary>
			/// Form field's name. The name cannot exceed 20 characters in length.
			/// </summary>
			public string Name
			{
				get { return name; }
			}

			/// <summary>
			/// Form field's status bar text.
			/// </summary>
			public string StatusBarText
			{
				get { return statusBarText; }
				set { statusBarText = value; }
			}

			/// <summary>
			/// Describes how the status bar text will be udated when the values are applied to a form field.
			/// </summary>
			public StatusBarTextOperation StatusBarTextOperation
			{
				get { return statusBarTextOper; }
				set { statusBarTextOper = value; }
			}

			/// <summary>
			/// Weather the form field is enabled or disabled.
			/// </summary>
			public bool Enabled
			{
				get { return bEnabled; }
				set { bEnabled = value; }
			}

			/// <summary>
			/// Applies the values of the common properties to the form field.
			/// </summary>
			protected void ApplyCommonProperties(WFormField aFormField)
			{
				aFormField.Enabled = bEnabled;
				// None leaves the status text alone, Apply writes StatusBarText, and Remove clears
				// it.
				if (statusBarTextOper == StatusBarTextOperation.Apply)
					aFormField.StatusBarHelp = statusBarText;
				else if (statusBarTextOper == StatusBarTextOperation.Remove)
					aFormField.StatusBarHelp = string.Empty;
			}
		}
		#endregion

		#region ------------------------------ CheckBoxFormFieldProperties
		/// <summary>
		/// Describes the properties of a checkbox form field to be inserted into, retrieved from or updated in a document.
		/// </summary>
		public class CheckBoxFormFieldInfo : FormFieldInfoBase
		{
			bool bChecked;
			int iBoxSize;

			/// <summary>
			/// Initializes a new instance of an object of type CheckBoxFormFieldInfo
			/// </summary>
			public CheckBoxFormFieldInfo()
				: base()
			{
			}

			/// <summary>
			/// Initializes a new instance of an object of type CheckBoxFormFieldInfo
			/// </summary>
			/// <param name="aName"> Name of the form field. Truncate it if exceeds the allowed length (20 characters).</param>
			public CheckBoxFormFieldInfo(string aName)
				: base(aName)
			{
			}

			internal static CheckBoxFormFieldInfo FromObject(IEntity anEntity)
			{
				if (anEntity == null || !(anEntity is WCheckBox))
					throw new AlfaCoreException(Tr.Translate("Type mismatch: CheckBox expected"));

				WCheckBox wcb = (WCheckBox)anEntity;
				return new CheckBoxFormFieldInfo(wcb.Name)
						   {
							   CheckBoxSize = wcb.CheckBoxSize,
							   Checked = wcb.Checked,
							   Enabled = wcb.Enabled,
							   StatusBarText = wcb.StatusBarHelp
						   };
			}

			/// <summary>
			/// Weather the checkbox form field is inicially checked or clear.
			/// </summary>
			public bool Checked
			{
				get { return bChecked; }
				set { bChecked = value; }
			}

			/// <summary>
			/// Size of the checkbox form field.
			/// </summary>
			public int CheckBoxSize
			{
				get { return iBoxSize; }
				set { iBoxSize = value; }
			}

			/// <summary>
			/// Inserting through a bookmark appends a fresh check box and copies the settings onto
			/// it.
			/// </summary>
			internal override void InsertItem(IWParagraph aPar)
			{
				WCheckBox wcb = aPar.AppendCheckBox();
				ApplyPropertiesToObject(wcb);
			}

			internal override void ApplyPropertiesToObject(object anObj)
			{
				if (!(anObj is WCheckBox))
					throw new AlfaCoreException(Tr.Translate("Type mismatch: CheckBox expected"));

				WCheckBox aCheckBox = (WCheckBox)anObj;
				aCheckBox.Checked = Checked;

				// A size of 0 or less keeps the field's own size.
				if (CheckBoxSize > 0)
					aCheckBox.CheckBoxSize = CheckBoxSize;

				ApplyCommonProperties(aCheckBox);
			}
		}
		#endregion

		#region ------------------------------- DropDownBoxFormFieldProperties
		/// <summary>
		/// Describes the operation to be performed with the values when a form field (DropDownBox type) is initialized or updated
		/// </summary>
		public enum DropDownBoxValuesOperation : byte
		{
			/// <summary>
			/// The values provided will be added below the current one;
			/// </summary>
			Add = 0,
			/// <summary>
			/// The current values will be discarded;
			/// </summary>
			Clear = 1,
			/// <summary>
			/// All the current values will be replaced by the provided collection.
			/// </summary>
			Replace = 2
		}

		/// <summary>
		/// Describes the properties of a DropDownBox form field to be inserted into, retrieved from or updated in a document.
		/// </summary>
		public class DropDownBoxFormFieldInfo : FormFieldInfoBase
		{
			/// <summary>
			/// Maximum length (in characters) of a value added to the DropDownBox
			/// </summary>
			public const int MaxDropDownItemLenght = 50;
			/// <summary>
			/// Maximum count of values added to the DropDownBox
			/// </summary>
			public const int MaxDropDownItemCount = 25;

			AlfaStrArray valueRange;
			string selectedText = "";
			DropDownBoxValuesOperation valuesOp;

			/// <summary>
			/// Initializes a new instance of an object of type DropDownBoxFormFieldInfo.
			/// </summary>
			public DropDownBoxFormFieldInfo()
				: base()
			{
				valueRange = new AlfaStrArray();
			}

			/// <summary>
			/// Initializes a new instance of an object of type DropDownBoxFormFieldInfo
			/// </summary>
			/// <param name="aName"> Name of the form field. Truncate it if exceeds the allowed length (20 characters).</param>
			public DropDownBoxFormFieldInfo(string aName)
				: base(aName)
			{
				valueRange = new AlfaStrArray();
			}

			internal static DropDownBoxFormFieldInfo FromObject(IEntity anEntity)
			{
				if (anEntity == null || !(anEntity is WDropDownFormField))
					throw new AlfaCoreException(Tr.Translate("Type mismatch: DropDownBox expected"));

				WDropDownFormField wddff = (WDropDownFormField)anEntity;
				DropDownBoxFormFieldInfo ddbfff = new DropDownBoxFormFieldInfo(wddff.Name);
				ddbfff.Enabled = wddff.Enabled;
				ddbfff.StatusBarText = wddff.StatusBarHelp;
				AlfaStrArray values = new AlfaStrArray();
				for (int i = 0; i < wddff.DropDownItems.Count; i++)
				{
					string item = wddff.DropDownItems[i].Text;
					values.Add(item);
					// The selected text is the item at the field's selected index; Replace is set
					// so applying this info back reproduces the same item list.
					if (wddff.DropDownSelectedIndex == i)
						ddbfff.SelectedValue = item;
				}
				ddbfff.Values = values;
				ddbfff.ValuesOperation = DropDownBoxValuesOperation.Replace;

				return ddbfff;
			}

			/// <summary>
			/// Selected value in the DropDownBox form field.
			/// </summary>
			public string SelectedValue
			{
				get { return selectedText; }
				set { selectedText = value; }
			}

			/// <summary>
			/// Collection of values to be inserted into, updated or retrieved from the DropDownBox form field.
			/// </summary>
			public AlfaStrArray Values
			{
				get { return valueRange; }
				set { valueRange = value; }
			}

			/// <summary>
			/// Describes the operation to be performed with the values when the DropDownBox is initialized or updated
			/// </summary>
			public DropDownBoxValuesOperation ValuesOperation
			{
				get { return valuesOp; }
				set { valuesOp = value; }
			}

			/// <summary>
			/// Populates the Values collection with entries from a dataset
			/// </summary>
			/// <param name="aValueDataSet"></param>
			public void SetValuesFromDataSet(AlfaDataSet aValueDataSet)
			{
				valueRange = GetStringArrayValues(aValueDataSet);
			}

			private AlfaStrArray GetStringArrayValues(AlfaDataSet valuesDs)
			{
				if (valuesDs == null)
					return new AlfaStrArray();

				AlfaStrArray result = new AlfaStrArray(valuesDs.Count);
				for (int i = 0; i < valuesDs.Count; i++)
					result.Add(valuesDs.Rows[i].ToString(true));
				return result;
			}

			internal override void InsertItem(IWParagraph aPar)
			{
				WDropDownFormField wddff = aPar.AppendDropDownFormField();
				ApplyPropertiesToObject(wddff);
			}

			internal override void ApplyPropertiesToObject(object anObj)
			{
				if (!(anObj is WDropDownFormField))
					throw new AlfaCoreException(Tr.Translate("Type mismatch: DropDownBox expected"));

				WDropDownFormField aDropDownFormField = (WDropDownFormField)anObj;

				bool bApplyValues = true;
				if (ValuesOperation == DropDownBoxValuesOperation.Clear)
				{
					aDropDownFormField.DropDownItems.Clear();
					bApplyValues = false;
				}
				else if (ValuesOperation == DropDownBoxValuesOperation.Add)
				{
					// Add keeps the existing items: they are placed in front of the new values, so
					// existing [A,B] plus new [C] gives [A,B,C]. The Values list itself is
					// changed.
					for (int i = 0; i < aDropDownFormField.DropDownItems.Count; i++)
					{
						WDropDownItem wddi = aDropDownFormField.DropDownItems[i];
						Values.Insert(i, wddi.Text);
					}
				}

				// At most 25 items are used; extra values are dropped.
				int numDropDownItems = Math.Min(Values.Count, MaxDropDownItemCount);
				int selectedValue = -1;
				for (int i = 0; i < numDropDownItems; i++)
				{
					string itemText = Values[i];
					// Empty entries show as "Undefined", and a SelectedValue of "Undefined"
					// selects them.
					if (itemText == "")
						itemText = "Undefined";
					// Selection is matched before truncation, so a long selected value still
					// matches its full text.
					if (itemText == SelectedValue)
						selectedValue = i;

					if (itemText.Length > MaxDropDownItemLenght)
						itemText = itemText.Substring(0, MaxDropDownItemLenght) + "...";
					// With Clear the loop still runs so a selection index can be found, but no
					// items are added.
					if (bApplyValues)
						aDropDownFormField.DropDownItems.Add(itemText);
				}
				// When nothing matches, the existing selection index is left unchanged.
				if (selectedValue != -1)
					aDropDownFormField.DropDownSelectedIndex = selectedValue;

				ApplyCommonProperties(aDropDownFormField);
			}
		}
		#endregion

		#region ------------------------------ TextBoxFormFieldProperties
		/// <summary>
		/// Describes the properties of a TextBox form field to be inserted into, retrieved from or updated in a document.
		/// </summary>
		public class TextBoxFormFieldInfo : FormFieldInfoBase
		{
			TextFormFieldType fieldType;
			string text = "";

			/// <summary>
			/// Initializes a new instance of an object of type TextBoxFormFieldInfo
			/// </summary>
			public TextBoxFormFieldInfo()
				: base()
			{
			}

			/// <summary>
			/// Initializes a new instance of an object of type TextBoxFormFieldInfo
			/// </summary>
			/// <param name="aName"> Name of the form field. Truncate it if exceeds the allowed length (20 characters).</param>
			public TextBoxFormFieldInfo(string aName)
				: base(aName)
			{
			}

			internal static TextBoxFormFieldInfo FromObject(IEntity anEntity)
			{
				if (anEntity == null || !(anEntity is WTextFormField))
					throw new AlfaCoreException(Tr.Translate("Type mismatch: TextBox expected"));

				WTextFormField wtff = (WTextFormField)anEntity;
				return new TextBoxFormFieldInfo(wtff.Name)
						   {
							   Enabled = wtff.Enabled,
							   StatusBarText = wtff.StatusBarHelp,
							   TextFormFieldType = TypeConverter.GetTextFormFieldType(wtff.Type),
							   Text = wtff.Text
						   };
			}

			/// <summary>
			/// Type of the TextBox form field (Text, Number, Date, etc)
			/// </summary>
			public TextFormFieldType TextFormFieldType
			{
				get { return fieldType; }
				set { fieldType = value; }
			}

			/// <summary>
			/// Text to be inserted into, updated or retrieved from the TextBox form field
			/// </summary>
			public string Text
			{
				get { return text; }
				set { text = value; }
			}

			internal override void InsertItem(IWParagraph aPar)
			{
				WTextFormField wtf = aPar.AppendTextFormField(string.Empty);
				ApplyPropertiesToObject(wtf);
			}

			internal override void ApplyPropertiesToObject(object anObj)
			{
				if (!(anObj is WTextFormField))
					throw new AlfaCoreException(Tr.Translate("Type mismatch: TextBox expected"));

				WTextFormField field = (WTextFormField)anObj;
				field.Text = Text;
				Syncfusion.DocIO.TextFormFieldType ft = TypeConverter.GetWordTextFormFieldType(this.TextFormFieldType);
				field.Type = ft;
				ApplyCommonProperties(field);
			}
		}
		#endregion

		#region ------------------------------ WordTableCellInfo

		internal enum WordFormFieldType : byte
		{
			CheckBox,
			DropDownBox,
			TextBox,
			None
		}

		#region WordTableCellInfo
		internal class WordTableCellInfo : TableCellInfoBase
		{
			bool bFormField;
			string formFieldName = "";
			WordFormFieldType formFieldType = WordFormFieldType.None;
			WCharacterFormat charFormat;

			public WordTableCellInfo()
			{
			}

			public WordTableCellInfo(AlfaDataSetCellInfo cellInfo, TableMetaInfo metaInfo)
				: base(cellInfo, metaInfo)
			{
			}

			public WordTableCellInfo(AlfaDataSetColInfo colInfo, TableMetaInfo metaInfo)
				: base(colInfo, metaInfo)
			{
				this.width = colInfo.Rectangle.Width;
				this.height = colInfo.Rectangle.Height;
			}
			
			public override float Height
			{
				// Cell heights are held in pixels and read back in points, at 72 points per 96
				// pixels; a stored height of 32 reads back as 24.
				get { return base.Height * 72.0F / 96.0F; }
				set
				{
					base.Height = value;
				}
			}

			public bool IsFormField { get { return bFormField; } }

			public Syncfusion.DocIO.DLS.HorizontalAlignment HorizontalAlignment
			{
				get
				{
					return alignment;
				}
			}

			public Syncfusion.DocIO.DLS.VerticalAlignment VerticalAlignment
			{
				get
				{
					return TypeConverter.GetWordVerticalAlignment(verAlignment);
				}
			}

			public string FormFieldName
			{
				get { return formFieldName; }
				set { formFieldName = value; }
			}

			public WordFormFieldType FormFieldType
			{
				get { return formFieldType; }
				set
				{
					// Setting any form field type, even None, marks the cell as a form field.
					formFieldType = value;
					bFormField = true;
				}
			}

			public WCharacterFormat CharacterFormat
			{
				get { return charFormat; }
				set { charFormat = value; }
			}

			internal Syncfusion.DocIO.DLS.TextDirection GetTextDirection()
			{
				return TypeConverter.GetTextDirection(textOrient);
			}
		}
		#endregion

		#endregion

		#region ------------------------------ Rendering Classes and Helpers

		#region WordRendererBase
		internal abstract class WordRendererBase
		{
			protected AlfaModelSource ms;
			protected WordDocument document;
			protected IWSection section;
			protected BookmarksNavigator bmNavi;
			protected float lineSpacing;

			protected WordRendererBase(AlfaModelSource aMS, WordDocument aDocument) : this(aMS, aDocument, 0F)
			{
			}

			protected WordRendererBase(AlfaModelSource aMS, WordDocument aDocument, float aLineSpacing)
			{
				ms = aMS;
				if (aDocument == null)
					throw new AlfaCoreException(Tr.Translate("No document was supplied for rendering."));
				document = aDocument;
				bmNavi = new BookmarksNavigator(aDocument);
				// Renderers work on the document's last section at creation time; a document
				// without sections is rejected.
				section = (IWSection) document.Sections.LastItem;
				if (section == null)
					throw new AlfaCoreException(Tr.Translate("The provided document is incorrectly formatted. A section was not found."));
				lineSpacing = aLineSpacing;
			}

			protected void AddParagraph()
			{
				if (document == null)
					return;
				IWParagraph par = ((IWSection) document.Sections.LastItem).AddParagraph();
				par.ParagraphFormat.LineSpacing = lineSpacing;
				par.ParagraphFormat.LineSpacingRule = LineSpacingRule.AtLeast;
			}

			protected WParagraph GetBookmarkParagraph(string bookmark)
			{
				return GetBookmarkParagraph(bookmark, false);
			}

			private WParagraph GetBookmarkParagraph(string bookmark, bool bGetBmStart)
			{
				if (string.IsNullOrEmpty(bookmark))
					throw new AlfaCoreException(Tr.Translate("Bookmark name must be specified"));

				WParagraph par = null;
				bmNavi.MoveToBookmark(bookmark);
				if (bGetBmStart)
					par = ((ParagraphItem) bmNavi.CurrentBookmark.BookmarkStart).OwnerParagraph;
				else
					par = ((ParagraphItem) bmNavi.CurrentBookmark.BookmarkEnd).OwnerParagraph;
				return par;
			}

			protected bool DeleteBookmarkContentFromParagraph(WParagraph aPar, string aBookmarkName)
			{
				// Only content between the start and end marks in this one paragraph is removed,
				// and the marks stay. It returns false when either mark is not in the paragraph.
				int bmStartPos = WordUtility.GetBookmarkEntityPosition(aPar, EntityType.BookmarkStart, aBookmarkName);
				int bmEndPos = WordUtility.GetBookmarkEntityPosition(aPar, EntityType.BookmarkEnd, bmStartPos, aBookmarkName);
				if (bmStartPos != -1 && bmEndPos != -1)
				{
					// Removal goes from the end toward the start so indices below the cursor stay
					// valid.
					for (int i = bmEndPos - 1; i > bmStartPos; i--)
						aPar.ChildEntities.RemoveAt(i);
					return true;
				}
				return false;
			}

			protected void ReplaceBookmarkContent(string aBookmarkName, RenderableInfoBase aRenderableItemInfo)
			{
				bmNavi.MoveToBookmark(aBookmarkName);
				WParagraph aPar = ((ParagraphItem) bmNavi.CurrentBookmark.BookmarkStart).OwnerParagraph;
				int bmStartPos = -1;
				int bmEndPos = -1;

				// remove the current content between the bookmark's end and start marks
				for (int i = aPar.ChildEntities.Count - 1; i >= 0; i--)
				{
					Entity ent = aPar.ChildEntities[i];
					if (ent is BookmarkEnd && ((BookmarkEnd) ent).Name == aBookmarkName)
						bmEndPos = i;
					else if (bmEndPos != -1)
					{
						if (ent is BookmarkStart)
						{
							if (((BookmarkStart) ent).Name != aBookmarkName)
								continue;
							bmStartPos = i;
							break;
						}
						aPar.ChildEntities.RemoveAt(i);
					}
				}

				// New items are appended at the end of the paragraph and then moved one by one to
				// just after the bookmark start. Taking the last entity each time keeps their
				// order.
				int countBefore = aPar.ChildEntities.Count;
				aRenderableItemInfo.InsertItem(aPar);
				int addedCount = aPar.ChildEntities.Count - countBefore;

				// move the newly added entities right after the bookmark start
				for (int i = 0; i < addedCount; i++)
				{
					IEntity lastEnt = aPar.ChildEntities[aPar.ChildEntities.Count - 1];
					// If InsertItem added bookmark marks of its own, an end is dropped and a start
					// ends the move, so the old marks are not duplicated.
					if (lastEnt is BookmarkEnd)
						aPar.ChildEntities.Remove(lastEnt);
					else if (lastEnt is BookmarkStart)
					{
						aPar.ChildEntities.Remove(lastEnt);
						return;
					}
					else
						aPar.ChildEntities.Insert(bmStartPos + 1, lastEnt);
				}
			}

			protected virtual void InsertItem()
			{
			}
		}
		#endregion

		#region TextRange
		internal class TextRangeRenderer : WordRendererBase
		{
			internal TextRangeRenderer(AlfaModelSource aMS, WordDocument aDocument) : base(aMS, aDocument) { return; }

			internal void Render(TextRangeInfo aTextRangeInfo, IWParagraph aParagraph)
			{
				RenderTextRange(aTextRangeInfo, (WParagraph) aParagraph, string.Empty, false);
			}

			internal void Render(TextRangeInfo aTextRangeInfo, string aBookmarkName)
			{
				ValidateBookmark(bmNavi, aBookmarkName);
				WParagraph parent = ((ParagraphItem) bmNavi.CurrentBookmark.BookmarkStart).OwnerParagraph;
				RenderTextRange(aTextRangeInfo, parent, aBookmarkName, true);
			}

			private void RenderTextRange(TextRangeInfo aTextRangeInfo, WParagraph aParagraph, string aBookmarkName, bool bDeleteContent)
			{
				// With no bookmark, text goes after the last item, since startPos becomes Count
				// after the increment below.
				int startPos = aParagraph.ChildEntities.Count - 1;

				WTextRange originalRange = null;
				if (!string.IsNullOrEmpty(aBookmarkName))
				{
					startPos = WordUtility.GetBookmarkEntityPosition(aParagraph, EntityType.BookmarkStart, aBookmarkName);
					int startWTRPos = WordUtility.GetEntityPosition(aParagraph, EntityType.TextRange, startPos);
					// The first text range at or after the bookmark start supplies the formatting,
					// so new text looks like the text it replaces.
					int actualPos = Math.Max(startPos, startWTRPos);
					originalRange = (WTextRange)aParagraph.ChildEntities[actualPos];
				}
				else
				{
					// pick the text range that follows a bookmark-start
					for (int i = 0; i < aParagraph.Items.Count; i++)
					{
						if (!(aParagraph.Items[i] is BookmarkStart))
							continue;
						for (int j = i + 1; j < aParagraph.Items.Count; j++)
						{
							if (aParagraph.Items[j] is WTextRange)
								originalRange = (WTextRange) aParagraph.Items[j];
						}
					}
				}

				WCharacterFormat defCharFormatForParagraph = null;
				if (originalRange != null)
					defCharFormatForParagraph = WordUtility.CloneCharacterFormat(originalRange.CharacterFormat);

				if (bDeleteContent)
					DeleteBookmarkContentFromParagraph(aParagraph, aBookmarkName);

				for (int i = 0; i < aTextRangeInfo.Count; i++)
				{
					WTextRange newWTR = new WTextRange(document);
					TextInfo ti = aTextRangeInfo[i];
					newWTR.Text = ti.Text;
					// When there is a reference range, every new range shares that one cloned
					// format object.
					WCharacterFormat wcf = defCharFormatForParagraph ?? new WCharacterFormat(document);
					if (ti.TextStyleOptions != TextStyleOptions.None)
					{
						if ((ti.TextStyleOptions & TextStyleOptions.BackColor) == TextStyleOptions.BackColor)
							wcf.TextBackgroundColor = ti.CharacterFormat.TextBackgroundColor;
						if ((ti.TextStyleOptions & TextStyleOptions.ForeColor) == TextStyleOptions.ForeColor)
							wcf.TextColor = ti.CharacterFormat.TextColor;
						if ((ti.TextStyleOptions & TextStyleOptions.Font) == TextStyleOptions.Font && ti.CharacterFormat.Font != null)
						{
							wcf.Font = ti.CharacterFormat.Font;
							wcf.FontName = ti.CharacterFormat.FontName;
							wcf.FontNameBidi = ti.CharacterFormat.FontNameBidi;
							wcf.FontSize = ti.CharacterFormat.FontSize;
							wcf.FontSizeBidi = ti.CharacterFormat.FontSizeBidi;
						}
						if ((ti.TextStyleOptions & TextStyleOptions.Style) == TextStyleOptions.Style)
						{
							wcf.AllCaps = ti.CharacterFormat.AllCaps;
							wcf.Bidi = ti.CharacterFormat.Bidi;
							wcf.Bold = ti.CharacterFormat.Bold;
							wcf.BoldBidi = ti.CharacterFormat.BoldBidi;
							wcf.CharacterSpacing = ti.CharacterFormat.CharacterSpacing;
							wcf.DoubleStrike = ti.CharacterFormat.DoubleStrike;
							wcf.Emboss = ti.CharacterFormat.Emboss;
							wcf.Engrave = ti.CharacterFormat.Engrave;
							wcf.Hidden = ti.CharacterFormat.Hidden;
							wcf.HighlightColor = ti.CharacterFormat.HighlightColor;
							wcf.Italic = ti.CharacterFormat.Italic;
							wcf.ItalicBidi = ti.CharacterFormat.ItalicBidi;
							wcf.OutLine = ti.CharacterFormat.OutLine;
							wcf.Position = ti.CharacterFormat.Position;
							wcf.Shadow = ti.CharacterFormat.Shadow;
							wcf.SmallCaps = ti.CharacterFormat.SmallCaps;
							wcf.Strikeout = ti.CharacterFormat.Strikeout;
							wcf.SubSuperScript = (Syncfusion.DocIO.DLS.SubSuperScript)ti.CharacterFormat.SubSuperScript;
							wcf.UnderlineStyle = (Syncfusion.DocIO.DLS.UnderlineStyle)ti.CharacterFormat.UnderlineStyle;
						}
						if (ti.CharacterFormat.EnsureTransparentBg)
							wcf.TextBackgroundColor = Color.FromArgb(00, 00, 00, 00);
					}
					newWTR.ApplyCharacterFormat(wcf);

					// startPos moves one further each pass, and i is added as well, so each new
					// range lands past the ones already inserted.
					if (startPos < 0)
						startPos = 0;
					else
						startPos++;
					aParagraph.Items.Insert(startPos + i, newWTR);

					// Each range but the last is followed by a line break range, inserted right
					// after the text just added.
					if (i != aTextRangeInfo.Count - 1)
					{
						newWTR = new WTextRange(document);
						newWTR.Text = "\r\n";
						aParagraph.Items.Insert(startPos + i + 1, newWTR);
					}
				}
			}

			internal static void ValidateBookmark(BookmarksNavigator bmNavi, string aBookmarkName)
			{
				bmNavi.MoveToBookmark(aBookmarkName);
				WParagraph parent = ((ParagraphItem) bmNavi.CurrentBookmark.BookmarkStart).OwnerParagraph;
				int bmStartPos = WordUtility.GetBookmarkEntityPosition(parent, EntityType.BookmarkStart, aBookmarkName);
				int bmEndPos = WordUtility.GetBookmarkEntityPosition(parent, EntityType.BookmarkEnd, bmStartPos, aBookmarkName);
				// Template bookmarks must start and end in the same paragraph.
				if (bmStartPos == -1 || bmEndPos == -1)
				{
					throw new AlfaCoreException(
						string.Format(Tr.Translate("Bookmark {0} is spread across two or more paragraphs and cannot be processed."), aBookmarkName));
				}
				StringBuilder bookmarkContents = new StringBuilder();
				// Only plain text may sit between the marks, and that text must equal the bookmark
				// name exactly. For bookmark "Total" the template must read "Total".
				for (int i = bmStartPos + 1; i < bmEndPos; i++)
				{
					if (parent[i] is WTextRange)
						bookmarkContents.Append(((WTextRange) parent[i]).Text);
					else
					{
						throw new AlfaCoreException(
							string.Format(Tr.Translate("Bookmark {0} has content of other type then expected (text only allowed)."), aBookmarkName));
					}
				}

				if (bookmarkContents.ToString() != aBookmarkName)
				{
					throw new AlfaCoreException(
						string.Format(Tr.Translate("Bookmark {0} has content that does not match the bookmark's name.") + "\r\n" +
									  Tr.Translate("Bookmarked text and bookmark name must be identical."), aBookmarkName));
				}
			}
		}
		#endregion

		#region PictureRenderer
		internal class PictureRenderer : WordRendererBase
		{
			internal PictureRenderer(AlfaModelSource aMS, WordDocument aDocument, float aLineSpacing) : base(aMS, aDocument, aLineSpacing)
			{
			}

			internal void Render(PictureInfo aPictInfo, IWParagraph aParagraph)
			{
				bool bInCell = aParagraph.IsInCell;
				AdjustPictureSize(aPictInfo);
				aPictInfo.InsertItem(aParagraph);
				// Inside table cells no extra paragraph is added, so the cell is not stretched by
				// a blank line.
				if (!bInCell && aPictInfo.InsertParagraphAfter)
					AddParagraph();
			}

			internal void Render(PictureInfo aPictInfo, string aBookmarkName)
			{
				bmNavi.MoveToBookmark(aBookmarkName);
				WParagraph parent = ((ParagraphItem) bmNavi.CurrentBookmark.BookmarkStart).OwnerParagraph;
				// Bookmarked pictures in table cells keep their size.
				if (parent != null && !parent.IsInCell)
					AdjustPictureSize(aPictInfo);
				ReplaceBookmarkContent(aBookmarkName, aPictInfo);
			}

			private void AdjustPictureSize(PictureInfo aPictInfo)
			{
				float maxWidth = section.PageSetup.ClientWidth;
				if (!aPictInfo.LayoutSize.IsEmpty)
					maxWidth = aPictInfo.LayoutSize.Width;
				// Padding is taken off the limit on both sides. LayoutSize, when set, replaces the
				// page body as the limit, as it does for pictures laid out in table cells.
				maxWidth -= aPictInfo.Padding.Left;
				maxWidth -= aPictInfo.Padding.Right;

				float maxHeight = section.PageSetup.PageSize.Height - section.PageSetup.Margins.Top - section.PageSetup.Margins.Bottom;
				if (!aPictInfo.LayoutSize.IsEmpty)
					maxHeight = aPictInfo.LayoutSize.Height;
				maxHeight -= aPictInfo.Padding.Top;
				maxHeight -= aPictInfo.Padding.Bottom;

				// pixels to points
				float width = aPictInfo.Size.Width * 72F / 96F;
				float height = aPictInfo.Size.Height * 72F / 96F;
				float widthRatio = maxWidth / width;
				// Two line spacings are kept free below the picture, so the height limit is the
				// page body minus 2 × lineSpacing. With a 700-point body and a spacing of 10, 680
				// points are left.
				float heightRatio = (maxHeight - lineSpacing * 2F) / height;
				// The smaller ratio wins, so the scaled picture fits both limits at once. A 600 by
				// 300 point picture in a 450 by 680 space gives 0.75 and 2.27, and 0.75 is used.
				float ratio = Math.Min(widthRatio, heightRatio);
				// ShrinkOnOverflow scales only when the picture is too big (ratio below 1).
				// ExpandToPage always scales, so a small picture grows to fill the page. Any other
				// mode leaves the converted size as it is.
				if ((aPictInfo.LayoutMode == PictureLayoutMode.ShrinkOnOverflow && ratio < 1F) || aPictInfo.LayoutMode == PictureLayoutMode.ExpandToPage)
				{
					height *= ratio;
					width *= ratio;
				}
				// The new size is truncated to whole units and stored back on the PictureInfo. The
				// caller's object is changed, not copied.
				aPictInfo.Size = new Size((int) width, (int) height);
			}
		}
		#endregion

		#region FormField
		internal class FormFieldRenderer : WordRendererBase
		{
			internal FormFieldRenderer(AlfaModelSource aMS, WordDocument aDocument) : base(aMS, aDocument) { return; }

			internal void Render(CheckBoxFormFieldInfo aFormFieldInfo, IWParagraph aParagraph)
			{
				WCheckBox newProp = aParagraph.AppendCheckBox(aFormFieldInfo.Name, aFormFieldInfo.Checked);
				aFormFieldInfo.ApplyPropertiesToObject(newProp);
			}

			internal void Render(CheckBoxFormFieldInfo aFormFieldInfo, string aBookmarkName)
			{
				ReplaceBookmarkContent(aBookmarkName, aFormFieldInfo);
			}

			internal void SetNewValues(CheckBoxFormFieldInfo aFormFieldInfo, string aBookmarkName)
			{
				WParagraph aPar = GetBookmarkParagraph(aBookmarkName);
				if (aPar == null)
					throw new AlfaCoreException(string.Format(Tr.Translate("The check box '{0}' was not found in the document"), aBookmarkName));
				ReplaceBookmarkContent(aBookmarkName, aFormFieldInfo);
			}

			internal void Render(DropDownBoxFormFieldInfo aFormFieldInfo, IWParagraph aParagraph)
			{
				WDropDownFormField newProp = aParagraph.AppendDropDownFormField(aFormFieldInfo.Name);
				aFormFieldInfo.ApplyPropertiesToObject(newProp);
			}

			internal void Render(DropDownBoxFormFieldInfo aFormFieldInfo, string aBookmarkName)
			{
				ReplaceBookmarkContent(aBookmarkName, aFormFieldInfo);
			}

			internal void SetNewValues(DropDownBoxFormFieldInfo aFormFieldInfo, string aBookmarkName)
			{
				WParagraph aPar = GetBookmarkParagraph(aBookmarkName);
				if (aPar == null)
					throw new AlfaCoreException(string.Format(Tr.Translate("The dropdown box '{0}' was not found in the document"), aBookmarkName));
				ReplaceBookmarkContent(aBookmarkName, aFormFieldInfo);
			}

			internal void Render(TextBoxFormFieldInfo aFormFieldInfo, IWParagraph aParagraph)
			{
				WTextFormField newProp = aParagraph.AppendTextFormField(aFormFieldInfo.Name, aFormFieldInfo.Text);
				aFormFieldInfo.ApplyPropertiesToObject(newProp);
			}

			internal void Render(TextBoxFormFieldInfo aFormFieldInfo, string aBookmarkName)
			{
				ReplaceBookmarkContent(aBookmarkName, aFormFieldInfo);
			}

			internal void SetNewValues(TextBoxFormFieldInfo aFormFieldInfo, string aBookmarkName)
			{
				WParagraph aPar = GetBookmarkParagraph(aBookmarkName);
				if (aPar == null)
					throw new AlfaCoreException(string.Format(Tr.Translate("The text box '{0}' was not found in the document"), aBookmarkName));
				ReplaceBookmarkContent(aBookmarkName, aFormFieldInfo);
			}
		}
		#endregion

		#region DataSetTableRenderer
		internal class DataSetTableRenderer : TableRenderer
		{
			AlfaDataSet dataSet;
			AlfaDataSetColInfoArray endColumns;
			TableMetaInfo metaInfo;

			internal DataSetTableRenderer(AlfaModelSource aMS, WordDocument aDocument, Font aFont, float aLineSpacing) : base(aMS, aDocument, aFont, aLineSpacing)
			{
			}

			/// <summary>
			/// Renders a table on the last created section.
			/// </summary>
			internal void Render(AlfaDataSet aDs)
			{
				if (aDs == null)
					throw new AlfaCoreException(Tr.Translate("Dataset to be rendered cannot be NULL."));
				// Nothing is rendered for a data set with no columns, no visible end columns, or
				// no rows when headers are off. A null data set throws instead.
				if (aDs.Columns == null || aDs.Columns.Count == 0)
					return;
				if (aDs.Info != null && aDs.Info.GetEndColumns().Count == 0)
					return;
				if (aDs.Rows.Count == 0 && !bIncludeHeader)
					return;

				dataSet = new AlfaDataSet();
				dataSet.CopyFrom(aDs);
				// Work is done on a copy with every row expanded, so the caller's data set and its
				// collapse state are left as they were.
				dataSet.ExpandAllRows();
				if (dataSet.Info == null)
					dataSet.CreateDefaultInfo();

				AlfaDataSetColInfoArray cols = dataSet.Info.Columns;
				// Hidden columns are removed from the copy before layout. The loop runs backwards
				// so removals do not shift the columns still to visit.
				for (int i = cols.Count - 1; i >= 0; i--)
				{
					AlfaDataSetColInfo col = cols[i];
					if (!col.IsVisible)
						dataSet.RemoveColumn(col.ColIndex);
				}

				// The page size is saved before the section may be enlarged for the table. If a
				// bigger page was used, a fresh section with the old size follows, so later
				// content returns to normal pages.
				SizeF aOldPageSize = section.PageSetup.PageSize;
				WCharacterFormat defaultCharacterFormat = GetCharacterFormat(section.Body);
				bool bNewSection = PreparePageForRendering(false);
				WTable table = (WTable) section.Body.AddTable();
				RenderTable(dataSet, defaultCharacterFormat, table);
				// A trailing paragraph after the table keeps later text out of the table body.
				AddParagraph();

				if (bNewSection)
				{
					section = document.AddSection();
					section.PageSetup.PageSize = aOldPageSize;
				}
			}

			/// <summary>
			/// Renders a table to be inserted, witin the provided bookmark position.
			/// </summary>
			/// <param name="aDs">DataSet to be rendered into a table</param>
			/// <param name="aBookmarkName">Name of the bookmark in with to render the table</param>
			/// <param name="bDeleteBookmarkContent">True if the contents within the bookmark are to be deleted.</param>
			internal void Render(AlfaDataSet aDs, string aBookmarkName, bool bDeleteBookmarkContent)
			{
				if (aDs == null)
					throw new AlfaCoreException(Tr.Translate("Dataset to be rendered cannot be NULL."));
				dataSet = new AlfaDataSet();
				dataSet.CopyFrom(aDs);
				dataSet.ExpandAllRows();
				if (dataSet.Info == null)
					dataSet.CreateDefaultInfo();

				bmNavi.MoveToBookmark(aBookmarkName);
				TextBodyPart tbPart = bmNavi.GetBookmarkContent();
				WCharacterFormat charFormat = GetCharacterFormat(tbPart);

				using (Bitmap srcBmp = new Bitmap(10, 10))
				{
					using (Graphics g = Graphics.FromImage(srcBmp))
					{
						// Layout needs a Graphics for text measuring, so a small throwaway bitmap
						// supplies one. Column widths are fitted to the page body width.
						dataSet.CreateLayout(g, defaultFont, defaultFont, (int) section.PageSetup.ClientWidth, true);
					}
				}

				WTable resultTable = RenderTable(dataSet, charFormat);
				if (bDeleteBookmarkContent)
				{
					bmNavi.DeleteBookmarkContent(true);
					TextBodyPart part = new TextBodyPart(document);
					part.BodyItems.Add(resultTable);
					bmNavi.ReplaceBookmarkContent(part);
				}
				else
				{
					// Without deleting content, an empty text range is inserted at the bookmark
					// first, and the table is placed after it.
					bmNavi.InsertParagraphItem(ParagraphItemType.TextRange);
					bmNavi.InsertTable(resultTable);
				}
			}

			/// <summary>
			/// Renders a table to be inserted within the provided table cell.
			/// </summary>
			/// <param name="aDs">DataSet to be rendered into a table</param>
			/// <param name="aCell">The table cell where the table is to inserted</param>
			/// <param name="aCellWidth">Maximum width that the table is allowed to have</param>
			internal void Render(AlfaDataSet aDs, WTableCell aCell, float aCellWidth)
			{
				dataSet = new AlfaDataSet();
				dataSet.CopyFrom(aDs);
				dataSet.ExpandAllRows();
				if (dataSet.Info == null)
					dataSet.CreateDefaultInfo();

				// Widths are fitted to the cell width passed in; the caller takes 20 points off
				// the cell to leave room.
				Bitmap bmp = new Bitmap(10, 10);
				Graphics gr = Graphics.FromImage(bmp);

				try
				{
					dataSet.CreateLayout(gr, defaultFont, defaultFont, (int) aCellWidth, true);
				}
				finally
				{
					gr.Dispose();
					bmp.Dispose();
				}

				WTable table = RenderTable(dataSet, null);
				aCell.Tables.Add(table);
			}

			/// <summary>
			/// Table information to be used to render the table
			/// </summary>
			internal TableMetaInfo MetaInfo
			{
				set { metaInfo = value; }
			}

			/// <summary>
			/// Makes the necessary changes to the section on which the DataSet is to be rendered
			/// </summary>
			/// <param name="bInserting">True if the table is meant to be inserted into a bookmark</param>
			/// <returns>True if a bigger page is needed</returns>
			private bool PreparePageForRendering(bool bInserting)
			{
				PageMargins pageMargins = TypeConverter.GetPageMargins(section.PageSetup.Margins);

				// maxColumnCompressionRatio (0.3 by default) is passed on to decide whether the
				// columns can be squeezed onto the current width or need a larger page.
				bool bNewSectionNeeded = Utility.NeedsBiggerPage(dataSet, defaultFont, section.PageSetup.ClientWidth, maxColumnCompressionRatio);
				endColumns = dataSet.Info.GetEndColumns();

				if (bNewSectionNeeded)
				{
					// Width is capped through MaxPageSizeDimension (1558). endColumns is passed by
					// ref, so the column widths are rewritten to fit the new page.
					float pageWidthForDataSet = Utility.GetPageWidthForDataSet(dataSet, metaInfo, MaxPageSizeDimension, pageMargins, defaultFont, ref endColumns);

					// If there are entities in the section body, a new section must be added to the document
					bool bNewSection = false;
					// A section body that holds only paragraphs can be resized in place. Any table
					// or other non-paragraph item forces a new section, so earlier content keeps
					// its page size.
					foreach (IEntity ent in section.Body.ChildEntities)
					{
						if (ent.EntityType != EntityType.Paragraph)
						{
							bNewSection = true;
							break;
						}
					}
					// When inserting into a bookmark the current section is always reused, because
					// the bookmark lives in it.
					if (bNewSection && !bInserting) // the current one can be used in this case.
						section = document.AddSection();

					float pageHeightForDataSet = Utility.GetPageHeightForDataSet(dataSet, metaInfo, pageMargins, defaultFont, MaxPageSizeDimension, 2, ref endColumns);
					SizeF newPageSize = new SizeF();
					newPageSize.Width = (pageWidthForDataSet + section.PageSetup.Margins.Left + section.PageSetup.Margins.Right);
					// The enlarged page is the data set's width and height plus the section
					// margins, plus iAuxBigPageHeight for slack at the bottom.
					newPageSize.Height = pageHeightForDataSet + section.PageSetup.Margins.Top + section.PageSetup.Margins.Bottom + iAuxBigPageHeight;
					section.PageSetup.PageSize = newPageSize;
				}
				else
					Utility.CalculateEndColumnWidth(dataSet, defaultFont, (int) section.PageSetup.ClientWidth, ref endColumns);

				return bNewSectionNeeded;
			}

			private WCharacterFormat GetCharacterFormat(TextBodyPart tbPart)
			{
				WCharacterFormat charFormat = null;
				foreach (Entity ent in tbPart.BodyItems)
				{
					if (ent.EntityType != EntityType.Paragraph)
						continue;
					foreach (ParagraphItem item in ((WParagraph) ent).Items)
					{
						if (item.EntityType == EntityType.TextRange)
						{
							charFormat = ((WTextRange) item).CharacterFormat;
							break;
						}
					}
				}

				return charFormat;
			}

			private WTable RenderTable(AlfaDataSet ds, WCharacterFormat charFormat)
			{
				return RenderTable(ds, charFormat, null);
			}

			private WTable RenderTable(AlfaDataSet ds, WCharacterFormat charFormat, WTable wordTable)
			{
				// defaultFont is borrowed for the length of this render and restored before
				// returning. Any early return added before the restore would leave the borrowed
				// font in place.
				Font orgFont = defaultFont; // keep this here so that once the method completes, the exporter's default font remains unaltered.
				if (charFormat != null && charFormat.Font != null)
					defaultFont = charFormat.Font;

				if (wordTable == null)
					wordTable = new WTable(document);

				if (ds.Info == null)
					ds.CreateDefaultInfo();
				endColumns = ds.Info.GetEndColumns();

				bool showRowNumbers = ds.Info.ShowRowNumbers;
				// With row numbers on, column 0 of every row is the number column, and every data
				// column index is shifted by one.
				int cellOffset = showRowNumbers ? 1 : 0;

				dataSet = ds;

				int iRows = ds.Rows.Count;
				int iColumns = endColumns.Count;
				int iHeaders = 0;
				if (bIncludeHeader)
					iHeaders = ds.Info.TreeDepth();

				float pageWidth = section.PageSetup.ClientWidth;
				RowFormat rowFormat = new RowFormat();
				if (metaInfo != null)
				{
					rowFormat.CellSpacing = metaInfo.CellSpacing;
					rowFormat.Paddings.Top = metaInfo.CellPadding.Top;
					rowFormat.Paddings.Left = metaInfo.CellPadding.Left;
					rowFormat.Paddings.Right = metaInfo.CellPadding.Right;
					rowFormat.Paddings.Bottom = metaInfo.CellPadding.Bottom;
					if (metaInfo.Borders != null)
						ApplyBorderProperties(rowFormat.Borders, metaInfo.Borders.TableOuterBorder);
				}
				else
				{
					rowFormat.Borders.BorderType = BorderStyle.Single;
					rowFormat.Borders.LineWidth = 1;
					rowFormat.Borders.Color = Color.Black;
					rowFormat.Paddings.All = 2;
				}

				// ResetCells runs only when there is at least one row and one column. The default
				// cell width pageWidth / iColumns would divide by zero columns. Each cell width is
				// overwritten per cell later.
				if (iRows + iHeaders > 0 && iColumns + cellOffset > 0)
					wordTable.ResetCells(iRows + iHeaders, iColumns + cellOffset, rowFormat, pageWidth / iColumns);

				int tempOffset = 0;
				if (bIncludeHeader)
					RenderHeaders(wordTable, !bDiscardFormat, charFormat, ds.Info.Columns, 0, cellOffset, ref tempOffset, metaInfo);

				for (int i = 0; i < dataSet.Rows.Count; i++)
				{
					AlfaDataSetRow row = dataSet.Rows[i];
					RenderRow(wordTable, bDiscardFormat, charFormat, bIncludeHeader, metaInfo, showRowNumbers, cellOffset, iHeaders, row, i);
				}
				defaultFont = orgFont;
				return wordTable;
			}

			private void RenderRow(WTable wordTable, bool bDiscardFormat, WCharacterFormat charFormat, bool bIncludeHeader, TableMetaInfo metaInfo,
								   bool bRowNumbers, int cellOffset, int iHeaders, AlfaDataSetRow aRow, int iTotalOffset)
			{
				for (int i = 0; i < endColumns.Count + cellOffset; i++)
				{
					AlfaDataSetCellInfo cellInfo = GetCellInfo(aRow, i, iTotalOffset);
					WordTableCellInfo wordCellInfo = GetWordCellInfo(ms, cellInfo, aRow, i, metaInfo, iTotalOffset);
					wordCellInfo.CharacterFormat = charFormat;

					// Data rows start below the header rows: row i of the data set is table row i
					// + iHeaders.
					WTableCell wordCell = (WTableCell) wordTable.Rows[iTotalOffset + iHeaders].Cells[i];
					if (!bRowNumbers || (bRowNumbers && i > 0))
					{
						// Each tree level indents the text by two spaces. A level-2 row gets four
						// leading spaces, but the row number cell never does.
						for (int j = 0; j < aRow.Level; j++)
							wordCellInfo.Datum = "  " + wordCellInfo.Datum;
					}

					wordCellInfo.Height = dataSet.Info.RowHeight;
					if (bRowNumbers && i == 0)
						wordCellInfo.Width = Utility.CalculateRowNumberColumnWidth(dataSet.Count, defaultFont);
					else
						wordCellInfo.Width = endColumns[i - cellOffset].Rectangle.Width;


					WParagraph tempPar = (WParagraph) wordCell.AddParagraph();
					RenderCell(wordCell, wordCellInfo, tempPar);
					if (!bDiscardFormat)
						ApplyCellStyle(wordCell, wordCellInfo, tempPar);

					TableBorderSide outerBorder = TableBorderSide.None;
					TableBorderInfo borders = null;
					if (metaInfo != null)
					{
						if (metaInfo.Borders != null)
						{
							borders = metaInfo.Borders;
							// Outer edges are marked per cell. The top edge goes on the first data
							// row only when there is no header, and the bottom edge goes on the
							// last data row.
							if (iTotalOffset == 0 && !bIncludeHeader)
								outerBorder |= TableBorderSide.Top;
							if (iTotalOffset == dataSet.Rows.Count - 1)
								outerBorder |= TableBorderSide.Bottom;
							if (i == 0)
								outerBorder |= TableBorderSide.Left;
							if (i == endColumns.Count + cellOffset - 1)
								outerBorder |= TableBorderSide.Right;
						}
					}
					if (borders == null)
						borders = TableBorderInfo.CreateDefaultBorderInfo();

					FormatCellBorder(wordCell, false, borders, outerBorder);
					wordCell.Width = wordCellInfo.Width;
				}
			}

			private void RenderCell(WTableCell cell, WordTableCellInfo wdCellInfo, WParagraph aParagraph)
			{
				cell.CellFormat.VerticalAlignment = wdCellInfo.VerticalAlignment;
				cell.CellFormat.TextDirection = wdCellInfo.GetTextDirection();
				aParagraph.ParagraphFormat.HorizontalAlignment = wdCellInfo.HorizontalAlignment;
				WTableRow ownerRow = cell.OwnerRow;
				// Row height is set once per row, from the first cell, so later cells do not
				// overwrite it.
				if (ownerRow.Cells.IndexOf(cell) == 0)
					ownerRow.Height = wdCellInfo.Height;

				// Icon cells hold only the picture; the text and form field handling below is
				// skipped.
				if (wdCellInfo.IsDatumIcon)
				{
					using (PictureInfo pi = new PictureInfo(wdCellInfo.Icon))
					{
						PictureRenderer.Render(pi, aParagraph);
					}
					return;
				}

				if (!wdCellInfo.IsColorOnly)
				{
					if (wdCellInfo.IsFormField)
					{
						switch (wdCellInfo.FormFieldType)
						{
							case WordFormFieldType.CheckBox:
								CheckBoxFormFieldInfo cbField = new CheckBoxFormFieldInfo();
								// A check box is checked exactly when the datum is "x", the marker
								// GetWordCellInfo writes for true.
								cbField.Checked = (wdCellInfo.Datum == "x");
								// The box size follows the cell font size, truncated, so a
								// 9.5-point font gives 9.
								cbField.CheckBoxSize = (int) wdCellInfo.Font.Size;
								FormFieldRenderer.Render(cbField, aParagraph);
								break;
							case WordFormFieldType.DropDownBox:
								DropDownBoxFormFieldInfo ddField = new DropDownBoxFormFieldInfo();
								ddField.SetValuesFromDataSet(wdCellInfo.ValueRange);
								ddField.SelectedValue = wdCellInfo.Datum;
								FormFieldRenderer.Render(ddField, aParagraph);
								break;
							case WordFormFieldType.TextBox:
								TextBoxFormFieldInfo tbField = new TextBoxFormFieldInfo();
								tbField.Text = wdCellInfo.Datum;
								FormFieldRenderer.Render(tbField, aParagraph);
								break;
						}
					}
					else
						aParagraph.AppendText(wdCellInfo.Datum);
				}
				else
					cell.CellFormat.BackColor = wdCellInfo.BackgroundColor;
			}

			private void RenderHeaders(WTable wordTable, bool bApllyCellStyle, WCharacterFormat charFormat, AlfaDataSetColInfoArray aColArray,
									   int iLevel, int cellOffset, ref int iCommChildren, TableMetaInfo metaInfo)
			{
				if (aColArray == null || aColArray.Count == 0)
					return;

				AlfaDataSetColInfoArray lastColArray = new AlfaDataSetColInfoArray();
				bool bHasChildren = false;
				int comChildren = 0;
				
				WTableRow wtRow = wordTable.Rows[iLevel];
				wtRow.IsHeader = true;

				TableBorderInfo borders = null;
				if (metaInfo != null)
					borders = metaInfo.Borders;

				TableBorderSide outerBorder = TableBorderSide.None;

				// The number column header is drawn only at the top call (cellOffset below 2).
				// After it, cellOffset becomes 1 so the real headers start in column 1.
				if (dataSet.Info.ShowRowNumbers && cellOffset < 2)
				{
					WTableCell cell = (WTableCell) wordTable[iLevel, 0];
					WordTableCellInfo wdRowCellInfo = new WordTableCellInfo();
					wdRowCellInfo.BackgroundColor = aColArray[0].BgColor;
					// A transparent header color falls back to the scheme header color, so the
					// number header is never left without a fill.
					if (wdRowCellInfo.BackgroundColor == Color.Transparent)
						wdRowCellInfo.BackgroundColor = AlfaGuiScheme.CurrentScheme.DSHeaderBackColor1;
					WParagraph par = (WParagraph) cell.AddParagraph();
					RenderCell(cell, wdRowCellInfo, par);
					cell.Width = Utility.CalculateRowNumberColumnWidth(dataSet.Count, defaultFont);
					if (bApllyCellStyle)
						ApplyCellStyle(cell, wdRowCellInfo, par);
					if (borders == null)
						borders = TableBorderInfo.CreateDefaultBorderInfo();
					outerBorder |= TableBorderSide.Left;
					if (iLevel == 0)
						outerBorder |= TableBorderSide.Top;
					FormatCellBorder(cell, true, borders, outerBorder);
					if (cellOffset == 0)
						cellOffset = 1;
				}

				int tempOffset = cellOffset;
				for (int i = 0; i < aColArray.Count; i++)
				{
					AlfaDataSetColInfo colInfo = aColArray[i];
					colInfo.RescanRectangle();

					WTableCell wordCell = wordTable[iLevel, cellOffset + i];

					lastColArray.Clear();
					colInfo.GetEndColumns(lastColArray);
					int intTotalChildcolCount = colInfo.Columns.Count;
					
					comChildren += intTotalChildcolCount;

					int mergeSpan = lastColArray.Count;
					// A column with children is a group header. Its cell is merged across the end
					// columns below it, and the children are drawn one level down.
					if (intTotalChildcolCount > 0)
					{
						bHasChildren = true;
						if (intTotalChildcolCount > 1)
						{
							for (int j = 0; j < mergeSpan - 1; j++)
							{
								if (j == 0)
									wordCell.CellFormat.HorizontalMerge = CellMerge.Start;
								else if (j < mergeSpan - 2)
									wordCell.CellFormat.HorizontalMerge = CellMerge.Continue;
								else
									wordCell.CellFormat.HorizontalMerge = CellMerge.None;
							}
						}
					}
					else
					{
						// When the last column on this level has no children, this level's column
						// count is added to the running total of leaf headers. Once that total
						// equals the number of end columns, surplus cells are trimmed.
						if (i == aColArray.Count - 1)
							iCommChildren += aColArray.Count;
					}

					WordTableCellInfo wdCellInfo = new WordTableCellInfo(colInfo, metaInfo);
					wdCellInfo.CharacterFormat = charFormat;
					WParagraph par = (WParagraph) wordCell.AddParagraph();
					RenderCell(wordCell, wdCellInfo, par);
					if (bApllyCellStyle)
						ApplyCellStyle(wordCell, wdCellInfo, par);
					outerBorder = TableBorderSide.None;
					if (borders != null)
					{
						if (iLevel == 0)
							outerBorder |= TableBorderSide.Top;

						if (!bHasChildren)
							outerBorder |= TableBorderSide.Bottom;
						if (i == 0)
							outerBorder |= TableBorderSide.Left;
						if (i == aColArray.Count - 1)
							outerBorder |= TableBorderSide.Right;
					}
					else
						borders = TableBorderInfo.CreateDefaultBorderInfo();
					FormatCellBorder(wordCell, true, borders, outerBorder);

					wordCell.Width = wdCellInfo.Width;
					// Header row height is set only from cells in the leftmost data position, so
					// nested calls do not overwrite it.
					if (cellOffset == 0 || (dataSet.Info.ShowRowNumbers && cellOffset == 1))
						wtRow.Height = wdCellInfo.Height;

					if (bHasChildren)
					{
						// Child headers start where the previous sibling's children ended; the
						// first child start comes from the column's position in the tree.
						if (i > 0)
							tempOffset += aColArray[i - 1].Columns.Count;
						else
							tempOffset = GetCellOffsetByColumn(colInfo);

						RenderHeaders(wordTable, bApllyCellStyle, charFormat, colInfo.Columns, iLevel + 1, tempOffset, ref iCommChildren, metaInfo);
					}
				}
				// Cells left over beyond the drawn headers are removed from the end of the row.
				// With 5 cells and 3 columns plus 1 number column, one cell is removed.
				if (iCommChildren == dataSet.Info.GetEndColumns().Count)
				{
					int maxCells = wordTable.Rows[iLevel].Cells.Count - (aColArray.Count + cellOffset);
					for (int i = 0; i < maxCells; i++)
					{
						WTableCell cell = wordTable.Rows[iLevel].Cells[wordTable.Rows[iLevel].Cells.Count - 1];
						wordTable.Rows[iLevel].Cells.Remove(cell);
					}
				}
			}

			private int GetCellOffsetByColumn(AlfaDataSetColInfo aColumn)
			{
				// Offset is the sum of child counts at the same depth in all top-level columns to
				// the left. Descent always follows the first child at each level.
				int offset = 0;
				AlfaDataSetColInfo col = aColumn;
				int level = 0;
				while (col.Parent != null)
				{
					col = col.Parent;
					level++;
				}
				int colIndex = dataSet.Info.Columns.IndexOf(col);
				if (colIndex > 0)
				{
					for (int i = 0; i < colIndex; i++)
					{
						col = dataSet.Info.Columns[i];
						for (int j = 0; j < level; j++)
							col = col.Columns[0];
						offset += col.Columns.Count;
					}
				}
				return offset;
			}

			private void ApplyCellStyle(WTableCell cell, WordTableCellInfo wdCellInfo, WParagraph aParagraph)
			{
				cell.CellFormat.BackColor = wdCellInfo.BackgroundColor;
				// Every text range in the paragraph gets the cell foreground color; the search
				// resumes after the last found position.
				int textRangePos = WordUtility.GetEntityPosition(aParagraph, EntityType.TextRange);
				while (textRangePos > -1)
				{
					WTextRange tr = (WTextRange) aParagraph.ChildEntities[textRangePos];
					// text color
					tr.CharacterFormat.TextColor = wdCellInfo.ForegroundColor;
					textRangePos = WordUtility.GetEntityPosition(aParagraph, EntityType.TextRange, textRangePos);
				}

				// font
				foreach (ParagraphItem pItem in aParagraph.Items)
				{
					if (pItem.EntityType == EntityType.TextRange)
					{
						WTextRange tr = (WTextRange) pItem;
						// A shared character format is applied only in "Normal" paragraphs; a
						// styled paragraph keeps its style and gets just the default font.
						if (wdCellInfo.CharacterFormat != null && aParagraph.StyleName == "Normal")
							tr.ApplyCharacterFormat(wdCellInfo.CharacterFormat);
						else
							tr.CharacterFormat.Font = defaultFont;
					}
				}
			}

			private AlfaDataSetCellInfo GetCellInfo(AlfaDataSetRow aRow, int iCol, int iTotalRowOffset)
			{
				AlfaDataSetCellInfo cellInfo = new AlfaDataSetCellInfo();
				AlfaDataSetColInfo col = null;
				if (iCol != -1)
				{
					if (dataSet.Info.ShowRowNumbers)
					{
						if (iCol == 0)
						{
							cellInfo.Tag = rowNumberColumnName;
							return cellInfo;
						}
						else
							iCol--;
					}

					// endColumns holds only visible leaf columns, so col.ColIndex (not iCol) is
					// used to read the row's data.
					col = endColumns[iCol];
					cellInfo = aRow.GetCellInfo(col.ColIndex);
					if (cellInfo == null)
					{
						cellInfo = new AlfaDataSetCellInfo();
						cellInfo.ReadOnly = col.ReadOnly;
						cellInfo.Range = col.Range;
						cellInfo.SubType = col.SubType;
						cellInfo.Alignment = col.Alignment;
						cellInfo.ValueFormat = col.ValueFormat;
					}
					else
						cellInfo = new AlfaDataSetCellInfo(cellInfo);
				}
				AlfaDataSetRowInfo rowInfo = aRow.RowInfo;
				// Font falls back from cell to column to row, with the row font winning over the
				// column font, and finally to the renderer's default font.
				if (cellInfo.Font == null)
				{
					if (col != null)
						cellInfo.Font = col.TextFont;
					if (rowInfo != null && rowInfo.Font != null)
						cellInfo.Font = rowInfo.Font;
				}
				// Colors fall back from cell to row to scheme. Transparent means "not set" at
				// every step.
				if (cellInfo.FgColor == Color.Transparent && rowInfo != null && rowInfo.FgColor != Color.Transparent)
					cellInfo.FgColor = rowInfo.FgColor;
				if (cellInfo.BgColor == Color.Transparent && rowInfo != null && rowInfo.BgColor != Color.Transparent)
					cellInfo.BgColor = rowInfo.BgColor;
				if (cellInfo.Font == null)
					cellInfo.Font = defaultFont;
				if (cellInfo.FgColor == Color.Transparent)
					cellInfo.FgColor = AlfaGuiScheme.CurrentScheme.DSForeColor;
				if (cellInfo.BgColor == Color.Transparent)
					cellInfo.BgColor = GetCellBackColor(iTotalRowOffset);

				return cellInfo;
			}

			private Color GetCellBackColor(int iRow)
			{
				Color cellBackColor = AlfaGuiScheme.CurrentScheme.DSBackColor1;

				if (AlfaGuiScheme.CurrentScheme.DSBackColor1 != AlfaGuiScheme.CurrentScheme.DSBackAlterColor1)
				{
					cellBackColor = AlfaGuiScheme.CurrentScheme.DSBackAlterColor1;
					// Rows alternate colors only when the two scheme colors differ. Even rows use
					// the alternate color and odd rows the base color, e.g. row 0 alternate, row 1
					// base.
					if (Math.IEEERemainder(iRow, 2) != 0)
						cellBackColor = AlfaGuiScheme.CurrentScheme.DSBackColor1;
				}
				return cellBackColor;
			}

			private void FormatCellBorder(WTableCell cell, bool bHeader, TableBorderInfo borders, TableBorderSide outerBorder)
			{
				CellFormat cf = cell.CellFormat;
				bool bTopOuter = ((outerBorder & TableBorderSide.Top) == TableBorderSide.Top);
				bool bLeftOuter = ((outerBorder & TableBorderSide.Left) == TableBorderSide.Left);
				bool bRightOuter = ((outerBorder & TableBorderSide.Right) == TableBorderSide.Right);
				bool bBottomOuter = ((outerBorder & TableBorderSide.Bottom) == TableBorderSide.Bottom);
				BorderInfo biSpec;

				// Sides marked outer get the outer border (header cells use HeaderBottomBorder at
				// the bottom); all other sides get the header or inner border.
				if (bTopOuter)	ApplyBorderProperties(cf.Borders.Top, borders.OuterBorder);
				if (bLeftOuter)	ApplyBorderProperties(cf.Borders.Left, borders.OuterBorder);
				if (bRightOuter) ApplyBorderProperties(cf.Borders.Right, borders.OuterBorder);
				if (bBottomOuter)
				{
					if (bHeader)
						ApplyBorderProperties(cf.Borders.Bottom, borders.HeaderBottomBorder);
					else
						ApplyBorderProperties(cf.Borders.Bottom, borders.OuterBorder);
				}

				biSpec = bHeader ? borders.HeaderBorder : borders.InnerBorder;

				if (!bTopOuter)		ApplyBorderProperties(cf.Borders.Top, biSpec);
				if (!bLeftOuter)	ApplyBorderProperties(cf.Borders.Left, biSpec);
				if (!bRightOuter)	ApplyBorderProperties(cf.Borders.Right, biSpec);
				if (!bBottomOuter)	ApplyBorderProperties(cf.Borders.Bottom, biSpec);
			}

			private WordTableCellInfo GetWordCellInfo(AlfaModelSource ms, AlfaDataSetCellInfo cellInfo, AlfaDataSetRow aRow, int iCol, TableMetaInfo metaInfo, int iTotalOffset)
			{
				// The number column is recognised by the tag set in GetCellInfo, not by its index.
				if (cellInfo.Tag is string && (string) cellInfo.Tag == rowNumberColumnName)
				{
					WordTableCellInfo wdLineInfo = new WordTableCellInfo();
					wdLineInfo.ForegroundColor = AlfaGuiScheme.CurrentScheme.DSForeColor;
					wdLineInfo.BackgroundColor = GetCellBackColor(iTotalOffset);

					wdLineInfo.Font = defaultFont;
					// Row numbers shown are 1-based: the first data row shows "1".
					wdLineInfo.Datum = (iTotalOffset + 1).ToString();
					wdLineInfo.SetHorizontalAlignment(HorizontalAlignment2.Right);

					return wdLineInfo;
				}

				int showRowNumber = dataSet.Info.ShowRowNumbers ? 1 : 0;
				WordTableCellInfo wordCellInfo = new WordTableCellInfo(cellInfo, metaInfo);
				HorizontalAlignment2 hAlignment = HorizontalAlignment2.Left;
				bool bAlignCell = false;
				// iCol counts the number column, so one is subtracted before indexing the end
				// columns when row numbers are shown.
				AlfaDataSetColInfo col = endColumns[iCol - showRowNumber];
				col.RescanRectangle();
				AlfaValue datum = aRow[col.ColIndex];
				wordCellInfo.Height = aRow.Height;
				wordCellInfo.Width = col.Rectangle.Width;

				AlfaDataSetColSubType colSubType = cellInfo.SubType;
				string colVF = cellInfo.ValueFormat;

				if (datum.Defined())
				{
					string datuString = string.Empty;
					switch (datum.Type)
					{
						case AlfaValueType.Real:
							try
							{
								double val = ((AlfaRealValue) datum).Datum;
								// Real values use the column's value format, or "N2" when there is
								// none, so 1234.5 prints as "1,234.50" in an English culture. A
								// bad format string is logged and leaves the text empty.
								datuString = val.ToString(colVF.HasContent() ? colVF : "N2");
							}
							catch (Exception ex)
							{
								LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
							}
							hAlignment = HorizontalAlignment2.Right;
							bAlignCell = true;
							break;
						case AlfaValueType.Integer:
							datuString = datum.ToString();
							hAlignment = HorizontalAlignment2.Right;
							bAlignCell = true;
							break;
						case AlfaValueType.Date:
						case AlfaValueType.DateTime:
						case AlfaValueType.Time:
							DateTime dt = ((AlfaDateTimeValue) datum).Datum;
							if (colVF.HasContent())
							{
								try
								{
									// A date format that throws is logged, and the cell text stays
									// empty (later turned into a single space).
									datuString = dt.ToString(colVF);
								}
								catch (Exception ex)
								{
									LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
								}
							}
							else
								datuString = datum.ToString();
							hAlignment = HorizontalAlignment2.Center;
							bAlignCell = true;
							break;
						case AlfaValueType.Boolean:
							{
								hAlignment = HorizontalAlignment2.Center;
								bAlignCell = true;
								bool bChecked = ((AlfaBoolValue) datum).Datum;
								// Read-only booleans print "x" or nothing. Editable ones become
								// check box form fields, and RenderCell reads the "x" back as the
								// checked state.
								if (cellInfo.ReadOnly)
								{
									if (bChecked)
										datuString = "x";
									else
										datuString = "";
								}
								else
								{
									wordCellInfo.FormFieldType = WordFormFieldType.CheckBox;
									if (bChecked)
										datuString = "x";
								}
							}
							break;
						default:
							datuString = datum.ToTranslatedString();
							break;
					}

					// Explicit cell Data overrides the formatted value and turns the datum into a
					// string value. Because of that, the Image/Color branch below is skipped when
					// Data is set.
					if (!string.IsNullOrEmpty(cellInfo.Data))
					{
						datum = new AlfaStrValue(cellInfo.Data);
						datuString = cellInfo.Data;
					}

					if (datum.Type == AlfaValueType.Picture || datum.Type == AlfaValueType.Color)
					{
						switch (colSubType)
						{
							case AlfaDataSetColSubType.Icon:
								Bitmap image = Utility.GetIcon(ms, datuString, colSubType);
								if (image != null)
								{
									wordCellInfo.Icon = Utility.GetImageBytes(image, ImageFormat.Png);
									image.Dispose();
								}
								break;
							case AlfaDataSetColSubType.Color:
								Color color = Utility.GetColorFromHtml(datuString);
								if (color != Color.Empty)
									wordCellInfo.BackgroundColor = color;
								wordCellInfo.IsColorOnly = true;
								break;
						}
						
						if (!cellInfo.ReadOnly)
						{
							if (cellInfo.Range != null)
							{
								wordCellInfo.FormFieldType = WordFormFieldType.DropDownBox;
								wordCellInfo.ValueRange = aRow.GetCellInfo(iCol).Range;
							}
							else
								wordCellInfo.FormFieldType = WordFormFieldType.TextBox;
						}
					}
					// Empty text becomes a single space, so the cell always receives a text range
					// and keeps its height.
					if(datuString == "")
						datuString = " ";

					wordCellInfo.Datum = datuString;
					if (bAlignCell)
						wordCellInfo.SetHorizontalAlignment(hAlignment);
				}
				else if (datum.Datum == null)
					wordCellInfo.Datum = " ";

				if (wordCellInfo.IsFormField)
				{
					// For uniqueness, the cell's form field is identified by the table index + the columns index + the rows index.
					wordCellInfo.FormFieldName = section.Tables.Count.ToString() + "-" + iCol.ToString() + "-" + iTotalOffset.ToString();
				}

				return wordCellInfo;
			}
		}
		#endregion

		#region TableRenderer
		internal abstract class TableRenderer : WordRendererBase, IDisposable
		{
			protected bool bDiscardFormat;
			protected Font defaultFont;
			protected float paragraphSpacing;
			protected const string rowNumberColumnName = "__RowNumberColumn";
			protected readonly float iAuxBigPageHeight;
			protected bool bIncludeHeader = true;
			protected PictureRenderer pRenderer;
			protected FormFieldRenderer ffRenderer;
			protected float maxColumnCompressionRatio = 0.3F;

			internal TableRenderer(AlfaModelSource aMS, WordDocument aDocument, Font aFont, float aLineSpacing) : base (aMS, aDocument, aLineSpacing)
			{
				defaultFont = new Font(aFont.FontFamily, aFont.Size, aFont.Style, aFont.Unit);
				lineSpacing = aLineSpacing;
				// Extra height added to an enlarged page: two line spacings plus the font size. A
				// spacing of 10 and a 9-point font add 29 points.
				iAuxBigPageHeight = aLineSpacing * 2 + aFont.Size;
			}

			internal bool DiscardFormat
			{
				set { bDiscardFormat = value; }
			}

			internal bool IncludeHeaders
			{
				set { bIncludeHeader = value; }
			}

			internal float MaxColumnCompressionRatio
			{
				set { maxColumnCompressionRatio = value; }
			}

			protected WCharacterFormat GetCharacterFormat(WTextBody aTextBody)
			{
				WCharacterFormat defaultCharacterFormat = null;
				if (!bDiscardFormat)
				{
					defaultCharacterFormat = new WCharacterFormat(document);
					defaultCharacterFormat.Font = defaultFont;
				}
				else if(aTextBody.Paragraphs.Count > 0)
				{
					// With formatting discarded, the first text range of the last paragraph gives
					// both the character format and the font, so the table matches the text around
					// it.
					foreach (ParagraphItem item in aTextBody.Paragraphs[aTextBody.Paragraphs.Count - 1].Items)
					{
						if (item.EntityType == EntityType.TextRange)
						{
							defaultCharacterFormat = ((WTextRange) item).CharacterFormat;
							defaultFont = defaultCharacterFormat.Font;
							break;
						}
					}
				}
				return defaultCharacterFormat;
			}

			protected Font GetSectionFont(IWSection aSection)
			{
				WTextBody tBody = aSection.Body;
				WCharacterFormat cFormat = null;

				// just pick the first text range and get the most recent font definition
				foreach (ParagraphItem item in tBody.Paragraphs[tBody.Paragraphs.Count - 1].Items)
				{
					if (item.EntityType == EntityType.TextRange)
					{
						cFormat = ((WTextRange) item).CharacterFormat;
						break;
					}
				}
				if (cFormat == null)
					return defaultFont;
				
				return cFormat.Font;
			}

			protected void ApplyBorderProperties(Border wBorder, BorderInfo userBorder)
			{
				BorderStyle borderStyle = TypeConverter.GetWordBorderStyle(userBorder.BorderStyle);

				wBorder.BorderType = borderStyle;
				wBorder.Color = userBorder.Color;
				wBorder.LineWidth = userBorder.LineWidth;
				wBorder.Shadow = userBorder.Shadow;
			}

			protected void ApplyBorderProperties(Borders wBorders, BorderInfo userBorder)
			{
				BorderStyle borderStyle = TypeConverter.GetWordBorderStyle(userBorder.BorderStyle);

				wBorders.BorderType = borderStyle;
				wBorders.Color = userBorder.Color;
				wBorders.LineWidth = userBorder.LineWidth;
				wBorders.Shadow = userBorder.Shadow;
			}

			protected PictureRenderer PictureRenderer
			{
				get
				{
					if (pRenderer == null)
						pRenderer = new PictureRenderer(ms, document, paragraphSpacing);
					return pRenderer;
				}
			}

			protected FormFieldRenderer FormFieldRenderer
			{
				get
				{
					if (ffRenderer == null) 
						ffRenderer = new FormFieldRenderer(ms, document);
					return ffRenderer;
				}
			}

			public void Dispose()
			{
				if (defaultFont != null)
					defaultFont.Dispose();
			}
		}
		#endregion

		#region LayoutTableRenderer
		internal class LayoutTableRenderer : TableRenderer
		{
			private int iCurrentRow;
			private DataSetTableRenderer dsRenderer;
			private TextRangeRenderer tRenderer;

			internal LayoutTableRenderer(AlfaModelSource aMS, WordDocument aDocument, Font aFont, float aLineSpacing)
				: base(aMS, aDocument, aFont, aLineSpacing)
			{
			}

			internal void Render(LayoutTableInfo aLayoutTable)
			{
				if (aLayoutTable.IsEmpty)
					return;

				// A copy of the layout table's font replaces the renderer's own font for all cells.
				Font ownFont = defaultFont;
				defaultFont = (Font) aLayoutTable.TableFont?.Clone();
				if (ownFont != null)
					ownFont.Dispose();
				WTable wordTable = (WTable) section.Body.AddTable();
				if (aLayoutTable.RowCount > 0 && aLayoutTable.ColumnCount > 0)
					wordTable.ResetCells(aLayoutTable.RowCount, aLayoutTable.ColumnCount);
				while (aLayoutTable.NextRow())
				{
					RenderRow(wordTable, aLayoutTable.CurrentRow, iCurrentRow);
					iCurrentRow++;
				}
			}

			protected void ApplyCellProperty(WTableCell aCell, LayoutTableCellDef aCellDef)
			{
				Syncfusion.DocIO.DLS.HorizontalAlignment wordHorAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Left;
				switch (aCellDef.ControlDef.Font.HorAlign)
				{
					case HorAlignment.Center:
						wordHorAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Center;
						break;
					case HorAlignment.Right:
						wordHorAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Right;
						break;
				}
				if (aCell.LastParagraph == null)
					aCell.AddParagraph();
				aCell.LastParagraph.ParagraphFormat.HorizontalAlignment = wordHorAlignment;
				Syncfusion.DocIO.DLS.VerticalAlignment wordVertAlign = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;
				switch (aCellDef.ControlDef.Font.VerAlign)
				{
					case VerAlignment.Top:
						wordVertAlign = Syncfusion.DocIO.DLS.VerticalAlignment.Top;
						break;
					case VerAlignment.Bottom:
						wordVertAlign = Syncfusion.DocIO.DLS.VerticalAlignment.Bottom;
						break;
				}
				aCell.CellFormat.VerticalAlignment = wordVertAlign;

				AlfaControlStyle cellStyle = aCellDef.Style;
				if (cellStyle == null)
					return;
				aCell.CellFormat.Borders.Bottom.BorderType = BorderStyle.Single;
				aCell.CellFormat.Borders.Bottom.Color = cellStyle.BorderBottom.Color;
				aCell.CellFormat.Borders.Bottom.LineWidth = cellStyle.BorderBottom.Border;
				// A border width of 0 turns the side off even though it was first set to single.
				if (cellStyle.BorderBottom.Border == 0)
					aCell.CellFormat.Borders.Bottom.BorderType = BorderStyle.None;
				aCell.CellFormat.Borders.Top.BorderType = BorderStyle.Single;
				aCell.CellFormat.Borders.Top.Color = cellStyle.BorderTop.Color;
				aCell.CellFormat.Borders.Top.LineWidth = cellStyle.BorderTop.Border;
				if (cellStyle.BorderTop.Border == 0)
					aCell.CellFormat.Borders.Top.BorderType = BorderStyle.None;
				aCell.CellFormat.Borders.Left.BorderType = BorderStyle.Single;
				aCell.CellFormat.Borders.Left.Color = cellStyle.BorderLeft.Color;
				aCell.CellFormat.Borders.Left.LineWidth = cellStyle.BorderLeft.Border;
				if (cellStyle.BorderLeft.Border == 0)
					aCell.CellFormat.Borders.Left.BorderType = BorderStyle.None;
				aCell.CellFormat.Borders.Right.BorderType = BorderStyle.Single;
				aCell.CellFormat.Borders.Right.Color = cellStyle.BorderRight.Color;
				aCell.CellFormat.Borders.Right.LineWidth = cellStyle.BorderRight.Border;
				if (cellStyle.BorderRight.Border == 0)
					aCell.CellFormat.Borders.Right.BorderType = BorderStyle.None;

				aCell.CellFormat.Paddings.Bottom = cellStyle.Padding.Bottom;
				aCell.CellFormat.Paddings.Top = cellStyle.Padding.Top;
				aCell.CellFormat.Paddings.Left = cellStyle.Padding.Left;
				aCell.CellFormat.Paddings.Right = cellStyle.Padding.Right;
				foreach (ParagraphItem item in aCell.LastParagraph.Items)
				{
					if (item.EntityType == EntityType.TextRange)
					{
						WTextRange charFormat = (WTextRange) item;
						charFormat.CharacterFormat.Font = cellStyle.Font.CreateFont();
						charFormat.CharacterFormat.TextColor = cellStyle.Font.Color;
					}
				}

				// Cells of type "Presentation" take the scheme view color rather than the style's
				// color.
				if (aCellDef.ControlDef.Type == "Presentation")
					aCell.CellFormat.BackColor = AlfaGuiScheme.CurrentScheme.ViewBackColor;
				else
					aCell.CellFormat.BackColor = cellStyle.BgColor;
			}

			private void RenderRow(WTable wordTable, List<LayoutTableCellDef> aRow, int iCurrentRow)
			{
				float totalCmWidth = 0;
				// Row height starts at a minimum of 16, and each cell height is divided by 2.6666
				// before comparing, so a cell of 80 gives 30.
				float maxCmHeight = 16;
				for (int i = 0; i < aRow.Count; i++)
				{
					LayoutTableCellDef cell = aRow[i];
					totalCmWidth += cell.Width;
					maxCmHeight = Math.Max(maxCmHeight, cell.Height / 2.6666f);
				}
				// Cell widths scale so the row fills the page body. Widths of 2 and 6 on a
				// 400-point body give 100 and 300.
				float factor = section.PageSetup.ClientWidth / totalCmWidth;
				for (int i = 0; i < aRow.Count; i++)
				{
					LayoutTableCellDef cellInfo = aRow[i];
					WTableCell wordCell = wordTable.Rows[iCurrentRow].Cells[cellInfo.ColIndex];
					RenderCell(cellInfo, wordCell, cellInfo.Width * factor, maxCmHeight);
				}
				for (int i = 0; i < aRow.Count; i++)
				{
					LayoutTableCellDef cellInfo = aRow[i];
					WTableRow wtr = wordTable.Rows[iCurrentRow];
					// Spanned cells merge starting at ColIndex; each merged cell gets the row's
					// background and style.
					for (int j = 0; j < cellInfo.ColSpan; j++)
					{
						WTableCell wordCell = wtr.Cells[cellInfo.ColIndex + j];
						if (j == 0)
							wordCell.CellFormat.HorizontalMerge = CellMerge.Start;
						else
							wordCell.CellFormat.HorizontalMerge = CellMerge.Continue;
						wordCell.CellFormat.BackColor = cellInfo.ControlDef.BgColor;
						ApplyCellProperty(wordCell, cellInfo);
					}
				}
				// Rows use "at least" height, so content taller than the minimum still grows the
				// row.
				wordTable.Rows[iCurrentRow].HeightType = TableRowHeightType.AtLeast;
				wordTable.Rows[iCurrentRow].Height = maxCmHeight;
			}

			private void RenderCell(LayoutTableCellDef aCellDef, WTableCell aCell, float anEndWidth, float anEndHeight)
			{
				for (int i = 0; i < aCellDef.Objects.Count; i++)
				{
					object o = aCellDef.Objects[i];
					if (o is string)
					{
						IWParagraph oorp = aCell.LastParagraph;
						if (oorp == null)
							oorp = aCell.AddParagraph();
						oorp.AppendText((string) o);
					}
					// A string is never a Uri, so a string object falls through this chain without
					// matching.
					if (o is Uri)
					{
						IWParagraph oorp = aCell.LastParagraph;
						if (oorp == null)
							oorp = aCell.AddParagraph();
						Uri uri = o as Uri;
						oorp.AppendHyperlink(uri.AbsoluteUri, uri.AbsoluteUri, HyperlinkType.WebLink);
					}
					else if (o is Bitmap)
					{
						IWParagraph oorp = aCell.LastParagraph;
						if (oorp == null)
							oorp = aCell.AddParagraph();
						AlfaPadding padd = aCellDef.Style.Padding;
						PictureInfo pi = new PictureInfo((Bitmap) o);
						// Pictures larger than 22 in either dimension get 8 extra padding on the
						// left and right.
						if (pi.Size.Width > 22 || pi.Size.Height > 22)
							pi.Padding = new AlfaPadding(padd.Left + 8, padd.Top, padd.Right + 8, padd.Bottom);
						pi.LayoutSize =
							new Size((int) anEndWidth, (int) anEndHeight);
						PictureRenderer.Render(pi, oorp);
					}
					else if (o is AlfaDataSet)
					{
						// Nested tables fill the cell with no padding; 20 points are taken off the
						// width to leave room.
						aCell.CellFormat.Paddings.All = 0;
						AlfaDataSet set = (AlfaDataSet) o;
						DataSetRenderer.Render(set, aCell, anEndWidth - 20);
					}
				}
			}

			protected DataSetTableRenderer DataSetRenderer
			{
				get
				{
					if (dsRenderer == null)
						dsRenderer = new DataSetTableRenderer(ms, document, defaultFont, lineSpacing);
					return dsRenderer;
				}
			}

			protected TextRangeRenderer TextRangeRenderer
			{
				get
				{
					if (tRenderer == null) 
						tRenderer = new TextRangeRenderer(ms, document);
					return tRenderer;
				}
			}
		}
		#endregion
		#endregion
	}

	#endregion
}
