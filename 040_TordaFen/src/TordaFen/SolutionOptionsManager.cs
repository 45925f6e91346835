using QuanoLix;


namespace AlfaCore
{
	/// <summary>
	/// manages and loads the options of the selected solution options
	/// </summary>
	public class SolutionOptionsManager
	{
		/// <summary>
		/// Cached once per process until Reset is called.
		/// </summary>
		static private SolutionOptions options = null;
		/// <summary>
		/// Locks on a shared static reference so GetOptions and Reset cannot interleave.
		/// </summary>
		static AlfaReference mutex = AlfaReference.Empty;

		public static SolutionOptions GetOptions(IAlfaContext aCntx)
		{
			lock (mutex)
			{
				if (options != null)
					return options;

				options = new SolutionOptions();
				try
				{
					// A failed read is swallowed and the options object, possibly with defaults
					// only, stays cached.
					options.Read(aCntx);
				}
				catch
				{
				}
				return options;
			}
		}

		public static void Reset()
		{
			lock (mutex)
			{
				options = null;
			}
		}

		public static string GetUserItemSource(IAlfaContext aCntx, string anOriginalSource)
		{
			SolutionOptions opt = GetOptions(aCntx);

			string sAdd = "";
			if (opt.CustomReportUserItemStyle == SolutionOptions.ReportUserItemStyle.FullFace)
				sAdd = "_Full";

			return anOriginalSource + sAdd;
		}
	}
}
