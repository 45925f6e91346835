using System;
using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Масив від папок зі звітами. Статичний масив.
/// </summary>
public class AlfaReportFolderArray : System.Collections.Generic.List<AlfaReportFolder>
{
    /// <summary>
    /// Знаходить папку зі звітом за заданим посиланням.
    /// </summary>
    /// <param name="aRef">посилання шуканого об'єкта</param>
    /// <returns>знайдений об'єкт, як тільки знайшли, припиняємо пошук,
    /// якщо нічого не знайшли повертаємо null</returns>
    public AlfaReportFolder Find(AlfaReference aRef)
    {
        // Returns the first folder whose Reference equals aRef, or null; a folder with a null
        // Reference throws.
        return (this.Find(delegate(AlfaReportFolder repFldr)
        {
            return repFldr.Reference.Equals(aRef);
        }));
    }

    /// <summary>
    /// Знаходить папку зі звітом за заданим іменем.
    /// </summary>
    /// <param name="aName">ім'я шуканого об'єкта</param>
    /// <param name="bCaseInsensitive">true - повертаємо знайдений об'єкт ігноруючи регістр в імені,
    /// false - враховуємо регістр.</param>
    /// <returns>знайдений об'єкт, як тільки знайшли, припиняємо пошук,
    /// якщо нічого не знайшли повертаємо null</returns>
    public AlfaReportFolder Find(string aName, bool bCaseInsensitive = false)
    {
        if (bCaseInsensitive)
        {
            return (Find(delegate (AlfaReportFolder repFldr)
            {
                // Invariant-culture case-insensitive comparison; only this array is searched, not
                // nested folders.
                return repFldr.Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase);
            }));
        }
        else
        {
            return (Find(delegate (AlfaReportFolder repFldr)
            {
                // Ordinal case-sensitive comparison; a folder with a null Name throws.
                return repFldr.Name.Equals(aName);
            }));
        }
    }

    /// <summary>
    /// Сортирует текущий список и список вложенных списков по значению свойства Name.
    /// </summary>
    public void SortRecursive()
    {
        // Uses the default comparer for AlfaReportFolder, which must be comparable or Sort throws
        // InvalidOperationException.
        Sort();

        // Each folder then sorts its own contents, so the whole tree ends up ordered level by
        // level.
        for (int i = 0; i < Count; i++)
            this[i].SortRecursive();
    }

    /// <summary>
    /// Перевіряє, чи містить масив папку із заданим іменем.
    /// </summary>
    /// <param name="aName">Ім'я папки</param>
    /// <returns>true, якщо папку знайдено</returns>
    public bool Contains(string aName)
    {
        // Case-sensitive and limited to this level, so names held in nested folders are not found.
        return Find(aName) != null;
    }

}
