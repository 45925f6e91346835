/*
 * Maps help-window owners and skin types to the position and skin definitions held in this class's
 * fields, and reads legacy XML attributes and a hex-encoded logo image. Each lookup builds a fresh
 * list of those fields on every call and scans it in order, so the first match wins. When nothing
 * matches, the lookup falls back to a default. The attribute reader applies one XML value to every
 * skin returned by GetAllWinSkins.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Compression;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Microsoft.Extensions.Hosting;

namespace QuanoLix
{
	public partial class AlfaGuiScheme: AlfaObjectDef
	{
		/// <summary>
		/// Handles one attribute at the reader's current position and copies its value into all
		/// skins at once, so the older shared settings become per-skin settings with identical
		/// values. Attribute names not listed here are ignored.
		/// </summary>
		private void Read_103_to_104_AssWinAttributes(XmlReader reader)
		{
			List<AutomatedHelpWindowSkin> aSkinList = GetAllWinSkins();
			switch (reader.Name)
			{
				case "AutomatedHelpWinBorderWidth":
					// Only the width parse is guarded: a bad number is logged and leaves every
					// skin's width unchanged.
					try
					{
						int borderWidth = XmlConvert.ToInt32(reader.Value);
						for (int i = 0; i < aSkinList.Count; i++)
							aSkinList[i].BorderWidth = borderWidth;
					}
					catch (Exception E)
					{
						LogHelper.WriteDebug(LogSubjects.System, E.Message, E);
					}
					break;
				case "AutomatedHelpWinBorderColor":
					// ColorTranslator.FromHtml accepts both HTML color names and #RRGGBB forms.
					Color borderColor = ColorTranslator.FromHtml(reader.Value);
					for (int i = 0; i < aSkinList.Count; i++)
						aSkinList[i].BorderColor = borderColor;
					break;
				case "AutomatedHelpWinCaptionBackColor":
					Color captionBackColor = ColorTranslator.FromHtml(reader.Value);
					for (int i = 0; i < aSkinList.Count; i++)
						aSkinList[i].CaptionBackColor = captionBackColor;
					break;
				case "AutomatedHelpWinCaptionForeColor":
					Color captionForeColor = ColorTranslator.FromHtml(reader.Value);
					for (int i = 0; i < aSkinList.Count; i++)
						aSkinList[i].CaptionForeColor = captionForeColor;
					break;
			}
		}
		public List<AutomatedHelpWindowPos> GetAllAutWinPos()
		{
			return new List<AutomatedHelpWindowPos>()
			{
				automatedHelpWinPosDefault,
				automatedHelpWinPosUserProfile,
				automatedHelpWinPosGuidePage,
				automatedHelpWinPosGuideView,
				automatedHelpWinPosGuideViewPanel,
				automatedHelpWinPosBusinessFunction,
				automatedHelpWinPosObjectView,
				automatedHelpWinPosCockpit,
				automatedHelpWinPosEditor,
				automatedHelpWinPosWizard,
				eventFeedbackWinPosWizard,
				checkFeedbackObjectPosWizard,
				automatedHelpWinPosReport,
				automatedHelpWinPosGraphicView,
				automatedHelpWinPosChatBot,
				automatedHelpWinPosHelpBot,
				automatedHelpWinPosFeedbackBot,
				automatedHelpWinPosBrodcastMessge,
				automatedHelpWinPosMyLastEventFeedbackBot,
				automatedHelpWinPosguidedNavigation
			}; 
		}
		/// <summary>
		/// Метод возвращает все определения включенных в объект скинов
		/// </summary>
		public List<AutomatedHelpWindowSkin> GetAllWinSkins()
		{
			return new List<AutomatedHelpWindowSkin>()
			{
				assistantSkin,
				eventFeedbackSkin,
				checkFeedbackObjectSkin,
				chatBotSkin,
				qualityWidgetSkin,
				guidedNavigationSkin,
				communityFeedbackSkin,
				helpBotSkin,
				feedbackBotSkin,
				broadcastMessageSkin ,
			 	myLastEventFeedbackBotSkin,
				teamsCollaborationPanelSkin
			};
		}
		public List<LightWeightTextWindowSkin> GetAllLightWeightWindowSkins()
		{
			return new List<LightWeightTextWindowSkin>()
			{
				controlHintLWSkin
			};
		}

		/// <summary>
		/// Returns the first position whose EntityClass equals the owner, in the order given by
		/// GetAllAutWinPos. If no entry matches, it returns the AutomatedHelpWinPosDefault
		/// property.
		/// </summary>
		public AutomatedHelpWindowPos GetAutWinPos(AutomatedHelpOwner anOwner)
		{
			AutomatedHelpWindowPos pos = AutomatedHelpWinPosDefault;
			List<AutomatedHelpWindowPos> aListPos = GetAllAutWinPos();
			for (int i = 0; i < aListPos.Count; i++)
			{
				AutomatedHelpWindowPos wPos = aListPos[i];
				if (wPos.EntityClass == anOwner)
				{
					pos = wPos;
					break;
				}
			}
			return pos;
		}
		/// <summary>
		/// Falls back to assistantSkin when no skin has the requested WinClass. If two skins shared
		/// a class, the earlier one in GetAllWinSkins would be returned.
		/// </summary>
		public AutomatedHelpWindowSkin GetWinSkin(AutomatedWinSkinType aType)
		{
			AutomatedHelpWindowSkin skin = assistantSkin;
			List<AutomatedHelpWindowSkin> skinList = GetAllWinSkins();
			for (int i = 0; i < skinList.Count; i++)
			{
				AutomatedHelpWindowSkin wSkin = skinList[i];
				if (wSkin.WinClass == aType)
				{
					skin = wSkin;
					break;
				}
			}
			return skin;
		}
		/// <summary>
		/// Returns null for any role other than the three handled, so callers must check the
		/// result.
		/// </summary>
		public AutomatedHelpWindowSkin GetWinSkinForSecondaryViewRow(SecondaryViewDef.ViewRole aRole)
		{
			AutomatedHelpWindowSkin skin = null;
			switch (aRole)
			{
				case SecondaryViewDef.ViewRole.QualityWidget:
					skin = qualityWidgetSkin;
					break;
				case SecondaryViewDef.ViewRole.Recommendation:
					skin = guidedNavigationSkin;
					break;
				case SecondaryViewDef.ViewRole.CommunityFeedback:
					skin = communityFeedbackSkin;
					break;
			}
			return skin;
		}
		/// <summary>
		/// Reads until the closing tag named anImageTagName and returns null if no Buffer element
		/// was decoded.
		/// </summary>
		public static Image ReadLogoImageXml(XmlReader reader, string anImageTagName)
		{
			Image logoImage = null;

			int bufferSize = 0;
			try
			{
				// A missing or non-numeric BufferLength is logged and leaves bufferSize at 0,
				// which makes every Buffer element be skipped.
				bufferSize = XmlConvert.ToInt32(reader.GetAttribute("BufferLength"));
			}
			catch (Exception E)
			{
				LogHelper.WriteDebug(LogSubjects.System, E.Message, E);
			}

			while (reader.Read())
			{
				if ((reader.Name == anImageTagName) && (reader.NodeType == XmlNodeType.EndElement))
					break;
				else if ((reader.Name == "Buffer") && (bufferSize > 0))
				{
					byte[] buffer = new byte[bufferSize];
					// Hex content decodes to one byte per two characters. For example,
					// BufferLength 4 reads up to 8 hex characters into the buffer.
					reader.ReadElementContentAsBinHex(buffer, 0, bufferSize);
					// The MemoryStream is left open because GDI+ images need their source stream
					// for the image's lifetime.
					logoImage = Image.FromStream(new MemoryStream(buffer));
				}
			}

			return logoImage;
		}	
	}
}
