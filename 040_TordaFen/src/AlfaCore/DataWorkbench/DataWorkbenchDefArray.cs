/*
 * A list of data workbench definitions with lookups by name, reference and group, plus a helper
 * that builds names not yet in the list. Name matching differs by member: FindByName ignores case,
 * while Contains, the string indexer, GetDataWorkbench and GetUniqueName compare exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;

namespace AlfaCore.DataWorkbench;

public class DataWorkbenchDefArray : List<DataWorkbenchDef>
{
	#region Методы-артефакты для полноты реализации методов и свойств IList
	/// <summary>
	/// Starts with room for four items; the list still grows as needed.
	/// </summary>
	public DataWorkbenchDefArray() : base(4)
	{ }

	public DataWorkbenchDefArray(int aSize) : base(aSize)
	{ }

	/// <inheritdoc/>
	public DataWorkbenchDefArray(List<DataWorkbenchDef> array) : base(array)
	{ }
	#endregion

	/// <summary>
	/// Ищет объект по имени без учета регистра
	/// </summary>
	/// <param name="aName">Имя объекта</param>
	public DataWorkbenchDef FindByName(string aName)
	{

		for (int i = 0; i < Count; i++)
		{
			// Invariant-culture comparison without case, so "Sales" finds "SALES"; the first match
			// in list order wins.
			if (this[i].Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
			{
				return this[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first item whose Reference equals aRef, or null when none does.
	/// </summary>
	public DataWorkbenchDef FindByReference(AlfaReference aRef)
	{
		for (int i = 0; i < Count; i++)
		{
			if (this[i].Reference.Equals(aRef))
			{
				return this[i];
			}
		}

		return null;
	}

	/// <inheritdoc/>
	public bool Contains(string name)
	{
		// Unlike FindByName, this comparison is case-sensitive and ordinal.
		return this.Find(item => item.Name.Equals(name)) != null;
	}


	/// <summary>
	/// Возвращает набор всех групп
	/// </summary>
	/// <returns>Набор всех групп</returns>
	public AlfaStrArray GetAllGroups()
	{
		// The groups are de-duplicated and stripped of empty entries before sorting, so ungrouped
		// items add nothing.
		AlfaStrArray result = new AlfaStrArray(this.Select(t => t.Group).ToArray());
		result.RemoveDuplications();
		result.RemoveAllEmptyLines();
		result.Sort();

		return result;
	}

	public AlfaStrArray GetAllNames()
	{
		AlfaStrArray result = new AlfaStrArray(this.Select(t => t.Name).ToArray());

		result.Sort();

		return result;
	}

	/// <summary>
	/// Appends _1, _2 and so on until no item has that exact name; with "Sales" and "Sales_1"
	/// present, the result is "Sales_2".
	/// </summary>
	public string GetUniqueName(string aName)
	{
		var tmp = aName;
		var i = 1;

		while (this.Exists(t => t.Name == tmp))
		{
			tmp = aName + "_" + i.ToString();
			i++;
		}

		return tmp;
	}

	public DataWorkbenchDefArray GetByGroup(string aGroup)
	{
		// The new list holds the same definition objects, not copies.
		return new DataWorkbenchDefArray(this.FindAll(obj => obj.Group == aGroup));
	}

	public DataWorkbenchDef this[string aName]
	{
		get
		{
			return this.Find(ev => ev.Name == aName);
		}
	}

	public DataWorkbenchDef GetDataWorkbench(string aName)
	{
		return this.Find(ev => ev.Name == aName);
	}
}
