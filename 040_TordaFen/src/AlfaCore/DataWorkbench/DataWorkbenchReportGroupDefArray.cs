/*
 * A list of report group definitions with lookup by name and a helper that builds names not yet
 * used. FindByName ignores case, while Contains, the string indexer, GetDataWorkbench and
 * GetUniqueName compare names exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;

namespace AlfaCore.DataWorkbench;

public class DataWorkbenchReportGroupDefArray : List<DataWorkbenchReportGroupDef>
{
	#region Методы-артефакты для полноты реализации методов и свойств IList
	public DataWorkbenchReportGroupDefArray() : base(4)
	{ }

	public DataWorkbenchReportGroupDefArray(int aSize) : base(aSize)
	{ }

	/// <inheritdoc/>
	public DataWorkbenchReportGroupDefArray(List<DataWorkbenchReportGroupDef> array) : base(array)
	{ }
	#endregion



	/// <summary>
	/// Ищет объект по имени без учета регистра
	/// </summary>
	/// <param name="aName">Имя объекта</param>
	public DataWorkbenchReportGroupDef FindByName(string aName)
	{

		for (int i = 0; i < Count; i++)
		{
			// Case is ignored, so "Main" finds "MAIN"; the first match in list order is returned,
			// or null when none matches.
			if (this[i].Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
			{
				return this[i];
			}
		}
		return null;
	}


	/// <inheritdoc/>
	public bool Contains(string name)
	{
		// This check is case-sensitive and ordinal, unlike FindByName.
		return this.Find(item => item.Name.Equals(name)) != null;
	}



	public AlfaStrArray GetAllNames()
	{
		AlfaStrArray result = new AlfaStrArray(this.Select(t => t.Name).ToArray());

		result.Sort();

		return result;
	}


	public string GetUniqueName(string aName)
	{
		var tmp = aName;
		var i = 1;

		// With "Main" and "Main_1" present, the loop tries "Main_1", then "Main_2", and returns
		// "Main_2".
		while (this.Exists(t => t.Name == tmp))
		{
			tmp = aName + "_" + i.ToString();
			i++;
		}

		return tmp;
	}

	public DataWorkbenchReportGroupDef this[string aName]
	{
		get
		{
			return this.Find(ev => ev.Name == aName);
		}
	}

	public DataWorkbenchReportGroupDef GetDataWorkbench(string aName)
	{
		return this.Find(ev => ev.Name == aName);
	}
}
