/*
 * Iframe popup that shows an external virtual agent's URL with the chat bot skin. Its id, JS
 * variable name and window key are fixed strings, the caption is the agent's name, and the
 * position comes from the GUI scheme's ChatBot entry.
 */
using QuanoLix;
using PrideRen;
using PrideRen.ExternalVirtualAgents;
using PrideRen.Html;

namespace TelbeVo
{
	public class ExternalVirtualAgentPopup : IFramePopupControl
	{
		public const string WindowKey = "key_extvag_win";
		private ExternalVirtualAgent agent = null;

		public ExternalVirtualAgentPopup(IContentProvider anOwner, ExternalVirtualAgent anAgent)
			: base(anOwner, anAgent.Url, AlfaGuiScheme.AutomatedWinSkinType.ChatBot)
		{
			agent = anAgent;
		}

		public static string JsVarName => "js_torlafen_extvagent_popup";

		protected override string GetId()
		{
			return "_torlafen_extvagent_popup";
		}

		public override string GetJsVarName()
		{
			return JsVarName;
		}

		protected override string GetWindowKey()
		{
			return WindowKey;
		}

		protected override AlfaGuiScheme.AutomatedHelpWindowPos GetWindowPos()
		{
			AlfaGuiScheme scheme = owner.App.ModelSource.GuiScheme;
			AlfaGuiScheme.AutomatedHelpWindowPos pos = scheme.GetAutWinPos(AutomatedHelpOwner.ChatBot);
			return pos;
		}

		protected override string GetCaptionText()
		{
			return agent.Name;
		}
	}
}
