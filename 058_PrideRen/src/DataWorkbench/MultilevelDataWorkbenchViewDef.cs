/*
 * Describes the child levels of a multilevel workbench view as a jagged array of workbench
 * definitions per level, with lookups from names to levels, from levels to definitions, and of
 * whether a level has one below it.
 */
using QuanoLix;
using AlfaCore.DataWorkbench;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen.DataWorkbench
{
    public class MultilevelDataWorkbenchViewDef : AlfaViewDef
    {
        /// <summary>
        /// The outer index is the level and the inner array holds that level's definitions.
        /// </summary>
        private readonly DataWorkbenchDef[][] _levelDefinitions;
        public MultilevelDataWorkbenchViewDef(DataWorkbenchDef[][] levelDefinitions)
        {
            _levelDefinitions = levelDefinitions;
        }
        internal DataWorkbenchDef GetRootWorbenchDefinition()
        {
            // OwnerTag must hold an AlfaDataWorkbench, or the cast throws.
            return ((AlfaDataWorkbench)this.OwnerTag).Def;
        }
        internal IEnumerable<DataWorkbenchDef> GetChildLevelsWorkbenchDefinitions()
        {
            return _levelDefinitions.SelectMany(arr => arr);
        }
        internal int GetNumberOfLevels()
        {
            return _levelDefinitions.Length;
        }
        public bool DoesViewHaveChildLevel => _levelDefinitions.Length > 0;
        public int GetLevelFromDWBName(string dwbName)
        {
            // Returns the zero-based index of the first level holding a definition with that name,
            // or -1.
            int lvlsCount = _levelDefinitions.Length;
            for (int i = 0; i < lvlsCount; i++)
            {
                var lvlDef = _levelDefinitions[i];
                for (int y = 0; y < lvlDef.Length; y++)
                {
                    if (lvlDef[y].Name == dwbName)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        public DataWorkbenchDef GetDataworkbenchLevelDefinition(int level)
        {
            // Levels here are one-based: with 3 levels, level 3 reads index 2 and returns its
            // first definition, while level 4 throws.
            if (level > _levelDefinitions.Length)
                throw new InvalidOperationException($"{nameof(GetDataworkbenchLevelDefinition)} called for level {level} while only {_levelDefinitions.Length} levels are defined.");
            return _levelDefinitions[level - 1][0];
        }

        public bool DoesLevelHaveChildLevel(int level)
        {
            if (level > _levelDefinitions.Length)
                throw new InvalidOperationException($"{nameof(DoesLevelHaveChildLevel)} called for level {level} while only {_levelDefinitions.Length} levels are defined.");
            // With 3 levels, levels 1 and 2 return true and level 3 returns false.
            return level < _levelDefinitions.Length;
        }
    }
}
