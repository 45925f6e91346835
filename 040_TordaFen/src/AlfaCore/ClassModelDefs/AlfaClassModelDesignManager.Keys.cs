using AlfaCore;

namespace AlfaCore.ClassModelDefs
{
	public partial class AlfaClassModelDesignManager
	{
		/// <summary>Adds the properties to the class as new own properties (null entries skipped); the class is saved with the next save.</summary>
		public void AddClassProperties(AlfaClass aClass, AlfaPropertyArray aProps)
		{
			for (int i = 0; i < aProps.Count; i++)
			{
				if (aProps[i] != null)
					aClass.AddProperty(aProps[i]);
			}
			aClass.RescanProperties(true);
			SetClassChanged(aClass);
		}

		/// <summary>Removes the key from the class's keys; the class is saved with the next save.</summary>
		public void DeleteClassKey(AlfaClass aClass, AlfaClassKey aKey)
		{
			aClass.Keys.Remove(aKey);
			SetClassChanged(aClass);
		}

		/// <summary>Removes the key from the class's audit-table keys; the class is saved with the next save.</summary>
		public void DeleteAuditKey(AlfaClass aClass, AlfaAuditKey aKey)
		{
			aClass.AuditKeys.Remove(aKey);
			SetClassChanged(aClass);
		}
	}
}
