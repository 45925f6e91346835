namespace PrideRen
{
	/// <summary>
	/// Pattern of the background portfolio.
	/// </summary>
	public enum BackgroundPortfolioType
	{		
		Wave = 1, // волнообразное портфолио
		NestedSquare = 2, // вложенные квадраты
		CheckerBoard = 3 // шахматная доска
	}
}
