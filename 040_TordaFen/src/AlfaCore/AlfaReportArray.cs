using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Масив від звітів. Статичний масив.
/// </summary>
public class AlfaReportArray : List<AlfaReport>
{
	/// <summary>
	/// Constructor
	/// </summary>
	public AlfaReportArray()
    {
    }

    /// <summary>
    /// Знаходить звіт за заданим посиланням.
    /// </summary>
    /// <param name="aRef">посилання шуканого об'єкта</param>
    /// <returns>знайдений об'єкт, як тільки знайшли, припиняємо пошук,
    /// якщо нічого не знайшли повертаємо null</returns>
    public AlfaReport Find(AlfaReference aRef)
    {
        // The lambda overload resolves to List<T>.Find(Predicate), so this returns the first
        // report whose Reference equals aRef, or null when none does.
        return (this.Find(delegate(AlfaReport rep)
        {
            // Calls Equals on each report's Reference, so a report with a null Reference makes
            // this throw NullReferenceException.
            return rep.Reference.Equals(aRef);
        }));
    }

    /// <summary>
    /// Знаходить звіт за заданим іменем.
    /// </summary>
    /// <param name="aName">ім'я шуканого об'єкта</param>
    /// <param name="bCaseInsensitive">true - повертаємо знайдений об'єкт ігноруючи регістр в імені,
    /// false - враховуємо регістр.</param>
    /// <returns>знайдений об'єкт, як тільки знайшли, припиняємо пошук,
    /// якщо нічого не знайшли повертаємо null</returns>
    public AlfaReport Find(string aName, bool bCaseInsensitive = false)
    {
        if (bCaseInsensitive)
        {
            return (Find(delegate (AlfaReport rep)
            {
                // Invariant-culture case folding, so "Sales" and "SALES" match; the first match in
                // list order wins.
                return rep.Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase);
            }));
        }
        else
        {
            return (Find(delegate (AlfaReport rep)
            {
                // Ordinal case-sensitive match; a report with a null Name throws here rather than
                // being skipped.
                return rep.Name.Equals(aName);
            }));
        }
    }

    /// <summary>
    /// Перелічує всі категорії звітів.
    /// </summary>
    /// <returns></returns>
	public AlfaStrArray GetReportCategories()
	{
		AlfaStrArray resultArray = new AlfaStrArray();

		for (int i = 0; i < Count; i++)
		{
			// Blank or whitespace-only categories are left out, so uncategorised reports never add
			// an empty entry.
			if (!String.IsNullOrWhiteSpace(this[i].Category))
                resultArray.Adjoin(this[i].Category);
		}

		return resultArray;
	}

    /// <summary>
    /// Отримує перелік звітів для заданої категорії.
    /// </summary>
    /// <param name="aCategory"></param>
    /// <returns></returns>
	public AlfaReportArray GetReportsByCategory(string aCategory)
    {
        AlfaReportArray resultArray = new AlfaReportArray();
        
        for (int i = 0; i < Count; i++)
        {
            // Exact, case-sensitive match; passing null selects the reports whose Category is
            // null.
            if (this[i].Category == aCategory)
                resultArray.Add(this[i]);
        }
        
        return resultArray;
    }

    /// <summary>
    /// Вибирає назви звітів заданих категорій.
    /// </summary>
    /// <param name="cats"></param>
    /// <returns></returns>
	public AlfaStrArray GetReportNamesByCategories(AlfaStrArray cats)
	{
		AlfaStrArray resultArray = new AlfaStrArray();
        
		for (int i = 0; i < Count; i++)
		{
			// A report is included only when its Category is in cats; names are added as found, so
			// duplicates in this array repeat in the result.
			if (cats.Contains(this[i].Category))
				((List<string>)resultArray).Add(this[i].Name);
		}
        
		return resultArray;
	}

    /// <summary>
    /// Перевіряє, чи містить масив звіт із заданим іменем.
    /// </summary>
    /// <param name="aName">Ім'я звіту</param>
    /// <returns>true, якщо звіт знайдено</returns>
    public bool Contains(string aName)
	{
		// Case-sensitive lookup by name, so "sales" is not found when the only report is named
		// "Sales".
		return Find(aName) != null;
    }
}
