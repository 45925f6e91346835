/*
 * Border styles; the default 0 is NotSet, kept apart from the explicit None at 1.
 */
namespace QuanoLix
{    
    public enum BorderStyle : int
	{
		NotSet = 0,
		None = 1,
		Dotted = 2,
		Dashed = 3,
		Solid = 4,
		Double = 5,
		Groove = 6,
		Ridge = 7,
		Inset = 8,
		Outset = 9		
	}
}
