using System;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaViewManager
	{
		/// <summary>
		/// The style definitions held by this manager (the live container, not a copy).
		/// </summary>
		public AlfaStyleObjectArray Styles { get { return this.styles; } }

		/// <summary>
		/// Names of the xml objects whose Group is aGroup (case-insensitive), e.g. "ObjectProfiles"
		/// or "ObjectSelectors"; empty when none belongs to it.
		/// </summary>
		public AlfaStrArray GetXmlObjectsByGroup(string aGroup)
		{
			AlfaStrArray names = new AlfaStrArray();
			foreach (AlfaXmlObject obj in this.xmlObjects)
			{
				if (obj != null && string.Equals(obj.Group, aGroup, StringComparison.OrdinalIgnoreCase))
					names.Add(obj.Name);
			}
			return names;
		}
	}
}
