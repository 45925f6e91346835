using System;
using QuanoLix;
using QuanoLix.Widgets;

namespace AlfaCore
{
	public partial class AlfaViewManager
	{
		/// <summary>The groups the widgets are filed under, each once, sorted (empty groups left out).</summary>
		public AlfaStrArray GetWidgetsGroups()
		{
			AlfaStrArray groups = new AlfaStrArray();
			foreach (AlfaWidget widget in widgets)
			{
				string group = widget.Group;
				if (!string.IsNullOrEmpty(group) && !groups.Contains(group))
					groups.Add(group);
			}
			groups.Sort();
			return groups;
		}
	}
}
