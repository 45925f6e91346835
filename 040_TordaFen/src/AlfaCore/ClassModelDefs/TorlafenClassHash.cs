/*
 * Indexes classes in four dictionaries so a class can be found by id, guid, name or table name.
 * Add writes to all of them, and Remove deletes from all of them using the class's current keys,
 * so the maps stay in step only while those keys are unchanged between the two calls. Names and
 * table names are stored upper-cased with the invariant culture, and lookups upper-case their
 * argument, so those two lookups ignore case while id and guid lookups are exact.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore.ClassModel;

namespace AlfaCore.ClassModelDefs
{
    public class AlfaClassHash
    {
        Dictionary<int, AlfaClass> _clsById = new Dictionary<int, AlfaClass>();
        Dictionary<string, AlfaClass> _clsByGuid = new Dictionary<string, AlfaClass>();
        Dictionary<string, AlfaClass> _clsByName = new Dictionary<string, AlfaClass>();
        /// <summary>
        /// Keyed by the upper-cased DBTableName; unlike the other maps, an existing key is never
        /// replaced.
        /// </summary>
        Dictionary<string, AlfaClass> _clsByTechName = new Dictionary<string, AlfaClass>();

        public AlfaClassHash()
        {
        }

        public void Clear()
        {
            _clsById.Clear();
            _clsByGuid.Clear();
            _clsByName.Clear();
            _clsByTechName.Clear();
        }

        /// <summary>
        /// Id, guid and name entries overwrite any earlier class with the same key, e.g. adding a
        /// class named "order" replaces one named "Order" in the name map. A non-empty table name
        /// already present throws, even when the same class is added again, and the throw comes
        /// after the first three maps are written.
        /// </summary>
        public void Add(AlfaClass aClass)
        {
            _clsById[aClass.Id] = aClass;
            _clsByGuid[aClass.Guid] = aClass;
            _clsByName[aClass.Name.ToUpperInvariant()] = aClass;
            var techName = aClass.DBTableName.ToUpperInvariant();
            // An empty table name is not indexed, so several classes may share it.
            if (!String.IsNullOrEmpty(techName))
            {
                if (this._clsByTechName.ContainsKey(techName))
                {
                    throw new AlfaSolutionException(
                            String.Format(Tr.Translate("The technical name specified for the class {0} is already used by another class."), 
                            aClass.Name));
                }
                _clsByTechName[techName] = aClass;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when no class has the id; the other Find methods behave
        /// the same way.
        /// </summary>
        public AlfaClass FindById(int id)
        {
            AlfaClass aClass;
            if (_clsById.TryGetValue(id, out aClass))
            {
                return aClass;
            }

            return null;
        }

        public AlfaClass FindByGuid(string guid)
        {
            AlfaClass aClass;
            if (_clsByGuid.TryGetValue(guid, out aClass))
            {
                return aClass;
            }

            return null;
        }

        /// <summary>
        /// Case-insensitive, e.g. FindByName("order") finds a class added as "Order".
        /// </summary>
        public AlfaClass FindByName(String name)
        {
            AlfaClass aClass;
            if (_clsByName.TryGetValue(name.ToUpperInvariant(), out aClass))
            {
                return aClass;
            }

            return null;
        }

        public AlfaClass FindByTechName(String techName)
        {
            AlfaClass aClass;
            if (_clsByTechName.TryGetValue(techName.ToUpperInvariant(), out aClass))
            {
                return aClass;
            }

            return null;
        }

        public bool ContainsById(int id)
        {
            return _clsById.ContainsKey(id);
        }

        public bool ContainsByGuid(string guid)
        {
            return _clsByGuid.ContainsKey(guid);
        }

        public bool ContainsByName(String aName)
        {
            return _clsByName.ContainsKey(aName.ToUpperInvariant());
        }

        public bool ContainsByTechName(String aTechName)
        {
            return _clsByTechName.ContainsKey(aTechName.ToUpperInvariant());
        }

        /// <summary>
        /// Entries are matched by key only: removing a class that was never added changes nothing,
        /// and if another class later replaced this one under the same name, that other class's
        /// name entry is deleted.
        /// </summary>
        public void Remove(AlfaClass aClass)
        {
            if (_clsById.ContainsKey(aClass.Id))
            {
                _clsById.Remove(aClass.Id);
            }
            if (_clsByGuid.ContainsKey(aClass.Guid))
            {
                _clsByGuid.Remove(aClass.Guid);
            }
            if (_clsByName.ContainsKey(aClass.Name.ToUpperInvariant()))
            {
                _clsByName.Remove(aClass.Name.ToUpperInvariant());
            }
            // The table-name entry is removed by DBTableName, the key Add indexes it by.
            if (_clsByTechName.ContainsKey(aClass.DBTableName.ToUpperInvariant()))
            {
                _clsByTechName.Remove(aClass.DBTableName.ToUpperInvariant());
            }
        }

        /// <summary>
        /// Built from the keys of the id map, so it holds one id per indexed class.
        /// </summary>
        public AlfaIntArray GetUsedClassId()
        {
            return new AlfaIntArray(_clsById.Keys);
        }
    }
}
