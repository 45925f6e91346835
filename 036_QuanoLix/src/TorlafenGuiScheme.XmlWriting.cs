/*
 * Writes a GUI scheme out as one XML element and manages the scheme's three logo images. WriteXml
 * first writes the scheme's plain settings as attributes on that element: colors in HTML notation,
 * booleans and numbers through XmlConvert, and strings and ToString values as they are. It then
 * adds child elements for the font, the logos (as PNG bytes in BinHex) and the nested style
 * objects, each of which writes itself. AddImage loads a logo from disk into a field the caller
 * passes by reference. WriteResourceFiles exports the loaded logos as PNG files and records their
 * relative paths. The rest are serialization filters that always return true and two small static
 * helpers.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace QuanoLix
{
	public partial class AlfaGuiScheme : AlfaObjectDef, IComparable, IIxviDexInfo, IAlfaXmlSerializable, IDisposable
	{
		/// <summary>
		/// The order of steps is fixed: open the element, write every attribute, then write the
		/// child elements, then close. An XmlWriter rejects an attribute once element content has
		/// started, so any new attribute must go above the appFont call. xmlWriter is also passed
		/// to WriteImageXml, whose parameter is an XmlTextWriter, so AlfaXmlWriter must convert to
		/// that type implicitly.
		/// </summary>
		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{
			// Everything below stays inside this element until the WriteEndElement at the end of
			// the method.
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Guid", guid);
			// XmlConvert.ToString(bool) writes lowercase "true" or "false", unlike bool.ToString,
			// which gives "True" or "False".
			xmlWriter.WriteAttributeString("Default", XmlConvert.ToString(bDefault));
			// ColorTranslator.ToHtml writes a known color by its name (Color.Red gives "Red") and
			// any other color as "#RRGGBB". The alpha channel is not kept, so a half-transparent
			// custom color comes back fully opaque.
			xmlWriter.WriteAttributeString("AppHeaderBackColor", ColorTranslator.ToHtml(appHeaderBackColor));
			xmlWriter.WriteAttributeString("AppHeaderForeColor", ColorTranslator.ToHtml(appHeaderForeColor));
			xmlWriter.WriteAttributeString("PlaceholderTextColor", ColorTranslator.ToHtml(placeholderTextColor));
			xmlWriter.WriteAttributeString("TextInputControlsForeColor", ColorTranslator.ToHtml(textInputControlsForeColor));
			xmlWriter.WriteAttributeString("AppHeaderBtnBackColorDropDownShown", ColorTranslator.ToHtml(appHeaderBtnBackColorDropDownShown));
			xmlWriter.WriteAttributeString("AppHeaderBtnForeColorDropDownShown", ColorTranslator.ToHtml(appHeaderBtnForeColorDropDownShown));
			xmlWriter.WriteAttributeString("UserMenuCaptionFromClassSetting", XmlConvert.ToString(bUserMenuCaptionFromClassSetting));
			xmlWriter.WriteAttributeString("AppHeaderBtnImgHome", appHeaderBtnImgHome);
			xmlWriter.WriteAttributeString("AppHeaderBtnImgBookmark", appHeaderBtnImgBookmark);
			xmlWriter.WriteAttributeString("AppHeaderBtnImgBookmarkCurrentView", appHeaderBtnImgBookmarkCurrentView);
			xmlWriter.WriteAttributeString("AppHeaderBtnImgDesigners", appHeaderBtnImgDesigners);
			xmlWriter.WriteAttributeString("AppHeaderBtnImgMetamodel", appHeaderBtnImgMetamodel);
			xmlWriter.WriteAttributeString("AppHeaderBtnImgUser", appHeaderBtnImgUser);
			xmlWriter.WriteAttributeString("AppHeaderBtnImgHelp", appHeaderBtnImgHelp);
			xmlWriter.WriteAttributeString("AppHeaderDDSignImg", appHeaderDDSignImg);
			xmlWriter.WriteAttributeString("AppHeaderSubmenuRightArrowImg", appHeaderSubmenuRightArrowImg);
			xmlWriter.WriteAttributeString("AppHeaderMnuImgShowBookmark", appHeaderMnuImgShowBookmark);
			xmlWriter.WriteAttributeString("AppHeaderMnuImgBmkTreeRoot", appHeaderMnuImgBmkTreeRoot);
			xmlWriter.WriteAttributeString("AppHeaderMnuImgCreateBookmark", appHeaderMnuImgCreateBookmark);
			xmlWriter.WriteAttributeString("AppHeaderMnuImgSendExprView", appHeaderMnuImgSendExprView);
			xmlWriter.WriteAttributeString("AppHeaderMnuImgEditSplashScreen", appHeaderMnuImgEditSplashScreen);
			xmlWriter.WriteAttributeString("SecondaryAppFontColor", ColorTranslator.ToHtml(secondaryAppFontColor));
			xmlWriter.WriteAttributeString("ViewCaptionFontColor", ColorTranslator.ToHtml(viewCaptionFontColor));
			xmlWriter.WriteAttributeString("ViewSubcaptionFontColor", ColorTranslator.ToHtml(viewSubcaptionFontColor));

            xmlWriter.WriteAttributeString("FocusOutlineColor", ColorTranslator.ToHtml(focusOutlineColor));
			// The invariant culture keeps the decimal point stable: a fractional width of 1.5
			// would come out as "1,5" under a German culture.
			xmlWriter.WriteAttributeString("FocusOutlineWidth", focusOutlineWidth.ToString(CultureInfo.InvariantCulture));
			// The plain ToString carries no culture. For an enum it gives the member name, so
			// renaming a member changes what is stored.
			xmlWriter.WriteAttributeString("FocusOutlineStyle", focusOutlineStyle.ToString());
            xmlWriter.WriteAttributeString("FocusBackgroundColor", ColorTranslator.ToHtml(focusBackgroundColor));
            xmlWriter.WriteAttributeString("FocusForegroundColor", ColorTranslator.ToHtml(focusForegroundColor));

            xmlWriter.WriteAttributeString("SagLogoImage", sagLogoImage.ToString());

			xmlWriter.WriteAttributeString("LinkForeColor", ColorTranslator.ToHtml(linkForeColor));
			xmlWriter.WriteAttributeString("ScrollbarThumbColor", ColorTranslator.ToHtml(scrollbarThumbColor));
			xmlWriter.WriteAttributeString("NavigationMenuBackColor", ColorTranslator.ToHtml(naviMenuBackColor));
			xmlWriter.WriteAttributeString("NavigationMenuTopItemBackColorDropDownShown", ColorTranslator.ToHtml(naviMenuTopItemBackColorDropDownShown));
			xmlWriter.WriteAttributeString("NavigationMenuForeColor", ColorTranslator.ToHtml(naviMenuForeColor));
			xmlWriter.WriteAttributeString("NavigationMenuForeColorMouseHover", ColorTranslator.ToHtml(naviMenuForeColorMouseHover));
			xmlWriter.WriteAttributeString("NavigationMenuTopItemForeColorDropDownShown", ColorTranslator.ToHtml(naviMenuTopItemForeColorDropDownShown));
			xmlWriter.WriteAttributeString("NaviMenuBoundaryLineColor", ColorTranslator.ToHtml(naviMenuBoundaryLineColor));
			xmlWriter.WriteAttributeString("NaviMenuBoundaryLineWidth", naviMenuBoundaryLineWidth.ToString(CultureInfo.InvariantCulture));
			xmlWriter.WriteAttributeString("SubmenuItemBackColor", ColorTranslator.ToHtml(submenuItemBackColor));
			xmlWriter.WriteAttributeString("SubmenuItemForeColor", ColorTranslator.ToHtml(submenuItemForeColor));
			xmlWriter.WriteAttributeString("SubmenuItemMouseOverBackColor", ColorTranslator.ToHtml(submenuItemMouseOverBackColor));
			xmlWriter.WriteAttributeString("SubmenuItemMouseOverForeColor", ColorTranslator.ToHtml(submenuItemMouseOverForeColor));
			xmlWriter.WriteAttributeString("SubmenuItemKeySelectBackColor", ColorTranslator.ToHtml(submenuItemKeySelectBackColor));
			xmlWriter.WriteAttributeString("SubmenuItemKeySelectForeColor", ColorTranslator.ToHtml(submenuItemKeySelectForeColor));
			xmlWriter.WriteAttributeString("AppHeaderSubmenuItemBackColor", ColorTranslator.ToHtml(appHeaderSubmenuItemBackColor));
			xmlWriter.WriteAttributeString("AppHeaderSubmenuItemForeColor", ColorTranslator.ToHtml(appHeaderSubmenuItemForeColor));
			xmlWriter.WriteAttributeString("AppHeaderSubmenuItemMouseOverBackColor", ColorTranslator.ToHtml(appHeaderSubmenuItemMouseOverBackColor));
			xmlWriter.WriteAttributeString("AppHeaderSubmenuItemMouseOverForeColor", ColorTranslator.ToHtml(appHeaderSubmenuItemMouseOverForeColor));
			xmlWriter.WriteAttributeString("AppHeaderSubmenuItemKeySelectBackColor", ColorTranslator.ToHtml(appHeaderSubmenuItemKeySelectBackColor));
			xmlWriter.WriteAttributeString("AppHeaderSubmenuItemKeySelectForeColor", ColorTranslator.ToHtml(appHeaderSubmenuItemKeySelectForeColor));
			xmlWriter.WriteAttributeString("AppHeaderSubmenuItemSelectedBackColor", ColorTranslator.ToHtml(appHeaderSubmenuItemSelectedBackColor));
			xmlWriter.WriteAttributeString("AppHeaderSubmenuItemSelectedForeColor", ColorTranslator.ToHtml(appHeaderSubmenuItemSelectedForeColor));
			xmlWriter.WriteAttributeString("WarningForeColor", ColorTranslator.ToHtml(warningForeColor));
			xmlWriter.WriteAttributeString("WarningBackColor", ColorTranslator.ToHtml(warningBackColor));
			xmlWriter.WriteAttributeString("ErrorForeColor", ColorTranslator.ToHtml(errorForeColor));
			xmlWriter.WriteAttributeString("ErrorBackColor", ColorTranslator.ToHtml(errorBackColor));
			xmlWriter.WriteAttributeString("InfoForeColor", ColorTranslator.ToHtml(infoForeColor));
			xmlWriter.WriteAttributeString("InfoBackColor", ColorTranslator.ToHtml(infoBackColor));
			xmlWriter.WriteAttributeString("QuestionForeColor", ColorTranslator.ToHtml(questionForeColor));
			xmlWriter.WriteAttributeString("QuestionBackColor", ColorTranslator.ToHtml(questionBackColor));

			xmlWriter.WriteAttributeString("WindowHeaderForeColor", ColorTranslator.ToHtml(windowHeaderForeColor));
			xmlWriter.WriteAttributeString("WindowHeaderBackColor", ColorTranslator.ToHtml(windowHeaderBackColor));

			xmlWriter.WriteAttributeString("LoginFormForeColor", ColorTranslator.ToHtml(loginFormForeColor));
			xmlWriter.WriteAttributeString("LoginFormForeColor1", ColorTranslator.ToHtml(loginFormForeColor1));
			xmlWriter.WriteAttributeString("LoginFormForeColor2", ColorTranslator.ToHtml(loginFormForeColor2));
			xmlWriter.WriteAttributeString("LoginFormBtnTextColor", ColorTranslator.ToHtml(loginFormBtnTextColor));
			xmlWriter.WriteAttributeString("LoginFormBtnBackColor", ColorTranslator.ToHtml(loginFormBtnBackColor));
			xmlWriter.WriteAttributeString("LoginFormBtnBackColorHover", ColorTranslator.ToHtml(loginFormBtnBackColorHover));
			xmlWriter.WriteAttributeString("LoginFormFieldBorderColor", ColorTranslator.ToHtml(loginFormFieldBorderColor));
			xmlWriter.WriteAttributeString("LoginFormFieldBorderColorFocus", ColorTranslator.ToHtml(loginFormFieldBorderColorFocus));
			xmlWriter.WriteAttributeString("AllowMultilineMatrixItemCaption", XmlConvert.ToString(bAllowMultilineMatrixItemCaption));
			xmlWriter.WriteAttributeString("MatrixItemInsetMargins", AlfaXMLUtils.ConvertToXmlString(MatrixItemInsetMargins));
			// XmlConvert formats numbers without regard to the current culture, so these
			// attributes round-trip the same way on any machine.
			xmlWriter.WriteAttributeString("MaxGanttDatasetWidth", XmlConvert.ToString(maxGanttDatasetWidth));
			xmlWriter.WriteAttributeString("POToolFullButtonsOpacity", XmlConvert.ToString(bPOToolFullButtonsOpacity));

			xmlWriter.WriteAttributeString("DsRowHoverBackColor", ColorTranslator.ToHtml(dsRowHoverBackColor));
			xmlWriter.WriteAttributeString("DsRowHoverForeColor", ColorTranslator.ToHtml(dsRowHoverForeColor));
			xmlWriter.WriteAttributeString("DsRowFocusBackColor", ColorTranslator.ToHtml(dsRowFocusBackColor));
			xmlWriter.WriteAttributeString("DsRowFocusForeColor", ColorTranslator.ToHtml(dsRowFocusForeColor));
			xmlWriter.WriteAttributeString("DsRowSelBackColor", ColorTranslator.ToHtml(dsRowSelBackColor));
			xmlWriter.WriteAttributeString("DsRowSelForeColor", ColorTranslator.ToHtml(dsRowSelForeColor));
			xmlWriter.WriteAttributeString("DsRowSelHoverBackColor", ColorTranslator.ToHtml(dsRowSelHoverBackColor));
			xmlWriter.WriteAttributeString("DsRowSelHoverForeColor", ColorTranslator.ToHtml(dsRowSelHoverForeColor));
			xmlWriter.WriteAttributeString("DsRowSelFocusBackColor", ColorTranslator.ToHtml(dsRowSelFocusBackColor));
			xmlWriter.WriteAttributeString("DsRowSelFocusForeColor", ColorTranslator.ToHtml(dsRowSelFocusForeColor));

			xmlWriter.WriteAttributeString("DsWAIRowSelBackColor", ColorTranslator.ToHtml(dsWAIRowSelBackColor));
			xmlWriter.WriteAttributeString("DsWAIRowSelForeColor", ColorTranslator.ToHtml(dsWAIRowSelForeColor));
			xmlWriter.WriteAttributeString("DsWAIRowActBackColor", ColorTranslator.ToHtml(dsWAIRowActBackColor));
			xmlWriter.WriteAttributeString("DsWAIRowActForeColor", ColorTranslator.ToHtml(dsWAIRowActForeColor));
			xmlWriter.WriteAttributeString("DsWAICellActBackColor", ColorTranslator.ToHtml(dsWAICellActBackColor));
			xmlWriter.WriteAttributeString("DsWAICellActForeColor", ColorTranslator.ToHtml(dsWAICellActForeColor));
			xmlWriter.WriteAttributeString("ProductLogoURL", ProductLogoURL);
			xmlWriter.WriteAttributeString("ProductLogoTooltip", ProductLogoTooltip);
			
			xmlWriter.WriteAttributeString("CustomLogoURL", CustomLogoURL);
			xmlWriter.WriteAttributeString("CustomLogoTooltip", CustomLogoTooltip);
			// For an enum, ToString writes the member name rather than its number.
			xmlWriter.WriteAttributeString("CustomLogoLocation", CustomLogoLocation.ToString());

			xmlWriter.WriteAttributeString("CustomLogoLinkedToHome", XmlConvert.ToString(bCustomLogoLinkedToHome));
			xmlWriter.WriteAttributeString("ProductLogoLinkedToHome", XmlConvert.ToString(bProductLogoLinkedToHome));

			xmlWriter.WriteAttributeString("ShowBmkTreeInMenu", XmlConvert.ToString(bShowBmkTreeInMenu));
			xmlWriter.WriteAttributeString("ShowCurrentViewBmkTreeInMenu", XmlConvert.ToString(bShowCurrentViewBmkTreeInMenu));
			xmlWriter.WriteAttributeString("CustomLogoFile", customLogoFile);
			xmlWriter.WriteAttributeString("ExpireLogoFile", expireLogoFile);
			xmlWriter.WriteAttributeString("LoginLogoFile", loginLogoFile);
			xmlWriter.WriteAttributeString("AppFallbackFontFamily1", appFallbackFontFamily1);
			xmlWriter.WriteAttributeString("AppFallbackFontFamily2", appFallbackFontFamily2);
			xmlWriter.WriteAttributeString("ActiveViewTabUnderlineColor", ColorTranslator.ToHtml(activeViewTabUnderlineColor));
			xmlWriter.WriteAttributeString("ActiveViewTabUnderlineHeight", XmlConvert.ToString(activeViewTabUnderlineHeight));
			xmlWriter.WriteAttributeString("ActiveViewTabForeColor", ColorTranslator.ToHtml(activeViewTabForeColor));
			xmlWriter.WriteAttributeString("ViewTabForeColor", ColorTranslator.ToHtml(viewTabForeColor));
			xmlWriter.WriteAttributeString("ExplorerTreeNodeSelBackColor", ColorTranslator.ToHtml(explorerTreeNodeSelBackColor));
			xmlWriter.WriteAttributeString("ExplorerTreeNodeSelHoverBackColor", ColorTranslator.ToHtml(explorerTreeNodeSelHoverBackColor));
			xmlWriter.WriteAttributeString("ExplorerTreeNodeSelForeColor", ColorTranslator.ToHtml(explorerTreeNodeSelForeColor));

			xmlWriter.WriteAttributeString("SlideInBackgroundColor", ColorTranslator.ToHtml(slideInBackgroundColor));
			xmlWriter.WriteAttributeString("SlideInBorderColor", ColorTranslator.ToHtml(slideInBorderColor));
			xmlWriter.WriteAttributeString("SlideInBorderWidth", XmlConvert.ToString(slideInBorderWidth));
			xmlWriter.WriteAttributeString("SlideInMode", slideInMode.ToString());
			xmlWriter.WriteAttributeString("MainToolbarReducedHeight", XmlConvert.ToString(bMainToolbarReducedHeight));
			xmlWriter.WriteAttributeString("GanttRowHeaderStyle", GanttRowHeaderStyle.ToString());

			// This is the only conditional attribute: when PreventInplaceEditing is null, the
			// attribute is left out, so a reader must treat its absence as "not set". An
			// unconditional ToString call would throw here.
			if (PreventInplaceEditing != null)
			{
				xmlWriter.WriteAttributeString("PreventInplaceEditing", PreventInplaceEditing.ToString());
			}

			xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility", visibility.ToString());

			// The font writes the first child element under the name "AppFont". From this point
			// on, no more attributes can be added to the scheme element.
			appFont.WriteXml(xmlWriter, "AppFont");
			
			// Each logo is guarded on its own so that one failing image is logged and the rest of
			// the scheme is still written. In WriteImageXml, the PNG encoding finishes before any
			// element is opened, so a failure in Save writes nothing for that logo.
			try
			{
				WriteImageXml(xmlWriter, customLogo, CustomLogoTagName);
			}
			catch (Exception e)
			{
				QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.System, "Error writing custom logo in GuiScheme",e);
			}
			try
			{
				WriteImageXml(xmlWriter, expireLogo, ExpireLogoTagName);
			}
			catch (Exception e)
			{
				QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.System, "Error writing expire logo in GuiScheme", e);
			}
			try
			{
				WriteImageXml(xmlWriter, loginLogo, LoginLogoTagName);
			}
			catch (Exception e)
			{
				QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.System, "Error writing login logo in GuiScheme", e);
			}

            // Each nested object writes its own child elements. The order of these calls is the
            // order of the children in the output.
            editorStyle.WriteXml(xmlWriter);
            usageTermsAknowledgementOptions.WriteXml(xmlWriter);
            voiceRecorderFeedbackBarOptions.WriteXml(xmlWriter);
            datasetHeaderSkin.WriteXml(xmlWriter);
			ganttMonthStyle.WriteXml(xmlWriter);
			ganttQuarterStyle.WriteXml(xmlWriter);
			ganttYearStyle.WriteXml(xmlWriter);
            thirdPartyServiceDataSecurityInfoSkin.WriteXml(xmlWriter);

			cockpitContObjsBehaviour.WriteXml(xmlWriter);
			commonContainerSkin.WriteXml(xmlWriter);
			primaryButtonSkin.WriteXml(xmlWriter);
			secondaryButtonSkin.WriteXml(xmlWriter);
			viewControlsSkin.WriteXml(xmlWriter);
			presObjectToolbarStyle.WriteXml(xmlWriter);
			objectPrifileToolbarStyle.WriteXml(xmlWriter);

            // Each of these calls writes the stored help window position for one context, one
            // element per call.
            automatedHelpWinPosDefault.WriteXml(xmlWriter);
			automatedHelpWinPosUserProfile.WriteXml(xmlWriter);
			automatedHelpWinPosGuidePage.WriteXml(xmlWriter);
			automatedHelpWinPosGuideView.WriteXml(xmlWriter);
			automatedHelpWinPosGuideViewPanel.WriteXml(xmlWriter);
			automatedHelpWinPosBusinessFunction.WriteXml(xmlWriter);
			automatedHelpWinPosObjectView.WriteXml(xmlWriter);
			automatedHelpWinPosCockpit.WriteXml(xmlWriter);
			automatedHelpWinPosEditor.WriteXml(xmlWriter);
			automatedHelpWinPosWizard.WriteXml(xmlWriter);
			eventFeedbackWinPosWizard.WriteXml(xmlWriter);
			checkFeedbackObjectPosWizard.WriteXml(xmlWriter);
			automatedHelpWinPosReport.WriteXml(xmlWriter);
			automatedHelpWinPosGraphicView.WriteXml(xmlWriter);
			automatedHelpWinPosChatBot.WriteXml(xmlWriter);
			automatedHelpWinPosHelpBot.WriteXml(xmlWriter);
			automatedHelpWinPosFeedbackBot.WriteXml(xmlWriter);
			automatedHelpWinPosBrodcastMessge.WriteXml(xmlWriter);
            automatedHelpWinPosMyLastEventFeedbackBot.WriteXml(xmlWriter);
            automatedHelpWinPosguidedNavigation.WriteXml(xmlWriter);

            // These are the skins for the bot, feedback and panel widgets, again one self-written
            // child per call.
            chatBotSkin.WriteXml(xmlWriter);
			helpBotSkin.WriteXml(xmlWriter);
			feedbackBotSkin.WriteXml(xmlWriter);
			myLastEventFeedbackBotSkin.WriteXml(xmlWriter);
			broadcastMessageSkin.WriteXml(xmlWriter);
			eventFeedbackSkin.WriteXml(xmlWriter);
			checkFeedbackObjectSkin.WriteXml(xmlWriter);
			teamsCollaborationPanelSkin.WriteXml(xmlWriter);
			assistantSkin.WriteXml(xmlWriter);
			qualityWidgetSkin.WriteXml(xmlWriter);
            guidedNavigationSkin.WriteXml(xmlWriter);
            communityFeedbackSkin.WriteXml(xmlWriter);

            controlHintLWSkin.WriteXml(xmlWriter);
            valueControlCaptionFontStyle.WriteXml(xmlWriter);
            attributesGroupCaptionFontStyle.WriteXml(xmlWriter);
            hlpCtrlCaptionFontStyle.WriteXml(xmlWriter);
            previewPropCaptionFontStyle.WriteXml(xmlWriter);
            flPnlPresCaptionFontStyle.WriteXml(xmlWriter);
            workspaceCaptionFontStyle.WriteXml(xmlWriter);
            winCaptStyles.WriteXml(xmlWriter);
            chatBotOptStyles.WriteXml(xmlWriter);
            tabBottomPaddings.WriteXml(xmlWriter);
            globalSearchStyle.WriteXml(xmlWriter);
            MatrixVisualSelectionLayout.WriteXml(xmlWriter);

			// The technical info is the last child written before the scheme element is closed.
			techInfo.WriteXml(xmlWriter);    
    
			xmlWriter.WriteEndElement();
		}

      /// <param name="writer">init conditions are not checked, pre-required output state is Element so that we can write the WriteBinHex content</param>
        public void WriteImageXml(System.Xml.XmlTextWriter writer, Image aLogo, string aLogoTagName  )
        {
            // A null logo writes nothing at all, so a missing element means "no logo" rather than
            // an empty buffer.
            if(aLogo!=null)
            {
                MemoryStream    imageBufMs = null;
                Byte[]          imageBuf   = null;
                // The value 1000 is only the starting capacity; the stream grows as needed for
                // larger images.
                imageBufMs = new MemoryStream(1000);
                // The image is always re-encoded as PNG, whatever format it was first loaded from.
                aLogo.Save(imageBufMs, System.Drawing.Imaging.ImageFormat.Png);
                imageBuf = imageBufMs.ToArray();

                writer.WriteStartElement(aLogoTagName);
                // BufferLength holds the byte count. For a 2048-byte PNG it is "2048", while the
                // hex text below is 4096 characters long, so a reader can size its buffer before
                // decoding.
                writer.WriteAttributeString("BufferLength", XmlConvert.ToString(imageBuf.Length));
                
                writer.WriteStartElement("Buffer");
                // WriteBinHex writes each byte as two hex digits, which matches the two-to-one
                // ratio noted for BufferLength.
                writer.WriteBinHex(imageBuf, 0, imageBuf.Length);
                writer.WriteEndElement();

                // This closes the per-logo element. The inner Buffer element was closed just
                // above.
                writer.WriteEndElement(); // aLogoTagName
            }
        }

		/// <summary>
		/// The logo field and its file name are passed by reference, so AddImage replaces both in
		/// place on this scheme.
		/// </summary>
		public void	AddCustomLogoImage(string imageFileName)
		{
			AddImage(imageFileName, ref customLogo, ref customLogoFile);
		}

		public void	AddImage(string imageFileName, ref Image image, ref string imageFile)
		{
			// Trimming lets a name made only of spaces count as empty below. A null name stays
			// null.
			imageFileName = imageFileName == null ? null : imageFileName.Trim();
			// The stored file name is cleared first, so it is only filled again when a new image
			// loads.
			imageFile = "";

			// The old image is disposed before the new one is tried. A failed or empty load
			// therefore leaves image null and imageFile "", and never the previous logo.
			if (image != null)
			{
				image.Dispose();
				image = null;
			}

			// A null, empty or whitespace-only name just removes the current logo.
			if (imageFileName != null && imageFileName.Length > 0)
			{
				try
				{
					// GDI+ keeps the file open for as long as the Image object lives. A missing
					// file or an unreadable format throws, and the empty catch below swallows it,
					// which leaves the cleared state.
					image = Image.FromFile(imageFileName);

					// The name is taken from the path through GridUploadFile only after a
					// successful load, so imageFile and image are set together.
					imageFile = GridUploadFile.GetOriginalFileName(imageFileName);
				}
				catch
				{
				}
			}
		}

        /// <summary>
        /// The custom logo's returned file name is discarded and only its relative path is updated.
        /// The expire and login logos also keep the returned physical file name.
        /// </summary>
        public void WriteResourceFiles(string fileNameSuffix, string relPath, string physPath)
        {
            WriteResourceFile(fileNameSuffix, relPath, physPath, customLogo, ref customLogoRelPath, "CustomLogo_");
            expireLogoRuntimeFileName = WriteResourceFile(fileNameSuffix, relPath, physPath, expireLogo, ref expireLogoRelPath, "ExpireLogo_");
            loginLogoRuntimeFileName = WriteResourceFile(fileNameSuffix, relPath, physPath, loginLogo, ref loginLogoRelPath, "LoginLogo_");
        }

		/// <summary>
		/// This returns the written file name, or "" when there is no image or writing failed.
		/// imageRelPath changes only after a successful save. A null image leaves it exactly as it
		/// was.
		/// </summary>
		public static string WriteResourceFile(string fileNameSuffix, string relPath, string physPath, Image image, ref string imageRelPath, string fileNamePrefix)
		{
			string physicalFileName = "";

			if (image != null)
			{
				try
				{
					// Prefix, suffix and extension make the name: the prefix "LoginLogo_" with the
					// suffix "42" gives "LoginLogo_42.png", placed inside physPath.
					physicalFileName = fileNamePrefix + fileNameSuffix + ".png";
					string physicalFilePath = System.IO.Path.Combine(physPath, physicalFileName);

					//
					// delete existing customlogo resource to prevent mix-up between old and new images after program updates
					//

					FileInfo logoFileInfo = new FileInfo(physicalFilePath);
					if (logoFileInfo.Exists)
						logoFileInfo.Delete();	

					// SaveTransparentPNG writes the file. If it throws, the catch resets the
					// return value and imageRelPath keeps its earlier value.
					QuanoLixImageUtils.SaveTransparentPNG(image, physicalFilePath);
                    // The relative path is built from relPath and the file name, for example
                    // "LoginLogo_42.png" under relPath, and is set only once the save has gone
                    // through.
                    imageRelPath = System.IO.Path.Combine(relPath, physicalFileName);
				}
				catch (Exception cre)
				{
					// The name is reset so that callers never receive the name of a file that may
					// not have been written.
					physicalFileName = "";
					LogHelper.WriteDebug(QuanoLix.LogSubjects.System, cre.Message, cre);
				}
			}

			return physicalFileName;
		}

		/// <summary>
		/// These overrides all return true, so name, accessibility and visibility are always
		/// written and always read back, with no filtering for this type.
		/// </summary>
		public override bool ShouldSerializeName()
		{
			return true;
		}

		public override bool ShouldSerializeAccessibility()
		{
			return true; // no filters
		}

		public override bool ShouldSerializeVisibility()
		{
			return true; // no filters
		}

		public override bool ShouldDeserializeName()
		{
			return true;
		}

		public override bool ShouldDeserializeAccessibility()
		{
			return true; // no filters
		}

		public override bool ShouldDeserializeVisibility()
		{
			return true; // no filters
		}

		/// <summary>
		/// Black and Transparent both count as "no color" and fall back to the current scheme's
		/// font color. Color equality also compares name and state, so Color.FromArgb(0, 0, 0) is
		/// not equal to Color.Black and is returned as it is.
		/// </summary>
		public static Color GetTextColor(Color aColor)
		{
			// The fallback is read from the static CurrentScheme, so the result depends on
			// whichever scheme is current at call time.
			Color	textColor = CurrentScheme.AppFontColor;
			if(aColor != Color.Black && aColor != Color.Transparent)
				textColor = aColor;

			return textColor;
		}

		public static string GetNewName()
		{
			// The name is "GUI Scheme " plus the current tick count in uppercase hex; 255 ticks
			// would give "GUI Scheme FF". Two calls close together can return the same name,
			// because the clock does not advance on every tick.
			return "GUI Scheme " + DateTime.Now.Ticks.ToString("X", CultureInfo.InvariantCulture);
		}
	}
}
