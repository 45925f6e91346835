namespace PrideRen
{
	/// <summary>
	/// Specifies data table render mode
	/// </summary>
	public enum AlfaDataSetRenderMode
	{
		/// <summary>
		/// Render the table as a grid
		/// </summary>
		Grid = 0,

		/// <summary>
		/// Render the table as an html object
		/// </summary>
		Html = 1,
	}
}
