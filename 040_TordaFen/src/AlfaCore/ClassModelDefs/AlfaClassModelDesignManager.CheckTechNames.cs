using System;
using QuanoLix;

namespace AlfaCore.ClassModelDefs
{
	public partial class AlfaClassModelDesignManager
	{
		/// <summary>
		/// Throws when aTechName cannot be the column of the property aPropName of aClass on the target
		/// platform: it must start with a letter, hold only letters, digits and underscores, fit the
		/// platform's name length (30 on Oracle, else 128) and be the column of no other property of
		/// the class.
		/// </summary>
		public void CheckPropertyTechName(AlfaClass aClass, string aPropName, string aTechName)
		{
			CheckColumnName(aTechName);
			for (int i = 0; i < aClass.GlobalProperties.Count; i++)
			{
				AlfaProperty other = aClass.GlobalProperties[i];
				if (other.Name != aPropName && string.Equals(other.TechName, aTechName, StringComparison.OrdinalIgnoreCase))
					throw new AlfaCoreException(string.Format(Tr.Translate("The technical name {0} of the property '{1}' is already used by the property '{2}' of the class '{3}'."), aTechName, aPropName, other.Name, aClass.Name));
			}
		}

		/// <summary>
		/// Throws when the technical name of a calculated property breaks the rules of
		/// CheckPropertyTechName: it names the column the calculation is read into.
		/// </summary>
		public void CheckCalculatedPropertyTechName(AlfaClass aClass, string aPropName, string aTechName)
		{
			CheckPropertyTechName(aClass, aPropName, aTechName);
		}

		private void CheckColumnName(string aTechName)
		{
			if (string.IsNullOrWhiteSpace(aTechName))
				throw new AlfaCoreException(Tr.Translate("The technical name is empty."));
			if (!char.IsLetter(aTechName[0]))
				throw new AlfaCoreException(string.Format(Tr.Translate("The technical name {0} must start with a letter."), aTechName));
			for (int i = 0; i < aTechName.Length; i++)
			{
				char c = aTechName[i];
				if (!char.IsLetterOrDigit(c) && c != '_')
					throw new AlfaCoreException(string.Format(Tr.Translate("The technical name {0} holds the character '{1}'; only letters, digits and '_' are allowed."), aTechName, c));
			}
			int maxLength = modelSource != null && modelSource.DB != null && modelSource.DB.Platform == SqlStandards.Oracle ? 30 : 128;
			if (aTechName.Length > maxLength)
				throw new AlfaCoreException(string.Format(Tr.Translate("The technical name {0} is longer than {1} characters."), aTechName, maxLength));
		}
	}
}
