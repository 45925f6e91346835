/*
 * Lays out a PresentationToolbarStyle with four members. AlfaGuiSchemeDescriptor creates this
 * descriptor for both ObjectPrifileToolbarStyle and PresObjectToolbarStyle.
 */
using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class ToolbarStyleTemplate
	{
		[AlfaDMember("Background Color", "BackColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public String backColor;

		[AlfaDMember("Border Width", "BorderWidth", EditInExpand = ExpandEditModes.ReadOnly)]
		public String borderWidth;

		[AlfaDMember("Border Color", "BorderColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public String borderColor;

		[AlfaDMember("Render Images in Gray Scale", "GrayScaleIcons", EditInExpand = ExpandEditModes.ReadOnly)]
		public String grayScale;
	}

	/// <summary>
	/// Overrides only the constructor, so edits go straight to the base ChangeMember.
	/// </summary>
	public class ToolbarStyleDescriptor : AlfaObjDescriptor
	{
		public ToolbarStyleDescriptor(IAlfaPropertyGrid aGrid, AlfaGuiScheme.PresentationToolbarStyle aStyle, AlfaObjDescriptor aParent) :
			base(aGrid, aStyle, "Toolbar Style", "ZendeLin.ToolbarStyleTemplate,ZendeLin", aParent)
		{
			EnableFields();
		}

		/// <summary>
		/// BorderColor and BorderWidth are shown only when the style's Type is Presentation.
		/// BackColor and GrayScaleIcons stay visible. Visibility is set once, when the descriptor
		/// is built.
		/// </summary>
		void EnableFields()
		{
			AlfaGuiScheme.PresentationToolbarStyle owner = baseObject as AlfaGuiScheme.PresentationToolbarStyle;
			SetMemberVisible("BorderColor", owner.Type == AlfaGuiScheme.PresentationToolbarStyle.ToolbarType.Presentation);
			SetMemberVisible("BorderWidth", owner.Type == AlfaGuiScheme.PresentationToolbarStyle.ToolbarType.Presentation);
		}
	}
}
