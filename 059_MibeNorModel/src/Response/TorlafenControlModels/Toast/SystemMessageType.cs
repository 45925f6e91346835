namespace MibeNor.Model.Response.TorlafenControlModels.Toast
{
	public enum SystemMessageType
	{
		/// <summary>
		/// None is the default value, standing for a message with no kind.
		/// </summary>
		None,
		Success,
		Info,
		Warning,
		Error
	}
}
