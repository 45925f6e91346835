using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// A list of meta-model classes.
	/// </summary>
	public partial class AlfaClassArray : AlfaObjectArray, IEnumerable<AlfaClass>, AlfaCore.ModelSource.ModelSourceServices.IAlfaClassesEnumeratorService
	{
		public AlfaClassArray()
		{
		}

		public AlfaClassArray(int aSize) : base(aSize)
		{
		}

		public new AlfaClass this[int index]
		{
			get { return (AlfaClass)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>Adds the class unless it is already in the list.</summary>
		public void Adjoin(AlfaClass aClass)
		{
			if (!Contains(aClass))
				Add(aClass);
		}

		/// <summary>Sorts the classes by name, ordinal.</summary>
		public void SortByName()
		{
			Sort(Comparer<AlfaClass>.Create((a, b) => string.CompareOrdinal(a.Name, b.Name)) as IComparer);
		}

		public IEnumerable<AlfaClass> EnumerateClasses()
		{
			return this;
		}

		public new IEnumerator<AlfaClass> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
				yield return this[i];
		}
	}
}
