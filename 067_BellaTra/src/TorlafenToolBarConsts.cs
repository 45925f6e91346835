/*
 * Default button sizes in pixels, used when no toolbar or dimension overrides them.
 */
namespace BellaTra;
public class AlfaToolBarConsts
{
	public static int DefNormalButtonDimension {get {return 22;}}
	public static int DefSeparatorButtonDimension {get {return 5;}}
}
