namespace QuaneniaSoftware.Text.Languages.Xml
{
	/// <summary>Specifies how <see cref="Implementation.XmlTextFormatter"/> treats empty lines between elements.</summary>
	public enum XmlElementSpacingMode
	{
		/// <summary>Empty lines stay as they are.</summary>
		Preserve,

		/// <summary>Runs of empty lines become a single empty line.</summary>
		NormalizeEmptyLines,

		/// <summary>Empty lines are removed.</summary>
		RemoveEmptyLines,
	}
}
