/*
 * Two design templates map members of skin objects to captions, color editors and icon selectors.
 * Color members pair System.Drawing.ColorConverter with the ColorEditor, so colors are converted
 * to and from their text form. Picture members use a drop-down IconSelector with HasPicture set.
 * The two templates share their border, caption, window and picture members.
 * AutomatedHelpWindowSkinTemplate adds fly-in and notch background colors.
 */
using System.Drawing;
using System.Resources;

using PrideRen;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{

	/// <summary>
	/// Has seven members: border width and color, caption back and fore colors, window background,
	/// caption button image, and close button image.
	/// </summary>
	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class TeamsCollaborationPanelSkinTemplate
	{
		/// <summary>
		/// BorderWidth is the only member in either template with no converter or editor type, so
		/// it is edited with the default editor.
		/// </summary>
		[AlfaDMember("Window Border Width", "BorderWidth", EditInExpand = ExpandEditModes.ReadOnly)]
		public string borderWidth;

		[AlfaDMember("Window Border Color", "BorderColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string borderColor;

		[AlfaDMember("Window Caption Background Color", "CaptionBackColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string captionBackColor;

		[AlfaDMember("Window Caption Font Color", "CaptionForeColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string captionForeColor;

		[AlfaDMember("Window Background Color", "WindowBackColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string windowBackColor;

		/// <summary>
		/// The field name need not match the member name: chatBotBtnPicture maps to ButtonPicture.
		/// The Description text is the same as on the slide-in button member of the other template;
		/// only the caption differs.
		/// </summary>
		[AlfaDMember("Window Caption Button Image", "ButtonPicture", EditInExpand = ExpandEditModes.ReadOnly, HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.IconSelector, Description = "Defines the name of the icon for the related slide-in button.")]
		public string chatBotBtnPicture;

		[AlfaDMember("Close Window Button Image", "CaptCrossPicture", EditInExpand = ExpandEditModes.ReadOnly, HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.IconSelector, Description = "Defines the name of the icon for the window close button image.")]
		public string captCrossPicture;
	}

	/// <summary>
	/// Has nine members: the seven of TeamsCollaborationPanelSkinTemplate plus FlyInBackColor and
	/// NotchTabBackColor.
	/// </summary>
	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class AutomatedHelpWindowSkinTemplate
	{
		[AlfaDMember("Window Border Width", "BorderWidth", EditInExpand = ExpandEditModes.ReadOnly)]
		public string borderWidth;

		[AlfaDMember("Window Border Color", "BorderColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string borderColor;

		/// <summary>
		/// The fly-in and notch colors are the members that this template does not share with
		/// TeamsCollaborationPanelSkinTemplate.
		/// </summary>
		[AlfaDMember("Fly-In Background Color", "FlyInBackColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string flyInBackColor;

		[AlfaDMember("Notch Background Color", "NotchTabBackColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string notchTabBackColor;

		[AlfaDMember("Window Caption Background Color", "CaptionBackColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string captionBackColor;

		[AlfaDMember("Window Caption Font Color", "CaptionForeColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string captionForeColor;

		[AlfaDMember("Window Background Color", "WindowBackColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string windowBackColor;

		/// <summary>
		/// This member maps to the same ButtonPicture member as in the other template, under the
		/// caption "Slide-In Toolbar Button Image".
		/// </summary>
		[AlfaDMember("Slide-In Toolbar Button Image", "ButtonPicture", EditInExpand = ExpandEditModes.ReadOnly, HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.IconSelector, Description = "Defines the name of the icon for the related slide-in button.")]
		public string chatBotBtnPicture;

		[AlfaDMember("Close Window Button Image", "CaptCrossPicture", EditInExpand = ExpandEditModes.ReadOnly, HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.IconSelector, Description = "Defines the name of the icon for the window close button image.")]
		public string captCrossPicture;
	}
}
