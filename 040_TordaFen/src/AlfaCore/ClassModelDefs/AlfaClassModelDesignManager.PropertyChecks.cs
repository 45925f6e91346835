using System;
using QuanoLix;

namespace AlfaCore.ClassModelDefs
{
	/// <summary>
	/// The checks the property and class descriptors make before a name or caption changes (the
	/// technical-name check stands in AlfaClassModelDesignManager.CheckTechNames.cs), and the property lists its back-reference choice offers.
	/// </summary>
	public partial class AlfaClassModelDesignManager
	{
		/// <summary>Throws when the name is no valid meta-model name or the class already has a property of that name.</summary>
		public void CheckPropertyName(AlfaClass aClass, string aName)
		{
			MMDesignUtils.CheckName(aName, false);
			if (aClass.GetProperty(aName) != null)
				throw new ArgumentException(string.Format(Tr.Translate("The class {0} already has a property {1}."), aClass.Name, aName), Tr.Translate("Name"));
		}

		/// <summary>Throws when a class derived from aClass already has a property of that name (a public property reaches them all).</summary>
		public void CheckPublicPropertyInHierarchy(AlfaClass aClass, string aName)
		{
			AlfaStrArray subClasses = ModelSource.GetAllSubClassesNames(aClass.Name);
			for (int i = 0; i < subClasses.Count; i++)
			{
				if (subClasses[i] == aClass.Name)
					continue;
				AlfaClass sub = ModelSource.FindClassByName(subClasses[i]);
				if (sub != null && sub.GetProperty(aName) != null)
					throw new ArgumentException(string.Format(Tr.Translate("The derived class {0} already has a property {1}."), sub.Name, aName), Tr.Translate("Name"));
			}
		}

		/// <summary>Throws when another property of the class already shows the caption.</summary>
		public void CheckPropertyCaption(AlfaClass aClass, string aCaption, string aPropName)
		{
			if (string.IsNullOrEmpty(aCaption))
				return;
			AlfaPropertyArray props = aClass.GlobalProperties;
			for (int i = 0; i < props.Count; i++)
			{
				if (props[i].Name != aPropName && props[i].Caption == aCaption)
					throw new ArgumentException(string.Format(Tr.Translate("The property {0} of the class {1} already has the caption {2}."), props[i].Name, aClass.Name, aCaption), Tr.Translate("Caption"));
			}
		}

		/// <summary>
		/// Adds to aResult the properties of the class aFromClass that refer to the class aToClass
		/// (their type names it), shadow properties when bShadow, the others otherwise.
		/// </summary>
		public void GetReferencePropertiesToClass(string aFromClass, string aToClass, AlfaStrArray aResult, bool bShadow)
		{
			AlfaClass from = ModelSource.FindClassByName(aFromClass);
			if (from == null)
				return;
			AlfaPropertyArray props = from.GlobalProperties;
			for (int i = 0; i < props.Count; i++)
			{
				if (props[i].IsShadow == bShadow && props[i].TypeInfo.IndexOf(aToClass) >= 0 && aResult.IndexOf(props[i].Name) < 0)
					aResult.Add(props[i].Name);
			}
		}

		/// <summary>
		/// Adds to aResult the names of the properties all the classes have (with the inherited ones
		/// when bGlobal, their own ones otherwise).
		/// </summary>
		public void GetCommonProperties(AlfaStrArray aClassNames, AlfaStrArray aResult, bool bGlobal)
		{
			AlfaStrArray common = null;
			for (int i = 0; i < aClassNames.Count; i++)
			{
				AlfaClass cls = ModelSource.FindClassByName(aClassNames[i]);
				AlfaStrArray names = new AlfaStrArray();
				if (cls != null)
				{
					AlfaPropertyArray props = bGlobal ? cls.GlobalProperties : cls.Properties;
					for (int j = 0; j < props.Count; j++)
						names.Add(props[j].Name);
				}
				if (common == null)
					common = names;
				else
				{
					for (int j = common.Count - 1; j >= 0; j--)
					{
						if (names.IndexOf(common[j]) < 0)
							common.RemoveAt(j);
					}
				}
			}
			if (common != null)
				aResult.Adjoin(common);
		}

		/// <summary>Throws when the name is no valid meta-model name or another class already has it.</summary>
		public void CheckClassName(string aName, AlfaClass aClass)
		{
			MMDesignUtils.CheckName(aName, false);
			AlfaClass other = ModelSource.FindClassByName(aName);
			if (other != null && other != aClass)
				throw new ArgumentException(string.Format(Tr.Translate("A class {0} already exists."), aName), Tr.Translate("Name"));
		}

		/// <summary>Throws when the table name is no valid name or a class already stores its objects in that table (compared without case).</summary>
		public void CheckClassTechName(string aTableName)
		{
			MMDesignUtils.CheckName(aTableName, false);
			AlfaClassArray classes = ModelSource.Classes;
			for (int i = 0; i < classes.Count; i++)
			{
				if (string.Equals(classes[i].DBTableName, aTableName, StringComparison.OrdinalIgnoreCase))
					throw new ArgumentException(string.Format(Tr.Translate("The class {0} already uses the table {1}."), classes[i].Name, aTableName), Tr.Translate("Table Name"));
			}
		}

		/// <summary>Throws when the caption is empty.</summary>
		public void CheckClassCaption(string aCaption)
		{
			if (string.IsNullOrWhiteSpace(aCaption))
				throw new ArgumentException(Tr.Translate("The caption must not be empty."), Tr.Translate("Caption"));
		}
	}
}
