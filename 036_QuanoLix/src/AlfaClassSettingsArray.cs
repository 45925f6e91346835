using System;

namespace QuanoLix
{
	/// <summary>
	/// The class settings of a model, searched by name, by class and stereotype or by reference.
	/// </summary>
	public partial class AlfaClassSettingsArray : AlfaObjectArray, IAlfaClassSettingsArrayService
	{
		public AlfaClassSettingsArray()
		{
		}

		public AlfaClassSettingsArray(int aSize) : base(aSize)
		{
		}

		public new AlfaClassSettings this[int index]
		{
			get { return (AlfaClassSettings)base[index]; }
			set { base[index] = value; }
		}

		public AlfaClassSettings FindByName(string aName)
		{
			for (int i = 0; i < Count; i++)
				if (this[i].Name == aName)
					return this[i];
			return null;
		}

		public AlfaClassSettings Find(string aName)
		{
			return FindByName(aName);
		}

		public AlfaClassSettings FindByReference(AlfaReference aRef)
		{
			for (int i = 0; i < Count; i++)
				if (this[i].Reference.Equals(aRef))
					return this[i];
			return null;
		}

		/// <summary>The first settings for the class and stereotype (a null stereotype counts as "").</summary>
		public AlfaClassSettings FindByClass(string aClassName, string aStereotype)
		{
			string stereotype = aStereotype ?? "";
			for (int i = 0; i < Count; i++)
				if (this[i].ClassName == aClassName && (this[i].Stereotype ?? "") == stereotype)
					return this[i];
			return null;
		}

		/// <summary>The default settings for the class and stereotype; the first ones when none is marked default.</summary>
		public AlfaClassSettings FindDefaultByClass(string aClassName, string aStereotype)
		{
			string stereotype = aStereotype ?? "";
			AlfaClassSettings first = null;
			for (int i = 0; i < Count; i++)
			{
				AlfaClassSettings cs = this[i];
				if (cs.ClassName != aClassName || (cs.Stereotype ?? "") != stereotype)
					continue;
				if (cs.IsDefault)
					return cs;
				if (first == null)
					first = cs;
			}
			return first;
		}

		/// <summary>Adds every settings of the class and stereotype to trgArray.</summary>
		public void FindByClass(string aClassName, string aStereotype, AlfaClassSettingsArray trgArray)
		{
			string stereotype = aStereotype ?? "";
			for (int i = 0; i < Count; i++)
				if (this[i].ClassName == aClassName && (this[i].Stereotype ?? "") == stereotype)
					trgArray.Add(this[i]);
		}
	}
}
