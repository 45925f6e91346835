/*
 * Holds only string constants that name images; some values are bare identifiers and others are
 * file names ending in .png, and nothing here turns either kind into an image.
 */
namespace ITPlanSolution
{
	/// <summary>
	/// Default images for report designer and in-cell presentations. 
	/// </summary>
	public class ReportDesignerImages
	{
		public const string Report = "RDReport";
		public const string Item = "RDItem";

		public const string SQL = @"Query.png";
		
		public const string ColorRule = "RDColorRule";
		public const string IndicatorRule = "RDIndicatorRule";
		public const string ConnectionRule = "RDConnectionRule";
		public const string SizeRule = "RDSizeRule";

		public const string Cell = "RDCell";

		public const string ConnectionQuery = @"ConnectionQuery.png";
		public const string Widget = @"Widget.png";
		public const string FieldQuery = @"Query_Text.png";
		public const string PictureQuery = @"Query_Picture.png";
		public const string Folder = @"Folder.png";
	}
}
