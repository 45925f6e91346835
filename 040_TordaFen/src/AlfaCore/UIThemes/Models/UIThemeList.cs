using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using Newtonsoft.Json;

namespace AlfaCore.UIThemes.Models
{
    [Serializable]
    public class UIThemeList : List<UITheme>
    {
		/// <summary>
		/// Checks if a group, identified by given reference, exists in any theme..
		/// </summary>
		/// <param name="groupRef">Reference of the group to look for.</param>
		/// <returns>True if a group with such reference exists, false otherwise</returns>
		public bool HasGroup(AlfaReference groupRef)
        {
            // Compares by Reference across every theme's groups; returns false for an empty list.
            foreach (var grp in this)
                if(grp.UIThemeStyleGroups.Any(g=>g.Reference.Equals(groupRef)))
                    return true;

            return false;
        }
    }
}
