/*
 * Declares an empty class with no members or behavior.
 */
namespace SolnoLor
{
	public class BundleConfig
	{
	}
}
