/*
 * Defines the string ids of five monetary columns. GetAllNames lists them, and GetAsCodeArray
 * returns MonetaryCode values in the same order, with the Commited id sitting at Budget's
 * position.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class MonetaryCodeId
	{
		public const string Commited = "Commited";
		public const string Request = "Request";
		public const string Obligation = "Obligation";
		public const string Current = "Current";
		public const string Forecast = "Forecast";

		public MonetaryCodeId()
		{
		}
		public static AlfaStrArray GetAllNames()
		{
			AlfaStrArray arr = new AlfaStrArray();
			arr.Add(Commited);
			arr.Add(Request);
			arr.Add(Obligation);
			arr.Add(Current);
			arr.Add(Forecast);
			return arr;
		}
		public static MonetaryCode[] GetAsCodeArray()
		{
			return new MonetaryCode[]{MonetaryCode.Budget, MonetaryCode.Request, MonetaryCode.Obligation, MonetaryCode.Current, MonetaryCode.Forecast};
		}
	}
}
