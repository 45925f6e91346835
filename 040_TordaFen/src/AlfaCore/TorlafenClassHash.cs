/*
 * Keeps a registry of AlfaClass objects indexed four ways: by Id, Guid, upper-cased Name and
 * upper-cased DBTableName. Add, Remove and Clear update all four maps together. Name and
 * table-name lookups ignore case, while Id and Guid lookups need an exact match.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
namespace AlfaCore
{
    public class AlfaClassHash
    {
        private Dictionary<int, AlfaClass> _clsById = new Dictionary<int, AlfaClass>();
        private Dictionary<string, AlfaClass> _clsByGuid = new Dictionary<string, AlfaClass>();
        private Dictionary<string, AlfaClass> _clsByName = new Dictionary<string, AlfaClass>();
        /// <summary>
        /// The table name is the only key that must be unique, and empty table names are not stored
        /// here.
        /// </summary>
        private Dictionary<string, AlfaClass> _clsByTechName = new Dictionary<string, AlfaClass>();

        public void Clear()
        {
            _clsById.Clear();
            _clsByGuid.Clear();
            _clsByName.Clear();
            _clsByTechName.Clear();
        }

        /// <summary>
        /// An Id, Guid or Name entry simply overwrites an earlier class with the same key. A
        /// duplicate table name throws, but only after the first three maps are updated, so a
        /// rejected class can still be found by Id, Guid or Name. Re-adding the same instance also
        /// throws when its table name is set.
        /// </summary>
        public void Add(AlfaClass aClass)
        {
            _clsById[aClass.Id] = aClass;
            _clsByGuid[aClass.Guid] = aClass;
            _clsByName[aClass.Name.ToUpperInvariant()] = aClass;

            var techName = aClass.DBTableName.ToUpperInvariant();

            // A class with an empty table name gets no technical-name entry and never triggers the
            // duplicate check.
            if (string.IsNullOrEmpty(techName)) { return; }

            if (_clsByTechName.ContainsKey(techName))
                throw new AlfaSolutionException(string.Format(Tr.Translate("The technical name specified for the class {0} is already used by another class."), aClass.Name));

            _clsByTechName[techName] = aClass;
        }
        public AlfaClass FindById(int id)
        {
            if (_clsById.TryGetValue(id, out AlfaClass aClass))
                return aClass;
            return null;
        }
        public AlfaClass FindByGuid(string guid)
        {
            if (_clsByGuid.TryGetValue(guid, out AlfaClass aClass))
                return aClass;
            return null;
        }
        public AlfaClass FindByName(string name)
        {
            // The key is upper-cased the same way as in Add, so "Customer" and "CUSTOMER" find the
            // same class. A null name throws on ToUpperInvariant.
            if (_clsByName.TryGetValue(name.ToUpperInvariant(), out AlfaClass aClass))
                return aClass;
            return null;
        }
        public AlfaClass FindByTechName(string techName)
        {
            if (_clsByTechName.TryGetValue(techName.ToUpperInvariant(), out AlfaClass aClass))
                return aClass;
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
        public bool ContainsByName(string aName)
        {
            return _clsByName.ContainsKey(aName.ToUpperInvariant());
        }
        public bool ContainsByTechName(string aTechName)
        {
            return _clsByTechName.ContainsKey(aTechName.ToUpperInvariant());
        }
        /// <summary>
        /// Removes whatever entry is stored under this class's keys, without checking that it is
        /// this instance; keys that are absent are skipped.
        /// </summary>
        public void Remove(AlfaClass aClass)
        {
            if (_clsById.ContainsKey(aClass.Id))
                _clsById.Remove(aClass.Id);
            if (_clsByGuid.ContainsKey(aClass.Guid))
                _clsByGuid.Remove(aClass.Guid);
            if (_clsByName.ContainsKey(aClass.Name.ToUpperInvariant()))
                _clsByName.Remove(aClass.Name.ToUpperInvariant());
            if (_clsByTechName.ContainsKey(aClass.DBTableName.ToUpperInvariant()))
                _clsByTechName.Remove(aClass.DBTableName.ToUpperInvariant());
        }
        /// <summary>
        /// Returns the registered Ids in the dictionary's enumeration order, which is not sorted.
        /// </summary>
        public AlfaIntArray GetUsedClassId()
        {
            AlfaIntArray ids = new AlfaIntArray(_clsById.Keys);
            return ids;
        }
    }
}
