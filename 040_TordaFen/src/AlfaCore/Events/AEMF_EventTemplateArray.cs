/*
 * A list of event templates with lookups by name and by group. It gathers sorted group and name
 * lists and generates a name that is not yet taken. All name and group comparisons use string ==,
 * so they are case-sensitive.
 */
using QuanoLix;
using System.Collections.Generic;
using System.Linq;

namespace AlfaCore.Events;

public class AEMF_EventTemplateArray : List<AEMF_EventTemplate>
{
    public AEMF_EventTemplateArray()
    {
    }

    public AEMF_EventTemplateArray(List<AEMF_EventTemplate> array) : base(array)
    {
            
    }

    public AlfaStrArray GetAllGroups()
    {
        // Collects every template's group, drops duplicates and empty entries, and sorts the rest.
        var oGroup = new AlfaStrArray(this.Select(t => t.Group).ToArray());
        oGroup.RemoveDuplications();
        oGroup.RemoveAllEmptyLines();
        oGroup.Sort();
        return oGroup;
    }

    /// <summary>
    /// Appends _1, _2 and so on until no template has the name. For example, if "Export" and
    /// "Export_1" exist, "Export" gives "Export_2". The suffix is always added to the original
    /// name, never stacked.
    /// </summary>
    public string GetUniqueName(string aName)
    {
        var tmpName = aName;
        var i = 1;
        while (Exists(t => t.Name == tmpName))
        {
            tmpName = aName + "_" + i;
            ++i;
        }
        return tmpName;
    }

    public AlfaStrArray GetAllNames()
    {
        // Unlike GetAllGroups, duplicates and empty names are kept.
        var oNames = new AlfaStrArray(this.Select(t => t.Name).ToArray());
        oNames.Sort();
        return oNames;
    }

    public AEMF_EventTemplateArray GetByGroup(string aGroup)
    {
        // The new array holds the same template objects, not copies.
        return new AEMF_EventTemplateArray(FindAll(obj => obj.Group == aGroup));
    }

    /// <summary>
    /// Returns the first template with that name, or null if there is none. GetEventTemplate does
    /// the same.
    /// </summary>
    public AEMF_EventTemplate this[string aName] => Find(ev => ev.Name == aName);

    public AEMF_EventTemplate GetEventTemplate(string aName)
    {
        return Find(ev => ev.Name == aName);
    }
}
