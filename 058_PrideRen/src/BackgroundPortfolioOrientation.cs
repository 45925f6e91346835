namespace PrideRen
{
	/// <summary>
	/// Direction in which portfolio cells are filled.
	/// </summary>
	public enum BackgroundPortfolioOrientation
	{
		Left2Right = 1, // заполнять портфолио слева направо
		Right2Left = 2  // заполнять портфолио справа налево
	}
}
