/*
 * Lists message severities, and None is implicitly zero, the default value.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Toast
{
	public enum SystemMessageType
	{
		None,
		Success,
		Info,
		Warning,
		Error
	}
}
