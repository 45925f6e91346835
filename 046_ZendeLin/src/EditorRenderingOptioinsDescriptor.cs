/*
 * Shows an EditorRenderingOptioins object in the grid and keeps its members' visibility consistent
 * with the chosen rendering style. AlfaGuiSchemeDescriptor creates it for the EditorStyle member.
 * EnableFields runs in the constructor and again after any change to RenderingStyle, StackType or
 * ShowHintInLine. ChangeMember also range-checks CaptionColWidth before the base class stores it.
 */
using System;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Member names here must match the names that EnableFields and ChangeMember use in the
	/// descriptor below.
	/// </summary>
	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class EditorRenderingOptioinsTemplate
	{
		[AlfaDMember("Rendering Style", "RenderingStyle", EditInExpand = ExpandEditModes.ReadOnly,
					 Description = "Define whether traditional or stacked layout should be used.")]
		public string renderingStyle;

		[AlfaDMember("Stack Layout Type", "StackType", EditInExpand = ExpandEditModes.ReadOnly,
					 Description = "Define how the stacked layout should be rendered.")]
		public string stackType;

		[AlfaDMember("Preserve Layout In Group Boxes", "PreserveLayoutInGroupBoxes", EditInExpand = ExpandEditModes.ReadOnly,
					 Description = "Preserve traditional design layout in group boxes.")]
		public string preserveLayoutInGroupBoxes;

		[AlfaDMember("Collapsable Groupbox Frame Color", "CollapsableGroupboxFrameColor", ConverterType = typeof(System.Drawing.ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string collapsableGroupboxFrameColor;

		[AlfaDMember("Collapsable Groupbox Caption Font Color", "CollapsableGroupboxCaptionFontColor", ConverterType = typeof(System.Drawing.ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string collapsableGroupboxCaptionFontColor;

		[AlfaDMember("Show Hint In-Line", "ShowHintInLine", EditInExpand = ExpandEditModes.ReadOnly,
					 Description = "Show interface control hints as in-line text.")]
		public string showHintInLine;

		/// <summary>
		/// The field is named bShowCollapseTabsButton, but the member name is
		/// ShowCollapseTabsButton. EnableFields never hides this member.
		/// </summary>
		[AlfaDMember("Show Collapse All Tabs Button", "ShowCollapseTabsButton", EditInExpand = ExpandEditModes.ReadOnly,
					 Description = "Show the button to collapse all tabs but one with the control in focus.")]
		public string bShowCollapseTabsButton;

		[AlfaDMember("Interface Control Hint Icon", "ControlHintIcon", HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.IconSelector,
					  EditInExpand = ExpandEditModes.ReadOnly,
					 Description = "Defines the name of the icon for interface control hint sign.")]
		public string controlHintIcon;

		[AlfaDMember("Override GUI Scheme Settings", "OverrideGuiScheme", EditInExpand = ExpandEditModes.ReadOnly,
					 Description = "Preserve traditional design layout in group boxes.")]
		public string overrideGuiScheme;

		/// <summary>
		/// Visible only for a two-column stacked layout. The accepted range is checked in
		/// ChangeMember.
		/// </summary>
		[AlfaDMember("Captions Column Width", "CaptionColWidth", EditInExpand = ExpandEditModes.ReadOnly,
					 Description = "Captions Column Width in Pixels.")]
		public string captionColWidth;
	}

	public class EditorRenderingOptioinsDescriptor : AlfaObjDescriptor
	{
		public EditorRenderingOptioinsDescriptor(IAlfaPropertyGrid aGrid, AlfaGuiScheme.EditorRenderingOptioins anOpt, AlfaObjDescriptor aParent) :
			base(aGrid, anOpt, "Editor Rendering Style", "ZendeLin.EditorRenderingOptioinsTemplate,ZendeLin", aParent)
		{
			EnableFields();
		}

		/// <summary>
		/// Five stack-only members appear only when RenderingStyle is Stack: StackType,
		/// PreserveLayoutInGroupBoxes, ShowHintInLine, and the two groupbox colors. RenderingStyle
		/// and ShowCollapseTabsButton are never hidden.
		/// </summary>
		void EnableFields()
		{
			AlfaGuiScheme.EditorRenderingOptioins owner = baseObject as AlfaGuiScheme.EditorRenderingOptioins;
			SetMemberVisible("StackType", owner.RenderingStyle == AlfaGuiScheme.EditorRenderingOptioins.Style.Stack);
			SetMemberVisible("PreserveLayoutInGroupBoxes", owner.RenderingStyle == AlfaGuiScheme.EditorRenderingOptioins.Style.Stack);
			SetMemberVisible("ShowHintInLine", owner.RenderingStyle == AlfaGuiScheme.EditorRenderingOptioins.Style.Stack);
			// The hint icon also needs ShowHintInLine off and HasOverrideFlag clear. For example,
			// with Stack and ShowHintInLine true, the icon stays hidden.
			SetMemberVisible("ControlHintIcon", owner.RenderingStyle == AlfaGuiScheme.EditorRenderingOptioins.Style.Stack && !owner.ShowHintInLine && !owner.HasOverrideFlag);
			// OverrideGuiScheme depends only on HasOverrideFlag. That flag is not among the
			// changes that rerun this method.
			SetMemberVisible("OverrideGuiScheme", owner.HasOverrideFlag);
			// CaptionColWidth needs both Stack and TwoColumns. Switching RenderingStyle away from
			// Stack hides it whatever StackType holds.
			SetMemberVisible("CaptionColWidth", owner.RenderingStyle == AlfaGuiScheme.EditorRenderingOptioins.Style.Stack && owner.StackType == AlfaGuiScheme.EditorRenderingOptioins.Stack.TwoColumns);
			SetMemberVisible("CollapsableGroupboxFrameColor", owner.RenderingStyle == AlfaGuiScheme.EditorRenderingOptioins.Style.Stack);
			SetMemberVisible("CollapsableGroupboxCaptionFontColor", owner.RenderingStyle == AlfaGuiScheme.EditorRenderingOptioins.Style.Stack);
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if (((MemberDescriptor)md).Name == "CaptionColWidth")
			{
				int val = (int)aVal;
				// For example, 9 and 301 throw, while 10 and 300 pass. The bounds are passed into
				// the message as its two format arguments.
				if (val < 10 || val > 300)
					throw new AlfaSolutionException(string.Format(Tr.Translate("Width must be between {0} and {1}"), 10, 300));
			}
			bool bChanged = base.ChangeMember(md, aVal);
			if (((MemberDescriptor)md).Name == "RenderingStyle" ||
				((MemberDescriptor)md).Name == "StackType" ||
				((MemberDescriptor)md).Name == "ShowHintInLine")
			{
				// Visibility is recomputed after the base call because it reads the new value from
				// the object. grid.Refresh then redraws the grid so that members shown or hidden
				// by the change appear or disappear.
				EnableFields();
				grid.Refresh();
			}
			return bChanged;
		}
	}
}
