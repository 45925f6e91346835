/*
 * Four status names as string constants, each holding its own name as text.
 */
namespace ITPlanSolution
{
	public class TimeTrackStatus
	{
		public const string Entered = "Entered";
		public const string Approved = "Approved";
		public const string Submitted = "Submitted";
		public const string Rejected = "Rejected";
	}
}
