using System.Collections.Generic;

using QuanoLix;
using AlfaCore;
using BellaTra;

namespace AlfaDesign
{
	/// <summary>
	/// Shows where the given model objects are used (the design trees' "Show Usage"): the rows of
	/// AlfaMMAnalyzer.GetObjectsUsage over all classes, as the web editor's usage view lists them.
	/// </summary>
	public class MMObjectsUsageDlg : DataSetDialog
	{
		public MMObjectsUsageDlg(AlfaModelSource ms, List<IDefAttributes> objects)
			: base(Tr.Translate("Object Usage"), new AlfaMMAnalyzer(ms).GetObjectsUsage("", objects))
		{
		}
	}
}
