/*
 * Translates text under the "ITPlan" solution name, with an overload that takes a culture.
 */
namespace ITPlanSolution
{
	public class SolTr
	{
		public SolTr()
		{
		}

		public static string Translate(string aStr)
		{
			return AlfaCore.Tr.TranslateSolution("ITPlan", aStr);
		}

		public static string Translate(string aStr, int iCulture)
		{
			return AlfaCore.Tr.TranslateSolution("ITPlan", aStr, iCulture);
		}
	}
}
