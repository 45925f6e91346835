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

				SolutionOptions aOptions = new SolutionOptions();
				try
				{
					// A failed read is logged and not cached: this call gets the options as far
					// as they were read, and the next call reads them again.
					aOptions.Read(aCntx);
				}
				catch (System.Exception ex)
				{
					LogHelper.WriteError(LogSubjects.Core, ex.Message, ex);
					return aOptions;
				}
				options = aOptions;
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
