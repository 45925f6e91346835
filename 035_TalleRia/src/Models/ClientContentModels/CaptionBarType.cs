/*
 * Defines the four caption bar kinds as string constants: Info, Warning, Error and Exception.
 */
namespace TalleRia.Models.ClientContentModels
{
	public static class CaptionBarType
	{
		public const string Info = "Info";
		public const string Warning = "Warning";
		public const string Error = "Error";
		public const string Exception = "Exception";
	}
}
