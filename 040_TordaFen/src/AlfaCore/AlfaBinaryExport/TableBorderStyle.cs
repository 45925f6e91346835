using System;

namespace AlfaCore.AlfaBinaryExport
{
	/// <summary>
	/// The line style of a table border; each member stands for the Word border style of the same
	/// name (see TypeConverter.GetWordBorderStyle).
	/// </summary>
	public enum TableBorderStyle
	{
		None,
		Single,
		Thick,
		Double,
		Hairline,
		Dot,
		DashLargeGap,
		DotDash,
		DotDotDash,
		Triple,
		ThinThickSmallGap,
		ThinThinSmallGap,
		ThinThickThinSmallGap,
		ThinThickMediumGap,
		ThickThinMediumGap,
		ThickThickThinMediumGap,
		ThinThickLargeGap,
		ThickThinLargeGap,
		ThinThickThinLargeGap,
		Wave,
		DoubleWave,
		DashSmallGap,
		DashDotStroker,
		Emboss3D,
		Engrave3D,
		Outset,
		Inset,
		TwistedLines1,
		Cleared
	}
}
