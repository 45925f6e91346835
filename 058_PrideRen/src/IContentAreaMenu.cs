using QuanoLix;

namespace PrideRen
{
	public interface IContentAreaMenu
	{
		/// <summary>
		/// true  - определяется состояние при отсутствии модели.
		/// false - определяется состояние при наличии модели.
		/// </summary>
		bool IsEnabled();
		/// <summary>
		/// Enabled state for one particular button.
		/// </summary>
		bool IsEnabled(AlfaButton aBtn);
	}
}
