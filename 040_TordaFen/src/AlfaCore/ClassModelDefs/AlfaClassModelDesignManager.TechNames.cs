using AlfaCore;

namespace AlfaCore.ClassModelDefs
{
	public partial class AlfaClassModelDesignManager
	{
		/// <summary>
		/// Gives every own property of the model's classes that has no technical name the one it is
		/// stored under (its default technical name) and marks its class changed; properties with
		/// no default either are left as they are.
		/// </summary>
		public void UpdatePropertyEmptyTechNames()
		{
			if (modelSource == null)
				return;
			AlfaClassArray classes = modelSource.Classes;
			for (int i = 0; i < classes.Count; i++)
			{
				AlfaClass aClass = classes[i];
				for (int j = 0; j < aClass.Properties.Count; j++)
				{
					AlfaProperty prop = aClass.Properties[j];
					if (!string.IsNullOrEmpty(prop.TechName) || string.IsNullOrEmpty(prop.TechNameDefault))
						continue;
					prop.TechName = prop.TechNameDefault.ToUpperInvariant();
					ClassChanged = true;
					SetClassChanged(aClass);
				}
			}
		}
	}
}
