using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaViewManager
	{
		/// <summary>
		/// Follows the renaming of a property of a class: the views, edit views and custom editors
		/// of the class (their controls and visibility rules) and the property settings of its class
		/// settings take the new name.
		/// </summary>
		public void RenameProperty(string aClassName, string anOldName, string aNewName)
		{
			foreach (AlfaViewDefArray defs in new[] { this.views, this.editViews, this.customEditors })
			{
				for (int i = 0; i < defs.Count; i++)
				{
					if (defs[i].ClassName == aClassName && defs[i].RenameProperty(anOldName, aNewName))
						ChangeObject(defs[i]);
				}
			}
			for (int i = 0; i < this.classSetArray.Count; i++)
			{
				AlfaClassSettings cs = this.classSetArray[i];
				if (cs.ClassName != aClassName)
					continue;
				for (int j = 0; j < cs.Properties.Count; j++)
				{
					if (cs.Properties[j].PropName == anOldName)
					{
						cs.Properties[j].PropName = aNewName;
						ChangeObject(cs);
					}
				}
			}
		}
	}
}
