namespace QuanoLix
{
	public partial class AlfaGuiScheme
	{
		/// <summary>
		/// The skin of the external virtual agent button in the slide-in toolbar. The scheme keeps
		/// no separate skin for it: the external agent is a chat window like the chat bot, so it
		/// shares ChatBotSkin (inferred from MainSlideInToolbar, which shows both as bot buttons).
		/// </summary>
		public AutomatedHelpWindowSkin ExternalVirtualAgentSkin
		{
			get { return ChatBotSkin; }
		}
	}
}
