using System;

namespace QuanoLix
{
	public partial class ErrorState
	{
		/// <summary>
		/// Sets the state to an error from the exception, as the ErrorState(Exception) constructor
		/// does, but like Set(Exception, AppError) it also logs it.
		/// </summary>
		public void Set(Exception ex)
		{
			Set(ex, AppError.Error);
		}
	}
}
